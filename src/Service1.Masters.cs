/*
 * Serves six lookups: active subcategories of a category, product details by id, a filtered
 * product list with image and certificate links, states, cities of a state, and areas of a city.
 * Each method parses the JSON request into a DataSet, reads the first row's fields and checks a
 * set of required columns. It then loads a stored value for the employee, splits it on '|', passes
 * both parts to Helper.Generate_N_Validate_Session and compares the result with the client's
 * SessionId. Only on a match does it run the lookup procedure and serialize the rows with
 * JavaScriptSerializer. Any exception raised inside the try becomes an error JSON string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Data;
using Newtonsoft.Json;

namespace SynoLia
{
    // NOTE: You can use the "Rename" command on the "Refactor" menu to change the class name "Service1" in both code and config file together.
    public partial class Service1 : IService1
    {
        /// <summary>
        /// This is the prefix for media URLs. The relative paths appended to it start without a
        /// slash.
        /// </summary>
        /// <summary>
        /// Returns the active subcategories of one category as JSON, after checking the employee's
        /// session. It never throws: every failure becomes an error JSON string.
        /// </summary>
        public string Master_SubCategory_By_categoryId(string requestData)
        {
            string retValue = "";

            // One serializer instance handles both the success reply and the error reply of this
            // call.
            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Outer wrapper list. On success it holds exactly one dictionary carrying the rows and
            // the status, so the reply is a JSON array of one object.
            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();

            Dictionary<string, object> result;
            // Collects one dictionary per active subcategory. The catch block also appends its
            // error dictionary here, so rows built before a failure are sent ahead of the error
            // object.
            List<Dictionary<string, object>> dataRows = new List<Dictionary<string, object>>();

            try
            {
                // A parse failure, or a DataSet with no tables, throws here or on the next line
                // and ends in the catch block as an error reply.
                DataSet dsTable = Helper.convertJsonStringToDataSet(requestData);
                // Only the first request row is read and any further rows are ignored. A table
                // with zero rows goes to the else branch.
                if (dsTable.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsTable.Tables[0];

                    //Validatation
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // The checks run in this order and each stops the request with its own
                    // message, so a request lacking several columns reports only the first missing
                    // one.
                    if (!dt.Columns.Contains("CategoryId")) throw new Exception("CategoryId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    // Convert.ToString turns a DBNull field into an empty string, so a present but
                    // null value passes these reads and is left to the later checks.
                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String categoryId = Convert.ToString(dt.Rows[0]["CategoryId"]);
                    String SessionID = Convert.ToString(dt.Rows[0]["SessionId"]);

                    // Names and values are paired by position. Only the employee id goes to the
                    // authentication procedure.
                    String[] sqlparams = { "@EmployeeId" };
                    object[] sqlparamsvalues = { employeeId };
                    List<SqlParameter> sqlpm = new List<SqlParameter>();
                    sqlpm = SqlHelper.Set_SQL_Parameters(sqlparams, sqlparamsvalues);
                    // The scalar result is expected to be one text value made of two parts joined
                    // by '|'.
                    Object RetvalueCountQuery = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlpm.ToArray());

                    // A null result rejects the request before any session value is computed.
                    if (RetvalueCountQuery != null)
                    {
                        // If the stored text holds no '|', the array has one element. Reading
                        // index 1 then throws IndexOutOfRangeException, and its message becomes
                        // the error reply.
                        String[] rtnlist = Convert.ToString(RetvalueCountQuery).Split('|'); // In SP we have 2 verilable
                    
                        // Both parts go to the helper in stored order. The == test below is an
                        // ordinal, case-sensitive comparison, so the client's SessionId must match
                        // the helper's result character for character.
                        String Retresult = Helper.Generate_N_Validate_Session(rtnlist[0],rtnlist[1]);
                        if (Retresult == SessionID)
                        {
                            //Read data
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductSubcategory_Get_By_CategoryId", categoryId);
                            // Zero tables or zero rows count as no records. Rows skipped below as
                            // inactive still count here, so a category whose subcategories are all
                            // inactive returns success with an empty responseData.
                            if(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Convert.ToBoolean accepts a bit value or "True"/"False"
                                    // text. A DBNull Status throws InvalidCastException, which
                                    // fails the whole reply.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        result = new Dictionary<string, object>();
                                        // Ids and Status keep their database types and serialize
                                        // as numbers or booleans, while the name is forced to
                                        // text.
                                        result.Add("SubCategoryId", dr["SubCategoryId"]);
                                        result.Add("CategoryId", dr["CategoryId"]);
                                        result.Add("subCategoryName", Convert.ToString(dr["subCategoryName"]));
                                        result.Add("Status", dr["Status"]);
                                        dataRows.Add(result);
                                    }
                                }

                                // The result variable is reused for the envelope, giving for
                                // example
                                // [{"responseData":[{"SubCategoryId":3,...}],"Status":"success"}].
                                result = new Dictionary<string, object>();
                                result.Add("responseData", dataRows);
                                result.Add("Status", "success");
                                responseData.Add(result);

                                retValue = ser.Serialize(responseData);
                                retValue = retValue.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Thrown inside the try block, so this message reaches the client
                                // as StatusMsg with Status "error".
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            // Reached when the helper's result and the client's SessionId differ.
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when the authentication procedure returned null for this
                        // employee id.
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // The error message is the raw request text, so the client gets its own input
                    // back in StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Error shape is [{"Status":"error","StatusMsg":"..."}], preceded by any rows
                // already added to dataRows.
                result = new Dictionary<string, object>();
                result.Add("Status", "error");
                result.Add("StatusMsg", ex.Message.ToString());
                dataRows.Add(result);
                retValue = ser.Serialize(dataRows);
            }

            // Applied on both paths. On the error path it is the only replacement, so an escaped &
            // there comes out as a backslash followed by &.
            return retValue.Replace(@"u0026", @"&");
        }

        /// <summary>
        /// Returns the active rows of the product-detail procedure for one product id, restricted
        /// to six columns, in the same success and error envelope as the subcategory lookup.
        /// </summary>
        public string Master_ProductDetail_By_productId(string requestData)
        {
            string retValue = "";

            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();

            Dictionary<string, object> result;
            List<Dictionary<string, object>> dataRows = new List<Dictionary<string, object>>();

            try
            {
                // A parse failure or a missing table ends in the catch block as an error reply.
                DataSet dsTable = Helper.convertJsonStringToDataSet(requestData);
                if (dsTable.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsTable.Tables[0];

                    //Validatation
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // ProductId is checked right after EmployeeId, so its absence is reported
                    // before the session columns are looked at.
                    if (!dt.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    // Passed to the procedure as text, with no numeric conversion here.
                    String productId = Convert.ToString(dt.Rows[0]["ProductId"]);
                    String SessionID = Convert.ToString(dt.Rows[0]["SessionId"]);

                    String[] sqlparams = { "@EmployeeId" };
                    object[] sqlparamsvalues = { employeeId };
                    List<SqlParameter> sqlpm = new List<SqlParameter>();
                    sqlpm = SqlHelper.Set_SQL_Parameters(sqlparams, sqlparamsvalues);
                    // Same authentication procedure and split-and-compare check as every method in
                    // this file.
                    Object RetvalueCountQuery = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlpm.ToArray());

                    if (RetvalueCountQuery != null)
                    {
                        // A stored value without '|' throws at index 1 below and becomes the error
                        // reply.
                        String[] rtnlist = Convert.ToString(RetvalueCountQuery).Split('|'); // In SP we have 2 verilable

                        String Retresult = Helper.Generate_N_Validate_Session(rtnlist[0], rtnlist[1]);
                        // Ordinal, case-sensitive comparison with the client's SessionId.
                        if (Retresult == SessionID)
                        {
                            //Read data
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get_Koffice", productId);
                            // Empty output gives "No Records Found.". Inactive rows alone give
                            // success with an empty list.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Inactive product rows are skipped entirely. A DBNull Status
                                    // throws and fails the whole reply.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        result = new Dictionary<string, object>();
                                        // Only ProductCode, ProductName, ProductDescription, Pack,
                                        // Status and GST are copied. Keys follow the result set's
                                        // column order, not the order of these tests, and values
                                        // keep their database types, DBNull included.
                                        foreach (DataColumn dc in ds.Tables[0].Columns)
                                        {
                                            // Exact, case-sensitive name match. A column the
                                            // procedure returns under another spelling or casing
                                            // is left out of the record without error.
                                            if (Convert.ToString(dc.ColumnName) == "ProductCode")
                                                result.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "ProductName")
                                                result.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "ProductDescription")
                                                result.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "Pack")
                                                result.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "Status")
                                                result.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "GST")
                                                result.Add(dc.ColumnName, dr[dc]);
                                        }
                                        // A row is added even when none of the six columns exist,
                                        // which gives an empty object.
                                        dataRows.Add(result);
                                    }
                                }

                                // Same envelope as the other lookups: one object holding
                                // responseData and Status "success".
                                result = new Dictionary<string, object>();
                                result.Add("responseData", dataRows);
                                result.Add("Status", "success");
                                responseData.Add(result);

                                retValue = ser.Serialize(responseData);
                                retValue = retValue.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Reached when the procedure returns no table or no rows.
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            // Reached when the helper's session value differs from the client's.
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when the authentication procedure returned null.
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // The raw request becomes the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Error entry appended after any product rows built before the failure.
                result = new Dictionary<string, object>();
                result.Add("Status", "error");
                result.Add("StatusMsg", ex.Message.ToString());
                dataRows.Add(result);
                retValue = ser.Serialize(dataRows);
            }

            // Only replacement applied to the error text.
            return retValue.Replace(@"u0026", @"&");
        }

        /// <summary>
        /// Searches products by optional category, subcategory and brand ids plus a keyword and
        /// business partner. For each product found it loads image and certificate file lists and
        /// builds a detailed record with prices, scheme and validity date.
        /// </summary>
        public string Master_ProductDetail_By_category_subcategory_and_brand_Id(string requestData)
        {
            string retValue = "";

            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();

            Dictionary<string, object> result;
            List<Dictionary<string, object>> dataRows = new List<Dictionary<string, object>>();

            // Nullable so that an empty input field can be passed to the search procedure as null
            // instead of a number.
            long? categoryId = null; long? subCategoryId = null; long? brandId = null;

            try
            {
                DataSet dsTable = Helper.convertJsonStringToDataSet(requestData);
                if (dsTable.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsTable.Tables[0];

                    //Validatation
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // Only these three columns are checked. CategoryId, SubCategoryId, BrandId and
                    // SessionId are read without a check, so a request lacking any of them fails
                    // at the column indexer and its ArgumentException message becomes the error
                    // reply.
                    if (!dt.Columns.Contains("SearchKeyword")) throw new Exception("SearchKeyword Missing");
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");           

                    String searchKeyword = Convert.ToString(dt.Rows[0]["SearchKeyword"]);
                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    // Empty text leaves the id null. Other text must parse as a whole number: "12"
                    // gives 12, while "abc" throws FormatException and ends in the error reply. A
                    // DBNull field also yields empty text through ToString.
                    if (dt.Rows[0]["CategoryId"].ToString() != string.Empty)
                    {
                        categoryId = Convert.ToInt64(dt.Rows[0]["CategoryId"]);
                    }
                    if (dt.Rows[0]["SubCategoryId"].ToString() != string.Empty)
                    {
                        subCategoryId = Convert.ToInt64(dt.Rows[0]["SubCategoryId"]);
                    }
                    if (dt.Rows[0]["BrandId"].ToString() != string.Empty)
                    {
                        brandId = Convert.ToInt64(dt.Rows[0]["BrandId"]);
                    }

                    // Read without a prior column check, unlike in the other lookups.
                    String SessionID = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String businesspartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    // Keyword text passed to the search procedure.
                    String key = Convert.ToString(dt.Rows[0]["SearchKeyword"]);

                    String[] sqlparams = { "@EmployeeId" };
                    object[] sqlparamsvalues = { employeeId };
                    List<SqlParameter> sqlpm = new List<SqlParameter>();
                    sqlpm = SqlHelper.Set_SQL_Parameters(sqlparams, sqlparamsvalues);
                    // Same authentication procedure as the other methods, keyed by employee id
                    // only.
                    Object RetvalueCountQuery = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlpm.ToArray());

                    if (RetvalueCountQuery != null)
                    {
                        // A stored value without '|' throws at index 1 below.
                        String[] rtnlist = Convert.ToString(RetvalueCountQuery).Split('|'); // In SP we have 2 verilable

                        String Retresult = Helper.Generate_N_Validate_Session(rtnlist[0], rtnlist[1]);
                        // Ordinal, case-sensitive match against the client's SessionId.
                        if (Retresult == SessionID)
                        {
                            //Read data
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId", categoryId, subCategoryId, brandId, key, businesspartnerId);

                            // An empty search result is reported as the error "No Records Found."
                            // rather than as an empty success list.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // No Status filter is applied here, so every row returned becomes
                                // a product record.
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    result = new Dictionary<string, object>();
                                    result.Add("ProductId", dr["ProductId"]);
                                    // Two extra queries run per product, one for images and one
                                    // for certificate files, so n products cost 2n more database
                                    // round trips. ProductId must convert to Int64 or the whole
                                    // reply fails.
                                    DataSet dsImg = SqlHelper.ExecuteDataset(connString, "ProductImage_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));

                                    // Tables[0] is read without a table count check. When the
                                    // image query returns no rows, the Images key is left out
                                    // entirely rather than sent as an empty array.
                                    if (dsImg.Tables[0].Rows.Count > 0)
                                    {
                                        ArrayList arrPath = new ArrayList();
                                        foreach (DataRow drw in dsImg.Tables[0].Rows)
                                        {
                                            // Each URL is sDomainName, then
                                            // "admin/media/product/", then the trimmed file name.
                                            // For example, a stored "a.jpg " ends the URL with
                                            // "admin/media/product/a.jpg".
                                            arrPath.Add(sDomainName + "admin/media/product/" + Convert.ToString(drw["ProductImageName"]).Trim());
                                        }

                                        // Converted to object[] so it serializes as a JSON array
                                        // of strings.
                                        result.Add("Images", arrPath.ToArray());
                                    }

                                    DataSet dsCoa = SqlHelper.ExecuteDataset(connString, "Product_COA_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));
                                    // Same rule as images: the COA key is absent when there are no
                                    // certificate rows.
                                    if (dsCoa.Tables[0].Rows.Count > 0)
                                    {
                                        ArrayList arrPath1 = new ArrayList();
                                        foreach (DataRow drw in dsCoa.Tables[0].Rows)
                                        {
                                            // Certificate file names are used as stored, without
                                            // the Trim applied to image names.
                                            arrPath1.Add(sDomainName + "admin/media/coa/" + Convert.ToString(drw["COAFileName"]));
                                        }
                                        result.Add("COA", arrPath1.ToArray());
                                    }

                                     // Convert.ToString maps DBNull to an empty string, so the
                                     // text fields of this record do not fail on nulls.
                                     result.Add("ProductCode", Convert.ToString(dr["ProductCode"]));

                                    // Double quotes in the name become apostrophes.
                                    result.Add("ProductName", Convert.ToString(dr["ProductName"]).Replace("\"", "'"));


                                    result.Add("ProductDescription", Convert.ToString(dr["ProductDescription"]));
                                    result.Add("Pack", Convert.ToString(dr["Pack"]));
                                    result.Add("MRP", Convert.ToDouble(dr["MRP"]));
                                    result.Add("PTR", Convert.ToDouble(dr["PTR"]));
                                    result.Add("NetPrice", Convert.ToDouble(dr["NetPrice"]));
                                    // The output key is Discount, but its value comes from the
                                    // DiscountApplicable column.
                                    result.Add("Discount", Convert.ToDouble(dr["DiscountApplicable"]));
                                    // Passed through with its database type, not converted to text
                                    // like the neighbouring fields.
                                    result.Add("VideoLink", dr["VideoLink"]);

                                    result.Add("CategoryName", Convert.ToString(dr["CategoryName"]));
                                    result.Add("subCategoryName", Convert.ToString(dr["subCategoryName"]));
                                    result.Add("BrandName", Convert.ToString(dr["BrandName"]));

                                    result.Add("GST", Convert.ToString(dr["GST"]));
                                    result.Add("SchemeName", Convert.ToString(dr["SchemeName"]));
                                    result.Add("Quantity", Convert.ToString(dr["Quantity"]));
                                    result.Add("FreeQuantity", Convert.ToString(dr["FreeQuantity"]));
                                    // Any nonzero value counts as wishlisted: 0 gives false, 1 or
                                    // 2 give true. A DBNull value throws.
                                    result.Add("IsWishlist", ((Convert.ToInt16(dr["IsWishlist"]) == 0) ? false : true));
                                    result.Add("SpecialSchemeApplicable", Convert.ToString(dr["SpecialSchemeApplicable"]));
                                    // ValidDateFormat always carries the untouched text, or "" for
                                    // DBNull. ValidDate carries the reformatted date only when it
                                    // parses and is not in the past.
                                    String savedDate = dr["ValidDate"] == DBNull.Value ? "" : dr["ValidDate"].ToString();
                                    result.Add("ValidDateFormat", savedDate);
                                    if(savedDate != "")
                                    {
                                        try
                                        {
                                            // Assumes the text starts with a ten-character
                                            // month/day/year date. For example, "03/15/2030
                                            // 00:00:00" gives "03/15/2030". Text shorter than ten
                                            // characters throws here and is caught below.
                                            savedDate = savedDate.Substring(0, 10);
                                            // Allows dashes as separators, so "03-15-2030" is
                                            // handled like "03/15/2030".
                                            savedDate = savedDate.Replace("-", "/");
                                            String[] firstDateArray = savedDate.Split('/');

                                            // Year comes from the third part, month from the first
                                            // and day from the second. A year-first "2030-03-15"
                                            // makes month 2030 and throws. An unpadded "3/5/2030
                                            // 12:00:00 AM" cuts to "3/5/2030 1", whose third part
                                            // does not parse. Both give an empty ValidDate.
                                            DateTime validDate = new DateTime(Convert.ToInt32(firstDateArray[2]), Convert.ToInt32(firstDateArray[0]), Convert.ToInt32(firstDateArray[1]));
                                            // DateTime.Today has no time part, so a date equal to
                                            // today still passes the test below.
                                            DateTime systemDate = DateTime.Today;
                                            if (validDate >= systemDate)
                                            {
                                                // Sends the slash form built above, not the original
                                                // database text.
                                                result.Add("ValidDate", savedDate);
                                            }
                                            else
                                            {
                                                // A past date is blanked rather than dropping the
                                                // key, so ValidDate is present in every record.
                                                result.Add("ValidDate", Convert.ToString(""));
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // Any parse or range failure yields an empty ValidDate
                                            // instead of failing the reply.
                                            result.Add("ValidDate",Convert.ToString(""));
                                        }
                                    }
                                    else
                                    {
                                        result.Add("ValidDate", Convert.ToString(""));
                                    }

                                    // Each product record is added here only after all of its
                                    // fields have been built.
                                    dataRows.Add(result);
                                }

                                // Same envelope as the other lookups, with the product records
                                // under responseData.
                                result = new Dictionary<string, object>();
                                result.Add("responseData", dataRows);
                                result.Add("Status", "success");
                                responseData.Add(result);

                                retValue = ser.Serialize(responseData);
                                retValue = retValue.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Reached when the search procedure returns no table or no rows.
                                throw new Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            // Reached when the session values differ.
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when the authentication procedure returned null.
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // The raw request becomes the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Appended after any product records already built, so a failure midway sends
                // those records ahead of the error object.
                result = new Dictionary<string, object>();
                result.Add("Status", "error");
                result.Add("StatusMsg", ex.Message.ToString());
                dataRows.Add(result);
                retValue = ser.Serialize(dataRows);
            }

            // Besides restoring &, this turns the \u0027 escape back into
            // an apostrophe. It also drops "amp;", so a stored "&amp;" comes out as "&".
            return retValue.Replace(@"u0026", @"&").Replace(@"\u0027", @"'").Replace(@"amp;", "");
        }

        /// <summary>
        /// Lists states by passing 0 to the state procedure, with the same session check and reply
        /// shape as the other lookups.
        /// </summary>
        public string Master_State(string requestData)
        {
            string retValue = "";

            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();

            Dictionary<string, object> result;
            List<Dictionary<string, object>> dataRows = new List<Dictionary<string, object>>();

            try
            {
                DataSet dsTable = Helper.convertJsonStringToDataSet(requestData);
                if (dsTable.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsTable.Tables[0];

                    //Validatation
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    // Only these three columns are required, since the state list takes no filter
                    // from the request.
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String SessionID = Convert.ToString(dt.Rows[0]["SessionId"]);

                    String[] sqlparams = { "@EmployeeId" };
                    object[] sqlparamsvalues = { employeeId };
                    List<SqlParameter> sqlpm = new List<SqlParameter>();
                    sqlpm = SqlHelper.Set_SQL_Parameters(sqlparams, sqlparamsvalues);
                    // Same authentication procedure and check as the other methods.
                    Object RetvalueCountQuery = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlpm.ToArray());

                    if (RetvalueCountQuery != null)
                    {
                        // A stored value without '|' throws at index 1 below.
                        String[] rtnlist = Convert.ToString(RetvalueCountQuery).Split('|'); // In SP we have 2 verilable

                        String Retresult = Helper.Generate_N_Validate_Session(rtnlist[0], rtnlist[1]);
                        // Ordinal, case-sensitive match against the client's SessionId.
                        if (Retresult == SessionID)
                        {
                            //Read data
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "StateMaster_Get_4_APP", 0);
                            // Empty output gives "No Records Found.".
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    {
                                        // A dictionary is created and added for every row, active
                                        // or not.
                                        result = new Dictionary<string, object>();
                                        foreach (DataColumn dc in ds.Tables[0].Columns)
                                        {
                                            // The Status test sits inside the column loop. An
                                            // inactive state therefore yields an empty dictionary
                                            // that serializes as {} in responseData, while an
                                            // active one gets StateId, StateName and Status.
                                            if (Convert.ToBoolean(dr["Status"]))
                                            {
                                                // StateName is forced to text, while StateId and
                                                // Status keep their database types. Keys follow the
                                                // result set's column order.
                                                if (Convert.ToString(dc.ColumnName) == "StateId")
                                                    result.Add(dc.ColumnName, dr[dc]);
                                                else if (Convert.ToString(dc.ColumnName) == "StateName")
                                                    result.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                                else if (Convert.ToString(dc.ColumnName) == "Status")
                                                    result.Add(dc.ColumnName, dr[dc]);
                                            }
                                        }
                                        // Added unconditionally, which is why inactive rows appear
                                        // as empty objects.
                                        dataRows.Add(result);
                                    }
                                }

                                result = new Dictionary<string, object>();
                                result.Add("responseData", dataRows);
                                result.Add("Status", "success");
                                responseData.Add(result);

                                retValue = ser.Serialize(responseData);
                                retValue = retValue.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Reached when the procedure returns no table or no rows.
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
                    // The raw request becomes the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                result = new Dictionary<string, object>();
                result.Add("Status", "error");
                result.Add("StatusMsg", ex.Message.ToString());
                dataRows.Add(result);
                // Error entry appended after any state rows already built.
                retValue = ser.Serialize(dataRows);
            }

            // Only replacement applied to the error text.
            return retValue.Replace(@"u0026", @"&");
        }

        /// <summary>
        /// Lists the active cities of one state id, with the same session check and reply shape as
        /// the other lookups.
        /// </summary>
        public string Master_City_By_StateId(string requestData)
        {
            string retValue = "";

            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();

            Dictionary<string, object> result;
            List<Dictionary<string, object>> dataRows = new List<Dictionary<string, object>>();

            try
            {
                DataSet dsTable = Helper.convertJsonStringToDataSet(requestData);
                if (dsTable.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsTable.Tables[0];

                    //Validatation
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    // StateId is checked last, so its absence is reported only after the three
                    // common columns pass.
                    if (!dt.Columns.Contains("StateId")) throw new Exception("StateId Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String SessionID = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // Kept as text here and converted to Int64 only for the city query, after the
                    // session check. Empty or non-numeric text then throws FormatException and
                    // becomes the error reply.
                    String StateId = Convert.ToString(dt.Rows[0]["StateId"]);

                    String[] sqlparams = { "@EmployeeId" };
                    object[] sqlparamsvalues = { employeeId };
                    List<SqlParameter> sqlpm = new List<SqlParameter>();
                    sqlpm = SqlHelper.Set_SQL_Parameters(sqlparams, sqlparamsvalues);
                    // Same authentication procedure and check as the other methods.
                    Object RetvalueCountQuery = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlpm.ToArray());

                    if (RetvalueCountQuery != null)
                    {
                        // A stored value without '|' throws at index 1 below.
                        String[] rtnlist = Convert.ToString(RetvalueCountQuery).Split('|'); // In SP we have 2 verilable

                        String Retresult = Helper.Generate_N_Validate_Session(rtnlist[0], rtnlist[1]);
                        // Ordinal, case-sensitive match against the client's SessionId.
                        if (Retresult == SessionID)
                        {
                            //Read data
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "CityMaster_Get_By_StateId", Convert.ToInt64(StateId));
                            // "No Records Found." applies only to an empty result. A state whose
                            // cities are all inactive gets success with an empty list.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Inactive cities are skipped before any dictionary is made. A
                                    // DBNull Status throws.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        result = new Dictionary<string, object>();
                                        foreach (DataColumn dc in ds.Tables[0].Columns)
                                        {
                                            // CityName is forced to text, while CityId and Status
                                            // keep their database types. Keys follow the result
                                            // set's column order.
                                            if (Convert.ToString(dc.ColumnName) == "CityId")
                                                result.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "CityName")
                                                result.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status")
                                                result.Add(dc.ColumnName, dr[dc]);
                                        }
                                        // One record per active city.
                                        dataRows.Add(result);
                                    }
                                }

                                result = new Dictionary<string, object>();
                                result.Add("responseData", dataRows);
                                result.Add("Status", "success");
                                responseData.Add(result);

                                retValue = ser.Serialize(responseData);
                                retValue = retValue.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Reached when the procedure returns no table or no rows.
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
                    // The raw request becomes the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                result = new Dictionary<string, object>();
                result.Add("Status", "error");
                result.Add("StatusMsg", ex.Message.ToString());
                dataRows.Add(result);
                // Error entry appended after any city rows already built.
                retValue = ser.Serialize(dataRows);
            }

            // Only replacement applied to the error text.
            return retValue.Replace(@"u0026", @"&");
        }

        /// <summary>
        /// Lists the active areas of one city id, each with its id, name, pin code and Status, in
        /// the same reply shape as the other lookups.
        /// </summary>
        public string Master_CityArea_By_CityId(string requestData)
        {
            string retValue = "";

            System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> responseData = new List<Dictionary<string, object>>();

            Dictionary<string, object> result;
            List<Dictionary<string, object>> dataRows = new List<Dictionary<string, object>>();

            try
            {
                DataSet dsTable = Helper.convertJsonStringToDataSet(requestData);
                if (dsTable.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsTable.Tables[0];

                    //Validatation
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    // CityId is checked last, after the three common columns.
                    if (!dt.Columns.Contains("CityId")) throw new Exception("CityId Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String SessionID = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // Converted to Int64 only when the area query runs, so empty or non-numeric
                    // text fails there with a FormatException message.
                    String CityId = Convert.ToString(dt.Rows[0]["CityId"]);

                    String[] sqlparams = { "@EmployeeId" };
                    object[] sqlparamsvalues = { employeeId };
                    List<SqlParameter> sqlpm = new List<SqlParameter>();
                    sqlpm = SqlHelper.Set_SQL_Parameters(sqlparams, sqlparamsvalues);
                    // Same authentication procedure and check as the other methods.
                    Object RetvalueCountQuery = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlpm.ToArray());

                    if (RetvalueCountQuery != null)
                    {
                        // A stored value without '|' throws at index 1 below.
                        String[] rtnlist = Convert.ToString(RetvalueCountQuery).Split('|'); // In SP we have 2 verilable

                        String Retresult = Helper.Generate_N_Validate_Session(rtnlist[0], rtnlist[1]);
                        // Ordinal, case-sensitive match against the client's SessionId.
                        if (Retresult == SessionID)
                        {
                            //Read data
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "CityAreaMaster_Get_By_CityId", Convert.ToInt64(CityId));
                            // Empty output gives "No Records Found.". All-inactive areas give
                            // success with an empty list.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    // Inactive areas are skipped. A DBNull Status throws and fails
                                    // the reply.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        result = new Dictionary<string, object>();
                                        foreach (DataColumn dc in ds.Tables[0].Columns)
                                        {
                                            // AreaName and PinCode are forced to text, while
                                            // CityAreaId and Status keep their database types.
                                            // Keys follow the result set's column order.
                                            if (Convert.ToString(dc.ColumnName) == "CityAreaId")
                                                result.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "AreaName")
                                                result.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "PinCode")
                                                result.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status")
                                                result.Add(dc.ColumnName, dr[dc]);
                                        }
                                        // One record per active area.
                                        dataRows.Add(result);
                                    }
                                }

                                result = new Dictionary<string, object>();
                                result.Add("responseData", dataRows);
                                result.Add("Status", "success");
                                responseData.Add(result);

                                retValue = ser.Serialize(responseData);
                                retValue = retValue.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Reached when the procedure returns no table or no rows.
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
                    // The raw request becomes the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                result = new Dictionary<string, object>();
                result.Add("Status", "error");
                result.Add("StatusMsg", ex.Message.ToString());
                dataRows.Add(result);
                // Error entry appended after any area rows already built.
                retValue = ser.Serialize(dataRows);
            }

            // Only replacement applied to the error text.
            return retValue.Replace(@"u0026", @"&");
        }

    }

}
