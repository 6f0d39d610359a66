/*
 * Serves three JSON-in, JSON-out report calls: a month of day-by-day attendance and visit figures
 * for a list of employees, one day's figures for the employees under a given employee, and the
 * product lines of one order. Each method parses the request into a DataSet, checks the required
 * columns and authenticates the caller first. Authentication fetches a stored value for the
 * caller's EmployeeId, splits it on '|', and compares the session id that
 * Helper.Generate_N_Validate_Session builds from it with the SessionId sent in the request. The
 * methods then assemble nested dictionaries from stored-procedure results and serialize them with
 * JavaScriptSerializer as a one-element array holding responseData and Status. Every failure is
 * thrown as an Exception and caught at the end of the method, which returns an array with a single
 * Status "error" object whose StatusMsg is the exception message. The only state the methods share
 * is the configuration fields below.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.ServiceModel;
using System.Data;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Transactions;
using Newtonsoft.Json;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Configuration values are read from web.config when each Service1 instance is created; if
        /// the named connection string is absent, the indexer yields null and construction fails
        /// with a NullReferenceException.
        /// </summary>
        string connString = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["accolades_db_connection"].ConnectionString;
        /// <summary>
        /// Used as the prefix of product image and COA links. It is joined directly to
        /// "admin/media/...", so the configured value must end with its own path separator.
        /// </summary>
        string sDomainName = Convert.ToString(System.Web.Configuration.WebConfigurationManager.AppSettings["DomainName"]);
        string sProfileDomainName = Convert.ToString(WebConfigurationManager.AppSettings["profileDomainName"]);
        string appMode = Convert.ToString(WebConfigurationManager.AppSettings["AppMode"]);
        /// <summary>
        /// Builds one summary per requested employee for the month and year in the request. Each
        /// day of the month gets exactly one entry, and each entry's Attendance is WO, H, L, A or
        /// P. The request must produce two tables. The first row of the first table holds the
        /// caller's parameters, and every row of the second table names one employee to report on.
        /// </summary>
        public string Get_Monthwise_TourVisit_Statistics_By_NSM_4_RMBM(string requestData)
        {

            string Response_status = "";
            JavaScriptSerializer serializerv = new JavaScriptSerializer();

            // responseData wraps the final success or no-record object, rowslst collects one
            // summary per matched employee, and dataList holds the day entries of the employee
            // being built (and the error object in the catch block).
            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictionary;

            List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();

            Dictionary<string, object> row1;

            List<Dictionary<string, object>> rowslst = new List<Dictionary<string, object>>();
            try
            {

                var dict = new Dictionary<string, object>();

                DataSet _dsResponse;
                // The first table must have at least one row; only row 0 is read. An empty first
                // table falls through to the else branch at the end of the method, which throws
                // with the raw request text as its message.
                _dsResponse = Helper.convertJsonStringToDataSet(requestData);

                if (_dsResponse.Tables[0].Rows.Count > 0)
                {

                    DataTable dtResponse = _dsResponse.Tables[0];
                    // If the request produces no second table, this indexer throws, and the call
                    // ends in the error response.
                    DataTable dtRMlist = _dsResponse.Tables[1];

                    // DataTable column lookups ignore case when only one column matches, so the
                    // "SessionID" check also covers the "SessionId" read below.
                    if (!dtResponse.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtResponse.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtResponse.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtResponse.Columns.Contains("Month")) throw new Exception("Month Missing");
                    if (!dtResponse.Columns.Contains("Year")) throw new Exception("Year Missing");
                    if (!dtResponse.Columns.Contains("EntityType")) throw new Exception("EntityType Missing");

                    if (!dtRMlist.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");

                    string sEmployeeId = Convert.ToString(dtResponse.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dtResponse.Rows[0]["SessionId"]);
                    // Month and Year must be numeric. A month outside 1–12 later makes
                    // DateTime.DaysInMonth throw, which is reported through the catch block.
                    int sMonth = Convert.ToInt32(dtResponse.Rows[0]["Month"]);
                    int sYear = Convert.ToInt32(dtResponse.Rows[0]["Year"]);
                    string sEntityType = Convert.ToString(dtResponse.Rows[0]["EntityType"]);

                    string[] paramName = new string[] { "@EmployeeId" };
                    object[] paramValue = new object[] { sEmployeeId };

                    List<SqlParameter> args = new List<SqlParameter>();
                    args = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    // Returns the stored value for the caller; a null result means no login was
                    // found and leads to the "Invalid SessionId" error.
                    Object objSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", args.ToArray());

                    if (objSession != null)
                    {
                        // The stored value must contain at least one '|' so that authmsg[1]
                        // exists; otherwise an index exception reaches the catch block.
                        string[] authmsg = Convert.ToString(objSession).Split('|');
                        string sValidSessionId = Helper.Generate_N_Validate_Session(authmsg[0], authmsg[1]);

                        // A mismatch here is reported as "No Records Found." rather than as a
                        // session error.
                        if (sValidSessionId == sSessionId)
                        {


                            // Only employees listed in the request that also appear in the
                            // procedure result below produce a summary. An id listed twice
                            // produces two identical summaries, and an id not returned by the
                            // procedure is silently dropped.
                            foreach (DataRow drrmlist in dtRMlist.Rows)
                            {

                                // The procedure is called with the caller's own EmployeeId and the
                                // EntityType from the request, so the same listing is fetched for
                                // every row of the request list.
                                DataSet dRMListing = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get_Detail_By_NSMEmployeeId", Convert.ToInt64(sEmployeeId), sEntityType);


                                foreach (DataRow drRm in dRMListing.Tables[0].Rows)
                                {
                                    int Noofdays = 0;
                                    // Ids are compared as strings, so "42" and "042" do not match.
                                    if (drrmlist["EmployeeId"].ToString() == drRm["EmployeeId"].ToString())
                                    {
                                        string rmemployeeid = drrmlist["EmployeeId"].ToString();
                                        row1 = new Dictionary<string, object>();
                                        dataList = new List<Dictionary<string, object>>();
                                        row1.Add("EmployeeId", drRm["EmployeeId"].ToString());
                                        row1.Add("EmployeeDetail", drRm["EmployeeDetail"].ToString());
                                        // Sets the number of day entries per employee. For
                                        // example, February 2024 gives 29 entries and April gives
                                        // 30.
                                        Noofdays = DateTime.DaysInMonth(sYear, sMonth);
                                        int leavecount = 0;
                                        int wocount = 0;
                                        int absentcount = 0;
                                        int presentcount = 0;
                                        int holidaycount = 0;



                                        // For each day, the first matching rule decides the entry.
                                        // A holiday becomes WO if it falls on a Sunday and H
                                        // otherwise. Failing that, a leave day becomes L. Failing
                                        // that, a day with visit rows takes A or P from the
                                        // attendance procedure. Any remaining day becomes WO on a
                                        // Sunday and A otherwise.
                                        for (int i = 1; i <= Noofdays; i++)
                                        {
                                            string OrderCnt = "";
                                            // Pads single-digit values to two characters; for
                                            // example, day 5 becomes "05".
                                            string iDay = i.ToString().Length == 1 ? "0" + i.ToString() : i.ToString();
                                            string iMonth = sMonth.ToString().Length == 1 ? "0" + sMonth.ToString() : sMonth.ToString();
                                            // iYear holds the full day-month-year text, not just
                                            // the year. For example, day 5 of March 2024 gives
                                            // "05-03-2024", which is the format passed to the
                                            // leave procedure.
                                            string iYear = iDay + "-" + iMonth + "-" + sYear.ToString();

                                            dictionary = new Dictionary<string, object>();


                                            Object blnleave = SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(rmemployeeid), iYear);
                                            // A DBNull result means no leave. Any nonzero number
                                            // marks the day as leave, and a null result converts
                                            // to 0 and so also means no leave.
                                            bool IsHoliday_leave = ((blnleave == DBNull.Value) ? 0
                                        : ((Convert.ToInt16(blnleave) == 0) ? 0 : 1)) == 1;

                                            Object dsAttendance1 = null;

                                            dsAttendance1 = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(rmemployeeid), iDay, iMonth, sYear.ToString());
                                            // The holiday procedure is queried with the padded day
                                            // and month strings. A positive count marks a holiday,
                                            // and DBNull counts as no holiday.
                                            bool IsHoliday_Attendance = ((dsAttendance1 == DBNull.Value) ? 0
                                         : ((Convert.ToInt32(dsAttendance1) > 0) ? 1 : 0)) == 1;

                                            if (IsHoliday_Attendance)
                                            {

                                                DateTime dt = new DateTime(sYear, Convert.ToInt32(iMonth), Convert.ToInt32(iDay));
                                                // "ddd" uses the current culture's abbreviated day
                                                // name, so matching "Sun" depends on a culture that
                                                // abbreviates Sunday that way.
                                                string dayName = dt.ToString("ddd");
                                                if (dayName == "Sun")
                                                {
                                                    wocount = wocount + 1;
                                                    dictionary.Add("RowNumber", Convert.ToString(i));
                                                    dictionary.Add("TotalBP", "0");
                                                    dictionary.Add("VisitBP", "0");
                                                    dictionary.Add("sDay", Convert.ToString(i));
                                                    dictionary.Add("sMonth", Convert.ToString(sMonth));
                                                    dictionary.Add("sYear", Convert.ToString(sYear));
                                                    dictionary.Add("EmployeeId", rmemployeeid);
                                                    dictionary.Add("Attendance", "WO");
                                                    dictionary.Add("OrderCnt", "0");
                                                    dictionary.Add("OrderValue", "0");


                                                }
                                                else
                                                {
                                                    dictionary.Add("RowNumber", Convert.ToString(i));
                                                    dictionary.Add("TotalBP", "0");
                                                    dictionary.Add("VisitBP", "0");
                                                    dictionary.Add("sDay", Convert.ToString(i));
                                                    dictionary.Add("sMonth", Convert.ToString(sMonth));
                                                    dictionary.Add("sYear", Convert.ToString(sYear));
                                                    dictionary.Add("EmployeeId", rmemployeeid);
                                                    dictionary.Add("Attendance", "H");
                                                    dictionary.Add("OrderCnt", "0");
                                                    dictionary.Add("OrderValue", "0");
                                                    holidaycount++;


                                                }
                                            }
                                            else
                                            {
                                                if (IsHoliday_leave)
                                                {
                                                    dictionary.Add("RowNumber", Convert.ToString(i));
                                                    dictionary.Add("TotalBP", "0");
                                                    dictionary.Add("VisitBP", "0");
                                                    dictionary.Add("sDay", Convert.ToString(i));
                                                    dictionary.Add("sMonth", Convert.ToString(sMonth));
                                                    dictionary.Add("sYear", Convert.ToString(sYear));
                                                    dictionary.Add("EmployeeId", rmemployeeid);
                                                    dictionary.Add("Attendance", "L");
                                                    dictionary.Add("OrderCnt", "0");
                                                    dictionary.Add("OrderValue", "0");
                                                    leavecount++;
                                                }

                                                else
                                                {

                                                    // Unlike the leave and holiday queries, this call
                                                    // passes the day, month and year as integers, not
                                                    // padded strings.
                                                    string[] paramName1 = new string[] { "@EmployeeId", "@Day", "@Month", "@Year" };
                                                    object[] paramValue1 = new object[] { Convert.ToInt64(rmemployeeid), i, sMonth, sYear };

                                                    List<SqlParameter> args1 = new List<SqlParameter>();
                                                    args1 = SqlHelper.Set_SQL_Parameters(paramName1, paramValue1);

                                                    DataSet dr1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_1Days_JoinFieldWork_By_RM", args1.ToArray());

                                                    // A day with visit rows takes its figures from the
                                                    // procedure; a day without them falls to the
                                                    // Sunday/absent branch below.
                                                    if (dr1.Tables.Count > 0 && dr1.Tables[0].Rows.Count > 0)
                                                    {

                                                        // Every row is added to the same day dictionary, so
                                                        // the procedure is expected to return at most one
                                                        // row per day. A second row would throw a
                                                        // duplicate-key error and turn the whole response
                                                        // into an error.
                                                        foreach (DataRow dr2 in dr1.Tables[0].Rows)
                                                        {
                                                            dictionary.Add("RowNumber", dr2["Rownumber"].ToString());
                                                            dictionary.Add("TotalBP", dr2["TotalBP"].ToString());
                                                            dictionary.Add("VisitBP", dr2["VisitBP"].ToString());
                                                            dictionary.Add("sDay", dr2["iDay"].ToString());
                                                            dictionary.Add("sMonth", dr2["iMonth"].ToString());
                                                            dictionary.Add("sYear", dr2["iYear"].ToString());
                                                            dictionary.Add("EmployeeId", dr2["EmployeeId"].ToString());

                                                            Object dsAttendance = null;

                                                            dsAttendance = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", i, sMonth, sYear, Convert.ToInt64(rmemployeeid));



                                                            // DBNull, null or zero becomes "A", and any other
                                                            // number becomes "P". For example, a result of 3
                                                            // yields "P". A non-numeric result would make
                                                            // Convert.ToInt16 throw.
                                                            OrderCnt = Convert.ToString(dsAttendance == DBNull.Value ? "A"
                                                   : ((dsAttendance != null) ? (Convert.ToInt16(dsAttendance.ToString()) == 0 ? "A" : "P") : "A"));


                                                            if (OrderCnt == "A")
                                                            {
                                                                absentcount++;
                                                            }

                                                            else if (OrderCnt == "P")
                                                            {
                                                                presentcount++;
                                                            }

                                                            dictionary.Add("Attendance", OrderCnt);

                                                            // OrderCnt here holds only "A" or "P". Empty or null
                                                            // order figures from the visit row are sent as "0".
                                                            dictionary.Add("OrderCnt", OrderCnt == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(dr2["OrderCnt"])) ? "0" : Convert.ToString(dr2["OrderCnt"]));

                                                            dictionary.Add("OrderValue", OrderCnt == "L" ? "0" : string.IsNullOrEmpty(Convert.ToString(dr2["OrderValue"])) ? "0" : Convert.ToString(dr2["OrderValue"]));



                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With no visit rows, a Sunday counts as a week-off
                                                        // and any other day as absent. This is the only
                                                        // place a non-holiday Sunday becomes WO.
                                                        DateTime dt = new DateTime(sYear, Convert.ToInt32(iMonth), Convert.ToInt32(iDay));
                                                        string dayName = dt.ToString("ddd");
                                                        if (dayName == "Sun")
                                                        {
                                                            wocount = wocount + 1;
                                                            dictionary.Add("RowNumber", Convert.ToString(i));
                                                            dictionary.Add("TotalBP", "0");
                                                            dictionary.Add("VisitBP", "0");
                                                            dictionary.Add("sDay", Convert.ToString(i));
                                                            dictionary.Add("sMonth", Convert.ToString(sMonth));
                                                            dictionary.Add("sYear", Convert.ToString(sYear));
                                                            dictionary.Add("EmployeeId", rmemployeeid);
                                                            dictionary.Add("Attendance", "WO");
                                                            dictionary.Add("OrderCnt", "0");
                                                            dictionary.Add("OrderValue", "0");

                                                        }
                                                        else
                                                        {
                                                            dictionary.Add("RowNumber", Convert.ToString(i));
                                                            dictionary.Add("TotalBP", "0");
                                                            dictionary.Add("VisitBP", "0");
                                                            dictionary.Add("sDay", Convert.ToString(i));
                                                            dictionary.Add("sMonth", Convert.ToString(sMonth));
                                                            dictionary.Add("sYear", Convert.ToString(sYear));
                                                            dictionary.Add("EmployeeId", rmemployeeid);
                                                            dictionary.Add("Attendance", "A");
                                                            dictionary.Add("OrderCnt", "0");
                                                            dictionary.Add("OrderValue", "0");
                                                            absentcount++;

                                                        }


                                                    }
                                                }
                                            }
                                            // Each branch above fills the day dictionary exactly
                                            // once, so dataList ends with one entry per calendar
                                            // day.
                                            dataList.Add(dictionary);
                                        }
                                        absentcount = absentcount > 0 ? absentcount : 0;
                                        row1.Add("MonthWise", dataList);
                                        // The five counters are plain ints, so each total is
                                        // simply the count as text, with "0" when it is zero.
                                        row1.Add("TotalAbsent", (((absentcount.ToString() == "") || (absentcount.ToString() == "0")) ? "0" : absentcount.ToString()));
                                        row1.Add("TotalPresent", (((presentcount.ToString() == "") || (presentcount.ToString() == "0")) ? "0" : presentcount.ToString()));
                                        row1.Add("TotalWeekOff", (((wocount.ToString() == "") || (wocount.ToString() == "0")) ? "0" : wocount.ToString()));
                                        row1.Add("TotalLeave", (((leavecount.ToString() == "") || (leavecount.ToString() == "0")) ? "0" : leavecount.ToString()));
                                        row1.Add("TotalHoliday", (((holidaycount.ToString() == "") || (holidaycount.ToString() == "0")) ? "0" : holidaycount.ToString()));
                                        rowslst.Add(row1);
                                    }
                                }



                            }
                            // When none of the requested employees matched, the reply is a Status
                            // "error" object, even though the session was valid.
                            if (rowslst.Count > 0)
                            {
                                dict = new Dictionary<string, object>();

                                dict.Add("responseData", rowslst);
                                dict.Add("Status", "success");

                                responseData.Add(dict);
                                Response_status = serializerv.Serialize(responseData);
                                Response_status = Response_status.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                            }
                            else
                            {
                                dict = new Dictionary<string, object>();
                                dict.Add("Status", "error");
                                dict.Add("StatusMsg", "No Recored Found.");
                                responseData.Add(dict);
                                Response_status = serializerv.Serialize(responseData);
                                Response_status = Response_status.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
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
                    // The exception message, and therefore the StatusMsg returned to the client,
                    // is the raw request text.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error object is appended to dataList and that list is serialized, so error
                // replies are an array without a responseData key.
                var dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                dataList.Add(dict);
                Response_status = serializerv.Serialize(dataList);
            }
            // Runs on both success and error output, after the escape replacements above.
            return Response_status.Replace("u0026", "&");
        }
        /// <summary>
        /// Returns today's figures for each row the day procedure gives for the ZMEmployeeId in the
        /// request. The request needs only a single table; its first row carries EmployeeId,
        /// SessionId, DeviceID and ZMEmployeeId.
        /// </summary>
        public string Get_1_Days_TourVisit_Statistics_By_NSM_4_ZM_Wise_RM(string requestData)
        {

            string Response_status = "";
            JavaScriptSerializer serializerv = new JavaScriptSerializer();

            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictionary;

            List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();
            try
            {

                var dict = new Dictionary<string, object>();

                DataSet _dsResponse;
                _dsResponse = Helper.convertJsonStringToDataSet(requestData);

                if (_dsResponse.Tables[0].Rows.Count > 0)
                {

                    DataTable dtResponse = _dsResponse.Tables[0];

                    if (!dtResponse.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtResponse.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtResponse.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtResponse.Columns.Contains("ZMEmployeeId")) throw new Exception("ZMEmployeeId Missing");

                    string sEmployeeId = Convert.ToString(dtResponse.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dtResponse.Rows[0]["SessionId"]);
                    // ZMEmployeeId must be numeric. Convert.ToInt64 throws otherwise, and the
                    // exception reaches the catch block.
                    Int64 iZMEmployeeId = Convert.ToInt64(dtResponse.Rows[0]["ZMEmployeeId"]);

                    string[] paramName = new string[] { "@EmployeeId" };
                    object[] paramValue = new object[] { sEmployeeId };

                    List<SqlParameter> args = new List<SqlParameter>();
                    args = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    Object objSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", args.ToArray());

                    if (objSession != null)
                    {
                        string[] authmsg = Convert.ToString(objSession).Split('|');
                        string sValidSessionId = Helper.Generate_N_Validate_Session(authmsg[0], authmsg[1]);

                        if (sValidSessionId == sSessionId)
                        {
                            // Runs only after the session check. The caller's EmployeeId must also
                            // convert to a number here.
                            if (!IsUnderEmployee(Convert.ToInt64(sEmployeeId), iZMEmployeeId))
                            {
                                throw new Exception("Invalid ZMEmployeeId.");
                            }


                            // "Today" is the server's local date, so the day reported follows the
                            // server clock, not the client's.
                            DataSet dRMListing = SqlHelper.ExecuteDataset(connString, "TourVisitEmployeeBusinessPartnerCount_1Days_By_ZM_4_RM", iZMEmployeeId, DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year);

                            if (dRMListing.Tables.Count > 0)
                            {
                                if (dRMListing.Tables[0].Rows.Count > 0)
                                {
                                    // Every row from the procedure becomes one entry, with the
                                    // base figures copied first and Attendance, name, code and
                                    // order fields added afterwards.
                                    foreach (DataRow drRm in dRMListing.Tables[0].Rows)
                                    {

                                        dictionary = new Dictionary<string, object>();

                                        dictionary.Add("RowNumber", drRm["Rownumber"].ToString());
                                        dictionary.Add("TotalBP", drRm["TotalBP"].ToString());
                                        dictionary.Add("VisitBP", drRm["VisitBP"].ToString());
                                        dictionary.Add("sDay", drRm["iDay"].ToString());
                                        dictionary.Add("sMonth", drRm["iMonth"].ToString());
                                        dictionary.Add("sYear", drRm["iYear"].ToString());
                                        dictionary.Add("EmployeeId", drRm["EmployeeId"].ToString());


                                        // Builds the same padded "dd-MM-yyyy" text as the
                                        // month-wise method from the row's own day, month and
                                        // year. For example, iDay 7 and iMonth 11 of 2024 give
                                        // "07-11-2024".
                                        string iday1 = drRm["iDay"].ToString().Length == 1 ? "0" + drRm["iDay"].ToString() : drRm["iDay"].ToString();
                                        string imonth1 = drRm["iMonth"].ToString().Length == 1 ? "0" + drRm["iMonth"].ToString() : drRm["iMonth"].ToString();
                                        string iYear1 = iday1 + "-" + imonth1 + "-" + drRm["iYear"].ToString();

                                        // Loads all leave records for the employee in the row;
                                        // they are scanned below for a StartDate on this row's
                                        // date.
                                        DataSet dsEmployeeLeaves = SqlHelper.ExecuteDataset(connString, "EmployeeLeave_Details_Get_By_EmployeeId", Convert.ToInt64(drRm["EmployeeId"].ToString()));
                                        DataRow[] drEmployeeLeaves = dsEmployeeLeaves.Tables[0].Select("StartDate='" + iYear1 + "'");

                                        Object blnHoliday = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(drRm["EmployeeId"].ToString()), iday1, imonth1, drRm["iYear"].ToString());
                                        // A positive holiday count takes precedence over leave and
                                        // attendance, and DBNull means no holiday.
                                        bool blnIsHoliday = ((blnHoliday == DBNull.Value) ? 0
                                    : ((Convert.ToInt32(blnHoliday) > 0) ? 1 : 0)) == 1;

                                        if (blnIsHoliday)
                                        {
                                            DateTime dt = new DateTime(Convert.ToInt32(drRm["iYear"].ToString()), Convert.ToInt32(drRm["iMonth"].ToString()), Convert.ToInt32(drRm["iDay"].ToString()));
                                            string dayName = dt.ToString("ddd");
                                            if (dayName == "Sun")
                                            {
                                                dictionary.Add("Attendance", "WO");

                                            }

                                            else
                                            {
                                                dictionary.Add("Attendance", "H");
                                            }

                                        }
                                        else
                                        {
                                            Boolean blnOrdExist = false;
                                            // Leave is found by matching the parsed StartDate's
                                            // day, month and year, as strings, against the row's
                                            // iDay, iMonth and iYear.
                                            foreach (DataRow drED1 in dsEmployeeLeaves.Tables[0].Rows)
                                            {
                                                try
                                                {


                                                    // A StartDate that cannot be parsed throws and is
                                                    // skipped by the empty catch. That catch also
                                                    // absorbs the duplicate-key error when a second
                                                    // leave record matches the same day, so Attendance
                                                    // stays "L".
                                                    if (Convert.ToDateTime(drED1["StartDate"].ToString()).Day.ToString() == drRm["iDay"].ToString() && Convert.ToDateTime(drED1["StartDate"].ToString()).Month.ToString() == drRm["iMonth"].ToString() && Convert.ToDateTime(drED1["StartDate"].ToString()).Year.ToString() == drRm["iYear"].ToString())
                                                    {
                                                        dictionary.Add("Attendance", "L");
                                                        blnOrdExist = true;


                                                    }


                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }
                                            // Checked only when the scan found nothing. A nonzero
                                            // count from the dated leave procedure also marks
                                            // leave. The result is converted directly, so a DBNull
                                            // return would throw and end in the error response.
                                            if (!blnOrdExist && Convert.ToInt16(SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(drRm["EmployeeId"].ToString()), iYear1)) != 0)
                                            {
                                                dictionary.Add("Attendance", "L");
                                                blnOrdExist = true;
                                            }
                                            if (!blnOrdExist)
                                            {
                                                int iDay = Convert.ToInt32(drRm["iDay"]);
                                                int iMonth = Convert.ToInt32(drRm["iMonth"]);
                                                int iYear = Convert.ToInt32(drRm["iYear"]);

                                                Object dsAttendance = null;

                                                dsAttendance = SqlHelper.ExecuteScalar(connString, "RM_Reports_Attendance_Statistics", iDay, iMonth, iYear, Convert.ToInt64(drRm["EmployeeId"].ToString()));



                                                // Uses the same mapping as the month-wise method:
                                                // DBNull, null or zero gives "A", and any other
                                                // number gives "P". The attendance procedure called
                                                // here, however, is the RM one rather than the BM
                                                // one.
                                                string OrderCnt = Convert.ToString(dsAttendance == DBNull.Value ? "A"
                                                       : ((dsAttendance != null) ? (Convert.ToInt16(dsAttendance.ToString()) == 0 ? "A" : "P") : "A"));

                                                dictionary.Add("Attendance", OrderCnt);

                                            }

                                        }

                                        // The columns EmpName, EmployeeCode, OrderCnt and
                                        // OrderValue must exist in the day procedure's result, or
                                        // the indexer throws. Empty order figures are sent as "0".
                                        dictionary.Add("EmployeeName", drRm["EmpName"].ToString());
                                        dictionary.Add("EmployeeCode", drRm["EmployeeCode"].ToString());
                                        dictionary.Add("OrderCnt", String.IsNullOrEmpty(Convert.ToString(drRm["OrderCnt"])) ? "0" : Convert.ToString(drRm["OrderCnt"]));
                                        dictionary.Add("OrderValue", String.IsNullOrEmpty(Convert.ToString(drRm["OrderValue"])) ? "0" : Convert.ToString(drRm["OrderValue"]));
                                        dataList.Add(dictionary);

                                    }
                                    // Reaching this point means at least one row was added, so the
                                    // success branch is the one taken.
                                    if (dataList.Count > 0)
                                    {
                                        dict = new Dictionary<string, object>();

                                        dict.Add("responseData", dataList);
                                        dict.Add("Status", "success");
                                        responseData.Add(dict);
                                        Response_status = serializerv.Serialize(responseData);
                                        Response_status = Response_status.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                    }
                                    else
                                    {
                                        dict = new Dictionary<string, object>();
                                        dict.Add("Status", "error");
                                        dict.Add("StatusMsg", "No Recored Found.");
                                        responseData.Add(dict);
                                        Response_status = serializerv.Serialize(responseData);
                                        Response_status = Response_status.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                    }
                                }
                                else
                                {
                                    throw new Exception("No Records Found.");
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
                var dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                dataList.Add(dict);
                Response_status = serializerv.Serialize(dataList);
            }
            return Response_status.Replace("u0026", "&");
        }
        /// <summary>
        /// Lists the product lines of one order, with image and certificate links for each product
        /// and the order's PlaceByNetPrice flag. The request's first table must carry EmployeeId,
        /// OrderId and SessionId in row 0.
        /// </summary>
        public string Get_Order_Product_Detail_By_OrderId(string requestData)
        {

            string Response_status = "";
            JavaScriptSerializer serializerv = new JavaScriptSerializer();

            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictionary;

            List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();
            try
            {

                var dict = new Dictionary<string, object>();

                DataSet _dsResponse;
                _dsResponse = Helper.convertJsonStringToDataSet(requestData);

                if (_dsResponse.Tables[0].Rows.Count > 0)
                {

                    DataTable dtResponse = _dsResponse.Tables[0];

                    if (!dtResponse.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtResponse.Columns.Contains("OrderId")) throw new Exception("OrderId Missing");

                    // SessionId is read without a presence check. A missing column makes the
                    // indexer throw, and the call ends in the error response.
                    string sSessionId = Convert.ToString(dtResponse.Rows[0]["SessionId"]);
                    string sEmployeeId = Convert.ToString(dtResponse.Rows[0]["EmployeeId"]);
                    // OrderId must be numeric, or Convert.ToInt64 throws.
                    Int64 iOrderId = Convert.ToInt64(dtResponse.Rows[0]["OrderId"]);

                    string[] paramName = new string[] { "@EmployeeId" };
                    object[] paramValue = new object[] { sEmployeeId };

                    List<SqlParameter> args = new List<SqlParameter>();
                    args = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    Object objSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", args.ToArray());

                    if (objSession != null)
                    {
                        string[] authmsg = Convert.ToString(objSession).Split('|');
                        string sValidSessionId = Helper.Generate_N_Validate_Session(authmsg[0], authmsg[1]);


                        if (sValidSessionId == sSessionId)
                        {

                            // Order_Product_Get_By_OrderId must return two result sets. The first
                            // holds the product lines, and the second supplies the PlaceByNetPrice
                            // flag read on success.
                            DataSet dROrder = SqlHelper.ExecuteDataset(connString, "Order_Product_Get_By_OrderId", iOrderId);

                            if (dROrder.Tables.Count > 0)
                            {
                                if (dROrder.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow drRm in dROrder.Tables[0].Rows)
                                    {

                                        dictionary = new Dictionary<string, object>();

                                        dictionary.Add("ProductId", drRm["ProductId"]);
                                        // ProductId is sent as its raw database value but must
                                        // convert to Int64 for the image lookup.
                                        DataSet ProductImages = SqlHelper.ExecuteDataset(connString, "ProductImage_Get_By_ProductId", Convert.ToInt64(drRm["ProductId"]));
                                        // Images is added only when the product has image rows, so
                                        // clients must allow the key to be absent.
                                        if (ProductImages.Tables[0].Rows.Count > 0)
                                        {
                                            ArrayList alProductImages = new ArrayList();
                                            foreach (DataRow drPImage in ProductImages.Tables[0].Rows)
                                            {
                                                // Each link is the configured domain plus
                                                // "admin/media/product/" plus the trimmed file name.
                                                alProductImages.Add(sDomainName + "admin/media/product/" + Convert.ToString(drPImage["ProductImageName"]).Trim());
                                            }
                                            dictionary.Add("Images", alProductImages.ToArray());
                                        }

                                        DataSet Productcoa = SqlHelper.ExecuteDataset(connString, "Product_COA_Get_By_ProductId", Convert.ToInt64(drRm["ProductId"]));
                                        // COA follows the same rule as Images: the key is added
                                        // only when rows exist. These file names are joined to
                                        // "admin/media/coa/" without trimming.
                                        if (Productcoa.Tables[0].Rows.Count > 0)
                                        {
                                            ArrayList alProductcoa = new ArrayList();
                                            foreach (DataRow drcoa in Productcoa.Tables[0].Rows)
                                            {
                                                alProductcoa.Add(sDomainName + "admin/media/coa/" + Convert.ToString(drcoa["COAFileName"]));
                                            }
                                            dictionary.Add("COA", alProductcoa.ToArray());
                                        }

                                        dictionary.Add("ProductCode", Convert.ToString(drRm["ProductCode"]));
                                        // Double quotes in the product name are turned into single
                                        // quotes before serialization.
                                        dictionary.Add("ProductName", Convert.ToString(drRm["ProductName"]).Replace("\"", "'"));
                                        dictionary.Add("MRP", Convert.ToDouble(drRm["MRP"]));
                                        dictionary.Add("PTR", Convert.ToDouble(drRm["PTR"]));
                                        dictionary.Add("NetPrice", Convert.ToDouble(drRm["NetPrice"]));
                                        // Discount is always sent as 0, whatever the row holds.
                                        dictionary.Add("Discount", 0);
                                        dictionary.Add("GST", Convert.ToString(drRm["GST"]));
                                        // OrderQuantity and ItemQuantity carry the same Qty value.
                                        dictionary.Add("OrderQuantity", Convert.ToString(drRm["Qty"]));
                                        dictionary.Add("ItemQuantity", Convert.ToString(drRm["Qty"]));
                                        dataList.Add(dictionary);

                                    }
                                    if (dataList.Count > 0)
                                    {
                                        dict = new Dictionary<string, object>();

                                        dict.Add("responseData", dataList);
                                        dict.Add("Status", "success");
                                        // The second result set must have at least one row, or
                                        // this indexer throws and the whole reply becomes an
                                        // error.
                                        dict.Add("PlacedByNetPrice", Convert.ToBoolean(dROrder.Tables[1].Rows[0]["PlaceByNetPrice"]));
                                        responseData.Add(dict);
                                        Response_status = serializerv.Serialize(responseData);
                                        // Only the ampersand escape is undone here; the remaining
                                        // replacements are applied on return.
                                        Response_status = Response_status.Replace(@"\u0026", "&");
                                    }
                                    else
                                    {
                                        throw new Exception("No Records Found.");
                                    }
                                }
                                else
                                {
                                    throw new Exception("No Records Found.");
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
                        // This message is used when no login value is found for the EmployeeId,
                        // separate from a session mismatch.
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
                var dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                dataList.Add(dict);
                Response_status = serializerv.Serialize(dataList);
            }
            return Response_status.Replace(@"u0026", "&").Replace(@"\u0027", "'").Replace(@"amp;", "");
        }




        /// <summary>
        /// Nested data class with settable holiday name, holiday date, employee id and state id
        /// properties; it has no behavior of its own.
        /// </summary>
        public class HolidayDetails
        {
            public string HolidayName { set; get; }
            public DateTime HolidayDate { set; get; }
            public int EmployeeId { set; get; }
            public int StateId { set; get; }
        }




    }
}
