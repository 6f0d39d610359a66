/*
 * Serves mobile-app requests for a manager's one-day visit statistics, a field-visit partner
 * search, scheme lists and scheme product details, each returned as a JSON string. Every public
 * endpoint follows the same path: the JSON request is turned into a DataSet, and required columns
 * in its first table are checked. A login lookup then returns a pipe-separated value whose two
 * leading parts go through Helper.Generate_N_Validate_Session, and the data stored procedure runs
 * only when that result equals the client's SessionId. Rows are copied into dictionaries, wrapped
 * as a one-element array with Status "success", and serialized with JavaScriptSerializer. Any
 * exception is caught and returned as an array holding one Status "error" object whose StatusMsg
 * is the exception message. The endpoints share the class's connString, and the scheme endpoints
 * also use sDomainName to build image URLs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel.Activation;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region :: Get_1_Days_TourVisit_Statistics_By_ZM_4_BM Start ::
        /// <summary>
        /// Builds one entry per employee row returned for the server's current day, month and year,
        /// adding an Attendance code and order totals to each. For every row it can run up to four
        /// more queries (leave list, holiday count, dated leave check, attendance count), so the
        /// cost grows with the number of rows.
        /// </summary>
        public string Get_1_Days_TourVisit_Statistics_By_ZM_4_BM(string requestData)
        {
            string JSONString = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> LstDic = new List<Dictionary<string, object>>();
            Dictionary<string, object> dic;
            // RowDic wraps the success payload, so the response is an array holding one object
            // that carries responseData and Status.
            List<Dictionary<string, object>> RowDic = new List<Dictionary<string, object>>();
            Dictionary<string, object> RowsDic;

            try
            {
                // An input that converts to a DataSet with no tables makes Tables[0] throw; the
                // catch below turns that into an error response, as with the explicit checks.
                DataSet dsInput = Helper.convertJsonStringToDataSet(requestData);
                if (dsInput.Tables[0].Rows.Count > 0)
                {
                    DataTable dtDetails = dsInput.Tables[0];
                    // The column checks run before any database call, so a missing field returns
                    // its own message without reaching the login lookup. DeviceID must be present,
                    // although this method never reads its value.
                    if (!dtDetails.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    // DataColumnCollection lookups fall back to a case-insensitive match, so the
                    // check for "SessionID" and the read of "SessionId" below refer to the same
                    // column.
                    if (!dtDetails.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtDetails.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    // Only the first row of the input table is read; any extra rows are ignored.
                    string empId = Convert.ToString(dtDetails.Rows[0]["EmployeeId"]);
                    string sessionid = Convert.ToString(dtDetails.Rows[0]["SessionId"]);

                    string[] paramsName = { "@EmployeeId" };
                    object[] Values = { empId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramsName, Values);

                    // The lookup returns a single value; a null result means no login row matched
                    // this EmployeeId, which leads to the error branch.
                    object object_CheckLogin = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());

                    if (object_CheckLogin != null)
                    {
                        // The value needs at least one '|'; its first two parts feed the session
                        // helper. A value without the separator makes value[1] throw, and that
                        // surfaces as an error response.
                        string[] value = Convert.ToString(object_CheckLogin).Split('|');
                        string strSessionId = Helper.Generate_N_Validate_Session(value[0], value[1]);
                        // This is ordinal string equality, so the client's SessionId must match
                        // the helper's result exactly, including case.
                        if (strSessionId == sessionid)
                        {
                            // Day, month and year are passed as separate integers taken from the
                            // server's local date, so the statistics are for the server's today
                            // rather than the client's.
                            DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, "TourVisitEmployeeBusinessPartnerCount_1Days_By_ZM_4_BM", Convert.ToInt64(empId), DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year);

                            if (dsEmployee.Tables.Count > 0 && dsEmployee.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsEmployee.Tables[0].Rows)
                                {
                                    dic = new Dictionary<string, object>();

                                    dic.Add("RowNumber", row["Rownumber"].ToString());
                                    dic.Add("TotalBP", row["TotalBP"].ToString());
                                    dic.Add("VisitBP", row["VisitBP"].ToString());
                                    dic.Add("sDay", row["iDay"].ToString());
                                    dic.Add("sMonth", row["iMonth"].ToString());
                                    dic.Add("sYear", row["iYear"].ToString());
                                    dic.Add("EmployeeId", row["EmployeeId"].ToString());

                                    // Single-digit day and month are padded to two digits to build
                                    // a dd-MM-yyyy string; for iDay 7 and iMonth 9 this gives
                                    // "07-09-" followed by the year.
                                    string Day = row["iDay"].ToString().Length == 1 ? "0" + row["iDay"].ToString() : row["iDay"].ToString();
                                    string Month = row["iMonth"].ToString().Length == 1 ? "0" + row["iMonth"].ToString() : row["iMonth"].ToString();
                                    string dtCur = Day + "-" + Month + "-" + row["iYear"].ToString();
                                    DataSet dsLeaveDetails = SqlHelper.ExecuteDataset(connString, "EmployeeLeave_Details_Get_By_EmployeeId", Convert.ToInt64(row["EmployeeId"].ToString()));
                                    // The filter compares StartDate with the padded dd-MM-yyyy
                                    // text. Its result only decides whether the leave rows are
                                    // scanned below.
                                    DataRow[] drLeaveRow = dsLeaveDetails.Tables[0].Select("StartDate='" + dtCur + "'");

                                    // The holiday query receives the padded day and month strings
                                    // and the year as text, not integers.
                                    object objHoliday = SqlHelper.ExecuteScalar(connString, "Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise", Convert.ToInt64(row["EmployeeId"].ToString()),
                                                                            Day, Month, row["iYear"].ToString());
                                    // A DBNull result counts as no holiday, and any count above
                                    // zero marks one; for example, 1 gives true and 0 gives false.
                                    bool IsHoliday = objHoliday == System.DBNull.Value ? false : Convert.ToInt32(objHoliday) > 0;


                                    // Holidays take priority: when IsHoliday is true, neither
                                    // leave nor attendance is queried for this row.
                                    if (IsHoliday)
                                    {
                                        DateTime dt = new DateTime(Convert.ToInt32(row["iYear"].ToString()), Convert.ToInt32(row["iMonth"].ToString()), Convert.ToInt32(row["iDay"].ToString()));
                                        // The "ddd" format uses the current culture's abbreviated
                                        // day names, so the match with "Sun" depends on that
                                        // culture.
                                        string sWeekDay = dt.ToString("ddd");
                                        if (sWeekDay == "Sun")
                                        {
                                            dic.Add("Attendance", "WO");
                                        }
                                        else
                                        {
                                            dic.Add("Attendance", "H");
                                        }

                                    }
                                    else
                                    {
                                        // IsAdded records whether an Attendance code has been set,
                                        // so the later checks are skipped once a code is chosen.
                                        bool IsAdded = false;
                                        // drLeaveRow only gates the scan; its rows are not read.
                                        if (drLeaveRow.Count() > 0)
                                        {
                                            // Every leave row is scanned, not just the filtered
                                            // ones. Each parsed StartDate's day, month and year
                                            // are compared as unpadded strings with the row's
                                            // iDay, iMonth and iYear; for example, a StartDate on
                                            // day 7 gives "7", which matches iDay "7".
                                            foreach (DataRow dr in dsLeaveDetails.Tables[0].Rows)
                                            {
                                                // A StartDate that cannot be parsed throws inside
                                                // this try, and that leave row is skipped without
                                                // ending the scan.
                                                try
                                                {
                                                    if (Convert.ToDateTime(dr["StartDate"].ToString()).Day.ToString() == row["iDay"].ToString()
                                                        && Convert.ToDateTime(dr["StartDate"].ToString()).Month.ToString() == row["iMonth"].ToString()
                                                        && Convert.ToDateTime(dr["StartDate"].ToString()).Year.ToString() == row["iYear"].ToString())
                                                    {
                                                        dic.Add("Attendance", "L");
                                                        IsAdded = true;
                                                    }
                                                }
                                                catch (Exception excText)
                                                {

                                                }

                                            }

                                        }

                                        // This second leave check takes the employee id and the
                                        // dd-MM-yyyy string. Because && stops early, the query
                                        // runs only when the scan above set nothing, and any
                                        // nonzero result marks the day as leave.
                                        if (!IsAdded && Convert.ToInt16(SqlHelper.ExecuteScalar(connString, "EmployeeLeave_Details_Get_By_EmployeeId_V1", Convert.ToInt64(row["EmployeeId"].ToString()), dtCur)) != 0)
                                        {
                                            dic.Add("Attendance", "L");
                                            IsAdded = true;
                                        }
                                        if (!IsAdded)
                                        {
                                            int iDay = Convert.ToInt32(row["iDay"]);
                                            int iMonth = Convert.ToInt32(row["iMonth"]);
                                            int iYear = Convert.ToInt32(row["iYear"]);

                                            object objAtt = null;

                                            // Days with no holiday and no leave fall through to
                                            // here, where the attendance count for that date
                                            // decides between present and absent.
                                            objAtt = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", iDay, iMonth, iYear, Convert.ToInt64(row["EmployeeId"].ToString()));
                                            // DBNull, null or a zero count gives "A", and any
                                            // other number gives "P" (for example, 2 gives "P").
                                            // The value must fit an Int16, or the conversion
                                            // throws.
                                            string sStatus = Convert.ToString(objAtt == System.DBNull.Value ? "A" : (objAtt == null) ? "A" :
                                                                        Convert.ToInt16(objAtt.ToString()) == 0 ? "A" : "P");


                                            dic.Add("Attendance", sStatus);
                                        }

                                    }
                                    // Name, code and order fields are added after Attendance for
                                    // every row, whichever branch chose the code.
                                    dic.Add("EmployeeName", row["EmpName"].ToString());
                                    dic.Add("EmployeeCode", row["EmployeeCode"].ToString());
                                    // A null or empty order count or order value is sent as "0",
                                    // so the client always receives a numeric string.
                                    dic.Add("OrderCnt", string.IsNullOrEmpty(Convert.ToString(row["OrderCnt"])) ? "0" : Convert.ToString(row["OrderCnt"]));
                                    dic.Add("OrderValue", string.IsNullOrEmpty(Convert.ToString(row["OrderValue"])) ? "0" : Convert.ToString(row["OrderValue"]));
                                    LstDic.Add(dic);

                                }

                                if (LstDic.Count > 0)
                                {
                                    RowsDic = new Dictionary<string, object>();
                                    RowsDic.Add("responseData", LstDic);
                                    RowsDic.Add("Status", "success");
                                    RowDic.Add(RowsDic);
                                    JSONString = serializer.Serialize(RowDic);
                                    JSONString = JSONString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                                else
                                {
                                    RowsDic = new Dictionary<string, object>();
                                    RowsDic.Add("Status", "error");
                                    RowsDic.Add("StatusMsg", "No Recored Found.");
                                    RowDic.Add(RowsDic);
                                    JSONString = serializer.Serialize(RowDic);
                                    JSONString = JSONString.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }

                            }
                            else
                            {
                                // An empty statistics result becomes an error response rather than
                                // an empty success list.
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
                    // When the first input table has no rows, the raw request text itself is
                    // returned as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                // The error response is a flat array holding one object, unlike the success
                // response, where the data sits under responseData.
                dic = new Dictionary<string, object>();
                dic.Add("Status", "error");
                dic.Add("StatusMsg", e.Message.ToString());
                LstDic.Add(dic);
                JSONString = serializer.Serialize(LstDic);

            }

            // This final replace runs on whichever string was built, success or error.
            return JSONString.Replace("u0026", "&");
        }
        #endregion :: Get_1_Days_TourVisit_Statistics_By_ZM_4_BM END ::

        #region :: BusinessPartner_Get_List_4_FieldVisit_By_RMZM Start ::
        /// <summary>
        /// Returns partners from the employee's search that are not already listed in the caller's
        /// BusinessPartnerList table, so the client is offered only partners it has not yet picked.
        /// </summary>
        public string BusinessPartner_Get_List_4_FieldVisit_By_RMZM(string requestData)
        {
            string JSONString = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> LstDic = new List<Dictionary<string, object>>();
            Dictionary<string, object> dic;
            List<Dictionary<string, object>> RowDic = new List<Dictionary<string, object>>();
            Dictionary<string, object> RowsDic;

            try
            {
                DataSet dsInput = Helper.convertJsonStringToDataSet(requestData);
                if (dsInput.Tables[0].Rows.Count > 0)
                {
                    // The partner list is looked up by table name, separately from the first
                    // table, which carries the login fields.
                    DataTable dtBusinessList = dsInput.Tables["BusinessPartnerList"];
                    DataTable dtDetails = dsInput.Tables[0];
                    if (!dtDetails.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtDetails.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtDetails.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dtDetails.Columns.Contains("SearchText"))
                        throw new Exception("SearchText Missing");
                    // This check runs after the login-field checks, so a request missing both
                    // reports the login field first.
                    if (!dtBusinessList.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing in Business Partner List");



                    string empId = Convert.ToString(dtDetails.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtDetails.Rows[0]["SessionId"]);


                    string businessString = "";
                    string[] paramsName = { "@EmployeeId" };
                    object[] Values = { empId };
                    long TotalRecords = 0;

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramsName, Values);

                    object object_CheckLogin = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());

                    if (object_CheckLogin != null)
                    {
                        string[] value = Convert.ToString(object_CheckLogin).Split('|');
                        string strSessionId = Helper.Generate_N_Validate_Session(value[0], value[1]);
                        if (strSessionId == sessionId)
                        {
                            // The listed ids are joined with commas and then split again, giving
                            // an array for the Contains test; ids 4 and 9 give "4,9" and then
                            // {"4", "9"}. An empty list yields {""}, so no partner is excluded.
                            foreach (DataRow row in dtBusinessList.Rows)
                            {
                                businessString = businessString.Length == 0 ? Convert.ToString(row["BusinessPartnerId"]) : businessString + "," + Convert.ToString(row["BusinessPartnerId"]);
                            }
                            // SearchText is passed to the procedure unchanged, and filtering by it
                            // happens in the database.
                            string searchText = Convert.ToString(dtDetails.Rows[0]["SearchText"]);
                            string[] splitBusinessIds = businessString.Split(',');

                            DataSet dsStockistList = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_4_FieldVisit_By_RMZM",
                                                                            Convert.ToInt64(empId), searchText);
                            if (dsStockistList.Tables.Count > 0 && dsStockistList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsStockistList.Tables[0].Rows)
                                {
                                    // Ids are compared as strings, so "9" and "09" count as
                                    // different values.
                                    if (!splitBusinessIds.Contains(Convert.ToString(row["BusinessPartnerId"])))
                                    {
                                        dic = new Dictionary<string, object>();
                                        dic.Add("BusinessPartnerId", Convert.ToString(row["BusinessPartnerId"]));
                                        // Only BusinessPartnerId and BusinessName are converted to
                                        // strings here; the other fields keep their database value
                                        // types when serialized.
                                        dic.Add("Code", row["Code"]);
                                        dic.Add("FirstName", row["FirstName"]);
                                        dic.Add("LastName", row["LastName"]);
                                        dic.Add("CustomerTypeName", row["CustomerTypeName"]);
                                        dic.Add("BusinessName", Convert.ToString(row["BusinessName"]));
                                        dic.Add("Phone1", row["Phone1"]);
                                        dic.Add("IsApproved", row["IsApproved"]);
                                        dic.Add("CustomerTypeId", row["CustomerTypeId"]);
                                        LstDic.Add(dic);
                                    }

                                }
                                // Success is returned even when every search row was excluded, in
                                // which case responseData is an empty array.
                                RowsDic = new Dictionary<string, object>();
                                RowsDic.Add("responseData", LstDic);
                                RowsDic.Add("Status", "success");
                                RowsDic.Add("TotalRecords", TotalRecords.ToString());
                                RowDic.Add(RowsDic);
                                JSONString = serializer.Serialize(RowDic);
                                // Only '&' is put back here. Unlike the visit report,
                                // "\u003c" and "\u003e" are left as they are.
                                JSONString = JSONString.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // This is raised only when the search itself returns no rows, not
                                // when all rows are filtered out.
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
            catch (Exception e)
            {
                dic = new Dictionary<string, object>();
                dic.Add("Status", "error");
                dic.Add("StatusMsg", e.Message.ToString());
                LstDic.Add(dic);
                JSONString = serializer.Serialize(LstDic);

            }

            return JSONString.Replace("u0026", "&");
        }

        #endregion :: BusinessPartner_Get_List_4_FieldVisit_By_RMZM END ::
        #region : EmployeeMaster_Get_By_ParentEployeeID_4_API Start :

        /// <summary>
        /// Runs the stored procedure of the same name with the parent employee id and designation
        /// name, and returns its whole DataSet, using the class's connString for the connection.
        /// </summary>
        protected DataSet EmployeeMaster_Get_By_ParentEployeeID_4_API(long ParentEmployeeId, string DesignationName, string connnString)
        {
            DataSet ds1 = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get_By_ParentEployeeID_4_API", ParentEmployeeId, DesignationName);
            return ds1;
        }
        #endregion : EmployeeMaster_Get_By_ParentEployeeID_4_API END :


        #region :: BP_Scheme_List_4_BMRM ZM Start ::
        /// <summary>
        /// Lists schemes for the employee app after the same session check; no input other than the
        /// login fields affects the result.
        /// </summary>
        public string BP_Scheme_List_4_BMRMZM(string requestData)
        {
            string JSONString = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> LstDic = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> LstSchemeProductDic = new List<Dictionary<string, object>>();
            Dictionary<string, object> dic, resultdic;
            List<Dictionary<string, object>> RowDic = new List<Dictionary<string, object>>();

            try
            {
                DataSet dsInput = Helper.convertJsonStringToDataSet(requestData);
                if (dsInput.Tables[0].Rows.Count > 0)
                {
                    DataTable dtDetails = dsInput.Tables[0];
                    if (!dtDetails.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtDetails.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtDetails.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    string employeeId = Convert.ToString(dtDetails.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtDetails.Rows[0]["SessionId"]);
                    string[] paramsName = { "@EmployeeId" };
                    object[] Values = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramsName, Values);

                    object object_CheckLogin = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());

                    if (object_CheckLogin != null)
                    {
                        string[] value = Convert.ToString(object_CheckLogin).Split('|');
                        string strSessionId = Helper.Generate_N_Validate_Session(value[0], value[1]);
                        if (strSessionId == sessionId)
                        {
                            // The scheme procedure takes no parameters, so every authenticated
                            // employee receives the same list.
                            DataSet dsSchemeList = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_4_BMRMZM");
                            if (dsSchemeList.Tables.Count > 0 && dsSchemeList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsSchemeList.Tables[0].Rows)
                                {
                                    resultdic = new Dictionary<string, object>();
                                    // Only the named columns are copied, and any other column in
                                    // the result is dropped; a key appears only if its column
                                    // exists.
                                    foreach (DataColumn dc in dsSchemeList.Tables[0].Columns)
                                    {
                                        // EligibilityCriteriaPrice is renamed to SchemePrice, and
                                        // ValidFrom and ValidTo are formatted as dd/MM/yyyy.
                                        // SchemePhoto becomes sDomainName plus "img/scheme-imgs/"
                                        // plus the trimmed stored name, so " a.jpg " ends in
                                        // "img/scheme-imgs/a.jpg".
                                        if (Convert.ToString(dc.ColumnName) == "SchemeName")
                                            resultdic.Add(dc.ColumnName,row[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "SchemeId")
                                            resultdic.Add("SchemeId", row[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "SchemeDescription")
                                            resultdic.Add(dc.ColumnName, Convert.ToString(row[dc]));
                                        else if (Convert.ToString(dc.ColumnName) == "SchemePhoto")
                                            resultdic.Add(dc.ColumnName, sDomainName + "img/scheme-imgs/" + Convert.ToString(row[dc]).Trim());
                                        else if (Convert.ToString(dc.ColumnName) == "EligibilityCriteriaPrice")
                                            resultdic.Add("SchemePrice", row[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "ValidFrom")
                                            resultdic.Add("ValidFrom", Convert.ToDateTime(row[dc]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(dc.ColumnName) == "ValidTo")
                                            resultdic.Add("ValidTo", Convert.ToDateTime(row[dc]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(dc.ColumnName) == "SchemeTypeId")
                                            resultdic.Add("SchemeTypeId", row[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "SchemeTypeName")
                                            resultdic.Add("SchemeTypeName", Convert.ToString(row[dc]));

                                    }
                                    LstDic.Add(resultdic);
                                }
                                // Unlike the visit report, this success object also carries
                                // StatusMsg.
                                dic = new Dictionary<string, object>();
                                dic.Add("responseData", LstDic);
                                dic.Add("Status", "success");
                                dic.Add("StatusMsg", "success");
                                RowDic.Add(dic);
                                JSONString = serializer.Serialize(RowDic);
                                // Only the ampersand escape is restored here; < and > stay escaped
                                // in the success JSON.
                                JSONString = JSONString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or Business Partner Id.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                resultdic = new Dictionary<string, object>();
                resultdic.Add("Status", "error");
                resultdic.Add("StatusMsg", e.Message.ToString());
                LstDic.Add(resultdic);
                JSONString = serializer.Serialize(LstDic);

            }

            // After the & escapes are restored, any "&amp;" entity in the data is collapsed to a
            // plain &.
            return JSONString.Replace("u0026", "&").Replace("&amp;", "&");
        }

        #endregion :: BP_Scheme_List_4_BMRMZM END ::


        #region :: BP_Scheme_Product_Details_4_BMRMZM Start ::
        /// <summary>
        /// Returns every column of the scheme product result for the employee app, each keyed by
        /// the column's own name.
        /// </summary>
        public string BP_Scheme_Product_Details_4_BMRMZM(string requestData)
        {
            string JSONString = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> LstDic = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> LstSchemeProductDic = new List<Dictionary<string, object>>();
            Dictionary<string, object> dic, resultdic;
            List<Dictionary<string, object>> RowDic = new List<Dictionary<string, object>>();

            try
            {
                DataSet dsInput = Helper.convertJsonStringToDataSet(requestData);
                if (dsInput.Tables[0].Rows.Count > 0)
                {
                    DataTable dtDetails = dsInput.Tables[0];
                    if (!dtDetails.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtDetails.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtDetails.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    string employeeId = Convert.ToString(dtDetails.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtDetails.Rows[0]["SessionId"]);
                    string[] paramsName = { "@EmployeeId" };
                    object[] Values = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramsName, Values);

                    object object_CheckLogin = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());

                    if (object_CheckLogin != null)
                    {
                        string[] value = Convert.ToString(object_CheckLogin).Split('|');
                        string strSessionId = Helper.Generate_N_Validate_Session(value[0], value[1]);
                        if (strSessionId == sessionId)
                        {
                            // The procedure is called without parameters, so the product list does
                            // not depend on the caller.
                            DataSet dsSchemeList = SqlHelper.ExecuteDataset(connString, "Scheme_Product_Details_Get_Retailer");
                            if (dsSchemeList.Tables.Count > 0 && dsSchemeList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsSchemeList.Tables[0].Rows)
                                {
                                    resultdic = new Dictionary<string, object>();
                                    LstSchemeProductDic = new List<Dictionary<string, object>>();
                                    foreach (DataColumn dc in dsSchemeList.Tables[0].Columns)
                                    {
                                        // ProductImageName is trimmed and prefixed with
                                        // sDomainName plus "admin/media/product/", and ValidDate
                                        // becomes dd/MM/yyyy. Every other column is copied, with
                                        // DBNull replaced by an empty string, and a null ValidDate
                                        // also becomes an empty string.
                                        if (dc.ColumnName == "ProductImageName")
                                        {
                                            resultdic.Add(dc.ColumnName, sDomainName+ "admin/media/product/" + Convert.ToString(row["ProductImageName"]).Trim());
                                        }
                                        else
                                        {
                                            if (dc.ColumnName == "ValidDate")
                                            {
                                                resultdic.Add(dc.ColumnName, row[dc] == DBNull.Value ? "" : Convert.ToDateTime(row[dc]).ToString("dd/MM/yyyy"));
                                            }
                                            else
                                            {
                                                resultdic.Add(dc.ColumnName, row[dc] == DBNull.Value ? "" : row[dc]);
                                            }
                                        }

                                    }
                                    LstDic.Add(resultdic);
                                }
                                dic = new Dictionary<string, object>();
                                // The list is sent under ProductDetails rather than responseData.
                                dic.Add("ProductDetails", LstDic);
                                dic.Add("Status", "success");
                                dic.Add("StatusMsg", "success");
                                RowDic.Add(dic);
                                JSONString = serializer.Serialize(RowDic);
                                JSONString = JSONString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or Business Partner Id.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                resultdic = new Dictionary<string, object>();
                resultdic.Add("Status", "error");
                resultdic.Add("StatusMsg", e.Message.ToString());
                LstDic.Add(resultdic);
                JSONString = serializer.Serialize(LstDic);

            }

            // Removes every "amp;" sequence, so "&amp;" becomes "&". Any other text containing
            // "amp;" loses it too.
            return JSONString.Replace("u0026", "&").Replace("amp;","");
        }

        #endregion :: BP_Scheme_Product_Details_4_BMRMZM END ::

        #region :: orderStockistSave Start ::
        /// <summary>
        /// Saves one Order_Stockist_Save row per comma-separated id after the first; the id at
        /// index 0 is skipped, so "5,7,9" saves 7 and 9 against orderId.
        /// </summary>
        protected void orderStockistSave(long orderId,string stockistIds,string connString)
        {
            try
            {
                string[] splitString = stockistIds.Split(',');
                for (int i = 0; i < splitString.Length; i++)
                {
                    if (i > 0)
                    {                                         
                        // Each id is parsed with Convert.ToInt64, and a blank or non-numeric id
                        // throws. The catch below then ends the loop, while rows saved before it
                        // stay saved.
                        SqlHelper.ExecuteNonQuery(connString, "Order_Stockist_Save", orderId, Convert.ToInt64(splitString[i]));
                    }
                }
            }
            catch (Exception e)
            {

            }
        }
        #endregion :: orderStockistSave END ::


        #region :: BM_Scheme_Type_GetList_4_Retailer_App Start ::
        /// <summary>
        /// Lists schemes for the retailer app, authenticating by BusinessPartnerId through a
        /// separate login lookup instead of by EmployeeId.
        /// </summary>
        public string BM_Scheme_Type_GetList_4_Retailer_App(string requestData)
        {
            string JSONString = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> LstDic = new List<Dictionary<string, object>>();
            Dictionary<string, object> dic;
            List<Dictionary<string, object>> RowDic = new List<Dictionary<string, object>>();

            try
            {
                DataSet dsInput = Helper.convertJsonStringToDataSet(requestData);
                if (dsInput.Tables[0].Rows.Count > 0)
                {
                    DataTable dtDetails = dsInput.Tables[0];
                    if (!dtDetails.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing");
                    if (!dtDetails.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtDetails.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    // The partner id is read as text and passed as the @BusinessPartnerId value.
                    string busPartnerId = Convert.ToString(dtDetails.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtDetails.Rows[0]["SessionId"]);

                    string[] paramsName = { "@BusinessPartnerId" };
                    object[] Values = { busPartnerId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramsName, Values);

                    // This uses the partner login procedure; the session comparison that follows
                    // matches the employee endpoints.
                    object object_CheckLogin = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", parameters.ToArray());

                    if (object_CheckLogin != null)
                    {
                        string[] value = Convert.ToString(object_CheckLogin).Split('|');
                        string strSessionId = Helper.Generate_N_Validate_Session(value[0], value[1]);
                        if (strSessionId == sessionId)
                        {
                            DataSet dsSchemeList = SqlHelper.ExecuteDataset(connString, "SchemeMaster_Get_4_BM");
                            if (dsSchemeList.Tables.Count > 0 && dsSchemeList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsSchemeList.Tables[0].Rows)
                                {
                                    dic = new Dictionary<string, object>();
                                    dic.Add("SchemeId", row["SchemeId"]);
                                    dic.Add("SchemeName", row["SchemeName"]);
                                    // SchemePhoto is sent as stored, without the sDomainName
                                    // prefix that the employee scheme list adds.
                                    dic.Add("SchemePhoto", row["SchemePhoto"]);
                                    dic.Add("SchemeDescription", row["SchemeDescription"]);
                                    dic.Add("EligibilityCriteriaPrice", row["EligibilityCriteriaPrice"]);
                                    dic.Add("DivisionId", row["DivisionId"]);
                                    // The database column Product_DivisionName is exposed as
                                    // DivisionName.
                                    dic.Add("DivisionName", row["Product_DivisionName"]);
                                    LstDic.Add(dic);
                                }
                                dic = new Dictionary<string, object>();
                                dic.Add("responseData", LstDic);
                                dic.Add("Status", "success");
                                RowDic.Add(dic);
                                JSONString = serializer.Serialize(RowDic);
                                // As in the employee scheme list, only the ampersand escape is
                                // restored in the success JSON.
                                JSONString = JSONString.Replace(@"\u0026", "&");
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
            catch (Exception e)
            {
                dic = new Dictionary<string, object>();
                dic.Add("Status", "error");
                dic.Add("StatusMsg", e.Message.ToString());
                LstDic.Add(dic);
                JSONString = serializer.Serialize(LstDic);

            }

            // Restores & from both the "u0026" escape and any "&amp;" entity in the data.
            return JSONString.Replace("u0026", "&").Replace("&amp;","&");
        }

        #endregion :: BM_Scheme_Type_GetList_4_Retailer_App END ::
    }
}
