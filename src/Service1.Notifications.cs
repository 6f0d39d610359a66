/*
 * Implements service operations that take a JSON request string and return a JSON string:
 * territory pairs, notification listing and status updates, unfinished visit details with manager
 * names, popup message acknowledgements and feedback submission. Each public operation follows the
 * same path. Helper.convertJsonStringToDataSet turns the request into a DataSet and required
 * columns are checked on the first table. The employee's stored login value is then fetched and
 * passed to Helper.Generate_N_Validate_Session, and the operation's stored procedures run only
 * when the result equals the client's SessionId. Any exception, including those thrown on purpose
 * for missing columns or bad sessions, is caught and returned as an array holding one object with
 * Status "error" and StatusMsg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns a pairing of the requested territory breakup with each row that
        /// TerritoryBreakup_Get returns for the employee, except pairings for which
        /// doesTerritoryBreakUpRouteExists_4_Filter returns true. Each entry has a display name
        /// joined by "↔" and an id pair joined by "|", so requested id 12 and row id 30 give
        /// "12|30". An empty result list becomes the "No Records Found." error rather than an empty
        /// success.
        /// </summary>
        public string Offline_Territory_Marketwise_Get_Filter(string requestData)
        {
            string res = "";
            System.Web.Script.Serialization.JavaScriptSerializer jSearializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> ResponseDataArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> ResponseData;
            List<Dictionary<string, object>> ResponseFinal = new List<Dictionary<string, object>>();
            try
            {
                // Only the first row of the first table is read for the caller's identity and
                // filter values.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtResult = ds.Tables[0];
                    if (!dtResult.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    // DataColumnCollection.Contains and the row indexer both fall back to
                    // case-insensitive name matching, so the check for "SessionID" and the read of
                    // "SessionId" below refer to the same column.
                    if (!dtResult.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtResult.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtResult.Columns.Contains("TerritoryBreakUpId")) { throw new Exception("TerritoryBreakUpId Missing"); }
                    string EmployeeId = Convert.ToString(dtResult.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtResult.Rows[0]["SessionId"]);
                    // A blank TerritoryBreakUpId becomes 0, and unless TerritoryBreakup_Get
                    // returns a row with id 0 the Select below finds nothing and the call ends
                    // with "No Records Found.". A non-numeric value makes Convert.ToInt64 throw,
                    // which is reported through the catch block.
                    long iTerritoryBreakUpId = string.IsNullOrEmpty(Convert.ToString(dtResult.Rows[0]["TerritoryBreakUpId"])) ? 0 : Convert.ToInt64(dtResult.Rows[0]["TerritoryBreakUpId"]);
                    string[] parameter = new string[] { "@EmployeeId" };
                    object[] values = new object[] { EmployeeId };
                    List<SqlParameter> sqlparameters = new List<SqlParameter>();
                    sqlparameters = SqlHelper.Set_SQL_Parameters(parameter, values);
                    // The employee id is sent here as a string. A null scalar means no login value
                    // was found, and the call fails with the session message.
                    object sSessionID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameters.ToArray());
                    if (sSessionID != null)
                    {
                        // The stored value is expected to hold two parts separated by "|". A value
                        // without "|" makes arr[1] throw, and the catch block reports it.
                        string[] arr = Convert.ToString(sSessionID).Split('|');
                        string sGeneratedsession = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        // This is an exact, case-sensitive string comparison with the SessionId
                        // sent by the client.
                        if (sGeneratedsession == SessionId)
                        {
                            string[] parameterNames = new string[] { "@TerritoryBreakupId", "@EmployeeId" };
                            // TerritoryBreakupId is sent as 0 rather than the requested id, and
                            // the requested breakup is picked out of the returned table in memory
                            // below. EmployeeId must parse as a long here.
                            object[] parameterValues = new object[] { 0, Convert.ToInt64(EmployeeId) };
                            sqlparameters = new List<SqlParameter>();
                            sqlparameters = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValues);
                            DataSet dsTerritoryBreakup = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get", sqlparameters.ToArray());
                            if (dsTerritoryBreakup.Tables.Count > 0 && dsTerritoryBreakup.Tables[0].Rows.Count > 0)
                            {
                                // The filter compares against the numeric id written as text.
                                // drsSelectedTerritory[0] supplies the left-hand name of every
                                // pair, so only the first match is used if several rows share the
                                // id.
                                DataRow[] drsSelectedTerritory = dsTerritoryBreakup.Tables[0].Select("TerritoryBreakupId='" + iTerritoryBreakUpId.ToString() + "'");
                                if (drsSelectedTerritory.Count() > 0)
                                {
                                    // Every returned row is considered, including the selected
                                    // breakup itself. Whether a row is skipped depends only on
                                    // what doesTerritoryBreakUpRouteExists_4_Filter returns for
                                    // the employee, the selected id and the row's id.
                                    foreach (DataRow item in dsTerritoryBreakup.Tables[0].Rows)
                                    {
                                        if ((doesTerritoryBreakUpRouteExists_4_Filter(Convert.ToInt64(EmployeeId), iTerritoryBreakUpId, Convert.ToInt64(item["TerritoryBreakupId"].ToString())) == false))
                                        {
                                            ResponseData = new Dictionary<string, object>();
                                            // For example, a selected name "North" and a row name
                                            // "East" give "North↔East".
                                            ResponseData.Add("TerritoryBreakupName", Convert.ToString(drsSelectedTerritory[0]["TerritoryBreakupName"]) + "↔" + item["TerritoryBreakupName"].ToString());
                                            ResponseData.Add("TerritoryBreakupId", iTerritoryBreakUpId.ToString() + "|" + item["TerritoryBreakupId"].ToString());
                                            ResponseDataArray.Add(ResponseData);

                                        }

                                    }

                                }
                                // This is reached both when the requested id is not in the table
                                // and when every pairing was filtered out.
                                if (ResponseDataArray.Count == 0)
                                {
                                    throw new Exception("No Records Found.");
                                }
                                // On success the response is an array of one object, with
                                // responseData holding the list and Status "success".
                                ResponseData = new Dictionary<string, object>();
                                ResponseData.Add("responseData", ResponseDataArray);
                                ResponseData.Add("Status", "success");
                                ResponseFinal.Add(ResponseData);
                                res = jSearializer.Serialize(ResponseFinal);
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
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }

                }
                else
                {
                    // When the first table has no rows, the raw request text itself becomes the
                    // error message returned to the caller.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // A failure part way through a loop leaves earlier entries in ResponseDataArray,
                // and the error object is appended after them before serializing.
                ResponseData = new Dictionary<string, object>();
                ResponseData.Add("Status", "error");
                ResponseData.Add("StatusMsg", ex.Message.ToString());
                ResponseDataArray.Add(ResponseData);
                res = jSearializer.Serialize(ResponseDataArray);
            }
            return res;
        }
        /// <summary>
        /// Stores one notification row through Notification_Details_Save, but only when the sender
        /// id is positive; zero or negative sender ids are ignored without any signal. The values
        /// are passed as a positional list without parameter names, so their order, starting with
        /// the literal 0, is what ties each one to a procedure parameter. Nothing is caught here,
        /// so database errors reach the caller.
        /// </summary>
        protected void Add_Notification_Details(long SenderEmployeeId, string MessageText, string EventName, long ReceiverEmployeeId)
        {
            if (SenderEmployeeId > 0)
            {

                SqlHelper.ExecuteNonQuery(connString, "Notification_Details_Save",
               0, SenderEmployeeId, MessageText, EventName, ReceiverEmployeeId);
            }
        }
        public string Get_Notification_Details(string requestData)
        {
            string res = "";
            System.Web.Script.Serialization.JavaScriptSerializer jSearializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> ResponseDataArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> ResponseData;
            List<Dictionary<string, object>> ResponseFinal = new List<Dictionary<string, object>>();
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtResult = ds.Tables[0];
                    if (!dtResult.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtResult.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtResult.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    string EmployeeId = Convert.ToString(dtResult.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtResult.Rows[0]["SessionId"]);
                    string[] parameter = new string[] { "@EmployeeId" };
                    object[] values = new object[] { EmployeeId };
                    List<SqlParameter> sqlparameters = new List<SqlParameter>();
                    sqlparameters = SqlHelper.Set_SQL_Parameters(parameter, values);
                    object sSessionID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameters.ToArray());
                    if (sSessionID != null)
                    {
                        string[] arr = Convert.ToString(sSessionID).Split('|');
                        string sGeneratedsession = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (sGeneratedsession == SessionId)
                        {

                            string[] parameterNames = new string[] { "@ReceiverEmployeeId" };
                            // EmployeeId must be numeric here, though the login lookup above took
                            // it as a string.
                            object[] parameterValues = new object[] {Convert.ToInt64(EmployeeId) };
                            sqlparameters = new List<SqlParameter>();
                            sqlparameters = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValues);
                            DataSet dsNotification = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Notification_Details_Get", sqlparameters.ToArray());
                            // An empty notification list ends in the "No Records Found." error, so
                            // clients see an error rather than an empty success when there is
                            // nothing to show.
                            if (dsNotification.Tables.Count > 0 && dsNotification.Tables[0].Rows.Count >0)
                            {
                                foreach (DataRow item in dsNotification.Tables[0].Rows)
                                {
                                    // Convert.ToString turns a null or DBNull result into an empty
                                    // string, so a name that is not found leaves the name blank
                                    // instead of failing the row.
                                    string SenderEmployeeName = Convert.ToString(SqlHelper.ExecuteScalar(connString, "EmployeeMaster_GetName_By_EmployeeId",
                                    Convert.ToInt64(item["SenderEmployeeId"].ToString())));
                                    string ReceiverEmployeeName = Convert.ToString(SqlHelper.ExecuteScalar(connString, "EmployeeMaster_GetName_By_EmployeeId",
                                    Convert.ToInt64(item["ReceiverEmployeeId"].ToString())));
                                    ResponseData = new Dictionary<string, object>();
                                    ResponseData.Add("MessageId", item["MessageId"].ToString());
                                    ResponseData.Add("SenderEmployeeId", item["SenderEmployeeId"].ToString() );
                                    ResponseData.Add("SenderEmployeeName", SenderEmployeeName);
                                    ResponseData.Add("MessageText", item["MessageText"].ToString());
                                    // EventName is prefixed with the sender's name and a space, so
                                    // sender "A B" and event "sent a plan" yield "A B sent a
                                    // plan". The sender's name is also returned on its own.
                                    ResponseData.Add("EventName", SenderEmployeeName + " " + item["EventName"].ToString());
                                    ResponseData.Add("ReceiverEmployeeId", item["ReceiverEmployeeId"].ToString());
                                    ResponseData.Add("ReceiverEmployeeName",ReceiverEmployeeName);
                                    ResponseData.Add("Status", item["Status"].ToString());
                                    // Only the date part is returned, day first as dd/MM/yyyy. A
                                    // null CreatedDateTime makes Convert.ToDateTime throw, and the
                                    // whole call returns an error.
                                    ResponseData.Add("CreatedDateTime", Convert.ToDateTime(item["CreatedDateTime"]).ToString("dd/MM/yyyy"));
                                    ResponseDataArray.Add(ResponseData);
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                            
                            // The response uses the same envelope as the territory operation: one
                            // object holding responseData and Status.
                            ResponseData = new Dictionary<string, object>();
                            ResponseData.Add("responseData", ResponseDataArray);
                            ResponseData.Add("Status", "success");
                            ResponseFinal.Add(ResponseData);
                            res = jSearializer.Serialize(ResponseFinal);
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }                 
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                ResponseData = new Dictionary<string, object>();
                ResponseData.Add("Status", "error");
                ResponseData.Add("StatusMsg", ex.Message.ToString());
                ResponseDataArray.Add(ResponseData);
                res = jSearializer.Serialize(ResponseDataArray);
            }
            return res;
        }

        /// <summary>
        /// Updates the status of each row in the request's NotificationDetails table, with one
        /// Notification_Status_Update call per row in table order. The rows are not wrapped in a
        /// transaction, so a failure on one row leaves the earlier rows updated while the caller
        /// receives an error. An empty NotificationDetails table still returns success. The success
        /// response is a flat array with Status and StatusMsg, without the responseData wrapper.
        /// </summary>
        public string Notification_Status_Update(string requestData)
        {
            string res = "";
            System.Web.Script.Serialization.JavaScriptSerializer jSearializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> ResponseDataArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> ResponseData;
            List<Dictionary<string, object>> ResponseFinal = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtResult = ds.Tables[0];
                    // This table is looked up by name. If the request has no NotificationDetails
                    // table, this is null and the MessageId check below throws, which ends in the
                    // error response.
                    DataTable dtNotificationResult = ds.Tables["NotificationDetails"];
                    if (!dtResult.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtResult.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtResult.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    if (!dtNotificationResult.Columns.Contains("MessageId")) { throw new Exception("MessageId Missing"); }
                    if (!dtNotificationResult.Columns.Contains("Status")) { throw new Exception("Status Missing"); }                 

                    string EmployeeId = Convert.ToString(dtResult.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtResult.Rows[0]["SessionId"]);
                    string[] parameter = new string[] { "@EmployeeId" };
                    object[] values = new object[] { EmployeeId };
                    List<SqlParameter> sqlparameters = new List<SqlParameter>();
                    sqlparameters = SqlHelper.Set_SQL_Parameters(parameter, values);
                    object sSessionID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameters.ToArray());
                    if (sSessionID != null)
                    {
                        string[] arr = Convert.ToString(sSessionID).Split('|');
                        string sGeneratedsession = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (sGeneratedsession == SessionId)
                        {

                            // The id is parsed once here and reused for every row's update.
                            long iEmployeeId= Convert.ToInt64(EmployeeId);
                            
                            foreach (DataRow item in dtNotificationResult.Rows)
                            {
                         
                                long MessageId = Convert.ToInt64(item["MessageId"]);
                                // Convert.ToBoolean on a string accepts only "true" or "false" in
                                // any casing, with surrounding whitespace allowed. Anything else,
                                // including "1", throws FormatException and stops the remaining
                                // rows.
                                Boolean Status = Convert.ToBoolean(item["Status"].ToString());
                                string[] parameterNames = new string[] { "@EmployeeId", "@MessageId", "@Status" };
                                object[] parameterValues = new object[] { iEmployeeId, MessageId, Status };
                                sqlparameters = new List<SqlParameter>();
                                sqlparameters = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValues);
                                // ExecuteScalar is called only for its effect on the database; its
                                // result is discarded.
                                SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Notification_Status_Update", sqlparameters.ToArray());
                            }

                            ResponseData = new Dictionary<string, object>();
                            ResponseData.Add("Status", "success");
                            ResponseData.Add("StatusMsg", "Notification Status Updated Successfully.");
                            ResponseDataArray.Add(ResponseData);
                            res = jSearializer.Serialize(ResponseDataArray);
                        }
                        else
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                      
                    }
                    else
                        throw new Exception("EmployeeId is not valid.");
                }
                else
                {
                    // Unlike the other operations, an empty first table here reports a fixed
                    // message instead of echoing the request.
                    throw new Exception("No recored Found");
                }
            }
            catch (Exception ex)
            {
                ResponseData = new Dictionary<string, object>();
                ResponseData.Add("Status", "error");
                ResponseData.Add("StatusMsg", ex.Message.ToString());
                ResponseDataArray.Add(ResponseData);
                res = jSearializer.Serialize(ResponseDataArray);
            }
            return res;
        }

        /// <summary>
        /// Lists the tour plan visits returned by Get_Visit_Infor_By_Parent for the employee and
        /// date whose meeting is not finished. Each visit carries the business partner's name and
        /// the names of participants whose designation is Business Manager, Region Manager or Zone
        /// Manager. Each visit needs one partner lookup, one participant lookup and one
        /// EmployeeMaster_Get per participant, so the cost grows with visits times participants.
        /// </summary>
        public string Get_Visit_Information_By_Parent(string requestData)
        {
            string res = "";
            System.Web.Script.Serialization.JavaScriptSerializer jSearializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> ResponseDataArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> ResponseData;
            List<Dictionary<string, object>> ResponseFinal = new List<Dictionary<string, object>>();
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtResult = ds.Tables[0];
                    if (!dtResult.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtResult.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtResult.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtResult.Columns.Contains("TourPlanDate")) { throw new Exception("TourPlanDate Missing"); }
                    string EmployeeId = Convert.ToString(dtResult.Rows[0]["EmployeeId"]);
                    string TourPlanDate = Convert.ToString(dtResult.Rows[0]["TourPlanDate"]);
                    string SessionId = Convert.ToString(dtResult.Rows[0]["SessionId"]);
                    string[] parameter = new string[] { "@EmployeeId" };
                    object[] values = new object[] { EmployeeId };
                    List<SqlParameter> sqlparameters = new List<SqlParameter>();
                    sqlparameters = SqlHelper.Set_SQL_Parameters(parameter, values);
                    object sSessionID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameters.ToArray());
                    if (sSessionID != null)
                    {
                        string[] arr = Convert.ToString(sSessionID).Split('|');
                        string sGeneratedsession = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (sGeneratedsession == SessionId)
                        {
                            string[] parameterNames = new string[] { "@EmployeeId", "@TourPlanDate" };
                            // TourPlanDate is parsed with the server's current culture and passed
                            // on as a "yyyy/MM/dd" string, so the client must send a date format
                            // that culture accepts.
                            object[] parameterValues = new object[] { Convert.ToInt64(EmployeeId), Convert.ToDateTime(TourPlanDate).ToString("yyyy/MM/dd") };
                            sqlparameters = new List<SqlParameter>();
                            sqlparameters = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValues);
                            DataSet visitInfoParent = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Get_Visit_Infor_By_Parent", sqlparameters.ToArray());
                            if (visitInfoParent.Tables.Count > 0 && visitInfoParent.Tables[0].Rows.Count > 0)
                            {
                              foreach (DataRow item in visitInfoParent.Tables[0].Rows)
                                {
                                    // The column is compared through its string form. A boolean
                                    // false renders as "False", while DBNull renders as "" and is
                                    // skipped like a finished meeting.
                                    if (item["IsMeetingFinished"].ToString() == "False")
                                    {
                                        ResponseData = new Dictionary<string, object>();
                                        // These lookups use SqlHelper overloads that take a
                                        // procedure name and positional values.
                                        // BusinessPartnerName is added only when the partner is
                                        // found, so the key can be absent.
                                        DataSet businessPartnerDetails = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get", Convert.ToInt64(item["BusinessPartnerId"]));
                                        if (businessPartnerDetails.Tables[0].Rows.Count > 0)
                                        {
                                            ResponseData.Add("BusinessPartnerName", businessPartnerDetails.Tables[0].Rows[0]["FirstName"].ToString() + " " + businessPartnerDetails.Tables[0].Rows[0]["LastName"].ToString());
                                        }
                                        DataSet empoyeeInfo = SqlHelper.ExecuteDataset(connString, "TourPlanVisit_Employee_Detail_Get", Convert.ToInt64(item["TourPlanDetailId"]));
                                        // A visit with no participant rows is dropped entirely,
                                        // even if its partner name was found, because the add
                                        // below sits inside this check.
                                        if (empoyeeInfo.Tables[0].Rows.Count > 0)
                                        {
                                            foreach (DataRow employee in empoyeeInfo.Tables[0].Rows)
                                            {
                                                DataSet EmployeeList = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get", Convert.ToInt64(employee["EmployeeId"]));
                                                if (EmployeeList.Tables[0].Rows.Count>0)
                                                {
                                                    // Designation matching is exact and case-sensitive,
                                                    // and other designations add nothing. When several
                                                    // participants share a designation, the later one
                                                    // overwrites the earlier, so for two Region Managers
                                                    // only the second name appears.
                                                    if (EmployeeList.Tables[0].Rows[0]["DesignationName"].ToString() == "Business Manager")
                                                    {
                                                        ResponseData["BusinessManagerName"] = EmployeeList.Tables[0].Rows[0]["FirstName"].ToString() + " " + EmployeeList.Tables[0].Rows[0]["LastName"].ToString();
                                                        continue;
                                                    }
                                                    else if (EmployeeList.Tables[0].Rows[0]["DesignationName"].ToString() == "Region Manager")
                                                    {
                                                        ResponseData["RegionManagerName"] = EmployeeList.Tables[0].Rows[0]["FirstName"].ToString() + " " + EmployeeList.Tables[0].Rows[0]["LastName"].ToString();

                                                    }
                                                    else if (EmployeeList.Tables[0].Rows[0]["DesignationName"].ToString() == "Zone Manager")
                                                    {
                                                        ResponseData["ZoneManagerName"] = EmployeeList.Tables[0].Rows[0]["FirstName"].ToString() + " " + EmployeeList.Tables[0].Rows[0]["LastName"].ToString();
                                                    }
                                                }
                                              
                                            }
                                            // Manager name keys appear only when a matching
                                            // participant exists, so clients must treat each of
                                            // them as optional.
                                            ResponseDataArray.Add(ResponseData);
                                        }

                                    }
                                }

                            }
                            else
                            {
                                // An empty procedure result is an error. If rows came back but
                                // every one was finished or had no participants, the call returns
                                // success with an empty responseData list.
                                throw new Exception("No Records Found.");
                            }
                            ResponseData = new Dictionary<string, object>();
                            ResponseData.Add("responseData", ResponseDataArray);
                            ResponseData.Add("Status", "success");
                            ResponseFinal.Add(ResponseData);
                            res = jSearializer.Serialize(ResponseFinal);
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }

                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                ResponseData = new Dictionary<string, object>();
                ResponseData.Add("Status", "error");
                ResponseData.Add("StatusMsg", ex.Message.ToString());
                ResponseDataArray.Add(ResponseData);
                res = jSearializer.Serialize(ResponseDataArray);
            }
            return res;
        }
        /// <summary>
        /// Records which popup messages the employee has acknowledged. For each row of the
        /// request's second table whose Status is "true" in any casing,
        /// Sp_PopUpMessageEmployeeDetails_Save is called with the MessageId and the EmployeeId as
        /// sent, as a string. Rows with any other Status are ignored, and success is returned even
        /// when no row was saved.
        /// </summary>
        public string Employee_Pop_Message_Status(string requestData)
        {
            string res = "";
            System.Web.Script.Serialization.JavaScriptSerializer jSearializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> ResponseDataArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> ResponseData;
            List<Dictionary<string, object>> ResponseFinal = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtResult = ds.Tables[0];
                    // The second table is reached by index, so a request that yields only one
                    // table throws IndexOutOfRangeException and returns an error.
                    DataTable dtpopup = ds.Tables[1];
                    if (!dtResult.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtResult.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtResult.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    if (!dtpopup.Columns.Contains("MessageId")) { throw new Exception("MessageId Missing"); }
                    if (!dtpopup.Columns.Contains("Status")) { throw new Exception("Status Missing"); }

                    string EmployeeId = Convert.ToString(dtResult.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtResult.Rows[0]["SessionId"]);
                    string[] parameter = new string[] { "@EmployeeId" };
                    object[] values = new object[] { EmployeeId };
                    List<SqlParameter> sqlparameters = new List<SqlParameter>();
                    sqlparameters = SqlHelper.Set_SQL_Parameters(parameter, values);
                    object sSessionID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameters.ToArray());
                    if (sSessionID != null)
                    {
                        string[] arr = Convert.ToString(sSessionID).Split('|');
                        string sGeneratedsession = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (sGeneratedsession == SessionId)
                        {
                            if (dtpopup.Rows.Count > 0)
                            {
                                foreach (DataRow item in dtpopup.Rows)
                                {
                                    // No boolean parsing happens here, unlike the status update
                                    // operation, so values such as "1" or "yes" are skipped
                                    // without error.
                                    if (item["Status"].ToString().ToLower() == "true")
                                    {
                                        long MessageId = Convert.ToInt64(item["MessageId"].ToString());
                                        SqlHelper.ExecuteNonQuery(connString, "Sp_PopUpMessageEmployeeDetails_Save", MessageId, EmployeeId);
                                    }
                                }
                            }
                            ResponseData = new Dictionary<string, object>();
                            ResponseData.Add("Status", "success");
                            ResponseData.Add("StatusMsg", "success");
                            ResponseDataArray.Add(ResponseData);
                            res = jSearializer.Serialize(ResponseDataArray);
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                        throw new Exception("Invalid SessionId or EmployeeId.");
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                ResponseData = new Dictionary<string, object>();
                ResponseData.Add("Status", "error");
                ResponseData.Add("StatusMsg", ex.Message.ToString());
                ResponseDataArray.Add(ResponseData);
                res = jSearializer.Serialize(ResponseDataArray);
            }
            return res;
        }
        /// <summary>
        /// Saves one feedback entry for the authenticated employee, with subject, description and
        /// an optional image. A non-blank FeedBackImage is decoded from base64 and written under
        /// feedback-image with a name taken from the current time. The stored ImageName is then
        /// sProfileDomainName + "feedback-image/" + that name, or an empty string when no image was
        /// sent. The id returned by the procedure decides the outcome: above 0 is success,
        /// otherwise a Status "Error" response is returned without throwing.
        /// </summary>
        public string FeedBack_Details_Save(string requestData)
        {
            string res = "";
            System.Web.Script.Serialization.JavaScriptSerializer jSearializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> ResponseDataArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> ResponseData;
            List<Dictionary<string, object>> ResponseFinal = new List<Dictionary<string, object>>();

            try
            {
                // Each call overwrites App_Data\Feedback_request.txt with the raw request before
                // any parsing, so only the latest request is kept. A failure to write aborts the
                // call into the error response.
                System.IO.File.WriteAllText(System.Web.HttpContext.Current.Server.MapPath(@"App_Data\Feedback_request.txt"), requestData);
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtResult = ds.Tables[0];
                    if (!dtResult.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    // This operation checks for the exact name "SessionId" and, unlike the others,
                    // does not require a DeviceID column.
                    if (!dtResult.Columns.Contains("SessionId")) { throw new Exception("SessionId Missing"); }
                    if (!dtResult.Columns.Contains("Description")) { throw new Exception("Description Missing"); }
                    if (!dtResult.Columns.Contains("Description")) { throw new Exception("Description Missing"); }
                    if (!dtResult.Columns.Contains("Subject")) { throw new Exception("Subject Missing"); }
                    if (!dtResult.Columns.Contains("FeedBackImage")) { throw new Exception("FeedBackImage Missing"); }
                   
                    string EmployeeId = Convert.ToString(dtResult.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtResult.Rows[0]["SessionId"]);
                    string Description = Convert.ToString(dtResult.Rows[0]["Description"]);
                    // FeedBackImage carries the base64 image data itself, which is why it is
                    // decoded below rather than used as a file name.
                    string ImageName = Convert.ToString(dtResult.Rows[0]["FeedBackImage"]);
                    string title = Convert.ToString(dtResult.Rows[0]["Subject"]);

                    string[] parameter = new string[] { "@EmployeeId" };
                    object[] values = new object[] { EmployeeId };
                    List<SqlParameter> sqlparameters = new List<SqlParameter>();
                    sqlparameters = SqlHelper.Set_SQL_Parameters(parameter, values);
                    object sSessionID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameters.ToArray());
                    if (sSessionID != null)
                    {
                        string[] arr = Convert.ToString(sSessionID).Split('|');
                        string sGeneratedsession = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (sGeneratedsession == SessionId)
                        {
                            string imgPath = "";
                            byte[] byteImage = null;
                            // A value of only whitespace counts as no image. Invalid base64 makes
                            // Convert.FromBase64String throw FormatException, which returns an
                            // error before anything is written or saved.
                            if (ImageName.Trim().Length > 0)
                            {
                                byteImage = System.Convert.FromBase64String(ImageName);
                                // The name has one-second resolution and uses hh, the 12-hour
                                // field, with no AM/PM marker. The .jpg extension is fixed
                                // whatever the decoded bytes are.
                                imgPath = DateTime.Now.ToString("ddMMyyyyhhmmss") + ".jpg";
                                // MapPath with a relative path resolves against the current
                                // request's virtual directory, and WriteAllBytes replaces any
                                // existing file with the same name.
                                string path = System.Web.HttpContext.Current.Server.MapPath("feedback-image/" + imgPath);
                                System.IO.File.WriteAllBytes(path, byteImage);
                                imgPath = sProfileDomainName + "feedback-image/" + imgPath;
                            }
                            string[] parameterNames = new string[] { "@EmployeeId", "@Subject", "@Description", "@ImageName" };
                            object[] parameterValues = new object[] { EmployeeId, title, Description, imgPath };
                            sqlparameters = new List<SqlParameter>();
                            sqlparameters = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValues);
                            // Convert.ToInt64 turns a null scalar into 0, which leads to the
                            // "Error" branch.
                            Int64 FeedBackDetailsId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "FeedBack_Details_Save", sqlparameters.ToArray()));
                            if (FeedBackDetailsId > 0)
                            {
                                ResponseData = new Dictionary<string, object>();
                                ResponseData.Add("Status", "success");
                                ResponseData.Add("StatusMsg", "Feedback successfully submitted");
                                ResponseDataArray.Add(ResponseData);
                                res = jSearializer.Serialize(ResponseDataArray);
                            }
                            else
                            {
                                // Status here is "Error" with a capital E, while the catch block
                                // uses "error", so clients that compare case-sensitively must
                                // accept both spellings.
                                ResponseData = new Dictionary<string, object>();
                                ResponseData.Add("Status", "Error");
                                ResponseData.Add("StatusMsg", "Unable to save your Feedback. Please try again later, or contact administrator");
                                ResponseDataArray.Add(ResponseData);
                                res = jSearializer.Serialize(ResponseDataArray);
                            }

                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                        throw new Exception("Invalid SessionId or EmployeeId.");
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                ResponseData = new Dictionary<string, object>();
                ResponseData.Add("Status", "error");
                ResponseData.Add("StatusMsg", ex.Message.ToString());
                ResponseDataArray.Add(ResponseData);
                res = jSearializer.Serialize(ResponseDataArray);
            }
            return res;
        }
       
    }
}
