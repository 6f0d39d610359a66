/*
 * Serves a mobile app's order history, product search terms and business-partner sign-in as
 * service methods that each take a JSON request string and return a JSON string. Each method turns
 * the request into a DataSet, requires certain columns in the first row of its first table, calls
 * stored procedures through SqlHelper using the shared connString, and copies result rows into
 * dictionaries that JavaScriptSerializer writes out. The three data methods first check a session:
 * they fetch a pipe-separated login value for the EmployeeId, rebuild a session value from it with
 * Helper.Generate_N_Validate_Session, and compare that with the SessionId sent.
 * Validate_BusinessPartner_Login issues a session value built with the same helper from
 * BusinessPartnerId and LoginId, and calls check_N_Activate_OTP to create or reuse a pending OTP.
 * Failures become a JSON array whose last object has Status "error" and the exception message.
 */
using System;
using System.Web;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Timers;
using System.Data.SqlClient;


using System.Data;
using System.Web.Script.Serialization;

using System.ServiceModel.Channels;
using System.ServiceModel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Mail;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns one employee's orders for a business partner in the requested month and year.
        /// Success is a one-element array,
        /// [{"Order":[...],"Status":"success","StatusMsg":"success"}]. An empty result is an error
        /// ("No Records Found."), not an empty Order list.
        /// </summary>
        public string Order_History_By_BusinessPartnerId(string requestData)
        {
            string spName = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Collects one dictionary per order row. The catch block appends its error object to
            // this same list, so rows added before a failure stay ahead of the error object in the
            // output.
            List<Dictionary<string, object>> lstdictionary = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> lstdictionary2 = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> lstMainRowSet = new List<Dictionary<string, object>>();
            try
            {

                Dictionary<string, object> _mainDict;
                // Only the first row of the first table is read, and extra request rows are
                // ignored. A first table with no rows goes to the else branch at the end.
                DataSet ds1 = Helper.convertJsonStringToDataSet(requestData);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds1.Tables[0];
                    // Each required column is checked in turn, and the first missing one ends the
                    // call with its own message. The check uses "SessionID" while the read below
                    // uses "SessionId". DataTable column lookup by name ignores case when only one
                    // column matches, so both refer to the same column.
                    if (!dt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    if (!dt.Columns.Contains("ByMonth")) { throw new Exception("ByMonth Missing"); }
                    if (!dt.Columns.Contains("ByYear")) { throw new Exception("ByYear Missing"); }

                    String businessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    String EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // Month and year are passed on as strings exactly as read, with no range check
                    // in this method.
                    string byMonth = Convert.ToString(dt.Rows[0]["ByMonth"]);
                    string byYear = Convert.ToString(dt.Rows[0]["ByYear"]);
                    String[] paramnames1 = { "@EmployeeId" };
                    object[] paramvalues1 = { EmployeeId };
                    List<SqlParameter> MyParams1 = new List<SqlParameter>();
                    MyParams1 = SqlHelper.Set_SQL_Parameters(paramnames1, paramvalues1);
                    // The scalar is the first column of the first row returned for the employee. A
                    // null result means no row came back and leads to the "Invalid SessionId or
                    // EmployeeId." error.
                    object objlogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MyParams1.ToArray());
                    if (objlogin != null)
                    {
                        // The login value needs at least one '|', and its first two parts feed the
                        // session generator in that order. A value without '|' leaves uplogin with
                        // one element, so uplogin[1] throws and the catch returns that exception's
                        // message. This includes a database NULL, which Convert.ToString turns
                        // into an empty string.
                        string[] uplogin = Convert.ToString(objlogin).Split('|');
                        String sessionIdVal = Helper.Generate_N_Validate_Session(uplogin[0], uplogin[1]);

                        // Ordinal, case-sensitive string comparison: the SessionId sent must equal
                        // the regenerated value exactly.
                        if (sessionIdVal == SessionId)
                        {
                            // Names and values are paired by position, so both arrays must keep
                            // the same length and order.
                            String[] paramnames = { "@EmployeeId", "@BusinessPartnerId", "@iMonth", "@iYear" };
                            object[] paramvalues = { EmployeeId, businessPartnerId, byMonth, byYear };
                            MyParams1 = new List<SqlParameter>();
                            MyParams1 = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                            DataSet Ordertran = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Order_Get_By_EmployeeId_N_BusinessPartnerId", MyParams1.ToArray());
                            // Both a table and at least one row are required. Either one missing
                            // leads to "No Records Found."
                            if ((Ordertran.Tables.Count > 0) && (Ordertran.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow drRow1 in Ordertran.Tables[0].Rows)
                                {

                                    row = new Dictionary<string, object>();

                                    // Each field copies the column value, or an empty string when
                                    // the column holds DBNull, so absent values show as "" in the
                                    // JSON rather than null.
                                    row.Add("OrderId", (drRow1["OrderId"] != DBNull.Value) ? drRow1["OrderId"] : "");
                                    // The date goes to a string and back to DateTime, using the
                                    // current culture both ways, and is then written as
                                    // day/month/four-digit year (dd/MM/yyyy).
                                    row.Add("CreatedDateTime", (drRow1["CreatedDateTime"] == DBNull.Value) ? "" : Convert.ToDateTime(Convert.ToString(drRow1["CreatedDateTime"])).ToString("dd/MM/yyyy"));
                                    // InvoiceStatus is derived, and any non-empty value needs
                                    // InvoiceClaimDateTime to be set. With a claim date,
                                    // ClaimApprovebyRM set gives "Success". This case is checked
                                    // first, so it wins even if a reject column is also set.
                                    // Otherwise ClaimRejectbyRM or ClaimRejectByZM set gives
                                    // "Reject", and otherwise "Pending". Without a claim date the
                                    // status is "" whatever the approve and reject columns hold.
                                    // ClaimApproveByZM takes no part in this choice.
                                    if (drRow1["ClaimApprovebyRM"] != DBNull.Value && drRow1["InvoiceClaimDateTime"] != DBNull.Value)
                                        row.Add("InvoiceStatus", "Success");
                                    else if ((drRow1["ClaimRejectbyRM"] != DBNull.Value || drRow1["ClaimRejectByZM"] != DBNull.Value) && drRow1["InvoiceClaimDateTime"] != DBNull.Value)
                                        row.Add("InvoiceStatus", "Reject");
                                    else if (drRow1["InvoiceClaimDateTime"] != DBNull.Value)
                                        row.Add("InvoiceStatus", "Pending");
                                    else
                                        row.Add("InvoiceStatus", "");
                                    // Both approve columns are also passed through as stored, next
                                    // to the derived status.
                                    row.Add("ClaimApprovebyRM", (drRow1["ClaimApprovebyRM"]) == DBNull.Value ? "" : drRow1["ClaimApprovebyRM"]);
                                    row.Add("ClaimApproveByZM", (drRow1["ClaimApproveByZM"]) == DBNull.Value ? "" : drRow1["ClaimApproveByZM"]);
                                    row.Add("OrderNo", (drRow1["OrderNo"] != DBNull.Value) ? drRow1["OrderNo"] : "");
                                    row.Add("StockistId", (drRow1["StockistId"] != DBNull.Value) ? drRow1["StockistId"] : "");
                                    row.Add("TotalAmount", (drRow1["TotalAmount"] != DBNull.Value) ? drRow1["TotalAmount"] : "");
                                    row.Add("OrderStatusId", (drRow1["OrderStatusId"] != DBNull.Value) ? drRow1["OrderStatusId"] : "");
                                    row.Add("OrderStatusName", (drRow1["OrderStatusName"] != DBNull.Value) ? drRow1["OrderStatusName"] : "");
                                    row.Add("IsOrderFinished", (drRow1["IsOrderFinished"] != DBNull.Value) ? drRow1["IsOrderFinished"] : "");
                                    row.Add("Remark", (drRow1["Remark"] != DBNull.Value) ? drRow1["Remark"] : "");
                                    row.Add("OrderViaEmployee", (drRow1["OrderViaEmployee"] != DBNull.Value) ? drRow1["OrderViaEmployee"] : "");

                                    row.Add("StockistName", (drRow1["StockistName"] != DBNull.Value) ? drRow1["StockistName"] : "");

                                    row.Add("Email", (drRow1["Email"] != DBNull.Value) ? drRow1["Email"] : "");
                                    row.Add("ContactNo", (drRow1["ContactNo"] != DBNull.Value) ? drRow1["ContactNo"] : "");
                                    row.Add("TourPlanDetailId", (drRow1["TourPlanDetailId"] != DBNull.Value) ? drRow1["TourPlanDetailId"] : "");
                                    row.Add("EmployeeId", (drRow1["EmployeeId"] != DBNull.Value) ? drRow1["EmployeeId"] : "");
                                    row.Add("TourPlanName", (drRow1["TourPlanName"] != DBNull.Value) ? drRow1["TourPlanName"] : "");
                                    row.Add("BusinessPartnerId", (drRow1["BusinessPartnerId"] != DBNull.Value) ? drRow1["BusinessPartnerId"] : "");
                                    row.Add("Code", (drRow1["Code"] != DBNull.Value) ? drRow1["Code"] : "");
                                    row.Add("FirstName", (drRow1["FirstName"] != DBNull.Value) ? drRow1["FirstName"] : "");
                                    row.Add("LastName", (drRow1["LastName"] != DBNull.Value) ? drRow1["LastName"] : "");
                                    row.Add("CustomerTypeName", (drRow1["CustomerTypeName"] != DBNull.Value) ? drRow1["CustomerTypeName"] : "");
                                    row.Add("BusinessName", (drRow1["BusinessName"] != DBNull.Value) ? drRow1["BusinessName"] : "");
                                    row.Add("AreaName", (drRow1["AreaName"] != DBNull.Value) ? drRow1["AreaName"] : "");
                                    row.Add("InvoiceNo", (drRow1["InvoiceNo"] != DBNull.Value) ? drRow1["InvoiceNo"] : "");
                                    row.Add("IsStockist", (drRow1["IsStockist"] != DBNull.Value) ? drRow1["IsStockist"] : "");
                                    row.Add("InvoiceValue", (drRow1["InvoiceValue"] != DBNull.Value) ? drRow1["InvoiceValue"] : "");
                                    row.Add("NorlavelInvoiceValue", (drRow1["NorlavelInvoiceValue"] != DBNull.Value) ? drRow1["NorlavelInvoiceValue"] : "");
                                    row.Add("InvoiceImage", (drRow1["InvoiceImage"] != DBNull.Value) ? drRow1["InvoiceImage"] : "");
                                    // Unlike the other fields, a DBNull here falls back to the
                                    // string "False" rather than "". A stored value is passed
                                    // through unchanged.
                                    row.Add("PlaceByNetPrice", (drRow1["PlaceByNetPrice"] != DBNull.Value) ? drRow1["PlaceByNetPrice"] : "False");
                                    // Same culture-dependent string round trip and dd/MM/yyyy
                                    // output as CreatedDateTime.
                                    row.Add("InvoiceClaimDateTime", (drRow1["InvoiceClaimDateTime"] == DBNull.Value) ? "" : Convert.ToDateTime(Convert.ToString(drRow1["InvoiceClaimDateTime"])).ToString("dd/MM/yyyy"));


                                    lstdictionary.Add(row);


                                }
                                // The result is wrapped in a single-object list, so clients read
                                // element 0 of the array to reach Order, Status and StatusMsg.
                                _mainDict = new Dictionary<string, object>();
                                _mainDict.Add("Order", lstdictionary);
                                _mainDict.Add("Status", "success");
                                _mainDict.Add("StatusMsg", "success");

                                lstMainRowSet.Add(_mainDict);
                                spName = serializer.Serialize(lstMainRowSet);
                                spName = spName.Replace(@"\u0026", "&");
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
                    // A request that parses to an empty first table is reported with the raw
                    // request text as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here and is serialized as the list with
                // {"Status":"error","StatusMsg":message} appended. That covers validation messages
                // thrown above and exceptions from parsing, the database or a conversion.
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                lstdictionary.Add(row);
                spName = serializer.Serialize(lstdictionary);
            }
            // Applied to the success and error text alike. Any remaining "u0026" becomes "&", and
            // every "amp;" is removed, so data holding "A&amp;B" comes out as "A&B".
            return spName.Replace("u0026", "&").Replace("amp;", "");
        }
        public string Order_History_Product_By_OrderId(string requestData)
        {
            string spName = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstdictionary = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> lstdictionary2 = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> lstMainRowSet = new List<Dictionary<string, object>>();
            try
            {

                Dictionary<string, object> _mainDict;
                DataSet ds1 = Helper.convertJsonStringToDataSet(requestData);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds1.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    // Same presence checks as the order list, with OrderId in place of
                    // BusinessPartnerId and the month and year.
                    if (!dt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("OrderId")) { throw new Exception("OrderId Missing"); }

                    String orderId = Convert.ToString(dt.Rows[0]["OrderId"]);
                    String EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String[] paramnames1 = { "@EmployeeId" };
                    object[] paramvalues1 = { EmployeeId };
                    List<SqlParameter> MyParams1 = new List<SqlParameter>();
                    MyParams1 = SqlHelper.Set_SQL_Parameters(paramnames1, paramvalues1);
                    // Same session check as Order_History_By_BusinessPartnerId: the pipe-separated
                    // login value is split, a session value is regenerated and compared with
                    // SessionId.
                    object objlogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MyParams1.ToArray());
                    if (objlogin != null)
                    {
                        string[] uplogin = Convert.ToString(objlogin).Split('|');
                        String sessionIdVal = Helper.Generate_N_Validate_Session(uplogin[0], uplogin[1]);

                        if (sessionIdVal == SessionId)
                        {
                            String[] paramnames = { "@OrderId" };
                            object[] paramvalues = { orderId };
                            MyParams1 = new List<SqlParameter>();
                            MyParams1 = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                            DataSet Ordertran = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Order_Products_Get_By_OrderId", MyParams1.ToArray());
                            // No product rows means "No Records Found.", and in that case the
                            // free-goods query is never run.
                            if ((Ordertran.Tables.Count > 0) && (Ordertran.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow drRow1 in Ordertran.Tables[0].Rows)
                                {

                                    row = new Dictionary<string, object>();
                                    // Every result column becomes a key, so a column added to the
                                    // procedure appears in the JSON with no change here. The named
                                    // cases below reshape specific columns, and any other DBNull
                                    // becomes "".
                                    foreach (DataColumn Ordercol in Ordertran.Tables[0].Columns)
                                    {
                                        if (Ordercol.ColumnName == "ProductImageName")
                                        {
                                            // The image name is trimmed and prefixed with
                                            // sDomainName and the media path, so a stored "abc.png
                                            // " becomes sDomainName +
                                            // "admin/media/product/abc.png". A DBNull name becomes
                                            // the bare path ending in a slash.
                                            row.Add(Ordercol.ColumnName, sDomainName + "admin/media/product/" + Convert.ToString(drRow1["ProductImageName"]).Trim());
                                        }
                                        else if (Ordercol.ColumnName == "PTR")
                                        {
                                            row.Add(Ordercol.ColumnName, Convert.ToDouble(drRow1[Ordercol]));
                                        }
                                        else if (Ordercol.ColumnName == "PTS")
                                        {
                                            // PTS is written as a two-decimal string taken from
                                            // NetPTS when the row's PlaceByNetPrice is true, and
                                            // from PTS otherwise. For example, NetPTS 12.5 gives
                                            // "12.50", with the decimal separator of the current
                                            // culture. Any result that has a PTS column therefore
                                            // also needs PlaceByNetPrice, plus NetPTS whenever
                                            // that flag is true.
                                            if (Convert.ToBoolean(drRow1["PlaceByNetPrice"]))
                                                row.Add(Ordercol.ColumnName, String.Format("{0:0.00}", Convert.ToDouble(drRow1["NetPTS"])));
                                            else
                                                row.Add(Ordercol.ColumnName, String.Format("{0:0.00}", Convert.ToDouble(drRow1["PTS"])));
                                        }
                                        else if (Ordercol.ColumnName == "GST")
                                        {
                                            row.Add(Ordercol.ColumnName, Convert.ToDouble(drRow1[Ordercol]));
                                        }
                                        else
                                            row.Add(Ordercol.ColumnName, (drRow1[Ordercol] == DBNull.Value) ? "" : drRow1[Ordercol]);

                                    }
                                    lstdictionary.Add(row);


                                }
                                // This SqlHelper overload passes orderId as a positional parameter
                                // value instead of a named SqlParameter.
                                DataSet dsGiftProduct = SqlHelper.ExecuteDataset(connString, "GETOrder_Gift_Product_Detail_By_OrderId", orderId);
                                // With no gift rows, FreeGoods is still present and serializes as
                                // an empty array.
                                if ((dsGiftProduct != null) && (dsGiftProduct.Tables[0].Rows.Count > 0))
                                {
                                    foreach (DataRow drGift in dsGiftProduct.Tables[0].Rows)
                                    {
                                        row = new Dictionary<string, object>();
                                        // Gift entries carry only name and quantity, both
                                        // converted to strings.
                                        row.Add("ProductName", Convert.ToString(drGift["ProductName"]));
                                        row.Add("Qty", Convert.ToString(drGift["Qty"]));
                                        lstdictionary2.Add(row);
                                    }
                                }
                                _mainDict = new Dictionary<string, object>();
                                _mainDict.Add("OrderProduct", lstdictionary);
                                _mainDict.Add("FreeGoods", lstdictionary2);
                                _mainDict.Add("Status", "success");
                                _mainDict.Add("StatusMsg", "success");

                                lstMainRowSet.Add(_mainDict);
                                spName = serializer.Serialize(lstMainRowSet);
                                spName = spName.Replace(@"\u0026", "&");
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
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                lstdictionary.Add(row);
                spName = serializer.Serialize(lstdictionary);
            }
            return spName.Replace("u0026", "&").Replace("amp;", "");
        }

        /// <summary>
        /// Builds one flat list of search terms from four lookups, each entry being {"SearchField":
        /// text}. The order is products, categories, subcategories, then brands, and only rows
        /// whose Status is true are included. Unlike the order methods, an empty result still
        /// returns Status "success" with an empty responseData, and the success object has no
        /// StatusMsg.
        /// </summary>
        public string Product_Category_SubCategory_Brand_Filter(string requestData)
        {
            string spName = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstdictionary = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            List<Dictionary<string, object>> lstMainRowSet = new List<Dictionary<string, object>>();
            try
            {

                Dictionary<string, object> _mainDict;
                DataSet ds1 = Helper.convertJsonStringToDataSet(requestData);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds1.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    String EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String[] paramnames1 = { "@EmployeeId" };
                    object[] paramvalues1 = { EmployeeId };
                    List<SqlParameter> MyParams1 = new List<SqlParameter>();
                    MyParams1 = SqlHelper.Set_SQL_Parameters(paramnames1, paramvalues1);
                    object objlogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MyParams1.ToArray());
                    if (objlogin != null)
                    {
                        string[] uplogin = Convert.ToString(objlogin).Split('|');
                        String sessionIdVal = Helper.Generate_N_Validate_Session(uplogin[0], uplogin[1]);

                        if (sessionIdVal == SessionId)
                        {
                            // The literal values here and in the later lookups are passed as
                            // positional parameter values to the procedures.
                            DataSet dsProduct = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get_Koffice", 0);
                            if ((dsProduct.Tables.Count > 0) && (dsProduct.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow drRow1 in dsProduct.Tables[0].Rows)
                                {
                                    // Convert.ToBoolean throws on DBNull or on text other than
                                    // true/false. Every row therefore needs a usable Status, or
                                    // the whole call fails.
                                    if (Convert.ToBoolean(drRow1["Status"]))
                                    {
                                        row = new Dictionary<string, object>();
                                        // The column scan is a case-sensitive name match. If a
                                        // result lacks the expected column, the dictionary stays
                                        // empty, is still added, and appears as {} in the list.
                                        foreach (DataColumn col in dsProduct.Tables[0].Columns)
                                        {
                                            // Product names are added as the raw column value,
                                            // while the other three lookups convert to string
                                            // first.
                                            if (Convert.ToString(col.ColumnName) == "ProductName")
                                                row.Add("SearchField", drRow1[col]);
                                        }
                                        lstdictionary.Add(row);
                                    }

                                }
                            }
                            DataSet dsProductCategory = SqlHelper.ExecuteDataset(connString, "ProductCategory_Get", 0);
                            if ((dsProductCategory.Tables.Count > 0) && (dsProductCategory.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow drRow2 in dsProductCategory.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(drRow2["Status"]))
                                    {
                                        row = new Dictionary<string, object>();
                                        foreach (DataColumn col in dsProductCategory.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(col.ColumnName) == "CategoryName")
                                                row.Add("SearchField", Convert.ToString(drRow2[col]));
                                        }
                                        lstdictionary.Add(row);
                                    }

                                }
                            }
                            // This lookup passes no parameter values.
                            DataSet dsProductSubCategory = SqlHelper.ExecuteDataset(connString, "ProductSubcategory_Get_All");
                            if ((dsProductSubCategory.Tables.Count > 0) && (dsProductSubCategory.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow drRow3 in dsProductSubCategory.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(drRow3["Status"]))
                                    {
                                        row = new Dictionary<string, object>();
                                        foreach (DataColumn col in dsProductSubCategory.Tables[0].Columns)
                                        {
                                            // Matches "subCategoryName" exactly, including its
                                            // lower-case first letter.
                                            if (Convert.ToString(col.ColumnName) == "subCategoryName")
                                                row.Add("SearchField", Convert.ToString(drRow3[col]));
                                        }
                                        lstdictionary.Add(row);
                                    }

                                }
                            }
                            // The brand procedure receives two positional values.
                            DataSet dsProductBrand = SqlHelper.ExecuteDataset(connString, "ProductBrand_Get_Filter_by_Category_SubCategory_Koffice", 0, 0);
                            if ((dsProductBrand.Tables.Count > 0) && (dsProductBrand.Tables[0].Rows.Count > 0))
                            {
                                foreach (DataRow drRow4 in dsProductBrand.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(drRow4["Status"]))
                                    {
                                        row = new Dictionary<string, object>();
                                        foreach (DataColumn col in dsProductBrand.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(col.ColumnName) == "BrandName")
                                                row.Add("SearchField", Convert.ToString(drRow4[col]));
                                        }
                                        lstdictionary.Add(row);
                                    }

                                }
                            }
                            // A lookup that returns no tables or no rows simply contributes
                            // nothing. Only an exception leads to an error response.
                            _mainDict = new Dictionary<string, object>();
                            _mainDict.Add("responseData", lstdictionary);
                            _mainDict.Add("Status", "success");

                            lstMainRowSet.Add(_mainDict);
                            spName = serializer.Serialize(lstMainRowSet);
                            spName = spName.Replace(@"\u0026", "&");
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
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                lstdictionary.Add(row);
                spName = serializer.Serialize(lstdictionary);
            }
            return spName.Replace("u0026", "&").Replace(@"\u0027", "'");

        }

        #region  NEW APP FUCNTIONS.

        /// <summary>
        /// Signs a business partner in by code and password, returning a session value and profile
        /// fields. The checks run in a fixed order, and the first one that fails sets the message:
        /// account found, IsFirstTimeLogin true, password match, then Status active. For example, a
        /// wrong password on an inactive account reports "Invalid Username or Password."
        /// </summary>
        public string Validate_BusinessPartner_Login(string requestData)
        {
            string spName = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstdictionary = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            try
            {
                DataSet ds1 = Helper.convertJsonStringToDataSet(requestData);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds1.Tables[0];
                    if (!dt.Columns.Contains("BPCode")) { throw new Exception("Business Partner Code Missing"); }
                    if (!dt.Columns.Contains("Password")) { throw new Exception("Password Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    String BPCode = Convert.ToString(dt.Rows[0]["BPCode"]);
                    // The password sent is encrypted with CryptorEngine before the comparison
                    // below. A match therefore needs the stored Password to hold the same text
                    // that this Encrypt call with the true flag produces.
                    string password = CryptorEngine.Encrypt(Convert.ToString(dt.Rows[0]["Password"]), true);

                    String[] paramnames = { "@Code" };
                    object[] paramvalues = { BPCode };
                    List<SqlParameter> MyParams = new List<SqlParameter>();
                    MyParams = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                    // Only the first row returned for the code is used by the checks below.
                    DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Login_Authenticate_BusinessPartner_By_Code", MyParams.ToArray());

                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // A false IsFirstTimeLogin stops the login with the create-password
                            // message before the password is compared.
                            if (Convert.ToBoolean(ds.Tables[0].Rows[0]["IsFirstTimeLogin"]))
                            {
                                // The stored value is trimmed but the computed one is not, and the
                                // comparison is exact and case-sensitive.
                                if (Convert.ToString(ds.Tables[0].Rows[0]["Password"]).Trim() == password)
                                {
                                    if (Convert.ToBoolean(ds.Tables[0].Rows[0]["Status"]))
                                    {
                                        // The session value is built from BusinessPartnerId and
                                        // LoginId in that order. The data methods above rebuild
                                        // their expected value with the same helper, from the two
                                        // parts of the login value returned for an EmployeeId.
                                        string sessionIdVal = Helper.Generate_N_Validate_Session(Convert.ToString(ds.Tables[0].Rows[0]["BusinessPartnerId"]), Convert.ToString(ds.Tables[0].Rows[0]["LoginId"]));
                                        row = new Dictionary<string, object>();
                                        row.Add("Status", "success");
                                        row.Add("BusinessPartnerId", Convert.ToString(ds.Tables[0].Rows[0]["BusinessPartnerId"]));
                                        row.Add("Code", Convert.ToString(ds.Tables[0].Rows[0]["Code"]));
                                        // Joins first and last name with one space, so an empty
                                        // part leaves a leading or trailing space.
                                        row.Add("Name", Convert.ToString(ds.Tables[0].Rows[0]["FirstName"]) + " " + Convert.ToString(ds.Tables[0].Rows[0]["LastName"]));
                                        row.Add("BusinessName", Convert.ToString(ds.Tables[0].Rows[0]["BusinessName"]));
                                        row.Add("SessionId", sessionIdVal);
                                        // This call stores an OTP session row whenever the partner
                                        // is not yet verified, so each successful login by an
                                        // unverified partner saves the OTP again.
                                        // BusinessPartnerId must convert to Int64, or the call
                                        // fails into the catch.
                                        row.Add("OTPVerified", check_N_Activate_OTP(Convert.ToInt64(ds.Tables[0].Rows[0]["BusinessPartnerId"]), Convert.ToString(ds.Tables[0].Rows[0]["Phone1"])));
                                        lstdictionary.Add(row);
                                    }
                                    else
                                    {
                                        throw new Exception("Business Partner Status is inactive. Kindly coordinate with Administrator.");
                                    }
                                }
                                else
                                {
                                    throw new Exception("Invalid Username or Password.");
                                }
                            }
                            else
                            {
                                throw new Exception("Your Password does not exist. Kindly create your password in order to Login.");
                            }
                        }
                        else
                        {
                            throw new Exception("Username does not exists");
                        }
                    }
                    else
                    {
                        throw new Exception("Username Code does not exists");
                    }
                }
                else
                {
                    // An empty request table does not throw here. It returns an error object whose
                    // message is the raw request text.
                    row = new Dictionary<string, object>();
                    row.Add("Status", "error");
                    row.Add("StatusMsg", requestData);
                    lstdictionary.Add(row);
                }
            }
            catch (Exception ex)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                lstdictionary.Add(row);
            }
            spName = serializer.Serialize(lstdictionary);
            return spName;
        }

        /// <summary>
        /// Returns whether the partner's OTP is verified, and otherwise makes sure a pending OTP is
        /// stored. A verified row returns true with no write. An unverified row reuses its stored
        /// OTP, and no row uses the freshly generated 8-digit number. Both of those cases save the
        /// OTP through RetailerApp_OTPSession_Save and return false, so repeated logins before
        /// verification keep the same code.
        /// </summary>
        protected bool check_N_Activate_OTP(long businessPartnerId, string mobileNo)
        {
            String[] paramnames = { "@BusinessPartnerId" };
            object[] paramvalues = { businessPartnerId };
            List<SqlParameter> MyParams = new List<SqlParameter>();
            MyParams = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
            DataSet ds1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "RetailerApp_OTPSession_Get", MyParams.ToArray());
            bool otpVerified = false;
            // Generated on every call, but kept only when no unverified OTP session row supplies
            // its own OTP.
            string OTP = Helper.generateRandom8DigitNumber();
            if (ds1.Tables.Count > 0)
            {
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    // Only the first row is considered. A DBNull OTPVerified makes
                    // Convert.ToBoolean throw, and the exception reaches the caller's catch.
                    if (Convert.ToBoolean(ds1.Tables[0].Rows[0]["OTPVerified"]))
                        otpVerified = true;
                    else
                    {
                        otpVerified = false;
                        OTP = Convert.ToString(ds1.Tables[0].Rows[0]["OTP"]);
                    }
                }
            }
            if (!otpVerified)
            {
                // Positional values, in order: the partner id, the OTP, and an empty string as the
                // third value.
                SqlHelper.ExecuteNonQuery(connString, "RetailerApp_OTPSession_Save", businessPartnerId, OTP, "");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Reports whether an active business partner's code has IsFirstTimeLogin set, without
        /// checking a password or issuing a session. Validate_BusinessPartner_Login blocks a false
        /// flag with the create-password message, so this call lets the client learn beforehand
        /// which path applies.
        /// </summary>
        public string ValidateLogin_Check_BusinessPartner_FirstTime_Login(string requestData)
        {
            string spName = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstdictionary = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            try
            {
                DataSet ds1 = Helper.convertJsonStringToDataSet(requestData);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds1.Tables[0];
                    if (!dt.Columns.Contains("BPCode")) { throw new Exception("Code Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    String BPCode = Convert.ToString(dt.Rows[0]["BPCode"]);

                    String[] paramnames = { "@Code" };
                    object[] paramvalues = { BPCode };
                    List<SqlParameter> MyParams = new List<SqlParameter>();
                    MyParams = SqlHelper.Set_SQL_Parameters(paramnames, paramvalues);
                    DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Login_Authenticate_BusinessPartner_By_Code", MyParams.ToArray());

                    // A missing table and an empty table produce the same "Username does not
                    // exists" message.
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            if (Convert.ToBoolean(ds.Tables[0].Rows[0]["Status"]))
                            {
                                row = new Dictionary<string, object>();
                                row.Add("Status", "success");
                                // Written as a JSON boolean, not a string. An inactive account
                                // gets an error instead, whatever this flag holds.
                                row.Add("FirstTimeLogin", Convert.ToBoolean(ds.Tables[0].Rows[0]["IsFirstTimeLogin"]));
                                lstdictionary.Add(row);
                            }
                            else
                            {
                                throw new Exception("Business Partner Status is inactive. Kindly coordinate with Administrator.");
                            }
                        }
                        else
                        {
                            throw new Exception("Username does not exists");
                        }
                    }
                    else
                    {
                        throw new Exception("Username does not exists");
                    }
                }
                else
                {
                    // As in the login method, an empty request table yields an error object
                    // carrying the raw request text.
                    row = new Dictionary<string, object>();
                    row.Add("Status", "error");
                    row.Add("StatusMsg", requestData);
                    lstdictionary.Add(row);
                }
            }
            catch (Exception ex)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                lstdictionary.Add(row);
            }
            // Output goes out with no replacements, so any '&' or apostrophe stays escaped by
            // JavaScriptSerializer.
            spName = serializer.Serialize(lstdictionary);
            return spName;
        }

        #endregion

    }
}
