/*
 * Answers JSON requests from business partner apps. One method stores a first-time password for a
 * partner found by code. The others return lookup lists (customer types, states, cities of a
 * state, areas of a city) or the partner's own master record. Every method parses the request with
 * Helper.convertJsonStringToDataSet, reads only the first row of the first table, and checks
 * required columns before touching the database. The lookup methods share one gate: a stored
 * procedure returns a pipe-separated value for the partner, Helper.Generate_N_Validate_Session
 * derives a session string from its first two parts, and work goes on only if that equals the
 * client's SessionId. Failures are thrown as exceptions and a single catch turns them into a JSON
 * array holding one error object, so errors come back as JSON text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;
namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Looks up the partner by BPCode, encrypts the given password with CryptorEngine and
        /// stores it through Login_Create_BusinessPartner_Password_4_First_Time. Unlike the lookup
        /// methods it asks for no session. Its reply is a one-element array of {Status, StatusMsg}
        /// on every path.
        /// </summary>
        public string Create_BusinessPartner_Password_For_FirstTime(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> row;
            // rows collects the reply objects. Each path adds exactly one (success, empty request
            // or caught exception), so the serialized array always has one element.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                // If the JSON yields no table at all, Tables[0] throws and the catch returns that
                // message. A table with zero rows takes the else branch below instead.
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // Both columns must exist in the parsed table, or the call ends with the
                    // message thrown here. An empty value still passes this check; it is only a
                    // column-presence test.
                    if (!dtRequest.Columns.Contains("BPCode"))
                        throw new Exception("Username Missing");
                    if (!dtRequest.Columns.Contains("Password"))
                        throw new Exception("Password Field is Missing");
                    // Only the first request row is used and any further rows are ignored.
                    // Convert.ToString turns a DBNull cell into an empty string rather than null.
                    string bpCode = Convert.ToString(dtRequest.Rows[0]["BPCode"]);
                    string Password = Convert.ToString(dtRequest.Rows[0]["Password"]);

                    // This overload passes bpCode as the procedure's only value. Convert.ToInt64
                    // maps a null scalar to 0, so a code the procedure returns nothing for becomes
                    // 0 and falls to the 'Invalid Username' branch.
                    Int64 BusinessPartnerId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "Login_Get_BusinessPartnerId_By_Code", bpCode));
                    if (BusinessPartnerId > 0)
                    {
                        // The plain password is replaced by its encrypted form before the
                        // parameter list is built, so the procedure only receives the encrypted
                        // text.
                        Password = CryptorEngine.Encrypt(Password, true);
                        // The name and value arrays travel side by side into Set_SQL_Parameters.
                        // Adding a parameter means extending both in the same order.
                        string[] parameterNames = { "@BusinessPartnerId", "@Password" };
                        object[] values = { BusinessPartnerId, Password };
                        List<SqlParameter> SQLParams = new List<SqlParameter>();
                        SQLParams = SqlHelper.Set_SQL_Parameters(parameterNames, values);
                        // A SQL error here propagates to the catch. The success row below is
                        // therefore added only after the procedure runs without throwing.
                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Login_Create_BusinessPartner_Password_4_First_Time", SQLParams.ToArray());
                        row = new Dictionary<string, object>();
                        row.Add("Status", "success");
                        row.Add("StatusMsg", "Password has been successfully created");
                        rows.Add(row);
                    }
                    else
                    {
                        throw new Exception("Invalid Username or Username does not exists");
                    }

                }
                else
                {
                    // An empty request table is reported as an error whose StatusMsg echoes the
                    // raw request text back to the caller.
                    row = new Dictionary<string, object>();
                    row.Add("Status", "error");
                    row.Add("StatusMsg", requestData);
                    rows.Add(row);
                }
            }
            catch (Exception Ex)
            {
                // The exception message becomes StatusMsg. Messages thrown above (missing field,
                // invalid username) and those from parsing, encryption or SQL all reach the client
                // this way.
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", Ex.Message.ToString());
                rows.Add(row);
            }
            // Serialization sits outside the try, so it runs on success and error paths alike. It
            // yields a flat array such as [{Status:"success", StatusMsg:"..."}].
            responseData = serializer.Serialize(rows);
            return responseData;
        }

        /// <summary>
        /// Returns the active customer types after the session check. Success yields
        /// [{responseData:[...], Status:"success"}], a different shape from the error array
        /// [{Status:"error", StatusMsg:...}]. Clients must test Status before reading responseData.
        /// </summary>
        public string BP_Master_CustomerType(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            // rows holds the list items, and rows2 wraps them together with the status. masterData
            // is the outer one-element array serialized on success; on error only rows is used.
            Dictionary<string, object> rows2 = new Dictionary<string, object>();
            List<Dictionary<string, object>> masterData = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // BusinessPartnerId, SessionID and DeviceID must all be present as columns.
                    // They are checked in this order, and the first one missing decides the
                    // message.
                    if (!dtRequest.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    // The check above uses SessionID and this read uses SessionId. DataTable
                    // column lookup falls back to case-insensitive matching, so both refer to the
                    // same request column.
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string[] parameterNames = { "@BusinessPartnerId" };
                    object[] values = { businessPartnerId };
                    List<SqlParameter> SQLParams = new List<SqlParameter>();
                    SQLParams = SqlHelper.Set_SQL_Parameters(parameterNames, values);
                    // The partner id is passed as a string value. The procedure returns one scalar
                    // whose first two pipe-separated parts feed the session derivation, and a null
                    // result goes to the 'Invalid SessionId or Business PartnerId' branch.
                    object validationData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", SQLParams.ToArray());
                    if (validationData != null)
                    {
                        // With a scalar like A|B, validationDatas is [A, B] and both parts are
                        // passed on. A value with no pipe (including DBNull, which converts to an
                        // empty string) has one part, so index 1 throws and the catch returns that
                        // index error's message.
                        string[] validationDatas = Convert.ToString(validationData).Split('|');
                        string generateSessionId = Helper.Generate_N_Validate_Session(validationDatas[0], validationDatas[1]);
                        // This is plain ordinal string equality. The client SessionId must match
                        // the derived value exactly, including case and any surrounding spaces.
                        if (generateSessionId == sessionId)
                        {
                            // The value-list overload sends the single value 0 to the procedure.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "CustomerTypeMaster_Get", 0);
                            // A result with no table or no rows is reported as 'No Records Found.'
                            // rather than as an empty success list.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Only rows whose Status converts to true are returned. If
                                    // every row is inactive, nothing is added and the reply is
                                    // still success with an empty responseData list. A DBNull
                                    // Status makes Convert.ToBoolean throw, and that fails the
                                    // whole call.
                                    if (Convert.ToBoolean(dr["Status"]) == true)
                                    {
                                        row = new Dictionary<string, object>();
                                        // Walking the columns copies only CustomerTypeId,
                                        // CustomerTypeName and Status, and drops any other column
                                        // the procedure returns. The name is converted to a
                                        // string, so DBNull becomes empty text; the id and Status
                                        // keep their database types.
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(col.ColumnName) == "CustomerTypeId")
                                                row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "CustomerTypeName")
                                                row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                            else if (Convert.ToString(col.ColumnName) == "Status")
                                                row.Add(col.ColumnName, dr[col]);

                                        }
                                        rows.Add(row);
                                    }
                                }
                                rows2.Add("responseData", rows);
                                rows2.Add("Status", "success");
                                masterData.Add(rows2);
                                responseData = serializer.Serialize(masterData);
                                responseData = responseData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or Business PartnerId.");
                    }
                }
                else
                {
                    // An empty request table is thrown with the raw request as its message, so the
                    // caller gets it back as StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                // Any thrown message ends here. It is serialized in the flat error shape, without
                // the responseData wrapper.
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", Ex.Message.ToString());
                rows.Add(row);
                responseData = serializer.Serialize(rows);
            }
            // This second replacement runs on every path, including the error array built in the
            // catch.
            return responseData.Replace("u0026", "&");
        }
        /// <summary>
        /// Follows the customer-type flow with the same session gate and reply shapes. It reads
        /// StateMaster_Get_4_APP instead and keeps StateId, StateName and Status for active rows.
        /// </summary>
        public string BP_Master_State(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> rows2 = new Dictionary<string, object>();
            List<Dictionary<string, object>> masterData = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string[] parameterNames = { "@BusinessPartnerId" };
                    object[] values = { businessPartnerId };
                    List<SqlParameter> SQLParams = new List<SqlParameter>();
                    SQLParams = SqlHelper.Set_SQL_Parameters(parameterNames, values);
                    object validationData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", SQLParams.ToArray());
                    if (validationData != null)
                    {
                        string[] validationDatas = Convert.ToString(validationData).Split('|');
                        string generateSessionId = Helper.Generate_N_Validate_Session(validationDatas[0], validationDatas[1]);
                        if (generateSessionId == sessionId)
                        {
                            // Like the customer-type list, the single value 0 is passed to the
                            // procedure.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "StateMaster_Get_4_APP", 0);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Inactive states are dropped. An all-inactive result still
                                    // returns success with an empty list, while a table with no
                                    // rows returns 'No Records Found.'.
                                    if (Convert.ToBoolean(dr["Status"]) == true)
                                    {
                                        row = new Dictionary<string, object>();
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            // Only these three columns are copied, and StateName
                                            // is forced to a string.
                                            if (Convert.ToString(col.ColumnName) == "StateId")
                                                row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "StateName")
                                                row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                            else if (Convert.ToString(col.ColumnName) == "Status")
                                                row.Add(col.ColumnName, dr[col]);
                                        }
                                        rows.Add(row);
                                    }
                                }
                                rows2.Add("responseData", rows);
                                rows2.Add("Status", "success");
                                masterData.Add(rows2);
                                responseData = serializer.Serialize(masterData);
                                responseData = responseData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", Ex.Message.ToString());
                rows.Add(row);
                responseData = serializer.Serialize(rows);
            }
            // Applied to both the success and the error strings.
            return responseData.Replace("u0026", "&");
        }
        /// <summary>
        /// Adds a required StateId column to the usual three and returns the active cities of that
        /// state. Session validation happens before StateId is used.
        /// </summary>
        public string BP_Master_City_By_StateId(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> rows2 = new Dictionary<string, object>();
            List<Dictionary<string, object>> masterData = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("StateId"))
                        throw new Exception("StateId Missing");
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    // StateId is read as a string and converted only at the query. A non-numeric
                    // or empty StateId makes Convert.ToInt64 throw a FormatException after the
                    // session check has passed, and its message becomes StatusMsg.
                    string StateId = Convert.ToString(dtRequest.Rows[0]["StateId"]);
                    string[] parameterNames = { "@BusinessPartnerId" };
                    object[] values = { businessPartnerId };
                    List<SqlParameter> SQLParams = new List<SqlParameter>();
                    SQLParams = SqlHelper.Set_SQL_Parameters(parameterNames, values);
                    object validationData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", SQLParams.ToArray());
                    if (validationData != null)
                    {
                        string[] validationDatas = Convert.ToString(validationData).Split('|');
                        string generateSessionId = Helper.Generate_N_Validate_Session(validationDatas[0], validationDatas[1]);
                        if (generateSessionId == sessionId)
                        {
                            // For example, StateId "12" becomes 12 and is the procedure's only
                            // value. An id for which the procedure returns no rows yields 'No
                            // Records Found.'.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "CityMaster_Get_By_StateId", Convert.ToInt64(StateId));
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Only cities whose Status is true are listed. The others are
                                    // skipped without error.
                                    if (Convert.ToBoolean(dr["Status"]) == true)
                                    {
                                        row = new Dictionary<string, object>();
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            // CityId and Status keep their stored types, and
                                            // CityName is forced to a string.
                                            if (Convert.ToString(col.ColumnName) == "CityId")
                                                row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "CityName")
                                                row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                            else if (Convert.ToString(col.ColumnName) == "Status")
                                                row.Add(col.ColumnName, dr[col]);

                                        }
                                        rows.Add(row);
                                    }
                                }
                                rows2.Add("responseData", rows);
                                rows2.Add("Status", "success");
                                masterData.Add(rows2);
                                responseData = serializer.Serialize(masterData);
                                responseData = responseData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", Ex.Message.ToString());
                rows.Add(row);
                responseData = serializer.Serialize(rows);
            }
            return responseData.Replace("u0026", "&");
        }
        /// <summary>
        /// Follows the same pattern keyed by a required CityId. Each active area carries
        /// CityAreaId, AreaName, PinCode and Status.
        /// </summary>
        public string BP_Master_CityArea_By_CityId(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> rows2 = new Dictionary<string, object>();
            List<Dictionary<string, object>> masterData = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("CityId"))
                        throw new Exception("CityId Missing");
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    // CityId stays a string until the query. Text that is not a number fails there
                    // with a FormatException after the session check.
                    string CityId = Convert.ToString(dtRequest.Rows[0]["CityId"]);
                    string[] parameterNames = { "@BusinessPartnerId" };
                    object[] values = { businessPartnerId };
                    List<SqlParameter> SQLParams = new List<SqlParameter>();
                    SQLParams = SqlHelper.Set_SQL_Parameters(parameterNames, values);
                    object validationData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", SQLParams.ToArray());
                    if (validationData != null)
                    {
                        string[] validationDatas = Convert.ToString(validationData).Split('|');
                        string generateSessionId = Helper.Generate_N_Validate_Session(validationDatas[0], validationDatas[1]);
                        if (generateSessionId == sessionId)
                        {
                            // The converted CityId is passed as the procedure's only value. An
                            // empty result becomes 'No Records Found.'.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "CityAreaMaster_Get_By_CityId", Convert.ToInt64(CityId));
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]) == true)
                                    {
                                        row = new Dictionary<string, object>();
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            // AreaName and PinCode are forced to strings, so
                                            // clients always see them quoted whatever their column
                                            // types, and DBNull becomes empty text. CityAreaId and
                                            // Status pass through unchanged.
                                            if (Convert.ToString(col.ColumnName) == "CityAreaId")
                                                row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "AreaName")
                                                row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                            else if (Convert.ToString(col.ColumnName) == "PinCode")
                                                row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                            else if (Convert.ToString(col.ColumnName) == "Status")
                                                row.Add(col.ColumnName, dr[col]);
                                        }
                                        rows.Add(row);
                                    }
                                }
                                rows2.Add("responseData", rows);
                                rows2.Add("Status", "success");
                                masterData.Add(rows2);
                                responseData = serializer.Serialize(masterData);
                                responseData = responseData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", Ex.Message.ToString());
                rows.Add(row);
                responseData = serializer.Serialize(rows);
            }
            return responseData.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns the caller's own business partner record after the session check. Unlike the
        /// lookup lists, rows are not filtered by Status, and every column is copied, with a few
        /// reformatted.
        /// </summary>
        public string BP_Get_By_BusinessPartnerId(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> rows2 = new Dictionary<string, object>();
            List<Dictionary<string, object>> masterData = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string[] parameterNames = { "@BusinessPartnerId" };
                    object[] values = { businessPartnerId };
                    List<SqlParameter> SQLParams = new List<SqlParameter>();
                    SQLParams = SqlHelper.Set_SQL_Parameters(parameterNames, values);
                    object validationData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", SQLParams.ToArray());
                    if (validationData != null)
                    {
                        string[] validationDatas = Convert.ToString(validationData).Split('|');
                        string generateSessionId = Helper.Generate_N_Validate_Session(validationDatas[0], validationDatas[1]);
                        if (generateSessionId == sessionId)
                        {
                            // The SQLParams array from the authentication call is passed again.
                            // BusinessPartnerMaster_Get therefore receives the same
                            // @BusinessPartnerId the session was validated against.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Get", SQLParams.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Every returned row is included, so more than one row would give
                                // more than one object in responseData.
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    row = new Dictionary<string, object>();
                                    // Each column is copied under its own name. Dates, address
                                    // fields and SchemeOpted are reformatted, and the rest pass
                                    // through as stored.
                                    foreach (DataColumn col in ds.Tables[0].Columns)
                                    {
                                        // RegistrationDate and CreatedDateTime become
                                        // day/month/year text; for example, day 5 of month 3
                                        // starts as 05/03 followed by the four-digit year. A
                                        // DBNull in either column makes Convert.ToDateTime throw,
                                        // and that fails the whole reply.
                                        if (Convert.ToString(col.ColumnName) == "RegistrationDate" || Convert.ToString(col.ColumnName) == "CreatedDateTime")
                                            row.Add(col.ColumnName, Convert.ToDateTime(dr[col]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(col.ColumnName) == "Address1" || Convert.ToString(col.ColumnName) == "Address2" || Convert.ToString(col.ColumnName) == "Landmark")
                                        {
                                            // Address1, Address2 and Landmark are forced to
                                            // strings, so DBNull becomes an empty string in the
                                            // reply. SchemeOpted, handled next, turns true into
                                            // "Yes" and false into "No".
                                            row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        }
                                        else if (Convert.ToString(col.ColumnName) == "SchemeOpted")
                                            row.Add(col.ColumnName, Convert.ToBoolean(dr[col]) ? "Yes" : "No");
                                        else
                                            row.Add(col.ColumnName, dr[col]);
                                    }
                                    rows.Add(row);
                                }
                                // The success wrapper is built only after every row is converted.
                                // An exception in any row discards the partial list and returns
                                // the error shape instead.
                                rows2.Add("responseData", rows);
                                rows2.Add("Status", "success");
                                masterData.Add(rows2);
                                responseData = serializer.Serialize(masterData);
                                responseData = responseData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when the authentication procedure returns null for the given id.
                        throw new Exception("Invalid SessionId or Business Partner Id.");
                    }
                }
                else
                {
                    // An empty request table is echoed back as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", Ex.Message.ToString());
                rows.Add(row);
                responseData = serializer.Serialize(rows);
            }
            // Applied to both the success and the error strings before returning.
            return responseData.Replace("u0026", "&");
        }
    }
}
