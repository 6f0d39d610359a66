/*
 * Serves mobile-app requests for a senior manager's view of the staff below them, plus a helper
 * that finds or creates a tour plan and adds one visit line to it. Each public method turns its
 * JSON text into a DataSet with Helper.convertJsonStringToDataSet and checks the required columns.
 * It then authenticates by rebuilding a session value from the username and password stored for
 * EmployeeId and comparing it with the SessionId sent. Only after that match are the stored
 * procedures run, with rows flattened into dictionaries and serialised by JavaScriptSerializer.
 * Failures are thrown and caught inside the same method, so callers get back a JSON array with
 * either Status success and responseData, or Status error and StatusMsg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Mail;
using System.Web.Script.Serialization;
using System.Web;



namespace SynoLia
{
    public partial class Service1 : IService1
    {

        #region Check_Create_TourPlan_N_Create_TourPlanDetail_4_BM_Vacant

        /// <summary>
        /// Returns the id of a new tour plan detail for BMEmployeeId. If TourPlan_CheckDuplicate_v2
        /// finds a plan with the same name, employee, weekday and date, that plan is reused.
        /// Otherwise a plan is created and linked to BMEmployeeId and parentEmployeeId. The result
        /// is 0 when no plan id above 0 is obtained or when businessPartnerId is 0 or less, so
        /// callers test for a positive value to know a detail row was written.
        /// </summary>
        protected long check_N_Create_TourPlan_N_Create_TourPlanDetail_4_Vacant_BM(long parentEmployeeId, long BMEmployeeId, string tourPlanName, string tourPlanDate, long territoryMarketDetailId, int otherFieldWorkId, long businessPartnerId, int customerTypeId, int tourPlanType)
        {
            // Both ids start at 0, which is the value returned whenever no plan or no detail row
            // is produced.
            long tourPlanId = 0;
            long tourPlanDetailId = 0;
            // tourPlanDate must be day/month/year with slashes: part 2 is the year, part 1 the
            // month and part 0 the day. Text with fewer than three parts throws
            // IndexOutOfRangeException, and a non-numeric part throws FormatException. The time is
            // fixed at midnight.
            DateTime dt = new DateTime(Convert.ToInt32(tourPlanDate.Split('/')[2]), Convert.ToInt32(tourPlanDate.Split('/')[1]), Convert.ToInt32(tourPlanDate.Split('/')[0]), 0, 0, 0);
            // Full weekday name in the thread's current culture. It feeds both the duplicate check
            // and a newly saved plan, so the same date gives the same text only under the same
            // culture.
            string dayOfWeek = dt.ToString("dddd");

            // A positive result is taken as an existing matching plan and reused, so no second
            // plan and no second employee link are saved for it.
            var tempTourPlanID = TourPlan_CheckDuplicate_v2(0, tourPlanName, BMEmployeeId, dayOfWeek, dt);
            if (tempTourPlanID > 0)
            {
                tourPlanId = tempTourPlanID;
            }
            else
            {
                // The leading 0 and the trailing empty string are passed to TourPlan_Save_v2 by
                // position, so their order must follow the procedure's parameters. Convert.ToInt64
                // turns a null scalar into 0, which skips the employee link below.
                tourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "TourPlan_Save_v2", 0, tourPlanName, dayOfWeek, dt, tourPlanType, territoryMarketDetailId, otherFieldWorkId, ""));
                if (tourPlanId > 0)
                {
                    // The employee link is written only for a plan created in this call; a reused
                    // plan keeps whatever links it already has.
                    SqlHelper.ExecuteScalar(connString, "TourPlan_Employee_Save_By_RMZM", tourPlanId, BMEmployeeId, parentEmployeeId);
                }
            }

            if (tourPlanId > 0)
            {
                bool isJointWork = false;
                // customerTypeId 2 is the only value that marks the detail as joint work; every
                // other type is saved with false.
                if (customerTypeId == 2)
                {
                    isJointWork = true;
                }

                // No detail row is written without a business partner, so the method returns 0
                // even though a plan may have been created or found above.
                if (businessPartnerId > 0)
                {
                    tourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Save_v2", tourPlanId, businessPartnerId, customerTypeId, isJointWork));
                    if (tourPlanDetailId > 0)
                    {
                        // The literal 1 is passed by position together with the plan and parent
                        // ids. Only a detail id above 0 gets this employee link.
                        SqlHelper.ExecuteScalar(connString, "TourPlan_Details_Employee_Save_By_RMZM", tourPlanDetailId, BMEmployeeId, 1, tourPlanId, parentEmployeeId);
                    }
                }
            }
            else
            {
                tourPlanDetailId = 0;
            }

            return tourPlanDetailId;
        }
        #endregion


        #region TourPlan_Search_Employee_HeadQuater_Wise_4_NSM
        /// <summary>
        /// Returns the business managers listed for EmployeeId by
        /// BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater_4_NSM, one dictionary per row
        /// with every column copied as a string. The rows are wrapped as a single entry holding
        /// responseData and Status success. An empty listing is reported as an error with StatusMsg
        /// No Records Found.
        /// </summary>
        public string TourPlan_Search_Employee_HeadQuater_Wise_4_NSM(string requestData)
        {
            string response = "";
            var jsonSerialiser = new JavaScriptSerializer();
            // On success finalResponse holds the row dictionaries and finalResponseLogin the one
            // wrapper entry. In the catch, the error dictionary is appended to finalResponse
            // instead.
            List<Dictionary<string, object>> finalResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> finalResponseLogin = new List<Dictionary<string, object>>();
            try
            {
                // Only the first table and its first row are read. An empty first table falls to
                // the else branch at the end, and a result with no tables throws on Tables[0] and
                // is caught below.
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // DataColumnCollection.Contains and the DataRow name indexer ignore case by
                    // default, so checking SessionID here also covers reading SessionId below.
                    if (!dtRequest.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    string EmployeeId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] objArr = { EmployeeId };
                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(paramName, objArr);
                    // The procedure returns the employee's credentials as one value. A null result
                    // means no row for this EmployeeId and ends in the Invalid SessionId or
                    // EmployeeId error.
                    object object_UserName_Password = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());

                    if (object_UserName_Password != null)
                    {
                        // The credentials are split on '|', with the username at index 0 and the
                        // password at index 1. A value with no '|' throws
                        // IndexOutOfRangeException, which the catch turns into an error response.
                        string[] usernamePassword = Convert.ToString(object_UserName_Password).Split('|');
                        // The value rebuilt from the stored credentials must equal the SessionId
                        // sent, using ordinary case-sensitive string equality. Any difference ends
                        // in the Invalid SessionId error.
                        var session_Id = Helper.Generate_N_Validate_Session(usernamePassword[0], usernamePassword[1]);
                        if (session_Id == SessionId)
                        {

                            string[] paramName1 = { "@EmployeeId" };
                            object[] objArr1 = { EmployeeId };
                            sqlParam = new List<SqlParameter>();
                            sqlParam = SqlHelper.Set_SQL_Parameters(paramName1, objArr1);
                            DataSet ds = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, "BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater_4_NSM", sqlParam.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Each column is copied under its own name as a string. DBNull
                                // becomes an empty string, and numbers and dates take their
                                // default ToString form in the server culture.
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    dict = new Dictionary<string, object>();
                                    foreach (DataColumn dc in ds.Tables[0].Columns)
                                        dict.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                    finalResponse.Add(dict);
                                }
                                dict = new Dictionary<string, object>();
                                dict.Add("responseData", finalResponse);
                                dict.Add("Status", "success");
                                finalResponseLogin.Add(dict);
                                response = jsonSerialiser.Serialize(finalResponseLogin);
                                response = response.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty listing is treated as a failure and reaches the caller
                                // through the catch as a Status error entry.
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
                    // When the first table has no rows, the original request text itself becomes
                    // StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every thrown message ends here, including validation, authentication and
                // no-records cases, and is reported as Status error with StatusMsg.
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                finalResponse.Add(dict);
                response = jsonSerialiser.Serialize(finalResponse);
            }
            // This final replace runs on success and error text alike and matches u0026 without
            // the backslash.
            return response.Replace("u0026", "&");
        }
        #endregion

        #region Employee_List_Get_By_ParentEmployeeId_4_NSM
        public string Employee_List_Get_By_ParentEmployeeId_4_NSM(string requestData)
        {
            string response = "";
            var jsonSerialiser = new JavaScriptSerializer();
            List<Dictionary<string, object>> finalResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> finalResponseLogin = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("EntityType"))
                        throw new Exception("EntityType Missing");

                    string EmployeeId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    // EntityType is read as text and passed on without any check in this method.
                    string EntityType = Convert.ToString(dtRequest.Rows[0]["EntityType"]);
                    string SessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] objArr = { EmployeeId };
                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(paramName, objArr);
                    object object_UserName_Password = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());

                    if (object_UserName_Password != null)
                    {
                        string[] usernamePassword = Convert.ToString(object_UserName_Password).Split('|');
                        var session_Id = Helper.Generate_N_Validate_Session(usernamePassword[0], usernamePassword[1]);
                        if (session_Id == SessionId)
                        {

                            // The name and value arrays line up by index, so @EmployeeId pairs
                            // with EmployeeId and @EntityType with EntityType.
                            string[] paramName1 = { "@EmployeeId", "@EntityType" };
                            object[] objArr1 = { EmployeeId, EntityType };
                            sqlParam = new List<SqlParameter>();
                            sqlParam = SqlHelper.Set_SQL_Parameters(paramName1, objArr1);
                            // This is the same listing procedure as in the headquarter-wise
                            // method, called here with the extra @EntityType parameter.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, "BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater_4_NSM", sqlParam.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    dict = new Dictionary<string, object>();
                                    foreach (DataColumn dc in ds.Tables[0].Columns)
                                        dict.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                    finalResponse.Add(dict);
                                }
                                dict = new Dictionary<string, object>();
                                dict.Add("responseData", finalResponse);
                                dict.Add("Status", "success");
                                finalResponseLogin.Add(dict);
                                response = jsonSerialiser.Serialize(finalResponseLogin);
                                response = response.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty listing is reported as Status error with StatusMsg No
                                // Records Found.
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
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                finalResponse.Add(dict);
                response = jsonSerialiser.Serialize(finalResponse);
            }
            return response.Replace("u0026", "&");
        }
        #endregion

        #region Get_1_Days_TourVisit_Statistics_By_NSM_4_BM

        /// <summary>
        /// Returns today's visit statistics for each row of
        /// TourVisitEmployeeBusinessPartnerCount_1Days_By_NSM_4_BM for EmployeeId. Each entry
        /// carries the business partner totals and visits, the row's day, month and year, an
        /// Attendance code, the employee's name and code, and order count and value. Each row costs
        /// up to four more database calls for leave, holiday, leave-by-date and attendance.
        /// </summary>
        public string Get_1_Days_TourVisit_Statistics_By_NSM_4_BM(string requestData)
        {
            string response = "";
            var jsonSerialiser = new JavaScriptSerializer();
            List<Dictionary<string, object>> finalResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> finalResponseLogin = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    string EmployeeId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] objArr = { EmployeeId };
                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(paramName, objArr);
                    object object_UserName_Password = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());

                    if (object_UserName_Password != null)
                    {
                        string[] usernamePassword = Convert.ToString(object_UserName_Password).Split('|');
                        var session_Id = Helper.Generate_N_Validate_Session(usernamePassword[0], usernamePassword[1]);
                        if (session_Id == SessionId)
                        {
                            // Positional call: EmployeeId must parse as a long, and today's day,
                            // month and year come from the server's local clock.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "TourVisitEmployeeBusinessPartnerCount_1Days_By_NSM_4_BM", Convert.ToInt64(EmployeeId), DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    dict = new Dictionary<string, object>();
                                    // The output key RowNumber is filled from the Rownumber
                                    // column. sDay, sMonth and sYear carry the row's iDay, iMonth
                                    // and iYear values as strings.
                                    dict.Add("RowNumber", dr["Rownumber"].ToString());
                                    dict.Add("TotalBP", dr["TotalBP"].ToString());
                                    dict.Add("VisitBP", dr["VisitBP"].ToString());
                                    dict.Add("sDay", dr["iDay"].ToString());
                                    dict.Add("sMonth", dr["iMonth"].ToString());
                                    dict.Add("sYear", dr["iYear"].ToString());
                                    dict.Add("EmployeeId", dr["EmployeeId"].ToString());

                                    // Pads a single-digit day and month to two digits, so day 7
                                    // becomes 07 and month 12 stays 12. The result is date in the
                                    // dd-MM-yyyy form used by the leave lookups.
                                    string dayString = (dr["iDay"].ToString().Length == 1) ? "0" + dr["iDay"].ToString() : dr["iDay"].ToString();
                                    string monthString = (dr["iMonth"].ToString().Length == 1) ? "0" + dr["iMonth"].ToString() : dr["iMonth"].ToString();

                                    string date = dayString + "-" + monthString + "-" + dr["iYear"].ToString();
                                    // The employee's whole leave list is loaded once per row and
                                    // matched in memory below.
                                    DataSet dsEmpLeave = SqlHelper.ExecuteDataset(connString, "EmployeeLeave_Details_Get_By_EmployeeId", Convert.ToInt64(dr["EmployeeId"].ToString()));
                                    // DataTable.Select compares StartDate with the dd-MM-yyyy
                                    // text. Any match only decides whether the row-by-row
                                    // comparison below runs.
                                    DataRow[] drc = dsEmpLeave.Tables[0].Select("StartDate='" + date + "'");
                                    // Holiday lookup for this employee and day. The day and month
                                    // are sent as padded text and the year as the row's iYear
                                    // text.
                                    object objHolideyDay = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(dr["EmployeeId"].ToString()), dayString, monthString, dr["iYear"].ToString());
                                    // DBNull means no holiday, and any count above 0 means a
                                    // holiday. A null scalar converts to 0 and so also counts as
                                    // no holiday.
                                    bool isHoliday = (objHolideyDay == DBNull.Value) ? false : Convert.ToInt32(objHolideyDay) > 0 ? true : false;
                                    // A holiday takes precedence over leave and attendance. A
                                    // holiday on a Sunday is reported as WO and any other holiday
                                    // as H.
                                    if (isHoliday)
                                    {
                                        DateTime curDate = new DateTime(Convert.ToInt32(dr["iYear"].ToString()), Convert.ToInt32(dr["iMonth"].ToString()), Convert.ToInt32(dr["iDay"].ToString()));
                                        // The abbreviated weekday comes from the current culture,
                                        // so the Sun test matches only where that culture
                                        // abbreviates Sunday as Sun.
                                        var day = curDate.ToString("ddd");
                                        if (day == "Sun")
                                        {
                                            dict.Add("Attendance", "WO");
                                        }
                                        else
                                        {
                                            dict.Add("Attendance", "H");
                                        }

                                    }
                                    else
                                    {
                                        bool isLeave = false;
                                        if (drc.Count() > 0)
                                        {
                                            // Each leave row's StartDate is parsed with
                                            // Convert.ToDateTime. Its day, month and year are
                                            // compared as unpadded text with iDay, iMonth and
                                            // iYear, and rows whose StartDate cannot be parsed are
                                            // skipped by the empty catch.
                                            foreach (DataRow dataRow in dsEmpLeave.Tables[0].Rows)
                                            {
                                                try
                                                {
                                                    if (Convert.ToDateTime(dataRow["StartDate"].ToString()).Day.ToString() == dr["iDay"].ToString() && Convert.ToDateTime(dataRow["StartDate"].ToString()).Month.ToString() == dr["iMonth"].ToString() && Convert.ToDateTime(dataRow["StartDate"].ToString()).Year.ToString() == dr["iYear"].ToString())
                                                    {
                                                        dict.Add("Attendance", "L");
                                                        isLeave = true;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }
                                        // This second leave source is consulted only when no leave
                                        // row matched above. It takes the employee id and the
                                        // dd-MM-yyyy text, and any nonzero result marks the day L;
                                        // Convert.ToInt16 gives 0 for a null scalar.
                                        if (!isLeave && Convert.ToInt16(SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(dr["EmployeeId"].ToString()), date)) != 0)
                                        {
                                            dict.Add("Attendance", "L");
                                            isLeave = true;
                                        }
                                        // Only with no holiday and no leave does attendance come
                                        // from BM_Reports_Attendance_Statistics for the row's day
                                        // and employee.
                                        if (!isLeave)
                                        {
                                            int xDay = Convert.ToInt32(dr["iDay"]);
                                            int xMonth = Convert.ToInt32(dr["iMonth"]);
                                            int xYear = Convert.ToInt32(dr["iYear"]);

                                            object obj_Attendance = null;
                                            obj_Attendance = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", xDay, xMonth, xYear, Convert.ToInt64(dr["EmployeeId"].ToString()));

                                            // DBNull, null or 0 gives A, and any other number
                                            // gives P. For example, a result of 3 yields P.
                                            string attStatus = Convert.ToString((obj_Attendance == DBNull.Value) ? "A" : obj_Attendance == null ? "A" : Convert.ToInt16(obj_Attendance.ToString()) == 0 ? "A" : "P");
                                            dict.Add("Attendance", attStatus);
                                        }
                                    }

                                    dict.Add("EmployeeName", dr["EmpName"].ToString());
                                    dict.Add("EmployeeCode", dr["EmployeeCode"].ToString());
                                    // An empty or DBNull order count or value is reported as 0
                                    // rather than an empty string.
                                    dict.Add("OrderCnt", (String.IsNullOrEmpty(Convert.ToString(dr["OrderCnt"]))) ? "0" : Convert.ToString(dr["OrderCnt"]));
                                    dict.Add("OrderValue", (String.IsNullOrEmpty(Convert.ToString(dr["OrderValue"]))) ? "0" : Convert.ToString(dr["OrderValue"]));

                                    finalResponse.Add(dict);
                                }
                                if (finalResponse.Count > 0)
                                {
                                    dict = new Dictionary<string, object>();
                                    dict.Add("responseData", finalResponse);
                                    dict.Add("Status", "success");
                                    finalResponseLogin.Add(dict);
                                    response = jsonSerialiser.Serialize(finalResponseLogin);
                                    // Besides &, the < and > escapes are also undone, so names and
                                    // values show those characters literally.
                                    response = response.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                                else
                                {
                                    dict = new Dictionary<string, object>();
                                    dict.Add("Status", "error");
                                    dict.Add("StatusMsg", "No Recored Found.");
                                    finalResponseLogin.Add(dict);
                                    response = jsonSerialiser.Serialize(finalResponseLogin);
                                    response = response.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                            }
                            else
                            {
                                // A procedure result with no rows reports No Records Found through
                                // the catch.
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                // Rows already added before a failure stay in finalResponse, so the error entry is
                // serialised after any partial rows collected up to that point.
                finalResponse.Add(dict);
                response = jsonSerialiser.Serialize(finalResponse);
            }
            // The same unescaping step as the other methods, applied to success and error text
            // alike.
            return response.Replace("u0026", "&");
        }
        #endregion

        #region Get_5_Days_TourVisit_Statistics_By_NSM_4_ZM

        /// <summary>
        /// Builds the same per-row statistics for ZMEmployeeId over five days, from two days before
        /// today to two days after. ZMEmployeeId must first pass the check that it is under the
        /// authenticated EmployeeId. Rows from every day go into one responseData list, and No
        /// Recored Found is reported only when all five days return nothing.
        /// </summary>
        public string Get_5_Days_TourVisit_Statistics_By_NSM_4_ZM(string requestData)
        {
            string response = "";
            var jsonSerialiser = new JavaScriptSerializer();
            List<Dictionary<string, object>> finalResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> finalResponseLogin = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtRequest.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("ZMEmployeeId"))
                        throw new Exception("ZMEmployeeId Missing");

                    string EmployeeId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    // Convert.ToInt64 runs before authentication, so an empty or non-numeric
                    // ZMEmployeeId fails with a conversion message before any session check.
                    long ZMEmployeeId = Convert.ToInt64(dtRequest.Rows[0]["ZMEmployeeId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] objArr = { EmployeeId };
                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(paramName, objArr);
                    object object_UserName_Password = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());

                    if (object_UserName_Password != null)
                    {
                        string[] usernamePassword = Convert.ToString(object_UserName_Password).Split('|');
                        var session_Id = Helper.Generate_N_Validate_Session(usernamePassword[0], usernamePassword[1]);
                        if (session_Id == SessionId)
                        {
                            // A false result from IsUnderEmployee ends the request with Invalid
                            // ZMEmployeeId before any statistics are read.
                            if (!IsUnderEmployee(Convert.ToInt64(EmployeeId), ZMEmployeeId))
                            {
                                throw new Exception("Invalid ZMEmployeeId.");
                            }
                            // Builds five dates in order. The first loop adds today minus 2 and
                            // minus 1, then today is added, and the second loop adds plus 1 and
                            // plus 2; afterwards currentDate no longer holds today.
                            List<DateTime> dateList = new List<DateTime>();
                            DateTime startDate = DateTime.Today.AddDays(-2);
                            DateTime currentDate = DateTime.Today;
                            DateTime endDate = DateTime.Today.AddDays(2);
                            string date = "";
                            while (startDate < currentDate)
                            {
                                dateList.Add(startDate);
                                startDate = startDate.AddDays(1);
                            }
                            dateList.Add(currentDate);
                            while (currentDate < endDate)
                            {
                                currentDate = currentDate.AddDays(1);
                                dateList.Add(currentDate);
                            }
                            foreach (DateTime dt in dateList)
                            {
                                int xDay = dt.Day;
                                int xMonth = dt.Month;
                                int xYear = dt.Year;

                                // One procedure call per date. A date with no rows adds nothing,
                                // and rows from all dates share finalResponse in date order.
                                DataSet ds = SqlHelper.ExecuteDataset(connString, "TourVisitEmployeeBusinessPartnerCount_5Days_By_NSM_4_ZM_By_ZMEmployeeId", ZMEmployeeId, xDay, xMonth, xYear);
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in ds.Tables[0].Rows)
                                    {
                                        dict = new Dictionary<string, object>();
                                        dict.Add("RowNumber", dr["Rownumber"].ToString());
                                        dict.Add("TotalBP", dr["TotalBP"].ToString());
                                        dict.Add("VisitBP", dr["VisitBP"].ToString());
                                        // sDay, sMonth, sYear and EmployeeId come from the loop
                                        // date and ZMEmployeeId. The leave, holiday and attendance
                                        // lookups below use each row's own EmployeeId column.
                                        dict.Add("sDay", xDay.ToString());
                                        dict.Add("sMonth", xMonth.ToString());
                                        dict.Add("sYear", xYear.ToString());
                                        dict.Add("EmployeeId", ZMEmployeeId.ToString());

                                        string dayString = (xDay.ToString().Length == 1) ? "0" + xDay.ToString() : xDay.ToString();
                                        string monthString = (xMonth.ToString().Length == 1) ? "0" + xMonth.ToString() : xMonth.ToString();
             
                                        // date is rebuilt for each row in the same padded
                                        // dd-MM-yyyy form as in the one-day method.
                                        date = dayString + "-" + monthString + "-" + xYear.ToString();
                                        DataSet dsEmpLeave = SqlHelper.ExecuteDataset(connString, "EmployeeLeave_Details_Get_By_EmployeeId", Convert.ToInt64(dr["EmployeeId"].ToString()));
                                        DataRow[] drc = dsEmpLeave.Tables[0].Select("StartDate='" + date + "'");
                                        // The day and month sent are the loop's padded values,
                                        // while the year is read from the row's iYear column.
                                        object objHolideyDay = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(dr["EmployeeId"].ToString()), dayString, monthString, dr["iYear"].ToString());
                                        // DBNull or null means no holiday, and a count above 0
                                        // means a holiday, exactly as in the one-day method.
                                        bool isHoliday = (objHolideyDay == DBNull.Value) ? false : Convert.ToInt32(objHolideyDay) > 0 ? true : false;
                                        if (isHoliday)
                                        {
                                            DateTime curDate = new DateTime(xYear, xMonth, xDay);
                                            var day = curDate.ToString("ddd");
                                            if (day == "Sun")
                                            {
                                                dict.Add("Attendance", "WO");
                                            }
                                            else
                                            {
                                                dict.Add("Attendance", "H");
                                            }

                                        }
                                        else
                                        {
                                            bool isLeave = false;
                                            if (drc.Count() > 0)
                                            {
                                                foreach (DataRow dataRow in dsEmpLeave.Tables[0].Rows)
                                                {
                                                    try
                                                    {
                                                        // Leave rows are compared with the loop's day, month
                                                        // and year as unpadded text, and unparsable
                                                        // StartDate values are skipped.
                                                        if (Convert.ToDateTime(dataRow["StartDate"].ToString()).Day.ToString() == xDay.ToString() && Convert.ToDateTime(dataRow["StartDate"].ToString()).Month.ToString() == xMonth.ToString() && Convert.ToDateTime(dataRow["StartDate"].ToString()).Year.ToString() == xYear.ToString())
                                                        {
                                                            dict.Add("Attendance", "L");
                                                            isLeave = true;
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                            }
                                            // The fallback leave check runs only when no leave row
                                            // matched, and any nonzero result marks the day L.
                                            if (!isLeave && Convert.ToInt16(SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(dr["EmployeeId"].ToString()), date)) != 0)
                                            {
                                                dict.Add("Attendance", "L");
                                                isLeave = true;
                                            }
                                            if (!isLeave)
                                            {
                                                object obj_Attendance = null;
                                                obj_Attendance = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", xDay, xMonth, xYear, Convert.ToInt64(dr["EmployeeId"].ToString()));

                                                // DBNull, null or 0 gives A, and any other number
                                                // gives P, for the loop date and the row's employee.
                                                string attStatus = Convert.ToString((obj_Attendance == DBNull.Value) ? "A" : obj_Attendance == null ? "A" : Convert.ToInt16(obj_Attendance.ToString()) == 0 ? "A" : "P");
                                                dict.Add("Attendance", attStatus);
                                            }
                                        }

                                        dict.Add("EmployeeName", dr["EmpName"].ToString());
                                        dict.Add("EmployeeCode", dr["EmployeeCode"].ToString());
                                        // An empty or DBNull order count or value becomes 0 in the
                                        // output.
                                        dict.Add("OrderCnt", (String.IsNullOrEmpty(Convert.ToString(dr["OrderCnt"]))) ? "0" : Convert.ToString(dr["OrderCnt"]));
                                        dict.Add("OrderValue", (String.IsNullOrEmpty(Convert.ToString(dr["OrderValue"]))) ? "0" : Convert.ToString(dr["OrderValue"]));

                                        finalResponse.Add(dict);
                                    }
                                }
                            }
                            // Success or No Recored Found is decided once, after all five dates,
                            // so one row on any day is enough for success.
                            if (finalResponse.Count > 0)
                            {
                                dict = new Dictionary<string, object>();
                                dict.Add("responseData", finalResponse);
                                dict.Add("Status", "success");
                                finalResponseLogin.Add(dict);
                                response = jsonSerialiser.Serialize(finalResponseLogin);
                                // Undoes the &, < and > escapes so the text shows those characters
                                // literally.
                                response = response.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                            else
                            {
                                dict = new Dictionary<string, object>();
                                dict.Add("Status", "error");
                                dict.Add("StatusMsg", "No Recored Found.");
                                finalResponseLogin.Add(dict);
                                response = jsonSerialiser.Serialize(finalResponseLogin);
                                response = response.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                finalResponse.Add(dict);
                // A failure on any of the five days, as well as any validation or authorization
                // failure, ends here. Rows collected earlier stay in finalResponse ahead of the
                // error entry.
                response = jsonSerialiser.Serialize(finalResponse);
            }
            return response.Replace("u0026", "&");
        }
        #endregion
    }
}
