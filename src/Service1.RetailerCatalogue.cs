/*
 * Answers app requests with catalogue search terms, product details, stockist lists and
 * amount-based scheme offers, each returned as a JSON string. Every method follows the same path.
 * The request JSON becomes a DataSet, and the first row's fields are read. The partner's stored
 * login value is looked up and the session derived from it must equal the request's SessionId.
 * Only then are stored procedures run and their rows projected into dictionaries. Success is a
 * one-element list holding "responseData" (or "Schemes") and "Status", while any exception becomes
 * a list ending in a Status "error" entry with the exception message as "StatusMsg".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Web;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region Product
        /// <summary>
        /// Builds one flat list of search terms from four sources, in order: product names, then
        /// category, subcategory and brand names. Only rows whose Status is true are included, and
        /// each becomes a single-key dictionary under "SearchField".
        /// </summary>
        public string BP_Product_Category_SubCategory_Brand_Filter(string requestData)
        {
            // An empty string is returned as is if nothing assigns json, so callers should be
            // ready for it as well as for the success and error shapes.
            string json = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            // parentRow collects the search terms and is also reused for the error entry, so on
            // failure any terms already added stay ahead of the error dictionary.
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> parentFinalRow = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> FinalChildRow;
                // Only the first table and its first row are read; extra rows in the request are
                // ignored.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // DataColumnCollection.Contains matches names case-insensitively, so the
                    // "SessionID" check also covers the "SessionId" column read below.
                    if (!dt.Columns.Contains("BusinessPartnerId"))
                        throw (new Exception("BusinessPartnerId Missing"));
                    if (!dt.Columns.Contains("SessionID"))
                        throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID"))
                        throw (new Exception("DeviceID Missing"));
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // The partner id is passed as the only parameter of the login lookup, whose
                    // scalar result carries the values needed to rebuild the session.
                    string[] eParamsName = { "@BusinessPartnerId" };
                    object[] eParamsValue = { BusinessPartnerId };
                    List<SqlParameter> eParams = new List<SqlParameter>();
                    eParams = SqlHelper.Set_SQL_Parameters(eParamsName, eParamsValue);
                    Object eobj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", eParams.ToArray());
                    // A null scalar means no login record was returned for this partner, and the
                    // request is rejected before any catalogue data is read.
                    if (eobj != null)
                    {
                        // The login value is split on '|' and its first two parts feed the session
                        // helper. A value without a '|' makes arr[1] throw, and the catch turns
                        // that into an error response.
                        string[] arr = Convert.ToString(eobj).Split('|');
                        string nSessionId = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        // Plain ordinal string comparison, so case or whitespace differences in
                        // the supplied SessionId fail the check.
                        if (nSessionId == SessionId)
                        {

                            // The extra 0 argument is passed straight to the procedure as its
                            // parameter value.
                            DataSet pcds = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get_Koffice", 0);
                            //what we are doin here is we are selecting all the Product Name in the parentRow
                            if (pcds.Tables.Count > 0)
                            {
                                if (pcds.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow rowid in pcds.Tables[0].Rows)
                                    {
                                        // Convert.ToBoolean on a DBNull Status throws, which
                                        // aborts the whole call into the error response rather
                                        // than skipping the row.
                                        if (Convert.ToBoolean(rowid["Status"]) == true)
                                        {
                                            // The dictionary is appended even if no "ProductName"
                                            // column exists, in which case an empty entry goes
                                            // into the list.
                                            childRow = new Dictionary<string, object>();
                                            foreach (DataColumn col in pcds.Tables[0].Columns)
                                            {
                                                // Product names are stored as the raw cell value,
                                                // while the other three sources convert theirs to
                                                // strings.
                                                if (Convert.ToString(col.ColumnName) == "ProductName")
                                                    childRow.Add("SearchField", (rowid[col]));
                                            }
                                            parentRow.Add(childRow);
                                        }

                                    }
                                }
                            }
                            // Category names follow the same Status filter and single-key shape as
                            // products.
                            DataSet c = SqlHelper.ExecuteDataset(connString, "ProductCategory_Get", 0);
                            if (c.Tables.Count > 0)
                            {
                                if (c.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow rowid in c.Tables[0].Rows)
                                    {
                                        if (Convert.ToBoolean(rowid["Status"]) == true)
                                        {
                                            childRow = new Dictionary<string, object>();
                                            foreach (DataColumn col in c.Tables[0].Columns)
                                            {
                                                if (Convert.ToString(col.ColumnName) == "CategoryName")
                                                    childRow.Add("SearchField", Convert.ToString(rowid[col]));
                                            }
                                            parentRow.Add(childRow);
                                        }
                                    }
                                }
                            }
                            // The subcategory procedure is called with no extra arguments, unlike
                            // the other three lookups.
                            DataSet sc = SqlHelper.ExecuteDataset(connString, "ProductSubcategory_Get_All");
                            if (sc.Tables.Count > 0)
                            {
                                if (sc.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow rowid in sc.Tables[0].Rows)
                                    {
                                        if (Convert.ToBoolean(rowid["Status"]) == true)
                                        {
                                            childRow = new Dictionary<string, object>();
                                            foreach (DataColumn col in sc.Tables[0].Columns)
                                            {
                                                // The match is exact and case-sensitive, so the
                                                // column must be named "subCategoryName" with a
                                                // lower-case s.
                                                if (Convert.ToString(col.ColumnName) == "subCategoryName")
                                                    childRow.Add("SearchField", Convert.ToString(rowid[col]));
                                            }
                                            parentRow.Add(childRow);
                                        }
                                    }
                                }

                            }
                            // Brands are fetched with two 0 arguments passed straight through to
                            // the procedure.
                            DataSet pb = SqlHelper.ExecuteDataset(connString, "ProductBrand_Get_Filter_by_Category_SubCategory_Koffice", 0, 0);
                            if (pb.Tables.Count > 0)
                            {
                                if (pb.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow rowid in pb.Tables[0].Rows)
                                    {
                                        if (Convert.ToBoolean(rowid["Status"]) == true)
                                        {
                                            childRow = new Dictionary<string, object>();
                                            foreach (DataColumn col in pb.Tables[0].Columns)
                                            {
                                                if (Convert.ToString(col.ColumnName) == "BrandName")
                                                    childRow.Add("SearchField", Convert.ToString(rowid[col]));
                                            }
                                            parentRow.Add(childRow);
                                        }

                                    }
                                }
                            }
                            // The success payload wraps the term list in a one-element outer list
                            // under "responseData", next to "Status".
                            FinalChildRow = new Dictionary<string, object>();
                            FinalChildRow.Add("responseData", parentRow);
                            FinalChildRow.Add("Status", "success");
                            parentFinalRow.Add(FinalChildRow);
                            json = js.Serialize(parentFinalRow);
                            json = json.Replace(@"\u0026", "&");
                        }
                        else
                        {
                            throw (new Exception("Invalid SessionId or SessionId is not valid."));
                        }
                    }
                    else
                    {
                        throw (new Exception("Invalid SessionId or EmployeeId."));
                    }
                }
                else
                {
                    // An empty first table makes the raw request text itself the error message.
                    throw (new Exception(requestData));
                }
            }
            catch (Exception ex)
            {
                // The error entry is serialized from parentRow directly, so error responses are a
                // bare list without the "responseData" wrapper.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                json = js.Serialize(parentRow);
            }
            return json.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns full product cards filtered by optional category, subcategory and brand ids plus
        /// a search keyword. For each product row it runs two more queries, for image and COA file
        /// names, and turns them into URLs under sDomainName. Success needs at least one product
        /// row; otherwise "No Records Found." is returned as an error.
        /// </summary>
        public string BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id(string requestData)
        {
            string json = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> parentFinalRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> FinalChildRow;
            // Nullable so an empty request field can be passed to the procedure as null instead of
            // a number.
            Int64? Category_id = null;
            Int64? SubCategory_id = null;
            Int64? Brand_Id = null;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("BusinessPartnerId"))
                        throw (new Exception("BusinessPartnerId Missing"));

                    // SessionId and the three id columns are not checked here. A request missing
                    // any of them fails at the indexer below, and the error response carries that
                    // exception's message.
                    if (!dt.Columns.Contains("SearchKeyword"))
                        throw (new Exception("SearchKeyword Missing"));

                    String strSearchKeyWord = Convert.ToString(dt.Rows[0]["SearchKeyword"]);
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    // A JSON null arrives as DBNull, whose ToString is empty, so both an empty
                    // string and null leave the id as null. Any other non-numeric text makes
                    // Convert.ToInt64 throw.
                    if(dt.Rows[0]["CategoryId"].ToString() != string.Empty)
                    {
                        Category_id = Convert.ToInt64(dt.Rows[0]["CategoryId"]);
                    }
                    if (dt.Rows[0]["SubCategoryId"].ToString() != string.Empty)
                    {
                        SubCategory_id = Convert.ToInt64(dt.Rows[0]["SubCategoryId"]);
                    }
                    if (dt.Rows[0]["BrandId"].ToString() != string.Empty)
                    {
                        Brand_Id = Convert.ToInt64(dt.Rows[0]["BrandId"]);
                    }
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string[] eParamsName = { "@BusinessPartnerId" };
                    object[] eParamsValue = {BusinessPartnerId};
                    List<SqlParameter> eParams = new List<SqlParameter>();
                    eParams = SqlHelper.Set_SQL_Parameters(eParamsName, eParamsValue);
                    // Same login lookup and session comparison as the other methods; a mismatch
                    // stops the call before any product query runs.
                    Object eobj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", eParams.ToArray());
                    if (eobj != null)
                    {
                        string[] arr = Convert.ToString(eobj).Split('|');
                        string nSessionId = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (nSessionId == SessionId)
                        {
                            // BusinessPartnerId must parse as a long here even though the login
                            // lookup above took it as a string.
                            DataSet s = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId", Category_id, SubCategory_id, Brand_Id, strSearchKeyWord, Convert.ToInt64(BusinessPartnerId));
                            if (s.Tables.Count > 0)
                            {
                                if (s.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow rowid in s.Tables[0].Rows)
                                    {
                                        childRow = new Dictionary<string, object>();
                                        // Each column is tested against a fixed set of names, so
                                        // only those columns reach the card. The output keys keep
                                        // the column names exactly as the procedure returns them.
                                        foreach (DataColumn col in s.Tables[0].Columns)
                                        {
                                            // Images and COA files are fetched while the ProductId
                                            // column is visited, so each product row costs two
                                            // more database round trips.
                                            if (Convert.ToString(col.ColumnName) == "ProductId")
                                            {
                                                childRow.Add(col.ColumnName, rowid[col]);

                                                // Tables[0] is read without checking Tables.Count,
                                                // so a procedure that returns no result set throws
                                                // and ends the whole call as an error.
                                                DataSet imgdata = SqlHelper.ExecuteDataset(connString, "ProductImage_Get_By_ProductId", Convert.ToInt64(rowid["ProductId"]));
                                                if (imgdata.Tables[0].Rows.Count > 0)
                                                {
                                                    ArrayList imgarr = new ArrayList();
                                                    foreach (DataRow img in imgdata.Tables[0].Rows)
                                                    {
                                                        // Image names are trimmed before being appended,
                                                        // e.g. "abc.jpg  " becomes sDomainName +
                                                        // "admin/media/product/abc.jpg".
                                                        imgarr.Add(sDomainName + "admin/media/product/" + Convert.ToString(img["ProductImageName"]).Trim());
                                                    }
                                                    // The "Images" key is only added when at least one
                                                    // image row exists, so clients must treat it as
                                                    // optional.
                                                    childRow.Add("Images", imgarr.ToArray());
                                                }

                                                DataSet Coadata = SqlHelper.ExecuteDataset(connString, "Product_COA_Get_By_ProductId", Convert.ToInt64(rowid["ProductId"]));
                                                if (Coadata.Tables[0].Rows.Count > 0)
                                                {
                                                    ArrayList coaarr = new ArrayList();
                                                    foreach (DataRow img in Coadata.Tables[0].Rows)
                                                    {
                                                        // COA file names are not trimmed, unlike image
                                                        // names, so trailing spaces stay in the URL.
                                                        coaarr.Add(sDomainName + "admin/media/coa/" + Convert.ToString(img["COAFileName"]));
                                                    }
                                                    // "COA" is likewise present only when the product
                                                    // has at least one COA row.
                                                    childRow.Add("COA", coaarr.ToArray());
                                                }

                                            }
                                            if (Convert.ToString(col.ColumnName) == "ProductCode")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "ProductName")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "ProductDescription")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "Pack")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "MRP")
                                            {
                                                childRow.Add(col.ColumnName, Convert.ToDouble(rowid[col]));
                                            }
                                            if (Convert.ToString(col.ColumnName) == "PTR")
                                                childRow.Add(col.ColumnName, Convert.ToDouble(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "NetPrice")
                                                childRow.Add(col.ColumnName, (rowid[col] == DBNull.Value) ? 0 : Convert.ToDouble(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "DiscountApplicable")
                                                childRow.Add(col.ColumnName, (rowid[col] == DBNull.Value) ? 0 : Convert.ToDouble(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "VideoLink")
                                                childRow.Add(col.ColumnName, rowid[col]);
                                            if (Convert.ToString(col.ColumnName) == "CategoryName")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "subCategoryName")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "BrandName")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            if (Convert.ToString(col.ColumnName) == "GST")
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));

                                            if (Convert.ToString(col.ColumnName) == "SchemeName")
                                            {
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            }
                                            if (Convert.ToString(col.ColumnName) == "Quantity")
                                            {
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            }
                                            if (Convert.ToString(col.ColumnName) == "FreeQuantity")
                                            {
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            }
                                            // ValidDate is sent only while it is today or later; a
                                            // past or empty date is sent as "".
                                            if (Convert.ToString(col.ColumnName) == "ValidDate")
                                            {
                                                // The text depends on how the cell's value formats
                                                // under the current culture, and the parsing below
                                                // expects it to begin with a ten-character
                                                // month/day/year form.
                                                string vcd = rowid[col].ToString();
                                                if (vcd != "")
                                                {
                                                    // The first ten characters are kept, e.g.
                                                    // "03/15/2030 00:00:00" becomes "03/15/2030";
                                                    // shorter non-empty text makes Substring throw.
                                                    vcd = vcd.Substring(0, 10);
                                                    string[] arr1 = vcd.Split('/');
                                                    // Parts are read as month/day/year, so "03/15/2030"
                                                    // builds 15 March 2030 (year arr1[2], month arr1[0],
                                                    // day arr1[1]).
                                                    DateTime vdt = new DateTime(Convert.ToInt32(arr1[2]), Convert.ToInt32(arr1[0]), Convert.ToInt32(arr1[1]));
                                                    DateTime currentdate = DateTime.Today;
                                                    // DateTime.Today has no time part, so a date equal
                                                    // to today still counts as valid.
                                                    if (vdt >= currentdate) { childRow.Add("ValidDate", vcd); } else { childRow.Add("ValidDate", Convert.ToString("")); }

                                                }
                                                else
                                                {
                                                    childRow.Add("ValidDate", Convert.ToString(""));

                                                }
                                            }
                                        }
                                        // One card per product row is appended, whatever subset of
                                        // keys its columns produced.
                                        parentRow.Add(childRow);
                                    }
                                    FinalChildRow = new Dictionary<string, object>();
                                    FinalChildRow.Add("responseData", parentRow);
                                    FinalChildRow.Add("Status", "success");
                                    parentFinalRow.Add(FinalChildRow);
                                    json = js.Serialize(parentFinalRow);
                                    json = json.Replace(@"\u0026", "&");
                                }
                                else
                                {
                                    // An empty product result is an error, not an empty success
                                    // list.
                                    throw (new Exception("No Records Found."));

                                }
                            }
                            else
                            {
                                throw (new Exception("No Records Found."));

                            }
                        }
                        else
                        {
                            throw (new Exception("Invalid SessionId or SessionId is not valid."));
                        }
                    }
                    else
                    {
                        throw (new Exception("Invalid SessionId or BusinessPartnerId."));
                    }
                }
                else
                {
                    throw (new Exception(requestData));
                }
            }
            catch (Exception ex)
            {
                // Dictionaries built before the failure stay in parentRow ahead of this error
                // entry.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                json = js.Serialize(parentRow);
            }
            // Besides restoring ampersands, this strips every "amp;" substring, so an encoded
            // "&amp;" in product text comes out as "&".
            return json.Replace("u0026", "&").Replace("amp;", "");
        }
        #endregion

        #region Stockist
        /// <summary>
        /// Lists stockists tied to the employee linked with the calling business partner. Rows are
        /// copied column by column, with dates and addresses normalized.
        /// </summary>
        public string BP_Stockist_Get(string requestData)
        {
            string json = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> parentFinalRow = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> FinalChildRow;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("BusinessPartnerId"))
                        throw (new Exception("BusinessPartnerId Missing"));
                    // Contains is case-insensitive, so this check covers the "SessionId" column
                    // read below.
                    if (!dt.Columns.Contains("SessionID"))
                        throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID"))
                        throw (new Exception("DeviceID Missing"));
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string[] eParamsName = { "@BusinessPartnerId" };
                    object[] eParamsValue = { BusinessPartnerId };
                    List<SqlParameter> eParams = new List<SqlParameter>();
                    eParams = SqlHelper.Set_SQL_Parameters(eParamsName, eParamsValue);
                    Object eobj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", eParams.ToArray());
                    if (eobj != null)
                    {
                        string[] arr = Convert.ToString(eobj).Split('|');
                        string nSessionId = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (nSessionId == SessionId)
                        {
                            // A second scalar lookup maps the partner to an employee id; a null
                            // result converts to 0, which is still passed on.
                            Int64 EmpId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "BusinessPartner_EmployeeId_Get_By_BusinessPartnerId", Convert.ToInt64(BusinessPartnerId)));

                            // The leading 0 is passed straight to the procedure, followed by the
                            // employee id.
                            DataSet pcds = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App", 0, EmpId);
                            if (pcds.Tables.Count > 0)
                            {
                                if (pcds.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow rowid in pcds.Tables[0].Rows)
                                    {
                                        childRow = new Dictionary<string, object>();
                                        foreach (DataColumn col in pcds.Tables[0].Columns)
                                        {
                                            // CreatedDateTime is reformatted as dd/MM/yyyy, e.g.
                                            // 2024-05-07 14:30 becomes "07/05/2024". A null cell
                                            // makes Convert.ToDateTime throw and the call return
                                            // the error response.
                                            if (Convert.ToString(col.ColumnName) == "CreatedDateTime")
                                                childRow.Add(col.ColumnName, Convert.ToDateTime(rowid[col]).ToString("dd/MM/yyyy"));
                                            else if (Convert.ToString(col.ColumnName) == "Address1" || Convert.ToString(col.ColumnName) == "Address2" || Convert.ToString(col.ColumnName) == "Address3")
                                            {
                                                childRow.Add(col.ColumnName, Convert.ToString(rowid[col]));
                                            }
                                            else
                                                childRow.Add(col.ColumnName, rowid[col]);
                                        }
                                        parentRow.Add(childRow);
                                    }
                                    // Same success wrapper as the product methods, with
                                    // "responseData" holding one dictionary per stockist.
                                    FinalChildRow = new Dictionary<string, object>();
                                    FinalChildRow.Add("responseData", parentRow);
                                    FinalChildRow.Add("Status", "success");
                                    parentFinalRow.Add(FinalChildRow);
                                    json = js.Serialize(parentFinalRow);
                                    json = json.Replace(@"\u0026", "&");
                                }
                                else
                                {
                                    // An empty stockist result is reported as an error.
                                    throw (new Exception("No Records Found."));

                                }
                            }
                            else
                            {
                                throw (new Exception("No Records Found."));
                            }
                        }
                        else
                        {
                            throw (new Exception("Invalid SessionId or SessionId is not valid."));
                        }
                    }
                    else
                    {
                        throw (new Exception("Invalid SessionId or Business Partner Id."));
                    }
                }
                else
                {
                    throw (new Exception(requestData));
                }
            }
            catch (Exception ex)
            {
                // Error entries use the same bare-list shape as the other methods.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                json = js.Serialize(parentRow);
            }
            return json.Replace("u0026", "&");
        }
        #endregion
        #region scheme
        /// <summary>
        /// Splits a purchase amount into scheme price tiers and returns the schemes, with their
        /// scratch-card vouchers, for each tier reached. The first column of the range query gives
        /// the tier thresholds. Each pass takes the highest-indexed tier the remaining amount
        /// covers, fetches its schemes, subtracts that tier from the amount and repeats. Passes
        /// stop once the remainder drops below the first row's threshold.
        /// </summary>
        public string BP_Scheme_Get_Details_By_Value(string requestData)
        {
            string json = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            // childRow2 holds the voucher/product pairs of one scheme and is replaced for every
            // scheme row.
            List<Dictionary<string, object>> childRow2 = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow, childRow3;
            List<Dictionary<string, object>> parentFinalRow = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> FinalChildRow;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("BusinessPartnerId"))
                        throw (new Exception("BusinessPartnerId Missing"));
                    if (!dt.Columns.Contains("SessionID"))
                        throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID"))
                        throw (new Exception("DeviceID Missing"));
                    if (!dt.Columns.Contains("Amount"))
                        throw (new Exception("Amount Missing"));

                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    Double Amount = Convert.ToDouble(dt.Rows[0]["Amount"]);
                    string[] eParamsName = { "@BusinessPartnerId" };
                    object[] eParamsValue = { BusinessPartnerId };
                    List<SqlParameter> eParams = new List<SqlParameter>();
                    eParams = SqlHelper.Set_SQL_Parameters(eParamsName, eParamsValue);
                    Object eobj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", eParams.ToArray());
                    if (eobj != null)
                    {
                        string[] arr = Convert.ToString(eobj).Split('|');
                        string nSessionId = Helper.Generate_N_Validate_Session(arr[0], arr[1]);
                        if (nSessionId == SessionId)
                        {
                            // Only column 0 of each returned row is used, as an integer threshold
                            // compared with the remaining amount.
                            DataSet schemeds = SqlHelper.ExecuteDataset(connString, "SchemeMaster_Get_By_EligibilityPrice_min_max");
                            // If the range query returns no rows, nothing is serialized and the
                            // method returns an empty string.
                            if (schemeds.Tables[0].Rows.Count > 0)
                            {
                                DataTable dtp = schemeds.Tables[0];
                                // An amount below the first row's threshold cannot reach any tier
                                // and is reported as "No Records Found.".
                                if (Amount < Convert.ToInt32(dtp.Rows[0][0]))
                                {
                                    throw (new Exception("No Records Found."));
                                }
                                // x fixes the tier count so the inner loop can scan from the last
                                // row back to row 0.
                                int x = dtp.Rows.Count;
                                // With thresholds 500, 1000, 2000 in rows 0 to 2 and Amount 3500,
                                // the passes pick 2000 (leaving 1500), then 1000 (leaving 500),
                                // then 500 (leaving 0), and the loop ends because 0 < 500.
                                while (Amount >= Convert.ToInt32(dtp.Rows[0][0]))
                                {
                                    // Scanning runs from the last row down, and the break below
                                    // leaves the scan at the first row the remainder covers.
                                    for (int i = x - 1; i >= 0; i--)
                                    {
                                        if (Amount >= Convert.ToInt32(dtp.Rows[i][0]))
                                        {
                                            // Convert.ToInt32 rounds the amount, e.g. 1500.4
                                            // becomes 1500, before the integer division by the
                                            // tier value.
                                            int x3 = Convert.ToInt32(Amount) / Convert.ToInt32(dtp.Rows[i][0]);
                                            if (x3 >= 1)
                                            {
                                                // The tier threshold becomes the procedure's
                                                // @EligibilityPrice parameter, selecting the schemes
                                                // of that tier.
                                                double eligiblePrice = Convert.ToInt32(dtp.Rows[i][0]);
                                                string[] eParamsName2 = { "@EligibilityPrice" };
                                                object[] eParamsValue2 = { eligiblePrice };
                                                eParams = new List<SqlParameter>();
                                                eParams = SqlHelper.Set_SQL_Parameters(eParamsName2, eParamsValue2);
                                                DataSet ds2 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_EligibilityPrice", eParams.ToArray());

                                                if (ds2.Tables.Count > 0)
                                                {
                                                    if (ds2.Tables[0].Rows.Count > 0)
                                                    {
                                                        // Each scheme row becomes one dictionary with all
                                                        // its columns, and DBNull values become "".
                                                        foreach (DataRow rowid in ds2.Tables[0].Rows)
                                                        {
                                                            childRow = new Dictionary<string, object>();
                                                            childRow2 = new List<Dictionary<string, object>>();

                                                            foreach (DataColumn col in ds2.Tables[0].Columns)
                                                            {
                                                                if (col.ColumnName == "SchemeId")
                                                                {
                                                                    // The scheme id drives two more queries, one for
                                                                    // vouchers and one for products, run once per
                                                                    // scheme.
                                                                    childRow.Add(col.ColumnName, (rowid[col] == DBNull.Value) ? "" : rowid[col]);
                                                                    // Both results are read from Tables[0] without
                                                                    // checking Tables.Count, so a missing result set
                                                                    // throws into the error response.
                                                                    DataSet dsVoucher = SqlHelper.ExecuteDataset(connString, "SchemeVouchers_Get_By_SchemeId_V26092019", Convert.ToInt64(rowid["SchemeId"]));
                                                                    DataSet dsproduct = SqlHelper.ExecuteDataset(connString, "Scheme_Product_Get_By_SchemeId", Convert.ToInt64(rowid["SchemeId"]));
                                                                    if (dsVoucher.Tables[0].Rows.Count > 0 && dsproduct.Tables[0].Rows.Count > 0)
                                                                    {
                                                                        // Vouchers and products are paired by row position,
                                                                        // voucher vi with product vi, and only when the
                                                                        // counts match. Otherwise the scheme has no
                                                                        // "Voucher" key.
                                                                        if (dsVoucher.Tables[0].Rows.Count == dsproduct.Tables[0].Rows.Count)
                                                                        {
                                                                            for (int vi = 0; vi < dsVoucher.Tables[0].Rows.Count; vi++)
                                                                            {
                                                                                childRow3 = new Dictionary<string, object>();

                                                                                childRow3.Add("SchemeId", (Convert.ToString(rowid["SchemeId"])));
                                                                                // The source column is named "VoucheId", while the
                                                                                // output key is "VoucherId".
                                                                                childRow3.Add("VoucherId", dsVoucher.Tables[0].Rows[vi]["VoucheId"]);
                                                                                childRow3.Add("VoucherCode", dsVoucher.Tables[0].Rows[vi]["VoucherCode"]);
                                                                                // Every voucher is reported with IsUsed false,
                                                                                // whatever the database holds.
                                                                                childRow3.Add("IsUsed", false);
                                                                                childRow3.Add("ProductId", dsproduct.Tables[0].Rows[vi]["ProductId"]);
                                                                                childRow3.Add("ProductName", dsproduct.Tables[0].Rows[vi]["ProductName"]);
                                                                                // The product image URL is built like the catalogue
                                                                                // images: sDomainName, then the product media path,
                                                                                // then the trimmed file name.
                                                                                childRow3.Add("ProductImageName", sDomainName + "admin/media/product/" + Convert.ToString(dsproduct.Tables[0].Rows[vi]["ProductImageName"]).Trim());
                                                                                childRow3.Add("ProductMRP", dsproduct.Tables[0].Rows[vi]["MRP"]);
                                                                                childRow3.Add("ProductQty", dsproduct.Tables[0].Rows[vi]["Quantity"]);
                                                                                childRow2.Add(childRow3);
                                                                            }
                                                                            // The list is attached under "Voucher" only after
                                                                            // all pairs are built.
                                                                            childRow.Add("Voucher", childRow2);
                                                                        }
                                                                    }
                                                                }
                                                                else if (col.ColumnName == "SchemePhoto")
                                                                {
                                                                    // The photo cell is concatenated as is, so a null
                                                                    // photo yields the bare scheme image folder URL.
                                                                    childRow.Add(col.ColumnName, sDomainName + "img/scheme-imgs/" + rowid[col]);
                                                                }
                                                                else
                                                                    childRow.Add(col.ColumnName, (rowid[col] == DBNull.Value) ? "" : rowid[col]);
                                                            }
                                                            // parentRow is not cleared between tier passes, so
                                                            // schemes from every pass collect in one list.
                                                            parentRow.Add(childRow);

                                                        }
                                                        // Each pass appends another wrapper to
                                                        // parentFinalRow and re-serializes it. With three
                                                        // passes the JSON holds three wrappers, each
                                                        // pointing at the same growing "Schemes" list.
                                                        FinalChildRow = new Dictionary<string, object>();
                                                        FinalChildRow.Add("Schemes", parentRow);
                                                        FinalChildRow.Add("Status", "success");

                                                        FinalChildRow.Add("StatusMsg", "Select below available scratch cards.");

                                                        parentFinalRow.Add(FinalChildRow);
                                                        json = js.Serialize(parentFinalRow);
                                                        json = json.Replace(@"\u0026", "&");
                                                    }
                                                    else
                                                    {
                                                        // A tier with no schemes throws, and the catch
                                                        // replaces any output built by earlier passes with
                                                        // the error response.
                                                        throw (new Exception("No Records Found."));
                                                    }
                                                }
                                                else
                                                {
                                                    throw (new Exception("No Records Found."));
                                                }

                                                // Subtracting the full tier value moves the loop
                                                // toward its end condition, so each pass strictly
                                                // lowers the remainder.
                                                Amount -= Convert.ToInt32(dtp.Rows[i][0]);
                                            }
                                            else
                                            {
                                                // This branch subtracts the same tier value, so the
                                                // remainder still drops even when no schemes are
                                                // fetched.
                                                Amount -= Convert.ToInt32(dtp.Rows[i][0]);
                                            }
                                            // Only one tier is handled per pass of the while loop;
                                            // the next pass rescans from the last row.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A session mismatch stops the call before any scheme data is read.
                            throw (new Exception("Invalid SessionId or SessionId is not valid."));
                        }
                    }
                    else
                    {
                        throw (new Exception("Invalid SessionId or Business Partner Id."));
                    }
                }
                else
                {
                    throw (new Exception(requestData));
                }
            }
            catch (Exception ex)
            {
                // The error entry is appended to parentRow, so schemes collected before a failure
                // appear ahead of it in the error list.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                json = js.Serialize(parentRow);
            }
            
            return json.Replace("u0026", "&");
        }
        #endregion
    }
}
