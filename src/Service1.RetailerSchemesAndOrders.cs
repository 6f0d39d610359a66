/*
 * Serves the business-partner mobile app, plus one employee call, over JSON text: scheme lists,
 * scheme product details, placing an order, and reading back orders and their products. Each
 * public method parses the request string into a DataSet with Helper.convertJsonStringToDataSet
 * and checks the required columns on the first table. It then authenticates by loading a
 * pipe-separated user id and role for the caller and comparing
 * Helper.Generate_N_Validate_Session's result with the SessionId sent. Only after that match does
 * it call the data procedures through SqlHelper on the shared connString, using sDomainName where
 * image paths are built. Failures are raised as exceptions and serialized as a list holding one
 * object with Status "error" and the message, so the caller gets a JSON array instead of a thrown
 * fault.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns the schemes open to a business partner. After the session check it looks up the
        /// partner's customer type and fetches SchemeMaster_Get_4_BusinessPartner for that type and
        /// partner. It then reshapes each row into the app's field names. A successful reply is a
        /// one-element array whose object holds responseData, Status and StatusMsg; an empty scheme
        /// list comes back as an error instead.
        /// </summary>
        public string BP_Scheme_List(string requestData)
        {
            string sResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> rowsList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> strList = new List<Dictionary<string, object>>();

            Dictionary<string, object> row, resultJson;

            List<Dictionary<string, object>> jsonList = new List<Dictionary<string, object>>();
            try
            {
                // The first table is treated as the request header and only its first row is read.
                // If parsing yields no tables at all, Tables[0] throws IndexOutOfRangeException,
                // which the catch reports as the error message.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParent = ds.Tables[0];

                    // DataTable column lookups ignore case, so checking SessionID here and reading
                    // SessionId below reach the same column. DeviceID is only required to exist;
                    // its value is not read in this method.
                    if (!dtParent.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtParent.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParent.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    string sBusinessPartnerId = Convert.ToString(dtParent.Rows[0]["BusinessPartnerId"]);
                    string sSessionID = Convert.ToString(dtParent.Rows[0]["SessionId"]);

                    string[] keys = new string[] { "@BusinessPartnerId" };
                    // A non-numeric BusinessPartnerId throws FormatException here, before any
                    // database call, and the catch returns that message. The same string is
                    // converted again for the scheme query.
                    Object[] values = new Object[] { Convert.ToInt64(sBusinessPartnerId) };
                    List<SqlParameter> _SqlParameters = new List<SqlParameter>();
                    _SqlParameters = SqlHelper.Set_SQL_Parameters(keys, values);

                    // The scalar is split on '|' below into a user id and a role. A null result,
                    // meaning no row came back, leads to the "Invalid SessionId or Business
                    // Partner Id." error.
                    var sUserId_Role = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", _SqlParameters.ToArray());

                    if (sUserId_Role != null)
                    {
                        // A value without a pipe, or a DBNull result that converts to an empty
                        // string, splits into a single element. Reading index 1 then throws
                        // IndexOutOfRangeException, and the caller gets that exception's message
                        // instead of a session error.
                        string[] sUserIdRoleSplit = Convert.ToString(sUserId_Role).Split('|');

                        // The user id and role from the split are handed to
                        // Helper.Generate_N_Validate_Session, and its return value is what the
                        // client's SessionId must match.
                        string genSessionID = Helper.Generate_N_Validate_Session(sUserIdRoleSplit[0], sUserIdRoleSplit[1]);

                        // String == is ordinal and case-sensitive, so the client must send the
                        // session value exactly as generated; any difference ends in the session
                        // error.
                        if (genSessionID == sSessionID)
                        {
                            // The @BusinessPartnerId parameter list from the login lookup is
                            // passed again. Convert.ToInt16 turns a null scalar into 0, which the
                            // next check rejects. A value above 32767 throws OverflowException and
                            // a DBNull throws InvalidCastException, both reported through the
                            // catch.
                            int customerType = Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartner_CustomerType_Get_By_BusinessPartnerId", _SqlParameters.ToArray()));
                            // Zero or negative customer types are rejected, so a partner without a
                            // type gets the customer-type error instead of an empty list.
                            if (customerType > 0)
                            {
                                string[] keySchemeGet = new string[] { "@CustomerTypeId", "@BusinessPartnerId" };
                                // The keys and values arrays are parallel, so keep them in the
                                // same order when adding a parameter: @CustomerTypeId takes the
                                // type just read and @BusinessPartnerId the converted partner id.
                                Object[] valueSchemeGet = new Object[] { customerType, Convert.ToInt64(sBusinessPartnerId) };
                                _SqlParameters = new List<SqlParameter>();
                                _SqlParameters = SqlHelper.Set_SQL_Parameters(keySchemeGet, valueSchemeGet);
                                DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_4_BusinessPartner", _SqlParameters.ToArray());
                                // A missing result table and a table with no rows both become "No
                                // Records Found.", which the app receives with Status "error"
                                // rather than as an empty success list.
                                if (dsSchemes.Tables.Count > 0 && dsSchemes.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow r in dsSchemes.Tables[0].Rows)
                                    {
                                        resultJson = new Dictionary<string, object>();
                                        // Only nine columns are copied, matched by exact name;
                                        // anything else the procedure returns is dropped.
                                        // EligibilityCriteriaPrice is renamed SchemePrice, and
                                        // ValidFrom and ValidTo become day-first dd/MM/yyyy
                                        // strings with two-digit day and month. SchemePhoto
                                        // becomes sDomainName plus "img/scheme-imgs/" plus the
                                        // trimmed file name. In SchemeDescription, "u0026" and
                                        // "&amp;" both become "&". A DBNull date makes
                                        // Convert.ToDateTime throw InvalidCastException, which
                                        // fails the whole request.
                                        foreach (DataColumn c in dsSchemes.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(c.ColumnName) == "SchemeName")
                                                resultJson.Add(c.ColumnName, r[c]);
                                            else if (Convert.ToString(c.ColumnName) == "SchemeId")
                                                resultJson.Add("SchemeId", r[c]);
                                            else if (Convert.ToString(c.ColumnName) == "SchemeDescription")
                                                resultJson.Add(c.ColumnName, (Convert.ToString(r[c]).Replace("u0026", "&").Replace("&amp;", "&")));
                                            else if (Convert.ToString(c.ColumnName) == "SchemePhoto")
                                                resultJson.Add(c.ColumnName, (sDomainName + "img/scheme-imgs/" + Convert.ToString(r[c]).Trim()));
                                            else if (Convert.ToString(c.ColumnName) == "EligibilityCriteriaPrice")
                                                resultJson.Add("SchemePrice", r[c]);
                                            else if (Convert.ToString(c.ColumnName) == "ValidFrom")
                                                resultJson.Add("ValidFrom", Convert.ToDateTime(r[c]).ToString("dd/MM/yyyy"));
                                            else if (Convert.ToString(c.ColumnName) == "ValidTo")
                                                resultJson.Add("ValidTo", Convert.ToDateTime(r[c]).ToString("dd/MM/yyyy"));
                                            else if (Convert.ToString(c.ColumnName) == "SchemeTypeId")
                                                resultJson.Add("SchemeTypeId", r[c]);
                                            else if (Convert.ToString(c.ColumnName) == "SchemeTypeName")
                                                resultJson.Add("SchemeTypeName", Convert.ToString(r[c]));
                                        }
                                        // Rows keep the order in which the procedure returned
                                        // them.
                                        rowsList.Add(resultJson);
                                    }

                                    // The rows sit inside a single object that is put in a list,
                                    // so the JSON is an array of one element:
                                    // [{"responseData":[...],"Status":"success","StatusMsg":"success"}].
                                    Dictionary<string, object> jsonStr = new Dictionary<string, object>
                                    {
                                        { "responseData", rowsList },
                                        { "Status", "success" },
                                        { "StatusMsg", "success" }
                                    };
                                    strList.Add(jsonStr);
                                    sResult = js.Serialize(strList);
                                    sResult = sResult.Replace(@"\u0026", "&");
                                }
                                else
                                {
                                    // Thrown so the empty case reuses the error reply built in the
                                    // catch.
                                    throw new Exception("No Records Found.");
                                }
                            }
                            else
                            {
                                throw new Exception("Invalid Customer Type or Customer Type not define");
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
                    // The whole request text becomes the error message, so a request whose first
                    // table has no rows gets its own input echoed back in StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // An exception raised before any row is converted leaves rowsList empty, so the
                // reply is [{"Status":"error","StatusMsg":message}].
                resultJson = new Dictionary<string, object>
                        {
                            { "Status", "error" },
                            { "StatusMsg", ex.Message.ToString() }
                        };
                rowsList.Add(resultJson);
                sResult = js.Serialize(rowsList);
            }
            // These replacements run on both the success and error text. On success the escaped
            // form was already handled, so here they act on any remaining "u0026" or "&amp;"
            // sequences.
            return sResult.Replace("u0026", "&").Replace("&amp;", "&");
        }
        /// <summary>
        /// Employee-side scheme list: it authenticates by EmployeeId through
        /// Login_Get_By_EmployeeId_4_App_Authentication, then lists schemes from
        /// SchemeMaster_Get_4_BM. Unlike BP_Scheme_List, it reads fixed column names, returns the
        /// photo file name unchanged and puts no StatusMsg in the success object.
        /// </summary>
        public string BM_Scheme_Type_GetList(string requestData)
        {
            string sResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> rowsList = new List<Dictionary<string, object>>();

            Dictionary<string, object> row;

            List<Dictionary<string, object>> jsonList = new List<Dictionary<string, object>>();
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParent = ds.Tables[0];

                    if (!dtParent.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtParent.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParent.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    string sEmployeeId = Convert.ToString(dtParent.Rows[0]["EmployeeId"]);
                    string sSessionID = Convert.ToString(dtParent.Rows[0]["SessionId"]);

                    string[] keys = new string[] { "@EmployeeId" };
                    // EmployeeId is not converted here, so this method raises no FormatException
                    // for a non-numeric id; how the value is typed is left to
                    // SqlHelper.Set_SQL_Parameters and the procedure.
                    Object[] values = new Object[] { sEmployeeId };
                    long lgroupId = 0;
                    List<SqlParameter> _SqlParameters = new List<SqlParameter>();
                    _SqlParameters = SqlHelper.Set_SQL_Parameters(keys, values);

                    var sUserId_Role = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", _SqlParameters.ToArray());
                    // This is the same split-and-compare session check as the partner methods,
                    // keyed by the employee's login instead.
                    if (sUserId_Role != null)
                    {
                        string[] sUserIdRoleSplit = Convert.ToString(sUserId_Role).Split('|');

                        string genSessionID = Helper.Generate_N_Validate_Session(sUserIdRoleSplit[0], sUserIdRoleSplit[1]);

                        if (genSessionID == sSessionID)
                        {
                            // This SqlHelper overload takes only the procedure name, and no
                            // employee filter is sent, so every employee who passes the session
                            // check gets the same list.
                            DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, "SchemeMaster_Get_4_BM");
                            if (dsSchemes.Tables.Count > 0 && dsSchemes.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow r in dsSchemes.Tables[0].Rows)
                                {
                                    // Each named column must exist in the result; a missing one
                                    // makes the DataRow indexer throw ArgumentException, turning
                                    // the whole reply into an error. Product_DivisionName is
                                    // exposed as DivisionName, and DBNull values are copied as
                                    // they are rather than replaced with empty strings.
                                    row = new Dictionary<string, object>();

                                    row.Add("SchemeId", r["SchemeId"]);
                                    row.Add("SchemeName", r["SchemeName"]);
                                    row.Add("SchemePhoto", r["SchemePhoto"]);
                                    row.Add("SchemeDescription", r["SchemeDescription"]);
                                    row.Add("EligibilityCriteriaPrice", r["EligibilityCriteriaPrice"]);
                                    row.Add("DivisionId", r["DivisionId"]);
                                    row.Add("DivisionName", r["Product_DivisionName"]);
                                    rowsList.Add(row);

                                }

                                // The success shape is
                                // [{"responseData":[...],"Status":"success"}], with no StatusMsg
                                // key.
                                Dictionary<string, object> jsonStr = new Dictionary<string, object>
                                    {
                                        { "responseData", rowsList },
                                        { "Status", "success" }
                                    };

                                jsonList.Add(jsonStr);
                                sResult = js.Serialize(jsonList);
                                sResult = sResult.Replace(@"\u0026", "&");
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
                    // As in the other methods, an empty first table returns the request text as
                    // the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error reply has the same shape as in BP_Scheme_List: Status "error" with the
                // exception message.
                Dictionary<string, object> jsonStr = new Dictionary<string, object>
                        {
                            { "Status", "error" },
                            { "StatusMsg", ex.Message.ToString() }
                        };
                rowsList.Add(jsonStr);
                sResult = js.Serialize(rowsList);
            }
            // This ampersand clean-up is shared by the success and error paths.
            return sResult.Replace("u0026", "&").Replace("&amp;", "&");
        }

        /// <summary>
        /// Places an order from the partner app. After the session check it reads the partner's
        /// employee and phone, gets a new order number and saves the order header. It then saves
        /// one order-product line per ProductDetails row and one scheme line per SchemeDetails row.
        /// Line amounts come from Order_Products_PTR_Amount_Get_By_ProductId, while the header
        /// total is the TotalAmount sent in the request. On success, StatusMsg carries the new
        /// order number.
        /// </summary>
        public string BP_Order_Placed_Via_APP(string requestData)
        {
            string sResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> rowsList = new List<Dictionary<string, object>>();


            Dictionary<string, object> row;

            string sOrderNo = "";
            string sPhone1 = "";

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    //Parent Row
                    DataTable dtParent = ds.Tables[0];
                    //Child Row
                    DataTable dtProductChild = ds.Tables["ProductDetails"];
                    // SchemeDetails is optional and becomes null when absent. ProductDetails is
                    // read without that guard, so a request missing it makes the ProductId column
                    // check throw NullReferenceException, which is reported as the error.
                    DataTable dtSchemeChild = ds.Tables.Contains("SchemeDetails") ? ds.Tables["SchemeDetails"] : null;

                    // All six header columns must exist even when empty; StockistId and
                    // TotalAmount may hold an empty string and are then read as 0 below.
                    if (!dtParent.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtParent.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParent.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtParent.Columns.Contains("StockistId")) { throw new Exception("StockistId Missing"); }
                    if (!dtParent.Columns.Contains("TotalAmount")) { throw new Exception("TotalAmount Missing"); }
                    if (!dtParent.Columns.Contains("Remark")) { throw new Exception("Remark Missing"); }

                    // Only ProductId is checked in the product table; Qty is read per row inside
                    // the save loop.
                    if (!dtProductChild.Columns.Contains("ProductId")) { throw new Exception("ProductId Missing in Product Details"); }

                    string sBusinessPartnerId = Convert.ToString(dtParent.Rows[0]["BusinessPartnerId"]);
                    string sSessionID = Convert.ToString(dtParent.Rows[0]["SessionId"]);
                    string uniqueVoucherCode = "";
                    string[] keys = new string[] { "@BusinessPartnerId" };
                    // Here the id goes to the login procedure as a string; it is converted to
                    // Int64 only after the session check.
                    Object[] values = new Object[] { sBusinessPartnerId };
                    // This stays 0 when BusinessPartnerMaster_Get returns no row, and that 0 is
                    // then saved as the order's @EmployeeId.
                    long lEmployeeId = 0;
                    List<SqlParameter> _SqlParameters = new List<SqlParameter>();
                    _SqlParameters = SqlHelper.Set_SQL_Parameters(keys, values);

                    var sUserId_Role = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", _SqlParameters.ToArray());
                    if (sUserId_Role != null)
                    {
                        string[] sUserIdRoleSplit = Convert.ToString(sUserId_Role).Split('|');

                        string genSessionID = Helper.Generate_N_Validate_Session(sUserIdRoleSplit[0], sUserIdRoleSplit[1]);

                        if (genSessionID == sSessionID)
                        {
                            long lBusinessPartnerId = Convert.ToInt64(sBusinessPartnerId);
                            // Convert.ToString maps both DBNull and an empty value to "", so
                            // either gives a stockist of 0. Any other text must parse as Int64 or
                            // FormatException ends the request; for example "" gives 0 and "42"
                            // gives 42.
                            long lStockistId = Convert.ToString(dtParent.Rows[0]["StockistId"]) == "" ? 0 : Convert.ToInt64(dtParent.Rows[0]["StockistId"]);
                            double dTotalAmount = Convert.ToString(dtParent.Rows[0]["TotalAmount"]) == "" ? 0 : Convert.ToDouble(dtParent.Rows[0]["TotalAmount"]);
                            String sRemark = Convert.ToString(dtParent.Rows[0]["Remark"]);

                            // A partner id of 0 or less skips the whole save and ends in the error
                            // thrown by the matching else.
                            if (lBusinessPartnerId > 0)
                            {
                                // Only the first row is read. Phone1 becomes "" when NULL, while a
                                // NULL EmployeeId makes Convert.ToInt64 throw
                                // InvalidCastException.
                                DataSet dsBusinessPartner = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get", sBusinessPartnerId);
                                if (dsBusinessPartner.Tables[0].Rows.Count > 0)
                                {
                                    lEmployeeId = Convert.ToInt64(dsBusinessPartner.Tables[0].Rows[0]["EmployeeId"]);
                                    sPhone1 = dsBusinessPartner.Tables[0].Rows[0]["Phone1"] == DBNull.Value ? "" : Convert.ToString(dsBusinessPartner.Tables[0].Rows[0]["Phone1"]);
                                }
                                // This method sends false for @OrderViaEmployee on every call.
                                bool bOrderViaEmployee = false;
                                //Get Unique Order No 
                                sOrderNo = Helper.Order_Get_New_OrderNo(connString);
                                //SAVE Main order from Business Partener app
                                string[] keys_order_save = new string[] { "@OrderNo", "@StockistId", "@TotalAmount", "@Remark", "@OrderViaEmployee", "@BusinessPartnerId", "@EmployeeId" };
                                // The values are parallel with keys_order_save; the seventh value
                                // is the employee found above, or 0.
                                Object[] values_order_save = new Object[] { sOrderNo, lStockistId, dTotalAmount, sRemark, bOrderViaEmployee, lBusinessPartnerId, lEmployeeId };
                                _SqlParameters = new List<SqlParameter>();
                                _SqlParameters = SqlHelper.Set_SQL_Parameters(keys_order_save, values_order_save);
                                // The procedure's scalar is taken as the new order id. A null
                                // result converts to 0, and any id of 0 or less raises "Order
                                // could not be saved." before any product line is written.
                                long lOrderId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Order_Save_Via_App_By_BusinessPartner", _SqlParameters.ToArray()));

                                if (lOrderId > 0)
                                {
                                    //Save Order Product
                                    foreach (DataRow r in dtProductChild.Rows)
                                    {
                                        // Regular product lines carry no free quantity, no scheme
                                        // and no voucher: SchemeOpted is false, VoucherId and
                                        // SchemeId are 0, and VoucherCode is empty.
                                        int FreeQty = 0;
                                        long lProductId = Convert.ToInt64(r["ProductId"]);
                                        // Qty goes through Convert.ToInt16, so a quantity above
                                        // 32767 throws OverflowException, and a missing or
                                        // non-numeric Qty also ends the request with an error.
                                        int iQty = Convert.ToInt16(r["Qty"]);
                                        // The amount is looked up per product in the database
                                        // rather than taken from the request. The lookup runs
                                        // before the ProductId check below, so it also runs for
                                        // skipped rows; a null scalar converts to 0.
                                        double dAmount = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", lProductId));
                                        if (lProductId > 0)   //Save only If Product is selected
                                        {
                                            string[] keys_Order_Product_Save = new string[] { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
                                            Object[] values_Order_Product_Save = new Object[] { lOrderId, lProductId, iQty, dAmount, false, 0, 0, FreeQty, "" };
                                            _SqlParameters = new List<SqlParameter>();
                                            _SqlParameters = SqlHelper.Set_SQL_Parameters(keys_Order_Product_Save, values_Order_Product_Save);
                                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", _SqlParameters.ToArray());
                                        }
                                    }
                                    //Save Scheme if opted. 
                                    if (dtSchemeChild != null)
                                    {
                                        if (dtSchemeChild.Rows.Count > 0)
                                        {
                                            // Each scheme row becomes its own order-product line
                                            // with Qty 1 and FreeQuantity 0, carrying the row's
                                            // SchemeId, SchemeOpted and VoucherId. SchemeId,
                                            // ProductId, SchemeOpted and VoucherId are not checked
                                            // up front, so a missing one throws inside this loop.
                                            foreach (DataRow r in dtSchemeChild.Rows)
                                            {
                                                // A fresh code is built for every scheme row: the
                                                // result of Helper.GetRandomPasswordUsingGUID(10)
                                                // upper-cased, followed by the text of
                                                // Helper.getRandomNumericDateTimeValue.
                                                uniqueVoucherCode = Helper.GetRandomPasswordUsingGUID(10).ToUpper() + Helper.getRandomNumericDateTimeValue();

                                                long lSchemeId = Convert.ToInt64(r["SchemeId"]);
                                                long lProductId = Convert.ToInt64(r["ProductId"]);
                                                int iQty = 1;
                                                double dAmount = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", lProductId));
                                                // Convert.ToBoolean accepts a boolean, a number
                                                // (non-zero is true), or the text "true" or "false"
                                                // in any case; other text, such as "1", throws
                                                // FormatException.
                                                bool bSchemeOpted = Convert.ToBoolean(r["SchemeOpted"]);
                                                long lVoucherId = Convert.ToInt64(r["VoucherId"]);

                                                string[] keys_Order_Product_Save_Scheme = new string[] { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
                                                Object[] values_Order_Product_Save_Scheme = new Object[] { lOrderId, lProductId, iQty, dAmount, bSchemeOpted, lVoucherId, lSchemeId, 0, uniqueVoucherCode };
                                                _SqlParameters = new List<SqlParameter>();
                                                _SqlParameters = SqlHelper.Set_SQL_Parameters(keys_Order_Product_Save_Scheme, values_Order_Product_Save_Scheme);
                                                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", _SqlParameters.ToArray());
                                            }
                                        }
                                    }
                                }
                                else throw new Exception("Order could not be saved.");
                                // This point is reached only when the header saved with a positive
                                // id and every line save returned without an exception; the order
                                // number shown is the one generated above.
                                row = new Dictionary<string, object>();
                                row.Add("Status", "success");
                                row.Add("StatusMsg", "Order has been successfully placed. Order No:" + sOrderNo);
                                rowsList.Add(row);
                                sResult = js.Serialize(rowsList);
                            }
                            else
                                throw new Exception("Something went wrong. We cannot find Tour Plan Detail Info.");
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    // An empty first table returns the request text itself as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every failure above is reported as a one-element array with Status "error" and
                // the exception message.
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                rowsList.Add(row);
                sResult = js.Serialize(rowsList);
            }
            // No ampersand replacement is applied here; the reply holds only status text and the
            // order number.
            return sResult;
        }

        /// <summary>
        /// Lists a partner's orders for one month and year. After the session check it calls
        /// Order_Get_By_BusinessPartnerId with the partner id, Month and Year. It copies every
        /// returned column with DBNull turned into "", formats CreatedDateTime as dd/MM/yyyy, and
        /// returns the rows under the key Order.
        /// </summary>
        public string BP_Order_Get_Via_APP(string requestData)
        {
            string sResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> rowsList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> strList = new List<Dictionary<string, object>>();

            Dictionary<string, object> row, resultJson;

            List<Dictionary<string, object>> jsonList = new List<Dictionary<string, object>>();
            try
            {

                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParent = ds.Tables[0];

                    if (!dtParent.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtParent.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParent.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    // Month and Year must exist as columns and, after the session check, must
                    // convert to Int32; an empty or non-numeric value throws FormatException,
                    // which is reported as the error.
                    if (!dtParent.Columns.Contains("Month")) { throw new Exception("Month Missing"); }
                    if (!dtParent.Columns.Contains("Year")) { throw new Exception("Year Missing"); }

                    string sBusinessPartnerId = Convert.ToString(dtParent.Rows[0]["BusinessPartnerId"]);
                    string sSessionID = Convert.ToString(dtParent.Rows[0]["SessionId"]);

                    string[] keys = new string[] { "@BusinessPartnerId" };
                    Object[] values = new Object[] { sBusinessPartnerId };
                    List<SqlParameter> _SqlParameters = new List<SqlParameter>();
                    _SqlParameters = SqlHelper.Set_SQL_Parameters(keys, values);

                    var sUserId_Role = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", _SqlParameters.ToArray());
                    if (sUserId_Role != null)
                    {
                        string[] sUserIdRoleSplit = Convert.ToString(sUserId_Role).Split('|');

                        string genSessionID = Helper.Generate_N_Validate_Session(sUserIdRoleSplit[0], sUserIdRoleSplit[1]);

                        if (genSessionID == sSessionID)
                        {
                            int iMonth = Convert.ToInt32(dtParent.Rows[0]["Month"]);
                            int iYear = Convert.ToInt32(dtParent.Rows[0]["Year"]);

                            string[] keysOrderGet = new string[] { "@BusinessPartnerId", "@Month", "@Year" };
                            // BusinessPartnerId is sent as the original string while Month and
                            // Year go as integers. No range check is made, so Month 13, for
                            // example, is passed on unchanged.
                            Object[] valuesOrderGet = new Object[] { sBusinessPartnerId, iMonth, iYear };
                            _SqlParameters = new List<SqlParameter>();
                            _SqlParameters = SqlHelper.Set_SQL_Parameters(keysOrderGet, valuesOrderGet);
                            DataSet ds_Orders = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Order_Get_By_BusinessPartnerId", _SqlParameters.ToArray());

                            // A month with no orders comes back as the "No Records Found." error,
                            // not as an empty Order list.
                            if (ds_Orders.Tables.Count > 0 && ds_Orders.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow r in ds_Orders.Tables[0].Rows)
                                {
                                    resultJson = new Dictionary<string, object>();
                                    strList = new List<Dictionary<string, object>>();
                                    // Columns are copied under their own names. Most map DBNull to
                                    // an empty string, but CreatedDateTime does not, so a NULL
                                    // there throws InvalidCastException in Convert.ToDateTime. The
                                    // OrderId branch behaves like the general case.
                                    foreach (DataColumn c in ds_Orders.Tables[0].Columns)
                                    {
                                        if (c.ColumnName == "OrderId") resultJson.Add(c.ColumnName, r[c] == DBNull.Value ? "" : r[c]);
                                        else if (c.ColumnName == "CreatedDateTime")
                                        {
                                            resultJson.Add(c.ColumnName, Convert.ToDateTime(r[c]).ToString("dd/MM/yyyy"));
                                        }
                                        else resultJson.Add(c.ColumnName, r[c] == DBNull.Value ? "" : r[c]);
                                    }
                                    rowsList.Add(resultJson);
                                }

                                // The success shape is
                                // [{"Order":[...],"Status":"success","StatusMsg":"success"}].
                                Dictionary<string, object> jsonStr = new Dictionary<string, object>
                                {
                                    { "Order", rowsList },
                                    { "Status", "success" },
                                    { "StatusMsg", "success" }
                                };
                                jsonList.Add(jsonStr);
                                sResult = js.Serialize(jsonList);
                                sResult = sResult.Replace(@"\u0026", "&");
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
            catch (Exception ex)
            {
                resultJson = new Dictionary<string, object>
                        {
                            { "Status", "error" },
                            { "StatusMsg", ex.Message.ToString() }
                        };
                rowsList.Add(resultJson);
                sResult = js.Serialize(rowsList);
            }
            // Only the "u0026" replacement is applied here, so "&amp;" in order data is returned
            // as it is.
            return sResult.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns the product lines of one order. After the partner's session check it loads
        /// Order_Products_Get_By_OrderId for the OrderId in the request and copies every column
        /// with DBNull turned into "". ProductImageName is turned into a path under sDomainName's
        /// admin/media/product/ folder.
        /// </summary>
        public string BP_Order_Product_Get_Via_APP(string requestData)
        {
            string sResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> rowsList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> strList = new List<Dictionary<string, object>>();

            Dictionary<string, object> row, resultJson;

            List<Dictionary<string, object>> jsonList = new List<Dictionary<string, object>>();
            try
            {

                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParent = ds.Tables[0];

                    if (!dtParent.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtParent.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParent.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    // OrderId must exist as a column. It is converted to Int64 only when the
                    // procedure is called, so a non-numeric value fails after the session check.
                    if (!dtParent.Columns.Contains("OrderId")) { throw new Exception("OrderId Missing"); }

                    string sBusinessPartnerId = Convert.ToString(dtParent.Rows[0]["BusinessPartnerId"]);
                    string sSessionID = Convert.ToString(dtParent.Rows[0]["SessionId"]);
                    String sOrderId = Convert.ToString(dtParent.Rows[0]["OrderId"]);

                    string[] keys = new string[] { "@BusinessPartnerId" };
                    Object[] values = new Object[] { sBusinessPartnerId };
                    List<SqlParameter> _SqlParameters = new List<SqlParameter>();
                    _SqlParameters = SqlHelper.Set_SQL_Parameters(keys, values);

                    var sUserId_Role = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", _SqlParameters.ToArray());
                    if (sUserId_Role != null)
                    {
                        string[] sUserIdRoleSplit = Convert.ToString(sUserId_Role).Split('|');

                        string genSessionID = Helper.Generate_N_Validate_Session(sUserIdRoleSplit[0], sUserIdRoleSplit[1]);

                        if (genSessionID == sSessionID)
                        {
                            // The order is selected by OrderId alone; BusinessPartnerId is used
                            // for the session check but is not passed to this procedure.
                            DataSet dsOrdereProducts = SqlHelper.ExecuteDataset(connString, "Order_Products_Get_By_OrderId", Convert.ToInt64(sOrderId));

                            if (dsOrdereProducts.Tables.Count > 0 && dsOrdereProducts.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow r in dsOrdereProducts.Tables[0].Rows)
                                {
                                    resultJson = new Dictionary<string, object>();
                                    strList = new List<Dictionary<string, object>>();
                                    foreach (DataColumn c in dsOrdereProducts.Tables[0].Columns)
                                    {
                                        // A NULL file name converts to "", so the value ends at
                                        // the folder. For example, "pen.jpg " becomes sDomainName
                                        // followed by admin/media/product/pen.jpg.
                                        if (c.ColumnName == "ProductImageName")
                                        {
                                            resultJson.Add(c.ColumnName, (sDomainName + "admin/media/product/" + Convert.ToString(r["ProductImageName"]).Trim()));
                                        }
                                        else
                                            resultJson.Add(c.ColumnName, r[c] == DBNull.Value ? "" : r[c]);
                                    }
                                    rowsList.Add(resultJson);
                                }

                                // The success shape is
                                // [{"OrderProduct":[...],"Status":"success","StatusMsg":"success"}].
                                Dictionary<string, object> jsonStr = new Dictionary<string, object>
                                {
                                    { "OrderProduct", rowsList },
                                    { "Status", "success" },
                                    { "StatusMsg", "success" }
                                };
                                jsonList.Add(jsonStr);
                                sResult = js.Serialize(jsonList);
                                sResult = sResult.Replace(@"\u0026", "&");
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
            catch (Exception ex)
            {
                resultJson = new Dictionary<string, object>
                        {
                            { "Status", "error" },
                            { "StatusMsg", ex.Message.ToString() }
                        };
                rowsList.Add(resultJson);
                sResult = js.Serialize(rowsList);
            }
            // Removing "amp;" turns "&amp;" into "&", so "Salt &amp; Pepper" becomes "Salt &
            // Pepper". It also deletes those four characters wherever else they appear in the
            // text.
            return sResult.Replace("u0026", "&").Replace("amp;", "");

        }
        /// <summary>
        /// Returns the retailer scheme product details from Scheme_Product_Details_Get_Retailer,
        /// which is called without parameters, so every partner passing the session check gets the
        /// same rows. Columns are copied with DBNull as "", except that ProductImageName becomes a
        /// path under admin/media/product/ and ValidDate becomes dd/MM/yyyy, or "" when NULL. The
        /// rows are returned under ProductDetails.
        /// </summary>
        public string BP_Scheme_Product_Details_Via_App(string requestData)
        {
            string sResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> rowsList = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> strList = new List<Dictionary<string, object>>();

            Dictionary<string, object> row, resultJson;

            List<Dictionary<string, object>> jsonList = new List<Dictionary<string, object>>();
            try
            {

                // The partner id from the request is used only for the login lookup; only the
                // three common columns are required.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParent = ds.Tables[0];

                    if (!dtParent.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtParent.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParent.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    string sBusinessPartnerId = Convert.ToString(dtParent.Rows[0]["BusinessPartnerId"]);
                    string sSessionID = Convert.ToString(dtParent.Rows[0]["SessionId"]);

                    string[] keys = new string[] { "@BusinessPartnerId" };
                    Object[] values = new Object[] { sBusinessPartnerId };
                    List<SqlParameter> _SqlParameters = new List<SqlParameter>();
                    _SqlParameters = SqlHelper.Set_SQL_Parameters(keys, values);

                    var sUserId_Role = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", _SqlParameters.ToArray());
                    if (sUserId_Role != null)
                    {
                        string[] sUserIdRoleSplit = Convert.ToString(sUserId_Role).Split('|');

                        string genSessionID = Helper.Generate_N_Validate_Session(sUserIdRoleSplit[0], sUserIdRoleSplit[1]);

                        if (genSessionID == sSessionID)
                        {
                            DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, "Scheme_Product_Details_Get_Retailer");

                            // An empty result is reported as the "No Records Found." error, not as
                            // an empty ProductDetails list.
                            if (dsSchemes.Tables.Count > 0 && dsSchemes.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow r in dsSchemes.Tables[0].Rows)
                                {
                                    resultJson = new Dictionary<string, object>();
                                    strList = new List<Dictionary<string, object>>();
                                    foreach (DataColumn c in dsSchemes.Tables[0].Columns)
                                    {
                                        if (c.ColumnName == "ProductImageName")
                                        {
                                            resultJson.Add(c.ColumnName, (sDomainName + "admin/media/product/" + Convert.ToString(r["ProductImageName"]).Trim()));
                                        }
                                        else
                                        {
                                            // ValidDate is checked for DBNull before conversion,
                                            // so a NULL date yields "" instead of an error.
                                            if (c.ColumnName == "ValidDate")
                                            {
                                                resultJson.Add(c.ColumnName, (r[c] == DBNull.Value ? "" : Convert.ToDateTime(r[c]).ToString("dd/MM/yyyy")));
                                            }
                                            else
                                            {
                                                resultJson.Add(c.ColumnName, r[c] == DBNull.Value ? "" : r[c]);
                                            }
                                        }
                                    }
                                    rowsList.Add(resultJson);
                                }

                                // The success shape is
                                // [{"ProductDetails":[...],"Status":"success","StatusMsg":"success"}].
                                Dictionary<string, object> jsonStr = new Dictionary<string, object>
                                    {
                                        { "ProductDetails", rowsList },
                                        { "Status", "success" },
                                        { "StatusMsg", "success" }
                                    };
                                jsonList.Add(jsonStr);
                                sResult = js.Serialize(jsonList);
                                sResult = sResult.Replace(@"\u0026", "&");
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
            catch (Exception ex)
            {
                resultJson = new Dictionary<string, object>
                        {
                            { "Status", "error" },
                            { "StatusMsg", ex.Message.ToString() }
                        };
                rowsList.Add(resultJson);
                sResult = js.Serialize(rowsList);
            }
            // As in BP_Order_Product_Get_Via_APP, removing "amp;" turns "&amp;" into "&" on both
            // the success and error text.
            return sResult.Replace("u0026", "&").Replace("amp;", "");
        }
    }
}
