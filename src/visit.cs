/*
 * Serves JSON endpoints for a mobile app's visit workflow. They save retailer photos, product
 * showcase entries, wishlist items and meeting details for a tour-plan visit, read a business
 * partner's wishlist and a manager's stockists, and build ten-day attendance statistics. Every
 * public method parses its JSON string with Helper.convertJsonStringToDataSet and reads only the
 * first row. It then authenticates by fetching the employee's login record and comparing the
 * session token that Helper.Generate_N_Validate_Session derives from it with the request's
 * SessionId, and only then calls stored procedures through SqlHelper. Each method catches its own
 * exceptions and returns them as a serialized Status "error" entry rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace SynoLia
{
    /// <summary>
    /// Implements Ivisit. Instances hold only the configuration strings read when the object is
    /// created, and no method here writes them afterwards, so calls on one instance share no
    /// request state.
    /// </summary>
    public class visit : Ivisit
    {
        /// <summary>
        /// Read in the field initializer, so a missing "accolades_db_connection" entry makes the
        /// indexer return null and building a visit instance fails before any method runs. Every
        /// stored procedure call in this class uses this string.
        /// </summary>
        string connString = WebConfigurationManager.ConnectionStrings["accolades_db_connection"].ConnectionString;
        /// <summary>
        /// Prefix for the image and COA file URLs built in the wishlist query. The code appends
        /// "admin/media/..." directly, so the configured value must end with its own separator for
        /// the URLs to be well formed.
        /// </summary>
        string sDomainName = Convert.ToString(WebConfigurationManager.AppSettings["DomainName"]);
        string sProfileDomainName = Convert.ToString(WebConfigurationManager.AppSettings["profileDomainName"]);

        /// <summary>
        /// Saves one retailer photo for a visit. When RetailerPhoto is non-empty, its base64
        /// content is decoded and written as a .jpg under the pobPhotos folder. In every
        /// authenticated case it then records the visit, file name, employee and photo type through
        /// Visit_Detail_POB_Photos_Save. Returns a one-element JSON array holding Status and
        /// StatusMsg.
        /// </summary>
        public string Visit_Detail_POB_Photos_Save(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            try
            {
                // A request with no tables makes Tables[0] throw. That exception, like every other
                // one in this method, is turned into an error response by the catch block below.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                // An empty first table is rejected below by throwing the raw request text, so the
                // client receives its own input back as the StatusMsg.
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    // DataColumnCollection.Contains matches names case-insensitively, so checking
                    // "SessionID" here and reading "SessionId" below refer to the same column. The
                    // checks run in order, and only the first missing column is reported.
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    if (!dt.Columns.Contains("RetailerPhoto")) throw new Exception("RetailerPhoto Missing");
                    if (!dt.Columns.Contains("RetailerPhotoName")) throw new Exception("RetailerPhotoName Missing");
                    if (!dt.Columns.Contains("PhotoType")) throw new Exception("PhotoType Missing");
                    // Only row 0 is read. Any further rows in the request are ignored, so one call
                    // saves exactly one photo.
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string TourPlanDetailId = Convert.ToString(dt.Rows[0]["TourPlanDetailId"]);

                    string RetailerPhoto = Convert.ToString(dt.Rows[0]["RetailerPhoto"]);
                    string RetailerPhotoName = Convert.ToString(dt.Rows[0]["RetailerPhotoName"]);
                    string PhotoType = Convert.ToString(dt.Rows[0]["PhotoType"]);

                    string[] IDs = { "@EmployeeId" };
                    object[] Values = { EmployeeId };
                    List<SqlParameter> oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    // The login record for the employee is the source of the expected session
                    // token. A null result means no usable record and is reported with the same
                    // message as a token mismatch.
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        // The scalar is expected to hold at least two '|'-separated parts. With no
                        // '|' in it, arySession[1] throws IndexOutOfRangeException, which the
                        // catch reports as the error message.
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        // Plain string equality, so it is ordinal and case-sensitive: a token that
                        // differs only in letter case fails authentication.
                        if (sessionv == SessionId)
                        {
                            string PhotoName = "";
                            // The photo is optional. When RetailerPhoto is empty, no file is
                            // written and PhotoName stays "", so the database row is still saved,
                            // with an empty file name.
                            if (!string.IsNullOrEmpty(RetailerPhoto))
                            {
                                byte[] imageBytes = null;
                                // Invalid base64 throws FormatException before any file or
                                // database work, so nothing is stored and the client gets the
                                // exception message.
                                imageBytes = Convert.FromBase64String(RetailerPhoto);
                                // For example, TourPlanDetailId "15", EmployeeId "42" and a
                                // formatted photo name "front" give "15_42_front.jpg". The same
                                // three values always produce the same name.
                                PhotoName = TourPlanDetailId + "_" + EmployeeId.ToString() + "_" + Helper.Format_Image_Name(RetailerPhotoName) + ".jpg";
                                // MapPath resolves "pobPhotos/" relative to the current request
                                // path. The trailing separator is trimmed so the folder text has
                                // the same form as the result of Path.GetDirectoryName, which
                                // never ends in a separator.
                                string photoFolder = Path.GetFullPath(HttpContext.Current.Server.MapPath("pobPhotos/")).TrimEnd(Path.DirectorySeparatorChar);
                                var path = Path.GetFullPath(Path.Combine(photoFolder, PhotoName));
                                // The combined path is normalised first, so a name containing
                                // separators or ".." that resolves outside pobPhotos, or into a
                                // subfolder of it, has a different parent directory. It is
                                // rejected before any write. The comparison ignores case.
                                if (!string.Equals(Path.GetDirectoryName(path), photoFolder, StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new Exception("Invalid TourPlanDetailId or RetailerPhotoName.");
                                }
                                // WriteAllBytes replaces any existing file of the same name, so
                                // resending a photo with the same three name parts overwrites the
                                // earlier image. The file is written before the database call, so
                                // a failing save leaves the file on disk.
                                File.WriteAllBytes(path, imageBytes);
                            }
                            // PhotoName here is the generated file name, not the RetailerPhotoName
                            // sent by the client. That keeps the database row in step with the
                            // file actually written.
                            string[] IDs3 = { "@TourPlanDetailId", "@RetailerPhotoName", "@EmployeeId", "@PhotoType" };
                            object[] Values3 = { TourPlanDetailId, PhotoName, EmployeeId, PhotoType };
                            oSqlParameters = new List<SqlParameter>();
                            oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs3, Values3);
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Visit_Detail_POB_Photos_Save", oSqlParameters.ToArray());
                            objData = new Dictionary<string, object>();
                            objData.Add("Status", "success");
                            objData.Add("StatusMsg", "success");
                            lstData.Add(objData);
                            output = js.Serialize(lstData);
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
                    // The whole request string becomes the error message. A request whose first
                    // table has no rows therefore gets its own JSON echoed back inside StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every failure path, including validation throws, lookup failures and parsing
                // errors, ends here. The client receives a one-element array whose StatusMsg is
                // the exception's message.
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            // Runs on both success and error output, replacing every occurrence of the text
            // "u0026" in the serialized JSON with an ampersand.
            return output.Replace("u0026", "&");
        }

        /// <summary>
        /// Records that a product was shown during a visit: the product, COA name, video and its
        /// start and end times, and an image name. Authentication follows the same login-record and
        /// session-token check as the photo save. No file is written, and the response is the same
        /// Status and StatusMsg array.
        /// </summary>
        public string Visit_Detail_Product_Showcase_Save(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            string[] IDs;
            object[] Values;
            List<SqlParameter> oSqlParameters;
            object value;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    if (!dt.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");
                    if (!dt.Columns.Contains("COAName")) throw new Exception("COAName Missing");
                    if (!dt.Columns.Contains("VideoId")) throw new Exception("VideoId Missing");
                    if (!dt.Columns.Contains("VideoStartTime")) throw new Exception("VideoStartTime Missing");
                    if (!dt.Columns.Contains("VideoEndTime")) throw new Exception("VideoEndTime Missing");
                    if (!dt.Columns.Contains("ImageName")) throw new Exception("ImageName Missing");
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string TourPlanDetailId = Convert.ToString(dt.Rows[0]["TourPlanDetailId"]);

                    string ProductId = Convert.ToString(dt.Rows[0]["ProductId"]);
                    string COAName = Convert.ToString(dt.Rows[0]["COAName"]);
                    string VideoId = Convert.ToString(dt.Rows[0]["VideoId"]);
                    string VideoStartTime = Convert.ToString(dt.Rows[0]["VideoStartTime"]);
                    string VideoEndTime = Convert.ToString(dt.Rows[0]["VideoEndTime"]);
                    // Every field is passed on as text. Any conversion of the video times or IDs
                    // to other types is left to the stored procedure.
                    string ImageName = Convert.ToString(dt.Rows[0]["ImageName"]);

                    IDs = new string[] { "@EmployeeId" };
                    Values = new object[] { EmployeeId };
                    oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        if (sessionv == SessionId)
                        {
                            string[] IDs3 = { "@TourPlanDetailId", "@EmployeeId", "@ProductId", "@COAName", "@VideoId", "@VideoStartTime", "@VideoEndTime", "@ImageName" };
                            object[] Values3 = { TourPlanDetailId, EmployeeId, ProductId, COAName, VideoId, VideoStartTime, VideoEndTime, ImageName };
                            oSqlParameters = new List<SqlParameter>();
                            oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs3, Values3);
                            // ExecuteScalar is used only to run the procedure, and its result is
                            // discarded. Success is reported whenever the call returns without
                            // throwing.
                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Visit_Detail_Product_Showcase_Save", oSqlParameters.ToArray());
                            objData = new Dictionary<string, object>();
                            objData.Add("Status", "success");
                            objData.Add("StatusMsg", "success");
                            lstData.Add(objData);
                            output = js.Serialize(lstData);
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            return output.Replace("u0026", "&");
        }

        /// <summary>
        /// Adds a product to a business partner's wishlist for a visit. After the session check it
        /// passes BusinessPartnerId, EmployeeId, TourPlanDetailId and ProductId to
        /// Product_Wishlist_Save and reports success whenever that call does not throw.
        /// </summary>
        public string Visit_Detail_Product_Wishlist_Save(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            string[] IDs;
            object[] Values;
            List<SqlParameter> oSqlParameters;
            object value;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    if (!dt.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string TourPlanDetailId = Convert.ToString(dt.Rows[0]["TourPlanDetailId"]);

                    string ProductId = Convert.ToString(dt.Rows[0]["ProductId"]);
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);

                    IDs = new string[] { "@EmployeeId" };
                    Values = new object[] { EmployeeId };
                    oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        if (sessionv == SessionId)
                        {
                            string[] IDs3 = { "@BusinessPartnerId", "@EmployeeId", "@TourPlanDetailId", "@ProductId" };
                            object[] Values3 = { BusinessPartnerId, EmployeeId, TourPlanDetailId, ProductId };
                            oSqlParameters = new List<SqlParameter>();
                            oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs3, Values3);
                            // The scalar result is ignored. Whether a duplicate wishlist entry is
                            // rejected or accepted depends entirely on Product_Wishlist_Save,
                            // because the code reports success either way.
                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Product_Wishlist_Save", oSqlParameters.ToArray());
                            objData = new Dictionary<string, object>();
                            objData.Add("Status", "success");
                            objData.Add("StatusMsg", "success");
                            lstData.Add(objData);
                            output = js.Serialize(lstData);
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            return output.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns the wishlist of one business partner as product objects. Each product is
        /// enriched with image URLs, COA file URLs and a ValidDate that is blanked once it has
        /// passed. The success shape differs from the save methods: a one-element array whose entry
        /// holds "responseData" (the product list) and "Status".
        /// </summary>
        public string Visit_Detail_Product_Wishlist_Get_By_BusinessPartnerId(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            List<Dictionary<string, object>> lstItems = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> objItem;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // Only EmployeeId and BusinessPartnerId are checked up front. SessionId is
                    // still read on the next lines, and if that column is absent the DataRow
                    // indexer throws ArgumentException, which surfaces as the error message.
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] IDs = { "@EmployeeId" };
                    object[] Values = { EmployeeId };
                    List<SqlParameter> oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        if (sessionv == SessionId)
                        {
                            // This SqlHelper overload receives the procedure's parameter values
                            // positionally, without names, so the single argument must match the
                            // procedure's first parameter.
                            DataSet dsItemList = SqlHelper.ExecuteDataset(connString, "Product_Wishlist_Get_By_BusinessPartnerId", BusinessPartnerId);
                            if (dsItemList.Tables.Count > 0 && dsItemList.Tables[0].Rows.Count > 0)
                            {
                                // One dictionary is built per wishlist row. Only the column names
                                // tested below are copied, so any other column the procedure
                                // returns is left out of the response.
                                foreach (DataRow dr in dsItemList.Tables[0].Rows)
                                {
                                    objItem = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsItemList.Tables[0].Columns)
                                    {
                                        // The ProductId column triggers two extra queries per
                                        // product, one for images and one for COA files. A
                                        // wishlist of 5 products therefore makes 10 more database
                                        // calls after the list itself.
                                        if (Convert.ToString(dc.ColumnName) == "ProductId")
                                        {
                                            objItem.Add(dc.ColumnName, dr[dc]);
                                            // Convert.ToInt64 throws on a non-numeric or null
                                            // ProductId, failing the whole request. The "Images"
                                            // key is added only when the product has at least one
                                            // image row, so clients must allow for it being
                                            // absent.
                                            DataSet ds1 = SqlHelper.ExecuteDataset(connString, "ProductImage_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));
                                            if (ds1.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList tmpArry = new ArrayList();
                                                foreach (DataRow dr1 in ds1.Tables[0].Rows)
                                                {
                                                    // Image names are trimmed before being appended. For
                                                    // example, a stored name "p1.jpg  " becomes
                                                    // sDomainName followed by
                                                    // "admin/media/product/p1.jpg".
                                                    tmpArry.Add(sDomainName + "admin/media/product/" + Convert.ToString(dr1["ProductImageName"]).Trim());
                                                }
                                                objItem.Add("Images", tmpArry.ToArray());
                                            }
                                            DataSet ds2 = SqlHelper.ExecuteDataset(connString, "Product_COA_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));
                                            if (ds2.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList tmpArry = new ArrayList();

                                                foreach (DataRow dr2 in ds2.Tables[0].Rows)
                                                {
                                                    // The COA file name is appended untrimmed. As with
                                                    // images, "COA" appears only when at least one COA
                                                    // row exists.
                                                    tmpArry.Add(sDomainName + "admin/media/coa/" + Convert.ToString(dr2["COAFileName"]));
                                                }
                                                objItem.Add("COA", tmpArry.ToArray());
                                            }
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ProductCode")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ProductName")
                                        {
                                            // Double quotes in the product name are replaced with
                                            // single quotes, so a name such as 5" Tray is sent as
                                            // 5' Tray.
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]).Replace("\"", "'"));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ProductDescription")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "Pack")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "MRP")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToDouble(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "PTR")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToDouble(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "NetPrice")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToDouble(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "DiscountApplicable")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToDouble(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "VideoLink")
                                        {
                                            // VideoLink is copied as the raw database value,
                                            // unlike the neighbouring text columns, which go
                                            // through Convert.ToString.
                                            objItem.Add(dc.ColumnName, dr[dc]);
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "CategoryName")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "subCategoryName")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "BrandName")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "GST")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "SchemeName")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "Quantity")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "FreeQuantity")
                                        {
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ValidDate")
                                        {
                                            // The value's text form must begin with month/day/year
                                            // separated by slashes. Its first ten characters are
                                            // kept. Text shorter than ten characters makes
                                            // Substring throw, while an empty value gives an empty
                                            // ValidDate.
                                            string sValidDate = dr[dc].ToString();
                                            if (sValidDate != "")
                                            {
                                                sValidDate = sValidDate.Substring(0, 10);
                                                var splitDate = sValidDate.Split('/');
                                                // Parts are read as [0] month, [1] day and [2] year.
                                                // For example, "03/15/yyyy" yields month 3 and day
                                                // 15. An impossible combination makes the DateTime
                                                // constructor throw.
                                                DateTime dateTime = new DateTime(Convert.ToInt32(splitDate[2]), Convert.ToInt32(splitDate[0]), Convert.ToInt32(splitDate[1]));
                                                DateTime dtToday = DateTime.Today;
                                                // The comparison is against midnight today, so a
                                                // date equal to today is still sent. Once that date
                                                // is in the past the client receives "" instead.
                                                if (dateTime >= dtToday)
                                                {
                                                    objItem.Add("ValidDate", sValidDate);
                                                }
                                                else
                                                {
                                                    objItem.Add("ValidDate", Convert.ToString(""));
                                                }
                                            }
                                            else
                                            {
                                                objItem.Add("ValidDate", Convert.ToString(""));
                                            }
                                        }
                                    }
                                    // Every item here comes from the wishlist itself, so
                                    // IsWishlist is constant true. This keeps the item shape
                                    // consistent with product lists elsewhere that carry the flag.
                                    objItem.Add("IsWishlist", true);
                                    lstData.Add(objItem);
                                }
                                objData = new Dictionary<string, object>();
                                // The list is wrapped under "responseData" inside a single object,
                                // producing [{"responseData":[...],"Status":"success"}].
                                objData.Add("responseData", lstData);
                                objData.Add("Status", "success");
                                lstItems.Add(objData);
                                output = js.Serialize(lstItems);
                                // Removes the full escaped ampersand sequence first, so the
                                // broader replacements in the return statement find nothing left
                                // of it.
                                output = output.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty wishlist is reported as an error entry, not as a
                                // success with an empty list.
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
                        // Unlike the save methods, a missing login record gets a message separate
                        // from the token-mismatch message above.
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
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            // Besides the ampersand replacement, "u0027" becomes an apostrophe and every "amp;" is
            // removed. For example, an HTML-encoded "&amp;" in a product field reaches the client
            // as "&".
            return output.Replace("u0026", "&").Replace("u0027", "'").Replace("amp;", "");
        }

        /// <summary>
        /// Removes one product from a business partner's wishlist through Product_Wishlist_Delete
        /// after the usual session check. Only BusinessPartnerId and ProductId reach the procedure,
        /// and no tour-plan value is required.
        /// </summary>
        public string Visit_Detail_Product_Wishlist_Delete(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            string[] IDs;
            object[] Values;
            List<SqlParameter> oSqlParameters;
            object value;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");
                    if (!dt.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string ProductId = Convert.ToString(dt.Rows[0]["ProductId"]);
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);

                    IDs = new string[] { "@EmployeeId" };
                    Values = new object[] { EmployeeId };
                    oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        if (sessionv == SessionId)
                        {
                            string[] IDs3 = { "@BusinessPartnerId", "@ProductId" };
                            object[] Values3 = { BusinessPartnerId, ProductId };
                            oSqlParameters = new List<SqlParameter>();
                            oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs3, Values3);
                            // Success is reported whenever the procedure returns. The code does
                            // not distinguish deleting an existing entry from deleting one that
                            // was never there.
                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Product_Wishlist_Delete", oSqlParameters.ToArray());
                            objData = new Dictionary<string, object>();
                            objData.Add("Status", "success");
                            objData.Add("StatusMsg", "success");
                            lstData.Add(objData);
                            output = js.Serialize(lstData);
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            return output.Replace("u0026", "&");
        }

        /// <summary>
        /// Records whom the employee met on a visit, storing the person's name and whether that
        /// person was the owner against the tour-plan detail. Authentication and response shape
        /// match the other save methods.
        /// </summary>
        public string Visit_Detail_Meeting_With_Save(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            string[] IDs;
            object[] Values;
            List<SqlParameter> oSqlParameters;
            object value;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    if (!dt.Columns.Contains("IsMeetingWithOwner")) throw new Exception("IsMeetingWithOwner Missing");
                    if (!dt.Columns.Contains("VisitMeetingPersonName")) throw new Exception("VisitMeetingPersonName Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string TourPlanDetailId = Convert.ToString(dt.Rows[0]["TourPlanDetailId"]);
                    string IsMeetingWithOwner = Convert.ToString(dt.Rows[0]["IsMeetingWithOwner"]);
                    string VisitMeetingPersonName = Convert.ToString(dt.Rows[0]["VisitMeetingPersonName"]);

                    IDs = new string[] { "@EmployeeId" };
                    Values = new object[] { EmployeeId };
                    oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        if (sessionv == SessionId)
                        {
                            // Only the exact lowercase text "true" counts as true. "True", "1" or
                            // "yes" all store false, because the comparison is ordinal.
                            bool sMeetingWithOwner = IsMeetingWithOwner == "true" ? true : false;
                            string[] IDs3 = { "@VisitMeetingPersonName", "@IsMeetingWithOwner", "@TourPlanDetailId" };
                            // The flag is passed as a bool, so the database receives a real
                            // boolean rather than the client's string.
                            object[] Values3 = { VisitMeetingPersonName, sMeetingWithOwner, TourPlanDetailId };
                            oSqlParameters = new List<SqlParameter>();
                            oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs3, Values3);
                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Visit_Detail_Meeting_With_Save", oSqlParameters.ToArray());
                            objData = new Dictionary<string, object>();
                            objData.Add("Status", "success");
                            objData.Add("StatusMsg", "success");
                            lstData.Add(objData);
                            output = js.Serialize(lstData);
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            return output.Replace("u0026", "&");
        }

        /// <summary>
        /// Lists the stockists that belong to the manager given by BMEmployeeId. The caller is
        /// authenticated through its own EmployeeId, which may differ from BMEmployeeId. Rows are
        /// returned in the "responseData" wrapper with most columns passed through unchanged.
        /// </summary>
        public string Master_Stockist_Of_BM_By_Parent(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            List<Dictionary<string, object>> lstItems = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> objItem;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string BMEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);

                    string[] IDs = { "@EmployeeId" };
                    object[] Values = { EmployeeId };
                    List<SqlParameter> oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        if (sessionv == SessionId)
                        {
                            // The procedure's parameters are passed positionally as 0 and the
                            // manager's ID. A non-numeric BMEmployeeId makes Convert.ToInt64 throw
                            // before the query runs.
                            DataSet dsItemList = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App_HQs", 0, Convert.ToInt64(BMEmployeeId));
                            if (dsItemList.Tables.Count > 0 && dsItemList.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsItemList.Tables[0].Rows)
                                {
                                    objItem = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsItemList.Tables[0].Columns)
                                    {
                                        // CreatedDateTime is reformatted as day/month/year text.
                                        // For example, the 5th of March of any year becomes
                                        // "05/03/" followed by the four-digit year. A null value
                                        // makes Convert.ToDateTime throw and fails the response.
                                        if (Convert.ToString(dc.ColumnName) == "CreatedDateTime")
                                            objItem.Add(dc.ColumnName, Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(dc.ColumnName) == "Address1" || Convert.ToString(dc.ColumnName) == "Address2" || Convert.ToString(dc.ColumnName) == "Address3")
                                        {
                                            // The address lines go through Convert.ToString, so a
                                            // database null is sent as an empty string. Every
                                            // other column is handed to the serializer as its raw
                                            // value.
                                            objItem.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        else
                                            objItem.Add(dc.ColumnName, dr[dc]);
                                    }
                                    lstData.Add(objItem);
                                }
                                objData = new Dictionary<string, object>();
                                objData.Add("responseData", lstData);
                                objData.Add("Status", "success");
                                lstItems.Add(objData);
                                output = js.Serialize(lstItems);
                                output = output.Replace(@"\u0026", "&");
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
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            return output.Replace("u0026", "&");
        }

        /// <summary>
        /// Builds a per-day summary for the employee from
        /// TourVisitEmployeeBusinessPartnerCount_10Days. Each returned day gets business-partner
        /// totals, order count and value, and an attendance code. The code is "WO" for Sunday, "H"
        /// for a state holiday, and "P" or "A" from the tour-plan and attendance lookups, checked
        /// in that order so the earlier rule wins.
        /// </summary>
        public string Get_10_Days_TourVisit_Statistics(string requestData)
        {
            string output = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstData = new List<Dictionary<string, object>>();
            Dictionary<string, object> objData;
            List<Dictionary<string, object>> lstItems = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> objItem;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] IDs = { "@EmployeeId" };
                    object[] Values = { EmployeeId };
                    List<SqlParameter> oSqlParameters = new List<SqlParameter>();
                    oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs, Values);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", oSqlParameters.ToArray());
                    if (value != null)
                    {
                        string[] arySession = Convert.ToString(value).Split('|');
                        string sessionv = Helper.Generate_N_Validate_Session(arySession[0], arySession[1]);
                        if (sessionv == SessionId)
                        {
                            string[] IDs3 = { "@EmployeeId" };
                            // EmployeeId is converted to Int64 for this call, so a non-numeric ID
                            // fails here even though the login lookup above passed it as text.
                            object[] Values3 = { Convert.ToInt64(EmployeeId) };
                            oSqlParameters = new List<SqlParameter>();
                            oSqlParameters = SqlHelper.Set_SQL_Parameters(IDs3, Values3);
                            // Later steps only run when this procedure returns at least one row.
                            // With no rows, the method reports "No Records Found." and skips the
                            // holiday and attendance work.
                            DataSet dsItemList = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourVisitEmployeeBusinessPartnerCount_10Days", oSqlParameters.ToArray());
                            if (dsItemList.Tables.Count > 0 && dsItemList.Tables[0].Rows.Count > 0)
                            {
                                DataSet dsLeave = SqlHelper.ExecuteDataset(connString, "EmployeeLeave_Details_Get_By_EmployeeId", Convert.ToInt64(EmployeeId));

                                List<HolidayDetails> lstHolidayDetails = new List<HolidayDetails>();

                                // Loads all holidays for the employee's state into memory once.
                                // Each day row can then be matched against the list without
                                // another query.
                                IDataReader dr = SqlHelper.ExecuteReader(connString, "Get_Holiday_Details_StateWise_By_EmployeeID", Convert.ToInt64(EmployeeId));
                                while (dr.Read())
                                {
                                    HolidayDetails hld = new HolidayDetails();
                                    hld.HolidayName = Convert.ToString(dr["HolidayName"]);
                                    hld.HolidayDate = Convert.ToDateTime(dr["HolidayDate"]);
                                    // StateId and EmployeeId go through string conversion first. A
                                    // null from the reader becomes "", and Convert.ToInt32("")
                                    // throws, failing the whole request.
                                    hld.StateId = Convert.ToInt32(Convert.ToString(dr["StateId"]));
                                    hld.EmployeeId = Convert.ToInt32(Convert.ToString(dr["EmployeeId"]));
                                    lstHolidayDetails.Add(hld);
                                }

                                foreach (DataRow dr1 in dsItemList.Tables[0].Rows)
                                    {
                                      // Rows claiming a day above 29 in February of the year named
                                      // in this check are skipped. Building a DateTime for them
                                      // further down would otherwise throw.
                                      if (Convert.ToInt16(dr1["iMonth"]) == 2 && Convert.ToInt16(dr1["iYear"]) == 2020 && Convert.ToInt16(dr1["iday"]) > 29)
                                      {
                                          continue;
                                      }

                                      // Rows with day 0 or below produce no entry, so the response
                                      // can hold fewer items than the procedure returned.
                                      if (Convert.ToInt16(dr1["iday"]) > 0)
                                      {
                                            objItem = new Dictionary<string, object>();
                                            // Every count and date part is sent as a string, not a
                                            // number, including RowNumber, TotalBP, VisitBP and
                                            // the day, month and year.
                                            objItem.Add("RowNumber", dr1["Rownumber"].ToString());
                                            objItem.Add("TotalBP", dr1["TotalBP"].ToString());
                                            objItem.Add("VisitBP", dr1["VisitBP"].ToString());
                                            objItem.Add("sDay", dr1["iDay"].ToString());
                                            objItem.Add("sMonth", dr1["iMonth"].ToString());
                                            objItem.Add("sYear", dr1["iYear"].ToString());
                                            objItem.Add("EmployeeId", dr1["EmployeeId"].ToString());

                                            int iDay = Convert.ToInt32(dr1["iDay"].ToString());
                                            int iMonth = Convert.ToInt32(dr1["iMonth"].ToString());
                                            int iYear = Convert.ToInt32(dr1["iYear"].ToString());
                                            // The query is deferred and runs when ToList is called
                                            // in the holiday branch. A match needs the same day,
                                            // month and year, so the time of day in HolidayDate
                                            // does not matter.
                                            var holidayList = lstHolidayDetails.Where(e => Convert.ToDateTime(e.HolidayDate).Day == iDay && Convert.ToDateTime(e.HolidayDate).Month == iMonth && Convert.ToDateTime(e.HolidayDate).Year == iYear);

                                            // Day, month and year must form a real calendar date,
                                            // or the constructor throws and the whole response
                                            // becomes an error.
                                            DateTime d = new DateTime(iYear, iMonth, iDay);
                                            string sDay = d.ToString( "ddd" );


                                            // "ddd" gives the abbreviated day name in the current
                                            // culture, compared here with the text "Sun". A Sunday
                                            // is marked "WO" even if it is also a holiday.
                                            if (sDay == "Sun")
                                            {
                                                objItem.Add("Attendance", "WO");
                                            }
                                            else if (holidayList.ToList().Count > 0)
                                            {
                                                objItem.Add("Attendance", "H");
                                            }
                                        else
                                        {
                                            // Checked before the attendance query. A tour-plan
                                            // entry for other field work on that day marks the
                                            // employee present without consulting the attendance
                                            // statistics.
                                            bool otherTourPlanEntry = hasEmployeeSelectTourPlan4OtherFieldWork(iDay, iMonth, iYear, Convert.ToInt64(EmployeeId));
                                            if (otherTourPlanEntry == true)
                                                objItem.Add("Attendance", "P");
                                            else
                                            {
                                                object val = null;
                                                // Arguments go to the procedure positionally in day,
                                                // month, year, employee order. EmployeeId is passed
                                                // as the request's original string here.
                                                val = SqlHelper.ExecuteScalar(connString, "BM_Reports_Attendance_Statistics", iDay, iMonth, iYear, EmployeeId);
                                                // Null, DBNull or a count of zero gives "A". Any
                                                // count above zero gives "P": a scalar of "3" is
                                                // parsed to 3 and maps to "P". A non-numeric scalar
                                                // makes Convert.ToInt16 throw.
                                                objItem.Add("Attendance", Convert.ToString(val == DBNull.Value ? "A" : ((val == null) ? "A" : (Convert.ToInt16(val.ToString()) > 0 ? "P" : "A"))));
                                            }
                                        }
                                        // A missing order count or value, as null or empty text,
                                        // is sent as "0", so the client always receives a numeric
                                        // string for both.
                                        objItem.Add("OrderCnt", string.IsNullOrEmpty(Convert.ToString(dr1["OrderCnt"])) ? "0" : Convert.ToString(dr1["OrderCnt"]));
                                        objItem.Add("OrderValue", string.IsNullOrEmpty(Convert.ToString(dr1["OrderValue"])) ? "0" : Convert.ToString(dr1["OrderValue"]));
                                        lstData.Add(objItem);
                                      }
                                    }
                                // Every row may have been skipped by the day filters. In that case
                                // an error entry with its own message is returned instead of an
                                // empty success list.
                                if (lstData.Count > 0)
                                {
                                    objData = new Dictionary<string, object>();
                                    objData.Add("responseData", lstData);
                                    objData.Add("Status", "success");
                                    lstItems.Add(objData);
                                    output = js.Serialize(lstItems);
                                    // The serializer escapes ampersand and angle brackets. These
                                    // replacements restore the literal characters in the returned
                                    // JSON text.
                                    output = output.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");


                                }
                                else
                                {
                                    objData = new Dictionary<string, object>();
                                    objData.Add("Status", "error");
                                    // Returned in the same outer array as a success, but without
                                    // "responseData", so clients must check Status before reading
                                    // the list.
                                    objData.Add("StatusMsg", "No Recored Found.");
                                    lstItems.Add(objData);
                                    output = js.Serialize(lstItems);
                                    output = output.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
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
                        throw new Exception("Invalid SessionId or SessionId is not valid.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                objData = new Dictionary<string, object>();
                objData.Add("Status", "error");
                objData.Add("StatusMsg", ex.Message.ToString());
                lstData.Add(objData);
                output = js.Serialize(lstData);
            }

            // The success and no-record paths have already been post-processed, so this final
            // replacement mainly affects the serialized exception messages from the catch block.
            return output.Replace("u0026", "&");
        }


        /// <summary>
        /// Holds one holiday row from Get_Holiday_Details_StateWise_By_EmployeeID. The statistics
        /// method matches each report day against HolidayDate.
        /// </summary>
        public class HolidayDetails
        {
            public string HolidayName { get; set; }
            public DateTime HolidayDate { get; set; }
            public int EmployeeId { get; set; }
            public int StateId { get; set; }
        }

        /// <summary>
        /// Asks TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId_4_Attendence whether the employee
        /// has an other-field-work tour plan on the given day. It returns true only when the scalar
        /// result is a number above zero.
        /// </summary>
        protected Boolean hasEmployeeSelectTourPlan4OtherFieldWork(int tourPlanDay, int tourPlanMonth, int tourPlanYear, Int64 EmployeeId)
        {
            Object returnValue = false;
            // To Set Parameters Name & Values in Array
            List<SqlParameter> _SqlParameter = new List<SqlParameter>();
            string[] IDs = { "@TourPlanDay", "@TourPlanMonth", "@TourPlanYear", "@EmployeeId" };
            object[] Values = { tourPlanDay, tourPlanMonth, tourPlanYear, EmployeeId };
            _SqlParameter = new List<SqlParameter>();
            _SqlParameter = SqlHelper.Set_SQL_Parameters(IDs, Values);
            returnValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId_4_Attendence", _SqlParameter.ToArray());
            // Null and DBNull map to 0 and so to false. For example, a scalar of "2" maps to 1 and
            // returns true. Text that is not a short integer makes Convert.ToInt16 throw back to
            // the caller.
            return (returnValue == DBNull.Value ? 0 : ((returnValue == null) ? 0 : (Convert.ToInt16(returnValue.ToString()) > 0 ? 1 : 0)))!=0;
        }
    }
}
