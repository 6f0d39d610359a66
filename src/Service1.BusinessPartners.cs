/*
 * Exposes business-partner operations as methods that take a JSON request string and return a JSON
 * string: a paged partner list, a list that leaves out partners the caller already holds, a full
 * list, one partner's details, a delete request and a generated partner code. Each
 * request-handling method converts the request to a DataSet and requires rows and certain columns
 * in its first table. It then authenticates by looking up the employee with a stored procedure,
 * splitting the pipe-separated result and comparing a session value derived from it with the
 * SessionId the client sent. Only after that check passes does a method run its own stored
 * procedure and turn the rows into dictionaries. Validation throws, conversion errors and database
 * errors are all caught inside each method and returned as a serialized array holding one object
 * with Status "error" and StatusMsg. Is_BM_Employee is a helper the detail method calls to decide
 * whether a partner's location lock applies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Web.UI;


namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns one page of the employee's business partners, 25 per page, filtered by
        /// SearchText. On success the JSON is an array with one object holding responseData (one
        /// dictionary per row, limited to a fixed set of column names), Status "success" and
        /// TotalRecords taken from the procedure's RecordCount column.
        /// </summary>
        public string BusinessPartner_Get_List(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Holds the row dictionaries on success; in the catch block the same list receives the
            // single error object, so an error response is a bare array rather than the wrapped
            // success shape.
            List<Dictionary<string, object>> response_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> rowRecords;
            // Outer one-element array used only on success, wrapping responseData, Status and
            // TotalRecords.
            List<Dictionary<string, object>> message = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> MasterRecords;
                // All input fields come from the first table of the converted request, and only
                // its first row is read. If the request yields no tables, Tables[0] throws and the
                // call ends in the catch block like any other failure.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // The checks run in this order and stop at the first missing column, so the
                    // client learns of only one missing field per call. They only test that a
                    // column is present; an empty or non-numeric value passes here and fails later
                    // at a conversion.
                    if (!(dt.Columns.Contains("EmployeeId"))) throw new Exception("EmployeeId Missing");
                    // The check uses SessionID and the read below uses SessionId; DataTable column
                    // lookups by name fall back to a case-insensitive match, so one column serves
                    // both.
                    if (!(dt.Columns.Contains("SessionID"))) throw new Exception("SessionId Missing");
                    if (!(dt.Columns.Contains("DeviceID"))) throw new Exception("DeviceID Missing");
                    if (!(dt.Columns.Contains("BusinessPartnerId"))) throw new Exception("BusinessPartnerId Missing");
                    if (!(dt.Columns.Contains("SearchText"))) throw new Exception("SearchText Missing");
                    if (!(dt.Columns.Contains("PageIndex"))) throw new Exception("PageIndex Missing");

                    // Convert.ToString turns a DBNull cell into an empty string, so a blank
                    // EmployeeId reaches the login lookup as "" instead of failing here.
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);

                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);

                    string[] parametersNamesLogin = { "@EmployeeId" };
                    object[] parameterValuesLogin = { EmployeeId };
                    long ToatlCount = 0;

                    List<SqlParameter> sqlParametersLogin = new List<SqlParameter>();
                    sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesLogin, parameterValuesLogin);
                    // A null scalar means the lookup returned nothing for this employee and leads
                    // to "Invalid SessionId or EmployeeId."; any other value is treated as a
                    // pipe-separated string.
                    object employeeData = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParametersLogin.ToArray());//select username and password
                    if (employeeData != null)
                    {
                        // The scalar needs at least one '|'; with only one part, splitData[1]
                        // throws and the client receives that out-of-range exception's message as
                        // StatusMsg.
                        string[] splitData = Convert.ToString(employeeData).Split('|');
                        // Both parts go to Helper.Generate_N_Validate_Session, and its return
                        // value must match the client's SessionId exactly, since string == is an
                        // ordinal, case-sensitive comparison.
                        string ValidateSessionID = Helper.Generate_N_Validate_Session(splitData[0], splitData[1]);//Validate Session Id
                        if (ValidateSessionID == SessionId)
                        {
                            // PageIndex passes through Convert.ToInt16, so it must be a whole
                            // number from -32768 to 32767; an empty or larger value throws and is
                            // returned as an error. A negative value is not rejected here.
                            int PageIndex = Convert.ToInt16(Convert.ToString(dt.Rows[0]["PageIndex"]));
                            // Page size is fixed on the server; the client only chooses which page
                            // it wants.
                            int PageSize = 25;
                            string SearchText = Convert.ToString(dt.Rows[0]["SearchText"]);

                            // Arguments go to the procedure by position: partner id, employee id,
                            // page index, page size, search text. Both ids go through
                            // Convert.ToInt64, so a non-numeric BusinessPartnerId fails here even
                            // though the session check has already passed.
                            DataSet dsBusinessPartnerList = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_List_4_App_By_EmployeeId", Convert.ToInt64(BusinessPartnerId), Convert.ToInt64(EmployeeId), PageIndex, PageSize, SearchText);

                            // An empty result is reported as the error "No Records Found." rather
                            // than as a success with an empty responseData.
                            if (dsBusinessPartnerList.Tables.Count > 0 && dsBusinessPartnerList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsBusinessPartnerList.Tables[0].Rows)
                                {
                                    MasterRecords = new Dictionary<string, object>();

                                    // Only the column names in the chain below are copied, and any
                                    // other column is dropped; a listed name missing from the
                                    // result just leaves that key out. BusinessName, StateName and
                                    // CityName go through Convert.ToString so DBNull becomes "",
                                    // while the other listed columns keep the raw cell value.
                                    foreach (DataColumn MasterColumn in dsBusinessPartnerList.Tables[0].Columns)
                                    {
                                        // RecordCount is not put into the row. Every row
                                        // overwrites ToatlCount, so the last row's value becomes
                                        // TotalRecords; if the last row carries 57, TotalRecords
                                        // is "57" whatever the page size.
                                        if (Convert.ToString(MasterColumn.ColumnName) == "RecordCount")
                                            ToatlCount = Convert.ToInt64(dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "BusinessPartnerId")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "Code")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "FirstName")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "LastName")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "CustomerTypeName")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "BusinessName")
                                            MasterRecords.Add(MasterColumn.ColumnName, Convert.ToString(dr[MasterColumn]));
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "EmailId")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "Latitude")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "Longitude")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "StateName")
                                            MasterRecords.Add(MasterColumn.ColumnName, Convert.ToString(dr[MasterColumn]));
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "CityName")
                                            MasterRecords.Add(MasterColumn.ColumnName, Convert.ToString(dr[MasterColumn]));
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "Landmark")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "AreaName")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "Phone1")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "IsApproved")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "BestDaytoVisit")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "IsDelete")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                    }

                                    response_Record.Add(MasterRecords);
                                }
                                // This object is built only after every row has been processed, so
                                // a conversion failure on any row, such as a non-numeric
                                // RecordCount, drops the whole page and returns an error instead.
                                rowRecords = new Dictionary<string, object>();
                                rowRecords.Add("responseData", response_Record);
                                rowRecords.Add("Status", "success");
                                // Sent as a string, not a number; it is "0" when the result has no
                                // RecordCount column.
                                rowRecords.Add("TotalRecords", Convert.ToString(ToatlCount));
                                message.Add(rowRecords);
                                result = serializer.Serialize(message);
                                result = result.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            // Each throw in this chain is caught by the catch block below, which
                            // turns its message into the StatusMsg of an error response.
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // When the first table has no rows, the exception message is the raw request
                    // JSON, so the client gets its own request back in StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Error objects carry only Status and StatusMsg, with no responseData or
                // TotalRecords key.
                rowRecords = new Dictionary<string, object>();
                rowRecords.Add("Status", "error");
                rowRecords.Add("StatusMsg", ex.Message.ToString());
                response_Record.Add(rowRecords);
                result = serializer.Serialize(response_Record);
            }
            // This Replace runs on both success and error output.
            return result.Replace(@"u0026", @"&");
        }

        /// <summary>
        /// Returns every partner the procedure lists for the employee and SearchText, except those
        /// whose ids appear in the request's BusinessPartnerList table. Each returned row has the
        /// same ten keys, including CustomerTypeId, and there is no paging.
        /// </summary>
        public string BusinessPartner_Get_List_4_FieldVisit(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> rowRecords;
            List<Dictionary<string, object>> message = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> MasterRecords;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // The ids to leave out come from a second request table found by name, not by
                    // position; without that table dtAssignedList is null and the column check
                    // below throws, ending in an error response.
                    DataTable dtAssignedList = ds.Tables["BusinessPartnerList"];
                    DataTable dt = ds.Tables[0];
                    if (!(dt.Columns.Contains("EmployeeId"))) throw new Exception("EmployeeId Missing");
                    if (!(dt.Columns.Contains("SessionID"))) throw new Exception("SessionId Missing");
                    if (!(dt.Columns.Contains("DeviceID"))) throw new Exception("DeviceID Missing");
                    if (!(dt.Columns.Contains("SearchText"))) throw new Exception("SearchText Missing");
                    // Only the column's presence is checked; the table may have no rows, and then
                    // nothing with a real id is left out.
                    if (!(dtAssignedList.Columns.Contains("BusinessPartnerId"))) throw new Exception("BusinessPartnerId Missing in Business Partner List");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);

                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    // Collects the ids to leave out as one comma-joined string, which is split
                    // back into an array further down.
                    string BusinessPartnerIds = "";

                    string[] parametersNamesLogin = { "@EmployeeId" };
                    object[] parameterValuesLogin = { EmployeeId };
                    long ToatlCount = 0;

                    List<SqlParameter> sqlParametersLogin = new List<SqlParameter>();
                    sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesLogin, parameterValuesLogin);
                    object employeeData = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParametersLogin.ToArray());//select username and password
                    if (employeeData != null)
                    {
                        string[] splitData = Convert.ToString(employeeData).Split('|');
                        string ValidateSessionID =  Helper.Generate_N_Validate_Session(splitData[0], splitData[1]);//Validate Session Id
                        if (ValidateSessionID == SessionId)
                        {
                            foreach (DataRow dr in dtAssignedList.Rows)
                            {
                                // Example: rows with ids 12 and 40 build "12" first and then
                                // "12,40".
                                BusinessPartnerIds = BusinessPartnerIds.Length == 0 ? Convert.ToString(dr["BusinessPartnerId"]) : BusinessPartnerIds + ',' + Convert.ToString(dr["BusinessPartnerId"]);
                            }

                            string SearchText = Convert.ToString(dt.Rows[0]["SearchText"]);
                            // From "12,40" Split gives "12" and "40"; from an empty string it
                            // gives one empty element, which matches no partner with a non-null
                            // id.
                            string[] assignedArray = BusinessPartnerIds.Split(',');

                            // Unlike the paged list, this procedure receives only the employee id
                            // and the search text, so the whole matching set comes back and is
                            // filtered in memory.
                            DataSet dsBusinessPartnerList = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_4_FieldVisit", Convert.ToInt64(EmployeeId), SearchText);

                            if (dsBusinessPartnerList.Tables.Count > 0 && dsBusinessPartnerList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsBusinessPartnerList.Tables[0].Rows)
                                {
                                    // LINQ Contains compares strings by exact ordinal equality, so
                                    // the row id "12" is left out by "12" but not by "012" or "
                                    // 12".
                                    if(assignedArray.Contains(Convert.ToString(dr["BusinessPartnerId"])) == false)
                                    {
                                        // Unlike the column loop in BusinessPartner_Get_List,
                                        // fields are read by name here, so every named column must
                                        // be in the result or the row indexer throws and the whole
                                        // call returns an error.
                                        MasterRecords = new Dictionary<string, object>();
                                        // BusinessPartnerId is sent as a string in this list,
                                        // while Code and the other raw fields keep the cell's own
                                        // type.
                                        MasterRecords.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                        MasterRecords.Add("Code", dr["Code"]);
                                        MasterRecords.Add("FirstName", dr["FirstName"]);
                                        MasterRecords.Add("LastName", dr["LastName"]);
                                        MasterRecords.Add("CustomerTypeName", dr["CustomerTypeName"]);
                                        MasterRecords.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                        MasterRecords.Add("Phone1", dr["Phone1"]);
                                        MasterRecords.Add("IsApproved", dr["IsApproved"]);
                                        MasterRecords.Add("CustomerTypeId", dr["CustomerTypeId"]);
                                        // When AreaName is DBNull the partner's StateName is sent
                                        // under the AreaName key instead.
                                        MasterRecords.Add("AreaName", (dr["AreaName"] == DBNull.Value) ? dr["StateName"] : dr["AreaName"]);
                                        response_Record.Add(MasterRecords);
                                    }

                                }
                                // If every returned partner was left out, responseData is an empty
                                // list but Status is still "success", because the empty check
                                // above runs before filtering.
                                rowRecords = new Dictionary<string, object>();
                                rowRecords.Add("responseData", response_Record);
                                rowRecords.Add("Status", "success");
                                rowRecords.Add("TotalRecords", Convert.ToString(ToatlCount));
                                message.Add(rowRecords);
                                result = serializer.Serialize(message);
                                result = result.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // Same echo of the raw request as in the other methods when the first table is
                    // empty.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                rowRecords = new Dictionary<string, object>();
                rowRecords.Add("Status", "error");
                rowRecords.Add("StatusMsg", ex.Message.ToString());
                response_Record.Add(rowRecords);
                result = serializer.Serialize(response_Record);
            }
            return result.Replace(@"u0026", @"&");
        }

        /// <summary>
        /// Returns every partner in the employee's full list with six fields each, and no paging,
        /// search text or TotalRecords. The request needs only EmployeeId, SessionID and DeviceID.
        /// </summary>
        public string BusinessPartner_Get_List_All(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> rowRecords;
            List<Dictionary<string, object>> message = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> MasterRecords;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!(dt.Columns.Contains("EmployeeId"))) throw new Exception("EmployeeId Missing");
                    if (!(dt.Columns.Contains("SessionID"))) throw new Exception("SessionId Missing");
                    if (!(dt.Columns.Contains("DeviceID"))) throw new Exception("DeviceID Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);

                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] parametersNamesLogin = { "@EmployeeId" };
                    object[] parameterValuesLogin = { EmployeeId };

                    List<SqlParameter> sqlParametersLogin = new List<SqlParameter>();
                    sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesLogin, parameterValuesLogin);
                    object employeeData = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParametersLogin.ToArray());//select username and password
                    if (employeeData != null)
                    {
                        string[] splitData = Convert.ToString(employeeData).Split('|');
                        string ValidateSessionID =  Helper.Generate_N_Validate_Session(splitData[0], splitData[1]);//Validate Session Id
                        if (ValidateSessionID == SessionId)
                        {
                            // The procedure receives only the employee id, converted with
                            // Convert.ToInt64 after the session check.
                            DataSet dsBusinessPartnerList = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_All_List_4_App_By_EmployeeId", Convert.ToInt64(EmployeeId));

                            if (dsBusinessPartnerList.Tables.Count > 0 && dsBusinessPartnerList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsBusinessPartnerList.Tables[0].Rows)
                                {
                                    MasterRecords = new Dictionary<string, object>();

                                    // Columns outside the six named below are ignored. AreaName
                                    // falls back to StateName when null, reading StateName by
                                    // name, so that column must exist whenever an AreaName is
                                    // null; here BusinessName, CustomerTypeName and AreaName are
                                    // all sent as strings.
                                    foreach (DataColumn MasterColumn in dsBusinessPartnerList.Tables[0].Columns)
                                    {
                                        if (Convert.ToString(MasterColumn.ColumnName) == "BusinessPartnerId")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "FirstName")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "LastName")
                                            MasterRecords.Add(MasterColumn.ColumnName, dr[MasterColumn]);
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "BusinessName")
                                            MasterRecords.Add(MasterColumn.ColumnName, Convert.ToString(dr[MasterColumn]));
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "CustomerTypeName")
                                            MasterRecords.Add(MasterColumn.ColumnName, Convert.ToString(dr[MasterColumn]));
                                        else if (Convert.ToString(MasterColumn.ColumnName) == "AreaName")
                                            MasterRecords.Add(MasterColumn.ColumnName, (dr[MasterColumn] == DBNull.Value) ? Convert.ToString(dr["StateName"]) : Convert.ToString(dr[MasterColumn]));
                                    }

                                    response_Record.Add(MasterRecords);
                                }
                                // The success object in this method has no TotalRecords key.
                                rowRecords = new Dictionary<string, object>();
                                rowRecords.Add("responseData", response_Record);
                                rowRecords.Add("Status", "success");
                                message.Add(rowRecords);
                                result = serializer.Serialize(message);
                                result = result.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                rowRecords = new Dictionary<string, object>();
                rowRecords.Add("Status", "error");
                rowRecords.Add("StatusMsg", ex.Message.ToString());
                response_Record.Add(rowRecords);
                result = serializer.Serialize(response_Record);
            }
            return result.Replace(@"u0026", @"&");
        }

        /// <summary>
        /// Returns every column of the partner row or rows for one BusinessPartnerId, all as
        /// strings, after the session check and, for some employees, a location-lock check. Dates
        /// become day/month/year text, SchemeOpted becomes Yes or No, and null cells become empty
        /// strings.
        /// </summary>
        public string BusinessPartner_Get_List_By_BusinessPartnerId(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> rowRecords;
            List<Dictionary<string, object>> message = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> MasterRecords;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!(dt.Columns.Contains("EmployeeId"))) throw new Exception("EmployeeId Missing");
                    if (!(dt.Columns.Contains("SessionID"))) throw new Exception("SessionId Missing");
                    if (!(dt.Columns.Contains("DeviceID"))) throw new Exception("DeviceID Missing");
                    if (!(dt.Columns.Contains("BusinessPartnerId"))) throw new Exception("BusinessPartnerId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);

                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);

                    string[] parametersNamesLogin = { "@EmployeeId" };
                    object[] parameterValuesLogin = { EmployeeId };

                    List<SqlParameter> sqlParametersLogin = new List<SqlParameter>();
                    sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesLogin, parameterValuesLogin);
                    object employeeData = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParametersLogin.ToArray());//select username and password
                    if (employeeData != null)
                    {
                        string[] splitData = Convert.ToString(employeeData).Split('|');
                        string ValidateSessionID =  Helper.Generate_N_Validate_Session(splitData[0], splitData[1]);//Validate Session Id
                        if (ValidateSessionID == SessionId)
                        {
                            // The id must convert with Convert.ToInt64; an empty or non-numeric
                            // value fails here with a format error.
                            DataSet dsBusinessPartnerList = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get", Convert.ToInt64(BusinessPartnerId));

                            if (dsBusinessPartnerList.Tables.Count > 0 && dsBusinessPartnerList.Tables[0].Rows.Count > 0)
                            {
                                // Is_BM_Employee receives the first pipe-separated field of the
                                // login lookup, which must be numeric. Only when it returns true
                                // does a true LockLocation stop the call with the locked message
                                // before any row is returned; other employees get the details
                                // whatever the lock says.
                                if(Is_BM_Employee(Convert.ToInt64(splitData[0])))
                                {
                                    // Only row 0 is checked, and Convert.ToBoolean throws on a
                                    // DBNull LockLocation, so for these employees that column must
                                    // be non-null.
                                    if (Convert.ToBoolean(dsBusinessPartnerList.Tables[0].Rows[0]["LockLocation"])) throw new Exception("Retailer location is Locked, please contact Admin");
                                }
                                foreach (DataRow dr in dsBusinessPartnerList.Tables[0].Rows)
                                {
                                    MasterRecords = new Dictionary<string, object>();

                                    // Unlike the list methods, every column is copied, so a column
                                    // added to the procedure's result shows up in the response.
                                    // SchemeOpted maps null to "No", true to "Yes" and false to
                                    // "No".
                                    foreach (DataColumn MasterColumn in dsBusinessPartnerList.Tables[0].Columns)
                                    {
                                        // The three date columns use dd/MM/yyyy, where / is
                                        // replaced by the current culture's date separator; null
                                        // dates become "" and a non-date value makes
                                        // Convert.ToDateTime throw.
                                        if ((MasterColumn.ColumnName == "CreatedDateTime") || (MasterColumn.ColumnName == "ApprovalDateTime") || (MasterColumn.ColumnName == "RegistrationDate"))
                                            MasterRecords.Add(MasterColumn.ColumnName, (dr[MasterColumn] == DBNull.Value) ? "" : Convert.ToDateTime(dr[MasterColumn]).ToString("dd/MM/yyyy"));
                                        else if (MasterColumn.ColumnName == "SchemeOpted")
                                            MasterRecords.Add(MasterColumn.ColumnName, (dr[MasterColumn] == DBNull.Value) ? "No" : Convert.ToBoolean(dr[MasterColumn]) ? "Yes" : "No");
                                        else
                                            MasterRecords.Add(MasterColumn.ColumnName, (dr[MasterColumn] == DBNull.Value) ? "" : Convert.ToString(dr[MasterColumn]));
                                    }

                                        // One dictionary per returned row, so the response keeps
                                        // the list shape even though a single id is asked for.
                                        response_Record.Add(MasterRecords);
                                    
                                }
                                rowRecords = new Dictionary<string, object>();
                                rowRecords.Add("responseData", response_Record);
                                rowRecords.Add("Status", "success");
                                message.Add(rowRecords);
                                result = serializer.Serialize(message);
                                result = result.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                rowRecords = new Dictionary<string, object>();
                rowRecords.Add("Status", "error");
                rowRecords.Add("StatusMsg", ex.Message.ToString());
                response_Record.Add(rowRecords);
                result = serializer.Serialize(response_Record);
            }
            return result.Replace(@"u0026", @"&");
        }
        /// <summary>
        /// Asks the Is_Employee_BM procedure about the given employee and returns true only when
        /// the scalar converts to 1, so 0 or 2 both give false. A null result converts to 0 and
        /// gives false. A DBNull or non-numeric result makes Convert.ToInt16 throw, which is not
        /// caught here and reaches the caller's catch block.
        /// </summary>
        public bool Is_BM_Employee(long employeeId)
        {
            List<SqlParameter> sqlParametersLogin = new List<SqlParameter>();
            string[] parametersNamesLogin = { "@EmployeeId" };
            object[] parameterValuesLogin = { employeeId };

            sqlParametersLogin = new List<SqlParameter>();
            sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesLogin, parameterValuesLogin);
            object data = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Is_Employee_BM", sqlParametersLogin.ToArray());
            return ((Convert.ToInt16(data) == 1) ? true : false);
        }
        /// <summary>
        /// Asks the BusinessPartnerMaster_Delete procedure to delete one partner after the usual
        /// session check, and reports success or refusal from the procedure's scalar result. Its
        /// success response is a bare array holding Status and StatusMsg, the same shape as an
        /// error object.
        /// </summary>
        public string BusinessPartner_Delete_By_BusinessPartnerId(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> rowRecords;
            List<Dictionary<string, object>> message = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> MasterRecords;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!(dt.Columns.Contains("EmployeeId"))) throw new Exception("EmployeeId Missing");
                    if (!(dt.Columns.Contains("SessionID"))) throw new Exception("SessionId Missing");
                    if (!(dt.Columns.Contains("DeviceID"))) throw new Exception("DeviceID Missing");
                    if (!(dt.Columns.Contains("BusinessPartnerId"))) throw new Exception("BusinessPartnerId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);

                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] parametersNamesLogin = { "@EmployeeId" };
                    object[] parameterValuesLogin = { EmployeeId };

                    List<SqlParameter> sqlParametersLogin = new List<SqlParameter>();
                    sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesLogin, parameterValuesLogin);
                    object employeeData = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParametersLogin.ToArray());//select username and password
                    if (employeeData != null)
                    {
                        string[] splitData = Convert.ToString(employeeData).Split('|');
                        string ValidateSessionID = Helper.Generate_N_Validate_Session(splitData[0], splitData[1]);//Validate Session Id
                        if (ValidateSessionID == SessionId)
                        {
                            // Read from the request only after the session check; Convert.ToInt64
                            // fails on an empty or non-numeric id, so an error is returned before
                            // the procedure runs.
                            long BusinessPartnerId = Convert.ToInt64(dt.Rows[0]["BusinessPartnerId"]); 

                            string[] parametersNamesOrder = { "@BusinessPartnerId" };
                            object[] parameterValuesOrder = { BusinessPartnerId };

                            // The delete call gets a new parameter list, reusing the variable that
                            // held the login parameters.
                            sqlParametersLogin = new List<SqlParameter>();
                            sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesOrder, parameterValuesOrder);

                            // The procedure's scalar decides the outcome: 0 produces the refusal
                            // below about existing orders, and any other integer counts as
                            // success. A null scalar converts to 0 through Convert.ToInt32 and is
                            // reported as that refusal too.
                            int validate = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "BusinessPartnerMaster_Delete", sqlParametersLogin.ToArray()));

                            if (validate == 0)
                                throw new Exception("Cannot delete Business Partner as we found order against Business Partner.");

                            rowRecords = new Dictionary<string, object>();
                            rowRecords.Add("Status", "success");
                            // Fixed success text, returned whenever the scalar is non-zero.
                            rowRecords.Add("StatusMsg", "Business Partner deleted request send to admin");
                            response_Record.Add(rowRecords);
                            result = serializer.Serialize(response_Record);
                            result = result.Replace(@"\u0026", "&");
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                rowRecords = new Dictionary<string, object>();
                rowRecords.Add("Status", "error");
                rowRecords.Add("StatusMsg", ex.Message.ToString());
                response_Record.Add(rowRecords);
                result = serializer.Serialize(response_Record);
            }
            return result;
        }

        /// <summary>
        /// Builds a suggested partner code from the first two letters of CustomerTypeName in upper
        /// case, followed by a number made from a stored count, the employee id, the customer type
        /// id and a random offset. The code is returned in the StatusMsg of a success object.
        /// </summary>
        public string BusinessPartner_Get_BusinessAutoCode(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> rowRecords;
            List<Dictionary<string, object>> message = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> MasterRecords;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!(dt.Columns.Contains("EmployeeId"))) throw new Exception("EmployeeId Missing");
                    if (!(dt.Columns.Contains("SessionID"))) throw new Exception("SessionId Missing");
                    if (!(dt.Columns.Contains("DeviceID"))) throw new Exception("DeviceID Missing");
                    if (!(dt.Columns.Contains("CustomerTypeId"))) throw new Exception("CustomerTypeId Missing");
                    if (!(dt.Columns.Contains("CustomerTypeName"))) throw new Exception("CustomerTypeName Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);

                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string CustomerTypeId = Convert.ToString(dt.Rows[0]["CustomerTypeId"]);
                    string CustomerTypeName = Convert.ToString(dt.Rows[0]["CustomerTypeName"]);

                    string[] parametersNamesLogin = { "@EmployeeId" };
                    object[] parameterValuesLogin = { EmployeeId };

                    List<SqlParameter> sqlParametersLogin = new List<SqlParameter>();
                    sqlParametersLogin = SqlHelper.Set_SQL_Parameters(parametersNamesLogin, parameterValuesLogin);
                    object employeeData = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParametersLogin.ToArray());//select username and password
                    if (employeeData != null)
                    {
                        string[] splitData = Convert.ToString(employeeData).Split('|');
                        string ValidateSessionID = Helper.Generate_N_Validate_Session(splitData[0], splitData[1]);//Validate Session Id
                        if (ValidateSessionID == SessionId)
                        {

                            Random r = new Random();


                            // This SqlHelper overload receives the procedure name followed by the
                            // parameter values CustomerTypeId and EmployeeId, passed as strings in
                            // that order.
                            object dataCount = SqlHelper.ExecuteScalar(connString, "BusinessPartnerMaster_Get_Count_By_CustomerTypeId", CustomerTypeId,EmployeeId);

                            // EmpId is the employee id plus the customer type id plus a random
                            // integer from 0 to 9999, so two calls with the same inputs can give
                            // different codes. CustomerTypeId goes through Convert.ToInt16 and
                            // must lie within -32768 to 32767.
                            long EmpId = Convert.ToInt64(EmployeeId) + Convert.ToInt16(CustomerTypeId) + r.Next(10000);

                            // count is the stored count plus 1 plus EmpId, with EmpId standing in
                            // for a DBNull count. Example: EmployeeId 100, CustomerTypeId 3 and a
                            // draw of 500 give EmpId 603; a stored count of 7 gives 7 + 1 + 603 =
                            // 611, a DBNull count gives 603 + 1 + 603 = 1207, and a null scalar
                            // converts to 0 and gives 604.
                            long count = ((dataCount == DBNull.Value) ? EmpId : Convert.ToInt64(dataCount)) + (1 + EmpId);

                            // Continuing the example, CustomerTypeName "Retailer" gives "RE" and
                            // the code "RE611". A name shorter than two characters makes Substring
                            // throw, so the call returns an error; Trim runs after Substring, so a
                            // leading space leaves a one-letter prefix.
                            string CustId = CustomerTypeName.Substring(0,2).Trim().ToUpper() + count.ToString();

                            // Only this success object is returned, with the generated code in
                            // StatusMsg.
                            rowRecords = new Dictionary<string, object>();
                            rowRecords.Add("Status", "success");
                            rowRecords.Add("StatusMsg", CustId);
                            response_Record.Add(rowRecords);
                            result = serializer.Serialize(response_Record);
                            result = result.Replace(@"\u0026", "&");
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                rowRecords = new Dictionary<string, object>();
                rowRecords.Add("Status", "error");
                rowRecords.Add("StatusMsg", ex.Message.ToString());
                response_Record.Add(rowRecords);
                result = serializer.Serialize(response_Record);
            }
            return result;
        }
    }
}
