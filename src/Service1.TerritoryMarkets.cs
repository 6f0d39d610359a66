/*
 * Handles territory break-up approvals and market detail save, list and delete requests, each
 * taking a JSON request string and returning a JSON string. Every handler converts the request
 * into a DataSet through Helper and reads its values from the first row of the first table. It
 * then fetches a '|'-separated login record for EmployeeId and compares the session value
 * Helper.Generate_N_Validate_Session derives from it with the SessionId sent. Only after that
 * match does it call a stored procedure through SqlHelper against the shared connString. Any
 * exception, including the handlers' own validation throws, is caught and returned as a
 * one-element list with Status "error" and the message. Saving first calls
 * TerritoryMarket_CheckDuplicate_v2, and both the save and the RM approval record a notification
 * through Add_Notification_Details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region "Territory BreakUp Master Approve, Reject to AM By BM"

        /// <summary>
        /// Records an RM decision on a territory break-up. After session validation it passes the
        /// break-up fields and IsApproved to Territory_BreakUp_Approve_By_RM, notifies
        /// BMEmployeeId, and reports success only when the procedure returns a positive id. Only
        /// row 0 of the first request table is used; any extra rows are ignored.
        /// </summary>
        public string Offline_TerritoryBreakUp_Type_ApproveStatus_RM(string requestData)
        {
            string Response = "";
            var j_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // jResponse collects the error entry written by the catch block, while jResponse_final
            // holds the success or not-approved entry; each path serializes only one of the two
            // lists.
            var jResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> jRows;
            var jResponse_final = new List<Dictionary<string, object>>();
            try
            {
                // The row count check needs at least one table; if the conversion yields a DataSet
                // with no tables, Tables[0] throws and the catch reports that message instead.
                DataSet tempDs = Helper.convertJsonStringToDataSet(requestData);
                // An empty first table takes the else branch, which throws with the raw request
                // text as the message, so the client gets its own request back under StatusMsg.
                if (tempDs.Tables[0].Rows.Count > 0)
                {
                    DataTable tempDt = tempDs.Tables[0];
                    // Each check throws with a fixed message, so the first missing column stops
                    // processing before any database call. DataColumnCollection.Contains ignores
                    // case, so the "SessionID" check is satisfied by the column read below as
                    // "SessionId".
                    if (!tempDt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!tempDt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!tempDt.Columns.Contains("TerritoryBreakupId")) { throw new Exception("TerritoryBreakupId Missing"); }
                    if (!tempDt.Columns.Contains("TerritoryTypeId")) { throw new Exception("TerritoryTypeId Missing"); }
                    if (!tempDt.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }
                    if (!tempDt.Columns.Contains("IsHillstation")) { throw new Exception("IsHillstation Missing"); }
                    if (!tempDt.Columns.Contains("TerritoryBreakUpName")) { throw new Exception("TerritoryBreakUpName Missing"); }

                    // All row values are converted here, before authentication, so a malformed
                    // number or boolean fails with the conversion's message even when the session
                    // would have been rejected anyway.
                    string reqSessionId = Convert.ToString(tempDt.Rows[0]["SessionId"]);
                    long TerritoryBreakupId = Convert.ToInt64(tempDt.Rows[0]["TerritoryBreakupId"]);
                    long TerritoryTypeId = Convert.ToInt64(tempDt.Rows[0]["TerritoryTypeId"]);
                    string TerritoryBreakUpName = Convert.ToString(tempDt.Rows[0]["TerritoryBreakUpName"]);
                    // Convert.ToBoolean accepts a bool, a number (non-zero means true) or the
                    // strings "true" and "false" in any case; a string such as "1" throws
                    // FormatException.
                    bool IsHillstation = Convert.ToBoolean(tempDt.Rows[0]["IsHillstation"]);
                    // EmployeeId stays a string for the login lookup and is converted to Int64
                    // only when the approval parameters are built below.
                    string EmployeeId = Convert.ToString(tempDt.Rows[0]["EmployeeId"]);
                    long BMEmployeeId = Convert.ToInt64(tempDt.Rows[0]["BMEmployeeId"]);
                    int IsApproved = Convert.ToInt32(tempDt.Rows[0]["IsApproved"]);
                    //// ********* Validate Parameters *********
                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { EmployeeId };
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    // ExecuteScalar gives the first column of the first row, or null when the
                    // procedure returns no rows; null is treated as an unknown employee and
                    // rejected below.
                    object Session = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameterList.ToArray());

                    if (Session != null)
                    {
                        // The login record is expected as '|'-separated parts; a value without '|'
                        // (DBNull converts to an empty string) leaves one element, so reading
                        // index 1 throws IndexOutOfRangeException and the catch returns that
                        // message.
                        string[] arySessionData = Convert.ToString(Session).Split('|');
                        // The session value is recomputed from the stored parts and compared with
                        // the request's SessionId using ordinal string equality, so case and any
                        // whitespace must match exactly.
                        string sessionId = Helper.Generate_N_Validate_Session(arySessionData[0], arySessionData[1]);
                        // ********** Validate SessionId ********
                        if (sessionId == reqSessionId)
                        {
                            // Each name lines up with the value at the same index in paramvalues,
                            // so adding or reordering a parameter means editing both arrays
                            // together.
                            string[] paramnames = { "@TerritoryBreakupId", "@TerritoryTypeId", "@TerritoryBreakUpName", "@IsHillstation", "@EmployeeId", "@BMEmployeeId", "@IsApproved" };
                            object[] paramvalues = { TerritoryBreakupId, TerritoryTypeId, TerritoryBreakUpName, IsHillstation, Convert.ToInt64(EmployeeId), BMEmployeeId, IsApproved };
                            parameterList = new List<SqlParameter>();
                            parameterList = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                            // The scalar result overwrites TerritoryBreakupId. Convert.ToInt64
                            // turns a null result into 0, which selects the not-approved reply,
                            // while a DBNull result throws InvalidCastException and ends in the
                            // catch.
                            TerritoryBreakupId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Territory_BreakUp_Approve_By_RM", parameterList.ToArray()));

                            // *********************** Notification **********************
                            Add_Notification_Details(Convert.ToInt64(EmployeeId), "Area Type Approved/Rejected", "has Approved/Rejecetd Area Type.", BMEmployeeId);
                            // *********************** End **********************

                            if (TerritoryBreakupId > 0)
                            {
                                // A positive id from the procedure is the only success signal; the
                                // notification above has already been recorded whether or not this
                                // branch runs.
                                jRows = new Dictionary<string, object>();
                                jRows.Add("Status", "success");
                                jRows.Add("StatusMsg", "Area Break Up Successfully Approved Or Reject.");
                                jResponse_final.Add(jRows);

                                Response = j_serializer.Serialize(jResponse_final);
                                Response = Response.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                jRows = new Dictionary<string, object>();
                                // This reply uses Status "Error" with a capital E, while the catch
                                // block writes lowercase "error"; clients that compare the status
                                // text see both spellings.
                                jRows.Add("Status", "Error");
                                jRows.Add("StatusMsg", "Area Break Up Not Approved Or Reject.");
                                jResponse_final.Add(jRows);
                                Response = j_serializer.Serialize(jResponse_final);
                                Response = Response.Replace(@"\u0026", "&");
                            }
                        }
                        else
                        {
                            // A session mismatch and a missing login record raise the same message
                            // here, so the client cannot tell which check failed.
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
                // Every exception, whether from the validation throws above, a conversion or a
                // database call, becomes a single entry with Status "error" and the exception
                // message.
                jRows = new Dictionary<string, object>();
                jRows.Add("Status", "error");
                jRows.Add("StatusMsg", ex.Message.ToString());
                jResponse.Add(jRows);
                Response = j_serializer.Serialize(jResponse);
            }
            return (Response.Replace("u0026","&"));
        }



        #endregion


        #region "Get Territory Market Detail Get By EmployeeId" 
        public string Get_Offline_Territory_Market_Detail_Get_By_RM(string requestData)
        {
            string Response = "";
            var j_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // jResponse serves both as the list of returned rows, nested under responseData on
            // success, and as the list the catch block serializes.
            var jResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> jRows;
            var jResponse_final = new List<Dictionary<string, object>>();
            try
            {
                DataSet tempDs = Helper.convertJsonStringToDataSet(requestData);
                if (tempDs.Tables[0].Rows.Count > 0)
                {
                    DataTable tempDt = tempDs.Tables[0];
                    if (!tempDt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!tempDt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!tempDt.Columns.Contains("TerritoryMarketDetailId")) { throw new Exception("TerritoryMarketDetailId Missing"); }

                    string EmployeeId = Convert.ToString(tempDt.Rows[0]["EmployeeId"]);
                    // BMEmployeeId, not the caller's EmployeeId, selects whose market details are
                    // read; EmployeeId is used only for the session check.
                    string BMEmployeeId = Convert.ToString(tempDt.Rows[0]["BMEmployeeId"]);
                    string reqSessionId = Convert.ToString(tempDt.Rows[0]["SessionId"]);
                    string TerritoryMarketDetailId = Convert.ToString(tempDt.Rows[0]["TerritoryMarketDetailId"]);

                    //// ********* Validate Parameters *********
                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { EmployeeId };
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object Session = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameterList.ToArray());

                    if (Session != null)
                    {
                        string[] arySessionData = Convert.ToString(Session).Split('|');
                        string sessionId = Helper.Generate_N_Validate_Session(arySessionData[0], arySessionData[1]);
                        // ********** Validate SessionId ********
                        if (sessionId == reqSessionId)
                        {
                            string[] paramnames = { "@TerritoryMarketDetailId", "@EmployeeId" };
                            // Both ids are converted here, so a non-numeric
                            // TerritoryMarketDetailId or BMEmployeeId throws FormatException
                            // inside the try and is reported as an error entry.
                            object[] paramvalues = { Convert.ToInt64(TerritoryMarketDetailId), Convert.ToInt64(BMEmployeeId) };
                            parameterList = new List<SqlParameter>();
                            parameterList = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryMarketDetail_Get_By_EmployeeId", parameterList.ToArray());
                            // A missing result table or zero rows throws "No Records Found."
                            // rather than returning an empty responseData list.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // The comparison is on the text form, so only a value that
                                    // renders exactly as "0" passes; an int 0 or the string "0"
                                    // passes, while a boolean column renders as "False" and would
                                    // be skipped.
                                    if (dr["Isapproved"].ToString()=="0")
                                    {
                                        jRows = new Dictionary<string, object>();
                                        jRows.Add("TerritoryMarketDetailId", dr["TerritoryMarketDetailId"].ToString());
                                        jRows.Add("TerritoryMarketName", dr["TerritoryMarketName"].ToString());
                                        jRows.Add("Isapproved", dr["Isapproved"].ToString());
                                        jRows.Add("EmployeeId", dr["EmployeeId"].ToString());
                                        jRows.Add("ApprovedParentId", dr["ApprovedParentId"].ToString());
                                        jRows.Add("ApprovalDateTime", dr["ApprovalDateTime"].ToString());
                                        jRows.Add("Status", dr["Status"].ToString());

                                        // The count query runs once for each matching row, so a
                                        // list of N pending markets costs N additional database
                                        // calls after the list query.
                                        DataSet BPCount = SqlHelper.ExecuteDataset(connString, "TerritoryMarketDetails_BusinessPartner_Count", new object[] { dr["TerritoryMarketDetailId"].ToString() });
                                        // The count is read from the first cell of the first row
                                        // of the count result; when that result has no rows the
                                        // loop body never runs and BusinessPartnerCount is left
                                        // out of the entry.
                                        foreach (DataRow drd in BPCount.Tables[0].Rows)
                                        {
                                            if (BPCount.Tables[0].Rows.Count > 0)
                                            {
                                                jRows.Add("BusinessPartnerCount", BPCount.Tables[0].Rows[0][0].ToString());
                                            }
                                        }
                                        jResponse.Add(jRows);
                                    }
                                }
                                // Rows may exist yet none be pending; the filter then leaves
                                // jResponse empty and the same "No Records Found." error is
                                // raised.
                                if(jResponse.Count==0)
                                {
                                    throw new Exception("No Records Found.");
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                           
                            // The success envelope is a one-element list whose object holds the
                            // rows under responseData plus Status "success", with no StatusMsg.
                            jRows = new Dictionary<string, object>();
                            jRows.Add("responseData", jResponse);
                            jRows.Add("Status", "success");
                            jResponse_final.Add(jRows);
                            Response = j_serializer.Serialize(jResponse_final);
                            Response = Response.Replace(@"\u0026", "&");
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
                jRows = new Dictionary<string, object>();
                jRows.Add("Status", "error");
                jRows.Add("StatusMsg", ex.Message.ToString());
                jResponse.Add(jRows);
                Response = j_serializer.Serialize(jResponse);
            }
            return (Response.Replace("u0026", "&"));
        }

        #endregion


        #region "Save Territory Market Detail"
        /// <summary>
        /// Saves a market detail and its business partner links. After session validation it
        /// rejects duplicates, saves the header through Territory_MarketDetail_Save, notifies the
        /// caller's parent employee, then replaces the partner links for the returned id with the
        /// rows of the TerritoryBPDetails table.
        /// </summary>
        public string Offline_Territory_Market_Detail_Save(string requestData)
        {
            string Response = "";
            var j_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var jResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> jRows;
            try
            {
                DataSet tempDs = Helper.convertJsonStringToDataSet(requestData);
                if (tempDs.Tables[0].Rows.Count > 0)
                {
                    DataTable tempDt = tempDs.Tables[0];
                    // The child rows come from the table named TerritoryBPDetails in the same
                    // request; DataSet's string indexer returns null when no table has that name.
                    DataTable tempChildorderDt = tempDs.Tables["TerritoryBPDetails"];
                    // Only header columns are checked here; BusinessPartnerId and CustomerTypeId
                    // on the child rows are not checked and are converted inside the loop below.
                    if (!tempDt.Columns.Contains("TerritoryMarketDetailId")) { throw new Exception("TerritoryMarketDetailId Missing"); }
                    if (!tempDt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!tempDt.Columns.Contains("TerritoryMarketName")) { throw new Exception("TerritoryMarketName Missing"); }

                    string EmployeeId = Convert.ToString(tempDt.Rows[0]["EmployeeId"]);
                    // Only EmployeeId and SessionId are read before authentication; the market
                    // fields are converted after the session matches, so a bad id here fails only
                    // after the login lookup.
                    string reqSessionId = Convert.ToString(tempDt.Rows[0]["SessionId"]);

                    //// ********* Validate Parameters *********
                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { EmployeeId };
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object Session = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameterList.ToArray());

                    if (Session != null)
                    {
                        string[] arySessionData = Convert.ToString(Session).Split('|');
                        string sessionId = Helper.Generate_N_Validate_Session(arySessionData[0], arySessionData[1]);

                        // ********** Validate SessionId ********
                        if (sessionId == reqSessionId)
                        {

                            long TerritoryMarketDetailId = Convert.ToInt64(tempDt.Rows[0]["TerritoryMarketDetailId"]);
                            long empId = Convert.ToInt64(EmployeeId);
                            string TerritoryMarketName = Convert.ToString(tempDt.Rows[0]["TerritoryMarketName"]);

                            // A count above zero stops the save with "Market Detail already
                            // exists"; zero or a negative count lets it proceed.
                            int getRecordCount = TerritoryMarket_CheckDuplicate_v2(TerritoryMarketDetailId, empId, TerritoryMarketName);

                            if (getRecordCount <= 0)
                            {

                                string[] paramnames = { "@TerritoryMarketDetailId", "@TerritoryMarketName", "@EmployeeId" };
                                object[] paramvalues = { TerritoryMarketDetailId, TerritoryMarketName, empId };
                                parameterList = new List<SqlParameter>();
                                parameterList = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                                // The returned id replaces the one sent, so the partner links
                                // below are written against whatever id the procedure returns; a
                                // null result converts to 0 and selects the not-created reply.
                                TerritoryMarketDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Territory_MarketDetail_Save", parameterList.ToArray()));

                                // *********************** Notification **********************
                                long ParentId = Helper.getParentEmployeeId(empId, connString);
                                // The notification goes to the parent employee looked up for the
                                // caller and is recorded before the saved id is checked, so it is
                                // sent even when the save returns 0.
                                Add_Notification_Details(empId, "Market Details Created", "has Created/Updated Market Details.", ParentId);
                                // *********************** End **********************


                                if (TerritoryMarketDetailId > 0)
                                {
                                    // All existing partner links for this id are deleted first and
                                    // then re-inserted from the request, so the request has to
                                    // carry the full list; an empty TerritoryBPDetails table
                                    // leaves the market with no links.
                                    SqlHelper.ExecuteNonQuery(connString, "Territory_MarketDetail_BusinessPartner_delete", new object[] { TerritoryMarketDetailId });
                                    foreach (DataRow dr in tempChildorderDt.Rows)
                                    {
                                        // CustomerTypeId 2 marks the partner as a stockist; for
                                        // example a row with CustomerTypeId 2 is saved with
                                        // IsStockist true, and a row with 1 or 3 with false.
                                        bool IsStockist = (Convert.ToInt16(dr["CustomerTypeId"]) == 2) ? true : false;
                                        string[] paramnames1 = { "@TerritoryMarketDetailId", "@BusinessPartnerId", "@CustomerTypeId", "@IsStockist" };
                                        // Values are converted per row; a bad value in a later row
                                        // throws after the delete above and after the earlier rows
                                        // were inserted, and the catch reports the conversion
                                        // message.
                                        object[] paramvalues1 = { TerritoryMarketDetailId, Convert.ToInt64(dr["BusinessPartnerId"]), Convert.ToInt16(dr["CustomerTypeId"]), IsStockist };
                                        parameterList = new List<SqlParameter>();
                                        parameterList = SqlHelper.Set_SQL_Parameters(paramnames1, paramvalues1);
                                        // Each child row is a separate procedure call, so N
                                        // partners mean N inserts after the single delete.
                                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Territory_MarketDetail_BusinessPartner_Save", parameterList.ToArray());
                                    }

                                    jRows = new Dictionary<string, object>();
                                    jRows.Add("Status", "success");
                                    jRows.Add("StatusMsg", "Market Detail successfully created.kindly wait for approval.");
                                    jResponse.Add(jRows);

                                    Response = j_serializer.Serialize(jResponse);
                                    

                                }
                                else
                                {
                         
                                    jRows = new Dictionary<string, object>();
                                    jRows.Add("Status", "Error");
                                    jRows.Add("StatusMsg", "Market Detail not created.");
                                    jResponse.Add(jRows);

                                    Response = j_serializer.Serialize(jResponse);

                                }
                            }
                            else
                            {
                                throw new Exception("Market Detail already exists");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                       
                        // Unlike the RM handlers, a missing login record here gives a different
                        // message from a session mismatch, so the two failures can be told apart.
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
                jRows = new Dictionary<string, object>();
                jRows.Add("Status", "error");
                jRows.Add("StatusMsg", ex.Message.ToString());
                jResponse.Add(jRows);

                Response = j_serializer.Serialize(jResponse);

            }

            return (Response);
        }
        #endregion


        #region "Delete Territory Market Detail"

        /// <summary>
        /// Passes a market detail id and the caller's id to TerritoryMarket_Details_Delete after
        /// session validation; a positive scalar result is reported as a deletion request sent to
        /// Admin, anything else as a failure.
        /// </summary>
        public string Offline_Territory_Market_Detail_Delete(string requestData)
        {
            string Response = "";
            var j_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var jResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> jRows;
            try
            {
                DataSet tempDs = Helper.convertJsonStringToDataSet(requestData);
                if (tempDs.Tables[0].Rows.Count > 0)
                {
                    DataTable tempDt = tempDs.Tables[0];
                    // This handler checks the column as TerritoryMarketdetailId with a lowercase
                    // d; because column lookups ignore case, a request column named
                    // TerritoryMarketDetailId also satisfies it and is read below.
                    if (!tempDt.Columns.Contains("TerritoryMarketdetailId")) { throw new Exception("TerritoryMarketdetailId Missing"); }
                    if (!tempDt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!tempDt.Columns.Contains("DeviceId")) { throw new Exception("DeviceId Missing"); }

                    string EmployeeId = Convert.ToString(tempDt.Rows[0]["EmployeeId"]);
                    string reqSessionId = Convert.ToString(tempDt.Rows[0]["SessionId"]);

                    //// ********* Validate Parameters *********
                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { EmployeeId };
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object Session = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameterList.ToArray());

                    if (Session != null)
                    {
                        string[] arySessionData = Convert.ToString(Session).Split('|');
                        string sessionId = Helper.Generate_N_Validate_Session(arySessionData[0], arySessionData[1]);
                        // ********** Validate SessionId ********
                        if (sessionId == reqSessionId)
                        {
                            long empId = Convert.ToInt64(EmployeeId);
                            long TerritoryMarketdetailId = Convert.ToInt64(tempDt.Rows[0]["TerritoryMarketdetailId"]);
                            string[] paramnames = { "@TerritoryMarketdetailId", "@EmployeeId" };
                            object[] paramvalues = { TerritoryMarketdetailId, empId };
                            parameterList = new List<SqlParameter>();
                            parameterList = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                            // The result replaces the request id; a null scalar converts to 0 and
                            // selects the failure reply, while a non-numeric id in the request
                            // throws FormatException before this call.
                            TerritoryMarketdetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TerritoryMarket_Details_Delete", parameterList.ToArray()));

                            if (TerritoryMarketdetailId > 0)
                            {
                                jRows = new Dictionary<string, object>();
                                jRows.Add("Status", "success");
                                // The success wording describes a request sent to Admin, so a
                                // positive result is presented to the client as a pending deletion
                                // rather than a completed one.
                                jRows.Add("StatusMsg", "Request for deletion has been successfully send to Admin");
                                jResponse.Add(jRows);

                                Response = j_serializer.Serialize(jResponse);

                            }
                            else
                            {
                           
                                jRows = new Dictionary<string, object>();
                                jRows.Add("Status", "Error");
                                jRows.Add("StatusMsg", "Unable to delete Market Details");
                                jResponse.Add(jRows);

                                Response = j_serializer.Serialize(jResponse);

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
                jRows = new Dictionary<string, object>();
                jRows.Add("Status", "error");
                jRows.Add("StatusMsg", ex.Message.ToString());
                jResponse.Add(jRows);

                Response = j_serializer.Serialize(jResponse);
            }

            return (Response);
        }

        #endregion

        #region "Territory Market Detail" 
        /// <summary>
        /// Asks TerritoryMarket_CheckDuplicate for a count matching the market id, employee and
        /// name. Convert.ToInt16 turns a null result into 0, throws InvalidCastException on DBNull
        /// and OverflowException above 32767, and the short is then widened to int. The save
        /// handler treats any positive value as a duplicate.
        /// </summary>
        public int TerritoryMarket_CheckDuplicate_v2(long TerritoryMarketDetailId, long EmployeeId, string TerritoryMarketName)
        {
            string[] paramnames = { "@TerritoryMarketDetailId", "@EmployeeId", "@TerritoryMarketName" };
            object[] paramvalues = { TerritoryMarketDetailId, EmployeeId, TerritoryMarketName };
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
            return Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TerritoryMarket_CheckDuplicate", parameterList.ToArray()));
        }
        #endregion


        public string Offline_Territory_Breakup_Master_Approved_Status(string requestData)
        {
            string Response = "";
            var j_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var jResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> jRows;
            try
            {
                DataSet tempDs = Helper.convertJsonStringToDataSet(requestData);
                if (tempDs.Tables[0].Rows.Count > 0)
                {
                    DataTable tempDt = tempDs.Tables[0];
                    if (!tempDt.Columns.Contains("TerritoryBreakupId")) { throw new Exception("TerritoryBreakupId Missing"); }
                    if (!tempDt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!tempDt.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }

                    string EmployeeId = Convert.ToString(tempDt.Rows[0]["EmployeeId"]);
                    string reqSessionId = Convert.ToString(tempDt.Rows[0]["SessionId"]);

                    //// ********* Validate Parameters *********
                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { EmployeeId };
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object Session = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameterList.ToArray());

                    if (Session != null)
                    {
                        string[] arySessionData = Convert.ToString(Session).Split('|');
                        string sessionId = Helper.Generate_N_Validate_Session(arySessionData[0], arySessionData[1]);
                        // ********** Validate SessionId ********
                        if (sessionId == reqSessionId)
                        {
                            long empId = Convert.ToInt64(EmployeeId);
                            // This local holds the request's TerritoryBreakupId, not a market
                            // detail id, and is sent as @TerritoryBreakupId.
                            long TerritoryMarketdetailId = Convert.ToInt64(tempDt.Rows[0]["TerritoryBreakupId"]);
                            // IsApproved is passed as the integer received; no range is checked
                            // here, so its meaning is left to the procedure.
                            int IsApproved = Convert.ToInt32(tempDt.Rows[0]["IsApproved"]);

                            string[] paramnames = { "@TerritoryBreakupId", "@IsApproved","@ApprovedParentId" };
                            // The caller's own EmployeeId becomes @ApprovedParentId, so the
                            // authenticated user is recorded as the approver.
                            object[] paramvalues = { TerritoryMarketdetailId, IsApproved, empId };
                            parameterList = new List<SqlParameter>();
                            parameterList = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);

                            // The result is treated as a count of affected rows: only a positive
                            // value is reported as success, while 0 or any negative value produces
                            // the not-approved reply.
                            int result = Convert.ToInt32(SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TerritoryBreakUp_ApprovedStatus_By_ParentEmployeeId", parameterList.ToArray()));

                            if (result > 0)
                            {
                                jRows = new Dictionary<string, object>();
                                jRows.Add("Status", "success");
                                jRows.Add("StatusMsg", "Territory Breakup successfully Approval.");
                                jResponse.Add(jRows);
                                Response = j_serializer.Serialize(jResponse);

                            }
                            else
                            {
                                jRows = new Dictionary<string, object>();
                                jRows.Add("Status", "Error");
                                jRows.Add("StatusMsg", "Territory Breakup Not Approval.");
                                jResponse.Add(jRows);
                                Response = j_serializer.Serialize(jResponse);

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
                jRows = new Dictionary<string, object>();
                jRows.Add("Status", "error");
                jRows.Add("StatusMsg", ex.Message.ToString());
                jResponse.Add(jRows);
                Response = j_serializer.Serialize(jResponse);
            }
            return (Response);
        }



        #region "Get Territory Market Detail" 
        /// <summary>
        /// Lists every market detail for one employee, not filtered by approval state, adding
        /// IsDelete and the business partner count to each entry; requests without BMEmployeeId
        /// fall back to the caller's own EmployeeId.
        /// </summary>
        public string Get_Offline_Territory_Market_Detail(string requestData)
        {
            string Response = "";
            var j_serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            var jResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> jRows;
            var jResponse_final = new List<Dictionary<string, object>>();
            try
            {
                DataSet tempDs = Helper.convertJsonStringToDataSet(requestData);
                if (tempDs.Tables[0].Rows.Count > 0)
                {
                    DataTable tempDt = tempDs.Tables[0];
                    if (!tempDt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!tempDt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!tempDt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!tempDt.Columns.Contains("TerritoryMarketDetailId")) { throw new Exception("TerritoryMarketDetailId Missing"); }

                    string EmployeeId = Convert.ToString(tempDt.Rows[0]["EmployeeId"]);
                    string reqSessionId = Convert.ToString(tempDt.Rows[0]["SessionId"]);
                    string TerritoryMarketDetailId = Convert.ToString(tempDt.Rows[0]["TerritoryMarketDetailId"]);

                    //// For Old Android 
                    string ReqBMEmpId = "";
                    // For example a request with EmployeeId 15 and no BMEmployeeId column queries
                    // markets for employee 15, while the same request with BMEmployeeId 20 queries
                    // employee 20 instead.
                    if (!tempDt.Columns.Contains("BMEmployeeId")) { ReqBMEmpId = Convert.ToString(tempDt.Rows[0]["EmployeeId"]); }
                    else { ReqBMEmpId = Convert.ToString(tempDt.Rows[0]["BMEmployeeId"]); }

                    //// ********* Validate Parameters *********
                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { EmployeeId };
                    List<SqlParameter> parameterList = new List<SqlParameter>();
                    parameterList = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object Session = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameterList.ToArray());

                    if (Session != null)
                    {
                        string[] arySessionData = Convert.ToString(Session).Split('|');
                        string sessionId = Helper.Generate_N_Validate_Session(arySessionData[0], arySessionData[1]);
                        // ********** Validate SessionId ********
                        if (sessionId == reqSessionId)
                        {
                            string[] paramnames = { "@TerritoryMarketDetailId", "@EmployeeId" };
                            // ReqBMEmpId becomes @EmployeeId for the query, so the employee whose
                            // session is checked and the employee whose data is read can differ.
                            object[] paramvalues = { Convert.ToInt64(TerritoryMarketDetailId), Convert.ToInt64(ReqBMEmpId) };
                            parameterList = new List<SqlParameter>();
                            parameterList = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryMarketDetail_Get_By_EmployeeId", parameterList.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Unlike the RM listing, every returned row is included whatever
                                // its Isapproved value, so callers see approved, pending and
                                // rejected entries alike.
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    jRows = new Dictionary<string, object>();
                                    jRows.Add("TerritoryMarketDetailId", dr["TerritoryMarketDetailId"].ToString());
                                    jRows.Add("TerritoryMarketName", dr["TerritoryMarketName"].ToString());
                                    jRows.Add("Isapproved", dr["Isapproved"].ToString());
                                    jRows.Add("EmployeeId", dr["EmployeeId"].ToString());
                                    jRows.Add("ApprovedParentId", dr["ApprovedParentId"].ToString());
                                    jRows.Add("ApprovalDateTime", dr["ApprovalDateTime"].ToString());
                                    jRows.Add("Status", dr["Status"].ToString());
                                    // IsDelete is sent as a JSON boolean rather than text;
                                    // Convert.ToBoolean throws InvalidCastException on DBNull,
                                    // which ends the whole request in the catch.
                                    jRows.Add("IsDelete", Convert.ToBoolean(dr["IsDelete"]));

                                    // As in the RM listing, one count query runs for each row, so
                                    // N rows cost N extra database calls.
                                    DataSet BPCount = SqlHelper.ExecuteDataset(connString, "TerritoryMarketDetails_BusinessPartner_Count", new object[] { dr["TerritoryMarketDetailId"].ToString() });
                                    foreach (DataRow drd in BPCount.Tables[0].Rows)
                                    {
                                        if (BPCount.Tables[0].Rows.Count > 0)
                                        {
                                            jRows.Add("BusinessPartnerCount", BPCount.Tables[0].Rows[0][0].ToString());
                                        }
                                    }
                                    jResponse.Add(jRows);
                                }
                            }
                            else
                            {
                                // Zero rows yield the error reply "No Records Found." rather than
                                // an empty responseData list.
                                throw new Exception("No Records Found.");
                            }
                            jRows = new Dictionary<string, object>();
                            jRows.Add("responseData", jResponse);
                            jRows.Add("Status", "success");
                            jResponse_final.Add(jRows);
                            Response = j_serializer.Serialize(jResponse_final);
                            Response = Response.Replace(@"\u0026", "&");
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
                jRows = new Dictionary<string, object>();
                jRows.Add("Status", "error");
                jRows.Add("StatusMsg", ex.Message.ToString());
                jResponse.Add(jRows);
                Response = j_serializer.Serialize(jResponse);
            }
            // As in the approval handler, this final Replace applies to both success and error
            // output.
            return (Response.Replace("u0026", "&"));
        }

        #endregion
    }
}
