/*
 * Mobile-app service endpoints for tour-plan expense claims. Each public method takes a JSON
 * request string and converts it to a DataSet through Helper. It checks that the required columns
 * are present. It then verifies the session by rebuilding a session value from the employee's
 * login record and comparing it with the supplied SessionId. After that it runs stored procedures
 * and turns the rows into lists of dictionaries, which JavaScriptSerializer writes out as JSON.
 * Every failure is caught and returned as a JSON array holding one object with Status "error" and
 * the exception message in StatusMsg. The protected static status helper classifies one tour
 * plan's claim state, and the approval search uses it to keep only plans that are claimed but not
 * yet approved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel.Activation;
using System.Web.Configuration;


namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region For Testing Purpose To Connect 
        /// <summary>
        /// Returns a JSON array with one object. That object holds responseData (one entry per tour
        /// plan of the employee for the given month and year) and four monthly totals written as
        /// strings, or else it is the usual single error object.
        /// </summary>
        public string Employee_TourPlan_Search_by_MonthYear_4_ExpenseClaim_v2(string requestData)
        {
            string response_json_string = "";
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();

            // On success this list becomes responseData. The catch block also appends the error
            // object to it, so an exception raised after the plan loop has filled it yields an
            // array of those plan entries followed by the error object.
            List<Dictionary<string, object>> Response_TourPlan = new List<Dictionary<string, object>>();
            Dictionary<string, object> Response_tourplan;

            List<Dictionary<string, object>> aLstTourPlanDetail = new List<Dictionary<string, object>>();
            Dictionary<string, object> _aObjTourPlanDetail;

            // Wraps the success object so that the success body is an array, the same outer shape
            // as the error body.
            List<Dictionary<string, object>> TestResult = new List<Dictionary<string, object>>();
            Dictionary<string, object> _aObjResult;

            try
            {
                // Only the first table, and further down only its first row, of the converted
                // request is read.
                DataSet dataForLogin = Helper.convertJsonStringToDataSet(requestData);

                // A request that converts to no rows throws with the raw request text as its
                // message, so StatusMsg echoes the input back.
                if (dataForLogin.Tables[0].Rows.Count > 0)
                {
                    DataTable REQDataTable_Login = dataForLogin.Tables[0];

                    // The checks run in this order, and the first missing column names the error.
                    // They test only that a column exists, so empty values still pass.
                    if (!REQDataTable_Login.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!REQDataTable_Login.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!REQDataTable_Login.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!REQDataTable_Login.Columns.Contains("TourPlanMonth"))
                        throw new Exception("TourPlanMonth Missing");
                    if (!REQDataTable_Login.Columns.Contains("TourPlanYear"))
                        throw new Exception("TourPlanYear Missing");

                    // All values stay strings and go to the procedures unparsed, so any check of
                    // month and year range happens in the database.
                    string aStrEmployeeId = Convert.ToString(REQDataTable_Login.Rows[0]["EmployeeId"]);
                    string aStrSessionId = Convert.ToString(REQDataTable_Login.Rows[0]["SessionId"]);
                    string aStrTourPlanMonth = Convert.ToString(REQDataTable_Login.Rows[0]["TourPlanMonth"]);
                    string aStrTourPlanYear = Convert.ToString(REQDataTable_Login.Rows[0]["TourPlanYear"]);

                    string[] aParaNameArr = { "@EmployeeId" };
                    object[] aPara_ValueArr = { aStrEmployeeId };

                    List<SqlParameter> para = new List<SqlParameter>();
                    para = SqlHelper.Set_SQL_Parameters(aParaNameArr, aPara_ValueArr);

                    // The login lookup yields a single scalar. Null means the procedure returned
                    // no row for this employee and leads to the "Invalid SessionId or EmployeeId."
                    // error.
                    object ExistingDevice = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", para.ToArray());

                    if (ExistingDevice != null)
                    {
                        // The scalar is treated as pipe-separated text, and its first two segments
                        // feed Generate_N_Validate_Session. With fewer than two segments the index
                        // throws, and the catch reports that exception's message. The result must
                        // equal the supplied SessionId exactly, as an ordinal string comparison.
                        string[] aStrArr = Convert.ToString(ExistingDevice).Split('|');
                        string aStrSessionId_Step1 = Helper.Generate_N_Validate_Session(aStrArr[0], aStrArr[1]);

                        if (aStrSessionId_Step1 == aStrSessionId)
                        {
                            string[] aParaNameArr1 = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            object[] aPara_ValueArr1 = { aStrEmployeeId, aStrTourPlanMonth, aStrTourPlanYear };
                            para = new List<SqlParameter>();
                            para = SqlHelper.Set_SQL_Parameters(aParaNameArr1, aPara_ValueArr1);

                            // Loads the employee's tour plans for the requested month and year
                            // using named parameters.
                            DataSet dsSetDetails = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2_BM", para.ToArray());

                            // An empty plan list is reported as the error "No Records Found.", and
                            // the expense totals are then never queried.
                            if (dsSetDetails.Tables.Count > 0 && dsSetDetails.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsSetDetails.Tables[0].Rows)
                                {
                                    Response_tourplan = new Dictionary<string, object>();
                                    // Convert.ToDateTime throws on a DBNull date, so one plan with
                                    // no date fails the whole request.
                                    Response_tourplan.Add("TourPlanDate", Convert.ToDateTime(dr["TourPlanDate"]).ToString("dd/MM/yyyy"));
                                    // The count is narrowed to Int16, so a value above 32767
                                    // raises OverflowException and the request returns an error.
                                    Response_tourplan.Add("BusinessPartnerCount", Convert.ToInt16(dr["BusinessPartnerCount"]));
                                    Response_tourplan.Add("TourPlanName", Convert.ToString(dr["TourPlanName"]));
                                    Response_tourplan.Add("TourPlanId", Convert.ToString(dr["TourPlanId"]));
                                    Response_tourplan.Add("TourPlanType", Convert.ToString(dr["TourPlanType"]));
                                    Response_tourplan.Add("OtherFieldWorkName", Convert.ToString(dr["OtherFieldWorkName"]));
                                    Response_tourplan.Add("OtherFieldWorkRemark", Convert.ToString(dr["OtherFieldWorkRemark"]));
                                    Response_tourplan.Add("MarketName", Convert.ToString(dr["MarketName"]));
                                    Response_tourplan.Add("ClaimStatus", Convert.ToString(dr["ClaimStatus"]));
                                    Response_TourPlan.Add(Response_tourplan);
                                }

                                // This overload binds the arguments by position, so employee id,
                                // month and year must stay in the procedure's parameter order.
                                DataSet dsDetail = SqlHelper.ExecuteDataset(connString, "TourPlan_Get_Total_Expenses_Monthwise_By_BM",
                                                                             aStrEmployeeId,
                                                                              aStrTourPlanMonth,
                                                                              aStrTourPlanYear);
                                // The accumulators start at zero, so a month with no expense rows
                                // reports "0" for each total.
                                decimal totalExpense = 0;
                                decimal totalFare = 0;
                                decimal totalDailyAllowance = 0;
                                decimal totalApprovedOtherExpense = 0;

                                if (dsDetail.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dsDetail.Tables[0].Rows)
                                    {
                                        // Each cell goes through ToString before ToDecimal, so a
                                        // DBNull becomes an empty string and throws
                                        // FormatException. Example: TotalExpense rows of 120.50
                                        // and 79.50 sum to 200.00, which is sent as "200.00".
                                        totalExpense = totalExpense + Convert.ToDecimal(dr["TotalExpense"].ToString());
                                        totalFare = totalFare + Convert.ToDecimal(dr["TotalFare"].ToString());
                                        totalDailyAllowance = totalDailyAllowance + Convert.ToDecimal(dr["TotalDailyAllowance"].ToString());
                                    }
                                }


                                // This result's row count is not checked. An empty first table
                                // leaves the total at 0, but a result with no table at all throws
                                // on Tables[0].
                                DataSet dsOtherExpenseDetail = SqlHelper.ExecuteDataset(connString, "TourPlan_Get_TotalOtherExpenses_Monthwise_By_BM",
                                                                          aStrEmployeeId,
                                                                           aStrTourPlanMonth,
                                                                           aStrTourPlanYear);

                                foreach (DataRow dr in dsOtherExpenseDetail.Tables[0].Rows)
                                {
                                    // The cell is converted straight from object, so a DBNull here
                                    // raises InvalidCastException instead of counting as zero.
                                    totalApprovedOtherExpense = totalApprovedOtherExpense + Convert.ToDecimal(dr["TotalOtherExpense"]);

                                }


                                _aObjResult = new Dictionary<string, object>();
                                _aObjResult.Add("responseData", Response_TourPlan);
                                // Totals are written with decimal.ToString under the current
                                // culture, so the decimal separator follows the server's culture
                                // setting.
                                _aObjResult.Add("TotalDailyAllowance", totalDailyAllowance.ToString());
                                _aObjResult.Add("TotalExpense", totalExpense.ToString());
                                _aObjResult.Add("TotalFare", totalFare.ToString());
                                _aObjResult.Add("TotalApprovedOtherExpense", totalApprovedOtherExpense.ToString());
                                _aObjResult.Add("Status", "success");
                                TestResult.Add(_aObjResult);

                                response_json_string = ser.Serialize(TestResult);
                                response_json_string = response_json_string.Replace(@"\u0026", "&");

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
                // Builds the single error object. The exception message, including the raw request
                // echoed for an empty request, becomes StatusMsg.
                Response_tourplan = new Dictionary<string, object>();
                Response_tourplan.Add("Status", "error");
                Response_tourplan.Add("StatusMsg", ex.Message.ToString());
                Response_TourPlan.Add(Response_tourplan);
                response_json_string = ser.Serialize(Response_TourPlan);
            }
            return response_json_string.Replace("u0026", "&");
        }

        /// <summary>
        /// Classifies one tour plan for one employee as "Upcoming", "UnClaimed", "Claimed" or
        /// "Claimed &amp; Approved", or "Fail" when any step throws. It never throws itself, so
        /// callers can run it per row and compare the returned text.
        /// </summary>
        protected static string Employee_TourPlan_Executed_Status_v2(long EmployeeId, long TourPlanId, string connectionString)
        {
            string returnString = "";
            try
            {
                // Set to true when at least one detail row of the plan has IsMeetingFinished true.
                // One finished meeting is enough to move past "Upcoming".
                bool aBoolMeetingFinished = false;
                //First. Checking Meeting Finish is Done
                DataSet aObjDataSet = SqlHelper.ExecuteDataset(connectionString, "TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense_v2",
                                                                                 TourPlanId,
                                                                                 EmployeeId);
                // A plan with no detail rows is also "Upcoming", the same as a plan with no
                // finished meeting.
                if (aObjDataSet.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in aObjDataSet.Tables[0].Rows)
                    {
                        // The loop stops at the first finished detail, because the remaining rows
                        // cannot change the outcome.
                        if (Convert.ToBoolean(dr["IsMeetingFinished"]))
                        {
                            aBoolMeetingFinished = true;
                            break;
                        }
                    }
                    if (aBoolMeetingFinished)
                    {
                        //Second. checking if expense is claimed or not.
                        bool aBoolIsClaimed = false;
                        // Despite its name this is an int, and only the values 1 and 0 are told
                        // apart. Example: IsClaimed true with IsApproved 1 gives "Claimed &
                        // Approved", with 0 gives "Claimed", and with 2 gives "UnClaimed".
                        int aBoolIsApproved = 0;

                        // Arguments are bound by position, so TourPlanId must come before
                        // EmployeeId here. When there is no expense row, the defaults false and 0
                        // lead to "UnClaimed".
                        DataSet aObjDataSet_v1 = SqlHelper.ExecuteDataset(connectionString, "TourPlan_Expense_get_By_TourplanId_v2", TourPlanId, EmployeeId);
                        if (aObjDataSet_v1 != null && aObjDataSet_v1.Tables.Count > 0)
                        {
                            if (aObjDataSet_v1.Tables[0].Rows.Count > 0)
                            {
                                // Only the first expense row is consulted. A DBNull in either
                                // column throws, which turns the result into "Fail".
                                aBoolIsClaimed = Convert.ToBoolean(aObjDataSet_v1.Tables[0].Rows[0]["IsClaimed"]);
                                aBoolIsApproved = Convert.ToInt32(aObjDataSet_v1.Tables[0].Rows[0]["IsApproved"]);
                            }
                        }

                        if (aBoolIsClaimed && aBoolIsApproved == 1)
                            returnString = "Claimed & Approved";
                        else if (aBoolIsClaimed && aBoolIsApproved == 0)
                            returnString = "Claimed";
                        else
                            returnString = "UnClaimed";
                    }
                    else
                    {
                        returnString = "Upcoming";
                    }
                }
                else
                {
                    returnString = "Upcoming";
                }

            }
            catch (Exception)
            {
                // Any database or conversion error collapses to "Fail", which callers comparing
                // against "Claimed" simply treat as not matching.
                returnString = "Fail";
            }
            return returnString;
        }
        /// <summary>
        /// Returns the execution details of one tour plan. Each meeting detail yields one entry
        /// with contact data, start and end times, first and last GPS points, the points in between
        /// and distance. Plan-level DA and other-expense totals are added, and when offline field
        /// expenses exist, fare, distance and the employee's GPS flag are added too.
        /// </summary>
        public string Employee_TourPlan_Execution_Detail_by_TourPlanId_v2(string requestData)
        {
            string response_json_string = "";
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> Response_TourPlan = new List<Dictionary<string, object>>();
            Dictionary<string, object> Response_tourplan;

            List<Dictionary<string, object>> WayPoints = new List<Dictionary<string, object>>();
            Dictionary<string, object> _aObjWayPoints;

            List<Dictionary<string, object>> TestResult = new List<Dictionary<string, object>>();
            Dictionary<string, object> _aObjResult;

            try
            {
                DataSet dataForLogin = Helper.convertJsonStringToDataSet(requestData);

                if (dataForLogin.Tables[0].Rows.Count > 0)
                {
                    DataTable REQDataTable_Login = dataForLogin.Tables[0];

                    if (!REQDataTable_Login.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!REQDataTable_Login.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!REQDataTable_Login.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!REQDataTable_Login.Columns.Contains("TourPlanId"))
                        throw new Exception("TourPlanId Missing");

                    string aStrEmployeeId = Convert.ToString(REQDataTable_Login.Rows[0]["EmployeeId"]);
                    string aStrSessionId = Convert.ToString(REQDataTable_Login.Rows[0]["SessionId"]);
                    string aStrTourPlanId = Convert.ToString(REQDataTable_Login.Rows[0]["TourPlanId"]);

                    string[] aParaNameArr = { "@EmployeeId" };
                    object[] aPara_ValueArr = { aStrEmployeeId };

                    List<SqlParameter> para = new List<SqlParameter>();
                    para = SqlHelper.Set_SQL_Parameters(aParaNameArr, aPara_ValueArr);

                    object ExistingDevice = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", para.ToArray());

                    if (ExistingDevice != null)
                    {
                        Int64 aIntBMEmployeeId = 0;
                        double aDoubleTotalKM = 0;
                        // These totals start at zero and stay zero when no detail returns travel
                        // rows.
                        double aDoubleTotalDA = 0;
                        double aDoubleTotalOtherExpense = 0;
                        double aDouleOtherExpenseApprovedAmount = 0;
                        string[] aStrArr = Convert.ToString(ExistingDevice).Split('|');
                        string aStrSessionId_Step1 = Helper.Generate_N_Validate_Session(aStrArr[0], aStrArr[1]);

                        if (aStrSessionId_Step1 == aStrSessionId)
                        {
                            string[] aParaNameArr1 = { "@TourPlanId", "@EmployeeId" };
                            object[] aPara_ValueArr1 = { aStrTourPlanId, aStrEmployeeId };
                            para = new List<SqlParameter>();
                            para = SqlHelper.Set_SQL_Parameters(aParaNameArr1, aPara_ValueArr1);

                            // The same detail procedure that the status helper calls, here with
                            // named parameters. It yields the TourPlanDetailId values that drive
                            // the loop below.
                            DataSet dsSetDetails = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense_v2", para.ToArray());

                            if (dsSetDetails.Tables.Count > 0 && dsSetDetails.Tables[0].Rows.Count > 0)
                            {
                                // Each detail row costs one more procedure call, and up to two
                                // more when it has travel data.
                                foreach (DataRow dr in dsSetDetails.Tables[0].Rows)
                                {
                                    string[] aParaNameArr1_1 = { "@EmployeeId", "@TourPlanId", "@TourPlanDetailsId" };
                                    object[] aPara_ValueArr1_1 = { aStrEmployeeId, aStrTourPlanId, Convert.ToInt64(dr["TourPlanDetailId"]) };
                                    para = new List<SqlParameter>();
                                    para = SqlHelper.Set_SQL_Parameters(aParaNameArr1_1, aPara_ValueArr1_1);

                                    // The travel result is read by table position: 0 header, 1
                                    // start time, 2 end time, 3 GPS points, 4 distance, 5 DA. A
                                    // result with fewer than six tables throws and fails the whole
                                    // request.
                                    DataSet dsDetail = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Tour_Travel_Details_Get_By_DateTime_And_EmployeeId_v2", para.ToArray());



                                    // A detail whose header table is empty is skipped entirely and
                                    // adds nothing to responseData or the totals.
                                    if (dsDetail.Tables.Count > 0 && dsDetail.Tables[0].Rows.Count > 0)
                                    {
                                        // A fresh list for each detail keeps one detail's
                                        // waypoints out of the next detail's entry.
                                        WayPoints = new List<Dictionary<string, object>>();
                                        Response_tourplan = new Dictionary<string, object>();

                                        if (dsDetail.Tables[0].Rows.Count > 0)
                                        {
                                            // Only the first header row is copied. The break
                                            // matters because Dictionary.Add throws on a duplicate
                                            // key, so a second row would fail the request.
                                            foreach (DataRow dr_1 in dsDetail.Tables[0].Rows)
                                            {
                                                Response_tourplan.Add("TourPlanName", dr_1["TourPlanName"].ToString());
                                                Response_tourplan.Add("BusinessName", dr_1["BusinessName"].ToString());
                                                Response_tourplan.Add("FirstName", dr_1["FirstName"].ToString());
                                                Response_tourplan.Add("LastName", dr_1["LastName"].ToString());
                                                Response_tourplan.Add("Code", dr_1["Code"].ToString());
                                                Response_tourplan.Add("CustomerTypeName", dr_1["CustomerTypeName"].ToString());
                                                Response_tourplan.Add("OptionName", dr_1["OptionName"].ToString());
                                                break;
                                            }
                                        }

                                        if (dsDetail.Tables[1].Rows.Count > 0)
                                        {
                                            foreach (DataRow dr_2 in dsDetail.Tables[1].Rows)
                                            {
                                                // DBNull.ToString() is empty, so a missing start
                                                // time is sent as an empty string. The same holds
                                                // for the end time below.
                                                Response_tourplan.Add("TourStartDateTime", (string.IsNullOrEmpty(dr_2["TourStartDateTime"].ToString()) ? "" : dr_2["TourStartDateTime"].ToString()));
                                                break;
                                            }
                                        }

                                        if (dsDetail.Tables[2].Rows.Count > 0)
                                        {
                                            foreach (DataRow dr_3 in dsDetail.Tables[2].Rows)
                                            {
                                                Response_tourplan.Add("TourEndDateTime", (string.IsNullOrEmpty(dr_3["TourEndDateTime"].ToString()) ? "" : dr_3["TourEndDateTime"].ToString()));
                                                break;
                                            }
                                        }

                                        // Rows in table 3 are taken in the order returned: the
                                        // first row is the start point, the last is the end point,
                                        // and the rest are waypoints. Example: with 5 rows,
                                        // aLatLng comes from row 0, bLatLng from row 4, and
                                        // WayPoints from rows 1 to 3. With 1 row, both ends are
                                        // the same point and WayPoints is empty.
                                        if (dsDetail.Tables[3].Rows.Count > 0)
                                        {
                                            int aIntCounter = 0;
                                            DataTable dtPath = dsDetail.Tables[3];

                                            // An empty latitude or longitude becomes 0, giving
                                            // "0,0" in the worst case. Numbers are re-formatted
                                            // with the current culture.
                                            Response_tourplan.Add("aLatLng",
                                                ((Convert.ToString(dtPath.Rows[0]["Latitude"]) == "" ? 0.0000 : Convert.ToDouble(dtPath.Rows[0]["Latitude"])).ToString()
                                                + "," +
                                                (Convert.ToString(dtPath.Rows[0]["Longitude"]) == "" ? 0.0000 : Convert.ToDouble(dtPath.Rows[0]["Longitude"])).ToString()));

                                            Response_tourplan.Add("bLatLng",
                                                ((Convert.ToString(dtPath.Rows[dtPath.Rows.Count - 1]["Latitude"]) == "" ? 0.0000 : Convert.ToDouble(dtPath.Rows[dtPath.Rows.Count - 1]["Latitude"])).ToString()
                                                + "," +
                                                (Convert.ToString(dtPath.Rows[dtPath.Rows.Count - 1]["Longitude"]) == "" ? 0.0000 : Convert.ToDouble(dtPath.Rows[dtPath.Rows.Count - 1]["Longitude"])).ToString()));

                                            foreach (DataRow dr_4 in dtPath.Rows)
                                            {
                                                // The counter excludes the first and last rows,
                                                // which are already sent as aLatLng and bLatLng.
                                                if (aIntCounter > 0 && aIntCounter != dtPath.Rows.Count - 1)
                                                {
                                                    _aObjWayPoints = new Dictionary<string, object>();
                                                    // Waypoint values are sent as the raw column text,
                                                    // not parsed like the endpoints, under the keys aLat
                                                    // and bLng.
                                                    _aObjWayPoints.Add("aLat", Convert.ToString(dr_4["Latitude"]));
                                                    _aObjWayPoints.Add("bLng", Convert.ToString(dr_4["Longitude"]));
                                                    WayPoints.Add(_aObjWayPoints);
                                                }
                                                aIntCounter++;
                                            }
                                            Response_tourplan.Add("WayPoints", WayPoints);
                                        }

                                        if (dsDetail.Tables[4].Rows.Count > 0)
                                        {
                                            // KM is added only when the value is not null. A null
                                            // distance leaves the key out of that entry.
                                            if (dsDetail.Tables[4].Rows[0][0] != DBNull.Value)
                                            {
                                                Response_tourplan.Add("KM", Convert.ToString(dsDetail.Tables[4].Rows[0][0]));
                                                if (Convert.ToDouble(dsDetail.Tables[4].Rows[0][0]) > 0)
                                                {
                                                    aDoubleTotalKM += Convert.ToDouble(dsDetail.Tables[4].Rows[0][0]);
                                                }
                                            }
                                        }

                                        if (dsDetail.Tables[5].Rows.Count > 0)
                                        {
                                            if (dsDetail.Tables[5].Rows[0]["DA"] != DBNull.Value)
                                            {
                                                // DA is overwritten rather than summed, so TotalDA
                                                // holds the value from the last detail with a
                                                // non-null DA. Example: details with DA 150 and then
                                                // 200 give TotalDA "200".
                                                aDoubleTotalDA = Convert.ToInt64(dsDetail.Tables[5].Rows[0]["DA"]);
                                            }
                                        }

                                        Response_TourPlan.Add(Response_tourplan);

                                        // Both amounts are recomputed for every included detail
                                        // with the same plan id. They stay zero if no detail
                                        // produced travel rows.
                                        aDoubleTotalOtherExpense = Get_OtherExpense_Total(Convert.ToInt64(aStrTourPlanId), connString);
                                        aDouleOtherExpenseApprovedAmount = Get_OtherExpense_Total_ApprovedAmount(Convert.ToInt64(aStrTourPlanId), connString);
                                    }
                                }
                                // Status is "success" even when every detail was skipped and
                                // responseData is empty.
                                _aObjResult = new Dictionary<string, object>();
                                _aObjResult.Add("responseData", Response_TourPlan);
                                _aObjResult.Add("Status", "success");
                                _aObjResult.Add("TotalDA", aDoubleTotalDA.ToString());
                                _aObjResult.Add("TotalOtherExpense", aDoubleTotalOtherExpense.ToString());
                                // Unlike the other totals, this one is stored as a double, so it
                                // is serialized as a JSON number rather than a string.
                                _aObjResult.Add("TotalApprovedAmount", aDouleOtherExpenseApprovedAmount);

                                // Positional call: the plan id is passed as a string and the
                                // employee id as a long, in the procedure's parameter order.
                                DataSet ds_offline_fare = SqlHelper.ExecuteDataset(connString, "Offline_Field_Expenses_By_BM", aStrTourPlanId, Convert.ToInt64(aStrEmployeeId));
                                if (ds_offline_fare.Tables[0].Rows.Count > 0)
                                {
                                    decimal total_fare = 0;
                                    decimal total_distance_in_km = 0;
                                    // Sums fare and distance over all offline rows. Example: fares
                                    // 40 and 60 with distances 12.5 and 7.5 give Fare 100 and
                                    // DistanceInKM 20.0.
                                    foreach (DataRow dr in ds_offline_fare.Tables[0].Rows)
                                    {
                                        total_fare = total_fare + Convert.ToDecimal(dr["Fare"]);
                                        total_distance_in_km = total_distance_in_km + Convert.ToDecimal(dr["DistanceInKM"]);
                                    }

                                    // This runs only when offline rows exist. IsGpsEnable, Fare,
                                    // DistanceInKM and TourPlanId are therefore optional keys in
                                    // the response.
                                    DataSet ds_gps_status = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get_ISGPSStatus_By_EmployeeId", aStrEmployeeId);

                                    // Reads the first row directly, so an employee with no GPS
                                    // status row throws here and the whole request returns an
                                    // error.
                                    _aObjResult.Add("IsGpsEnable", ds_gps_status.Tables[0].Rows[0]["IsGpsEnable"].ToString());

                                    _aObjResult.Add("Fare", total_fare);
                                    _aObjResult.Add("DistanceInKM", total_distance_in_km);
                                    _aObjResult.Add("TourPlanId", aStrTourPlanId);
                                }


                                TestResult.Add(_aObjResult);
                                response_json_string = ser.Serialize(TestResult);
                                response_json_string = response_json_string.Replace(@"\u0026", "&");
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
                Response_tourplan = new Dictionary<string, object>();
                Response_tourplan.Add("Status", "error");
                Response_tourplan.Add("StatusMsg", ex.Message.ToString());
                Response_TourPlan.Add(Response_tourplan);
                response_json_string = ser.Serialize(Response_TourPlan);
            }
            return response_json_string.Replace("u0026", "&");
        }

        /// <summary>
        /// For an approver, lists the tour plans of the employee given as BMEmployeeId for a month
        /// whose claim state is exactly "Claimed". The session is checked for the caller's
        /// EmployeeId, while the plan lookup and the status checks use BMEmployeeId.
        /// </summary>
        public string BM_Expense_Approval_Search_Tour_By_MonthYear_v2(string requestData)
        {
            string response_json_string = "";
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();

            List<Dictionary<string, object>> Response_TourPlan = new List<Dictionary<string, object>>();
            Dictionary<string, object> Response_tourplan;

            List<Dictionary<string, object>> aLstTourPlanDetail = new List<Dictionary<string, object>>();
            Dictionary<string, object> _aObjTourPlanDetail;

            List<Dictionary<string, object>> TestResult = new List<Dictionary<string, object>>();
            Dictionary<string, object> _aObjResult;

            try
            {
                DataSet dataForLogin = Helper.convertJsonStringToDataSet(requestData);

                if (dataForLogin.Tables[0].Rows.Count > 0)
                {
                    DataTable REQDataTable_Login = dataForLogin.Tables[0];

                    if (!REQDataTable_Login.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!REQDataTable_Login.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!REQDataTable_Login.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!REQDataTable_Login.Columns.Contains("BMEmployeeId"))
                        throw new Exception("BMEmployeeId Missing");
                    if (!REQDataTable_Login.Columns.Contains("TourPlanMonth"))
                        throw new Exception("TourPlanMonth Missing");
                    if (!REQDataTable_Login.Columns.Contains("TourPlanYear"))
                        throw new Exception("TourPlanYear Missing");

                    string aStrEmployeeId = Convert.ToString(REQDataTable_Login.Rows[0]["EmployeeId"]);
                    string aStrSessionId = Convert.ToString(REQDataTable_Login.Rows[0]["SessionId"]);
                    string aStrTourPlanMonth = Convert.ToString(REQDataTable_Login.Rows[0]["TourPlanMonth"]);
                    string aStrTourPlanYear = Convert.ToString(REQDataTable_Login.Rows[0]["TourPlanYear"]);
                    string aStrAMBMEmployeeId = Convert.ToString(REQDataTable_Login.Rows[0]["BMEmployeeId"]);

                    string[] aParaNameArr = { "@EmployeeId" };
                    object[] aPara_ValueArr = { aStrEmployeeId };

                    List<SqlParameter> para = new List<SqlParameter>();
                    para = SqlHelper.Set_SQL_Parameters(aParaNameArr, aPara_ValueArr);

                    object ExistingDevice = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", para.ToArray());

                    if (ExistingDevice != null)
                    {
                        string[] aStrArr = Convert.ToString(ExistingDevice).Split('|');
                        string aStrSessionId_Step1 = Helper.Generate_N_Validate_Session(aStrArr[0], aStrArr[1]);

                        if (aStrSessionId_Step1 == aStrSessionId)
                        {
                            string[] aParaNameArr1 = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            // The plans are looked up for BMEmployeeId, not for the caller whose
                            // session was verified above.
                            object[] aPara_ValueArr1 = { aStrAMBMEmployeeId, aStrTourPlanMonth, aStrTourPlanYear };
                            para = new List<SqlParameter>();
                            para = SqlHelper.Set_SQL_Parameters(aParaNameArr1, aPara_ValueArr1);

                            DataSet dsSetDetails = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2_BM_New_1", para.ToArray());

                            if (dsSetDetails.Tables.Count > 0 && dsSetDetails.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow dr in dsSetDetails.Tables[0].Rows)
                                {
                                    // Each plan costs up to two more procedure calls through the
                                    // status helper. A plan whose check fails gets "Fail" and is
                                    // left out instead of failing the request.
                                    string aStrTourPlanStatus = Employee_TourPlan_Executed_Status_v2(Convert.ToInt64(aStrAMBMEmployeeId), Convert.ToInt64(dr["TourPlanId"]), connString);

                                    // Plans that are already approved, unclaimed, upcoming or
                                    // failed are all excluded; only claims awaiting approval
                                    // remain.
                                    if (aStrTourPlanStatus == "Claimed")
                                    {
                                        Response_tourplan = new Dictionary<string, object>();
                                        // Only the four column names tested below are copied, and
                                        // any other columns are ignored. Keys follow the
                                        // procedure's column order, and Status is added right
                                        // after TourPlanId, so a result without that column gives
                                        // entries with no Status.
                                        foreach (DataColumn column in dsSetDetails.Tables[0].Columns)
                                        {
                                            if (column.ColumnName == "TourPlanDate")
                                            {
                                                // A null date becomes an empty string instead of
                                                // throwing, unlike the month search above.
                                                Response_tourplan.Add(column.ColumnName, dr[column] == DBNull.Value ? "" : Convert.ToDateTime(dr[column]).ToString("dd/MM/yyyy"));
                                            }
                                            else if (column.ColumnName == "BPCount" || column.ColumnName == "TourPlanName")
                                            {
                                                Response_tourplan.Add(column.ColumnName, dr[column] == DBNull.Value ? "" : Convert.ToString(dr[column]));
                                            }
                                            else if (column.ColumnName == "TourPlanId")
                                            {
                                                Response_tourplan.Add(column.ColumnName, dr[column] == DBNull.Value ? "" : Convert.ToString(dr[column]));
                                                Response_tourplan.Add("Status", aStrTourPlanStatus);
                                            }

                                        }
                                        Response_TourPlan.Add(Response_tourplan);
                                    }
                                }

                                // When plans exist but none is claimed, the error is built
                                // directly, without an exception. Its message "No Records Found"
                                // has no trailing period, unlike the exception path.
                                if (Response_TourPlan.Count() > 0)
                                {
                                    _aObjResult = new Dictionary<string, object>();
                                    _aObjResult.Add("responseData", Response_TourPlan);
                                    _aObjResult.Add("Status", "success");
                                    TestResult.Add(_aObjResult);
                                }
                                else
                                {
                                    _aObjResult = new Dictionary<string, object>();
                                    _aObjResult.Add("StatusMsg", "No Records Found");
                                    _aObjResult.Add("Status", "error");
                                    TestResult.Add(_aObjResult);
                                }
                                response_json_string = ser.Serialize(TestResult);
                                response_json_string = response_json_string.Replace(@"\u0026", "&");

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
                // Same error shape as the other endpoints: one object with Status "error" and the
                // exception message.
                Response_tourplan = new Dictionary<string, object>();
                Response_tourplan.Add("Status", "error");
                Response_tourplan.Add("StatusMsg", ex.Message.ToString());
                Response_TourPlan.Add(Response_tourplan);
                response_json_string = ser.Serialize(Response_TourPlan);
            }
            return response_json_string.Replace("u0026", "&");
        }

        #endregion
    }
}
