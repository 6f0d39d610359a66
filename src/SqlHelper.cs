/*
 * Runs the services' stored procedures on MariaDB while keeping SqlClient-style call forms: values
 * in order, or SqlParameter objects by name. Each Execute* overload hands Run a value source and a
 * delegate. Run shortens the name, opens its own connection, reads the declared parameters, binds
 * one argument per parameter and issues CALL. The delegate then reads the result before the
 * connection is disposed. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MySqlConnector;

namespace SynoLia
{
    /// <summary>
    /// The data helper of the services: runs the stored procedures of the database (MariaDB,
    /// through MySqlConnector) in the forms the callers use. A caller's parameter "@Name" is the
    /// procedure's parameter "p_Name"; a declared parameter that a call leaves out arrives as NULL.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Pairs names and values by index, turning a null value into DBNull.Value. values must be
        /// at least as long as names or the loop throws; any extra values are ignored.
        /// </summary>
        public static List<SqlParameter> Set_SQL_Parameters(string[] names, object[] values)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            for (int i = 0; i < names.Length; i++)
                parameters.Add(new SqlParameter(names[i], values[i] ?? DBNull.Value));
            return parameters;
        }

        /// <summary>
        /// MariaDB keeps no procedure name longer than 64 characters: such a name becomes its first
        /// 55 characters, "_" and the first 8 hex digits of the MD5 of the whole name
        /// (in SQL: CONCAT(LEFT(name, 55), '_', LEFT(MD5(name), 8))).
        /// </summary>
        public static string Procedure_Name(string name)
        {
            // A 70-character name becomes 55 + 1 + 8 = 64 characters. Two long names that share
            // their first 55 characters still differ through the hash.
            if (name.Length <= 64) return name;
            using (MD5 md5 = MD5.Create())
            {
                // Lowercase hex, the same form SQL's MD5 returns.
                string hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(name)).Select(b => b.ToString("x2")));
                return name.Substring(0, 55) + "_" + hash.Substring(0, 8);
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            return Run(connectionString, commandText, ByName(parameters), command => Fill(command));
        }

        public static DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
        {
            // A null params array, passed explicitly, counts as no values, so every declared
            // parameter gets NULL.
            return Run(connectionString, spName, parameterValues ?? new object[0], command => Fill(command));
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            return Run(connectionString, commandText, ByName(parameters), command => command.ExecuteScalar());
        }

        public static object ExecuteScalar(string connectionString, string spName, params object[] parameterValues)
        {
            return Run(connectionString, spName, parameterValues ?? new object[0], command => command.ExecuteScalar());
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            return Run(connectionString, commandText, ByName(parameters), command => command.ExecuteNonQuery());
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            return Run(connectionString, spName, parameterValues ?? new object[0], command => command.ExecuteNonQuery());
        }

        /// <summary>The rows are read before the connection closes: the reader needs no connection.</summary>
        public static IDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            return ExecuteDataset(connectionString, commandType, commandText, parameters).CreateDataReader();
        }

        public static IDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
        {
            return ExecuteDataset(connectionString, spName, parameterValues).CreateDataReader();
        }

        static DataSet Fill(MySqlCommand command)
        {
            DataSet ds = new DataSet();
            // Run has already opened the connection. Each result set of the CALL becomes the next
            // table: Tables[0], Tables[1] and so on.
            new MySqlDataAdapter(command).Fill(ds);
            return ds;
        }

        static Dictionary<string, object> ByName(SqlParameter[] parameters)
        {
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (SqlParameter parameter in parameters ?? new SqlParameter[0])
                values[parameter.ParameterName.TrimStart('@')] = parameter.Value ?? DBNull.Value;
            return values;
        }

        /// <summary>
        /// Calls the procedure with its declared parameters: by name from a dictionary, or in their
        /// declared order from an array of values; the others get NULL.
        /// </summary>
        static T Run<T>(string connectionString, string spName, object values, Func<MySqlCommand, T> execute)
        {
            string procedure = Procedure_Name(spName);
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // Read on every call. This costs one extra query, or two when the list comes back
                // empty, but it always reflects the procedure's current signature.
                string[] declared = Declared_Parameters(connection, procedure);
                MySqlCommand command = new MySqlCommand { Connection = connection, CommandTimeout = 120 };
                Dictionary<string, object> byName = values as Dictionary<string, object>;
                object[] inOrder = values as object[];
                // A named value with no matching p_ parameter throws before anything runs, for
                // example @Mobile against a procedure that declares only p_Id.
                if (byName != null)
                    foreach (string name in byName.Keys)
                        if (!declared.Contains("p_" + name, StringComparer.OrdinalIgnoreCase))
                            throw new ArgumentException("Procedure " + spName + " has no parameter @" + name);
                // More positional values than declared parameters throws. Fewer is allowed: two
                // values for three parameters bind @a0, @a1 and NULL.
                if (inOrder != null && inOrder.Length > declared.Length)
                    throw new ArgumentException("Procedure " + spName + " has " + declared.Length + " parameters, " + inOrder.Length + " were given");
                for (int i = 0; i < declared.Length; i++)
                {
                    object value = DBNull.Value;
                    // Substring(2) drops "p_" so the value is looked up by the caller's name.
                    // TryGetValue leaves null when the name is absent.
                    if (byName != null) byName.TryGetValue(declared[i].Substring(2), out value);
                    else if (i < inOrder.Length) value = inOrder[i];
                    // Arguments are bound as @a0, @a1, … in declared order, so the caller's order
                    // of named values does not matter.
                    command.Parameters.AddWithValue("@a" + i, value ?? DBNull.Value);
                }
                command.CommandText = "CALL `" + procedure + "`(" + string.Join(", ", declared.Select((d, i) => "@a" + i)) + ")";
                return execute(command);
            }
        }

        static string[] Declared_Parameters(MySqlConnection connection, string procedure)
        {
            // ORDER BY ORDINAL_POSITION gives the declared order that positional values depend on.
            // DATABASE() limits the lookup to the connection's current schema.
            MySqlCommand command = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
                "AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", connection);
            command.Parameters.AddWithValue("@name", procedure);
            List<string> names = new List<string>();
            using (MySqlDataReader reader = command.ExecuteReader())
                while (reader.Read()) names.Add(reader.GetString(0));
            // An empty list is ambiguous: the procedure may take no parameters, or it may not
            // exist. This query tells the two apart, and only a missing procedure throws.
            if (names.Count == 0)
            {
                command = new MySqlCommand("SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE'", connection);
                command.Parameters.AddWithValue("@name", procedure);
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                    throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
            }
            return names.ToArray();
        }
    }
}
