/*
 * Builds two monthly attendance-and-visit reports as JSON text from a JSON request. Each method
 * converts the request to a DataSet, checks the required columns and verifies the session: it
 * looks up the caller's stored credential string, regenerates a session id from it and compares
 * that with the one supplied. It then walks every day of the requested month. For each day it
 * reads leave and holiday flags, then either assigns a fixed status or fetches the day's partner
 * visit counts and an attendance value, tallying totals as it goes. The first method reports on
 * requested employees who are children of the caller; the second reports on the caller alone. Both
 * catch every exception and return it as a serialized error entry instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Web;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns a JSON array with one object. On success its "responseData" is a list with one
        /// summary per matched employee, each carrying a "MonthWise" day list and five totals.
        /// Request table 0 supplies the caller's login and period, and table 1 the employee ids to
        /// report on. An id is reported only if the employee master lookup also returns it as a
        /// child of the caller.
        /// </summary>
        public string Get_Monthwise_TourVisit_Statistics_By_ZMRM(string requestData)
        {
            string payLoad = "";
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Reassigned for each matched employee to hold that employee's day entries. The catch
            // block appends its error entry here too, so after a failure part-way through a month,
            // the day entries already built are serialized ahead of the error.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            // Collects the per-employee summaries that become "responseData".
            List<Dictionary<string, object>> rows1 = new List<Dictionary<string, object>>();
            Dictionary<string, object> row1;

            List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                // An empty first table ends in the catch, with the raw request text as the status
                // message. Only the first row of the login table is read; any further rows are
                // ignored.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtLogin = ds.Tables[0];
                    // Reading Tables[1] throws when the request holds only one table, which also
                    // produces the error response.
                    DataTable dtBP = ds.Tables[1];

                    // Each missing column throws with a message naming it, and the catch returns
                    // that message as "StatusMsg".
                    if (!dtLogin.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtLogin.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtLogin.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtLogin.Columns.Contains("Month")) { throw new Exception("Month Missing"); }
                    if (!dtLogin.Columns.Contains("Year")) { throw new Exception("Year Missing"); }

                    if (!dtBP.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }


                    string loginEmployeeID = Convert.ToString(dtLogin.Rows[0]["EmployeeId"]);
                    // The check above looks for "SessionID" while this line reads "SessionId".
                    // DataColumnCollection falls back to a case-insensitive name match, so both
                    // refer to the same column.
                    string sessionId = Convert.ToString(dtLogin.Rows[0]["SessionId"]);

                    // A non-numeric Month or Year makes Convert throw. A month outside 1 to 12
                    // makes DateTime.DaysInMonth throw later. Both reach the error response.
                    int month = Convert.ToInt32(dtLogin.Rows[0]["Month"]);
                    int year = Convert.ToInt32(dtLogin.Rows[0]["Year"]);
                    ////Check Login credentials
                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValues = new object[] { loginEmployeeID };
                    List<SqlParameter> sqlparameter = new List<SqlParameter>();

                    sqlparameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    // The scalar is expected to be a pipe-separated string whose first two parts
                    // feed session generation. A null result gives the invalid-session error
                    // below. A result without a pipe makes arrEmployee[1] throw.
                    object objEmployeeId = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameter.ToArray());
                    if (objEmployeeId != null)
                    {
                        string[] arrEmployee = Convert.ToString(objEmployeeId).Split('|');
                        string sessionIDNew = Helper.Generate_N_Validate_Session(arrEmployee[0], arrEmployee[1]); // Get EmployeeId or UserName + password as Input Parameter
                        // The session is accepted only when the regenerated value equals the
                        // client's value as an exact string. A mismatch throws "No Records Found."
                        // here.
                        if (sessionIDNew == sessionId)
                        {

                            // For every requested id, the caller's full child list is fetched
                            // again and scanned for a match. A requested id that is not a child
                            // adds nothing. An id repeated in table 1 produces a repeated summary.
                            foreach (DataRow dr1 in dtBP.Rows)
                            {
                                DataSet ds11 = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get_By_ParentEployeeID", Convert.ToInt64(loginEmployeeID));

                                foreach (DataRow dr11 in ds11.Tables[0].Rows)
                                {
                                    int Total_Days_In_month = 0;

                                    // Ids are compared as text, so "012" and "12" do not match.
                                    if (dr1["EmployeeId"].ToString() == dr11["EmployeeId"].ToString())
                                    {
                                        string employeeId = dr1["EmployeeId"].ToString();
                                        row1 = new Dictionary<string, object>();
                                        // A fresh list for each matched employee keeps each
                                        // "MonthWise" limited to that employee's days.
                                        rows = new List<Dictionary<string, object>>();
                                        row1.Add("EmployeeId", dr11["EmployeeId"].ToString());
                                        row1.Add("EmployeeDetail", dr11["EmployeeDetail"].ToString());
                                        // Gives the loop length: for example, 29 iterations for
                                        // month 2 in a leap year. Each iteration adds exactly one
                                        // day entry, so "MonthWise" has one entry per calendar
                                        // day.
                                        Total_Days_In_month = DateTime.DaysInMonth(year, month);
                                        int TotalLeave = 0;
                                        int TotalWeekOff = 0;
                                        int TotalAbsent = 0;
                                        int TotalPresent = 0;
                                        int TotalHoliday = 0;
                                        for (int i = 1; i <= Total_Days_In_month; i++)
                                        {
                                            string mark = "";
                                            // Pads to two digits: day 7 becomes "07" and month 3
                                            // becomes "03". The date then reads "07-03-" followed
                                            // by the year, and this day-month-year text goes to
                                            // the leave lookup.
                                            string day = i.ToString().Length == 1 ? "0" + i.ToString() : i.ToString();
                                            string monthNew = month.ToString().Length == 1 ? "0" + month.ToString() : month.ToString();
                                            string date = day + '-' + monthNew + '-' + year.ToString();

                                            row = new Dictionary<string, object>();

                                            #region HR Data Fetching

                                            #region Leave
                                            object obj = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(employeeId), date);
                                            // DBNull, null (Convert.ToInt16 of null is 0) and zero
                                            // all mean no leave. Any other number, negative ones
                                            // included, marks the day as leave.
                                            bool isLeaveDay = (obj == DBNull.Value ? 0 : Convert.ToInt16(obj) == 0 ? 0 : 1) == 1 ? true : false;

                                            #endregion

                                            #region HOLIDAY
                                            obj = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(employeeId), day, monthNew, year.ToString());
                                            // A holiday needs a strictly positive count; DBNull,
                                            // null, zero or a negative value means no holiday.
                                            // Unlike the leave lookup, this call takes the padded
                                            // day and month strings and the year as separate
                                            // arguments.
                                            bool isHolidayDay = (obj == DBNull.Value ? 0 : Convert.ToInt32(obj) > 0 ? 1 : 0) == 1 ? true : false;


                                            #endregion

                                            #region BUSINESS PARTNERS
                                            // Per day, a holiday outranks leave, and leave
                                            // outranks the visit lookup. A holiday that falls on a
                                            // Sunday is counted as a week-off ("WO"), not as a
                                            // holiday ("H").
                                            if (isHolidayDay)
                                            {
                                                DateTime date1 = new DateTime(year, Convert.ToInt32(monthNew), Convert.ToInt32(day));
                                                // "ddd" gives the abbreviated day name of the
                                                // current culture. The "Sun" test therefore matches
                                                // only where that culture uses English
                                                // abbreviations; otherwise such Sundays count as
                                                // "H".
                                                string dayName = date1.ToString("ddd");
                                                if (dayName == "Sun")
                                                {
                                                    TotalWeekOff++;
                                                    row.Add("RowNumber", i.ToString());
                                                    row.Add("TotalBP", "0");
                                                    row.Add("VisitBP", "0");
                                                    row.Add("sDay", i.ToString());
                                                    row.Add("sMonth", month.ToString());
                                                    row.Add("sYear", year.ToString());
                                                    row.Add("EmployeeId", employeeId);
                                                    row.Add("Attendance", "WO");
                                                    row.Add("OrderCnt", "0");
                                                    row.Add("OrderValue", "0");
                                                }
                                                else
                                                {
                                                    row.Add("RowNumber", i.ToString());
                                                    row.Add("TotalBP", "0");
                                                    row.Add("VisitBP", "0");
                                                    row.Add("sDay", i.ToString());
                                                    row.Add("sMonth", month.ToString());
                                                    row.Add("sYear", year.ToString());
                                                    row.Add("EmployeeId", employeeId);
                                                    row.Add("Attendance", "H");
                                                    row.Add("OrderCnt", "0");
                                                    row.Add("OrderValue", "0");
                                                    TotalHoliday++;
                                                }
                                            }
                                            else if (isLeaveDay)
                                            {
                                                row.Add("RowNumber", i.ToString());
                                                row.Add("TotalBP", "0");
                                                row.Add("VisitBP", "0");
                                                row.Add("sDay", i.ToString());
                                                row.Add("sMonth", month.ToString());
                                                row.Add("sYear", year.ToString());
                                                row.Add("EmployeeId", employeeId);
                                                row.Add("Attendance", "L"); // Leave
                                                row.Add("OrderCnt", "0");
                                                row.Add("OrderValue", "0");
                                                TotalLeave++;
                                            }
                                            else
                                            {
                                                // On a day that is neither holiday nor leave, this
                                                // asks the visit procedure for partner counts and
                                                // orders for this employee and day. Sundays are not
                                                // set aside here, so a Sunday with visit data gets
                                                // its attendance from the attendance lookup.
                                                string[] parameterNames = new string[] { "@EmployeeId", "@Day", "@Month", "@Year" };
                                                object[] parameterValuess = new object[] { Convert.ToInt64(employeeId), i, month, year };

                                                sqlparameter = new List<SqlParameter>();
                                                sqlparameter = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValuess);

                                                DataSet dataSetSale = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_1Days_JoinFieldWork_By_RM", sqlparameter.ToArray());
                                                // A result with no table, or with an empty first
                                                // table, goes to the else branch below.
                                                if (dataSetSale.Tables.Count > 0 && dataSetSale.Tables[0].Rows.Count > 0)
                                                {
                                                    // One result row per day is expected. A second row
                                                    // would add the same keys to row again,
                                                    // Dictionary.Add would throw, and the whole request
                                                    // would end in the error response. Day, period and
                                                    // EmployeeId values here come from the procedure's
                                                    // columns, not from the loop variables.
                                                    foreach (DataRow row1New in dataSetSale.Tables[0].Rows)
                                                    {
                                                        row.Add("RowNumber", row1New["Rownumber"].ToString());
                                                        row.Add("TotalBP", row1New["TotalBP"].ToString());
                                                        row.Add("VisitBP", row1New["VisitBP"].ToString());
                                                        row.Add("sDay", row1New["iDay"].ToString());
                                                        row.Add("sMonth", row1New["iMonth"].ToString());
                                                        row.Add("sYear", row1New["iYear"].ToString());
                                                        row.Add("EmployeeId", row1New["EmployeeId"].ToString());

                                                        Object obj2 = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", i, month, year, Convert.ToInt64(employeeId));
                                                        // DBNull, null or zero gives "A"; any other number
                                                        // gives "P". A non-numeric value makes
                                                        // Convert.ToInt16 throw. Each pass therefore counts
                                                        // exactly one absent or one present.
                                                        mark = Convert.ToString(obj2 == DBNull.Value ? "A" : obj2 == null ? "A" : (Convert.ToInt16(obj2.ToString()) == 0) ? "A" : "P");

                                                        if (mark == "A")
                                                        {
                                                            TotalAbsent++;
                                                        }
                                                        else if (mark == "P")
                                                            TotalPresent++;


                                                        row.Add("Attendance", mark);
                                                        // A null or empty order count or value is reported
                                                        // as "0"; otherwise the column text passes through
                                                        // unchanged.
                                                        row.Add("OrderCnt", (mark == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(row1New["OrderCnt"])) ? "0" : Convert.ToString(row1New["OrderCnt"])));
                                                        row.Add("OrderValue", (mark == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(row1New["OrderValue"])) ? "0" : Convert.ToString(row1New["OrderValue"])));

                                                    }

                                                }
                                                else
                                                {
                                                    // With no visit row, the day is "WO" if it is a
                                                    // Sunday and is counted absent otherwise.
                                                    DateTime date1 = new DateTime(year, Convert.ToInt32(monthNew), Convert.ToInt32(day));
                                                    string dayName = date1.ToString("ddd");
                                                    if (dayName == "Sun")
                                                    {
                                                        TotalWeekOff++;
                                                        row.Add("RowNumber", i.ToString());
                                                        row.Add("TotalBP", "0");
                                                        row.Add("VisitBP", "0");
                                                        row.Add("sDay", i.ToString());
                                                        row.Add("sMonth", month.ToString());
                                                        row.Add("sYear", year.ToString());
                                                        row.Add("EmployeeId", employeeId);
                                                        row.Add("Attendance", "WO");
                                                        row.Add("OrderCnt", "0");
                                                        row.Add("OrderValue", "0");
                                                    }
                                                    else
                                                    {
                                                        row.Add("RowNumber", i.ToString());
                                                        row.Add("TotalBP", "0");
                                                        row.Add("VisitBP", "0");
                                                        row.Add("sDay", i.ToString());
                                                        row.Add("sMonth", month.ToString());
                                                        row.Add("sYear", year.ToString());
                                                        row.Add("EmployeeId", employeeId);
                                                        row.Add("Attendance", "A");
                                                        row.Add("OrderCnt", "0");
                                                        row.Add("OrderValue", "0");
                                                        TotalAbsent++;
                                                    }



                                                }
                                            }
                                            #endregion
                                            #endregion
                                            // Every branch above fills the same dictionary, so
                                            // exactly one entry is added per day.
                                            rows.Add(row);
                                        }


                                        TotalAbsent = (TotalAbsent <= 0 ? 0 : TotalAbsent);
                                        // Totals are attached only after the whole month is built.
                                        // Each day raises exactly one counter, so for a 31-day
                                        // month the five totals add up to 31. Each total is the
                                        // count as text, for example "4" for four leave days and
                                        // "0" for none.
                                        row1.Add("MonthWise", rows);
                                        row1.Add("TotalAbsent", (TotalAbsent.ToString() == "" || TotalAbsent.ToString() == "0") ? "0" : TotalAbsent.ToString());
                                        row1.Add("TotalPresent", (TotalPresent.ToString() == "" || TotalPresent.ToString() == "0") ? "0" : TotalPresent.ToString());
                                        row1.Add("TotalWeekOff", (TotalWeekOff.ToString() == "" || TotalWeekOff.ToString() == "0") ? "0" : TotalWeekOff.ToString());
                                        row1.Add("TotalLeave", (TotalLeave.ToString() == "" || TotalLeave.ToString() == "0") ? "0" : TotalLeave.ToString());
                                        row1.Add("TotalHoliday", (TotalHoliday.ToString() == "" || TotalHoliday.ToString() == "0") ? "0" : TotalHoliday.ToString());
                                        rows1.Add(row1);
                                    }

                                }
                            }

                            // If no requested id matched a child of the caller, the reply is
                            // Status "error" with "No Recored Found." rather than an empty
                            // success.
                            if (rows1.Count > 0)
                            {
                                Dictionary<string, object> responseData = new Dictionary<string, object>();
                                responseData.Add("responseData", rows1);
                                responseData.Add("Status", "success");
                                response.Add(responseData);
                                // Success shape: an array holding one object with "responseData"
                                // and "Status".
                                payLoad = ser.Serialize(response);
                            }
                            else
                            {
                                Dictionary<string, object> responseData = new Dictionary<string, object>();
                                responseData.Add("Status", "error");
                                responseData.Add("StatusMsg", "No Recored Found.");
                                response.Add(responseData);
                                payLoad = ser.Serialize(response);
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
                    // The exception message is the request text itself, so this error reply echoes
                    // the request back.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error entry is appended to rows and rows is serialized. The error payload is
                // therefore a bare array, not the wrapped shape used on success.
                row1 = new Dictionary<string, object>();
                row1.Add("Status", "error");
                row1.Add("StatusMsg", ex.Message.ToString());
                rows.Add(row1);
                payLoad = ser.Serialize(rows);
            }
            return payLoad;
        }

        /// <summary>
        /// Uses the same authentication and day-by-day classification as the method above, but for
        /// the calling employee alone and from a single request table. The day entries go straight
        /// into "responseData", with a "TotalDays" figure beside the totals. Here an ordinary
        /// Sunday is marked "WO" without checking visits, and attendance comes from a different
        /// procedure.
        /// </summary>
        public string getRMMonthly_TourVisit_Report(string requestData)
        {
            string payLoad = "";
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Holds the day entries. On failure the catch appends the error entry here, so any
            // days already built are serialized ahead of it.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                // An empty first table ends in the catch, with the request text as the message;
                // only the first row is read.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtLogin = ds.Tables[0];

                    if (!dtLogin.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtLogin.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtLogin.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtLogin.Columns.Contains("Month")) { throw new Exception("Month Missing"); }
                    // Each missing column throws a message naming it, which the catch returns as
                    // "StatusMsg".
                    if (!dtLogin.Columns.Contains("Year")) { throw new Exception("Year Missing"); }

                    string loginEmployeeID = Convert.ToString(dtLogin.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtLogin.Rows[0]["SessionId"]);
                    int month = Convert.ToInt32(dtLogin.Rows[0]["Month"]);
                    // A non-numeric Month or Year throws here. A month outside 1 to 12 makes
                    // DateTime.DaysInMonth throw. Both reach the error response.
                    int year = Convert.ToInt32(dtLogin.Rows[0]["Year"]);
                    ////Check Login credentials
                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValues = new object[] { loginEmployeeID };
                    List<SqlParameter> sqlparameter = new List<SqlParameter>();


                    sqlparameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    // Same pipe-separated credential lookup as above. Here a null result and a
                    // session mismatch both produce the same invalid-session message.
                    object objEmployeeId = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlparameter.ToArray());
                    if (objEmployeeId != null)
                    {
                        string[] arrEmployee = Convert.ToString(objEmployeeId).Split('|');
                        string sessionIDNew = Helper.Generate_N_Validate_Session(arrEmployee[0], arrEmployee[1]); // Get EmployeeId or UserName + password as Input Parameter
                        if (sessionIDNew == sessionId)
                        {
                            int Total_Days_In_month = 0;

                            // One iteration per calendar day, for example 30 for month 4, and each
                            // iteration adds one entry to rows.
                            Total_Days_In_month = DateTime.DaysInMonth(year, month);
                            int TotalLeave = 0;
                            int TotalWeekOff = 0;
                            int TotalAbsent = 0;
                            int TotalPresent = 0;
                            int TotalHoliday = 0;
                            for (int i = 1; i <= Total_Days_In_month; i++)
                            {
                                string mark = "";
                                // Pads the day and month to two digits, so day 5 of month 11 gives
                                // "05-11-" followed by the year for the leave lookup.
                                string day = i.ToString().Length == 1 ? "0" + i.ToString() : i.ToString();
                                string monthNew = month.ToString().Length == 1 ? "0" + month.ToString() : month.ToString();
                                string date = day + '-' + monthNew + '-' + year.ToString();

                                #region HR Data Fetching

                                #region Leave
                                // Leave and holiday are looked up for the caller's own id, with
                                // the same rules as above: any nonzero leave value marks leave,
                                // and only a positive holiday count marks a holiday.
                                object obj = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(loginEmployeeID), date);
                                bool isLeaveDay = (obj == DBNull.Value ? 0 : Convert.ToInt16(obj) == 0 ? 0 : 1) == 1 ? true : false;

                                #endregion

                                #region HOLIDAY
                                obj = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(loginEmployeeID), day, monthNew, year.ToString());
                                bool isHolidayDay = (obj == DBNull.Value ? 0 : Convert.ToInt32(obj) > 0 ? 1 : 0) == 1 ? true : false;


                                #endregion

                                #region BUSINESS PARTNERS
                                row = new Dictionary<string, object>();
                                // A holiday outranks leave, which outranks an ordinary Sunday,
                                // which outranks the visit lookup. The "Sun" test depends on the
                                // current culture's abbreviated day names.
                                if (isHolidayDay)
                                {
                                    DateTime date1 = new DateTime(Convert.ToInt32(year.ToString()), Convert.ToInt32(monthNew), Convert.ToInt32(day));
                                    string dayName = date1.ToString("ddd");
                                    if (dayName == "Sun")
                                    {
                                        TotalWeekOff++;
                                        row.Add("RowNumber", i.ToString());
                                        row.Add("TotalBP", "0");
                                        row.Add("VisitBP", "0");
                                        row.Add("sDay", i.ToString());
                                        row.Add("sMonth", month.ToString());
                                        row.Add("sYear", year.ToString());
                                        row.Add("EmployeeId", loginEmployeeID);
                                        row.Add("OrderCnt", "0");
                                        row.Add("OrderValue", "0");
                                        row.Add("Attendance", "WO");
                                    }
                                    else
                                    {
                                        row.Add("RowNumber", i.ToString());
                                        row.Add("TotalBP", "0");
                                        row.Add("VisitBP", "0");
                                        row.Add("sDay", i.ToString());
                                        row.Add("sMonth", month.ToString());
                                        row.Add("sYear", year.ToString());
                                        row.Add("EmployeeId", loginEmployeeID);
                                        row.Add("OrderCnt", "0");
                                        row.Add("OrderValue", "0");
                                        row.Add("Attendance", "H");
                                        TotalHoliday++;
                                    }
                                }
                                else if (isLeaveDay)
                                {
                                    row.Add("RowNumber", i.ToString());
                                    row.Add("TotalBP", "0");
                                    row.Add("VisitBP", "0");
                                    row.Add("sDay", i.ToString());
                                    row.Add("sMonth", month.ToString());
                                    row.Add("sYear", year.ToString());
                                    row.Add("EmployeeId", loginEmployeeID);
                                    row.Add("OrderCnt", "0");
                                    row.Add("OrderValue", "0");
                                    row.Add("Attendance", "L"); // Leave 
                                    TotalLeave++;
                                }
                                else
                                {
                                    int day1 = i;
                                    int month1 = month;
                                    int year1 = year;
                                    DateTime date1 = new DateTime(year1, month1, day1);
                                    string dayName = date1.ToString("ddd");
                                    // A Sunday that is neither holiday nor leave becomes a
                                    // week-off before any visit query, so visit counts on such a
                                    // day are never reported.
                                    if (dayName == "Sun")
                                    {
                                        row.Add("RowNumber", i.ToString());
                                        row.Add("TotalBP", "0");
                                        row.Add("VisitBP", "0");
                                        row.Add("sDay", i.ToString());
                                        row.Add("sMonth", month.ToString());
                                        row.Add("sYear", year.ToString());
                                        row.Add("EmployeeId", loginEmployeeID);
                                        row.Add("OrderCnt", "0");
                                        row.Add("OrderValue", "0");
                                        row.Add("Attendance", "WO");
                                        TotalWeekOff++;
                                    }
                                    else
                                    {
                                        string[] parameterNames = new string[] { "@EmployeeId", "@Day", "@Month", "@Year" };
                                        object[] parameterValuess = new object[] { Convert.ToInt64(loginEmployeeID), i, month, year };

                                        sqlparameter = new List<SqlParameter>();
                                        sqlparameter = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValuess);

                                        DataSet dataSetSale = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_1Days_JoinFieldWork_By_RM", sqlparameter.ToArray());
                                        // A missing or empty result table makes the day absent, in
                                        // the else branch below.
                                        if (dataSetSale.Tables.Count > 0 && dataSetSale.Tables[0].Rows.Count > 0)
                                        {
                                            // One row per day is expected. A second row would
                                            // repeat keys in row, make Dictionary.Add throw, and
                                            // end the request in the error response.
                                            foreach (DataRow row1 in dataSetSale.Tables[0].Rows)
                                            {
                                                row.Add("RowNumber", row1["Rownumber"].ToString());
                                                row.Add("TotalBP", row1["TotalBP"].ToString());
                                                row.Add("VisitBP", row1["VisitBP"].ToString());
                                                row.Add("sDay", row1["iDay"].ToString());
                                                row.Add("sMonth", row1["iMonth"].ToString());
                                                row.Add("sYear", row1["iYear"].ToString());
                                                row.Add("EmployeeId", row1["EmployeeId"].ToString());

                                                // A null or empty order count or value becomes "0";
                                                // otherwise the column text is kept.
                                                row.Add("OrderCnt", (mark == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(row1["OrderCnt"])) ? "0" : Convert.ToString(row1["OrderCnt"])));
                                                row.Add("OrderValue", (mark == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(row1["OrderValue"])) ? "0" : Convert.ToString(row1["OrderValue"])));

                                                // DBNull, null or zero gives "A"; any other number
                                                // gives "P". A non-numeric value makes
                                                // Convert.ToInt16 throw. Only "P" counts as present.
                                                Object obj2 = SqlHelper.ExecuteScalar(connString, "RM_Reports_Attendance_Statistics", i, month, year, Convert.ToInt64(loginEmployeeID));
                                                mark = Convert.ToString(obj2 == DBNull.Value ? "A" : obj2 == null ? "A" : (Convert.ToInt16(obj2.ToString()) == 0) ? "A" : "P");

                                                if (mark == "P")
                                                    TotalPresent++;
                                                else
                                                {
                                                    mark = "A";
                                                    TotalAbsent++;
                                                }
                                                row.Add("Attendance", mark);
                                            }

                                        }
                                        else
                                        {
                                            row.Add("RowNumber", i.ToString());
                                            row.Add("TotalBP", "0");
                                            row.Add("VisitBP", "0");
                                            row.Add("sDay", i.ToString());
                                            row.Add("sMonth", month.ToString());
                                            row.Add("sYear", year.ToString());
                                            row.Add("EmployeeId", loginEmployeeID);
                                            row.Add("OrderCnt", "0");
                                            row.Add("OrderValue", "0");
                                            row.Add("Attendance", "A");
                                            TotalAbsent++;
                                        }



                                    }
                                }
                                #endregion
                                #endregion

                                rows.Add(row);
                            }
                            // Totals are computed only after all days are built. Each day raises
                            // exactly one counter.
                            if (rows.Count > 0)
                            {
                                TotalAbsent = (TotalAbsent <= 0 ? 0 : TotalAbsent);
                                Dictionary<string, object> responseData = new Dictionary<string, object>();
                                responseData.Add("responseData", rows);
                                responseData.Add("Status", "success");
                                // "TotalDays" is the length of the month, for example "28" for
                                // month 2 in a common year. The five totals add up to it, because
                                // each day raises exactly one counter.
                                responseData.Add("TotalDays", (Total_Days_In_month.ToString() == "" || Total_Days_In_month.ToString() == "0") ? "0" : Total_Days_In_month.ToString());
                                responseData.Add("TotalAbsent", (TotalAbsent.ToString() == "" || TotalAbsent.ToString() == "0") ? "0" : TotalAbsent.ToString());
                                responseData.Add("TotalPresent", (TotalPresent.ToString() == "" || TotalPresent.ToString() == "0") ? "0" : TotalPresent.ToString());
                                responseData.Add("TotalWeekOff", (TotalWeekOff.ToString() == "" || TotalWeekOff.ToString() == "0") ? "0" : TotalWeekOff.ToString());
                                responseData.Add("TotalLeave", (TotalLeave.ToString() == "" || TotalLeave.ToString() == "0") ? "0" : TotalLeave.ToString());
                                responseData.Add("TotalHoliday", (TotalHoliday.ToString() == "" || TotalHoliday.ToString() == "0") ? "0" : TotalHoliday.ToString());
                                response.Add(responseData);
                                payLoad = ser.Serialize(response);
                            }
                            else
                            {
                                Dictionary<string, object> responseData = new Dictionary<string, object>();
                                responseData.Add("Status", "error");
                                responseData.Add("StatusMsg", "No Recored Found.");
                                response.Add(responseData);
                                payLoad = ser.Serialize(response);
                            }
                        }
                        else
                        {

                            // A session mismatch gets the same message as an unknown login, so the
                            // client cannot tell the two apart.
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
                    // The exception message is the request text, so the error reply echoes the
                    // request.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error entry is appended to rows and the bare array is serialized, not the
                // wrapped success object.
                Dictionary<string, object> row1 = new Dictionary<string, object>();
                row1.Add("Status", "error");
                row1.Add("StatusMsg", ex.Message.ToString());
                rows.Add(row1);
                payLoad = ser.Serialize(rows);
            }
            return payLoad;
        }
    }
}
