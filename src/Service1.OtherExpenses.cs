/*
 * Serves tour-plan expense requests from a mobile client as JSON-in, JSON-out methods. They list,
 * save and delete a tour plan's other expenses, submit a tour plan claim, and list the claimed
 * tour plans found for BMEmployeeId in a month. Each method parses the request text with
 * Helper.convertJsonStringToDataSet and reads only the first row of the first table. It then
 * authenticates by rebuilding the server session id from the
 * Login_Get_By_EmployeeId_4_App_Authentication result and comparing it with the client's
 * SessionId. Only after that check does it run its own stored procedure through SqlHelper against
 * connString, and every exception becomes an error entry in the returned JSON array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns one tour plan's other-expense rows as a one-element array holding responseData
        /// (one column-to-value map per row) and Status "success", with the creation date
        /// reformatted and the receipt image name turned into a URL.
        /// </summary>
        public string Employee_TourPlan_OtherExpense_Get_By_TourPlanId(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            // odata collects the row maps on success and the single error map in the catch, while
            // katarowList holds the outer success envelope, so the two paths serialize different
            // lists.
            List<Dictionary<string, object>> odata = new List<Dictionary<string, object>>();
            Dictionary<string, object> orow;
            List<Dictionary<string, object>> katarowList = new List<Dictionary<string, object>>();
            try
            {
                string sTourPlanId;
                // Only Tables[0] is used; if the parsed DataSet has no table, this indexer throws
                // and the catch reports its message.
                DataSet Ods = Helper.convertJsonStringToDataSet(requestData);
                if (Ods.Tables[0].Rows.Count > 0)
                {
                    DataTable Ot = Ods.Tables[0];

                    // DataColumnCollection.Contains matches names case-insensitively, so the
                    // "SessionID" check also covers the "SessionId" value read below; DeviceID
                    // must be present but its value is not read.
                    if (!Ot.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!Ot.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!Ot.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!Ot.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");

                    string sEmployeeId = Convert.ToString(Ot.Rows[0]["EmployeeId"]);
                    string sclientSessionId = Convert.ToString(Ot.Rows[0]["SessionId"]);
                    // A blank or whitespace-only TourPlanId becomes "0", which is rejected only
                    // after authentication, so a caller with a bad session gets the session error
                    // first.
                    if (Convert.ToString(Ot.Rows[0]["TourPlanId"]).Trim() == "")
                    {
                        sTourPlanId = "0";
                    }
                    else
                    {
                        sTourPlanId = Convert.ToString(Ot.Rows[0]["TourPlanId"]).Trim();
                    }

                    // The authentication lookup takes only EmployeeId; a null scalar, meaning no
                    // row came back, is reported as "Invalid SessionId or EmployeeId.".
                    string[] paramIds = { "@EmployeeId" };
                    object[] paramvalues = { sEmployeeId };
                    List<SqlParameter> Params = new List<SqlParameter>();
                    Params = SqlHelper.Set_SQL_Parameters(paramIds, paramvalues);
                    Object svrsessionIdObject = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Params.ToArray());
                    if (svrsessionIdObject != null)
                    {
                        // The scalar is split on '|' and its first two pieces feed
                        // Generate_N_Validate_Session; a value without '|' makes arr_C_ID[1] throw
                        // IndexOutOfRangeException, which the catch returns as the error message.
                        string[] arr_C_ID = Convert.ToString(svrsessionIdObject).Split('|');
                        string serversessionId = Helper.Generate_N_Validate_Session(arr_C_ID[0], arr_C_ID[1]);
                        // This is an ordinal comparison, so a client id differing only in case or
                        // surrounding spaces is refused.
                        if (serversessionId == sclientSessionId)
                        {
                            if (sTourPlanId == "0")
                            {
                                throw new Exception("Invalid Tour Plan Id");
                            }
                            // This ExecuteDataset overload receives the tour plan id as a
                            // positional value instead of a named SqlParameter.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "TourPlan_OtherExpense_Get_By_TourPlanId", sTourPlanId);
                            // An empty result counts as failure, so a tour plan with no expenses
                            // yields Status "error" with "No Records Found." rather than an empty
                            // responseData list.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow odr in ds.Tables[0].Rows)
                                {
                                    orow = new Dictionary<string, object>();
                                    foreach (DataColumn col in ds.Tables[0].Columns)
                                    {
                                        if (col.ColumnName == "CreatedDateTime")
                                        {
                                            // The value is turned into text, parsed back with the
                                            // current culture, and written as two-digit day,
                                            // two-digit month and four-digit year; DBNull becomes
                                            // "".
                                            orow.Add(col.ColumnName, odr[col] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(odr[col])).ToString("dd/MM/yyyy"));
                                        }
                                        else if (col.ColumnName == "ExpenseRecieptImageName")
                                        {
                                            // The stored file name becomes a URL, e.g. stored
                                            // "12_3_45.jpg" gives sProfileDomainName +
                                            // "/expense-type/12_3_45.jpg"; a DBNull or blank name
                                            // still yields a URL ending in "/expense-type/".
                                            orow.Add(col.ColumnName, sProfileDomainName + "/expense-type/" + Convert.ToString(odr["ExpenseRecieptImageName"]).Trim());
                                        }
                                        else
                                            orow.Add(col.ColumnName, odr[col]);
                                    }
                                    odata.Add(orow);
                                }

                                // The rows are wrapped in one outer map, so the client always
                                // receives a one-element array whose responseData holds the rows.
                                orow = new Dictionary<string, object>();
                                orow.Add("responseData", odata);
                                orow.Add("Status", "success");
                                katarowList.Add(orow);
                                result = oSerializer.Serialize(katarowList);
                                // Turns the serializer's escaped ampersands back into literal & so
                                // URLs and text read as stored.
                                result = result.Replace(@"\u0026", "&");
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
                    // When the first table has no rows, the raw request text itself becomes the
                    // error message.
                    throw new Exception(requestData);
                }

            }
            catch (Exception ex)
            {
                // Any exception from validation, helpers or the database ends here and is returned
                // as [{"Status":"error","StatusMsg":message}].
                orow = new Dictionary<string, object>();
                orow.Add("Status", "error");
                orow.Add("StatusMsg", ex.Message.ToString());
                odata.Add(orow);
                result = oSerializer.Serialize(odata);
            }
            // This replacement matches the letters u0026 without a backslash and runs on both the
            // success and error text; on the success path the escaped form was already replaced
            // above.
            return result.Replace("u0026", "&");
        }


        /// <summary>
        /// Saves one other-expense record for a tour plan, first writing the receipt image to disk
        /// when image content is sent, and returns a one-element success or error array.
        /// </summary>
        public string Employee_TourPlan_OtherExpense_Save(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            List<Dictionary<string, object>> odata = new List<Dictionary<string, object>>();
            Dictionary<string, object> orow;
            List<Dictionary<string, object>> katarowList = new List<Dictionary<string, object>>();
            try
            {
                DataSet Ods = Helper.convertJsonStringToDataSet(requestData);
                if (Ods.Tables[0].Rows.Count > 0)
                {
                    DataTable Ot = Ods.Tables[0];
                    // All eleven fields must exist as columns, though any may be empty; their
                    // values are read as text and passed on without format checks.
                    if (!Ot.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!Ot.Columns.Contains("SessionId")) throw new Exception("SessionId Missing");
                    if (!Ot.Columns.Contains("TourPlanOtherExpenseId")) throw new Exception("TourPlanOtherExpenseId Missing");
                    if (!Ot.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!Ot.Columns.Contains("ExpenseTypeId")) throw new Exception("ExpenseTypeId Missing");
                    if (!Ot.Columns.Contains("ReceiptNo")) throw new Exception("ReceiptNo Missing");
                    if (!Ot.Columns.Contains("ExpenseAmount")) throw new Exception("ExpenseAmount Missing");
                    if (!Ot.Columns.Contains("Remark")) throw new Exception("Remark Missing");
                    if (!Ot.Columns.Contains("ExpenseRecieptImageName")) throw new Exception("ExpenseRecieptImageName Missing");
                    if (!Ot.Columns.Contains("TravelType")) throw new Exception("TravelType Missing");
                    if (!Ot.Columns.Contains("TravelMode")) throw new Exception("TravelMode Missing");

                    string sEmployeeId = Convert.ToString(Ot.Rows[0]["EmployeeId"]);
                    string sclientSessionId = Convert.ToString(Ot.Rows[0]["SessionId"]);
                    string sTourPlanId = Convert.ToString(Ot.Rows[0]["TourPlanId"]);
                    String sTourPlanOtherExpenseId = Convert.ToString(Ot.Rows[0]["TourPlanOtherExpenseId"]); ;
                    string sExpenseId = Convert.ToString(Ot.Rows[0]["ExpenseTypeId"]);
                    string sExpenseAmount = Convert.ToString(Ot.Rows[0]["ExpenseAmount"]);
                    string sRemark = Convert.ToString(Ot.Rows[0]["Remark"]);
                    // Despite its name, this field carries Base64 image content that is decoded
                    // below; newline characters are removed before decoding.
                    string sExpenseRecieptImageName = Convert.ToString(Ot.Rows[0]["ExpenseRecieptImageName"]).Replace("\n", "");
                    string sReceiptNo = Convert.ToString(Ot.Rows[0]["ReceiptNo"]);
                    String sTravelType = Convert.ToString(Ot.Rows[0]["TravelType"]);
                    string sTravelMode = Convert.ToString(Ot.Rows[0]["TravelMode"]);
                    // sProfileImageName is the value stored in the record; it stays "" when no
                    // image is sent, so a save without an image stores an empty name.
                    string sProfileImageName = "";
                    string[] paramIds2 = { "@EmployeeId" };
                    object[] paramvalues2 = { sEmployeeId };
                    List<SqlParameter> Params2 = new List<SqlParameter>();
                    Params2 = SqlHelper.Set_SQL_Parameters(paramIds2, paramvalues2);
                    // Same session check as the other methods: look up the employee's stored
                    // value, rebuild the server session id and compare it with the client's.
                    Object svrsessionIdObject = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Params2.ToArray());
                    if (svrsessionIdObject != null)
                    {
                        string[] arr_C_ID = Convert.ToString(svrsessionIdObject).Split('|');
                        string serversessionId = Helper.Generate_N_Validate_Session(arr_C_ID[0], arr_C_ID[1]);
                        if (serversessionId == sclientSessionId)
                        {

                            byte[] myByte = null;
                            // Whitespace-only content counts as no image; content
                            // Convert.FromBase64String cannot decode throws FormatException, which
                            // is reported before anything is written or saved.
                            if (sExpenseRecieptImageName.Trim().Length > 0)
                            {
                                myByte = Convert.FromBase64String(sExpenseRecieptImageName);
                                // The name is derived from ids, e.g. TourPlanId 12, ExpenseTypeId
                                // 3, EmployeeId 45 give "12_3_45.jpg"; WriteAllBytes overwrites,
                                // so a later receipt for the same tour, type and employee replaces
                                // the earlier file.
                                sProfileImageName = sTourPlanId.ToString() + "_" + sExpenseId.ToString() + "_" + sEmployeeId.ToString() + ".jpg";
                                // MapPath resolves "expense-type/" against the current HTTP
                                // request, so this needs HttpContext.Current; the listing method
                                // builds receipt URLs with the same expense-type segment.
                                string ExpenseRecieptFolder = System.IO.Path.GetFullPath(System.Web.HttpContext.Current.Server.MapPath("expense-type/"));
                                // A trailing separator is added so the StartsWith test below
                                // cannot accept a sibling folder whose name merely begins with the
                                // same text.
                                if (!ExpenseRecieptFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                                {
                                    ExpenseRecieptFolder += System.IO.Path.DirectorySeparatorChar;
                                }
                                String ExpenseRecieptImagePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(ExpenseRecieptFolder, sProfileImageName));
                                // Because the name is built from request values, a separator or
                                // ".." inside an id would move the path out of the folder or
                                // change the file name; either case is rejected before writing.
                                if (!ExpenseRecieptImagePath.StartsWith(ExpenseRecieptFolder, StringComparison.OrdinalIgnoreCase)
                                    || System.IO.Path.GetFileName(ExpenseRecieptImagePath) != sProfileImageName)
                                {
                                    throw new Exception("Invalid TourPlanId or ExpenseTypeId.");
                                }
                                // The file is written before the stored procedure runs, so a save
                                // that fails afterwards still leaves the image on disk.
                                System.IO.File.WriteAllBytes(ExpenseRecieptImagePath, myByte);
                            }
                            // Names and values are matched by position; the procedure parameter is
                            // spelled @RecieptNo while the request column is ReceiptNo.
                            string[] paramIds1 = { "@TourPlanOtherExpenseId", "@TourPlanId", "@ExpenseTypeId", "@RecieptNo", "@ExpenseAmount", "@Remark", "@ExpenseRecieptImageName", "@TravelType", "@TravelMode" };
                            object[] paramvalues1 = { sTourPlanOtherExpenseId, sTourPlanId, sExpenseId, sReceiptNo, sExpenseAmount, sRemark, sProfileImageName, sTravelType, sTravelMode };
                            List<SqlParameter> Params1 = new List<SqlParameter>();
                            Params1 = SqlHelper.Set_SQL_Parameters(paramIds1, paramvalues1);
                            // The scalar returned here is ignored; success is reported whenever
                            // the call does not throw.
                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_OtherExpense_Save_From_App", Params1.ToArray());
                            orow = new Dictionary<string, object>();
                            orow.Add("Status", "success");
                            orow.Add("StatusMsg", "Expense Details Successfull Saved");
                            odata.Add(orow);
                            result = oSerializer.Serialize(odata);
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
                orow = new Dictionary<string, object>();
                orow.Add("Status", "error");
                orow.Add("StatusMsg", ex.Message.ToString());
                odata.Add(orow);
                result = oSerializer.Serialize(odata);
            }
            return result;
        }

        /// <summary>
        /// Deletes one other-expense record by TourPlanOtherExpenseId after the session check and
        /// returns a one-element success or error array; no receipt file is removed here.
        /// </summary>
        public string Employee_TourPlan_OtherExpense_Delete(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            List<Dictionary<string, object>> odata = new List<Dictionary<string, object>>();
            Dictionary<string, object> orow;
            List<Dictionary<string, object>> katarowList = new List<Dictionary<string, object>>();
            try
            {
                DataSet Ods = Helper.convertJsonStringToDataSet(requestData);
                if (Ods.Tables[0].Rows.Count > 0)
                {
                    DataTable Ot = Ods.Tables[0];
                    // Only EmployeeId and TourPlanOtherExpenseId are checked; a missing SessionId
                    // column makes the row indexer below throw, which also ends in an error
                    // response.
                    if (!Ot.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // This message is just the column name, without the "Missing" suffix used
                    // elsewhere.
                    if (!Ot.Columns.Contains("TourPlanOtherExpenseId")) throw new Exception("TourPlanOtherExpenseId");
                    string sEmployeeId = Convert.ToString(Ot.Rows[0]["EmployeeId"]);
                    string sclientSessionId = Convert.ToString(Ot.Rows[0]["SessionId"]);
                    string sTourPlanOtherExpenseId = Convert.ToString(Ot.Rows[0]["TourPlanOtherExpenseId"]);
                    string[] paramIds2 = { "@EmployeeId" };
                    object[] paramvalues2 = { sEmployeeId };
                    List<SqlParameter> Params2 = new List<SqlParameter>();
                    Params2 = SqlHelper.Set_SQL_Parameters(paramIds2, paramvalues2);
                    Object svrsessionIdObject = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Params2.ToArray());
                    if (svrsessionIdObject != null)
                    {
                        string[] arr_C_ID = Convert.ToString(svrsessionIdObject).Split('|');
                        string serversessionId = Helper.Generate_N_Validate_Session(arr_C_ID[0], arr_C_ID[1]);
                        // Nothing is deleted unless the rebuilt server session id equals the
                        // client's SessionId.
                        if (serversessionId == sclientSessionId)
                        {
                            string[] paramIds1 = { "@TourPlanOtherExpenseId" };
                            object[] paramvalues1 = { sTourPlanOtherExpenseId };
                            List<SqlParameter> Params1 = new List<SqlParameter>();
                            Params1 = SqlHelper.Set_SQL_Parameters(paramIds1, paramvalues1);
                            // The delete is keyed only on the expense id, and the success message
                            // is returned whenever this call does not throw.
                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_OtherExpense_Delete", Params1.ToArray());
                            orow = new Dictionary<string, object>();
                            orow.Add("Status", "success");
                            orow.Add("StatusMsg", "Expense Details Successfull Deleted");
                            odata.Add(orow);
                            result = oSerializer.Serialize(odata);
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
                orow = new Dictionary<string, object>();
                orow.Add("Status", "error");
                orow.Add("StatusMsg", ex.Message.ToString());
                odata.Add(orow);
                result = oSerializer.Serialize(odata);
            }
            return result;
        }


        /// <summary>
        /// Submits a tour plan claim: adds the daily allowance to the stored total of that tour's
        /// other expenses and saves the sum with IsClaimed set.
        /// </summary>
        public string Employee_TourPlan_Claim_Expense(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            List<Dictionary<string, object>> odata = new List<Dictionary<string, object>>();
            Dictionary<string, object> orow;
            List<Dictionary<string, object>> katarowList = new List<Dictionary<string, object>>();
            try
            {
                DataSet Ods = Helper.convertJsonStringToDataSet(requestData);
                if (Ods.Tables[0].Rows.Count > 0)
                {
                    DataTable Ot = Ods.Tables[0];

                    if (!Ot.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // DeviceID is required but its value is not read.
                    if (!Ot.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!Ot.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!Ot.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!Ot.Columns.Contains("DailyAllowance")) throw new Exception("DailyAllowance Missing");
                    if (!Ot.Columns.Contains("Fare")) throw new Exception("Fare Missing");

                    string sEmployeeId = Convert.ToString(Ot.Rows[0]["EmployeeId"]);
                    string sclientSessionId = Convert.ToString(Ot.Rows[0]["SessionId"]);
                    string sTourPlanId = Convert.ToString(Ot.Rows[0]["TourPlanId"]);
                    string sDailyAllowance = Convert.ToString(Ot.Rows[0]["DailyAllowance"]);
                    double sFare = Convert.ToDouble(Ot.Rows[0]["Fare"]);
                    string[] paramIds2 = { "@EmployeeId" };
                    object[] paramvalues2 = { sEmployeeId };
                    List<SqlParameter> Params2 = new List<SqlParameter>();
                    Params2 = SqlHelper.Set_SQL_Parameters(paramIds2, paramvalues2);
                    Object svrsessionIdObject = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Params2.ToArray());
                    if (svrsessionIdObject != null)
                    {
                        // The totals stay 0 unless the session check passes.
                        double dDAExpense = 0;
                        double dOtherExpense = 0;
                        double dTotalExpense = 0;
                        string[] arr_C_ID = Convert.ToString(svrsessionIdObject).Split('|');
                        string serversessionId = Helper.Generate_N_Validate_Session(arr_C_ID[0], arr_C_ID[1]);
                        if (serversessionId == sclientSessionId)
                        {

                            // DailyAllowance is parsed only here, after authentication, and
                            // TourPlanId must convert to Int64 for the other-expense total lookup.
                            dDAExpense = Convert.ToDouble(sDailyAllowance);
                            dOtherExpense = Get_OtherExpense_Total(Convert.ToInt64(sTourPlanId), connString);
                            // Fare is not part of the total: DailyAllowance 500 with other
                            // expenses totalling 250 gives TotalExpense 750, while Fare goes to
                            // its own parameter.
                            dTotalExpense = dDAExpense + dOtherExpense;
                            string[] paramIds1 = { "@TourplanExpenseId", "@EmployeeId", "@TourPlanId", "@TotalExpense", "@IsClaimed", "@DailyAllowance", "@Fare" };
                            // TourplanExpenseId 0 and IsClaimed 1 are the same for every call;
                            // DailyAllowance is passed as the original text and Fare as the
                            // converted double.
                            object[] paramvalues1 = { 0, sEmployeeId, sTourPlanId, dTotalExpense, 1, sDailyAllowance, sFare };
                            List<SqlParameter> Params1 = new List<SqlParameter>();
                            Params1 = SqlHelper.Set_SQL_Parameters(paramIds1, paramvalues1);
                            // The affected-row count from ExecuteNonQuery is not checked; success
                            // follows whenever no exception is thrown.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Expense_Save", Params1.ToArray());
                            long empParentId = Helper.getParentEmployeeId(Convert.ToInt64(sEmployeeId), connString);
                            orow = new Dictionary<string, object>();
                            orow.Add("StatusMsg", "Tour Plan Expense successfully submitted.");
                            orow.Add("Status", "success");
                            // Unlike the listing methods, this success response carries only
                            // StatusMsg and Status, without responseData.
                            katarowList.Add(orow);
                            result = oSerializer.Serialize(katarowList);
                            result = result.Replace(@"\u0026", "&");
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
                orow = new Dictionary<string, object>();
                orow.Add("Status", "error");
                orow.Add("StatusMsg", ex.Message.ToString());
                odata.Add(orow);
                result = oSerializer.Serialize(odata);
            }
            return result.Replace("u0026", "&");
        }

        /// <summary>
        /// Lists the tour plans returned for BMEmployeeId in a given month and year, keeping only
        /// those whose executed status for the requesting EmployeeId is "Claimed".
        /// </summary>
        public string BM_Expense_Approval_Search_Tour_By_MonthYear(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            List<Dictionary<string, object>> odata = new List<Dictionary<string, object>>();
            Dictionary<string, object> orow;
            List<Dictionary<string, object>> katarowList = new List<Dictionary<string, object>>();
            try
            {
                DataSet Ods = Helper.convertJsonStringToDataSet(requestData);
                if (Ods.Tables[0].Rows.Count > 0)
                {
                    DataTable Ot = Ods.Tables[0];

                    if (!Ot.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!Ot.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!Ot.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!Ot.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!Ot.Columns.Contains("TourPlanMonth")) throw new Exception("TourPlanMonth Missing");
                    if (!Ot.Columns.Contains("TourPlanYear")) throw new Exception("TourPlanYear Missing");

                    string sEmployeeId = Convert.ToString(Ot.Rows[0]["EmployeeId"]);
                    string sclientSessionId = Convert.ToString(Ot.Rows[0]["SessionId"]);
                    // Month and year are passed to the procedure as the text received; their
                    // format is not checked here.
                    string sMonth = Convert.ToString(Ot.Rows[0]["TourPlanMonth"]);
                    string sYear = Convert.ToString(Ot.Rows[0]["TourPlanYear"]);
                    string sBMEmployeeId = Convert.ToString(Ot.Rows[0]["BMEmployeeId"]);
                    string[] paramIds2 = { "@EmployeeId" };
                    object[] paramvalues2 = { sEmployeeId };
                    List<SqlParameter> Params2 = new List<SqlParameter>();
                    Params2 = SqlHelper.Set_SQL_Parameters(paramIds2, paramvalues2);
                    Object svrsessionIdObject = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", Params2.ToArray());
                    if (svrsessionIdObject != null)
                    {
                        string[] arr_C_ID = Convert.ToString(svrsessionIdObject).Split('|');
                        string serversessionId = Helper.Generate_N_Validate_Session(arr_C_ID[0], arr_C_ID[1]);
                        if (serversessionId == sclientSessionId)
                        {
                            // BMEmployeeId is sent under the @EmployeeId parameter name, while the
                            // request's EmployeeId is used for the session and status checks.
                            string[] paramIds1 = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            object[] paramvalues1 = { sBMEmployeeId, sMonth, sYear };
                            List<SqlParameter> Params1 = new List<SqlParameter>();
                            Params1 = SqlHelper.Set_SQL_Parameters(paramIds1, paramvalues1);
                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_BMID_TourMonthYear", Params1.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow odr in ds.Tables[0].Rows)
                                {
                                    // One extra status query runs for each returned tour plan,
                                    // using the requesting EmployeeId; rows whose status is
                                    // anything but "Claimed" are dropped.
                                    string sTour_Claimed_Status = Employee_TourPlan_Executed_Status(Convert.ToInt64(sEmployeeId), Convert.ToInt64(odr["TourPlanId"]), connString);
                                    if (sTour_Claimed_Status == "Claimed")
                                    {
                                        orow = new Dictionary<string, object>();
                                        // Only TourPlanDate, BPCount, TourPlanName and TourPlanId
                                        // are copied; any other result column is left out of the
                                        // row map.
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            if (col.ColumnName == "TourPlanDate")
                                            {
                                                // Unlike the expense listing, the value is converted
                                                // directly rather than through text, then written as
                                                // day/month/year.
                                                orow.Add(col.ColumnName, odr[col] == DBNull.Value ? "" : Convert.ToDateTime(odr[col]).ToString("dd/MM/yyyy"));
                                            }
                                            else if (col.ColumnName == "BPCount" || col.ColumnName == "TourPlanName")
                                            {
                                                orow.Add(col.ColumnName, odr[col] == DBNull.Value ? "" : Convert.ToString(odr[col]));
                                            }
                                            else if (col.ColumnName == "TourPlanId")
                                            {
                                                // Status is added right after TourPlanId, so each
                                                // kept row reports "Claimed".
                                                orow.Add(col.ColumnName, odr[col] == DBNull.Value ? "" : Convert.ToString(odr[col]));
                                                orow.Add("Status", sTour_Claimed_Status);
                                            }

                                        }
                                        odata.Add(orow);
                                    }
                                }

                                // Two empty cases differ: no tour plans at all throws "No Records
                                // Found." into the catch, while tour plans that are all unclaimed
                                // produce an envelope with "No Records Found" and Status "error".
                                if (odata.Count() > 0)
                                {
                                    orow = new Dictionary<string, object>();
                                    orow.Add("responseData", odata);
                                    orow.Add("Status", "success");
                                    katarowList.Add(orow);
                                }
                                else
                                {
                                    orow = new Dictionary<string, object>();
                                    orow.Add("StatusMsg", "No Records Found");
                                    orow.Add("Status", "error");
                                    katarowList.Add(orow);
                                }
                                result = oSerializer.Serialize(katarowList);
                                result = result.Replace(@"\u0026", "&");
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
                // Any failure, including a non-numeric EmployeeId or TourPlanId during the status
                // loop, is returned as a one-element error array.
                orow = new Dictionary<string, object>();
                orow.Add("Status", "error");
                orow.Add("StatusMsg", ex.Message.ToString());
                odata.Add(orow);
                result = oSerializer.Serialize(odata);
            }
            return result.Replace("u0026", "&");
        }



    }


}
