/*
 * Five endpoints for BM expense approval, other-expense listing, approval commit, the
 * joint-field-work parent scan and yearly and monthly statistics. Each takes a JSON request string
 * and returns a JSON string. Each method follows the same path: Helper turns the request into a
 * DataSet, required columns in the first table are checked, the login procedure looks up the
 * caller, and a session value rebuilt from the first two '|'-separated parts of that result must
 * equal the request's SessionId before the method's own stored procedures run. Any exception
 * inside the try block becomes a one-element array with Status "error" and the message. On success
 * the root is a one-element array whose dictionary carries Status "success" and, where rows exist,
 * a responseData list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Device.Location;
using System.Web;
using Newtonsoft.Json.Linq;
namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Builds one dictionary of travel data for each detail row of a tour plan. The detail ids
        /// come from the IsMeetingFinish check procedure. For each id,
        /// Tour_Travel_Details_Get_By_DateTime_And_EmployeeId is run for the BM employee and its
        /// six result tables are flattened into that detail's dictionary. The response also carries
        /// TotalDA and TotalOtherExpense as strings.
        /// </summary>
        public string BM_Expense_Approval_Detail_By_TourPlanId_N_RM(string requestData)
        {
            string jsonstring = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            // On success, res is the outer one-element array. outResult collects the per-detail
            // dictionaries and becomes responseData. On failure, outResult receives the error
            // dictionary and is serialized on its own.
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            Dictionary<string, object> Temp;
            List<Dictionary<string, object>> outResult = new List<Dictionary<string, object>>();
            try
            {
                // Parameters are read only from the first row of the first table. If that table
                // has no rows, the final else throws the raw request text, so the request itself
                // comes back as StatusMsg.
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable requestDataTable = dataSet.Tables[0];
                    // Every required column is checked before any value is read, so a missing one
                    // yields its own "Missing" message. DataTable column lookups fall back to a
                    // case-insensitive match, so the SessionID check and the SessionId read below
                    // resolve to the same column.
                    if (!requestDataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!requestDataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!requestDataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!requestDataTable.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!requestDataTable.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    // Convert.ToString turns a DBNull field into an empty string instead of
                    // throwing.
                    string employeeId = Convert.ToString(requestDataTable.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(requestDataTable.Rows[0]["SessionId"]);
                    string tourPlanId = Convert.ToString(requestDataTable.Rows[0]["TourPlanId"]);
                    string bmEmployeeId = Convert.ToString(requestDataTable.Rows[0]["BMEmployeeId"]);
                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> paramList = new List<SqlParameter>();
                    paramList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    // ExecuteScalar returns the first column of the first row. A null result means
                    // no login row matched EmployeeId, which ends in the "Invalid SessionId or
                    // EmployeeId." error.
                    object output = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramList.ToArray());

                    if (output != null)
                    {
                        // These values are shared across all detail iterations. dAmount sums
                        // positive KM values, dDA takes a detail's DA and dOtherExpense the
                        // other-expense total. All three stay 0 when no detail yields travel data.
                        long iEventId = 0;
                        double dAmount = 0;
                        double dDA = 0;
                        double dOtherExpense = 0;
                        // The login result must split on '|' into at least two parts. If it has no
                        // '|', result1[1] throws IndexOutOfRangeException, which the catch reports
                        // as the error message.
                        string[] result1 = Convert.ToString(output).Split('|');
                        string generatedSessionId = Helper.Generate_N_Validate_Session(result1[0], result1[1]);

                        // The rebuilt session must equal the client's SessionId exactly, using
                        // ordinal string comparison. Any difference, including letter case or
                        // whitespace, raises the session error.
                        if (generatedSessionId == sessionId)
                        {
                            //validate tourplanId
                            string[] paramName3 = { "@TourPlanId" };
                            object[] paramValue3 = { tourPlanId };
                            paramList = new List<SqlParameter>();
                            paramList = SqlHelper.Set_SQL_Parameters(paramName3, paramValue3);
                            DataSet isChecked = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense", paramList.ToArray());
                            // An empty result here is reported as "No Records Found.". When rows
                            // exist, details whose travel lookup returns nothing are skipped, so
                            // responseData can still be an empty list with Status success.
                            if (isChecked.Tables.Count > 0 && isChecked.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow oRow in isChecked.Tables[0].Rows)
                                {
                                    string[] paramName2 = { "@EmployeeId", "@TourPlanId", "@TourPlanDetailsId" };
                                    // TourPlanDetailId is converted to long here, so a DBNull or
                                    // non-numeric value throws and the whole call returns the
                                    // error JSON. The travel lookup uses the BM employee id, not
                                    // the caller's EmployeeId.
                                    object[] paramValue2 = { bmEmployeeId, tourPlanId, Convert.ToInt64(oRow["TourPlanDetailId"]) };
                                    paramList = new List<SqlParameter>();
                                    paramList = SqlHelper.Set_SQL_Parameters(paramName2, paramValue2);
                                    DataSet dBindingDataSet = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Tour_Travel_Details_Get_By_DateTime_And_EmployeeId", paramList.ToArray());

                                    // Tables 0 to 5 are read by index below. Only table 0 and its
                                    // row count are checked first, so the procedure must return at
                                    // least six tables for this branch to succeed.
                                    if (dBindingDataSet.Tables.Count > 0 && dBindingDataSet.Tables[0].Rows.Count > 0)
                                    {
                                        // Each key may be added only once per dictionary. Every
                                        // loop below therefore breaks after its first row, or
                                        // after its second row for locations, so Dictionary.Add
                                        // never sees a duplicate key.
                                        Temp = new Dictionary<string, object>();
                                        if (dBindingDataSet.Tables[0].Rows.Count > 0)
                                        {
                                            // Only the first row of table 0 is used. Its seven
                                            // name fields are copied as strings, and a DBNull
                                            // field becomes an empty string.
                                            foreach (DataRow dr in dBindingDataSet.Tables[0].Rows)
                                            {
                                                Temp.Add("TourPlanName", dr["TourPlanName"].ToString());
                                                Temp.Add("BusinessName", dr["BusinessName"].ToString());
                                                Temp.Add("FirstName", dr["FirstName"].ToString());
                                                Temp.Add("LastName", dr["LastName"].ToString());
                                                Temp.Add("Code", dr["Code"].ToString());
                                                Temp.Add("CustomerTypeName", dr["CustomerTypeName"].ToString());
                                                Temp.Add("OptionName", dr["OptionName"].ToString());
                                                break;
                                            }
                                        }
                                        if (dBindingDataSet.Tables[1].Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in dBindingDataSet.Tables[1].Rows)
                                            {
                                                // DBNull.ToString() returns an empty string, so a
                                                // missing start time is stored as "" rather than
                                                // left out.
                                                Temp.Add("TourStartDateTime", (string.IsNullOrEmpty(dr["TourStartDateTime"].ToString()) ? "" : dr["TourStartDateTime"].ToString()));
                                                break;
                                            }
                                        }
                                        if (dBindingDataSet.Tables[2].Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in dBindingDataSet.Tables[2].Rows)
                                            {
                                                // A missing end time is stored as "" in the same way
                                                // as the start time.
                                                Temp.Add("TourEndDateTime", (string.IsNullOrEmpty(dr["TourEndDateTime"].ToString()) ? "" : dr["TourEndDateTime"].ToString()));
                                                break;
                                            }
                                        }
                                        // Table 3 is read as an ordered list of locations. The
                                        // first row becomes aLatLng, the second becomes bLatLng,
                                        // and later rows are ignored because of the break.
                                        // Example: rows (12.97, 77.59) and (13.01, 77.61) give
                                        // aLatLng "12.97,77.59" and bLatLng "13.01,77.61". A
                                        // single row yields only aLatLng.
                                        if (dBindingDataSet.Tables[3].Rows.Count > 0)
                                        {
                                            double dStartLatitude = 0;
                                            double dStartLongitude = 0;
                                            double dEndLatitude = 0;
                                            double dEndLongitude = 0;
                                            int counter = 0;
                                            foreach (DataRow dr in dBindingDataSet.Tables[3].Rows)
                                            {
                                                if (counter == 0)
                                                {
                                                    // An empty coordinate string becomes 0, so a missing
                                                    // value prints as 0 instead of failing. Non-empty
                                                    // text must parse as a double in the current
                                                    // culture. Printing also uses the current culture,
                                                    // so 13.0 prints as "13".
                                                    dStartLatitude = (Convert.ToString(dr["Latitude"]) == "" ? 0 : Convert.ToDouble(dr["Latitude"]));
                                                    dStartLongitude = (Convert.ToString(dr["Longitude"]) == "" ? 0 : Convert.ToDouble(dr["Longitude"]));

                                                    Temp.Add("aLatLng", dStartLatitude.ToString() + "," + dStartLongitude.ToString());
                                                    counter = 1;
                                                }
                                                else
                                                {
                                                    // The second location is parsed with the same
                                                    // empty-to-zero rule as the first.
                                                    dEndLatitude = (Convert.ToString(dr["Latitude"]) == "" ? 0 : Convert.ToDouble(dr["Latitude"]));
                                                    dEndLongitude = (Convert.ToString(dr["Longitude"]) == "" ? 0 : Convert.ToDouble(dr["Longitude"]));

                                                    Temp.Add("bLatLng", dEndLatitude.ToString() + "," + dEndLongitude.ToString());

                                                    dStartLatitude = dEndLatitude;
                                                    dStartLongitude = dEndLongitude;
                                                    break;
                                                }
                                            }
                                        }

                                        if (dBindingDataSet.Tables[4].Rows.Count > 0)
                                        {
                                            // Table 4 holds one distance in row 0, column 0. A
                                            // DBNull value leaves the KM key out of the dictionary
                                            // entirely, so clients must treat KM as optional.
                                            if (!(dBindingDataSet.Tables[4].Rows[0][0] == System.DBNull.Value))
                                            {
                                                Temp.Add("KM", Convert.ToString(dBindingDataSet.Tables[4].Rows[0][0]));
                                                // Zero or negative distances still appear in KM but
                                                // are not added to dAmount.
                                                if (Convert.ToDouble(dBindingDataSet.Tables[4].Rows[0][0]) > 0)
                                                {
                                                    dAmount += Convert.ToDouble(dBindingDataSet.Tables[4].Rows[0][0]);
                                                }
                                            }
                                        }
                                        if (dBindingDataSet.Tables[5].Rows.Count > 0)
                                        {
                                            if (!(dBindingDataSet.Tables[5].Rows[0]["DA"] == System.DBNull.Value))
                                            {
                                                // Convert.ToInt64 rounds to the nearest integer,
                                                // with ties going to the even number. For example,
                                                // 150.4 becomes 150, 150.5 becomes 150 and 151.5
                                                // becomes 152. The result is then held as a double.
                                                dDA = Convert.ToInt64(dBindingDataSet.Tables[5].Rows[0]["DA"]);
                                            }
                                        }
                                        // A detail's dictionary is added only after all six tables
                                        // are processed. An exception in any table stops the
                                        // request at that detail.
                                        outResult.Add(Temp);
                                        // Get_OtherExpense_Total gets the same tourPlanId and
                                        // connString on every iteration. TotalOtherExpense is
                                        // therefore 0 only when no detail had travel data.
                                        // tourPlanId must convert to long here, or the error JSON
                                        // is returned.
                                        dOtherExpense = Get_OtherExpense_Total(Convert.ToInt64(tourPlanId), connString);
                                    }
                                }
                                // On success, one dictionary holds responseData, Status, TotalDA
                                // and TotalOtherExpense. It is wrapped in res, so the JSON root is
                                // an array.
                                Dictionary<string, object> Status = new Dictionary<string, object>();
                                Status.Add("responseData", outResult);
                                Status.Add("Status", "success");
                                Status.Add("TotalDA", dDA.ToString());
                                Status.Add("TotalOtherExpense", dOtherExpense.ToString());
                                res.Add(Status);
                                jsonstring = js.Serialize(res);
                                jsonstring = jsonstring.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            // The session mismatch and the missing login row have separate
                            // messages, so a client can tell which check failed.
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
                    // The raw request string is used as the exception message, so it is returned
                    // inside StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // On error, outResult gets one dictionary with Status "error" and the exception
                // message, and that list becomes the JSON root.
                Temp = new Dictionary<string, object>();
                Temp.Add("Status", "error");
                Temp.Add("StatusMsg", ex.Message.ToString());
                outResult.Add(Temp);
                jsonstring = js.Serialize(outResult);
            }
            // This last replace runs on whichever string was produced, the success payload or the
            // error payload.
            return jsonstring.Replace("u0026", "&");
        }

        /// <summary>
        /// Lists a tour plan's other-expense rows after the same session check. Every column of the
        /// procedure's first table is copied into a dictionary per row, with two rewritten:
        /// CreatedDateTime as a date-only string and the receipt image name as a URL under
        /// sProfileDomainName.
        /// </summary>
        public string BM_Expense_Approval_Get_OtherExpense_List(string requestData)
        {
            string jsonstring = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            Dictionary<string, object> Temp;
            List<Dictionary<string, object>> outResult = new List<Dictionary<string, object>>();
            try
            {
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable requestDataTable = dataSet.Tables[0];
                    if (!requestDataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!requestDataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!requestDataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!requestDataTable.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!requestDataTable.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    string employeeId = Convert.ToString(requestDataTable.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(requestDataTable.Rows[0]["SessionId"]);
                    // A blank or whitespace TourPlanId becomes "0", and other values are trimmed.
                    // For example, " 45 " becomes "45" and "   " becomes "0", which is rejected
                    // after authentication.
                    string tourPlanId = Convert.ToString(requestDataTable.Rows[0]["TourPlanId"]).Trim() == "" ? "0" : Convert.ToString(requestDataTable.Rows[0]["TourPlanId"]).Trim();
                    string bmEmployeeId = Convert.ToString(requestDataTable.Rows[0]["BMEmployeeId"]);
                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> paramList = new List<SqlParameter>();
                    paramList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    object output = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramList.ToArray());

                    if (output != null)
                    {
                        string[] result = Convert.ToString(output).Split('|');
                        string generatedSessionId = Helper.Generate_N_Validate_Session(result[0], result[1]);

                        if (generatedSessionId == sessionId)
                        {
                            // This check runs only after the session check passes. A request with
                            // both a bad session and a blank id therefore reports the session
                            // error.
                            if (tourPlanId == "0")
                            {
                                throw new Exception("Invalid Tour Plan Id");
                            }
                            DataSet OutputDataSet = SqlHelper.ExecuteDataset(connString, "TourPlan_OtherExpense_Get_By_TourPlanId", tourPlanId);

                            // A plan with no other-expense rows returns "No Records Found." rather
                            // than an empty success list.
                            if (OutputDataSet.Tables.Count > 0 && OutputDataSet.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow oRow in OutputDataSet.Tables[0].Rows)
                                {
                                    Temp = new Dictionary<string, object>();
                                    // Column names from the procedure become the JSON keys
                                    // unchanged, in the procedure's column order.
                                    foreach (DataColumn oCol in OutputDataSet.Tables[0].Columns)
                                    {
                                        if (oCol.ColumnName == "CreatedDateTime")
                                        {
                                            // The value is turned into a string and parsed back
                                            // with Convert.ToDateTime in the current culture. It
                                            // is then formatted with a two-digit day and month and
                                            // a four-digit year. In a custom format string, '/' is
                                            // replaced by the current culture's date separator. A
                                            // DBNull date becomes "".
                                            Temp.Add(oCol.ColumnName, oRow[oCol] == System.DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(oRow[oCol])).ToString("dd/MM/yyyy"));
                                        }
                                        else if (oCol.ColumnName == "ExpenseRecieptImageName")
                                        {
                                            // The URL is sProfileDomainName, then
                                            // "/expense-type/", then the trimmed file name. For
                                            // example, "r1.jpg " gives sProfileDomainName +
                                            // "/expense-type/r1.jpg". A DBNull name gives a URL
                                            // ending in "/expense-type/".
                                            Temp.Add(oCol.ColumnName, sProfileDomainName + "/expense-type/" + Convert.ToString(oRow["ExpenseRecieptImageName"]).Trim());
                                        }
                                        else
                                            Temp.Add(oCol.ColumnName, oRow[oCol]);
                                    }
                                    // Each row of the first table gets its own dictionary, so
                                    // responseData has one entry per expense row.
                                    outResult.Add(Temp);
                                }
                                Dictionary<string, object> Status = new Dictionary<string, object>();
                                Status.Add("responseData", outResult);
                                Status.Add("Status", "success");
                                res.Add(Status);
                                jsonstring = js.Serialize(res);
                                jsonstring = jsonstring.Replace(@"\u0026", "&");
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
                Temp = new Dictionary<string, object>();
                Temp.Add("Status", "error");
                Temp.Add("StatusMsg", ex.Message.ToString());
                outResult.Add(Temp);
                jsonstring = js.Serialize(outResult);
            }

            return jsonstring.Replace("u0026", "&");
        }

        /// <summary>
        /// Commits the caller's approval or rejection of a BM's tour plan expenses. After the
        /// session check, it writes the overall decision with TourPlan_Expense_Approved_From_App
        /// and records a notification. It then updates the approved amount of each item listed in
        /// the request's OtherExpenseDetail table.
        /// </summary>
        public string BM_TourPlan_Approval_Commit_by_RM(string requestData)
        {
            string jsonstring = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            Dictionary<string, object> Temp;
            List<Dictionary<string, object>> outResult = new List<Dictionary<string, object>>();
            try
            {
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable requestDataTable = dataSet.Tables[0];
                    // The request must carry a second table named OtherExpenseDetail. If it is
                    // absent, this lookup returns null and the column checks below throw
                    // NullReferenceException, whose message becomes StatusMsg.
                    DataTable otherExpenseDT = dataSet.Tables["OtherExpenseDetail"];
                    if (!requestDataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!requestDataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!requestDataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!requestDataTable.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!requestDataTable.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!requestDataTable.Columns.Contains("Remark")) throw new Exception("Remark Missing");
                    if (!requestDataTable.Columns.Contains("DAAmount")) throw new Exception("DAAmount Missing");
                    if (!requestDataTable.Columns.Contains("IsApproved")) throw new Exception("IsApproved Missing");

                    // The item columns are validated together with the header columns before any
                    // database call. A missing column therefore produces no write.
                    if (!otherExpenseDT.Columns.Contains("TourPlanOtherExpenseId")) throw new Exception("TourPlanOtherExpenseId Missing in Other Expense Detail");
                    if (!otherExpenseDT.Columns.Contains("ApprovedAmount")) throw new Exception("ApprovedAmount Missing in Other Expense Detail");

                    string employeeId = Convert.ToString(requestDataTable.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(requestDataTable.Rows[0]["SessionId"]);
                    string tourPlanId = Convert.ToString(requestDataTable.Rows[0]["TourPlanId"]);
                    string Remark = Convert.ToString(requestDataTable.Rows[0]["Remark"]);
                    string bmEmployeeId = Convert.ToString(requestDataTable.Rows[0]["BMEmployeeId"]);
                    string daAmount = Convert.ToString(requestDataTable.Rows[0]["DAAmount"]);
                    string IsApproved = Convert.ToString(requestDataTable.Rows[0]["IsApproved"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> paramList = new List<SqlParameter>();
                    paramList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    object output = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramList.ToArray());

                    if (output != null)
                    {
                        string[] result = Convert.ToString(output).Split('|');
                        string generatedSessionId = Helper.Generate_N_Validate_Session(result[0], result[1]);

                        if (generatedSessionId == sessionId)
                        {

                            string[] paramName2 = { "@EmployeeId", "@TourPlanId", "@ApprovedAmount", "@ApprovedBy", "@Remark", "@IsApproved" };
                            // Values must line up with paramName2 by position. The BM employee
                            // goes to @EmployeeId, DAAmount to @ApprovedAmount and the
                            // authenticated caller to @ApprovedBy. DAAmount and IsApproved are
                            // passed as the strings read above.
                            object[] paramValue2 = { bmEmployeeId, tourPlanId, daAmount, employeeId, Remark, IsApproved };
                            paramList = new List<SqlParameter>();
                            paramList = SqlHelper.Set_SQL_Parameters(paramName2, paramValue2);
                            // The overall decision is written before the item updates, as separate
                            // calls. If a later step fails, the earlier writes have already run
                            // and the caller still receives the error JSON.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Expense_Approved_From_App", paramList.ToArray());
                            // Both ids are converted to long here, so a non-numeric EmployeeId or
                            // BMEmployeeId throws after the approval write. The same notification
                            // text is used for approval and rejection.
                            Add_Notification_Details(Convert.ToInt64(employeeId), "TourPlan Expenses Approved/Rejecetd.", "has Approved/Rejecetd TourPlan Expenses.", Convert.ToInt64(bmEmployeeId));

                            // Each row updates one expense item. TourPlanOtherExpenseId must
                            // convert to long and ApprovedAmount to double, so a DBNull or
                            // malformed value stops the loop at that row. An empty table skips the
                            // loop and still returns success.
                            if (otherExpenseDT.Rows.Count > 0)
                            {
                                foreach (DataRow dr in otherExpenseDT.Rows)
                                {
                                    long TourPlanOtherExpenseId = Convert.ToInt64(dr["TourPlanOtherExpenseId"]);
                                    double ApprovedAmount = Convert.ToDouble(dr["ApprovedAmount"]);
                                    string[] paramName3 = { "@TourplanOtherExpanseId", "@ExpenseApprovedAmount" };
                                    object[] paramValue3 = { TourPlanOtherExpenseId, ApprovedAmount };
                                    paramList = new List<SqlParameter>();
                                    paramList = SqlHelper.Set_SQL_Parameters(paramName3, paramValue3);
                                    SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_OtherExpense_ApproveUpdate_Other_Expense", paramList.ToArray());
                                }
                            }
                            // Unlike the read endpoints, success here has no responseData. Both
                            // StatusMsg and Status are "success".
                            Dictionary<string, object> Status = new Dictionary<string, object>();
                            Status.Add("StatusMsg", "success");
                            Status.Add("Status", "success");
                            res.Add(Status);
                            jsonstring = js.Serialize(res);
                            jsonstring = jsonstring.Replace(@"\u0026", "&");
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
                    // As in the other endpoints, an empty first table returns the request text as
                    // the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                Temp = new Dictionary<string, object>();
                Temp.Add("Status", "error");
                Temp.Add("StatusMsg", ex.Message.ToString());
                outResult.Add(Temp);
                jsonstring = js.Serialize(outResult);
            }
            return jsonstring.Replace("u0026", "&");
        }

        /// <summary>
        /// Checks that the ParentEmployeeId sent in the request is the caller's recorded parent. If
        /// so, it returns that parent's EmployeeCode, FirstName, DesignationName and
        /// ParentEmployeeCode. TourPlanDetailId must be present in the request for validation to
        /// pass.
        /// </summary>
        public string BM_Scan_For_JointFieldWork(string requestData)
        {
            string jsonstring = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            Dictionary<string, object> Temp;
            List<Dictionary<string, object>> outResult = new List<Dictionary<string, object>>();
            try
            {
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable requestDataTable = dataSet.Tables[0];
                    if (!requestDataTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!requestDataTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!requestDataTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!requestDataTable.Columns.Contains("ParentEmployeeId")) throw new Exception("ParentEmployeeId Missing");
                    if (!requestDataTable.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    string employeeId = Convert.ToString(requestDataTable.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(requestDataTable.Rows[0]["SessionId"]);
                    string ParentEmployeeId = Convert.ToString(requestDataTable.Rows[0]["ParentEmployeeId"]);
                    string TourPlanDetailId = Convert.ToString(requestDataTable.Rows[0]["TourPlanDetailId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> paramList = new List<SqlParameter>();
                    paramList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    object output = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramList.ToArray());

                    if (output != null)
                    {
                        string[] result = Convert.ToString(output).Split('|');
                        string generatedSessionId = Helper.Generate_N_Validate_Session(result[0], result[1]);

                        if (generatedSessionId == sessionId)
                        {
                            // The caller's id is passed as a parameter value to look up its stored
                            // parent. A DBNull result is read as "0" in the comparison below.
                            object scalar = SqlHelper.ExecuteScalar(connString, "EmployeeMaster_Get_ParentEmployeeId", employeeId);

                            // The ids are compared as strings, so they must match character for
                            // character. For example, "7" and "07" differ and lead to "Parent
                            // Employee is not valid.".
                            if (ParentEmployeeId == Convert.ToString((scalar == System.DBNull.Value ? "0" : Convert.ToString(scalar))))
                            {
                                DataSet OutputDataSet = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get", ParentEmployeeId);

                                // If the parent lookup returns no rows, the response is still
                                // success, with an empty responseData list.
                                if (OutputDataSet.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow oRow in OutputDataSet.Tables[0].Rows)
                                    {
                                        Temp = new Dictionary<string, object>();
                                        foreach (DataColumn oCol in OutputDataSet.Tables[0].Columns)
                                        {
                                            // Only these four columns are copied, and the others
                                            // from EmployeeMaster_Get are dropped. DBNull values
                                            // become empty strings.
                                            if (oCol.ColumnName == "EmployeeCode" || oCol.ColumnName == "FirstName" || oCol.ColumnName == "DesignationName" || oCol.ColumnName == "ParentEmployeeCode")
                                            {
                                                Temp.Add(oCol.ColumnName, oRow[oCol] == System.DBNull.Value ? "" : Convert.ToString(oRow[oCol]));
                                            }
                                        }
                                        outResult.Add(Temp);
                                    }
                                }
                                Dictionary<string, object> Status = new Dictionary<string, object>();
                                Status.Add("responseData", outResult);
                                Status.Add("Status", "success");
                                res.Add(Status);
                            }
                            else
                            {
                                throw new Exception("Parent Employee is not valid.");
                            }
                            // Serialization is reached only when the parents matched, because the
                            // else branch throws.
                            jsonstring = js.Serialize(res);
                            jsonstring = jsonstring.Replace(@"\u0026", "&");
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
                Temp = new Dictionary<string, object>();
                Temp.Add("Status", "error");
                Temp.Add("StatusMsg", ex.Message.ToString());
                outResult.Add(Temp);
                jsonstring = js.Serialize(outResult);
            }

            return jsonstring.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns statistics for the caller. Each of tables 1 to 12 of Get_BM_Statictics for iYear
        /// contributes one entry with MonthName and OrderAmount. Overall totals come from table 0,
        /// and totals for iYear and iMonth come from two further procedures.
        /// </summary>
        public string Get_BM_Statictics(string requestData)
        {
            string jsonstring = "";
            // Here temp collects the per-table entries and becomes responseData, and res is the
            // outer array. On error, temp receives the error dictionary and is serialized on its
            // own.
            JavaScriptSerializer serilaizer = new JavaScriptSerializer();
            List<Dictionary<string, object>> temp = new List<Dictionary<string, object>>();
            Dictionary<string, object> tempRes;
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            try
            {
                DataSet requestDataSet = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable requestTable = requestDataSet.Tables[0];
                    if (!requestTable.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!requestTable.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!requestTable.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!requestTable.Columns.Contains("iYear")) throw new Exception("Year Missing");
                    if (!requestTable.Columns.Contains("iMonth")) throw new Exception("Month Missing");

                    string employeeId = Convert.ToString(requestTable.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(requestTable.Rows[0]["SessionId"]);
                    // iYear and iMonth must convert to int, or the conversion message is returned.
                    // iMonth is used only for the two month totals, not for the twelve-table list.
                    int iYear = Convert.ToInt32(requestTable.Rows[0]["iYear"]);
                    int iMonth = Convert.ToInt32(requestTable.Rows[0]["iMonth"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> paramList = new List<SqlParameter>();
                    paramList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    object LoginResult = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramList.ToArray());

                    if (LoginResult != null)
                    {
                        string[] result = Convert.ToString(LoginResult).Split('|');
                        string generatedSessionId = Helper.Generate_N_Validate_Session(result[0], result[1]);

                        if (generatedSessionId == sessionId)
                        {
                            // The employee code and designation come from the first row of this
                            // lookup. EmployeeId must parse as a long after trimming, or the
                            // FormatException message is returned.
                            DataSet DynamicSearch = Helper.Get_Employee_Designation_By_EmployeeId(Convert.ToInt64(employeeId.Trim()));
                            if (DynamicSearch != null && DynamicSearch.Tables.Count > 0)
                            {
                                // A null or table-less result and an empty first table both
                                // produce the same message, which names the EmployeeId.
                                if (DynamicSearch.Tables[0].Rows.Count > 0)
                                {
                                    string EmployeeCode = Convert.ToString(DynamicSearch.Tables[0].Rows[0]["EmployeeCode"]);
                                    int DesignationId = Convert.ToInt32(DynamicSearch.Tables[0].Rows[0]["DesignationId"]);

                                    string[] paramName2 = { "@DesignationId", "@EmployeeCode", "@EmployeeId", "@Year" };
                                    object[] paramValue2 = { DesignationId, EmployeeCode, employeeId, iYear };
                                    List<SqlParameter> paramList2 = new List<SqlParameter>();
                                    paramList2 = SqlHelper.Set_SQL_Parameters(paramName2, paramValue2);

                                    DataSet OutputDataSet = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Get_BM_Statictics", paramList2.ToArray());
                                    // The procedure must return at least 13 tables: table 0 with
                                    // the totals and tables 1 to 12 read by index. Fewer tables,
                                    // or no row in table 0, give the generic administrator
                                    // message.
                                    if (OutputDataSet != null && OutputDataSet.Tables.Count > 12)
                                    {
                                        if (OutputDataSet.Tables[0].Rows.Count > 0)
                                        {
                                            // Tables 1 to 12 are read in order, and each adds at
                                            // most one entry from its first row. An empty table is
                                            // skipped, so the list can hold fewer than twelve
                                            // entries and a position does not stand for a fixed
                                            // table index.
                                            for (int i = 1; i <= 12; i++)
                                            {
                                                if (OutputDataSet.Tables[i].Rows.Count > 0)
                                                {
                                                    foreach (DataRow row in OutputDataSet.Tables[i].Rows)
                                                    {
                                                        tempRes = new Dictionary<string, object>();
                                                        // The column loop exists only to run once and add
                                                        // two keys. If the table had no columns, an empty
                                                        // dictionary would still be added.
                                                        foreach (DataColumn col in OutputDataSet.Tables[i].Columns)
                                                        {
                                                            tempRes.Add("MonthName", row["MonthName"].ToString());
                                                            // OrderAmount is the trimmed TotalAmount text, or
                                                            // "0" when that text is empty or whitespace. DBNull
                                                            // prints as "" and so also becomes "0". For example,
                                                            // " 2500.00 " gives "2500.00".
                                                            tempRes.Add("OrderAmount", (row["TotalAmount"].ToString() != "" && row["TotalAmount"] != null ? (row["TotalAmount"].ToString().Trim().Length > 0 ? row["TotalAmount"].ToString().Trim() : "0") : "0"));
                                                            break;
                                                        }
                                                        temp.Add(tempRes);
                                                        break;
                                                    }
                                                }
                                            }

                                            tempRes = new Dictionary<string, object>();
                                            // The three totals come from the first row of table 0,
                                            // as strings. They sit in the same dictionary as
                                            // responseData and Status.
                                            tempRes.Add("TotalBusinessPartners", OutputDataSet.Tables[0].Rows[0]["TotalBusinessPartners"].ToString());
                                            tempRes.Add("TotalOrders", OutputDataSet.Tables[0].Rows[0]["TotalOrders"].ToString());
                                            tempRes.Add("TotalVisits", OutputDataSet.Tables[0].Rows[0]["TotalVisits"].ToString());

                                            string[] paramName3 = { "@EmployeeId", "@Year", "@Month" };
                                            object[] paramValue3 = { employeeId, iYear, iMonth };
                                            List<SqlParameter> paramList3 = new List<SqlParameter>();
                                            paramList3 = SqlHelper.Set_SQL_Parameters(paramName3, paramValue3);

                                            // Each key is added only when the procedure's first
                                            // table has a row. Clients must therefore treat
                                            // TotalMonthlyVisit and TotalMonthlyOrders as
                                            // optional.
                                            DataSet MonthlyVisitDataSet = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Get_BM_Visited_Total", paramList3.ToArray());
                                            if (MonthlyVisitDataSet.Tables[0].Rows.Count > 0)
                                            {
                                                tempRes.Add("TotalMonthlyVisit", MonthlyVisitDataSet.Tables[0].Rows[0]["TotalMonthlyVisit"].ToString());
                                            }

                                            string[] paramName4 = { "@EmployeeId", "@Year", "@Month" };
                                            object[] paramValue4 = { employeeId, iYear, iMonth };
                                            List<SqlParameter> paramList4 = new List<SqlParameter>();
                                            paramList4 = SqlHelper.Set_SQL_Parameters(paramName4, paramValue4);

                                            // The order total takes the same employee, year and
                                            // month values as the visit total, in a separate
                                            // procedure call.
                                            DataSet MonthlyOrderDataSet = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Get_BM_Monthly_Order_Total", paramList4.ToArray());
                                            if (MonthlyOrderDataSet.Tables[0].Rows.Count > 0)
                                            {
                                                tempRes.Add("TotalMonthlyOrders", MonthlyOrderDataSet.Tables[0].Rows[0]["TotalMonthlyOrders"].ToString());
                                            }

                                            // The per-table entries are attached last, under
                                            // responseData, next to the totals.
                                            tempRes.Add("responseData", temp);
                                            tempRes.Add("Status", "success");
                                            res.Add(tempRes);
                                            jsonstring = serilaizer.Serialize(res);
                                            jsonstring = jsonstring.Replace(@"\u0026", "&");
                                        }
                                        else
                                        {
                                            throw new Exception("Something went wrong, please contact to administrator");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("Something went wrong, please contact to administrator");
                                    }
                                }
                                else
                                {
                                    throw new Exception("Check Employee Status and Designation Status Or there's no Business Manager with EmployeeId = " + employeeId);
                                }
                            }
                            else
                            {
                                throw new Exception("Check Employee Status and Designation Status Or there's no Business Manager with EmployeeId = " + employeeId);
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
                // On error, the message is returned in a dictionary appended to temp, and temp is
                // serialized as the JSON root.
                tempRes = new Dictionary<string, object>();
                tempRes.Add("Status", "error");
                tempRes.Add("StatusMsg", ex.Message.ToString());
                temp.Add(tempRes);
                jsonstring = serilaizer.Serialize(temp);
            }
            return jsonstring.Replace("u0026", "&");
        }
    }
}
