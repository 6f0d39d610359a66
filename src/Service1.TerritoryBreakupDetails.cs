/*
 * Six web service operations on the partial Service1 each take a JSON request string, check the
 * caller's session, run one stored procedure and return a JSON string. They all follow the same
 * sequence. Helper parses the request into a DataSet, and the required columns are checked in its
 * first table. Values are read from that table's first row, and the stored credential pair is
 * fetched with Login_Get_By_EmployeeId_4_App_Authentication. The session value that
 * Helper.Generate_N_Validate_Session derives from that pair must match the client's SessionId
 * before any data is queried. The methods differ in the data procedure they call, in which
 * employee id they pass (the caller's EmployeeId or a BMEmployeeId), and in the columns they copy
 * out. Every failure is thrown inside the try and converted by the catch into a JSON array with
 * Status "error" and the exception message, so the exception is not rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;


namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns territory breakup rows from TerritoryBreakup_Get_BM for the caller's own
        /// EmployeeId and the requested TerritoryBreakupId. The first row of the request must carry
        /// EmployeeId, SessionID, DeviceID and TerritoryBreakupId. On success the output is an
        /// array holding one object with responseData (one dictionary per database row) and Status
        /// "success". On any failure it is an array holding one object with Status "error" and
        /// StatusMsg.
        /// </summary>
        public string Get_Offline_TerritoryBreakUp_Type(string requestData)
        {
            // Stays empty until either the success path or the catch block assigns the serialized
            // JSON.
            string myResults = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = (new System.Web.Script.Serialization.JavaScriptSerializer());
            // SubRow collects one dictionary per result row on success, and the catch also appends
            // its error entry here. If an exception occurs partway through the row loop, the rows
            // already added stay in the list ahead of the error entry.
            List<Dictionary<string, object>> SubRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> SubTable;
            // Result wraps SubRow so that the success output is an array containing a single
            // envelope object.
            List<Dictionary<string, object>> Result = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> Table;

                // Helper converts the JSON text into a DataSet; only its first table is used from
                // here on.
                DataSet dsJson = Helper.convertJsonStringToDataSet(requestData);

                // If the parsed DataSet has no tables, Tables[0] throws and the catch reports that
                // exception's message. An empty first table reaches the final else branch instead,
                // which puts the raw request text into StatusMsg.
                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];

                    // The checks run in order and stop at the first missing column, so a request
                    // lacking several fields reports only the first one. DataTable column lookups
                    // fall back to a case-insensitive match, so the SessionID check and the
                    // SessionId read below find the same column.
                    if (!dtJson.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtJson.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtJson.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtJson.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");

                    // Only the first request row is read; any further rows are ignored.
                    // Convert.ToString turns DBNull into an empty string.
                    string employeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string territoryBreakupId = Convert.ToString(dtJson.Rows[0]["TerritoryBreakupId"]);


                    // The credential lookup receives EmployeeId as the text sent by the client; it
                    // is converted to a number only for the data query further down.
                    string[] arrSPParameters = { "@EmployeeId" };
                    object[] arrSPParamsValue = { employeeId };

                    List<SqlParameter> rtnSqlParams = new List<SqlParameter>();

                    rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters, arrSPParamsValue);

                    // Expected to return one value holding two parts separated by a bar. A null
                    // result, such as when no row matches, is reported with the same
                    // invalid-session message as a mismatch.
                    object myResult = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", rtnSqlParams.ToArray());

                    if (myResult != null)
                    {
                        // A stored value "p|s" splits into "p" at index 0 and "s" at index 1. A
                        // value without a bar gives a single element, so reading index 1 throws
                        // IndexOutOfRangeException, which the catch reports as an error.
                        string[] password_N_salt = Convert.ToString(myResult).Split('|');
                        // The helper derives the expected session value from the stored pair. The
                        // request passes only when the client's SessionId equals it exactly, since
                        // C# string equality is ordinal and case-sensitive.
                        string mySessionId = Helper.Generate_N_Validate_Session(password_N_salt[0], password_N_salt[1]);

                        if (mySessionId == sessionId)
                        {
                            // Names and values are paired by position, so the two arrays must keep
                            // the same order and length.
                            string[] arrSPParameters1 = { "@TerritoryBreakupId", "@EmployeeId" };
                            // Both ids are parsed as 64-bit integers: "42" becomes 42, while empty
                            // or non-numeric text throws FormatException, which ends up in
                            // StatusMsg.
                            object[] arrSPParamsValue1 = { Convert.ToInt64(territoryBreakupId), Convert.ToInt64(employeeId) };
                            rtnSqlParams = new List<SqlParameter>();

                            rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters1, arrSPParamsValue1);
                            // Only the first result table of the returned DataSet is read.
                            DataSet dsMyResult = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get_BM", rtnSqlParams.ToArray());

                            // The Tables.Count test guards against a procedure that returns no
                            // result set. An empty result is reported as the error "No Records
                            // Found." rather than as a success with an empty list.
                            if ((dsMyResult.Tables.Count > 0) && (dsMyResult.Tables[0].Rows.Count > 0))
                            {
                                // Each database row becomes a dictionary of strings, and null
                                // column values become empty strings. Every column named here must
                                // exist in the result set; otherwise the DataRow indexer throws
                                // ArgumentException and the whole call returns an error.
                                foreach (DataRow Row in dsMyResult.Tables[0].Rows)
                                {
                                    SubTable = new Dictionary<string, object>();
                                    SubTable.Add("TerritoryTypeName", Row["TerritoryTypeName"].ToString());
                                    SubTable.Add("TerritoryTypeId", Row["TerritoryTypeId"].ToString());
                                    SubTable.Add("TerritoryBreakupId", Row["TerritoryBreakupId"].ToString());
                                    SubTable.Add("TerritoryBreakupName", Row["TerritoryBreakupName"].ToString());
                                    SubTable.Add("IsHillstation", Row["IsHillstation"].ToString());
                                    SubTable.Add("Isapproved", Row["Isapproved"].ToString());
                                    SubTable.Add("EmployeeId", Row["EmployeeId"].ToString());
                                    SubTable.Add("ApprovedParentId", Row["ApprovedParentId"].ToString());
                                    SubTable.Add("ApprovalDateTime", Row["ApprovalDateTime"].ToString());
                                    // This per-row Status is copied from the database and is
                                    // separate from the top-level Status "success" added to the
                                    // envelope below.
                                    SubTable.Add("Status", Row["Status"].ToString());
                                    SubRow.Add(SubTable);
                                }
                            }
                            else throw new Exception("No Records Found.");

                            // The envelope pairs the collected rows with the success flag; clients
                            // read the rows under the key responseData.
                            Table = new Dictionary<string, object>();
                            Table.Add("responseData", SubRow);
                            Table.Add("Status", "success");

                            Result.Add(Table);
                            myResults = js.Serialize(Result);
                            myResults = myResults.Replace(@"\u0026", "&");
                        }
                        else throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                    else
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                }
                else
                    throw new Exception(requestData);
            }
            catch (Exception e)
            {
                // The error entry is added to SubRow, and SubRow itself is serialized. The error
                // output is therefore a bare array of entries with no responseData envelope,
                // unlike the success output.
                SubTable = new Dictionary<string, object>();
                SubTable.Add("Status", "error");
                // The message may be one of the validation texts above, the raw request text, or a
                // message raised by the database, conversion or helper calls.
                SubTable.Add("StatusMsg", e.Message.ToString());
                SubRow.Add(SubTable);
                myResults = js.Serialize(SubRow);
            }

            // Both the success and the error output pass through this final replacement of the
            // text u0026 with an ampersand.
            return myResults.Replace("u0026", "&");
        }


        /// <summary>
        /// Same request fields, authentication, output shape and ten per-row keys as
        /// Get_Offline_TerritoryBreakUp_Type. The only difference is that the data comes from
        /// TerritoryBreakup_Get_Details_BM, again keyed by the caller's own EmployeeId and the
        /// requested TerritoryBreakupId.
        /// </summary>
        public string Get_Offline_TerritoryBreakUp_Details_Get_BM(string requestData)
        {
            string myResults = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = (new System.Web.Script.Serialization.JavaScriptSerializer());
            List<Dictionary<string, object>> SubRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> SubTable;
            List<Dictionary<string, object>> Result = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> Table;

                // The request is parsed exactly as in the other methods; an empty first table
                // sends the raw request back as the error message.
                DataSet dsJson = Helper.convertJsonStringToDataSet(requestData);

                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];

                    // EmployeeId, SessionID, DeviceID and TerritoryBreakupId are required, and the
                    // first missing one is named in the error.
                    if (!dtJson.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtJson.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtJson.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtJson.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");

                    string employeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string territoryBreakupId = Convert.ToString(dtJson.Rows[0]["TerritoryBreakupId"]);


                    string[] arrSPParameters = { "@EmployeeId" };
                    object[] arrSPParamsValue = { employeeId };

                    List<SqlParameter> rtnSqlParams = new List<SqlParameter>();

                    rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters, arrSPParamsValue);

                    // The stored pair is looked up by EmployeeId; no row means the request fails
                    // with the invalid-session message.
                    object myResult = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", rtnSqlParams.ToArray());

                    if (myResult != null)
                    {
                        string[] password_N_salt = Convert.ToString(myResult).Split('|');
                        string mySessionId = Helper.Generate_N_Validate_Session(password_N_salt[0], password_N_salt[1]);

                        // Data is read only after the derived session value matches the SessionId
                        // sent by the client.
                        if (mySessionId == sessionId)
                        {
                            string[] arrSPParameters1 = { "@TerritoryBreakupId", "@EmployeeId" };
                            // Parsing either id can throw FormatException, which is returned as
                            // the error message.
                            object[] arrSPParamsValue1 = { Convert.ToInt64(territoryBreakupId), Convert.ToInt64(employeeId) };
                            rtnSqlParams = new List<SqlParameter>();

                            rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters1, arrSPParamsValue1);
                            // TerritoryBreakup_Get_Details_BM takes the same two parameters as
                            // TerritoryBreakup_Get_BM.
                            DataSet dsMyResult = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get_Details_BM", rtnSqlParams.ToArray());

                            // An empty result is reported as the error "No Records Found."
                            if ((dsMyResult.Tables.Count > 0) && (dsMyResult.Tables[0].Rows.Count > 0))
                            {
                                // The copied columns match the first method's, so the client can
                                // parse both responses with the same shape.
                                foreach (DataRow Row in dsMyResult.Tables[0].Rows)
                                {
                                    SubTable = new Dictionary<string, object>();
                                    SubTable.Add("TerritoryTypeName", Row["TerritoryTypeName"].ToString());
                                    SubTable.Add("TerritoryTypeId", Row["TerritoryTypeId"].ToString());
                                    SubTable.Add("TerritoryBreakupId", Row["TerritoryBreakupId"].ToString());
                                    SubTable.Add("TerritoryBreakupName", Row["TerritoryBreakupName"].ToString());
                                    SubTable.Add("IsHillstation", Row["IsHillstation"].ToString());
                                    SubTable.Add("Isapproved", Row["Isapproved"].ToString());
                                    SubTable.Add("EmployeeId", Row["EmployeeId"].ToString());
                                    SubTable.Add("ApprovedParentId", Row["ApprovedParentId"].ToString());
                                    SubTable.Add("ApprovalDateTime", Row["ApprovalDateTime"].ToString());
                                    SubTable.Add("Status", Row["Status"].ToString());
                                    SubRow.Add(SubTable);
                                }
                            }
                            else throw new Exception("No Records Found.");

                            Table = new Dictionary<string, object>();
                            Table.Add("responseData", SubRow);
                            Table.Add("Status", "success");

                            Result.Add(Table);
                            myResults = js.Serialize(Result);
                            myResults = myResults.Replace(@"\u0026", "&");
                        }
                        else throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                    else
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                }
                else
                    throw new Exception(requestData);
            }
            catch (Exception e)
            {
                // As in the other methods, the error output is a bare array rather than the
                // success envelope.
                SubTable = new Dictionary<string, object>();
                SubTable.Add("Status", "error");
                SubTable.Add("StatusMsg", e.Message.ToString());
                SubRow.Add(SubTable);
                myResults = js.Serialize(SubRow);
            }

            // Both paths pass through the same final u0026 replacement.
            return myResults.Replace("u0026", "&");
        }


        /// <summary>
        /// Returns business partner area names for the caller's own EmployeeId from
        /// BusinessPartnerMaster_AreaName_Get. It needs no TerritoryBreakupId, so a valid request
        /// carries only EmployeeId, SessionID and DeviceID. The authentication, output envelope and
        /// error handling are the same as in the territory breakup methods.
        /// </summary>
        public string offline_BusinessPartnerAreaName_Get(string requestData)
        {
            string myResults = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = (new System.Web.Script.Serialization.JavaScriptSerializer());
            List<Dictionary<string, object>> SubRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> SubTable;
            List<Dictionary<string, object>> Result = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> Table;

                DataSet dsJson = Helper.convertJsonStringToDataSet(requestData);

                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];

                    // Only three fields are required here; any extra fields in the request row are
                    // ignored.
                    if (!dtJson.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtJson.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtJson.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string employeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    // The session value is read here and compared with the derived value after the
                    // credential lookup.
                    string sessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);


                    string[] arrSPParameters = { "@EmployeeId" };
                    object[] arrSPParamsValue = { employeeId };

                    List<SqlParameter> rtnSqlParams = new List<SqlParameter>();

                    rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters, arrSPParamsValue);

                    // The credential lookup and its bar-separated result are handled as in the
                    // other methods.
                    object myResult = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", rtnSqlParams.ToArray());

                    if (myResult != null)
                    {
                        string[] password_N_salt = Convert.ToString(myResult).Split('|');
                        string mySessionId = Helper.Generate_N_Validate_Session(password_N_salt[0], password_N_salt[1]);

                        // The area query runs only when the derived session value equals the
                        // client's SessionId.
                        if (mySessionId == sessionId)
                        {
                            string[] arrSPParameters1 = { "@EmployeeId" };
                            // The caller's own EmployeeId is parsed as a 64-bit integer;
                            // non-numeric text throws FormatException and is returned as the error
                            // message.
                            object[] arrSPParamsValue1 = { Convert.ToInt64(employeeId) };
                            rtnSqlParams = new List<SqlParameter>();

                            rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters1, arrSPParamsValue1);
                            // The procedure receives only @EmployeeId.
                            DataSet dsMyResult = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_AreaName_Get", rtnSqlParams.ToArray());

                            // An empty area list is reported as the error "No Records Found."
                            if ((dsMyResult.Tables.Count > 0) && (dsMyResult.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow Row in dsMyResult.Tables[0].Rows)
                                {
                                    SubTable = new Dictionary<string, object>();
                                    SubTable.Add("AreaName", Row["AreaName"].ToString());
                                    // The output key AreaId is filled from the CityAreaId column,
                                    // so clients see a different name from the one the database
                                    // uses.
                                    SubTable.Add("AreaId", Row["CityAreaId"].ToString());
                                    SubTable.Add("CityName", Row["CityName"].ToString());
                                    // The key keeps the IsApproved casing, which differs from the
                                    // Isapproved key used in the territory breakup responses.
                                    SubTable.Add("IsApproved", Row["IsApproved"].ToString());
                                    SubTable.Add("EmployeeId", Row["EmployeeId"].ToString());
                                    SubRow.Add(SubTable);
                                }
                            }
                            else throw new Exception("No Records Found.");

                            // The same success envelope as the other methods: responseData holding
                            // the rows, plus Status "success".
                            Table = new Dictionary<string, object>();
                            Table.Add("responseData", SubRow);
                            Table.Add("Status", "success");

                            Result.Add(Table);
                            myResults = js.Serialize(Result);
                            // Restores ampersands escaped by the serializer, which can occur in
                            // area or city names.
                            myResults = myResults.Replace(@"\u0026", "&");
                        }
                        else throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                    else
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                }
                else
                    throw new Exception(requestData);
            }
            catch (Exception e)
            {
                // Any failure, including a missing result column, becomes a single error entry in
                // the returned array.
                SubTable = new Dictionary<string, object>();
                SubTable.Add("Status", "error");
                SubTable.Add("StatusMsg", e.Message.ToString());
                SubRow.Add(SubTable);
                myResults = js.Serialize(SubRow);
            }

            // Final u0026 replacement, applied on both paths.
            return myResults.Replace("u0026", "&");
        }

        /// <summary>
        /// Same output as offline_BusinessPartnerAreaName_Get, but the areas are fetched for a
        /// BMEmployeeId taken from the request. The caller is still authenticated by its own
        /// EmployeeId and SessionId, and a fourth required field, BMEmployeeId, is checked.
        /// </summary>
        public string offline_BusinessPartnerAreaName_Get_By_RM(string requestData)
        {
            string myResults = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = (new System.Web.Script.Serialization.JavaScriptSerializer());
            List<Dictionary<string, object>> SubRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> SubTable;
            List<Dictionary<string, object>> Result = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> Table;

                DataSet dsJson = Helper.convertJsonStringToDataSet(requestData);

                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];

                    if (!dtJson.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtJson.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtJson.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    // BMEmployeeId is checked last, so a request missing both it and an earlier
                    // field reports the earlier one.
                    if (!dtJson.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");

                    string employeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    // Read as text here and parsed to a 64-bit integer only when the area query is
                    // built.
                    string bmEmployeeId = Convert.ToString(dtJson.Rows[0]["BMEmployeeId"]);
                    string sessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);


                    string[] arrSPParameters = { "@EmployeeId" };
                    object[] arrSPParamsValue = { employeeId };

                    List<SqlParameter> rtnSqlParams = new List<SqlParameter>();

                    rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters, arrSPParamsValue);

                    // The credential lookup uses the caller's EmployeeId, not BMEmployeeId.
                    object myResult = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", rtnSqlParams.ToArray());

                    if (myResult != null)
                    {
                        string[] password_N_salt = Convert.ToString(myResult).Split('|');
                        string mySessionId = Helper.Generate_N_Validate_Session(password_N_salt[0], password_N_salt[1]);

                        // A mismatch, or no credential row at all, ends with the invalid-session
                        // error before the area query runs.
                        if (mySessionId == sessionId)
                        {
                            string[] arrSPParameters1 = { "@EmployeeId" };
                            // The data query uses BMEmployeeId, while the authentication above
                            // used EmployeeId. An empty or non-numeric BMEmployeeId throws
                            // FormatException.
                            object[] arrSPParamsValue1 = { Convert.ToInt64(bmEmployeeId) };
                            rtnSqlParams = new List<SqlParameter>();

                            rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters1, arrSPParamsValue1);
                            // Calls the same procedure as the non-RM variant; only the employee id
                            // passed to it differs.
                            DataSet dsMyResult = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_AreaName_Get", rtnSqlParams.ToArray());

                            if ((dsMyResult.Tables.Count > 0) && (dsMyResult.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow Row in dsMyResult.Tables[0].Rows)
                                {
                                    SubTable = new Dictionary<string, object>();
                                    SubTable.Add("AreaName", Row["AreaName"].ToString());
                                    // As in the non-RM variant, CityAreaId is exposed under the
                                    // key AreaId.
                                    SubTable.Add("AreaId", Row["CityAreaId"].ToString());
                                    SubTable.Add("CityName", Row["CityName"].ToString());
                                    SubTable.Add("IsApproved", Row["IsApproved"].ToString());
                                    SubTable.Add("EmployeeId", Row["EmployeeId"].ToString());
                                    SubRow.Add(SubTable);
                                }
                            }
                            else throw new Exception("No Records Found.");

                            Table = new Dictionary<string, object>();
                            Table.Add("responseData", SubRow);
                            Table.Add("Status", "success");

                            Result.Add(Table);
                            myResults = js.Serialize(Result);
                            // Restores ampersands escaped by the serializer.
                            myResults = myResults.Replace(@"\u0026", "&");
                        }
                        else throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                    else
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                }
                else
                    throw new Exception(requestData);
            }
            catch (Exception e)
            {
                // Error entry built exactly as in the other methods.
                SubTable = new Dictionary<string, object>();
                SubTable.Add("Status", "error");
                SubTable.Add("StatusMsg", e.Message.ToString());
                SubRow.Add(SubTable);
                myResults = js.Serialize(SubRow);
            }

            // Final u0026 replacement on both paths.
            return myResults.Replace("u0026", "&");
        }


        public string Get_Offline_TerritoryBreakUp_Details_Get_RM(string requestData)
        {
            string myResults = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = (new System.Web.Script.Serialization.JavaScriptSerializer());
            List<Dictionary<string, object>> SubRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> SubTable;
            List<Dictionary<string, object>> Result = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> Table;

                DataSet dsJson = Helper.convertJsonStringToDataSet(requestData);

                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];

                    // Here BMEmployeeId is checked before SessionID, so when several fields are
                    // missing the reported one can differ from the other methods.
                    if (!dtJson.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtJson.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!dtJson.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtJson.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtJson.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");

                    string employeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string bmEmployeeId = Convert.ToString(dtJson.Rows[0]["BMEmployeeId"]);
                    string sessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    // All four request values come from the first request row only.
                    string territoryBreakupId = Convert.ToString(dtJson.Rows[0]["TerritoryBreakupId"]);


                    string[] arrSPParameters = { "@EmployeeId" };
                    object[] arrSPParamsValue = { employeeId };

                    List<SqlParameter> rtnSqlParams = new List<SqlParameter>();

                    rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters, arrSPParamsValue);

                    // Authentication is tied to EmployeeId and SessionId; BMEmployeeId plays no
                    // part in it.
                    object myResult = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", rtnSqlParams.ToArray());

                    if (myResult != null)
                    {
                        string[] password_N_salt = Convert.ToString(myResult).Split('|');
                        string mySessionId = Helper.Generate_N_Validate_Session(password_N_salt[0], password_N_salt[1]);

                        if (mySessionId == sessionId)
                        {
                            // The parameter is still named @EmployeeId, but its value comes from
                            // BMEmployeeId on the next line.
                            string[] arrSPParameters1 = { "@TerritoryBreakupId","@EmployeeId" };
                            // Parsing either value as a 64-bit integer can throw FormatException,
                            // which becomes StatusMsg.
                            object[] arrSPParamsValue1 = { Convert.ToInt64(territoryBreakupId),Convert.ToInt64(bmEmployeeId) };
                            rtnSqlParams = new List<SqlParameter>();

                            rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters1, arrSPParamsValue1);
                            DataSet dsMyResult = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get_Details_BM", rtnSqlParams.ToArray());

                            // An empty result is reported as the error "No Records Found."
                            if ((dsMyResult.Tables.Count > 0) && (dsMyResult.Tables[0].Rows.Count > 0))
                            {
                                // The same ten keys as the BM details response, so clients can
                                // reuse one parser for both.
                                foreach (DataRow Row in dsMyResult.Tables[0].Rows)
                                {
                                    SubTable = new Dictionary<string, object>();
                                    SubTable.Add("TerritoryTypeName", Row["TerritoryTypeName"].ToString());
                                    SubTable.Add("TerritoryTypeId", Row["TerritoryTypeId"].ToString());
                                    SubTable.Add("TerritoryBreakupId", Row["TerritoryBreakupId"].ToString());
                                    SubTable.Add("TerritoryBreakupName", Row["TerritoryBreakupName"].ToString());
                                    SubTable.Add("IsHillstation", Row["IsHillstation"].ToString());
                                    SubTable.Add("Isapproved", Row["Isapproved"].ToString());
                                    SubTable.Add("EmployeeId", Row["EmployeeId"].ToString());
                                    SubTable.Add("ApprovedParentId", Row["ApprovedParentId"].ToString());
                                    SubTable.Add("ApprovalDateTime", Row["ApprovalDateTime"].ToString());
                                    SubTable.Add("Status", Row["Status"].ToString());
                                    SubRow.Add(SubTable);
                                }
                            }
                            else throw new Exception("No Records Found.");

                            Table = new Dictionary<string, object>();
                            Table.Add("responseData", SubRow);
                            Table.Add("Status", "success");

                            Result.Add(Table);
                            myResults = js.Serialize(Result);
                            // Restores ampersands escaped by the serializer.
                            myResults = myResults.Replace(@"\u0026", "&");
                        }
                        else throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                    else
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                }
                else
                    throw new Exception(requestData);
            }
            catch (Exception e)
            {
                // A failure inside the row loop leaves the rows already copied in SubRow, followed
                // by this error entry.
                SubTable = new Dictionary<string, object>();
                SubTable.Add("Status", "error");
                SubTable.Add("StatusMsg", e.Message.ToString());
                SubRow.Add(SubTable);
                myResults = js.Serialize(SubRow);
            }

            // Final u0026 replacement on both paths.
            return myResults.Replace("u0026", "&");
        }

        /// <summary>
        /// Fetches territory breakup rows from TerritoryBreakup_Get_new_RM for a BMEmployeeId and
        /// TerritoryBreakupId, after checking the caller's own session. Each output row has eight
        /// keys. EmployeeId, ApprovedParentId and ApprovalDateTime are not copied; a formatted
        /// CreatedDateTime is added instead.
        /// </summary>
        public string Get_Offline_TerritoryBreakUp_Type_RM(string requestData)
        {
            string myResults = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = (new System.Web.Script.Serialization.JavaScriptSerializer());
            List<Dictionary<string, object>> SubRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> SubTable;
            List<Dictionary<string, object>> Result = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> Table;

                DataSet dsJson = Helper.convertJsonStringToDataSet(requestData);

                if (dsJson.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsJson.Tables[0];

                    // Same five required fields and the same check order as
                    // Get_Offline_TerritoryBreakUp_Details_Get_RM.
                    if (!dtJson.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtJson.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!dtJson.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtJson.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtJson.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");

                    string employeeId = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string bmEmployeeId = Convert.ToString(dtJson.Rows[0]["BMEmployeeId"]);
                    string sessionId = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string territoryBreakupId = Convert.ToString(dtJson.Rows[0]["TerritoryBreakupId"]);


                    string[] arrSPParameters = { "@EmployeeId" };
                    object[] arrSPParamsValue = { employeeId };

                    List<SqlParameter> rtnSqlParams = new List<SqlParameter>();

                    rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters, arrSPParamsValue);

                    // The caller's stored credential pair is fetched by EmployeeId, as in every
                    // method here.
                    object myResult = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", rtnSqlParams.ToArray());

                    if (myResult != null)
                    {
                        string[] password_N_salt = Convert.ToString(myResult).Split('|');
                        string mySessionId = Helper.Generate_N_Validate_Session(password_N_salt[0], password_N_salt[1]);

                        // The RM query runs only after the session check passes.
                        if (mySessionId == sessionId)
                        {
                            string[] arrSPParameters1 = { "@TerritoryBreakupId", "@EmployeeId" };
                            // Both ids must parse as 64-bit integers, or FormatException is
                            // returned as the error message.
                            object[] arrSPParamsValue1 = { Convert.ToInt64(territoryBreakupId), Convert.ToInt64(bmEmployeeId) };
                            rtnSqlParams = new List<SqlParameter>();

                            rtnSqlParams = SqlHelper.Set_SQL_Parameters(arrSPParameters1, arrSPParamsValue1);
                            // Unlike the other territory methods, this one calls
                            // TerritoryBreakup_Get_new_RM.
                            DataSet dsMyResult = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get_new_RM", rtnSqlParams.ToArray());

                            // An empty result is reported as the error "No Records Found."
                            if ((dsMyResult.Tables.Count > 0) && (dsMyResult.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow Row in dsMyResult.Tables[0].Rows)
                                {
                                    SubTable = new Dictionary<string, object>();
                                    SubTable.Add("TerritoryTypeName", Row["TerritoryTypeName"].ToString());
                                    SubTable.Add("TerritoryTypeId", Row["TerritoryTypeId"].ToString());
                                    SubTable.Add("TerritoryBreakupId", Row["TerritoryBreakupId"].ToString());
                                    SubTable.Add("TerritoryBreakupName", Row["TerritoryBreakupName"].ToString());
                                    SubTable.Add("IsHillstation", Row["IsHillstation"].ToString());
                                    SubTable.Add("Isapproved", Row["Isapproved"].ToString());
                                    // The per-row Status from the database sits alongside the
                                    // top-level success Status, as in the other methods.
                                    SubTable.Add("Status", Row["Status"].ToString());
                                    // Convert.ToDateTime throws InvalidCastException on a null
                                    // database value, which turns the whole call into an error.
                                    // The format gives a two-digit day and month and a four-digit
                                    // year, and the slash is replaced by the current culture's
                                    // date separator.
                                    SubTable.Add("CreatedDateTime", Convert.ToDateTime(Row["CreatedDateTime"]).ToString("dd/MM/yyyy"));
                                    SubRow.Add(SubTable);
                                }
                            }
                            else throw new Exception("No Records Found.");

                            // The same envelope shape as the other success responses.
                            Table = new Dictionary<string, object>();
                            Table.Add("responseData", SubRow);
                            Table.Add("Status", "success");

                            Result.Add(Table);
                            myResults = js.Serialize(Result);
                            // Restores ampersands escaped by the serializer.
                            myResults = myResults.Replace(@"\u0026", "&");
                        }
                        else throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                    else
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                }
                else
                    throw new Exception(requestData);
            }
            catch (Exception e)
            {
                // Error entry built as in the other methods; StatusMsg carries the exception
                // message.
                SubTable = new Dictionary<string, object>();
                SubTable.Add("Status", "error");
                SubTable.Add("StatusMsg", e.Message.ToString());
                SubRow.Add(SubTable);
                myResults = js.Serialize(SubRow);
            }

            // Final u0026 replacement on both paths.
            return myResults.Replace("u0026", "&");
        }

    }
}
