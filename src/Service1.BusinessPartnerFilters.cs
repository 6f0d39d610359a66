/*
 * Four service operations follow one pattern. The request JSON is flattened by
 * Helper.convertJsonStringToDataSet, and the required fields are checked on its first row. The
 * caller is then authenticated: the two '|'-separated parts of the stored login value are hashed
 * with Helper.Generate_N_Validate_Session, and the result is compared with the sent SessionId.
 * After that, one operation reports per-day or per-month counts from stored procedures, two return
 * a 25-row page of business partners (for the caller, or for a second employee checked with
 * IsUnderEmployee), and one asks TourPlan_CheckDuplicate_v2 about a tour plan on a date. Every
 * failure is thrown as an Exception, and the catch turns its message into StatusMsg in an error
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using Newtonsoft.Json;

using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;


namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Reports an employee's counts. When iYear and iMonth are both positive, it returns one
        /// entry per day row of that month. When iMonth is 0 and iYear is positive, it returns one
        /// entry per month row of that year. Any other pair ends in the generic error reply.
        /// </summary>
        public string Get_BM_Calls_Statictics(string requestData)
        {
            string strMessage = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> returnMessage = new List<Dictionary<string, object>>();
            Dictionary<string, object> returnStatus;
            List<Dictionary<string, object>> lstresponse = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> responsedata;
                // Plain request fields arrive as text in the single row of Tables[0]: a JSON
                // number 5 becomes "5", true becomes "True" and null becomes DBNull. So every
                // numeric field below is parsed from text, and a DBNull makes that conversion
                // throw.
                DataSet payload = Helper.convertJsonStringToDataSet(requestData);
                if (payload.Tables[0].Rows.Count > 0)
                {
                    DataTable payloadDS = payload.Tables[0];
                    // These checks only test that a field was sent; a sent null or empty value
                    // passes here and fails later, in a conversion or in the session compare.
                    // DataColumnCollection looks up names without regard to case when they are
                    // unambiguous, so the check on "SessionID" and the read of "SessionId" reach
                    // the same field.
                    if (!payloadDS.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!payloadDS.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!payloadDS.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!payloadDS.Columns.Contains("iMonth")) throw new Exception("Month Missing");

                    string strEmployeeId = Convert.ToString(payloadDS.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(payloadDS.Rows[0]["SessionId"]);

                    // iYear is read without a presence check. When it is absent, the row lookup
                    // throws, and the reply is an error carrying that exception's message.
                    int Year = Convert.ToInt32(payloadDS.Rows[0]["iYear"]);
                    int Month = Convert.ToInt32(payloadDS.Rows[0]["iMonth"]);

                    string[] a_strParamName = new string[] { "@EmployeeId" };
                    object[] a_strParamValue = new object[] { strEmployeeId };
                    List<SqlParameter> o_SQLParamList = new List<SqlParameter>();
                    o_SQLParamList = SqlHelper.Set_SQL_Parameters(a_strParamName, a_strParamValue);

                    // The employee's login record comes back as one value. A null result ends the
                    // request with "Invalid SessionId or EmployeeId.".
                    object strSessionDate = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", o_SQLParamList.ToArray());
                    if (strSessionDate != null)
                    {
                        // The stored value is split on '|'. Its first two parts are trimmed,
                        // joined with '|' and hashed with SHA-256 into 64 lowercase hex
                        // characters, and any further parts are ignored (e.g. "17|abc|x" hashes
                        // "17|abc"). A DBNull result becomes "" here, and a value without '|'
                        // leaves one element, so sessiondate[1] throws and the reply is an error.
                        String[] sessiondate = Convert.ToString(strSessionDate).Split('|'); string strSesstionId = Helper.Generate_N_Validate_Session(sessiondate[0], sessiondate[1]);
                        // The sent SessionId matches only if it is that exact hex text. The
                        // compare is ordinal and case-sensitive, so an uppercase copy of the same
                        // hash is rejected.
                        if (strSesstionId == strSessionId)
                        {
                            // The employee record is read through Helper's own Web.config
                            // connection string (accolades_db_connection), not through connString
                            // as the other calls are. No table or no row ends with the Business
                            // Manager error below.
                            DataSet EmpDS = Helper.Get_Employee_Designation_By_EmployeeId(Convert.ToInt64(strEmployeeId.Trim()));
                            if (EmpDS != null && EmpDS.Tables.Count > 0)
                            {
                                if (EmpDS.Tables[0].Rows.Count > 0)
                                {
                                    string strBM = Convert.ToString(EmpDS.Tables[0].Rows[0]["EmployeeCode"]);
                                    int DesignationId = Convert.ToInt32(EmpDS.Tables[0].Rows[0]["DesignationId"]);

                                        //month wise bm calls
                                        if (Year > 0 && Month > 0)
                                        {
                                            // DaysInMonth throws for a month above 12, which
                                            // becomes the error reply. Otherwise it gives the
                                            // length passed as @days: iMonth 4 gives 30 in any
                                            // year, and iMonth 2 gives 28 or 29.
                                            int days = DateTime.DaysInMonth(Year, Month);

                                            string[] a_strParamName1 = new string[] { "@EmployeeId", "@Year", "@Month", "@days" };
                                            object[] a_strParamValue1 = new object[] { strEmployeeId, Year, Month, days };
                                            List<SqlParameter> o_SQLParamList1 = new List<SqlParameter>();
                                            o_SQLParamList1 = SqlHelper.Set_SQL_Parameters(a_strParamName1, a_strParamValue1);

                                            // Tables[0] must exist, with VisitDate and TotalBM per
                                            // row. When it has rows, Tables[1] (VisitDate,
                                            // TotalMeetingFinished) and Tables[2] (VisitDate,
                                            // TotalMeetingPending) must exist too, or the indexing
                                            // below throws and the reply becomes an error.
                                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Get_BM_Calls_Statictics", o_SQLParamList1.ToArray());

                                            // dt1 merges the three result tables into one row per
                                            // Tables[0] row. Its columns are added without a type,
                                            // so they are string columns and every value is stored
                                            // as text.
                                            DataTable dt1 = new DataTable();
                                            dt1.Columns.Add("VisitDate");
                                            dt1.Columns.Add("TotalBM");
                                            dt1.Columns.Add("TotalMeetingFinished");
                                            dt1.Columns.Add("TotalMeetingPending");

                                            if (ds.Tables[0].Rows.Count > 0)
                                            {
                                                foreach (DataRow dr in ds.Tables[0].Rows)
                                                {
                                                    DataRow ur = dt1.NewRow();

                                                    // The date is turned to text and parsed back with
                                                    // the current culture, and only its day of the month
                                                    // is kept. So a visit on the 5th gives VisitDate
                                                    // "5", and the month and year are dropped.
                                                    ur["VisitDate"] = Convert.ToDateTime(dr["VisitDate"].ToString()).Day;
                                                    ur["TotalBM"] = dr["TotalBM"].ToString();

                                                    // Finished and pending counts are joined to the day
                                                    // by comparing the VisitDate texts as they came from
                                                    // the database, so the three tables must format
                                                    // their dates identically. If several rows match,
                                                    // the last one wins. If none matches, the column
                                                    // stays DBNull and later becomes an empty string.
                                                    foreach (DataRow dr1 in ds.Tables[1].Rows)
                                                    {
                                                        if (dr["VisitDate"].ToString() == dr1["VisitDate"].ToString())
                                                        {
                                                            ur["TotalMeetingFinished"] = dr1["TotalMeetingFinished"].ToString();
                                                        }
                                                    }


                                                    foreach (DataRow dr1 in ds.Tables[2].Rows)
                                                    {
                                                        if (dr["VisitDate"].ToString() == dr1["VisitDate"].ToString())
                                                        {
                                                            ur["TotalMeetingPending"] = dr1["TotalMeetingPending"].ToString();
                                                        }
                                                    }


                                                    dt1.Rows.Add(ur);


                                                }

                                              

                                            }

                                            // Each merged row becomes four strings. With no rows
                                            // in Tables[0], responseData is empty and the reply is
                                            // still success.
                                            foreach (DataRow dr in dt1.Rows)
                                            {
                                                returnStatus = new Dictionary<string, object>();
                                                returnStatus.Add("VisitDate", dr["VisitDate"].ToString());
                                                returnStatus.Add("TotalBM", dr["TotalBM"].ToString());
                                                returnStatus.Add("TotalMeetingFinished", dr["TotalMeetingFinished"].ToString());
                                                returnStatus.Add("TotalMeetingPending", dr["TotalMeetingPending"].ToString());
                                                returnMessage.Add(returnStatus);
                                            }
                                            // The success reply is a list holding one object, e.g.
                                            // [{"responseData":[{"VisitDate":"5","TotalBM":"3",...}],"Status":"success"}].
                                            responsedata = new Dictionary<string, object>();
                                            responsedata.Add("responseData", returnMessage);
                                            responsedata.Add("Status", "success");
                                            lstresponse.Add(responsedata);
                                            strMessage = js.Serialize(lstresponse);
                                            strMessage = strMessage.Replace(@"\u0026", "&");
                                        }
                                        else if (Month == 0 && Year > 0)
                                        {
                                            // Yearly mode is chosen only when iMonth is exactly 0.
                                            // A positive year with a negative month, or any month
                                            // with a year of 0 or below, goes to the generic
                                            // error.
                                            string[] a_strParamName1 = new string[] { "@EmployeeId", "@Year" };
                                            object[] a_strParamValue1 = new object[] { strEmployeeId, Year };
                                            List<SqlParameter> o_SQLParamList1 = new List<SqlParameter>();
                                            o_SQLParamList1 = SqlHelper.Set_SQL_Parameters(a_strParamName1, a_strParamValue1);

                                            // Only Tables[0] of this procedure is read, with
                                            // MonthName and TotalBM per row.
                                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Get_BM_Calls_Statictics_year", o_SQLParamList1.ToArray());

                                            if (ds.Tables[0].Rows.Count > 0)
                                            {
                                                string[] monthName = { "Jan", "Feb", "Mar", "Apr", "May",
                                                    "Jun", "Jul", "Aug", "Sep", "Oct",
                                                    "Nov", "Dec" };
                                                foreach (DataRow dr in ds.Tables[0].Rows)
                                                {
                                                    // MonthName must hold a whole number, because the
                                                    // conversion throws for anything else. The reply's
                                                    // MonthName is that number's text, so 3 gives "3".
                                                    var monthIndex = Convert.ToInt32(dr["MonthName"]);
                                                    returnStatus = new Dictionary<string, object>();
                                                    returnStatus.Add("MonthName", dr["MonthName"].ToString());
                                                    returnStatus.Add("TotalBM", dr["TotalBM"].ToString());
                                                    returnMessage.Add(returnStatus);
                                                }

                                            }


                                            // Yearly results are wrapped the same way as monthly
                                            // ones. An empty Tables[0] still gives success with an
                                            // empty responseData.
                                            responsedata = new Dictionary<string, object>();
                                            responsedata.Add("responseData", returnMessage);
                                            responsedata.Add("Status", "success");
                                            lstresponse.Add(responsedata);
                                            strMessage = js.Serialize(lstresponse);
                                            strMessage = strMessage.Replace(@"\u0026", "&");


                                        }
                                        else
                                        {
                                            throw new Exception("Something went wrong, please contact to administrator");
                                        }
                                }
                                else
                                {
                                    throw new Exception("Check Employee Status and Designation Status Or there's no Business Manager with EmployeeId = " + strEmployeeId);
                                }
                            }
                            else
                            {
                                throw new Exception("Check Employee Status and Designation Status Or there's no Business Manager with EmployeeId = " + strEmployeeId);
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
                // Every thrown message, including the validation and session texts above, becomes
                // StatusMsg. The error reply is a bare list without the responseData wrapper, and
                // it follows any entries returnMessage already held when the failure struck, e.g.
                // month rows added before an unparsable MonthName.
                returnStatus = new Dictionary<string, object>();
                returnStatus.Add("Status", "error");
                returnStatus.Add("StatusMsg", ex.Message.ToString());
                returnMessage.Add(returnStatus);
                strMessage = js.Serialize(returnMessage);

            }
            return strMessage.Replace("u0026", "&");
        }
        /// <summary>
        /// Returns one page of business partners for the caller's own EmployeeId, filtered by
        /// BusinessPartnerId, PreferedDay, IsApprovedStatus and CustomerTypeId. An empty page is an
        /// error reply ("No Records Found."), not an empty success.
        /// </summary>
        public string BusinessPartner_Get_List_Filter_v2(string requestData)
        {
            string strMessage = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> returnMessage = new List<Dictionary<string, object>>();
            Dictionary<string, object> returnStatus;
            List<Dictionary<string, object>> lstresponse = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> responsedata;
                DataSet payload = Helper.convertJsonStringToDataSet(requestData);
                if (payload.Tables[0].Rows.Count > 0)
                {
                    DataTable payloadDS = payload.Tables[0];
                    if (!payloadDS.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!payloadDS.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!payloadDS.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!payloadDS.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!payloadDS.Columns.Contains("PageIndex")) throw new Exception("PageIndex Missing");
                    if (!payloadDS.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");
                    if (!payloadDS.Columns.Contains("IsApprovedStatus")) throw new Exception("IsApprovedStatus Missing");
                    if (!payloadDS.Columns.Contains("PreferedDay")) throw new Exception("PreferedDay Missing");

                    // BusinessPartnerId is kept as text here and converted to a 64-bit number only
                    // in the list call, so a non-numeric value fails there, after the session
                    // check.
                    string strEmployeeId = Convert.ToString(payloadDS.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(payloadDS.Rows[0]["SessionId"]);
                    string strBusinessPatnerId = Convert.ToString(payloadDS.Rows[0]["BusinessPartnerId"]);

                    string[] a_strParamName = new string[] { "@EmployeeId" };
                    object[] a_strParamValue = new object[] { strEmployeeId };
                    List<SqlParameter> o_SQLParamList = new List<SqlParameter>();
                    o_SQLParamList = SqlHelper.Set_SQL_Parameters(a_strParamName, a_strParamValue);

                    // This is the same session check as in Get_BM_Calls_Statictics: the two stored
                    // parts, hashed, must equal the sent SessionId exactly.
                    object strSessionDate = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", o_SQLParamList.ToArray());
                    if (strSessionDate != null)
                    {
                        String[] sessiondate = Convert.ToString(strSessionDate).Split('|'); string strSesstionId = Helper.Generate_N_Validate_Session(sessiondate[0], sessiondate[1]);
                        if (strSesstionId == strSessionId)
                        {
                            // PageIndex is parsed as a 16-bit value, so it must be numeric text
                            // between -32768 and 32767. Larger values throw OverflowException and
                            // empty text throws FormatException; both end as error replies.
                            int intPageIndex = Convert.ToInt16(Convert.ToString(payloadDS.Rows[0]["PageIndex"]));
                            // The page size is fixed at 25 and the name filter is always empty, so
                            // neither can be set from the request.
                            int intRowPerPage = 25;
                            string strBusinessPartnerName = "";
                            string strPreferedDay = Convert.ToString(payloadDS.Rows[0]["PreferedDay"]);

                            // IsApprovedStatus and CustomerTypeId must be numeric text. A JSON
                            // true arrives as "True" and makes Convert.ToInt32 throw.
                            int intApproveStatus = Convert.ToInt32(payloadDS.Rows[0]["IsApprovedStatus"]);
                            int intCustomerTypeId = Convert.ToInt32(payloadDS.Rows[0]["CustomerTypeId"]);

                            // The values go to the procedure without names, so their position
                            // pairs them with its parameters: partner id, employee id, page index,
                            // page size, name, preferred day, approval status, customer type.
                            // Reordering them here changes what the query receives.
                            DataSet listds = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_Filter_New", Convert.ToInt64(strBusinessPatnerId), Convert.ToInt64(strEmployeeId), intPageIndex, intRowPerPage, strBusinessPartnerName, strPreferedDay, intApproveStatus, intCustomerTypeId);
                            // A missing table and an empty one are both treated as no records.
                            if (listds.Tables.Count > 0 && listds.Tables[0].Rows.Count > 0)
                            {
                                // RecordCount is read on every row and the last row's value is
                                // kept, so TotalRecords is the count carried by the page's last
                                // row. For example, RecordCount 60 on a 25-row page gives "60".
                                long totalRows = 0;
                                foreach (DataRow dr in listds.Tables[0].Rows)
                                {
                                    returnStatus = new Dictionary<string, object>();
                                    foreach (DataColumn dc in listds.Tables[0].Columns)
                                    {
                                        // Only the listed columns reach the reply, under their own
                                        // names, and any other column is dropped. BusinessName,
                                        // StateName and CityName are turned to text (DBNull
                                        // becomes ""), while the rest keep their own type, so a
                                        // numeric id stays a JSON number. A DBNull RecordCount
                                        // makes Convert.ToInt64 throw, and the whole reply becomes
                                        // an error.
                                        if (Convert.ToString(dc.ColumnName) == "RecordCount") totalRows = Convert.ToInt64(dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "Code") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "FirstName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "LastName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BusinessName") returnStatus.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        else if (Convert.ToString(dc.ColumnName) == "EmailId") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "StateName") returnStatus.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        else if (Convert.ToString(dc.ColumnName) == "CityName") returnStatus.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        else if (Convert.ToString(dc.ColumnName) == "Landmark") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "AreaName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "Phone1") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "IsApproved") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BestDaytoVisit") returnStatus.Add(dc.ColumnName, dr[dc]);

                                    }

                                    returnMessage.Add(returnStatus);
                                }
                                // Unlike the statistics reply, this wrapper also carries
                                // TotalRecords for paging.
                                responsedata = new Dictionary<string, object>();
                                responsedata.Add("responseData", returnMessage);
                                responsedata.Add("Status", "success");
                                responsedata.Add("TotalRecords", totalRows.ToString());
                                lstresponse.Add(responsedata);
                                strMessage = js.Serialize(lstresponse);
                                strMessage = strMessage.Replace(@"\u0026", "&");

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
                returnStatus = new Dictionary<string, object>();
                returnStatus.Add("Status", "error");
                returnStatus.Add("StatusMsg", ex.Message.ToString());
                returnMessage.Add(returnStatus);
                strMessage = js.Serialize(returnMessage);

            }
            return strMessage.Replace("u0026", "&");
        }
        /// <summary>
        /// Works like BusinessPartner_Get_List_Filter_v2, except that the caller (EmployeeId)
        /// authenticates while the list is fetched for the employee sent as BMEmployeeId, through
        /// its own _RM procedure.
        /// </summary>
        public string BusinessPartner_Get_List_Filter_v2_RM(string requestData)
        {
            string strMessage = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> returnMessage = new List<Dictionary<string, object>>();
            Dictionary<string, object> returnStatus;
            List<Dictionary<string, object>> lstresponse = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> responsedata;
                DataSet payload = Helper.convertJsonStringToDataSet(requestData);
                if (payload.Tables[0].Rows.Count > 0)
                {
                    DataTable payloadDS = payload.Tables[0];
                    if (!payloadDS.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // BMEmployeeId is required on top of the fields of the non-RM operation.
                    if (!payloadDS.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!payloadDS.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!payloadDS.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!payloadDS.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!payloadDS.Columns.Contains("PageIndex")) throw new Exception("PageIndex Missing");
                    if (!payloadDS.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");
                    if (!payloadDS.Columns.Contains("IsApprovedStatus")) throw new Exception("IsApprovedStatus Missing");
                    if (!payloadDS.Columns.Contains("PreferedDay")) throw new Exception("PreferedDay Missing");

                    string strEmployeeId = Convert.ToString(payloadDS.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(payloadDS.Rows[0]["SessionId"]);
                    string strBusinessPatnerId = Convert.ToString(payloadDS.Rows[0]["BusinessPartnerId"]);

                    string[] a_strParamName = new string[] { "@EmployeeId" };
                    object[] a_strParamValue = new object[] { strEmployeeId };
                    List<SqlParameter> o_SQLParamList = new List<SqlParameter>();
                    o_SQLParamList = SqlHelper.Set_SQL_Parameters(a_strParamName, a_strParamValue);

                    object strSessionDate = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", o_SQLParamList.ToArray());
                    if (strSessionDate != null)
                    {
                        String[] sessiondate = Convert.ToString(strSessionDate).Split('|'); string strSesstionId = Helper.Generate_N_Validate_Session(sessiondate[0], sessiondate[1]);
                        if (strSesstionId == strSessionId)
                        {
                            int intPageIndex = Convert.ToInt16(Convert.ToString(payloadDS.Rows[0]["PageIndex"]));
                            int intRowPerPage = 25;
                            string strBusinessPartnerName = "";
                            string strPreferedDay = Convert.ToString(payloadDS.Rows[0]["PreferedDay"]);

                            int intApproveStatus = Convert.ToInt32(payloadDS.Rows[0]["IsApprovedStatus"]);
                            int intCustomerTypeId = Convert.ToInt32(payloadDS.Rows[0]["CustomerTypeId"]);

                            // BMEmployeeId must be numeric text. It is converted before the
                            // hierarchy check, so a malformed value fails with a conversion
                            // message rather than "Invalid BMEmployeeId.".
                            long bmEmployeeId = Convert.ToInt64(payloadDS.Rows[0]["BMEmployeeId"]);
                            // The caller's id and the requested id go to IsUnderEmployee. A false
                            // answer ends the request before any list query runs.
                            if (!IsUnderEmployee(Convert.ToInt64(strEmployeeId), bmEmployeeId)) throw new Exception("Invalid BMEmployeeId.");

                            // The procedure receives bmEmployeeId in the employee position, not
                            // the caller's id. The other values and their order match the non-RM
                            // call.
                            DataSet listds = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_Filter_New_RM", Convert.ToInt64(strBusinessPatnerId), Convert.ToInt64(bmEmployeeId), intPageIndex, intRowPerPage, strBusinessPartnerName, strPreferedDay, intApproveStatus, intCustomerTypeId);
                            if (listds.Tables.Count > 0 && listds.Tables[0].Rows.Count > 0)
                            {
                                long totalRows = 0;
                                foreach (DataRow dr in listds.Tables[0].Rows)
                                {
                                    returnStatus = new Dictionary<string, object>();
                                    foreach (DataColumn dc in listds.Tables[0].Columns)
                                    {
                                        if (Convert.ToString(dc.ColumnName) == "RecordCount") totalRows = Convert.ToInt64(dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "Code") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "FirstName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "LastName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BusinessName") returnStatus.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        else if (Convert.ToString(dc.ColumnName) == "EmailId") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "StateName") returnStatus.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        else if (Convert.ToString(dc.ColumnName) == "CityName") returnStatus.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        else if (Convert.ToString(dc.ColumnName) == "Landmark") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "AreaName") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "Phone1") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "IsApproved") returnStatus.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BestDaytoVisit") returnStatus.Add(dc.ColumnName, dr[dc]);

                                    }

                                    returnMessage.Add(returnStatus);
                                }
                                responsedata = new Dictionary<string, object>();
                                responsedata.Add("responseData", returnMessage);
                                responsedata.Add("Status", "success");
                                responsedata.Add("TotalRecords", totalRows.ToString());
                                lstresponse.Add(responsedata);
                                strMessage = js.Serialize(lstresponse);
                                strMessage = strMessage.Replace(@"\u0026", "&");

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
                returnStatus = new Dictionary<string, object>();
                returnStatus.Add("Status", "error");
                returnStatus.Add("StatusMsg", ex.Message.ToString());
                returnMessage.Add(returnStatus);
                strMessage = js.Serialize(returnMessage);

            }
            return strMessage.Replace("u0026", "&");
        }
        /// <summary>
        /// Passes the tour plan's id, name and date, with the caller's id, to
        /// TourPlan_CheckDuplicate_v2. The reply is success only when that call returns 0 or less;
        /// a positive result gives an error reply with StatusMsg "failure".
        /// </summary>
        public string TourPlan_CheckDuplicate_By_Date_v2(string requestData)
        {
            string strMessage = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> returnMessage = new List<Dictionary<string, object>>();
            Dictionary<string, object> returnStatus;
            List<Dictionary<string, object>> lstresponse = new List<Dictionary<string, object>>();

            try
            {

                DataSet payload = Helper.convertJsonStringToDataSet(requestData);
                if (payload.Tables[0].Rows.Count > 0)
                {
                    DataTable payloadDS = payload.Tables[0];
                    if (!payloadDS.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!payloadDS.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!payloadDS.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!payloadDS.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!payloadDS.Columns.Contains("TourPlanName")) throw new Exception("TourPlanName Missing");
                    if (!payloadDS.Columns.Contains("TourPlanDate")) throw new Exception("TourPlanDate Missing");


                    string strEmployeeId = Convert.ToString(payloadDS.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(payloadDS.Rows[0]["SessionId"]);

                    string[] a_strParamName = new string[] { "@EmployeeId" };
                    object[] a_strParamValue = new object[] { strEmployeeId };
                    List<SqlParameter> o_SQLParamList = new List<SqlParameter>();
                    o_SQLParamList = SqlHelper.Set_SQL_Parameters(a_strParamName, a_strParamValue);

                    object strSessionDate = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", o_SQLParamList.ToArray());
                    if (strSessionDate != null)
                    {
                        String[] sessiondate = Convert.ToString(strSessionDate).Split('|'); string strSesstionId = Helper.Generate_N_Validate_Session(sessiondate[0], sessiondate[1]);
                        if (strSesstionId == strSessionId)
                        {
                            long EmployeeId = Convert.ToInt64(strEmployeeId);

                            long TourPlanId = Convert.ToInt64(payloadDS.Rows[0]["TourPlanId"]);
                            string TourPlanName = Convert.ToString(payloadDS.Rows[0]["TourPlanName"]);
                            // Dates reach the payload as the exact text sent, because
                            // Helper.convertJsonStringToDataSet turns off the JSON reader's date
                            // parsing.
                            string TourPlanDate = Convert.ToString(payloadDS.Rows[0]["TourPlanDate"]);
                            // The date must be a two-digit day, a two-digit month and a four-digit
                            // year, separated by '/'. A single-digit day without its leading zero,
                            // or '-' as the separator, throws FormatException, and the reply is an
                            // error.
                            DateTime dtTourPlanDate = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                            // The fourth argument is always passed as an empty string.
                            Int64 intReturn = TourPlan_CheckDuplicate_v2(TourPlanId, TourPlanName, EmployeeId, "", dtTourPlanDate);
                            if (intReturn <= 0)
                            {
                                // Success and error here share one flat shape, a list of one
                                // object with Status and StatusMsg, with no responseData wrapper.
                                returnStatus = new Dictionary<string, object>();
                                returnStatus.Add("Status", "success");
                                returnStatus.Add("StatusMsg", "success");
                                returnMessage.Add(returnStatus);
                                strMessage = js.Serialize(returnMessage);
                            }
                            else throw new Exception("failure");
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
                returnStatus = new Dictionary<string, object>();
                returnStatus.Add("Status", "error");
                returnStatus.Add("StatusMsg", ex.Message.ToString());
                returnMessage.Add(returnStatus);
                strMessage = js.Serialize(returnMessage);

            }
            return strMessage;
        }
    }
}
