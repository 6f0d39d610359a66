/*
 * Exposes service operations that take a JSON request string, turn it into a DataSet, check that
 * required columns exist, and authenticate the caller by comparing the supplied session id with
 * one rebuilt from stored login info. The operations then write orders or retailer records through
 * stored procedures. The two order methods share one path: save an order header, add one line per
 * product row and per scheme row, then record stockists. They differ in which employee id the
 * order is booked against. The retailer method resolves location ids, rejects locked or duplicate
 * retailers, saves the master record, then adds login, approval, territory and scheme rows. Each
 * operation returns a JSON array holding one object with Status and StatusMsg, and exceptions
 * raised inside the try block become that error form instead of escaping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Script.Serialization;
using System.ServiceModel.Activation;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region "Orders"

        /// <summary>
        /// Places an order for a business partner and books it against the same EmployeeId whose
        /// session is checked. The request needs a first table with a header row and a
        /// ProductDetails table, plus an optional SchemeDetails table. The method returns the
        /// serialized status array rather than throwing to the caller.
        /// </summary>
        public String Employee_Direct_Order_Placed_Via_APP_4_BPartner(String requestData)
        {
            string result = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            // Response envelope: a list holding one dictionary, so the JSON comes out as an array
            // such as [{"Status":"success","StatusMsg":"..."}].
            var dict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict1;
            string OrderNo = "";

            try 
            {
                // Ds.Tables[0] is treated as the header; if the conversion yields no tables, the
                // index throws and the catch turns that into an error response.
                DataSet Ds = Helper.convertJsonStringToDataSet(requestData);
                if (Ds.Tables[0].Rows.Count > 0) 
                {
                    DataTable dt_RequestData = Ds.Tables[0];
                    // Indexing by name returns null when no ProductDetails table exists, so the
                    // column checks below then throw a NullReferenceException, whose message
                    // becomes the error text.
                    DataTable dt_ProductDetails = Ds.Tables["ProductDetails"];

                    // SchemeDetails is optional; null here means the scheme loop is skipped.
                    DataTable dt_SchemeDetails = Ds.Tables.Contains("SchemeDetails") ? Ds.Tables["SchemeDetails"] : null;

                    // Only column presence is checked, not values, so an empty or non-numeric
                    // EmployeeId gets past this point and fails later in a conversion.
                    if (dt_RequestData.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt_RequestData.Columns.Contains("BusinessPartnerId") == false) throw new Exception("BusinessPartnerId Missing");
                    // The check looks for SessionID while the read below uses SessionId;
                    // DataColumnCollection matches names without regard to case when only one
                    // column fits, so both reach the same column.
                    if (dt_RequestData.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt_RequestData.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt_RequestData.Columns.Contains("StockistId") == false) throw new Exception("StockistId Missing");
                    if (dt_RequestData.Columns.Contains("TotalAmount") == false) throw new Exception("TotalAmount Missing");
                    if (dt_RequestData.Columns.Contains("Remark") == false) throw new Exception("Remark Missing");

                    // Product rows must carry ProductId, Qty and SchemeFlag columns; a missing one
                    // stops the request before any database call.
                    if (dt_ProductDetails.Columns.Contains("ProductId") == false) throw new Exception("ProductId Missing in Product Details");
                    if (dt_ProductDetails.Columns.Contains("Qty") == false) throw new Exception("Qty Missing in Product Details");
                    if (dt_ProductDetails.Columns.Contains("SchemeFlag") == false) throw new Exception("SchemeFlag Missing in Product Details");


                    string Phone1 = "";
                    // Phone1 is optional; when present and non-empty it is sent to
                    // BusinessPartner_Confirm_PhoneNo before the order number is taken.
                    if (dt_RequestData.Columns.Contains("Phone1")) Phone1 = Convert.ToString(dt_RequestData.Rows[0]["Phone1"]);

                    // Header values come from the first row only; any further header rows are
                    // ignored.
                    string BusinessPartnerId = Convert.ToString(dt_RequestData.Rows[0]["BusinessPartnerId"]);
                    string EmployeeId = Convert.ToString(dt_RequestData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt_RequestData.Rows[0]["SessionId"]);

                    // One variable is reused for every scheme row and overwritten on each pass.
                    string VoucherCode = "";

                    // Get Login Info For Authentication
                    string[] arrParam = new string[] { "@EmployeeId" };
                    // The login lookup returns a single scalar. A null result means no login was
                    // found for this EmployeeId and leads to the "Invalid SessionId or
                    // BusinessPartnerId." error.
                    object[] arrValue = new object[] { EmployeeId };
                    List<SqlParameter> objParam = new List<SqlParameter>();
                    objParam = SqlHelper.Set_SQL_Parameters(arrParam, arrValue);
                    Object objResult_LoginInfo = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", objParam.ToArray());

                    if (objResult_LoginInfo != null)
                    {
                        // Splitting on '|' needs at least two parts; a value without a pipe makes
                        // LoginInfo[1] throw IndexOutOfRangeException, which surfaces as an error
                        // response.
                        string[] LoginInfo = Convert.ToString(objResult_LoginInfo).Split('|');
                        // The expected session is rebuilt from the first two stored parts and
                        // compared with the client's SessionId by exact, case-sensitive string
                        // equality.
                        string Session = Helper.Generate_N_Validate_Session(LoginInfo[0], LoginInfo[1]);
                        if (Session == SessionId)
                        {
                            string StockiestId = Convert.ToString(dt_RequestData.Rows[0]["StockistId"]);
                            // The order is booked against the authenticated EmployeeId;
                            // non-numeric text throws FormatException here.
                            long EmployeeId4Order = Convert.ToInt64(EmployeeId); // Employee 4rm Order placed
                            long BusinessParnerId = Convert.ToInt64(BusinessPartnerId);
                            // StockistId may be a comma list, and only its first entry is stored
                            // on the order header. For example, "12,15" gives 12, while the whole
                            // string "12,15" goes to orderStockistSave later. Convert.ToInt32
                            // limits that first id to the Int32 range before it is widened to
                            // long.
                            long Stockist = Convert.ToInt32(StockiestId.Split(',')[0]);
                            // An empty TotalAmount, including DBNull, which Convert.ToString turns
                            // into "", becomes 0; otherwise the value is parsed, e.g. "1250.50"
                            // gives 1250.5.
                            double TotalAmount = Convert.ToString(dt_RequestData.Rows[0]["TotalAmount"]) == "" ? 0 : Convert.ToDouble(dt_RequestData.Rows[0]["TotalAmount"]);
                            string Remarks = Convert.ToString(dt_RequestData.Rows[0]["Remark"]);

                            // A BusinessPartnerId of 0 or less skips the whole order and reaches
                            // the exception in the matching else.
                            if (BusinessParnerId > 0)
                            {
                                if (!String.IsNullOrEmpty(Phone1))
                                {
                                    // Values here are given by position rather than by name, so
                                    // their order has to line up with the procedure's parameters.
                                    // This call runs before an order number is taken, so a failure
                                    // here creates no order.
                                    SqlHelper.ExecuteNonQuery(connString, "BusinessPartner_Confirm_PhoneNo", BusinessParnerId, Phone1);
                                }

                                bool OrderviaEmployee = true;
                                // The order number is fetched before the header insert and is
                                // echoed back in the success message.
                                OrderNo = Helper.Order_Get_New_OrderNo(connString);
                                                      
                                
                                // Names and values are two parallel arrays, so an entry added to
                                // one must be added at the same position in the other.
                                string[] arrParams = new string[] { "@OrderNo", "@StockistId", "@TotalAmount", "@Remark", "@OrderViaEmployee", "@BusinessPartnerId", "@EmployeeId" };
                                object[] arrValues = new object[] { OrderNo, Stockist, TotalAmount, Remarks, OrderviaEmployee, BusinessParnerId, EmployeeId4Order };
                                objParam = new List<SqlParameter>();
                                objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                // The procedure's scalar is taken as the new OrderId; a null
                                // result converts to 0, which leads to "Order could not be
                                // saved.".
                                Int64 OrderId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Order_Save_Via_App_By_BusinessPartner", objParam.ToArray()));


                                if (OrderId > 0)
                                {
                                    // One order line is written per product row, with no scheme,
                                    // voucher or free quantity.
                                    foreach (DataRow drw in dt_ProductDetails.Rows)
                                    {
                                        int FreeQty = 0;

                                        Int64 ProductId = Convert.ToInt64(drw["ProductId"]);
                                        // Qty goes through Int16, so a value above 32767 (e.g.
                                        // 40000) throws OverflowException and ends the request
                                        // with an error, after the header and earlier line calls
                                        // have already run.
                                        int Quantity = Convert.ToInt16(drw["Qty"]);

                                        // The amount comes from a stored per-product lookup, not
                                        // from the request. The lookup runs even for rows whose
                                        // ProductId is not positive, and those rows are then
                                        // skipped.
                                        double Amt = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", ProductId));
                                        if (ProductId > 0)
                                        {
                                            arrParams = new string[] { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
                                            // Regular product lines have SchemeOpted false,
                                            // VoucherId and SchemeId 0, FreeQty 0, and an empty
                                            // voucher code.
                                            arrValues = new object[] { OrderId, ProductId, Quantity, Amt, false, 0, 0, FreeQty, "" };
                                            objParam = new List<SqlParameter>();
                                            objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", objParam.ToArray());
                                        }
                                    }


                                    // Both a missing table and an empty one leave the order with
                                    // product lines only.
                                    if (dt_SchemeDetails != null)
                                    {
                                        if (dt_SchemeDetails.Rows.Count > 0)
                                        {
                                            // Each scheme row becomes an extra order line with
                                            // Quantity 1 and a freshly generated voucher code.
                                            // SchemeId, ProductId, SchemeOpted and VoucherId are
                                            // read without a prior column check, so a missing
                                            // column throws ArgumentException and is reported as
                                            // an error.
                                            foreach (DataRow drw in dt_SchemeDetails.Rows)
                                            {
                                                //Voucher Code
                                                VoucherCode = Helper.GetRandomPasswordUsingGUID(10).ToUpper() + Helper.getRandomNumericDateTimeValue();

                                            
                                                Int64 SchemeId = Convert.ToInt64(drw["SchemeId"]);
                                                Int64 ProductId = Convert.ToInt64(drw["ProductId"]);
                                                int Quantity = 1;

                                                // The amount is again looked up by product,
                                                // independent of anything in the scheme row.
                                                double Amt = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", ProductId));

                                                // A bool or a non-zero number converts as expected,
                                                // and the strings "True" and "False" parse; other
                                                // text such as "1" or "Yes" throws FormatException.
                                                bool SchemeOpted = Convert.ToBoolean(drw["SchemeOpted"]);
                                                Int64 VoucherId = Convert.ToInt64(drw["VoucherId"]);

                                              


                                                arrParams = new string[] { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
                                                // Scheme lines carry the row's SchemeOpted,
                                                // VoucherId and SchemeId, a free quantity of 0, and
                                                // the new voucher code.
                                                arrValues = new object[] { OrderId, ProductId, Quantity, Amt, SchemeOpted, VoucherId, SchemeId, 0, VoucherCode };
                                                objParam = new List<SqlParameter>();
                                                objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", objParam.ToArray());


                                            }
                                        }
                                    }



                                    // Runs only after all lines are saved, and receives the full
                                    // StockistId text rather than just the first id used on the
                                    // header.
                                    orderStockistSave(OrderId, StockiestId, connString);

                                }
                                else throw new Exception("Order could not be saved.");

                                // Reached only when OrderId was positive, because the else above
                                // throws otherwise.
                                dict1 = new Dictionary<string, object>();
                                dict1.Add("Status", "success");
                                dict1.Add("StatusMsg", "Order has been successfully placed. Order No:" + OrderNo);
                                dict.Add(dict1);
                                result = js.Serialize(dict);

                            }
                            else throw new Exception("Something went wrong. We cannot find Tour Plan Detail Info.");
                        }
                        else
                        {
                            // Reached when the rebuilt session differs from the client's
                            // SessionId.
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when the login lookup returned null for the EmployeeId.
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    // An empty header table sends the raw request text back as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Each exception raised in the try block, whether from conversion or SQL, ends up
                // here and is returned as a single error object whose StatusMsg is the exception
                // message.
                dict1 = new Dictionary<string, object>();
                dict1.Add("Status", "error");
                dict1.Add("StatusMsg", ex.Message.ToString());
                dict.Add(dict1);
                result = js.Serialize(dict);
            }

            return result;
        }


        /// <summary>
        /// Follows the same flow as Employee_Direct_Order_Placed_Via_APP_4_BPartner, but the
        /// request must also carry BMEmployeeId. The session is validated for EmployeeId, while the
        /// order header is booked against BMEmployeeId.
        /// </summary>
        public String RM_Employee_Direct_Order_Placed_Via_APP_4_BPartner(String requestData)
        {
            string result = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            var dict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict1;
            string OrderNo = "";
            

            try
            {
                DataSet Ds = Helper.convertJsonStringToDataSet(requestData);
                if (Ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt_RequestData = Ds.Tables[0];
                    DataTable dt_ProductDetails = Ds.Tables["ProductDetails"];
                    DataTable dt_SchemeDetails = Ds.Tables.Contains("SchemeDetails") ? Ds.Tables["SchemeDetails"] : null;

                    if (dt_RequestData.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    // BMEmployeeId is required in addition to EmployeeId and serves only as the
                    // employee on the saved order.
                    if (dt_RequestData.Columns.Contains("BMEmployeeId") == false) throw new Exception("BMEmployeeId Missing");
                    if (dt_RequestData.Columns.Contains("BusinessPartnerId") == false) throw new Exception("BusinessPartnerId Missing");
                    if (dt_RequestData.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt_RequestData.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt_RequestData.Columns.Contains("StockistId") == false) throw new Exception("StockistId Missing");
                    if (dt_RequestData.Columns.Contains("TotalAmount") == false) throw new Exception("TotalAmount Missing");
                    if (dt_RequestData.Columns.Contains("Remark") == false) throw new Exception("Remark Missing");

                    if (dt_ProductDetails.Columns.Contains("ProductId") == false) throw new Exception("ProductId Missing in Product Details");
                    if (dt_ProductDetails.Columns.Contains("Qty") == false) throw new Exception("Qty Missing in Product Details");
                    if (dt_ProductDetails.Columns.Contains("SchemeFlag") == false) throw new Exception("SchemeFlag Missing in Product Details");


                    string Phone1 = "";
                    if (dt_RequestData.Columns.Contains("Phone1")) Phone1 = Convert.ToString(dt_RequestData.Rows[0]["Phone1"]);

                    string BusinessPartnerId = Convert.ToString(dt_RequestData.Rows[0]["BusinessPartnerId"]);
                    string EmployeeId = Convert.ToString(dt_RequestData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt_RequestData.Rows[0]["SessionId"]);
                    string BMEmployeeId = Convert.ToString(dt_RequestData.Rows[0]["BMEmployeeId"]);
                    
                    string VoucherCode = "";

                    // Get Login Info For Authentication
                    string[] arrParam = new string[] { "@EmployeeId" };
                    object[] arrValue = new object[] { EmployeeId };
                    List<SqlParameter> objParam = new List<SqlParameter>();
                    objParam = SqlHelper.Set_SQL_Parameters(arrParam, arrValue);
                    // Authentication uses EmployeeId, not BMEmployeeId, so the caller must hold a
                    // valid session of their own.
                    Object objResult_LoginInfo = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", objParam.ToArray());

                    if (objResult_LoginInfo != null)
                    {
                        string[] LoginInfo = Convert.ToString(objResult_LoginInfo).Split('|');
                        string Session = Helper.Generate_N_Validate_Session(LoginInfo[0], LoginInfo[1]);
                        if (Session == SessionId)
                        {
                            string StockiestId = Convert.ToString(dt_RequestData.Rows[0]["StockistId"]);
                            // The order's employee is BMEmployeeId; for example, caller 7 placing
                            // an order for BM 3 stores 3.
                            long EmployeeId4Order = Convert.ToInt64(BMEmployeeId); // Employee 4rm Order placed
                            long BusinessParnerId = Convert.ToInt64(BusinessPartnerId);
                            // The first comma-separated stockist id is parsed as Int64 here, so
                            // the full long range is accepted.
                            long Stockist = Convert.ToInt64(StockiestId.Split(',')[0]);
                            double TotalAmount = Convert.ToString(dt_RequestData.Rows[0]["TotalAmount"]) == "" ? 0 :Convert.ToDouble(dt_RequestData.Rows[0]["TotalAmount"]);
                            string Remarks = Convert.ToString(dt_RequestData.Rows[0]["Remark"]);

                            if (BusinessParnerId > 0)
                            {
                                if (!String.IsNullOrEmpty(Phone1))
                                {
                                    SqlHelper.ExecuteNonQuery(connString, "BusinessPartner_Confirm_PhoneNo", BusinessParnerId, Phone1);
                                }

                                bool OrderviaEmployee = true;
                                OrderNo = Helper.Order_Get_New_OrderNo(connString);


                                string[] arrParams = new string[] { "@OrderNo", "@StockistId", "@TotalAmount", "@Remark", "@OrderViaEmployee", "@BusinessPartnerId", "@EmployeeId" };
                                object[] arrValues = new object[] { OrderNo, Stockist, TotalAmount, Remarks, OrderviaEmployee, BusinessParnerId, EmployeeId4Order };
                                objParam = new List<SqlParameter>();
                                objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                Int64 OrderId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Order_Save_Via_App_By_BusinessPartner", objParam.ToArray()));


                                if (OrderId > 0)
                                {
                                    // Product lines are saved as in the direct-order method:
                                    // stored amount, no scheme, no free quantity.
                                    foreach (DataRow drw in dt_ProductDetails.Rows)
                                    {
                                        int FreeQty = 0;

                                        Int64 ProductId = Convert.ToInt64(drw["ProductId"]);
                                        // Qty again passes through Int16, so values above 32767
                                        // throw OverflowException.
                                        int Quantity = Convert.ToInt16(drw["Qty"]);

                                        double Amt = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", ProductId));
                                        if (ProductId > 0)
                                        {
                                            arrParams = new string[] { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
                                            arrValues = new object[] { OrderId, ProductId, Quantity, Amt, false, 0, 0, FreeQty, "" };
                                            objParam = new List<SqlParameter>();
                                            objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", objParam.ToArray());
                                        }
                                    }


                                    if (dt_SchemeDetails != null)
                                    {
                                        if (dt_SchemeDetails.Rows.Count > 0)
                                        {
                                            // Each scheme row adds a one-unit line with a new
                                            // voucher code built from 10 uppercased characters
                                            // from the GUID-based helper plus a numeric date-time
                                            // value.
                                            foreach (DataRow drw in dt_SchemeDetails.Rows)
                                            {
                                                //Voucher Code
                                                VoucherCode = Helper.GetRandomPasswordUsingGUID(10).ToUpper() + Helper.getRandomNumericDateTimeValue();

                                                
                                                Int64 SchemeId = Convert.ToInt64(drw["SchemeId"]);
                                                Int64 ProductId = Convert.ToInt64(drw["ProductId"]);
                                                int Quantity = 1;

                                                double Amt = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", ProductId));

                                                bool SchemeOpted = Convert.ToBoolean(drw["SchemeOpted"]);
                                                Int64 VoucherId = Convert.ToInt64(drw["VoucherId"]);

                                                
                                                arrParams = new string[] { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity" , "@VoucherCode" };
                                                arrValues = new object[] { OrderId, ProductId, Quantity, Amt, SchemeOpted, VoucherId, SchemeId, 0, VoucherCode };
                                                objParam = new List<SqlParameter>();
                                                objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", objParam.ToArray());


                                            }
                                        }
                                    }



                                    // The full StockistId string is passed here, while only its
                                    // first id went on the header.
                                    orderStockistSave(OrderId, StockiestId, connString);

                                }
                                else throw new Exception("Order could not be saved.");

                                dict1 = new Dictionary<string, object>();
                                dict1.Add("Status", "success");
                                dict1.Add("StatusMsg", "Order has been successfully placed. Order No:" + OrderNo);
                                dict.Add(dict1);
                                result = js.Serialize(dict);

                            }
                            else throw new Exception("Something went wrong. We cannot find Tour Plan Detail Info.");
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when no login info was found for EmployeeId.
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Failures are turned into the same single error object as in the direct-order
                // method.
                dict1 = new Dictionary<string, object>();
                dict1.Add("Status", "error");
                dict1.Add("StatusMsg", ex.Message.ToString());
                dict.Add(dict1);
                result = js.Serialize(dict);
            }

            return result;
        }
        #endregion "Orders"

        #region "BusinessPartner"
        /// <summary>
        /// Saves a retailer record for an authenticated employee. The first request row must
        /// contain every column checked below, while TerritoryMarketDetailId and AutoApprove are
        /// optional and default to 0. The method returns the new id in the success object.
        /// </summary>
        public string BusinessPartner_Save_Via_App(String requestData)
        {
            string result = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            var dict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict1;
            var dictPrev = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictPrev1;

            try
            {
                DataSet Ds = Helper.convertJsonStringToDataSet(requestData);
                if (Ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = Ds.Tables[0];

                    // Every listed column must exist even if empty; only presence is tested, so
                    // blank strings pass through to the save procedure unchanged.
                    if (dt.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt.Columns.Contains("BusinessPartnerId") == false) throw new Exception("BusinessPartnerId Missing");
                    if (dt.Columns.Contains("Code") == false) throw new Exception("Code Missing");
                    if (dt.Columns.Contains("FirstName") == false) throw new Exception("FirstName Missing");
                    if (dt.Columns.Contains("MiddleName") == false) throw new Exception("MiddleName Missing");
                    if (dt.Columns.Contains("LastName") == false) throw new Exception("LastName Missing");
                    if (dt.Columns.Contains("CustomerTypeId") == false) throw new Exception("CustomerTypeId Missing");
                    if (dt.Columns.Contains("RegistrationDate") == false) throw new Exception("RegistrationDate Missing");
                    if (dt.Columns.Contains("SchemeOpted") == false) throw new Exception("SchemeOpted Missing");
                    if (dt.Columns.Contains("BusinessName") == false) throw new Exception("BusinessName Missing");
                    if (dt.Columns.Contains("Phone1") == false) throw new Exception("Phone1 Missing");
                    if (dt.Columns.Contains("Phone2") == false) throw new Exception("Phone2 Missing");
                    if (dt.Columns.Contains("Address1") == false) throw new Exception("Address1 Missing");
                    if (dt.Columns.Contains("Address2") == false) throw new Exception("Address2 Missing");
                    if (dt.Columns.Contains("Landmark") == false) throw new Exception("Landmark Missing");
                    if (dt.Columns.Contains("StateName") == false) throw new Exception("StateName Missing");
                    if (dt.Columns.Contains("CityName") == false) throw new Exception("CityName Missing");
                    if (dt.Columns.Contains("PinCode") == false) throw new Exception("PinCode Missing");
                    if (dt.Columns.Contains("CityAreaName") == false) throw new Exception("CityAreaName Missing");
                    if (dt.Columns.Contains("Latitude") == false) throw new Exception("Latitude Missing");
                    if (dt.Columns.Contains("Longitude") == false) throw new Exception("Longitude Missing");
                    if (dt.Columns.Contains("PANCardNo") == false) throw new Exception("PANCardNo Missing");
                    if (dt.Columns.Contains("DLNo") == false) throw new Exception("DLNo Missing");
                    if (dt.Columns.Contains("EmailId") == false) throw new Exception("EmailId Missing");
                    if (dt.Columns.Contains("BestDaytoVisit") == false) throw new Exception("BestDaytoVisit Missing");

                    if (dt.Columns.Contains("BusinessCapacity") == false) throw new Exception("BusinessCapacity Missing");
                    if (dt.Columns.Contains("Classification") == false) throw new Exception("Classification Missing");
                    if (dt.Columns.Contains("CreditDays") == false) throw new Exception("CreditDays Missing");
                    if (dt.Columns.Contains("CreditLimit") == false) throw new Exception("CreditLimit Missing");

                    if (dt.Columns.Contains("SiteLocation") == false) throw new Exception("SiteLocation Missing");
                    if (dt.Columns.Contains("CaptureLocation") == false) throw new Exception("CaptureLocation Missing");
                    if (dt.Columns.Contains("SchemeId") == false) throw new Exception("SchemeId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string Code = Convert.ToString(dt.Rows[0]["Code"]);
                    string FirstName = Convert.ToString(dt.Rows[0]["FirstName"]);
                    string MiddleName = Convert.ToString(dt.Rows[0]["MiddleName"]);
                    string LastName = Convert.ToString(dt.Rows[0]["LastName"]);

                    string CustomerTypeId = Convert.ToString(dt.Rows[0]["CustomerTypeId"]);
                    string RegistrationDate = Convert.ToString(dt.Rows[0]["RegistrationDate"]);
                    string SchemeOpted = Convert.ToString(dt.Rows[0]["SchemeOpted"]);
                    string BusinessName = Convert.ToString(dt.Rows[0]["BusinessName"]);
                    string Phone1 = Convert.ToString(dt.Rows[0]["Phone1"]);
                    string Phone2 = Convert.ToString(dt.Rows[0]["Phone2"]);
                    string Address1 = Convert.ToString(dt.Rows[0]["Address1"]);
                    string Address2 = Convert.ToString(dt.Rows[0]["Address2"]);
                    string Landmark = Convert.ToString(dt.Rows[0]["Landmark"]);
                    string StateName = Convert.ToString(dt.Rows[0]["StateName"]);
                    string CityName = Convert.ToString(dt.Rows[0]["CityName"]);
                    string PinCode = Convert.ToString(dt.Rows[0]["PinCode"]);
                    string CityAreaName = Convert.ToString(dt.Rows[0]["CityAreaName"]);
                    string Latitude = Convert.ToString(dt.Rows[0]["Latitude"]);
                    string Longitude = Convert.ToString(dt.Rows[0]["Longitude"]);
                    string PANCardNo = Convert.ToString(dt.Rows[0]["PANCardNo"]);
                    string DLNo = Convert.ToString(dt.Rows[0]["DLNo"]);
                    string EmailId = Convert.ToString(dt.Rows[0]["EmailId"]);
                    string BestDaytoVisit = Convert.ToString(dt.Rows[0]["BestDaytoVisit"]);

                    string BusinessCapacity = Convert.ToString(dt.Rows[0]["BusinessCapacity"]);
                    string Classification = Convert.ToString(dt.Rows[0]["Classification"]);
                    string CreditDays = Convert.ToString(dt.Rows[0]["CreditDays"]);
                    string CreditLimit = Convert.ToString(dt.Rows[0]["CreditLimit"]);

                    string SiteLocation = Convert.ToString(dt.Rows[0]["SiteLocation"]);
                    string CaptureLocation = Convert.ToString(dt.Rows[0]["CaptureLocation"]);
                    // An empty SchemeId becomes 0, which later skips the scheme code step; e.g. ""
                    // gives 0 and "42" gives 42.
                    Int64 SchemeId = Convert.ToString(dt.Rows[0]["SchemeId"]) == "" ? 0 : Convert.ToInt64(dt.Rows[0]["SchemeId"]);

                    // An absent column means 0, but a column that is present with an empty or
                    // non-numeric value makes the conversion throw.
                    Int64 TerritoryMarketDetailId = dt.Columns.Contains("TerritoryMarketDetailId") ? Convert.ToInt64(dt.Rows[0]["TerritoryMarketDetailId"]) : 0;

                    // Only an AutoApprove value of 1 triggers the approval call; any other number
                    // skips it.
                    int AutoApprove = dt.Columns.Contains("AutoApprove") ? Convert.ToInt16(dt.Rows[0]["AutoApprove"]) : 0;

                    // Get Login Info For Authentication
                    string[] arrParam = new string[] { "@EmployeeId" };
                    object[] arrValue = new object[] { EmployeeId };
                    List<SqlParameter> objParam = new List<SqlParameter>();
                    objParam = SqlHelper.Set_SQL_Parameters(arrParam, arrValue);
                    Object objResult_LoginInfo = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", objParam.ToArray());

                    if (objResult_LoginInfo != null)
                    {
                        // State, city and area ids are resolved by name in a chain (city within
                        // state, area within city), each call also given the EmployeeId. These
                        // lookups run before the session comparison below.
                        Int64 StateId = Helper.State_Id_Get_By_StateName(connString, StateName, Convert.ToInt64(EmployeeId));
                        Int64 CityId = Helper.City_Id_Get_By_CityName(connString, CityName, StateId, Convert.ToInt64(EmployeeId));
                        Int64 CityAreaId = Helper.CityArea_Id_Get_By_CityAreaName(connString, CityAreaName, CityId, Convert.ToInt64(EmployeeId));

                        // The session is rebuilt from the first two pipe-separated login parts and
                        // must equal SessionId exactly.
                        string[] LoginInfo = Convert.ToString(objResult_LoginInfo).Split('|');
                        string Session = Helper.Generate_N_Validate_Session(LoginInfo[0], LoginInfo[1]);
                        if (Session == SessionId)
                        {
                            // Only a partner with a positive id is checked for a location lock; id
                            // 0 skips the check. A true result from the procedure blocks the save.
                            if (Convert.ToInt64(BusinessPartnerId) > 0)
                            {
                                if (BusinessPartner_Check_Location_Permission(Convert.ToInt64(BusinessPartnerId)) == true) throw new Exception("Retailer location is Locked, please contact Admin");
                            }
                            // Only the exact string "Yes" counts as opted; "yes" or "Y" give
                            // false.
                            bool IsSchemeOpted = SchemeOpted == "Yes" ? true : false;


                            //Check Duplicate BusinessName and Phone no
                            int IsDuplicateExist = BusinessPartner_CheckDuplicate_BName_N_MobileNo(Convert.ToInt64(BusinessPartnerId),BusinessName,Phone1);
                            // The duplicate check is given the current id, business name and
                            // Phone1; any positive count rejects the request in the else branch.
                            if (IsDuplicateExist <= 0)
                            {

                                // The registration date stored is the server's DateTime.Now at the
                                // moment of saving.
                                DateTime IndianTime = DateTime.Now;
                                string[] arrParams = new string[] { "@BusinessPartnerId", "@Code", "@FirstName", "@MiddleName", "@LastName", "@CustomerType", "@RegistrationDate",
                                    "@SchemeOpted","@BusinessName","@Phone1","@Phone2","@Address1","@Address2","@Landmark","@StateId","@CityId","@PinCode","@AreaTerritoryId",
                                "@CityAreaId","@Latitude","@Longitude","@PANCardNo","@DLNo","@Remark","@EmployeeId","@EmailId","@BestDaytoVisit","@BusinessCapacity","@Clasification",
                                "@CreditDays","@CreditLimit","@SiteLocation","@CaptureLocation","@SchemeId"};

                                // Values line up by position with the names above. CustomerTypeId
                                // goes through Int16, @AreaTerritoryId is fixed at 0 and @Remark
                                // is fixed text, and any conversion failure here throws before the
                                // procedure runs.
                                object[] arrValues = new object[] { Convert.ToInt64(BusinessPartnerId), Code, FirstName, MiddleName, LastName, Convert.ToInt16(CustomerTypeId), IndianTime, IsSchemeOpted,
                                    BusinessName,Phone1,Phone2,Address1,Address2,Landmark,Convert.ToInt64(StateId),Convert.ToInt64(CityId),PinCode,0,Convert.ToInt64(CityAreaId),Latitude,Longitude,
                                PANCardNo,DLNo,"Retailer Registered via APP",Convert.ToInt64(EmployeeId),EmailId,BestDaytoVisit,BusinessCapacity,Classification,CreditDays,CreditLimit,SiteLocation,CaptureLocation,SchemeId};

                                objParam = new List<SqlParameter>();
                                objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                // The procedure's scalar becomes the retailer id returned to the
                                // client; a null or non-positive value stops with "Retailer could
                                // not be saved.".
                                Int64 NewBusinessPartnerId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Save", objParam.ToArray()));

                                if (NewBusinessPartnerId > 0)
                                {
                                    // Login Save for BusinessPartner
                                    arrParams = new string[] { "@BusinessPartnerId", "@Password", "Remark"};
                                    arrValues = new object[] { NewBusinessPartnerId, "", "Business Partner Login Created"};
                                    objParam = new List<SqlParameter>();
                                    objParam = SqlHelper.Set_SQL_Parameters(arrParams, arrValues);
                                    // A login row is created for the new id right after the master
                                    // save and before any approval, territory or scheme step.
                                    SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "BusinessPartner_Login_Save", objParam.ToArray());


                                    // Approve if apploval flag is yes
                                    if (AutoApprove == 1) SqlHelper.ExecuteNonQuery(connString, "BusinessPartner_Approve_During_FieldVisit", NewBusinessPartnerId);

                                    // The retailer is linked into the territory market detail only
                                    // when a positive id was supplied; values go by position with
                                    // CustomerTypeId converted to Int16 and a false flag.
                                    if (TerritoryMarketDetailId > 0)
                                    {
                                        SqlHelper.ExecuteNonQuery(connString, "Territory_MarketDetail_BusinessPartner_Save", new object[] { TerritoryMarketDetailId, NewBusinessPartnerId, Convert.ToInt16(CustomerTypeId), false });
                                    }


                                    //Save Scheme Code
                                    if (SchemeId > 0)
                                    {
                                        // Failures in this step are swallowed by the empty catch,
                                        // so the retailer is still reported as created.
                                        try
                                        {
                                            // The code is 15 uppercased characters from the
                                            // GUID-based helper, and its date comes from
                                            // Helper.getIndianTime rather than DateTime.Now.
                                            string SchemeCode = Helper.GetRandomPasswordUsingGUID(15).ToUpper();
                                            
                                            DateTime SchemeCodeDate = Helper.getIndianTime();

                                            SqlHelper.ExecuteNonQuery(connString, "BusinessPartner_Schemes_Save",
                                                new object[] { NewBusinessPartnerId, SchemeId, SchemeCode, SchemeCodeDate, false });
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                else throw new Exception("Retailer could not be saved.");

                                // The success object adds BusinessPartnerId as a string, e.g.
                                // "BusinessPartnerId":"1045".
                                dict1 = new Dictionary<string, object>();
                                dict1.Add("Status", "success");
                                dict1.Add("StatusMsg", "Retailer successfully created");
                                dict1.Add("BusinessPartnerId", NewBusinessPartnerId.ToString());
                                dict.Add(dict1);
                                result = js.Serialize(dict);
                            }

                            else
                            {
                                // Reached when the duplicate check returned a positive count.
                                throw new Exception("Retailer already exists for selected State and City");   
                            }
                            
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when no login info was found for EmployeeId.
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // An empty first table sends the raw request back as the message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error object mirrors the success shape with Status "error" and the exception
                // text.
                dict1 = new Dictionary<string, object>();
                dict1.Add("Status", "error");
                dict1.Add("StatusMsg", ex.Message.ToString());
                dict.Add(dict1);
                result = js.Serialize(dict);
            }

            return result;
        }

        //Check Duplicate Retailer
        protected int BusinessPartner_CheckDuplicate(long BusinessPartnerId,string Code,string BusinessName,long StateId,long CityId)
        {
            // Passes the id, code, name and state and city ids to
            // BusinessPartnerMaster_CheckDuplicate and returns its scalar. A null scalar converts
            // to 0, and a value beyond the Int16 range throws OverflowException.
            string[] arrParam = new string[] { "@BusinessPartnerId", "@Code", "@BusinessName", "@StateId", "@CityId" };
            object[] arrValue = new object[] { BusinessPartnerId, Code, BusinessName,StateId,CityId};
            List<SqlParameter> objParam = new List<SqlParameter>();
            objParam = SqlHelper.Set_SQL_Parameters(arrParam, arrValue);
            return Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_CheckDuplicate", objParam.ToArray()));
        }

        /// <summary>
        /// Asks a stored procedure for conflicts by business name and phone for the given id.
        /// BusinessPartner_Save_Via_App proceeds only when this returns 0 or less. Convert.ToInt16
        /// turns a null scalar into 0 and throws on values over 32767.
        /// </summary>
        protected int BusinessPartner_CheckDuplicate_BName_N_MobileNo(long BusinessPartnerId, string BusinessName, string phone1)
        {
            string[] arrParam = new string[] { "@BusinessPartnerId", "@BusinessName", "@Phone1" };
            object[] arrValue = new object[] { BusinessPartnerId, BusinessName, phone1 };
            List<SqlParameter> objParam = new List<SqlParameter>();
            objParam = SqlHelper.Set_SQL_Parameters(arrParam, arrValue);
            return Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_CheckDuplicate_BName_N_MobileNo", objParam.ToArray()));
        }

        //Check Client Location Permission
        protected Boolean BusinessPartner_Check_Location_Permission(Int64 businessPartnerId)
        {
            // Returns the procedure's scalar as a Boolean; true makes BusinessPartner_Save_Via_App
            // refuse the save, and a null scalar converts to false, which lets the save go on.
            string[] arrParam = new string[] { "@BusinessPartnerId" };
            object[] arrValue = new object[] { businessPartnerId };
            List<SqlParameter> objParam = new List<SqlParameter>();
            objParam = SqlHelper.Set_SQL_Parameters(arrParam, arrValue);
            return Convert.ToBoolean(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Check_Location_Unlocked", objParam.ToArray()));
        }

        #endregion "BusinessPartner"

    }
}
