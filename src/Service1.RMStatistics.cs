/*
 * Builds JSON tour-visit and attendance statistics for a client through three request handlers
 * that follow one pattern. Each handler turns the JSON request into a DataSet and reads EmployeeId
 * and SessionId from its first row. It accepts the call only when the session code derived from
 * the stored login value equals the SessionId sent. It then labels each reported day as weekly off
 * (WO), holiday (H), leave (L), present (P) or absent (A) through a chain of stored procedure
 * lookups, collecting one dictionary per output row. A successful result is serialized as a
 * one-element array holding responseData and Status, and any exception becomes an array entry with
 * Status error and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Data;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns statistics for the requesting employee over five calendar days, from two days
        /// before today to two days after it. Each day yields at least one row, and RowNumber runs
        /// from 1 to 5 in date order. When the field-work procedure returns several rows for one
        /// day, they all share that day's RowNumber. Sundays are marked WO without any database
        /// call. Every other day costs a leave lookup and a holiday lookup, and working days need
        /// further queries.
        /// </summary>
        public string Get_5_Days_TourVisit_Statistics_4_RM(string requestData)
        {
            string returnStatement = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            // lstRow collects the output rows on success, and the catch block also appends the
            // error entry to it.
            List<Dictionary<string, object>> lstRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            // lstRowmain holds the single wrapper object that the success payload is serialized
            // from.
            List<Dictionary<string, object>> lstRowmain = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictmain;
            cleLeaveRequest lvList = new cleLeaveRequest();
            lvList.objLeaveRequestList = new List<leaveRequest>();
            try
            {
                // Only the first row of the first table is read, so any further request rows are
                // ignored.
                DataSet dsSData = Helper.convertJsonStringToDataSet(requestData);
                if (dsSData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtSData = dsSData.Tables[0];
                    // All three fields must exist as columns, but DeviceID is never read
                    // afterwards. A missing column ends the call with an error response that names
                    // it.
                    if (!dtSData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtSData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtSData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    string EmployeeId = Convert.ToString(dtSData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtSData.Rows[0]["SessionId"]);
                    string[] paramNames = { "@EmployeeId" };
                    object[] objValues = { EmployeeId };
                    var Sql_params = new List<SqlParameter>();
                    Sql_params = SqlHelper.Set_SQL_Parameters(paramNames, objValues);
                    // The login procedure's single value is later split on '|', and its first two
                    // parts feed the session generator. A null result is reported as an invalid
                    // session.
                    object getValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Sql_params.ToArray());
                    if (getValue != null)
                    {
                        // If the stored value has no '|', reading the second element throws
                        // IndexOutOfRangeException, and the caller gets that exception's message
                        // in the error response.
                        string[] getSessionCodeData = Convert.ToString(getValue).Split('|');
                        string gvSessionId = Helper.Generate_N_Validate_Session(getSessionCodeData[0], getSessionCodeData[1]);

                        // The == comparison is an exact, case-sensitive ordinal match, so any
                        // difference rejects the request.
                        if (gvSessionId == SessionId)
                        {
                            List<DateTime> sDaysLst = new List<DateTime>();

                            // DateTime.Today carries no time of day, so the five dates do not
                            // depend on when during the day the call arrives.
                            DateTime sDateTime = DateTime.Today.AddDays(-2);
                            DateTime eDateTime = DateTime.Today;

                            DateTime futureDate = DateTime.Today.AddDays(2);
                            // indexs becomes each row's RowNumber and advances once per date, not
                            // once per row.
                            int indexs = 1;

                            string sDayName = "";

                            // The first loop adds today-2 and today-1, today is added after it,
                            // and the second loop adds today+1 and today+2. For example, if today
                            // is the 10th, the list holds the 8th, 9th, 10th, 11th and 12th.
                            // AddDays rolls over month and year ends, so the 31st is followed by
                            // the 1st of the next month.
                            while (sDateTime < eDateTime)
                            {
                                sDaysLst.Add(sDateTime);
                                sDateTime = sDateTime.AddDays(1);
                            }
                            sDaysLst.Add(eDateTime);

                            while (eDateTime < futureDate)
                            {
                                eDateTime = eDateTime.AddDays(1);
                                sDaysLst.Add(eDateTime);
                            }

                            foreach (DateTime sDayValue in sDaysLst)
                            {
                                int sday = sDayValue.Day;
                                int sMonth = sDayValue.Month;
                                int sYear = sDayValue.Year;
                                // The ddd format gives the abbreviated day name in the thread's
                                // current culture, and only an exact match with Sun marks a weekly
                                // off.
                                sDayName = sDayValue.ToString("ddd");
                                if (sDayName == "Sun")
                                {
                                    // Weekly-off rows carry zero counts and skip the leave,
                                    // holiday and attendance lookups.
                                    dict = new Dictionary<string, object>();
                                    dict.Add("RowNumber", indexs.ToString());
                                    dict.Add("TotalBP", "0");
                                    dict.Add("VisitBP", "0");
                                    dict.Add("sDay", sday.ToString());
                                    dict.Add("sMonth", sMonth.ToString());
                                    dict.Add("sYear", sYear.ToString());
                                    dict.Add("EmployeeId", EmployeeId);
                                    dict.Add("Attendance", "WO");
                                    dict.Add("OrderCnt", "0");
                                    dict.Add("OrderValue", "0");
                                    lstRow.Add(dict);
                                }
                                else
                                {
                                    // TO Check EmployeeLeave_Detail

                                    string checkDate = sday.ToString() + "-" + sMonth.ToString() + "-" + sYear.ToString();
                                    // The leave procedure receives the date as an unpadded
                                    // day-month-year string, so day 5 of month 3 is sent as 5-3-
                                    // followed by the year. DBNull means no leave, and so does a
                                    // null result, because Convert.ToInt16(null) returns 0. An
                                    // EmployeeId that does not parse as Int64 throws here and
                                    // yields the error response.
                                    object checkLeave = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(EmployeeId), checkDate);
                                    bool isLevReq = checkLeave == DBNull.Value ? false : Convert.ToInt16(checkLeave) == 0 ? false : true;

                                    // TO Check Holiday_Detail

                                    object checkHoliday = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(EmployeeId), sday, sMonth, sYear);
                                    // Any positive count marks a holiday, while DBNull, null
                                    // (converted to 0) and zero do not. A non-numeric result
                                    // throws and turns the whole response into an error.
                                    bool isHoliday = checkHoliday == DBNull.Value ? false : Convert.ToInt32(checkHoliday) > 0 ? true : false;


                                    // ADD TO LIST

                                    if (isHoliday)
                                    {
                                        // A holiday outranks a leave on the same date: both
                                        // lookups always run for a non-Sunday, but the holiday
                                        // branch is tested first.
                                        dict = new Dictionary<string, object>();
                                        dict.Add("RowNumber", indexs.ToString());
                                        dict.Add("TotalBP", "0");
                                        dict.Add("VisitBP", "0");
                                        dict.Add("sDay", sday.ToString());
                                        dict.Add("sMonth", sMonth.ToString());
                                        dict.Add("sYear", sYear.ToString());
                                        dict.Add("EmployeeId", EmployeeId);
                                        dict.Add("Attendance", "H");
                                        dict.Add("OrderCnt", "0");
                                        dict.Add("OrderValue", "0");
                                        lstRow.Add(dict);
                                    }
                                    else if (isLevReq)
                                    {
                                        // Leave rows, like holiday rows, report zero counts and
                                        // never query attendance.
                                        dict = new Dictionary<string, object>();
                                        dict.Add("RowNumber", indexs.ToString());
                                        dict.Add("TotalBP", "0");
                                        dict.Add("VisitBP", "0");
                                        dict.Add("sDay", sday.ToString());
                                        dict.Add("sMonth", sMonth.ToString());
                                        dict.Add("sYear", sYear.ToString());
                                        dict.Add("EmployeeId", EmployeeId);
                                        dict.Add("Attendance", "L");
                                        dict.Add("OrderCnt", "0");
                                        dict.Add("OrderValue", "0");
                                        lstRow.Add(dict);
                                    }
                                    else
                                    {
                                        string[] paramNamesU = { "@EmployeeId", "@Day", "@Month", "@Year" };
                                        object[] objValuesU = { Convert.ToInt64(EmployeeId),  sday, sMonth, sYear };

                                        var Sql_paramsU = new List<SqlParameter>();
                                        Sql_paramsU = SqlHelper.Set_SQL_Parameters(paramNamesU, objValuesU);
                                        // Each row this procedure returns becomes one output row
                                        // for the same date. An empty or missing result table
                                        // falls through to a single zero-count row instead.
                                        DataSet updateUserData = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_1Days_JoinFieldWork_By_RM", Sql_paramsU.ToArray());
                                        if (updateUserData.Tables.Count > 0 && updateUserData.Tables[0].Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in updateUserData.Tables[0].Rows)
                                            {
                                                dict = new Dictionary<string, object>();
                                                dict.Add("RowNumber", indexs.ToString());
                                                dict.Add("TotalBP", dr["TotalBP"].ToString());
                                                dict.Add("VisitBP", dr["VisitBP"].ToString());
                                                dict.Add("sDay", sday.ToString());
                                                dict.Add("sMonth", sMonth.ToString());
                                                dict.Add("sYear", sYear.ToString());
                                                dict.Add("EmployeeId", EmployeeId);
                                                // Convert.ToString turns a DBNull cell into an empty
                                                // string, so a missing order count or value is
                                                // reported as 0 rather than as an empty field.
                                                dict.Add("OrderCnt", string.IsNullOrEmpty(Convert.ToString(dr["OrderCnt"])) ? "0" : Convert.ToString(dr["OrderCnt"]));
                                                dict.Add("OrderValue", string.IsNullOrEmpty(Convert.ToString(dr["OrderValue"])) ? "0" : Convert.ToString(dr["OrderValue"]));

                                                object chkAttandance = null;
                                                // Attendance is queried once per returned row with
                                                // identical arguments, so several rows for one day
                                                // mean several identical calls.
                                                chkAttandance = SqlHelper.ExecuteScalar(connString, "RM_Reports_Attendance_Statistics", sday, sMonth, sYear, EmployeeId);

                                                // The result becomes A when it is DBNull, null or
                                                // zero, and P for any other whole number; a count of
                                                // 3, for example, gives P. A value that does not
                                                // parse as Int16 throws FormatException or
                                                // OverflowException and fails the whole request.
                                                dict.Add("Attendance", Convert.ToString(chkAttandance == DBNull.Value ? "A" : (object)chkAttandance == null ? "A" : Convert.ToInt16(chkAttandance.ToString()) == 0 ? "A" : "P"));
                                                // AttendanceLIVE repeats the same value and appears
                                                // only on rows built from field-work results. It is
                                                // absent from the zero-count fallback and from WO, H
                                                // and L rows.
                                                dict.Add("AttendanceLIVE", Convert.ToString(chkAttandance == DBNull.Value ? "A" : (object)chkAttandance == null ? "A" : Convert.ToInt16(chkAttandance.ToString()) == 0 ? "A" : "P"));
                                                lstRow.Add(dict);
                                            }
                                        }
                                        else
                                        {
                                            // With no field-work rows the day still gets one
                                            // zero-count row, but attendance is looked up, so the
                                            // row can still show P.
                                            dict = new Dictionary<string, object>();
                                            dict.Add("RowNumber", indexs.ToString());
                                            dict.Add("TotalBP", "0");
                                            dict.Add("VisitBP", "0");
                                            dict.Add("sDay", sday.ToString());
                                            dict.Add("sMonth", sMonth.ToString());
                                            dict.Add("sYear", sYear.ToString());
                                            dict.Add("EmployeeId", EmployeeId);

                                            object chkAttandance = null;
                                            chkAttandance = SqlHelper.ExecuteScalar(connString, "RM_Reports_Attendance_Statistics", sday, sMonth, sYear, EmployeeId);

                                            dict.Add("Attendance", Convert.ToString(chkAttandance == DBNull.Value ? "A" : (object)chkAttandance == null ? "A" : Convert.ToInt16(chkAttandance.ToString()) == 0 ? "A" : "P"));

                                            dict.Add("OrderCnt", "0");
                                            dict.Add("OrderValue", "0");
                                            lstRow.Add(dict);
                                        }
                                    }
                                }
                                // Incrementing outside every branch ties RowNumber to the date's
                                // position, whichever branch produced the row.
                                ++indexs;

                            }
                            if (lstRow.Count > 0)
                            {
                                // The success payload has the shape [{responseData: [...rows],
                                // Status: success}].
                                dictmain = new Dictionary<string, object>();
                                dictmain.Add("responseData", lstRow);
                                dictmain.Add("Status", "success");
                                lstRowmain.Add(dictmain);
                                returnStatement = js.Serialize(lstRowmain);
                                returnStatement = returnStatement.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                            else
                            {
                                dictmain = new Dictionary<string, object>();
                                dictmain.Add("Status", "error");
                                dictmain.Add("StatusMsg", "No Recored Found.");
                                lstRowmain.Add(dictmain);
                                returnStatement = js.Serialize(lstRowmain);
                                returnStatement = returnStatement.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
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
                    // When the first table has no rows, the error message is the raw request text
                    // itself.
                    throw new Exception(requestData);
                }

            }
            catch (Exception ex)
            {
                // Every failure lands here, including the validation errors thrown above. Rows
                // already added for earlier days stay in lstRow and are serialized together with
                // this error entry as one flat array, without the responseData wrapper.
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstRow.Add(dict);
                returnStatement = js.Serialize(lstRow);
            }
            // Runs on both the success and error paths, turning u0026 back into &.
            return returnStatement.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns today's statistics for the rows produced by the 1Days_By_RM procedure, each row
        /// carrying its own employee, name and code. Unlike the five-day handler, a Sunday shows WO
        /// only when the holiday lookup is positive, and attendance comes from
        /// BM_Reports_Attendance_Statistics. An empty procedure result is reported as an error, not
        /// as an empty list.
        /// </summary>
        public string Get_1_Days_TourVisit_Statistics_4_RM(string requestData)
        {
            string returnStatement = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> lstRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> lstRowmain = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> dictmain;
                DataSet dsSData = Helper.convertJsonStringToDataSet(requestData);
                if (dsSData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtSData = dsSData.Tables[0];
                    if (!dtSData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtSData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtSData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    string EmployeeId = Convert.ToString(dtSData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtSData.Rows[0]["SessionId"]);
                    string[] paramNames = { "@EmployeeId" };
                    object[] objValues = { EmployeeId };
                    var Sql_params = new List<SqlParameter>();
                    Sql_params = SqlHelper.Set_SQL_Parameters(paramNames, objValues);
                    // The session check repeats the five-day handler's steps: fetch the login
                    // value, split it on '|', regenerate the code and compare it with SessionId.
                    object getValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Sql_params.ToArray());
                    if (getValue != null)
                    {
                        string[] getSessionCodeData = Convert.ToString(getValue).Split('|');
                        string gvSessionId = Helper.Generate_N_Validate_Session(getSessionCodeData[0], getSessionCodeData[1]);

                        if (gvSessionId == SessionId)
                        {
                            // Today's day, month and year are passed as separate integers.
                            DataSet dsData = SqlHelper.ExecuteDataset(connString, "TourVisitEmployeeBusinessPartnerCount_1Days_By_RM", Convert.ToInt64(EmployeeId), DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year);
                            if (dsData.Tables.Count > 0 && dsData.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsData.Tables[0].Rows)
                                {
                                    // icount is set only when attendance is queried, so it stays
                                    // empty for WO, H and L rows.
                                    string icount = "";
                                    dict = new Dictionary<string, object>();
                                    // The Rownumber, iDay, iMonth, iYear and EmployeeId columns
                                    // are copied as text. A missing column throws
                                    // ArgumentException and fails the whole request.
                                    dict.Add("RowNumber", dr["Rownumber"].ToString());
                                    dict.Add("TotalBP", dr["TotalBP"].ToString());
                                    dict.Add("VisitBP", dr["VisitBP"].ToString());
                                    dict.Add("sDay", dr["iDay"].ToString());
                                    dict.Add("sMonth", dr["iMonth"].ToString());
                                    dict.Add("sYear", dr["iYear"].ToString());
                                    dict.Add("EmployeeId", dr["EmployeeId"].ToString());


                                    // TO Check EmployeeLeave_Detail

                                    string checkDate = DateTime.Today.Day.ToString() + "-" + DateTime.Today.Month.ToString() + "-" + DateTime.Today.Year.ToString();
                                    // Leave is checked for today's date against the row's
                                    // EmployeeId, with the date built unpadded as in the five-day
                                    // handler.
                                    object checkLeave = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(dr["EmployeeId"]), checkDate);
                                    bool isLevReq = checkLeave == DBNull.Value ? false : Convert.ToInt16(checkLeave) == 0 ? false : true;

                                    // The holiday lookup uses the row's employee too.
                                    object checkHoliday = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(dr["EmployeeId"]), DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year);
                                    // A positive count marks the row as a holiday, while DBNull,
                                    // null and zero do not.
                                    bool isHoliday = checkHoliday == DBNull.Value ? false : Convert.ToInt32(checkHoliday) > 0 ? true : false;

                                    if (isHoliday)
                                    {
                                        // The date for the Sunday test is rebuilt from the row's
                                        // own iYear, iMonth and iDay. Values that form no valid
                                        // calendar date throw ArgumentOutOfRangeException.
                                        DateTime iMyDate = new DateTime(Convert.ToInt32(dr["iYear"].ToString()), Convert.ToInt32(dr["iMonth"].ToString()), Convert.ToInt32(dr["iDay"].ToString()));
                                        string sDayName = iMyDate.ToString("ddd");
                                        // A holiday that falls on a Sunday is labelled WO instead
                                        // of H.
                                        if (sDayName == "Sun")
                                        {
                                            dict.Add("Attendance", "WO");
                                        }
                                        else
                                            dict.Add("Attendance", "H");

                                    }
                                    else if (isLevReq)
                                    {
                                        // Leave is tested only after the holiday test fails, so a
                                        // holiday on a leave day still shows H or WO.
                                        dict.Add("Attendance", "L");
                                    }
                                    else
                                    {
                                        int iDay = Convert.ToInt32(dr["iDay"].ToString());
                                        int iMonth = Convert.ToInt32(dr["iMonth"].ToString());
                                        int iYear = Convert.ToInt32(dr["iYear"].ToString());

                                        object chkAttandance = null;
                                        // Attendance uses the row's own date and employee, with
                                        // the id converted to Int64. The result maps to A or P
                                        // exactly as in the five-day handler.
                                        chkAttandance = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", iDay, iMonth, iYear, Convert.ToInt64(dr["EmployeeId"].ToString()));
                                        icount = Convert.ToString(chkAttandance == DBNull.Value ? "A" : (object)chkAttandance == null ? "A" : Convert.ToInt16(chkAttandance.ToString()) == 0 ? "A" : "P");

                                        dict.Add("Attendance", icount);

                                    }

                                    // Name and code are read for every branch, after the
                                    // attendance decision.
                                    dict.Add("EmployeeName", dr["EmpName"].ToString());
                                    dict.Add("EmployeeCode", dr["EmployeeCode"].ToString());
                                    // The order fields fall back to 0 when the cell is empty or
                                    // DBNull.
                                    dict.Add("OrderCnt", icount == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(dr["OrderCnt"])) ? "0" : Convert.ToString(dr["OrderCnt"]));
                                    dict.Add("OrderValue", icount == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(dr["OrderValue"])) ? "0" : Convert.ToString(dr["OrderValue"]));
                                    lstRow.Add(dict);
                                }
                                if (lstRow.Count > 0)
                                {
                                    dictmain = new Dictionary<string, object>();
                                    dictmain.Add("responseData", lstRow);
                                    dictmain.Add("Status", "success");
                                    lstRowmain.Add(dictmain);
                                    returnStatement = js.Serialize(lstRowmain);
                                    returnStatement = returnStatement.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                                else
                                {
                                    dictmain = new Dictionary<string, object>();
                                    dictmain.Add("Status", "error");
                                    dictmain.Add("StatusMsg", "No Recored Found.");
                                    lstRowmain.Add(dictmain);
                                    returnStatement = js.Serialize(lstRowmain);
                                    returnStatement = returnStatement.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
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
                    throw new Exception(requestData);
                }

            }
            catch (Exception ex)
            {
                // As in the five-day handler, rows added before a failure are serialized together
                // with this error entry.
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstRow.Add(dict);
                returnStatement = js.Serialize(lstRow);
            }
            return returnStatement.Replace("u0026", "&");
        }


        /// <summary>
        /// Returns today's statistics from the By_ZM_4_RM procedure, one output row per result row.
        /// Leave is detected first by scanning every leave record of the row's employee for a
        /// matching StartDate, then through the date-specific lookup. Attendance comes from
        /// RM_Reports_Attendance_Statistics.
        /// </summary>
        public string Get_1_Days_TourVisit_Statistics_By_ZM_4_RM(string requestData)
        {
            string returnStatement = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> lstRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> lstRowmain = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> dictmain;
                DataSet dsSData = Helper.convertJsonStringToDataSet(requestData);
                if (dsSData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtSData = dsSData.Tables[0];
                    if (!dtSData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtSData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtSData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    string EmployeeId = Convert.ToString(dtSData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtSData.Rows[0]["SessionId"]);
                    string[] paramNames = { "@EmployeeId" };
                    object[] objValues = { EmployeeId };
                    var Sql_params = new List<SqlParameter>();
                    Sql_params = SqlHelper.Set_SQL_Parameters(paramNames, objValues);
                    // Same session check as the other two handlers, with the same failure
                    // messages.
                    object getValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Sql_params.ToArray());
                    if (getValue != null)
                    {
                        string[] getSessionCodeData = Convert.ToString(getValue).Split('|');
                        string gvSessionId = Helper.Generate_N_Validate_Session(getSessionCodeData[0], getSessionCodeData[1]);

                        if (gvSessionId == SessionId)
                        {   
                            // Today's date selects the rows, and each row's own iDay, iMonth and
                            // iYear drive every later lookup.
                            DataSet dsData = SqlHelper.ExecuteDataset(connString, "TourVisitEmployeeBusinessPartnerCount_1Days_By_ZM_4_RM", Convert.ToInt64(EmployeeId), DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year);
                            if (dsData.Tables.Count > 0 && dsData.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsData.Tables[0].Rows)
                                {
                                    dict = new Dictionary<string, object>();
                                    dict.Add("RowNumber", dr["Rownumber"].ToString());
                                    dict.Add("TotalBP", dr["TotalBP"].ToString());
                                    dict.Add("VisitBP", dr["VisitBP"].ToString());
                                    dict.Add("sDay", dr["iDay"].ToString());
                                    dict.Add("sMonth", dr["iMonth"].ToString());
                                    dict.Add("sYear", dr["iYear"].ToString());
                                    dict.Add("EmployeeId", dr["EmployeeId"].ToString());
                                    // Day and month are zero-padded to two digits, so iDay 5 and
                                    // iMonth 3 give 05 and 03, and getStandardDate becomes 05-03-
                                    // followed by the year.
                                    string sDay = dr["iDay"].ToString().Length == 1 ? "0" + dr["iDay"].ToString() : dr["iDay"].ToString();
                                    string sMonth = dr["iMonth"].ToString().Length == 1 ? "0" + dr["iMonth"].ToString() : dr["iMonth"].ToString();
                                    string getStandardDate =  sDay + "-" + sMonth + "-" + dr["iYear"].ToString();
                                    // This returns every leave record of the row's employee. If it
                                    // has no table, reading Tables[0] throws
                                    // IndexOutOfRangeException and fails the request.
                                    DataSet checkLeaves = SqlHelper.ExecuteDataset(connString, "EmployeeLeave_Details_Get_By_EmployeeId", Convert.ToInt64(dr["EmployeeId"].ToString()));
                                    DataRow[] result = checkLeaves.Tables[0].Select("StartDate='" + getStandardDate + "'");

                                    // The padded day and month strings are passed here as they
                                    // are, along with the row's EmployeeId.
                                    object getHoliStateWise = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(dr["EmployeeId"].ToString()),
                                        sDay, sMonth, dr["iYear"].ToString());
                                    // Any positive count is a holiday, while DBNull, null and zero
                                    // are not.
                                    bool isHoliday = getHoliStateWise == DBNull.Value ? false : Convert.ToInt32(getHoliStateWise) > 0 ? true : false;
                                   
                                    if (isHoliday)
                                    {
                                        // A holiday is shown as WO when the row's own date is a
                                        // Sunday.
                                        DateTime iMyDate = new DateTime(Convert.ToInt32(dr["iYear"].ToString()), Convert.ToInt32(dr["iMonth"].ToString()), Convert.ToInt32(dr["iDay"].ToString()));

                                            string sDayName = iMyDate.ToString("ddd");
                                            if (sDayName == "Sun")
                                            {
                                                dict.Add("Attendance", "WO");
                                            }
                                            else
                                                dict.Add("Attendance", "H");
                                    }
                                    else
                                    {
                                        bool isLeave = false;
                                        // Each record's StartDate is parsed with the current
                                        // culture, and its day, month and year are compared as
                                        // unpadded text with the row's columns. A StartDate of 05
                                        // in month 03 therefore matches iDay 5 and iMonth 3. Only
                                        // the start date is compared, not the span of the leave.
                                        foreach( DataRow drl in checkLeaves.Tables[0].Rows)
                                        {
                                            // This inner try skips a record whose StartDate cannot
                                            // be parsed. It also absorbs the ArgumentException
                                            // raised when a second record matches the same date,
                                            // because Attendance was already added: isLeave stays
                                            // true and the row keeps L.
                                            try {
                                                if (Convert.ToDateTime(drl["StartDate"].ToString()).Day.ToString() == dr["iDay"].ToString() && Convert.ToDateTime(drl["StartDate"].ToString()).Month.ToString() == dr["iMonth"].ToString() && Convert.ToDateTime(drl["StartDate"].ToString()).Year.ToString() == dr["iYear"].ToString())
                                                {
                                                    dict.Add("Attendance", "L");
                                                    isLeave = true;
                                                }
                                            }  
                                            catch(Exception)
                                            {
                                            
                                            }
                                        }

                                        // A date-specific leave lookup covers the later days of a
                                        // leave that the StartDate scan above does not match.
                                        if (!isLeave)
                                        {
                                            string checkDate = dr["iDay"].ToString() + "-" + dr["iMonth"].ToString() + "-" + dr["iYear"].ToString();
                                            object checkLeave = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(dr["EmployeeId"].ToString()), checkDate);
                                            // A DBNull or zero result leaves isLeave false, and a
                                            // null result converts to 0 and does the same.
                                            if (checkLeave != DBNull.Value && Convert.ToInt16(checkLeave) != 0)
                                            {
                                                dict.Add("Attendance", "L");
                                                isLeave = true;
                                            }
                                        }

                                        // Attendance is queried only when neither leave source
                                        // matched, so a leave day never reaches the A or P
                                        // mapping.
                                        if (!isLeave)
                                        {
                                            int iDay = Convert.ToInt32(dr["iDay"]);
                                            int iMonth = Convert.ToInt32(dr["iMonth"]);
                                            int iYear = Convert.ToInt32(dr["iYear"]);

                                            object chkAttandance = null;
                                            chkAttandance = SqlHelper.ExecuteScalar(connString, "RM_Reports_Attendance_Statistics", iDay, iMonth, iYear, Convert.ToInt64(dr["EmployeeId"].ToString()));
                                            // Same mapping as elsewhere: DBNull, null or zero give
                                            // A, and any other Int16 value gives P.
                                            string icount = Convert.ToString(chkAttandance == DBNull.Value ? "A" : (object)chkAttandance == null ? "A" : Convert.ToInt16(chkAttandance.ToString()) == 0 ? "A" : "P");


                                            dict.Add("Attendance", icount);
                                        }

                                    }
                                    dict.Add("EmployeeName", dr["EmpName"].ToString());
                                    dict.Add("EmployeeCode", dr["EmployeeCode"].ToString());
                                    // Here the order count and value are copied for holiday and
                                    // leave rows as well, falling back to 0 when the cell is
                                    // empty.
                                    dict.Add("OrderCnt", string.IsNullOrEmpty(Convert.ToString(dr["OrderCnt"])) ? "0" : Convert.ToString(dr["OrderCnt"]));
                                    dict.Add("OrderValue", string.IsNullOrEmpty(Convert.ToString(dr["OrderValue"])) ? "0" : Convert.ToString(dr["OrderValue"]));
                                    lstRow.Add(dict);
                                }
                                if (lstRow.Count > 0)
                                {
                                    dictmain = new Dictionary<string, object>();
                                    dictmain.Add("responseData", lstRow);
                                    dictmain.Add("Status", "success");
                                    lstRowmain.Add(dictmain);
                                    returnStatement = js.Serialize(lstRowmain);
                                    returnStatement = returnStatement.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                                else
                                {
                                    dictmain = new Dictionary<string, object>();
                                    dictmain.Add("Status", "error");
                                    dictmain.Add("StatusMsg", "No Recored Found.");
                                    lstRowmain.Add(dictmain);
                                    returnStatement = js.Serialize(lstRowmain);
                                    returnStatement = returnStatement.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                            }
                            else
                            {
                                // An empty procedure result is reported through the error path as
                                // No Records Found.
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
                // Rows built before the failure stay in lstRow and are serialized together with
                // this error entry.
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstRow.Add(dict);
                returnStatement = js.Serialize(lstRow);
            }
            return returnStatement.Replace("u0026", "&");
        }
    }
}
