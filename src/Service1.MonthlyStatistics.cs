/*
 * Builds a day-by-day tour-visit and attendance report for one month and returns it to a client as
 * JSON text. Each of the three public methods follows the same path. It parses the JSON request
 * into a DataSet, checks the required columns and validates the session against the stored login
 * record. It then walks the days of the requested month, calling stored procedures for visit
 * counts, leave, holidays and attendance. The BM method reports on the requesting employee alone,
 * while the RM and ZM methods report on each requested team member that also appears in a list
 * fetched for the requesting employee. Exceptions inside the try blocks are caught and returned as
 * a JSON array holding an object with Status "error" and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Net.Security;
using System.Web.Script.Serialization;
namespace SynoLia
{    
    public partial class Service1 : IService1
    {
        #region BM Report
        /// <summary>
        /// Produces the requesting employee's own report for one month. The first row of the first
        /// table supplies EmployeeId, SessionId, Month and Year, and a DeviceID column must also
        /// exist. On success the output is a one-element JSON array: responseData holds one entry
        /// per visit row for each day, and the same object carries totals for days, absent,
        /// present, week-offs, leave and holidays. A day that returns no visit rows throws, so the
        /// whole call returns the error form.
        /// </summary>
        public string Get_Monthwise_TourVisit_Statistics_By_BM(string requestData)
        {
            // Stays empty until a branch serializes a result; the catch block overwrites it with
            // the error JSON.
            string returnString = "";
            JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            // On success this list collects the per-visit-row dictionaries that become
            // responseData; the catch block also adds the error object to it before serializing.
            List<Dictionary<string, object>> errClosingList = new List<Dictionary<string, object>>();
            Dictionary<string, object> drowb;
            // Outer array for the success and no-record responses; it holds exactly one object.
            List<Dictionary<string, object>> rows1 = new List<Dictionary<string, object>>();
            try
            {
                // Helper turns the request JSON into tables, and only the first table's first row
                // is read here. A request that yields no tables makes Tables[0] throw, which the
                // catch reports as the error message.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    Dictionary<string, object> rows;
                    DataTable dtMaster = ds.Tables[0];
                    // Columns are checked before any value is read, so a missing field gives a
                    // named message instead of an indexer exception. DataTable matches column
                    // names case-insensitively when there is no exact match, so checking
                    // "SessionID" covers the later read of "SessionId".
                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("Month")) throw new Exception("Month Missing");
                    if (!dtMaster.Columns.Contains("Year")) throw new Exception("Year Missing");
                    // Any rows after the first in the master table are ignored. EmployeeId stays a
                    // string for the login lookup and is converted to Int64 only when days are
                    // queried.
                    string EmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string SessionID = Convert.ToString(dtMaster.Rows[0]["SessionId"]);
                    // Convert.ToInt32 throws on text that is not an integer; the exception message
                    // then becomes StatusMsg.
                    int iMonth = Convert.ToInt32(dtMaster.Rows[0]["Month"]);
                    int iYear = Convert.ToInt32(dtMaster.Rows[0]["Year"]);
                    var paramNames = new string[] { "@EmployeeId" };
                    var paramValues = new object[] { EmployeeId };
                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);
                    // Fetches the stored login data for the employee as one scalar. A null result
                    // leads to the session error below.
                    object DBSessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());
                    if (DBSessionData != null)
                    {
                        // The scalar is pipe-delimited, and its first two parts feed session
                        // generation. If there are fewer than two parts, DBData[1] throws and the
                        // catch reports it.
                        string[] DBData = Convert.ToString(DBSessionData).Split('|');

                        // The check passes only when the value Helper returns equals the SessionId
                        // sent in the request under ordinal, case-sensitive string equality.
                        string newSessionID = Helper.Generate_N_Validate_Session(DBData[0], DBData[1]);
                        if (newSessionID == SessionID)
                        {
                            // Sets the number of days to walk. For example, Month 2 in a leap year
                            // gives 29 and Month 4 gives 30. A month outside 1 to 12 makes
                            // DaysInMonth throw ArgumentOutOfRangeException, which ends in the
                            // error form.
                            int TotalDays = DateTime.DaysInMonth(iYear, iMonth);
                            // Each visit row adds one to exactly one of these counters (week-off,
                            // holiday, leave, absent or present). With one row per day, their sum
                            // therefore equals TotalDays.
                            int TotalLeave = 0;
                            int TotalWeekOffs = 0;
                            int TotalAbsent = 0;
                            int TotalPresent = 0;
                            int TotalHoliday = 0;

                            // Each day from 1 to TotalDays is queried separately, so a 31-day
                            // month makes 31 visit-procedure calls plus up to three scalar calls
                            // per returned row.
                            for (int i = 1; i <= TotalDays; i++)
                            {
                                string status = "";
                                // Tour Visit Content Here 
                                var paramNames1 = new string[] { "@EmployeeId", "@Day", "@Month", "@Year" };
                                // A non-numeric EmployeeId passes the login lookup as a string but
                                // throws here on the first day.
                                var paramValues1 = new object[] { Convert.ToInt64(EmployeeId), i, iMonth, iYear };
                                sqlParameters = new List<SqlParameter>();
                                sqlParameters = SqlHelper.Set_SQL_Parameters(paramNames1, paramValues1);
                                // Returns the visit data for one day. The row's iDay, iMonth and
                                // iYear columns, not the loop counter, drive the date checks that
                                // follow.
                                DataSet dsAttendance = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_Monthwise", sqlParameters.ToArray());
                                // Both counts are checked so that an empty result set does not
                                // throw on Tables[0].
                                if (dsAttendance.Tables.Count > 0 && dsAttendance.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dsAttendance.Tables[0].Rows)
                                    {
                                        // Reset for every row so a previous row's status does not
                                        // carry into this row's order fields.
                                        status = "";
                                        // A fresh dictionary per visit row; each one becomes a
                                        // single element of responseData.
                                        drowb = new Dictionary<string, object>();
                                        // Values are stored as strings, so numbers reach the
                                        // client as JSON strings. The source column is "Rownumber"
                                        // while the output key is "RowNumber".
                                        drowb.Add("RowNumber", dr["Rownumber"].ToString());
                                        drowb.Add("TotalBP", dr["TotalBP"].ToString());
                                        drowb.Add("VisitBP", dr["VisitBP"].ToString());
                                        drowb.Add("sDay", dr["iDay"].ToString());
                                        drowb.Add("sMonth", dr["iMonth"].ToString());
                                        drowb.Add("sYear", dr["iYear"].ToString());
                                        drowb.Add("EmployeeId", dr["EmployeeId"].ToString());
                                        // Day and month are left-padded to two digits. Day 7 and
                                        // month 3 become "07" and "03", giving "07-03-" followed
                                        // by the year, which is the text passed to the leave
                                        // procedure.
                                        string d = (dr["iDay"].ToString().Length == 1) ? "0" + dr["iDay"].ToString() : dr["iDay"].ToString();
                                        string m = (dr["iMonth"].ToString().Length == 1) ? "0" + dr["iMonth"].ToString() : dr["iMonth"].ToString();
                                        string doa1 = d + "-" + m + "-" + dr["iYear"].ToString();
                                        // Leave is looked up for the row's EmployeeId and the
                                        // formatted date string.
                                        object leaveCount = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(dr["EmployeeId"]), doa1);
                                        // DBNull means no leave, and otherwise any non-zero count
                                        // marks the day as leave. A null result converts to 0, so
                                        // it also means no leave.
                                        bool is_leave = (leaveCount == DBNull.Value) ? false : (Convert.ToInt16(leaveCount) == 0) ? false : true;
                                        // The holiday lookup receives the padded day and month
                                        // strings and the year as text, not integers.
                                        object HolidayCount = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(EmployeeId), d, m, dr["iYear"].ToString());
                                        // Only a count above zero is a holiday. DBNull, null
                                        // (which converts to 0) and 0 are not.
                                        bool is_holiday = (HolidayCount == DBNull.Value) ? false : (Convert.ToInt32(HolidayCount) > 0) ? true : false;
                                        // Holiday is tested first, then leave, then attendance, so
                                        // a day that is both a holiday and a leave day is reported
                                        // as a holiday.
                                        if (is_holiday)
                                        {
                                            // The date is rebuilt from the padded strings.
                                            // Convert.ToInt32 turns "07" into 7, so the padding
                                            // does not affect the date.
                                            DateTime eee = new DateTime(Convert.ToInt32(dr["iYear"].ToString()), Convert.ToInt32(m), Convert.ToInt32(d));
                                            // The "ddd" format gives the abbreviated day name in
                                            // the current culture, so the Sunday test matches only
                                            // where that abbreviation is "Sun".
                                            string day2 = eee.ToString("ddd");
                                            if (day2 == "Sun")
                                            {
                                                // A holiday falling on a Sunday counts as a
                                                // week-off, not as a holiday.
                                                TotalWeekOffs++;
                                                drowb.Add("Attendance", "WO");
                                            }
                                            else
                                            {
                                                drowb.Add("Attendance", "H");
                                                TotalHoliday++;
                                            }
                                        }
                                        else if (is_leave)
                                        {
                                            drowb.Add("Attendance", "L");
                                            TotalLeave++;
                                        }
                                        else
                                        {
                                            // Reached only when the day is neither a holiday nor a
                                            // leave day.
                                            object sData = null;
                                            int iDay = Convert.ToInt32(dr["iDay"]);
                                            int iMonth1 = Convert.ToInt32(dr["iMonth"]);
                                            int iYear1 = Convert.ToInt32(dr["iYear"]);
                                            DateTime dtd = new DateTime(iYear1, iMonth1, iDay);
                                            string day1 = dtd.ToString("ddd");
                                            // A Sunday that is not a holiday is a week-off and
                                            // needs no attendance lookup.
                                            if (day1 == "Sun")
                                            {
                                                status = "WO";
                                                TotalWeekOffs++;
                                            }
                                            else
                                            {
                                                // This ExecuteScalar overload takes the procedure
                                                // name followed by its values in order: day, month,
                                                // year, then employee.
                                                sData = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", iDay, iMonth1, iYear1, Convert.ToInt64(dr["EmployeeId"].ToString()));
                                                // DBNull, null or a count of 0 mean absent, and any
                                                // other integer means present; for example, 2 gives
                                                // "P". Text that is not a 16-bit integer makes
                                                // Convert.ToInt16 throw, ending the call in the
                                                // error form.
                                                status = (sData == DBNull.Value) ? "A" :
                                            (sData == null) ? "A" : (Convert.ToInt16(sData.ToString()) == 0) ? "A" : "P";
                                                if (status == "A")
                                                {
                                                    TotalAbsent++;

                                                }
                                                else if (status == "P")
                                                {
                                                    TotalPresent++;
                                                }
                                            }
                                            drowb.Add("Attendance", status);
                                        }
                                        // A DBNull order count or value becomes "0", because
                                        // Convert.ToString returns an empty string for it.
                                        drowb.Add("OrderCnt", ((status) == "L") ? "0" : ((String.IsNullOrEmpty(Convert.ToString(dr["OrderCnt"]))) ? "0" : Convert.ToString(dr["OrderCnt"])));
                                        drowb.Add("OrderValue", ((status) == "L") ? "0" : ((String.IsNullOrEmpty(Convert.ToString(dr["OrderValue"]))) ? "0" : Convert.ToString(dr["OrderValue"])));
                                        // Rows are appended in day order, and within a day in the
                                        // order the procedure returned them.
                                        errClosingList.Add(drowb);
                                    }
                                }
                                else
                                {
                                    // A single day without visit rows aborts the whole report, so
                                    // a successful response never holds a partial month.
                                    throw new Exception("No Records Found.");
                                }
                            }
                            if (errClosingList.Count > 0)
                            {
                                TotalAbsent = (TotalAbsent > 0) ? TotalAbsent : 0;
                                // The summary totals travel in the same object as responseData,
                                // each as a string.
                                rows = new Dictionary<string, object>();
                                rows.Add("responseData", errClosingList);
                                rows.Add("Status", "success");
                                // An int's ToString is never empty, so each total comes out as its
                                // plain decimal text, with zero as "0".
                                rows.Add("TotalDays", (((TotalDays.ToString() == "")) || (TotalDays.ToString() == "0")) ? "0" : TotalDays.ToString());
                                rows.Add("TotalAbsent", (((TotalAbsent.ToString() == "")) || (TotalAbsent.ToString() == "0")) ? "0" : TotalAbsent.ToString());
                                rows.Add("TotalPresent", (((TotalPresent.ToString() == "")) || (TotalPresent.ToString() == "0")) ? "0" : TotalPresent.ToString());
                                rows.Add("TotalWeekOff", (((TotalWeekOffs.ToString() == "")) || (TotalWeekOffs.ToString() == "0")) ? "0" : TotalWeekOffs.ToString());
                                rows.Add("TotalLeave", (((TotalLeave.ToString() == "")) || (TotalLeave.ToString() == "0")) ? "0" : TotalLeave.ToString());
                                rows.Add("TotalHoliday", (((TotalHoliday.ToString() == "")) || (TotalHoliday.ToString() == "0")) ? "0" : TotalHoliday.ToString());
                                rows1.Add(rows);
                                // Produces a one-element array of the form [{responseData, Status,
                                // TotalDays, TotalAbsent, ...}].
                                returnString = js.Serialize(rows1);
                                returnString = returnString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                            else
                            {
                                rows = new Dictionary<string, object>();
                                rows.Add("Status", "error");
                                rows.Add("StatusMsg", "No Recored Found.");
                                rows1.Add(rows);
                                returnString = js.Serialize(rows1);
                                returnString = returnString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when the login lookup returns null; it gives the same message as
                        // a session mismatch.
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                }
                else
                {
                    // An empty first table produces an error whose message is the raw request
                    // text.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised in the try block becomes an object with Status "error" and
                // the exception message, serialized inside an array.
                drowb = new Dictionary<string, object>();
                drowb.Add("Status", "error");
                drowb.Add("StatusMsg", ex.Message.ToString());
                errClosingList.Add(drowb);
                returnString = js.Serialize(errClosingList);
            }
            return returnString.Replace("u0026", "&");
        }

        /// <summary>
        /// Builds the monthly report for each team member listed in the request's second table, but
        /// only for members found in the list the database returns for the requesting employee. The
        /// output is [{responseData: [...], Status: "success"}]. Each element carries the member's
        /// id, code and name, a MonthWise list with one dictionary per day, and that member's
        /// totals. A day without visit rows does not fail the call; an empty dictionary stands in
        /// for it.
        /// </summary>
        public string Get_Monthwise_TourVisit_Statistics_By_RM(string requestData)
        {
            string returnString = "";
            JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> errClosingList = new List<Dictionary<string, object>>();
            Dictionary<string, object> drowb;
            // Reassigned for each matched member to hold that member's days. The catch block adds
            // the error object to it and serializes it.
            List<Dictionary<string, object>> monthWiseList = new List<Dictionary<string, object>>();
            Dictionary<string, object> employeeWise;
            // Collects one object per matched member and becomes responseData.
            List<Dictionary<string, object>> rows1 = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> rows;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = ds.Tables[0];
                    // The second table lists the member ids to report on. A request without it
                    // makes Tables[1] throw, which the catch reports.
                    DataTable dtDetail = ds.Tables[1];
                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("Month")) throw new Exception("Month Missing");
                    if (!dtMaster.Columns.Contains("Year")) throw new Exception("Year Missing");
                    // EmployeeId is the only column required in the detail rows.
                    if (!dtDetail.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    string EmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string SessionID = Convert.ToString(dtMaster.Rows[0]["SessionId"]);
                    int iMonth = Convert.ToInt32(dtMaster.Rows[0]["Month"]);
                    int iYear = Convert.ToInt32(dtMaster.Rows[0]["Year"]);
                    var paramNames = new string[] { "@EmployeeId" };
                    var paramValues = new object[] { EmployeeId };
                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);
                    object DBSessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());
                    if (DBSessionData != null)
                    {
                        string[] DBData = Convert.ToString(DBSessionData).Split('|');
                        string newSessionID = Helper.Generate_N_Validate_Session(DBData[0], DBData[1]);
                        if (newSessionID == SessionID)
                        {
                            // The outer loop runs over requested members and the inner loop over
                            // the fetched list, and a report is built for each pair whose ids
                            // match as strings. For example, requesting 11 and 12 against a list
                            // of 11 and 13 yields a report only for 11.
                            foreach (DataRow dr in dtDetail.Rows)
                            {
                                // Called once per requested member, each time with the same
                                // requesting employee's id.
                                DataSet ds1 = SqlHelper.ExecuteDataset(connString, "Total_BM_FINDOUT_BY_RM", Convert.ToInt64(EmployeeId));
                                foreach (DataRow dr1 in ds1.Tables[0].Rows)
                                {
                                    int TotalDays = 0;
                                    // Ids are compared as strings, so "011" does not match "11".
                                    if (dr["EmployeeId"].ToString() == dr1["EmployeeId"].ToString())
                                    {
                                        // The requested id drives every lookup below for this
                                        // member.
                                        string employeeID = dr["EmployeeId"].ToString();
                                        employeeWise = new Dictionary<string, object>();
                                        // A new list per member keeps different members' days
                                        // apart.
                                        monthWiseList = new List<Dictionary<string, object>>();
                                        employeeWise.Add("EmployeeId", dr1["EmployeeId"].ToString());
                                        employeeWise.Add("EmployeeCode", dr1["EmployeeCode"].ToString());
                                        employeeWise.Add("EmployeeName", dr1["EmpName"].ToString());
                                        TotalDays = DateTime.DaysInMonth(iYear, iMonth);
                                        // These counters are local to the member, so each member's
                                        // totals start at zero.
                                        int TotalLeave = 0;
                                        int TotalWeekOffs = 0;
                                        int TotalAbsent = 0;
                                        int TotalPresent = 0;
                                        int TotalHoliday = 0;
                                        for (int i = 1; i <= TotalDays; i++)
                                        {
                                            // One dictionary per day, created before the query so
                                            // that a day with no visit rows still adds an entry
                                            // and MonthWise keeps one element per calendar day.
                                            drowb = new Dictionary<string, object>();
                                            // Tour Visit Content Here 
                                            var paramNames1 = new string[] { "@EmployeeId", "@Day", "@Month", "@Year" };
                                            // Visit data is fetched by the requested member's id.
                                            var paramValues1 = new object[] { Convert.ToInt64(employeeID), i, iMonth, iYear };
                                            sqlParameters = new List<SqlParameter>();
                                            sqlParameters = SqlHelper.Set_SQL_Parameters(paramNames1, paramValues1);
                                            DataSet dsAttendance = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_Monthwise", sqlParameters.ToArray());
                                            if (dsAttendance.Tables.Count > 0 && dsAttendance.Tables[0].Rows.Count > 0)
                                            {
                                                foreach (DataRow dr2 in dsAttendance.Tables[0].Rows)
                                                {
                                                    string status = "";
                                                    // The fields mirror the BM report row but go into
                                                    // this day's dictionary instead of a new one per
                                                    // row.
                                                    drowb.Add("RowNumber", dr2["Rownumber"].ToString());
                                                    drowb.Add("TotalBP", dr2["TotalBP"].ToString());
                                                    drowb.Add("VisitBP", dr2["VisitBP"].ToString());
                                                    drowb.Add("sDay", dr2["iDay"].ToString());
                                                    drowb.Add("sMonth", dr2["iMonth"].ToString());
                                                    drowb.Add("sYear", dr2["iYear"].ToString());
                                                    drowb.Add("EmployeeId", dr2["EmployeeId"].ToString());
                                                    // Same zero padding as the BM report: day 9 and
                                                    // month 11 become "09" and "11".
                                                    string d = (dr2["iDay"].ToString().Length == 1) ? "0" + dr2["iDay"].ToString() : dr2["iDay"].ToString();
                                                    string m = (dr2["iMonth"].ToString().Length == 1) ? "0" + dr2["iMonth"].ToString() : dr2["iMonth"].ToString();
                                                    string doa1 = d + "-" + m + "-" + dr2["iYear"].ToString();
                                                    // Leave and holidays are checked for the team member.
                                                    object leaveCount = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(employeeID), doa1);
                                                    bool is_leave = (leaveCount == DBNull.Value) ? false : (Convert.ToInt16(leaveCount) == 0) ? false : true;
                                                    object HolidayCount = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(employeeID), d, m, dr2["iYear"].ToString());
                                                    bool is_holiday = (HolidayCount == DBNull.Value) ? false : (Convert.ToInt32(HolidayCount) > 0) ? true : false;
                                                    // Same order as the BM report: holiday first, then
                                                    // leave, then attendance, with a Sunday holiday
                                                    // counted as a week-off.
                                                    if (is_holiday)
                                                    {
                                                        DateTime eee = new DateTime(Convert.ToInt32(dr2["iYear"].ToString()), Convert.ToInt32(m), Convert.ToInt32(d));
                                                        string day2 = eee.ToString("ddd");
                                                        if (day2 == "Sun")
                                                        {
                                                            TotalWeekOffs++;
                                                            drowb.Add("Attendance", "WO");
                                                        }
                                                        else
                                                        {
                                                            drowb.Add("Attendance", "H");
                                                            TotalHoliday++;
                                                        }
                                                    }
                                                    else if (is_leave)
                                                    {
                                                        drowb.Add("Attendance", "L");
                                                        TotalLeave++;
                                                    }
                                                    else
                                                    {
                                                        object sData = null;
                                                        int iDay = Convert.ToInt32(dr2["iDay"]);
                                                        int iMonth1 = Convert.ToInt32(dr2["iMonth"]);
                                                        int iYear1 = Convert.ToInt32(dr2["iYear"]);
                                                        DateTime dtd = new DateTime(iYear1, iMonth1, iDay);
                                                        string day1 = dtd.ToString("ddd");
                                                        // A Sunday that is not a holiday is a week-off and
                                                        // needs no attendance lookup.
                                                        if (day1 == "Sun")
                                                        {
                                                            status = "WO";
                                                            TotalWeekOffs++;
                                                        }
                                                        else
                                                        {
                                                            // Attendance is looked up for the requested member's
                                                            // id, not the row's EmployeeId column.
                                                            sData = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", iDay, iMonth1, iYear1, Convert.ToInt64(employeeID));
                                                            // Same rule as the BM report: DBNull, null or 0 give
                                                            // "A", and any other integer gives "P".
                                                            status = (sData == DBNull.Value) ? "A" :
                                                        (sData == null) ? "A" : (Convert.ToInt16(sData.ToString()) == 0) ? "A" : "P";
                                                            if (status == "A")
                                                            {
                                                                TotalAbsent++;

                                                            }
                                                            else if (status == "P")
                                                            {
                                                                TotalPresent++;
                                                            }
                                                        }
                                                        drowb.Add("Attendance", status);
                                                    }
                                                    // Empty or DBNull order fields become "0".
                                                    drowb.Add("OrderCnt", ((status) == "L") ? "0" : ((String.IsNullOrEmpty(Convert.ToString(dr2["OrderCnt"]))) ? "0" : Convert.ToString(dr2["OrderCnt"])));
                                                    drowb.Add("OrderValue", ((status) == "L") ? "0" : ((String.IsNullOrEmpty(Convert.ToString(dr2["OrderValue"]))) ? "0" : Convert.ToString(dr2["OrderValue"])));
                                                }
                                            }

                                            // Added after the row loop, so days that returned no
                                            // visit rows still appear, as empty objects.
                                            monthWiseList.Add(drowb);
                                        }
                                        TotalAbsent = (TotalAbsent <= 0) ? 0 : TotalAbsent;

                                        // The totals are plain ToString values, and these member
                                        // objects carry no TotalDays key.
                                        employeeWise.Add("MonthWise", monthWiseList);
                                        employeeWise.Add("TotalAbsent", TotalAbsent.ToString());
                                        employeeWise.Add("TotalPresent", TotalPresent.ToString());
                                        employeeWise.Add("TotalWeekOff", TotalWeekOffs.ToString());
                                        employeeWise.Add("TotalLeave", TotalLeave.ToString());
                                        employeeWise.Add("TotalHoliday", TotalHoliday.ToString());
                                        // A member whose id appears more than once in either list
                                        // is reported once per matching pair.
                                        rows1.Add(employeeWise);
                                    }
                                }
                            }
                            // Empty when no requested member appears in the fetched list, which
                            // returns the error form with "No Recored Found.".
                            if (rows1.Count > 0)
                            {
                                rows = new Dictionary<string, object>();
                                rows.Add("responseData", rows1);
                                rows.Add("Status", "success");
                                errClosingList.Add(rows);
                                // The outer array holds one object that wraps all member reports.
                                returnString = js.Serialize(errClosingList);
                                returnString = returnString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                            else
                            {
                                rows = new Dictionary<string, object>();
                                rows.Add("Status", "error");
                                rows.Add("StatusMsg", "No Recored Found.");
                                errClosingList.Add(rows);
                                returnString = js.Serialize(errClosingList);
                                returnString = returnString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                        }
                        else
                        {
                            throw new Exception("No Records Found.");
                        }
                    }
                    else
                    {
                        // Reached when the login lookup returns null.
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                }
                else
                {
                    // An empty master table produces an error whose message is the raw request.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported as an array whose last element carries Status "error" and
                // the exception message.
                drowb = new Dictionary<string, object>();
                drowb.Add("Status", "error");
                drowb.Add("StatusMsg", ex.Message.ToString());
                monthWiseList.Add(drowb);
                returnString = js.Serialize(monthWiseList);
            }
            return returnString.Replace("u0026", "&");
        }

        /// <summary>
        /// Follows the same path as the RM report, with three differences. The candidate list comes
        /// from a different procedure keyed by the requesting employee. Member objects carry
        /// EmployeeId and EmployeeDetail instead of a code and a name. The leave, holiday and
        /// attendance lookups use the EmployeeId column of each visit row.
        /// </summary>
        public string Get_Monthwise_TourVisit_Statistics_By_ZM(string requestData)
        {
            string returnString = "";
            JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> errClosingList = new List<Dictionary<string, object>>();
            Dictionary<string, object> drowb;
            List<Dictionary<string, object>> monthWiseList = new List<Dictionary<string, object>>();
            Dictionary<string, object> employeeWise;
            List<Dictionary<string, object>> rows1 = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> rows;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = ds.Tables[0];
                    // The second table holds the member ids to report on; if it is absent,
                    // Tables[1] throws and the catch reports it.
                    DataTable dtDetail = ds.Tables[1];
                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("Month")) throw new Exception("Month Missing");
                    if (!dtMaster.Columns.Contains("Year")) throw new Exception("Year Missing");
                    if (!dtDetail.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    string EmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string SessionID = Convert.ToString(dtMaster.Rows[0]["SessionId"]);
                    int iMonth = Convert.ToInt32(dtMaster.Rows[0]["Month"]);
                    int iYear = Convert.ToInt32(dtMaster.Rows[0]["Year"]);
                    var paramNames = new string[] { "@EmployeeId" };
                    var paramValues = new object[] { EmployeeId };
                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    sqlParameters = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);
                    object DBSessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());
                    if (DBSessionData != null)
                    {
                        string[] DBData = Convert.ToString(DBSessionData).Split('|');
                        string newSessionID = Helper.Generate_N_Validate_Session(DBData[0], DBData[1]);
                        if (newSessionID == SessionID)
                        {
                            // Each requested id is matched as a string against every row of the
                            // fetched list, and only matches produce a member object.
                            foreach (DataRow dr in dtDetail.Rows)
                            {
                                // Called once per requested id, each time with the same requesting
                                // employee's id.
                                DataSet ds1 = SqlHelper.ExecuteDataset(connString, "BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater", Convert.ToInt64(EmployeeId));
                                foreach (DataRow dr1 in ds1.Tables[0].Rows)
                                {
                                    int TotalDays = 0;
                                    if (dr["EmployeeId"].ToString() == dr1["EmployeeId"].ToString())
                                    {
                                        string employeeID = dr["EmployeeId"].ToString();
                                        employeeWise = new Dictionary<string, object>();
                                        monthWiseList = new List<Dictionary<string, object>>();
                                        employeeWise.Add("EmployeeId", dr1["EmployeeId"].ToString());
                                        // EmployeeDetail is copied as a single string with no
                                        // separate code or name fields.
                                        employeeWise.Add("EmployeeDetail", dr1["EmployeeDetail"].ToString());
                                        TotalDays = DateTime.DaysInMonth(iYear, iMonth);
                                        int TotalLeave = 0;
                                        int TotalWeekOffs = 0;
                                        int TotalAbsent = 0;
                                        int TotalPresent = 0;
                                        int TotalHoliday = 0;
                                        for (int i = 1; i <= TotalDays; i++)
                                        {
                                            // One dictionary per day, kept even when the day
                                            // returns no visit rows.
                                            drowb = new Dictionary<string, object>();
                                            // Tour Visit Content Here 
                                            var paramNames1 = new string[] { "@EmployeeId", "@Day", "@Month", "@Year" };
                                            // Visit rows are fetched by the requested id, while
                                            // the lookups below use the id column each row
                                            // returns.
                                            var paramValues1 = new object[] { Convert.ToInt64(employeeID), i, iMonth, iYear };
                                            sqlParameters = new List<SqlParameter>();
                                            sqlParameters = SqlHelper.Set_SQL_Parameters(paramNames1, paramValues1);
                                            DataSet dsAttendance = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_Monthwise", sqlParameters.ToArray());
                                            if (dsAttendance.Tables.Count > 0 && dsAttendance.Tables[0].Rows.Count > 0)
                                            {
                                                foreach (DataRow dr2 in dsAttendance.Tables[0].Rows)
                                                {
                                                    string status = "";
                                                    drowb.Add("RowNumber", dr2["Rownumber"].ToString());
                                                    drowb.Add("TotalBP", dr2["TotalBP"].ToString());
                                                    drowb.Add("VisitBP", dr2["VisitBP"].ToString());
                                                    drowb.Add("sDay", dr2["iDay"].ToString());
                                                    drowb.Add("sMonth", dr2["iMonth"].ToString());
                                                    drowb.Add("sYear", dr2["iYear"].ToString());
                                                    drowb.Add("EmployeeId", dr2["EmployeeId"].ToString());
                                                    // Zero padding turns day 5 and month 12 into "05"
                                                    // and "12", giving "05-12-" plus the year for the
                                                    // leave lookup.
                                                    string d = (dr2["iDay"].ToString().Length == 1) ? "0" + dr2["iDay"].ToString() : dr2["iDay"].ToString();
                                                    string m = (dr2["iMonth"].ToString().Length == 1) ? "0" + dr2["iMonth"].ToString() : dr2["iMonth"].ToString();
                                                    string doa1 = d + "-" + m + "-" + dr2["iYear"].ToString();
                                                    // Leave, holidays and attendance are looked up by the
                                                    // EmployeeId the visit procedure returned.
                                                    object leaveCount = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(dr2["EmployeeId"]), doa1);
                                                    bool is_leave = (leaveCount == DBNull.Value) ? false : (Convert.ToInt16(leaveCount) == 0) ? false : true;
                                                    object HolidayCount = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(dr2["EmployeeId"]), d, m, dr2["iYear"].ToString());
                                                    bool is_holiday = (HolidayCount == DBNull.Value) ? false : (Convert.ToInt32(HolidayCount) > 0) ? true : false;
                                                    // Holiday beats leave and leave beats attendance; a
                                                    // Sunday holiday is counted as a week-off.
                                                    if (is_holiday)
                                                    {
                                                        DateTime eee = new DateTime(Convert.ToInt32(dr2["iYear"].ToString()), Convert.ToInt32(m), Convert.ToInt32(d));
                                                        string day2 = eee.ToString("ddd");
                                                        if (day2 == "Sun")
                                                        {
                                                            TotalWeekOffs++;
                                                            drowb.Add("Attendance", "WO");
                                                        }
                                                        else
                                                        {
                                                            drowb.Add("Attendance", "H");
                                                            TotalHoliday++;
                                                        }
                                                    }
                                                    else if (is_leave)
                                                    {
                                                        drowb.Add("Attendance", "L");
                                                        TotalLeave++;
                                                    }
                                                    else
                                                    {
                                                        object sData = null;
                                                        int iDay = Convert.ToInt32(dr2["iDay"]);
                                                        int iMonth1 = Convert.ToInt32(dr2["iMonth"]);
                                                        int iYear1 = Convert.ToInt32(dr2["iYear"]);
                                                        DateTime dtd = new DateTime(iYear1, iMonth1, iDay);
                                                        string day1 = dtd.ToString("ddd");
                                                        // A Sunday that is not a holiday is a week-off and
                                                        // needs no attendance lookup.
                                                        if (day1 == "Sun")
                                                        {
                                                            status = "WO";
                                                            TotalWeekOffs++;
                                                        }
                                                        else
                                                        {
                                                            sData = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", iDay, iMonth1, iYear1, Convert.ToInt64(dr2["EmployeeId"].ToString()));
                                                            // Absent on DBNull, null or 0, and present on any
                                                            // other integer; for example, 3 gives "P".
                                                            status = (sData == DBNull.Value) ? "A" :
                                                        (sData == null) ? "A" : (Convert.ToInt16(sData.ToString()) == 0) ? "A" : "P";
                                                            if (status == "A")
                                                            {
                                                                TotalAbsent++;

                                                            }
                                                            else if (status == "P")
                                                            {
                                                                TotalPresent++;
                                                            }
                                                        }
                                                        drowb.Add("Attendance", status);
                                                    }
                                                    // Null, DBNull or empty order fields become "0".
                                                    drowb.Add("OrderCnt", ((status) == "L") ? "0" : ((String.IsNullOrEmpty(Convert.ToString(dr2["OrderCnt"]))) ? "0" : Convert.ToString(dr2["OrderCnt"])));
                                                    drowb.Add("OrderValue", ((status) == "L") ? "0" : ((String.IsNullOrEmpty(Convert.ToString(dr2["OrderValue"]))) ? "0" : Convert.ToString(dr2["OrderValue"])));
                                                }
                                            }

                                            // Appended whether or not the day returned rows, so
                                            // MonthWise has one entry per day of the month.
                                            monthWiseList.Add(drowb);
                                        }
                                        TotalAbsent = (TotalAbsent > 0) ? TotalAbsent : 0;
                                        employeeWise.Add("MonthWise", monthWiseList);
                                        // An int's ToString is never empty, so each expression
                                        // reduces to the plain count: 0 becomes "0" and 4 becomes
                                        // "4".
                                        employeeWise.Add("TotalAbsent", (((TotalAbsent.ToString() == "")) || (TotalAbsent.ToString() == "0")) ? "0" : TotalAbsent.ToString());
                                        employeeWise.Add("TotalPresent", (((TotalPresent.ToString() == "")) || (TotalPresent.ToString() == "0")) ? "0" : TotalPresent.ToString());
                                        employeeWise.Add("TotalWeekOff", (((TotalWeekOffs.ToString() == "")) || (TotalWeekOffs.ToString() == "0")) ? "0" : TotalWeekOffs.ToString());
                                        employeeWise.Add("TotalLeave", (((TotalLeave.ToString() == "")) || (TotalLeave.ToString() == "0")) ? "0" : TotalLeave.ToString());
                                        employeeWise.Add("TotalHoliday", (((TotalHoliday.ToString() == "")) || (TotalHoliday.ToString() == "0")) ? "0" : TotalHoliday.ToString());
                                        // Duplicate ids in either list produce duplicate member
                                        // objects.
                                        rows1.Add(employeeWise);
                                    }
                                }
                            }
                            // If no requested id matched, rows1 is empty and the error form with
                            // "No Recored Found." is returned.
                            if (rows1.Count > 0)
                            {
                                rows = new Dictionary<string, object>();
                                rows.Add("responseData", rows1);
                                rows.Add("Status", "success");
                                errClosingList.Add(rows);
                                returnString = js.Serialize(errClosingList);
                                returnString = returnString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                            else
                            {
                                rows = new Dictionary<string, object>();
                                rows.Add("Status", "error");
                                rows.Add("StatusMsg", "No Recored Found.");
                                errClosingList.Add(rows);
                                returnString = js.Serialize(errClosingList);
                                returnString = returnString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                        }
                        else
                        {
                            throw new Exception("No Records Found.");
                        }
                    }
                    else
                    {
                        // Reached when the login lookup returns null.
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                }
                else
                {
                    // An empty master table echoes the request text as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported as an array whose last element carries Status "error" and
                // the exception message.
                drowb = new Dictionary<string, object>();
                drowb.Add("Status", "error");
                drowb.Add("StatusMsg", ex.Message.ToString());
                monthWiseList.Add(drowb);
                returnString = js.Serialize(monthWiseList);
            }
            return returnString.Replace("u0026", "&");
        }
        #endregion
    }
}
