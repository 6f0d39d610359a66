/*
 * Serves the retailer mobile app. Each public method takes a JSON request string and turns it into
 * a DataSet through Helper.convertJsonStringToDataSet. It then checks that the required columns
 * exist, calls stored procedures through SqlHelper, and serializes a list of dictionaries back to
 * JSON with JavaScriptSerializer. Login returns a session value from
 * Helper.Generate_N_Validate_Session. Every other operation except pre-login, password creation
 * and forgot-password rebuilds that value from the login record of the posted BusinessPartnerId
 * and continues only when it equals the posted SessionId, so login must come first. Failures are
 * thrown as Exceptions whose message is returned as StatusMsg beside "Status":"error".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Web.Configuration;
using System.Web.Script.Serialization;

namespace SynoLia
{
    /// <summary>
    /// Keeps no state between calls apart from three configuration values read when an instance is
    /// created. Each operation builds its own reply lists, so operations interact only through the
    /// database and the session value that login hands out.
    /// </summary>
    public class retailerapp : Iretailerapp
    {
        #region Global Variables
        /// <summary>
        /// Connection string for every SqlHelper call in the class. It is read from the
        /// connectionStrings section in a field initializer, so a missing entry throws while the
        /// instance is being constructed, before any operation runs.
        /// </summary>
        string connString = WebConfigurationManager.ConnectionStrings["accolades_db_connection"].ConnectionString;
        /// <summary>
        /// Prefix of every media URL built below: product images, COA files and scheme photos.
        /// Paths such as admin/media/product/ are joined to it by plain concatenation, so the
        /// configured value must end with its own slash. For example, a value ending in /site/
        /// produces /site/admin/media/product/a.jpg.
        /// </summary>
        string sDomainName = Convert.ToString(WebConfigurationManager.AppSettings["DomainName"]);
        string sProfileDomainName = Convert.ToString(WebConfigurationManager.AppSettings["profileDomainName"]);
        #endregion

        #region Authentication API

        /// <summary>
        /// Checks a business partner code and password. On success it returns identity fields and a
        /// new SessionId that the protected operations later compare against. The checks run in a
        /// fixed order: the code must return a row, IsFirstTimeLogin must be true, the password
        /// must match, and Status must be true. The first check that fails decides the error
        /// message.
        /// </summary>
        public string Validate_BusinessPartner_Login(string requestData)
        {

            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;

            try
            {
                // The request JSON becomes a DataSet whose first table carries the scalar fields
                // in its first row. Every value in this method is read from Rows[0].
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                // An empty first table does not throw. It takes the else branch, which returns an
                // error object whose StatusMsg is the raw request text.
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // These checks confirm only that each column is present, not that it holds a
                    // value. They run in order, so the first missing column decides the message,
                    // and none of them touches the database.
                    if (!dtRequest.Columns.Contains("BPCode")) throw new Exception("Business Partner Code Missing");
                    if (!dtRequest.Columns.Contains("Password")) throw new Exception("Password Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string sBzPartnerCode = Convert.ToString(dtRequest.Rows[0]["BPCode"]);
                    // The entered password is encrypted with the same CryptorEngine settings
                    // (hashing on) that were used when it was stored. TripleDES in ECB mode with a
                    // fixed key has no per-call randomness, so equal plain text always gives equal
                    // Base64 text. That lets a string comparison of the two ciphertexts stand in
                    // for a password comparison.
                    string DevicePassword = CryptorEngine.Encrypt(Convert.ToString(dtRequest.Rows[0]["Password"]), true);

                    string[] spParameters = { "@Code" };
                    object[] objParameters = { sBzPartnerCode };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    // Names and values pair by position: "@Code" receives the posted code. The
                    // list returned by Set_SQL_Parameters replaces the empty list created on the
                    // line before.
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    // The same lookup procedure is used by the pre-login and password-creation
                    // operations. The first row of its first table must supply IsFirstTimeLogin,
                    // Password, Status, BusinessPartnerId, LoginId, Code, FirstName, LastName,
                    // BusinessName and Phone1. A missing column throws, and the message comes back
                    // as StatusMsg.
                    DataSet dsDevice = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "Login_Authenticate_BusinessPartner_By_Code", objSqlParameters.ToArray());
                    if (dsDevice.Tables.Count > 0)
                    {
                        if (dsDevice.Tables[0].Rows.Count > 0)
                        {
                            // The code treats IsFirstTimeLogin true as "a password is stored".
                            // Password creation refuses to run when it is true, and false here
                            // produces the message asking the user to create a password.
                            // Convert.ToBoolean throws on DBNull, so a null flag ends as an error
                            // reply.
                            if (Convert.ToBoolean(dsDevice.Tables[0].Rows[0]["IsFirstTimeLogin"]))
                            {
                                // The stored value is trimmed before comparison, so trailing
                                // spaces in the column do not break the match.
                                // Convert.ToBase64String emits no whitespace, so the freshly
                                // encrypted value needs no trimming.
                                if (Convert.ToString(dsDevice.Tables[0].Rows[0]["Password"]).Trim() == DevicePassword)
                                {
                                    // Status is tested only after the password has matched. A
                                    // wrong password on an inactive account therefore gets
                                    // "Invalid Username or Password." rather than the inactive
                                    // message.
                                    if (Convert.ToBoolean(dsDevice.Tables[0].Rows[0]["Status"]))
                                    {
                                        // The session value is built from BusinessPartnerId and
                                        // LoginId. Protected operations later call the same helper
                                        // with the first two parts of the authentication lookup
                                        // and require an exact string match. Whatever the helper
                                        // returns here is therefore what the app must send back as
                                        // SessionId.
                                        string newSessionId = Helper.Generate_N_Validate_Session(Convert.ToString(dsDevice.Tables[0].Rows[0]["BusinessPartnerId"]), Convert.ToString(dsDevice.Tables[0].Rows[0]["LoginId"]));
                                        oChildrow = new Dictionary<string, object>();
                                        oChildrow.Add("Status", "success");
                                        oChildrow.Add("BusinessPartnerId", Convert.ToString(dsDevice.Tables[0].Rows[0]["BusinessPartnerId"]));
                                        oChildrow.Add("Code", Convert.ToString(dsDevice.Tables[0].Rows[0]["Code"]));
                                        // Name is FirstName and LastName joined by one space.
                                        // Convert.ToString turns DBNull into empty text, so a
                                        // missing last name leaves a trailing space, for example
                                        // "Asha ".
                                        oChildrow.Add("Name", Convert.ToString(dsDevice.Tables[0].Rows[0]["FirstName"]) + " " + Convert.ToString(dsDevice.Tables[0].Rows[0]["LastName"]));
                                        oChildrow.Add("BusinessName", Convert.ToString(dsDevice.Tables[0].Rows[0]["BusinessName"]));
                                        oChildrow.Add("SessionId", newSessionId);
                                        // OTPVerified comes from check_N_Activate_OTP, which
                                        // returns true for every partner and phone number.
                                        oChildrow.Add("OTPVerified", check_N_Activate_OTP(Convert.ToInt64(dsDevice.Tables[0].Rows[0]["BusinessPartnerId"]), Convert.ToString(dsDevice.Tables[0].Rows[0]["Phone1"])));

                                        // The success reply holds exactly this one object; nothing
                                        // else is added to ResultRow on this path.
                                        ResultRow.Add(oChildrow);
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
                    // The empty-request path builds the error object directly instead of throwing.
                    // Its shape, Status plus StatusMsg, is the same one the catch block produces,
                    // and StatusMsg carries the whole request text.
                    oChildrow = new Dictionary<string, object>();
                    oChildrow.Add("Status", "error");
                    oChildrow.Add("StatusMsg", requestData);
                    ResultRow.Add(oChildrow);
                }
            }
            catch (Exception Ex)
            {
                // Every failure above lands here and becomes a single error object carrying only
                // the exception message. That includes the thrown business messages,
                // missing-column errors and conversion errors.
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
            }

            // On every path the reply is a JSON array containing exactly one object, whether
            // success or error.
            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            return sReturnJsonString;
        }

        /// <summary>
        /// Returns true whatever it is given; neither the partner id nor the phone number affects
        /// the result.
        /// </summary>
        protected Boolean check_N_Activate_OTP(long businessPartnerId, string mobileNo)
        {
            return true;
        }
        #endregion

        #region Create SRE Password For First Time

        /// <summary>
        /// Stores the first password for a partner code. The code must resolve to a positive
        /// BusinessPartnerId, and IsFirstTimeLogin must not already be true. The plain password is
        /// then encrypted with CryptorEngine (hashing on) and written. Login encrypts the entered
        /// password the same way, so the stored text and the login value can match.
        /// </summary>
        public string Create_BusinessPartner_Password_For_FirstTime(string requestData)
        {

            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;

            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // Only BPCode and Password are required here; unlike login and pre-login,
                    // DeviceID is not checked.
                    if (!dtRequest.Columns.Contains("BPCode")) throw new Exception("Username Missing");
                    if (!dtRequest.Columns.Contains("Password")) throw new Exception("Password Field is Missing");

                    string Username = Convert.ToString(dtRequest.Rows[0]["BPCode"]);
                    string DevicePassword = Convert.ToString(dtRequest.Rows[0]["Password"]);


                    // Uses the ExecuteScalar overload that takes a procedure name plus positional
                    // values. Convert.ToInt64 maps a null scalar to 0, which sends an unknown code
                    // to the "does not exist" branch. A DBNull scalar would instead throw
                    // InvalidCastException and come back as that message.
                    long businessPartnerId = Convert.ToInt64(SqlHelper.ExecuteScalar(this.connString, "Login_Get_BusinessPartnerId_By_Code", Username));
                    if (businessPartnerId > 0)
                    {
                        string[] spCodeParameters = { "@Code" };
                        object[] objCodeParameters = { Username };

                        List<SqlParameter> objCodeSqlParameters = SqlHelper.Set_SQL_Parameters(spCodeParameters, objCodeParameters);
                        // Re-reads the full login row by code so the password flag can be checked
                        // before anything is written.
                        DataSet dsLogin = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "Login_Authenticate_BusinessPartner_By_Code", objCodeSqlParameters.ToArray());
                        // All three conditions must hold before the flag blocks the request; a
                        // missing table or row lets creation continue. With IsFirstTimeLogin true
                        // the request is refused, so this operation sets a password only once and
                        // never overwrites one.
                        if (dsLogin.Tables.Count > 0 && dsLogin.Tables[0].Rows.Count > 0 && Convert.ToBoolean(dsLogin.Tables[0].Rows[0]["IsFirstTimeLogin"]))
                        {
                            throw new Exception("Password already exists. Kindly login with your password.");
                        }

                        // Encryption runs only after both checks pass. The variable that held the
                        // plain text now holds the Base64 ciphertext that the procedure stores.
                        DevicePassword = CryptorEngine.Encrypt(DevicePassword, true);

                        string[] spParameters = { "@BusinessPartnerId", "@Password" };
                        object[] objParameters = { businessPartnerId, DevicePassword };

                        List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                        objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                        // The procedure's result is not inspected; success is reported whenever
                        // the call returns without throwing.
                        SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, "Login_Create_BusinessPartner_Password_4_First_Time", objSqlParameters.ToArray());

                        oChildrow = new Dictionary<string, object>();
                        oChildrow.Add("Status", "success");
                        oChildrow.Add("StatusMsg", "Password has been successfully created");

                        ResultRow.Add(oChildrow);
                    }
                    else
                    {
                        // Reached when the id lookup returns 0 or a negative value, including the
                        // 0 produced from a null scalar.
                        throw new Exception("Invalid Username or Username does not exists");
                    }
                }
                else
                {
                    oChildrow = new Dictionary<string, object>();
                    oChildrow.Add("Status", "error");
                    oChildrow.Add("StatusMsg", requestData);
                    ResultRow.Add(oChildrow);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
            }

            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            return sReturnJsonString;
        }

        #endregion

        #region Business Partner Pre Login
        /// <summary>
        /// Reports, before any password is entered, whether a partner code exists, is active and
        /// has a stored password. It runs the same lookup as login but enforces only Status. It
        /// returns IsFirstTimeLogin as FirstTimeLogin: true matches the case in which login
        /// proceeds, and false the case in which password creation is allowed.
        /// </summary>
        public string ValidateLogin_Check_BusinessPartner_FirstTime_Login(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BPCode")) throw new Exception("Code Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string sBzPartnerCode = Convert.ToString(dtRequest.Rows[0]["BPCode"]);

                    string[] spParameters = { "@Code" };
                    object[] objParameters = { sBzPartnerCode };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    // Same procedure and parameter as login, so this reply agrees with what a
                    // following login call will see for the same code.
                    DataSet dsDevice = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "Login_Authenticate_BusinessPartner_By_Code", objSqlParameters.ToArray());
                    if (dsDevice.Tables.Count > 0)
                    {
                        if (dsDevice.Tables[0].Rows.Count > 0)
                        {
                            // Status is tested first here. An inactive partner gets the inactive
                            // message regardless of the password flag, whereas login tests the
                            // flag and the password before Status.
                            if (Convert.ToBoolean(dsDevice.Tables[0].Rows[0]["Status"]))
                            {
                                oChildrow = new Dictionary<string, object>();
                                oChildrow.Add("Status", "success");
                                // Convert.ToBoolean throws on DBNull, so a row whose flag is null
                                // returns an error reply rather than FirstTimeLogin false.
                                oChildrow.Add("FirstTimeLogin", Convert.ToBoolean(dsDevice.Tables[0].Rows[0]["IsFirstTimeLogin"]));
                                ResultRow.Add(oChildrow);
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
                        // Both "no result table" and "no row" produce the same message.
                        throw new Exception("Username does not exists");
                    }
                }
                else
                {
                    oChildrow = new Dictionary<string, object>();
                    oChildrow.Add("Status", "error");
                    oChildrow.Add("StatusMsg", requestData);
                    ResultRow.Add(oChildrow);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
            }
            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            return sReturnJsonString;
        }
        #endregion

        #region Business Partner Category
        /// <summary>
        /// Returns the active product categories, each reduced to CategoryId, CategoryName and
        /// Status, after the session check. Most operations below repeat the same session pattern.
        /// They fetch the login record for the posted BusinessPartnerId, rebuild the session value
        /// from it and compare that with the posted SessionId before any data query runs.
        /// </summary>
        public string BP_Master_Category(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            // ResultRow holds the outer success wrapper, and lstResultRow holds the row objects.
            // The catch block serializes lstResultRow, so a failure partway through the row loop
            // returns the rows built so far followed by the error object.
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    // The check is for SessionID while the read below uses SessionId. DataTable
                    // column lookup falls back to case-insensitive matching when no exact-case
                    // column exists, so both refer to the same field.
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    // Returns one text value for the partner, or null when the procedure yields no
                    // row. Null takes the "Invalid SessionId or BusinessPartnerId." branch without
                    // calling the session helper.
                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        // The value is split on '|' and its first two parts are passed to the
                        // session helper. Text with no '|' leaves only one part, so sLoginInfo[1]
                        // throws IndexOutOfRangeException and the call ends as an error reply.
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        // C# string equality is ordinal and case-sensitive. A posted SessionId
                        // passes only if it is character-for-character the value the helper
                        // returns now for these two inputs.
                        if (newSessionId == sessionId)
                        {
                            // Uses the positional-value overload; 0 is the only argument handed to
                            // the procedure.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "ProductCategory_Get", 0);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    // Rows with Status false are skipped. If rows exist but none
                                    // is active, the reply is a success with an empty responseData
                                    // list rather than "No Records Found.". Convert.ToBoolean
                                    // throws on a DBNull Status, which turns the whole reply into
                                    // an error.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        // Walks the result columns instead of reading fixed names.
                                        // A column the procedure does not return is simply absent
                                        // from the object rather than causing a throw, and only
                                        // the three listed names are copied.
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "CategoryId") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "CategoryName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status") oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                                // Success shape: one wrapper with responseData (the row list) and
                                // Status, serialized inside an array. Clients therefore read
                                // element 0 and then responseData.
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Only an empty result table is treated as an error here;
                                // filtering out inactive rows never leads to this branch.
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    // For an empty request the raw request text is thrown, so it comes back as
                    // StatusMsg inside the usual error object.
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                // The error object is appended to lstResultRow. Because that list was recreated
                // before any row was added, an early failure returns an array holding just this
                // object.
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            // This replacement runs on every path, including the serialized error reply built in
            // the catch block.
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Business Partner SubCategory By Category
        /// <summary>
        /// Same flow as the category list but filtered by the posted CategoryId. Each active row
        /// keeps SubCategoryId, subCategoryName and Status.
        /// </summary>
        public string BP_Master_SubCategory_By_categoryId(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("CategoryId")) throw new Exception("CategoryId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string categoryId = Convert.ToString(dtRequest.Rows[0]["CategoryId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // categoryId goes to the procedure as the posted text, not converted
                            // to a number; an empty value therefore arrives as empty text.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "ProductSubcategory_Get_By_CategoryId", categoryId);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            // Column names are compared with case-sensitive ==.
                                            // The procedure must return the name exactly as
                                            // subCategoryName, with a lowercase s, or that field
                                            // is dropped.
                                            if (Convert.ToString(dc.ColumnName) == "SubCategoryId") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "subCategoryName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status") oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Business Partner Brand
        /// <summary>
        /// Lists active brands for a product division, keeping ProductBrandId, BrandName and Status
        /// for each. DivisionId is required as a column but may be empty.
        /// </summary>
        public string BP_Master_Brand(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("DivisionId")) throw new Exception("DivisionId Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string divisonId = Convert.ToString(dtRequest.Rows[0]["DivisionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // Empty text becomes 0; any other text must parse as Int32. For
                            // example, "" gives 0, "12" gives 12, and "abc" throws
                            // FormatException, which the catch returns as an error reply.
                            int productDivId = divisonId == "" ? 0 : Convert.ToInt32(divisonId);
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "ProductBrand_Get_Filter_by_DivisionId", productDivId);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "ProductBrandId") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "BrandName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status") oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&").Replace(@"u002u", "'");
        }
        #endregion

        #region ProductDetail By Brand
        /// <summary>
        /// Lists ProductId, ProductCode and ProductName for every product the procedure returns for
        /// the posted BrandId. Unlike the master lists there is no Status filter, and all three
        /// values are sent as strings.
        /// </summary>
        public string ProductDetailGetByBrand(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("BrandId")) throw new Exception("BrandId Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string brandId = Convert.ToString(dtRequest.Rows[0]["BrandId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {

                            int brand_Id = brandId == "" ? 0 : Convert.ToInt32(brandId);
                            // The posted BrandId text goes to the procedure unchanged.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "ProductMaster_Get_By_BrandId", brandId);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    // Fixed column names are read directly, so the procedure must
                                    // return all three; a missing one throws and the reply becomes
                                    // an error.
                                    oChildrow = new Dictionary<string, object>();
                                    oChildrow.Add("ProductId", Convert.ToString(dr["ProductId"]));
                                    oChildrow.Add("ProductCode", Convert.ToString(dr["ProductCode"]));
                                    oChildrow.Add("ProductName", Convert.ToString(dr["ProductName"]));
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&").Replace(@"\u0027", "'");
        }
        #endregion

        #region getProductDivision
        /// <summary>
        /// Returns active product divisions as Product_DivisionId and Product_DivisionName, both
        /// converted to strings. Rows with Status false are omitted.
        /// </summary>
        public string getProductDivision(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // 0 is the only argument. Result rows are read by fixed column names,
                            // so a missing column throws and becomes an error reply.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "Product_Division_Get", 0);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    // Filtering drops inactive divisions without affecting the
                                    // success status, so a list with no active divisions still
                                    // returns success with an empty responseData.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        oChildrow.Add("Product_DivisionId", Convert.ToString(dr["Product_DivisionId"]));
                                        oChildrow.Add("Product_DivisionName", Convert.ToString(dr["Product_DivisionName"]));
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Product Detail Get API
        /// <summary>
        /// Product search: optional category, subcategory, brand, division, product and tag
        /// filters, plus a search keyword, go to one procedure. Each returned product is expanded
        /// with image and COA file URLs. Price, text, tag-over-description, wishlist and
        /// validity-date fields are then normalized before serialization.
        /// </summary>
        public string BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            // The nullable filters start as null. Each is set only when the request holds a
            // non-empty value, so an omitted filter reaches the procedure as null, not 0.
            var CategoryId = default(long?);
            var SubCategoryId = default(long?);
            var BrandId = default(long?);
            var DivisionId = default(long?);
            var ProductId = default(long?);
            string TagName = "";

            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // Only BusinessPartnerId and SearchKeyword are checked up front. CategoryId,
                    // SubCategoryId, BrandId, DivisionId, ProductId, TagName and SessionId are
                    // read without a check, so the request must still carry all of those columns.
                    // If one is absent, the row indexer throws ArgumentException and that message
                    // becomes StatusMsg.
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SearchKeyword")) throw new Exception("SearchKeyword Missing");
                    string SearchKeyword = Convert.ToString(dtRequest.Rows[0]["SearchKeyword"]);
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);

                    // DBNull also prints as empty text, so both a JSON null and "" leave the
                    // filter null. For example, "7" gives 7, "" gives null, and "x" throws
                    // FormatException, ending in an error reply.
                    if (dtRequest.Rows[0]["CategoryId"].ToString() != string.Empty)
                    { CategoryId = Convert.ToInt64(dtRequest.Rows[0]["CategoryId"]); }

                    if (dtRequest.Rows[0]["SubCategoryId"].ToString() != string.Empty)
                    { SubCategoryId = Convert.ToInt64(dtRequest.Rows[0]["SubCategoryId"]); }

                    if (dtRequest.Rows[0]["BrandId"].ToString() != string.Empty)
                    { BrandId = Convert.ToInt64(dtRequest.Rows[0]["BrandId"]); }

                    if (dtRequest.Rows[0]["DivisionId"].ToString() != string.Empty)
                    { DivisionId = Convert.ToInt64(dtRequest.Rows[0]["DivisionId"]); }

                    if (dtRequest.Rows[0]["ProductId"].ToString() != string.Empty)
                    { ProductId = Convert.ToInt64(dtRequest.Rows[0]["ProductId"]); }

                    // TagName keeps its initial empty string when not supplied, so unlike the
                    // numeric filters it reaches the procedure as "" rather than null.
                    if (dtRequest.Rows[0]["TagName"].ToString() != string.Empty)
                    { TagName = Convert.ToString(dtRequest.Rows[0]["TagName"]); }


                    // SessionId is read here, after the filters are parsed, so a malformed filter
                    // fails the call before the session is checked.
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // Eight positional values: the five nullable filters, the keyword, the
                            // partner id converted to Int64, and the tag. Their order must match
                            // the procedure's parameter order because no names are given.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId_ProductDivisinId", CategoryId, SubCategoryId, BrandId, DivisionId, SearchKeyword, Convert.ToInt64(businessPartnerId), ProductId, TagName);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    // Columns are handled in result order by independent if
                                    // statements. A column matching none of the names is dropped,
                                    // so the JSON carries only the listed fields plus Images and
                                    // COA.
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        if (Convert.ToString(dc.ColumnName) == "ProductId") 
                                        {
                                            // The ProductId column triggers two extra queries for
                                            // each product, one for images and one for COA files.
                                            // A reply of n products therefore costs 2n additional
                                            // round trips.
                                            oChildrow.Add(dc.ColumnName, dr[dc]);
                                            DataSet dsResultImage = SqlHelper.ExecuteDataset(this.connString, "ProductImage_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));
                                            // Tables[0] of the image query is read without a count
                                            // check. When the product has no image rows the Images
                                            // key is left out entirely rather than sent as an
                                            // empty array.
                                            if (dsResultImage.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList arrayListProdImg = new ArrayList();
                                                foreach (DataRow drImg in dsResultImage.Tables[0].Rows)
                                                {
                                                    // Each URL is sDomainName, then
                                                    // admin/media/product/, then the trimmed file name.
                                                    // A stored name "a.jpg " (with a trailing space)
                                                    // becomes …/admin/media/product/a.jpg.
                                                    arrayListProdImg.Add(sDomainName + "admin/media/product/" + Convert.ToString(drImg["ProductImageName"]).Trim());
                                                }
                                                oChildrow.Add("Images", arrayListProdImg.ToArray());
                                            }
                                            DataSet dsResultCOA = SqlHelper.ExecuteDataset(this.connString, "Product_COA_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));
                                            if (dsResultCOA.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList oCOAArrayListProdImg = new ArrayList();
                                                foreach (DataRow drCOA in dsResultCOA.Tables[0].Rows)
                                                {
                                                    // COA URLs use the admin/media/coa/ folder, and
                                                    // their file names are appended without trimming,
                                                    // unlike image names.
                                                    oCOAArrayListProdImg.Add(sDomainName + "admin/media/coa/" + Convert.ToString(drCOA["COAFileName"]));
                                                }
                                                oChildrow.Add("COA", oCOAArrayListProdImg.ToArray());
                                            }
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ProductCode") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "ProductName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "ProductDescription")
                                        {
                                            // ProductTag is read by name whenever
                                            // ProductDescription is present, so the result must
                                            // include that column too. A non-empty tag replaces
                                            // the description: tag "X" sends "X", while a tag that
                                            // is null or "" sends the description.
                                            string tag = (dr["ProductTag"] == DBNull.Value) ? "" : Convert.ToString(dr["ProductTag"]);
                                            oChildrow.Add(dc.ColumnName, tag.Length == 0 ? Convert.ToString(dr["ProductDescription"]) : tag);
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "Pack") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        // Price-like columns become doubles with DBNull mapped to
                                        // 0, whereas the text columns below map DBNull to an empty
                                        // string.
                                        if (Convert.ToString(dc.ColumnName) == "MRP") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? 0 : Convert.ToDouble(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "PTR") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? 0 : Convert.ToDouble(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "NetPrice") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? 0 : Convert.ToDouble(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "DiscountApplicable") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? 0 : Convert.ToDouble(dr[dc]));
                                        // VideoLink keeps the raw value when present, so its JSON
                                        // type follows the column's type; null becomes "".
                                        if (Convert.ToString(dc.ColumnName) == "VideoLink") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                        if (Convert.ToString(dc.ColumnName) == "CategoryName") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "subCategoryName") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "BrandName") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "GST") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "SchemeName") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "Quantity") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        if (Convert.ToString(dc.ColumnName) == "FreeQuantity") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        // Produces a boolean that is true only when the column's
                                        // text is exactly "1". Null, "0" and any other text all
                                        // give false.
                                        if (Convert.ToString(dc.ColumnName) == "IsWishlist") oChildrow.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? 0 : (Convert.ToString(dr[dc]) == "1" ? 1 : 0)) == 0 ? false : true);
                                        if (Convert.ToString(dc.ColumnName) == "ValidDate")
                                        {
                                            // A date column's text comes from ToString, so its
                                            // layout follows the server's current culture; the
                                            // parsing below assumes that text begins with
                                            // MM/dd/yyyy.
                                            var validDate = dr[dc] == DBNull.Value ? "" : dr[dc].ToString();
                                            if (validDate != "")
                                            {
                                                // Keeps the first ten characters, the date part of
                                                // that layout. Text shorter than ten characters
                                                // makes Substring throw, and the reply becomes an
                                                // error.
                                                validDate = validDate.Substring(0, 10);

                                                string[] spliValidDate = validDate.Split('/');
                                                // DateTime takes (year, month, day), so part 2 is
                                                // the year, part 0 the month and part 1 the day. An
                                                // out-of-range month or day throws
                                                // ArgumentOutOfRangeException.
                                                DateTime dtValidDate = new DateTime(Convert.ToInt32(spliValidDate[2]), Convert.ToInt32(spliValidDate[0]), Convert.ToInt32(spliValidDate[1]));
                                                DateTime dtToday = DateTime.Today;
                                                // DateTime.Today has no time part, so a validity
                                                // date equal to today is still sent. Earlier dates
                                                // are sent as an empty string.
                                                if (dtValidDate >= dtToday)
                                                {
                                                    oChildrow.Add("ValidDate", validDate);
                                                }
                                                else
                                                {
                                                    oChildrow.Add("ValidDate", Convert.ToString(""));
                                                }
                                            }
                                            else
                                            {
                                                oChildrow.Add("ValidDate", Convert.ToString(""));
                                            }
                                        }
                                    }
                                    // One object per product row, kept in the order the procedure
                                    // returned them.
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty search result is an error reply, not an empty success
                                // list.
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                // Any exception from the filters, session check, per-product queries or date
                // parsing ends here. Products already built stay in lstResultRow ahead of the
                // error object.
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }

            // Removing "amp;" also turns any "&amp;" in the text into a plain "&".
            return sReturnJsonString.Replace("u0026", "&").Replace("amp;", "").Replace(@"u0027", "'");
        }
        #endregion

        #region BP_Master_Stockist_Stockist Get API
        /// <summary>
        /// Returns every column of the stockists tied to the partner's employee. The partner id is
        /// first mapped to an EmployeeId, and the stockist procedure then receives 0 and that id.
        /// CreatedDateTime is reformatted as dd/MM/yyyy and the three address columns are forced to
        /// strings; other columns keep their raw values.
        /// </summary>
        public string BP_Stockist_Get(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);

                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {

                            // Convert.ToInt64 maps a null scalar to 0, so a partner with no linked
                            // employee queries the stockist list with employee id 0.
                            Int64 empId = Convert.ToInt64(SqlHelper.ExecuteScalar(this.connString, "BusinessPartner_EmployeeId_Get_By_BusinessPartnerId", Convert.ToInt64(businessPartnerId)));
                            // Two positional values, 0 then the employee id, in the order the
                            // procedure expects.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "StockistMaster_Get_4_App", 0, empId);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        // Convert.ToDateTime throws on DBNull, so a null
                                        // CreatedDateTime turns the whole reply into an error.
                                        if (Convert.ToString(dc.ColumnName) == "CreatedDateTime") oChildrow.Add(dc.ColumnName, Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        else
                                        {
                                            // Address columns go through Convert.ToString, so a
                                            // null address becomes "" instead of the raw DBNull
                                            // value that other columns pass through.
                                            if (Convert.ToString(dc.ColumnName) == "Address1" || Convert.ToString(dc.ColumnName) == "Address2" || Convert.ToString(dc.ColumnName) == "Address3")
                                            {
                                                oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            }
                                            else 
                                            oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                    }
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }

            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Scheme Get by value
        /// <summary>
        /// Turns an order amount into the scratch-card schemes it qualifies for. Eligibility price
        /// tiers come back as rows whose first column is the price. The method repeatedly picks the
        /// largest tier not above the remaining amount, loads that tier's schemes with their
        /// vouchers and products, and subtracts the tier price. It stops once the remainder falls
        /// below the smallest tier.
        /// </summary>
        public string BP_Scheme_Get_Details_By_Value(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            // lstResultSchmeRow gathers schemes across all tier passes and is also what the catch
            // serializes. lstResultRow is reused as the voucher list for each scheme in turn.
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultSchmeRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null, oVoucherRow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("Amount")) throw new Exception("Amount Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    // Amount must parse as a double; the tier comparisons convert each tier price
                    // to Int32 before comparing.
                    double amount = Convert.ToDouble(dtRequest.Rows[0]["Amount"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId};

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {

                            // Takes no arguments. Rows[0] is treated as the smallest price and the
                            // last row as the largest, so the procedure must return tiers in
                            // ascending order for the downward scan to pick the largest tier that
                            // fits.
                            DataSet dsEligibiltyResult = SqlHelper.ExecuteDataset(this.connString, "SchemeMaster_Get_By_EligibilityPrice_min_max");

                            // With no tier rows nothing inside runs and no exception is thrown, so
                            // the reply is the initial empty string.
                            if (dsEligibiltyResult.Tables[0].Rows.Count > 0)
                            {
                                DataTable scheme_Details = dsEligibiltyResult.Tables[0];

                                // An amount below the smallest tier is reported as "No Records
                                // Found." rather than as an empty scheme list.
                                if (amount < Convert.ToInt32(scheme_Details.Rows[0][0]))
                                {
                                    throw new Exception("No Records Found.");
                                }
                                int n = scheme_Details.Rows.Count;
                                // Worked example with tiers 1000 and 5000 and an amount of 7500.
                                // Pass 1 takes 5000 and leaves 2500. Pass 2 takes 1000 and leaves
                                // 1500, and pass 3 takes 1000 again and leaves 500. The loop then
                                // stops because 500 is below 1000, so the 1000-tier schemes are
                                // loaded and listed twice.
                                while (amount >= Convert.ToInt32(scheme_Details.Rows[0][0]))
                                {
                                    // Scans from the largest tier downward. The break after the
                                    // subtraction ends the scan, so the while condition is
                                    // re-tested against the new remainder each time one tier has
                                    // been consumed.
                                    for (int i = n - 1; i >= 0; i--)
                                    {
                                        if (amount >= Convert.ToInt32(scheme_Details.Rows[i][0]))
                                        {
                                            // x is the amount, rounded to Int32, divided by the
                                            // tier price. Because the amount already covers the
                                            // tier, x is at least 1 whenever this line runs.
                                            int x = Convert.ToInt32(amount) / Convert.ToInt32(scheme_Details.Rows[i][0]);

                                            if (x >= 1)
                                            {
                                                double Value = Convert.ToInt32(scheme_Details.Rows[i][0]);

                                                string[] spSchemeParameters = { "@EligibilityPrice" };
                                                object[] objSchemeParameters = { Value };

                                                objSqlParameters = new List<SqlParameter>();
                                                objSqlParameters = SqlHelper.Set_SQL_Parameters(spSchemeParameters, objSchemeParameters);
                                                // Loads the schemes for this tier price. An empty
                                                // result throws "No Records Found." and discards the
                                                // reply from earlier passes, though the catch still
                                                // lists the schemes gathered so far.
                                                DataSet dsSchemeListResult = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_EligibilityPrice", objSqlParameters.ToArray());
                                                if (dsSchemeListResult.Tables.Count > 0 && dsSchemeListResult.Tables[0].Rows.Count > 0)
                                                {
                                                    foreach (DataRow dsScheme in dsSchemeListResult.Tables[0].Rows)
                                                    {
                                                        oChildrow = new Dictionary<string, object>();
                                                        // A fresh voucher list per scheme, so each scheme's
                                                        // Voucher entry holds only its own pairs.
                                                        lstResultRow = new List<Dictionary<string, object>>();
                                                        foreach (DataColumn dc in dsSchemeListResult.Tables[0].Columns)
                                                        {
                                                            if (dc.ColumnName == "SchemeId")
                                                            {
                                                                oChildrow.Add(dc.ColumnName, dsScheme[dc] == DBNull.Value ? "" : dsScheme[dc]);
                                                                // Vouchers and scheme products are fetched
                                                                // separately for the same SchemeId and then paired
                                                                // by row position.
                                                                DataSet dsVoucherResult = SqlHelper.ExecuteDataset(this.connString, "SchemeVouchers_Get_By_SchemeId_V26092019", Convert.ToInt64(dsScheme["SchemeId"]));
                                                                DataSet dsSchemeProductResult = SqlHelper.ExecuteDataset(this.connString, "Scheme_Product_Get_By_SchemeId", Convert.ToInt64(dsScheme["SchemeId"]));
                                                                if (dsVoucherResult.Tables[0].Rows.Count > 0 && dsSchemeProductResult.Tables[0].Rows.Count > 0)
                                                                {
                                                                    // Pairing happens only when both lists are non-empty
                                                                    // and equal in length; otherwise the scheme has no
                                                                    // Voucher key at all. For example, 3 vouchers and 3
                                                                    // products give 3 entries pairing voucher i with
                                                                    // product i, while 3 vouchers and 2 products give
                                                                    // none.
                                                                    if (dsVoucherResult.Tables[0].Rows.Count == dsSchemeProductResult.Tables[0].Rows.Count)
                                                                    {
                                                                        for (int i1 = 0; i1 < dsVoucherResult.Tables[0].Rows.Count; i1++)
                                                                        {
                                                                            oVoucherRow = new Dictionary<string, object>();
                                                                            oVoucherRow.Add("SchemeId", Convert.ToString(dsScheme["SchemeId"]));
                                                                            // The voucher id is read from a column named
                                                                            // VoucheId and exposed under the key VoucherId; the
                                                                            // procedure's column must keep that spelling.
                                                                            oVoucherRow.Add("VoucherId", dsVoucherResult.Tables[0].Rows[i1]["VoucheId"]);
                                                                            oVoucherRow.Add("VoucherCode", dsVoucherResult.Tables[0].Rows[i1]["VoucherCode"]);
                                                                            // IsUsed is always sent as false in this reply; it
                                                                            // is not read from the voucher row.
                                                                            oVoucherRow.Add("IsUsed", false);
                                                                            oVoucherRow.Add("ProductId", dsSchemeProductResult.Tables[0].Rows[i1]["ProductId"]);
                                                                            oVoucherRow.Add("ProductName", dsSchemeProductResult.Tables[0].Rows[i1]["ProductName"]);
                                                                            // Image URL for the paired product: sDomainName,
                                                                            // then admin/media/product/, then the trimmed image
                                                                            // name.
                                                                            oVoucherRow.Add("ProductImageName", sDomainName + "admin/media/product/" + Convert.ToString(dsSchemeProductResult.Tables[0].Rows[i1]["ProductImageName"]).Trim());
                                                                            oVoucherRow.Add("ProductMRP", dsSchemeProductResult.Tables[0].Rows[i1]["MRP"]);
                                                                            oVoucherRow.Add("ProductQty", dsSchemeProductResult.Tables[0].Rows[i1]["Quantity"]);
                                                                            lstResultRow.Add(oVoucherRow);
                                                                        }
                                                                        oChildrow.Add("Voucher", lstResultRow);
                                                                    }
                                                                }
                                                            }
                                                            else if (dc.ColumnName == "SchemePhoto")
                                                            {
                                                                // A DBNull photo value prints as empty text, and a
                                                                // null one adds nothing, so either case yields just
                                                                // the img/scheme-imgs/ folder URL.
                                                                oChildrow.Add(dc.ColumnName, sDomainName + "img/scheme-imgs/" + dsScheme[dc]?.ToString());
                                                            }
                                                            else
                                                                oChildrow.Add(dc.ColumnName, dsScheme[dc] == DBNull.Value ? "" : dsScheme[dc]);
                                                        }
                                                        lstResultSchmeRow.Add(oChildrow);
                                                    }

                                                    // Each tier pass appends another wrapper to
                                                    // ResultRow, all pointing at the same growing scheme
                                                    // list, and re-serializes. The final text therefore
                                                    // reflects the state after the last pass.
                                                    Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                                    ResultMaster.Add("Schemes", lstResultSchmeRow);
                                                    ResultMaster.Add("Status", "success");
                                                    ResultMaster.Add("StatusMsg", "Select below available scratch cards.");
                                                    ResultRow.Add(ResultMaster);
                                                    sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                                    sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
                                                }
                                                else
                                                {
                                                    throw new Exception("No Records Found.");
                                                }

                                                // Only one multiple of the tier is removed per pass.
                                                // An amount covering the same tier several times
                                                // works through it pass by pass rather than using x
                                                // in a single step.
                                                amount -= Convert.ToInt32(scheme_Details.Rows[i][0]);
                                            }
                                            else
                                            {
                                                amount -= Convert.ToInt32(scheme_Details.Rows[i][0]);
                                            }
                                            break;
                                        }
                                    }
                                }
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultSchmeRow.Add(oChildrow);
                // The error reply is the scheme list with the error object appended, so schemes
                // gathered before the failure appear ahead of it.
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultSchmeRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Order Placed from App
        // First Time Implementation by Retailer App not by Sales Employee
        public string BP_Order_Placed_Via_APP(string requestData)
        {
            // Saves an order sent by the retailer app. After the session check it creates the
            // order header and writes one line per ProductDetails entry, with free quantity for
            // scheme products. It also writes one line per SchemeDetails entry, carrying its
            // voucher and a generated coupon, then emails the order and returns the order number.
            // Each write is a separate procedure call, so a failure after the header is saved
            // leaves the header and any lines already written.
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            string OrderNo = "";

            string CouponNo = "";
            long EmpId = 0; string Phone1 = "";
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // Besides the main table, the request must contain a ProductDetails table,
                    // while SchemeDetails is optional. If ProductDetails is absent the lookup
                    // returns null, and the ProductId check that follows throws, ending in an
                    // error reply.
                    DataTable dtProduct = dsRequest.Tables["ProductDetails"];
                    DataTable dtSchemeProduct = dsRequest.Tables.Contains("SchemeDetails") ? dsRequest.Tables["SchemeDetails"] : null;

                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("StockistId")) throw new Exception("StockistId Missing");
                    if (!dtRequest.Columns.Contains("TotalAmount")) throw new Exception("TotalAmount Missing");
                    if (!dtRequest.Columns.Contains("Remark")) throw new Exception("Remark Missing");
                    if (!dtProduct.Columns.Contains("ProductId")) throw new Exception("ProductId Missing in Product Details");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    // Coupon values are an 8-character upper-cased value from the helper followed
                    // by the helper's numeric date-time text. Scheme lines below build their own
                    // coupon with a 10-character prefix.
                    CouponNo = Helper.GetRandomPasswordUsingGUID(8).ToUpper() + Helper.getRandomNumericDateTimeValue();

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            long businessPartnerId_ = Convert.ToInt64(businessPartnerId);
                            // An empty StockistId or TotalAmount becomes 0; any other text must
                            // convert, or the call fails with the conversion message.
                            long stockistId = Convert.ToString(dtRequest.Rows[0]["StockistId"]) == "" ? 0 : Convert.ToInt64(dtRequest.Rows[0]["StockistId"]);
                            double totalAmount = Convert.ToString(dtRequest.Rows[0]["TotalAmount"]) == "" ? 0 : Convert.ToDouble(dtRequest.Rows[0]["TotalAmount"]);
                            string remark = Convert.ToString(dtRequest.Rows[0]["Remark"]);

                            // A zero or negative partner id skips the whole save and falls to the
                            // exception after this block.
                            if (businessPartnerId_ > 0)
                            {
                                // Loads the partner's master row. Its EmployeeId is stored on the
                                // order header, and the same row later supplies the email
                                // recipients; with no row, EmpId stays 0.
                                DataSet dsBusinessPartnerInfo = SqlHelper.ExecuteDataset(this.connString, "BusinessPartnerMaster_Get", businessPartnerId);
                                if (dsBusinessPartnerInfo.Tables[0].Rows.Count > 0)
                                {
                                    EmpId = Convert.ToInt64(dsBusinessPartnerInfo.Tables[0].Rows[0]["EmployeeId"]);
                                    Phone1 = dsBusinessPartnerInfo.Tables[0].Rows[0]["Phone1"] == DBNull.Value ? "" : Convert.ToString(dsBusinessPartnerInfo.Tables[0].Rows[0]["Phone1"]);
                                }

                                // Marks the order as placed by the retailer itself rather than
                                // through an employee.
                                bool isOrderViaEmployee = false;
                                // The order number comes from the helper before the insert. The
                                // same number is echoed in the success message and the email
                                // subject.
                                OrderNo = Helper.Order_Get_New_OrderNo(connString);

                                string[] spInsertInfoParameters = { "@OrderNo", "@StockistId", "@TotalAmount", "@Remark", "@OrderViaEmployee", "@BusinessPartnerId", "@EmployeeId" };
                                object[] objParameters_Insert_Info = { OrderNo, stockistId, totalAmount, remark, isOrderViaEmployee, businessPartnerId_, EmpId };

                                objSqlParameters = new List<SqlParameter>();
                                objSqlParameters = SqlHelper.Set_SQL_Parameters(spInsertInfoParameters, objParameters_Insert_Info);

                                // Seven names and seven values pair by position, and the procedure
                                // returns the new order id as a scalar. Convert.ToInt64 maps a
                                // null scalar to 0.
                                Int64 orderid = Convert.ToInt64(SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Order_Save_Via_App_By_BusinessPartner", objSqlParameters.ToArray()));

                                // A zero id means the header was not saved, and the call fails
                                // before any line is written.
                                if (orderid > 0)
                                {
                                    for (int j = 0; j < dtProduct.Rows.Count; j++)
                                    {
                                        long productId = Convert.ToInt64(dtProduct.Rows[j]["ProductId"]);
                                        // Qty must fit in Int16; values above 32767 throw
                                        // OverflowException and the order stops partway through
                                        // its lines.
                                        int quantity = Convert.ToInt16(dtProduct.Rows[j]["Qty"]);
                                        string isSchemeFlag = Convert.ToString(dtProduct.Rows[j]["SchemeFlag"]);
                                        int freeQty = 0;
                                        // Only the exact texts "true" and "True" count as a scheme
                                        // line; "TRUE" or "1" leave freeQty at 0.
                                        if (isSchemeFlag == "true" || isSchemeFlag == "True")
                                        {

                                            DataSet dsProductLoad = SqlHelper.ExecuteDataset(this.connString, "ProductMaster_Get", productId);


                                            if (dsProductLoad.Tables[0].Rows.Count > 0)
                                            {
                                                freeQty = Convert.ToInt32(dsProductLoad.Tables[0].Rows[0]["FreeQuantity"]);
                                                int Productqty = Convert.ToInt32(dsProductLoad.Tables[0].Rows[0]["Quantity"]);
                                                if (quantity >= Productqty)
                                                {
                                                    int q = Convert.ToInt32(quantity / Productqty);
                                                    // Free quantity scales with whole multiples of the
                                                    // product's base Quantity, using integer division.
                                                    // With base Quantity 10 and FreeQuantity 2, ordering
                                                    // 25 gives 25 / 10 = 2 multiples and 4 free units.
                                                    // Ordering 7 takes the else branch and gives 0 free.
                                                    freeQty = freeQty * q;
                                                }
                                                else
                                                {
                                                    freeQty = 0;
                                                }
                                            }
                                        }

                                        // The line amount is looked up per product from the
                                        // database, not taken from the request.
                                        double Ptr_Amount = Convert.ToDouble(SqlHelper.ExecuteScalar(this.connString, "Order_Products_PTR_Amount_Get_By_ProductId", productId));

                                        if (productId > 0)
                                        {
                                            string[] spTrackerParameters = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
                                            // Regular lines carry SchemeOpted false, voucher id 0,
                                            // scheme id 0 and an empty voucher code, with the
                                            // computed free quantity.
                                            object[] objTrackerParameters = { orderid, productId, quantity, Ptr_Amount, false, 0, 0, freeQty, "" };

                                            objSqlParameters = new List<SqlParameter>();
                                            objSqlParameters = SqlHelper.Set_SQL_Parameters(spTrackerParameters, objTrackerParameters);
                                            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", objSqlParameters.ToArray());
                                        }

                                    }

                                    // SchemeDetails rows are saved only when that table was sent
                                    // and has rows, each after all the regular product lines.
                                    if (dtSchemeProduct != null)
                                    {
                                        if (dtSchemeProduct.Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in dtSchemeProduct.Rows)
                                            {
                                                // A new coupon for each scheme line: 10 upper-cased
                                                // characters from the helper followed by its numeric
                                                // date-time text.
                                                CouponNo = Helper.GetRandomPasswordUsingGUID(10).ToUpper() + Helper.getRandomNumericDateTimeValue();
                                                long schemeId = Convert.ToInt64(dr["SchemeId"]);
                                                long productId = Convert.ToInt64(dr["ProductId"]);
                                                // Scheme lines always carry quantity 1 and free
                                                // quantity 0; scheme, voucher and opted flag come
                                                // from the request row.
                                                int quantity = 1;
                                                double Ptr_Amount = Convert.ToDouble(SqlHelper.ExecuteScalar(this.connString, "Order_Products_PTR_Amount_Get_By_ProductId", productId));
                                                bool schemeOpted = Convert.ToBoolean(dr["SchemeOpted"]);
                                                long voucherId = Convert.ToInt64(dr["VoucherId"]);
                                                string[] spTrackerParameters = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
                                                object[] objTrackerParameters = { orderid, productId, quantity, Ptr_Amount, schemeOpted, voucherId, schemeId, 0, CouponNo };

                                                objSqlParameters = new List<SqlParameter>();
                                                objSqlParameters = SqlHelper.Set_SQL_Parameters(spTrackerParameters, objTrackerParameters);
                                                SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", objSqlParameters.ToArray());
                                            }
                                        }
                                    }

                                }
                                else throw new Exception("Order could not be saved.");
                                string getOrderHtml = "";
                                // The email body is built from the saved order id, so it shows
                                // what the procedures stored rather than what the request held. It
                                // is then wrapped in the standard template.
                                getOrderHtml = Helper.Email_Template_Order_Detail_RetailerApp(orderid, connString);
                                getOrderHtml = Helper.Email_Standard_Template_RetailerApp(getOrderHtml);
                                string retEmail = "";
                                string empId = "0";
                                // Only the table count is checked. Reading Rows[0] assumes the
                                // partner row exists, and without it this throws after the order
                                // has already been saved.
                                if (dsBusinessPartnerInfo.Tables.Count > 0)
                                {
                                    retEmail = Convert.ToString(dsBusinessPartnerInfo.Tables[0].Rows[0]["EmailId"]).Trim();
                                    empId = Convert.ToString(dsBusinessPartnerInfo.Tables[0].Rows[0]["EmployeeId"]).Trim();
                                }

                                string _do_not_reply = Convert.ToString(SqlHelper.ExecuteScalar(this.connString, "Employee_Get_EmailId_RMZM", empId));
                                // The employee lookup returns pipe-delimited text. Part 0 is the
                                // To address, and parts 1 and 2 join the CC list when not blank,
                                // after the retailer's own address; a fixed copy address always
                                // ends the list. For retailer R, part 1 A and part 2 blank, CC is
                                // "R;A;" followed by the fixed address. The text needs at least
                                // three parts, or indexing throws.
                                string[] _doNotReply = _do_not_reply.Split('|');
                                string cc = (retEmail == "" ? "" : retEmail);
                                cc += Convert.ToString(_doNotReply[1]).Trim().Length == 0 ? "" : ";" + Convert.ToString(_doNotReply[1]);
                                cc += Convert.ToString(_doNotReply[2]).Trim().Length == 0 ? "" : ";" + Convert.ToString(_doNotReply[2]);
                                cc += (cc == "" ? "order.copies@example.com" : ";order.copies@example.com");
                                string toMail = _doNotReply[0];
                                // Mail is sent after every line is saved. If sending throws, the
                                // reply is an error even though the order is stored.
                                Helper.send_Email_Retailer_App(toMail, getOrderHtml, "Your norlavel Order No: " + OrderNo, "", cc, "orders@shop.example");

                                Dictionary<string, object> oChildrow1 = new Dictionary<string, object>();
                                oChildrow1.Add("Status", "success");
                                oChildrow1.Add("StatusMsg", "Order has been successfully placed. Order No:" + OrderNo);
                                ResultRow.Add(oChildrow1);

                                // The success reply is one object whose StatusMsg carries the
                                // order number.
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                // Here the error object goes into ResultRow, so error replies from this operation
                // are a one-element array like its success reply.
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            }
            return sReturnJsonString;
        }
        #endregion

        #region Scheme Get by value
        /// <summary>
        /// Tells the app how much more to order to earn a scratch card. It adds 30 percent to the
        /// posted amount and checks whether any scheme exists at that raised eligibility price; if
        /// one does, it returns a message naming the 30 percent difference. For example, an amount
        /// of 1000 gives discountAmt 300, a lookup at 1300, and a request for ₹300 more.
        /// </summary>
        public string BP_Scheme_Get_Details_By_Value_Probability(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("Amount")) throw new Exception("Amount Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    double amount = Convert.ToDouble(dtRequest.Rows[0]["Amount"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // discountAmt is computed from the original amount before amount
                            // itself is raised, so the message names exactly the added 30 percent.
                            double discountAmt = amount * 30.0 / 100.0;
                            amount = amount + discountAmt;

                            string[] spSchemeParameters = { "@EligibilityPrice" };
                            object[] objSchemeParameters = { amount };

                            objSqlParameters = new List<SqlParameter>();
                            objSqlParameters = SqlHelper.Set_SQL_Parameters(spSchemeParameters, objSchemeParameters);
                            // Only whether rows exist matters; the schemes found are not returned
                            // to the app.
                            DataSet dsSchemeListResult = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_EligibilityPrice", objSqlParameters.ToArray());
                            if (dsSchemeListResult.Tables.Count > 0 && dsSchemeListResult.Tables[0].Rows.Count > 0)
                            {
                                oChildrow = new Dictionary<string, object>();
                                // The value is formatted with double.ToString, so fractional
                                // results keep their decimals; for example, an amount of 1234
                                // gives 370.2.
                                oChildrow.Add("StatusMsg", "Add more ₹"+ discountAmt.ToString() + " valued Product and you will get scratch card free.");
                                oChildrow.Add("Status", "success");
                                ResultRow.Add(oChildrow);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or Business Partner.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            }
            return sReturnJsonString;
        }
        #endregion

        #region Scheme List
        /// <summary>
        /// Lists the schemes available to the partner's customer type. The type is fetched with the
        /// same parameter array used for the session lookup, and the scheme procedure then receives
        /// the type and the partner id. Selected columns are renamed or reformatted:
        /// EligibilityCriteriaPrice becomes SchemePrice, and ValidFrom and ValidTo become
        /// dd/MM/yyyy text.
        /// </summary>
        public string BP_Scheme_List(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);

                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    // The partner id is converted to Int64 here before the parameter is built, so
                    // a non-numeric id fails before any query runs.
                    object[] objParameters = { Convert.ToInt64(businessPartnerId) };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {

                           // Convert.ToInt16 maps a null scalar to 0, which the next check reports
                           // as an undefined customer type.
                           int customerTypeId = Convert.ToInt16(SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "BusinessPartner_CustomerType_Get_By_BusinessPartnerId", objSqlParameters.ToArray()));

                            if (customerTypeId > 0)
                            {
                                string[] spScheme_BP_Parameters = { "@CustomerTypeId", "@BusinessPartnerId" };
                                object[] objScheme_BP_Parameters = { customerTypeId, Convert.ToInt64(businessPartnerId) };
                                objSqlParameters = new List<SqlParameter>();
                                objSqlParameters = SqlHelper.Set_SQL_Parameters(spScheme_BP_Parameters, objScheme_BP_Parameters);

                                // Two named parameters, @CustomerTypeId and @BusinessPartnerId,
                                // replace the single-id list used earlier in the method.
                                DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "SchemeMaster_Get_4_BusinessPartner", objSqlParameters.ToArray());
                                if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dsResult.Tables[0].Rows)
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        // Only the nine listed columns are copied. SchemePhoto
                                        // becomes a URL under img/scheme-imgs/ with the name
                                        // trimmed, and the date columns throw on DBNull through
                                        // Convert.ToDateTime.
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "SchemeName") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "SchemeId") oChildrow.Add("SchemeId", dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "SchemeDescription") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "SchemePhoto") oChildrow.Add(dc.ColumnName, (sDomainName + "img/scheme-imgs/" + Convert.ToString(dr[dc]).Trim()));
                                            else if (Convert.ToString(dc.ColumnName) == "EligibilityCriteriaPrice") oChildrow.Add("SchemePrice", dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "ValidFrom") oChildrow.Add("ValidFrom", Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                            else if (Convert.ToString(dc.ColumnName) == "ValidTo") oChildrow.Add("ValidTo", Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                            else if (Convert.ToString(dc.ColumnName) == "SchemeTypeId") oChildrow.Add("SchemeTypeId", dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "SchemeTypeName") oChildrow.Add("SchemeTypeName", Convert.ToString(dr[dc]));
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                    Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                    ResultMaster.Add("responseData", lstResultRow);
                                    ResultMaster.Add("Status", "success");
                                    ResultMaster.Add("StatusMsg", "success");
                                    ResultRow.Add(ResultMaster);
                                    sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                    sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
                                }
                                else
                                {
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }

            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Order List
        /// <summary>
        /// Returns the partner's orders for a posted Month and Year. Every column is copied with
        /// DBNull sent as "", except CreatedDateTime, which becomes dd/MM/yyyy, and InvoiceStatus,
        /// which is recomputed from the claim columns.
        /// </summary>
        public string BP_Order_Get_Via_APP(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("Month")) throw new Exception("Month Missing");
                    if (!dtRequest.Columns.Contains("Year")) throw new Exception("Year Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string month = Convert.ToString(dtRequest.Rows[0]["Month"]);
                    string year = Convert.ToString(dtRequest.Rows[0]["Year"]);

                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            string[] spordParameters = { "@BusinessPartnerId", "@Month", "@Year" };
                            // Month and year go to the procedure as the posted text, without
                            // numeric conversion.
                            object[] objordParameters = { businessPartnerId, month, year };
                            objSqlParameters = new List<SqlParameter>();
                            objSqlParameters = SqlHelper.Set_SQL_Parameters(spordParameters, objordParameters);

                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "Order_Get_By_BusinessPartnerId", objSqlParameters.ToArray());
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        // Column names are compared exactly, and every branch
                                        // writes under the column's own name except InvoiceStatus,
                                        // whose value is replaced.
                                        if (dc.ColumnName == "OrderId") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                        else if (dc.ColumnName == "CreatedDateTime")
                                        {
                                            oChildrow.Add(dc.ColumnName, Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dc.ColumnName == "InvoiceStatus")
                                        {
                                            // Precedence runs Success, then Reject, then Pending,
                                            // then "". Success needs both approvals and a claim
                                            // date, and Reject needs either rejection plus a claim
                                            // date. For example, an RM approval with no ZM
                                            // approval, no rejections and a claim date falls
                                            // through both tests and gives Pending. The claim
                                            // columns are read by name and must exist whenever
                                            // InvoiceStatus does.
                                            if (dr["ClaimApprovebyRM"] != DBNull.Value && dr["ClaimApproveByZM"] != DBNull.Value && dr["InvoiceClaimDateTime"] != DBNull.Value)
                                                oChildrow.Add("InvoiceStatus", "Success");
                                            else if ((dr["ClaimRejectbyRM"] != DBNull.Value || dr["ClaimRejectByZM"] != DBNull.Value) && dr["InvoiceClaimDateTime"] != DBNull.Value)
                                                oChildrow.Add("InvoiceStatus", "Reject");
                                            else if (dr["InvoiceClaimDateTime"] != DBNull.Value)
                                                oChildrow.Add("InvoiceStatus", "Pending");
                                            else
                                                oChildrow.Add("InvoiceStatus", "");
                                        }
                                        else
                                            oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);

                                    }
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                // Rows go under the key Order here, not responseData.
                                ResultMaster.Add("Order", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultMaster.Add("StatusMsg", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }

            return sReturnJsonString.Replace("u0026", "&");
        }
        #endregion

        #region Order Product List
        /// <summary>
        /// Returns every column of the lines of one order. ProductImageName is turned into a full
        /// URL and DBNull is sent as "". The query receives only the posted OrderId, which must
        /// parse as Int64; the partner id is used only for the session check.
        /// </summary>
        public string BP_Order_Product_Get_Via_APP(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("OrderId")) throw new Exception("OrderId Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string orderId = Convert.ToString(dtRequest.Rows[0]["OrderId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {

                            // The positional overload takes the order id already converted to
                            // Int64.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "Order_Products_Get_By_OrderId", Convert.ToInt64(orderId));
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        // A null image name still produces a URL ending in the
                                        // product folder, because Convert.ToString gives "" for
                                        // DBNull.
                                        if (dc.ColumnName == "ProductImageName")
                                        {
                                            oChildrow.Add(dc.ColumnName, sDomainName + "admin/media/product/" + Convert.ToString(dr["ProductImageName"]).Trim());
                                        }
                                        else
                                            oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                    }
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("OrderProduct", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultMaster.Add("StatusMsg", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }

            return sReturnJsonString.Replace("u0026", "&").Replace("amp;", "");
        }
        #endregion

        #region CustomerType API
        /// <summary>
        /// Returns active customer types as CustomerTypeId, CustomerTypeName and Status. The id is
        /// the value that BP_UpdateProfile_Via_App takes as CustomerTypeId.
        /// </summary>
        public string BP_Master_CustomerType(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());

                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "CustomerTypeMaster_Get", 0);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    // Inactive types are skipped, so the list can be empty while
                                    // the reply still reports success.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "CustomerTypeId") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status") oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or Business PartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region BP Get By BusinessPartnerId
        /// <summary>
        /// Returns the partner's own master record. Dates become dd/MM/yyyy, or "" when null, and
        /// the address-like columns become strings. SchemeOpted becomes "Yes" or "No", and every
        /// other column is copied with DBNull sent as "". The Yes/No and date formats are the ones
        /// BP_UpdateProfile_Via_App parses back.
        /// </summary>
        public string BP_Get_By_BusinessPartnerId(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());

                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // Reuses the parameter array built for the session lookup, since this
                            // procedure also takes only @BusinessPartnerId.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Get", objSqlParameters.ToArray());
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        // RegistrationDate and CreatedDateTime share one format so
                                        // the app can return RegistrationDate unchanged to the
                                        // profile update, which parses dd/MM/yyyy exactly.
                                        if (Convert.ToString(dc.ColumnName) == "RegistrationDate" || Convert.ToString(dc.ColumnName) == "CreatedDateTime") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(dc.ColumnName) == "Address1" || Convert.ToString(dc.ColumnName) == "Address2" || Convert.ToString(dc.ColumnName) == "Landmark")
                                        {
                                            oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                        }
                                        else if (Convert.ToString(dc.ColumnName) == "SchemeOpted") oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "No" : (Convert.ToBoolean(dr[dc]) ? "Yes" : "No"));

                                        else oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                    }
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region State API
        /// <summary>
        /// Returns states from StateMaster_Get_4_APP, keeping StateId, StateName and Status.
        /// </summary>
        public string BP_Master_State(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());

                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "StateMaster_Get_4_APP", 0);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        // The Status test sits inside the column loop, so a row
                                        // whose Status is false still adds an object, one with no
                                        // keys.
                                        if (Convert.ToBoolean(dr["Status"]))
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "StateId") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "StateName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status") oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                    }
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region City By State
        /// <summary>
        /// Returns active cities for the posted StateId, keeping CityId, CityName and Status.
        /// </summary>
        public string BP_Master_City_By_StateId(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("StateId")) throw new Exception("StateId Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string stateId = Convert.ToString(dtRequest.Rows[0]["StateId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());

                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // StateId must parse as Int64; empty text throws FormatException and
                            // the reply is an error.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "CityMaster_Get_By_StateId", Convert.ToInt64(stateId));
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "CityId") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "CityName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status") oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region CityArea By City
        /// <summary>
        /// Returns active areas for the posted CityId, which must parse as Int64.
        /// </summary>
        public string BP_Master_CityArea_By_CityId(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("CityId")) throw new Exception("CityId Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string cityId = Convert.ToString(dtRequest.Rows[0]["CityId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());

                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "CityAreaMaster_Get_By_CityId", Convert.ToInt64(cityId));
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            // Returns CityAreaId, AreaName, PinCode as text, and
                                            // Status for each active area.
                                            if (Convert.ToString(dc.ColumnName) == "CityAreaId") oChildrow.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "AreaName") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "PinCode") oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status") oChildrow.Add(dc.ColumnName, dr[dc]);
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Update profile
        /// <summary>
        /// Saves the partner's profile from the app. State, city and area names are turned into ids
        /// in that order, because each lookup is scoped by the previous id. The registration date
        /// must be dd/MM/yyyy, and the values go to BusinessPartnerMaster_Save together with fixed
        /// blanks and zeros for fields the app does not send.
        /// </summary>
        public string BP_UpdateProfile_Via_App(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    // Thirty-one columns are required, checked in order so the first missing one
                    // decides the message. All except DeviceID are read below, and none of the
                    // checks touches the database.
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("Code")) throw new Exception("Code Missing");
                    if (!dtRequest.Columns.Contains("FirstName")) throw new Exception("FirstName Missing");
                    if (!dtRequest.Columns.Contains("MiddleName")) throw new Exception("MiddleName Missing");
                    if (!dtRequest.Columns.Contains("LastName")) throw new Exception("LastName Missing");
                    if (!dtRequest.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");

                    if (!dtRequest.Columns.Contains("RegistrationDate")) throw new Exception("RegistrationDate Missing");
                    if (!dtRequest.Columns.Contains("SchemeOpted")) throw new Exception("SchemeOpted Missing");
                    if (!dtRequest.Columns.Contains("BusinessName")) throw new Exception("BusinessName Missing");
                    if (!dtRequest.Columns.Contains("Phone1")) throw new Exception("Phone1 Missing");
                    if (!dtRequest.Columns.Contains("Phone2")) throw new Exception("Phone2 Missing");
                    if (!dtRequest.Columns.Contains("Address1")) throw new Exception("Address1 Missing");
                    if (!dtRequest.Columns.Contains("StateName")) throw new Exception("StateName Missing");
                    if (!dtRequest.Columns.Contains("CityName")) throw new Exception("CityName Missing");
                    if (!dtRequest.Columns.Contains("PinCode")) throw new Exception("PinCode Missing");
                    if (!dtRequest.Columns.Contains("CityAreaName")) throw new Exception("CityAreaName Missing");
                    if (!dtRequest.Columns.Contains("Latitude")) throw new Exception("Latitude Missing");
                    if (!dtRequest.Columns.Contains("Longitude")) throw new Exception("Longitude Missing");
                    if (!dtRequest.Columns.Contains("PANCardNo")) throw new Exception("PANCardNo Missing");
                    if (!dtRequest.Columns.Contains("DLNo")) throw new Exception("DLNo Missing");
                    if (!dtRequest.Columns.Contains("EmailId")) throw new Exception("EmailId Missing");
                    if (!dtRequest.Columns.Contains("BestDaytoVisit")) throw new Exception("BestDaytoVisit Missing");
                    if (!dtRequest.Columns.Contains("BusinessCapacity")) throw new Exception("BusinessCapacity Missing");
                    if (!dtRequest.Columns.Contains("Classification")) throw new Exception("Classification Missing");
                    if (!dtRequest.Columns.Contains("CreditDays")) throw new Exception("CreditDays Missing");
                    if (!dtRequest.Columns.Contains("CreditLimit")) throw new Exception("CreditLimit Missing");
                    if (!dtRequest.Columns.Contains("SiteLocation")) throw new Exception("SiteLocation Missing");
                    if (!dtRequest.Columns.Contains("CaptureLocation")) throw new Exception("CaptureLocation Missing");
                    if (!dtRequest.Columns.Contains("SchemeId")) throw new Exception("SchemeId Missing");


                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string code = Convert.ToString(dtRequest.Rows[0]["Code"]);
                    string FirstName = Convert.ToString(dtRequest.Rows[0]["FirstName"]);
                    string MiddleName = Convert.ToString(dtRequest.Rows[0]["MiddleName"]);
                    string LastName = Convert.ToString(dtRequest.Rows[0]["LastName"]);
                    string CustomerTypeId = Convert.ToString(dtRequest.Rows[0]["CustomerTypeId"]);

                    string RegistrationDate = Convert.ToString(dtRequest.Rows[0]["RegistrationDate"]);
                    string SchemeOpted = Convert.ToString(dtRequest.Rows[0]["SchemeOpted"]);
                    string BusinessName = Convert.ToString(dtRequest.Rows[0]["BusinessName"]);
                    string Phone1 = Convert.ToString(dtRequest.Rows[0]["Phone1"]);
                    string Phone2 = Convert.ToString(dtRequest.Rows[0]["Phone2"]);
                    string Address1 = Convert.ToString(dtRequest.Rows[0]["Address1"]);
                    string StateName = Convert.ToString(dtRequest.Rows[0]["StateName"]);
                    string CityName = Convert.ToString(dtRequest.Rows[0]["CityName"]);
                    string PinCode = Convert.ToString(dtRequest.Rows[0]["PinCode"]);
                    string CityAreaName = Convert.ToString(dtRequest.Rows[0]["CityAreaName"]);
                    string Latitude = Convert.ToString(dtRequest.Rows[0]["Latitude"]);
                    string Longitude = Convert.ToString(dtRequest.Rows[0]["Longitude"]);
                    string PANCardNo = Convert.ToString(dtRequest.Rows[0]["PANCardNo"]);
                    string DLNo = Convert.ToString(dtRequest.Rows[0]["DLNo"]);
                    string EmailId = Convert.ToString(dtRequest.Rows[0]["EmailId"]);
                    string BestDaytoVisit = Convert.ToString(dtRequest.Rows[0]["BestDaytoVisit"]);
                    string BusinessCapacity = Convert.ToString(dtRequest.Rows[0]["BusinessCapacity"]);
                    string Classification = Convert.ToString(dtRequest.Rows[0]["Classification"]);
                    string CreditDays = Convert.ToString(dtRequest.Rows[0]["CreditDays"]);
                    string CreditLimit = Convert.ToString(dtRequest.Rows[0]["CreditLimit"]);
                    string SiteLocation = Convert.ToString(dtRequest.Rows[0]["SiteLocation"]);
                    string CaptureLocation = Convert.ToString(dtRequest.Rows[0]["CaptureLocation"]);
                    // SchemeId must be numeric: empty text throws FormatException and DBNull
                    // throws InvalidCastException, both before the session check.
                    long SchemeId = Convert.ToInt64(dtRequest.Rows[0]["SchemeId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // Only the exact text "Yes" sets the flag; "No", "yes" or anything
                            // else clears it. This matches the Yes/No text that
                            // BP_Get_By_BusinessPartnerId sends.
                            bool scheme_Opted = SchemeOpted == "Yes" ? true : false;

                            // Order matters: the city is looked up within the state id and the
                            // area within the city id, so each call needs the result of the one
                            // before.
                            long stateId = Helper.State_Id_Get_By_StateName(this.connString, StateName);
                            long cityId = Helper.City_Id_Get_By_CityName(this.connString, CityName, stateId);
                            long cityAreaId = Helper.CityArea_Id_Get_By_CityAreaName(this.connString, CityAreaName, cityId);

                            // The text must be exactly a two-digit day, two-digit month and
                            // four-digit year separated by slashes. Any other form throws
                            // FormatException and nothing is saved.
                            DateTime registrationDate = DateTime.ParseExact(RegistrationDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                            // Thirty-four names and thirty-four values pair by position. Address2
                            // and Landmark are sent empty, AreaTerritoryId and EmployeeId as 0,
                            // and Remark as a fixed note. Adding or removing an entry in one array
                            // without the other shifts every later value onto the wrong parameter.
                            string[] spInsertInfoParameters = { "@BusinessPartnerId", "@Code", "@FirstName", "@MiddleName", "@LastName", "@CustomerType", "@RegistrationDate", "@SchemeOpted", "@BusinessName", "@Phone1", "@Phone2", "@Address1", "@Address2", "@Landmark", "@StateId", "@CityId", "@PinCode", "@AreaTerritoryId", "@CityAreaId", "@Latitude", "@Longitude", "@PANCardNo", "@DLNo", "@Remark", "@EmployeeId", "@EmailId", "@BestDaytoVisit", "@BusinessCapacity", "@Clasification", "@CreditDays", "@CreditLimit", "@SiteLocation", "@CaptureLocation", "@SchemeId" };
                            object[] objParameters_Insert_Info = { Convert.ToInt64(businessPartnerId), code, FirstName, MiddleName, LastName, Convert.ToInt16(CustomerTypeId), registrationDate, scheme_Opted, BusinessName, Phone1, Phone2, Address1, "", "", stateId, cityId,
                                PinCode, 0, cityAreaId, Latitude, Longitude, PANCardNo, DLNo, "Business Partner Update via APP", 0, EmailId, BestDaytoVisit, BusinessCapacity, Classification, CreditDays, CreditLimit, SiteLocation, CaptureLocation, SchemeId};
                            objSqlParameters = new List<SqlParameter>();
                            objSqlParameters = SqlHelper.Set_SQL_Parameters(spInsertInfoParameters, objParameters_Insert_Info);


                            // Success is reported whenever the save call returns without throwing.
                            Int64 orderid = Convert.ToInt64(SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Save", objSqlParameters.ToArray()));


                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Status", "success");
                            oChildrow.Add("StatusMsg", "Profile successfully Updated");
                            ResultRow.Add(oChildrow);
                            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            }
            return sReturnJsonString;
        }
        #endregion

        #region Select Product Category/SubCategory/Brand Filter
        /// <summary>
        /// Builds the list of search suggestions. Active product, division, category, subcategory
        /// and brand names come first, in that order, each as SearchField with IsTag "False",
        /// followed by all distinct product tags with IsTag "True". A section whose query returns
        /// nothing is skipped silently, so the reply is a success even when every list is empty.
        /// </summary>
        public string BP_Product_Category_SubCategory_Brand_Filter(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // The same procedure is called with a product id during order
                            // placement; here the argument is 0.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "ProductMaster_Get", 0);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "ProductName")
                                            {
                                                // Product names keep their raw value, whereas the
                                                // other sections convert names with
                                                // Convert.ToString. Ids are not included.
                                                oChildrow.Add("SearchField", dr[dc]);
                                                oChildrow.Add("IsTag", "False");
                                            }
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                            }


                            DataSet dsDResult = SqlHelper.ExecuteDataset(this.connString, "Product_Division_Get", 0);
                            if (dsDResult.Tables.Count > 0 && dsDResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsDResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsDResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "Product_DivisionName")
                                            {
                                                oChildrow.Add("SearchField", dr[dc]);
                                                oChildrow.Add("IsTag", "False");
                                            }
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                            }
                            DataSet dsCResult = SqlHelper.ExecuteDataset(this.connString, "ProductCategory_Get", 0);
                            if (dsCResult.Tables.Count > 0 && dsCResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsCResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsCResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "CategoryName")
                                            {
                                                oChildrow.Add("SearchField", Convert.ToString(dr[dc]));
                                                oChildrow.Add("IsTag", "False");
                                            }
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                            }
                            DataSet dsSResult = SqlHelper.ExecuteDataset(this.connString, "ProductSubcategory_Get_All");
                            if (dsSResult.Tables.Count > 0 && dsSResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsSResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsSResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "subCategoryName")
                                            {
                                                oChildrow.Add("SearchField", Convert.ToString(dr[dc]));
                                                oChildrow.Add("IsTag", "False");
                                            }
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                            }
                            // Both filter arguments are 0.
                            DataSet dsBResult = SqlHelper.ExecuteDataset(this.connString, "ProductBrand_Get_Filter_by_Category_SubCategory", 0, 0);
                            if (dsBResult.Tables.Count > 0 && dsBResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsBResult.Tables[0].Rows)
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        oChildrow = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsBResult.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "BrandName")
                                            {
                                                oChildrow.Add("SearchField", Convert.ToString(dr[dc]));
                                                oChildrow.Add("IsTag", "False");
                                            }
                                        }
                                        lstResultRow.Add(oChildrow);
                                    }
                                }
                            }

                            // ProductTag_Get_Distinct_Tag
                            DataSet dsTResult = SqlHelper.ExecuteDataset(this.connString, "ProductTag_Get_Distinct_Tag");
                            // Tags are added without any Status test, in the order returned.
                            if (dsTResult.Tables.Count > 0 && dsTResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTResult.Tables[0].Rows)
                                {

                                    oChildrow = new Dictionary<string, object>();
                                    oChildrow.Add("SearchField", Convert.ToString(dr["TagName"]));
                                    oChildrow.Add("IsTag", "True");

                                    lstResultRow.Add(oChildrow);

                                }
                            }

                            // The wrapper is built after all six sections, so success does not
                            // depend on any single section having rows.
                            Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                            ResultMaster.Add("responseData", lstResultRow);
                            ResultMaster.Add("Status", "success");
                            ResultRow.Add(ResultMaster);
                            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                            sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            sReturnJsonString = sReturnJsonString.Replace(@"u0026", "&").Replace(@"\u0027", "");

            return sReturnJsonString;
        }
        #endregion

        #region ForgotPassowrd By Retailer
        /// <summary>
        /// Sends a partner's stored password by SMS to the contact number on file. The record is
        /// looked up by the posted Code, and the stored value is decrypted with CryptorEngine using
        /// hashing on, as it was encrypted. An HTTP request goes to the SMS service with the
        /// number, business name and password, and a masked copy of that request is logged with the
        /// service's response. No session is required.
        /// </summary>
        public string ForgotPassword_By_Retailer_Send_Email(string requestData)
        {

            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;

            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("Code")) throw new Exception("Retailer Code Missing");

                    string sBzPartnerCode = Convert.ToString(dtRequest.Rows[0]["Code"]);


                    string[] spParameters = { "@RECode" };
                    object[] objParameters = { sBzPartnerCode };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    // Looks the partner up by its code through the @RECode parameter. The first
                    // row must carry BusinessPartnerId, BusinessName, Password and ContactNo.
                    DataSet dsDevice = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "RE_Get_By_RECode", objSqlParameters.ToArray());
                    if (dsDevice.Tables.Count > 0)
                    {
                        if (dsDevice.Tables[0].Rows.Count > 0)
                        {
                            long businessPartnerId = Convert.ToInt64(dsDevice.Tables[0].Rows[0]["BusinessPartnerId"]);
                            string resName = Convert.ToString(dsDevice.Tables[0].Rows[0]["BusinessName"]);
                            long reId = Convert.ToInt64(dsDevice.Tables[0].Rows[0]["BusinessPartnerId"]);
                            // The password is read as the stored ciphertext; it is turned back
                            // into plain text just below.
                            string pwd = dsDevice.Tables[0].Rows[0]["Password"].ToString();
                            string phNo = dsDevice.Tables[0].Rows[0]["ContactNo"].ToString();

                            // Decrypt reverses the Encrypt call used at login and password
                            // creation with the same key and hashing flag. Text that is not valid
                            // Base64 or not valid ciphertext throws, and the reply becomes an
                            // error.
                            string password = CryptorEngine.Decrypt(pwd, true);

                            // Values are joined into the query string as they stand: var1 carries
                            // the business name and var2 the decrypted password.
                            string newURL = "https://2factor.in/API/R1/?module=TRANS_SMS&apikey=<SMS_API_KEY>&to="+ phNo + "&from=KNHKON&templatename=GALDEMEX&var1="+ resName + "&var2="+ password+"";
                            // The same request with the API key and the password replaced by
                            // asterisks; only this form is written to the log.
                            string loggedURL = "https://2factor.in/API/R1/?module=TRANS_SMS&apikey=****&to=" + phNo + "&from=KNHKON&templatename=GALDEMEX&var1=" + resName + "&var2=****";

                            // The helper returns the service's response as text, which is stored
                            // rather than inspected.
                            string httpResponse = Helper.Call_SMS_URL(newURL);

                            // Logging runs after the SMS call, so the response can be stored next
                            // to the masked URL.
                            SqlHelper.ExecuteNonQuery(this.connString, "ForgotPassword_Request_Response_insert", businessPartnerId, loggedURL, httpResponse);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Status", "success");
                            // Success is reported whenever the calls return, whatever text the SMS
                            // service sent back.
                            oChildrow.Add("StatusMsg", "Your Password has been sent to you registered mobile no. Kindly reset your password.");
                            ResultRow.Add(oChildrow);
                        }
                        else
                        {
                            throw new Exception("Retailer Code does not exists");
                        }
                    }
                    else
                    {
                        throw new Exception("Retailer Code does not exists");
                    }
                }
                else
                {
                    oChildrow = new Dictionary<string, object>();
                    oChildrow.Add("Status", "error");
                    oChildrow.Add("StatusMsg", requestData);
                    ResultRow.Add(oChildrow);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
            }

            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            return sReturnJsonString;
        }
        #endregion

        #region Latest Scheme Product Details API
        /// <summary>
        /// Returns every column of the scheme products from Scheme_Product_Details_Get_Retailer.
        /// ProductImageName becomes a full URL, ValidDate is reformatted as dd/MM/yyyy (or "" when
        /// null), and other nulls become empty strings.
        /// </summary>
        public string BP_Scheme_Product_Details_Via_App(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;


            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {

                            // The procedure takes no arguments, so every partner receives the same
                            // list.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "Scheme_Product_Details_Get_Retailer");
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        if (dc.ColumnName == "ProductImageName")
                                        {
                                            oChildrow.Add(dc.ColumnName, sDomainName + "admin/media/product/" + Convert.ToString(dr["ProductImageName"]).Trim());
                                        }
                                        else
                                        {
                                            if (dc.ColumnName == "ValidDate")
                                            {
                                                // Unlike the search, ValidDate here is converted
                                                // with Convert.ToDateTime and formatted as
                                                // dd/MM/yyyy, with no comparison against today.
                                                oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                            }
                                            else
                                            {
                                                oChildrow.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                            }
                                        }
                                    }
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("ProductDetails", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultMaster.Add("StatusMsg", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }

            return sReturnJsonString.Replace("u0026", "&").Replace("amp;", "");
        }

        #endregion

        #region Product Wishlist Save
        /// <summary>
        /// Adds a product to the partner's wishlist. The product id goes through as the posted
        /// text, and success is returned whenever the call does not throw.
        /// </summary>
        public string Product_Wishlist_Save(string requestData)
        {

            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;

            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");


                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string productId = Convert.ToString(dtRequest.Rows[0]["ProductId"]);


                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            string[] spWishParameters = { "@BusinessPartnerId", "@EmployeeId", "@TourPlanDetailId", "@ProductId" };
                            // EmployeeId and TourPlanDetailId are sent as 0 for app-side saves.
                            object[] objWishParameters = { businessPartnerId, 0, 0, productId };

                            objSqlParameters = new List<SqlParameter>();
                            objSqlParameters = SqlHelper.Set_SQL_Parameters(spWishParameters, objWishParameters);
                            // The scalar returned by the procedure is discarded.
                            SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Product_Wishlist_Save", objSqlParameters.ToArray());

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Status", "success");
                            oChildrow.Add("StatusMsg", "success");
                            ResultRow.Add(oChildrow);
                            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            }

            return sReturnJsonString.Replace("u0026", "&");
        }

        #endregion

        #region Wishlist Get By BusinessPartnerId
        public string Product_Wishlist_Get_By_BusinessPartnerId(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    
                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // The partner id is passed as the posted text.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "Product_Wishlist_Get_By_BusinessPartnerId", businessPartnerId);
                            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsResult.Tables[0].Rows)
                                {
                                    oChildrow = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsResult.Tables[0].Columns)
                                    {
                                        if (Convert.ToString(dc.ColumnName) == "ProductId") {
                                            oChildrow.Add(dc.ColumnName, dr[dc]);
                                            DataSet dsResultImage = SqlHelper.ExecuteDataset(this.connString, "ProductImage_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));
                                            if (dsResultImage.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList arrayListProdImg = new ArrayList();
                                                foreach (DataRow drImg in dsResultImage.Tables[0].Rows)
                                                {
                                                    arrayListProdImg.Add(sDomainName + "admin/media/product/" + Convert.ToString(drImg["ProductImageName"]).Trim());
                                                }
                                                oChildrow.Add("Images", arrayListProdImg.ToArray());
                                            }
                                            DataSet dsResultCOA = SqlHelper.ExecuteDataset(this.connString, "Product_COA_Get_By_ProductId", Convert.ToInt64(dr["ProductId"]));
                                            if (dsResultCOA.Tables[0].Rows.Count > 0)
                                            {
                                                ArrayList oCOAArrayListProdImg = new ArrayList();
                                                foreach (DataRow drCOA in dsResultCOA.Tables[0].Rows)
                                                {
                                                    oCOAArrayListProdImg.Add(sDomainName + "admin/media/coa/" + Convert.ToString(drCOA["COAFileName"]));
                                                }
                                                oChildrow.Add("COA", oCOAArrayListProdImg.ToArray());
                                            }
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ProductCode") {
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ProductName") { 
                                            // Double quotes in product names are turned into
                                            // single quotes before serialization.
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]).Replace("\"", "'"));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "ProductDescription") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "Pack") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "MRP") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToDouble(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "PTR") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToDouble(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "VideoLink") { 
                                            oChildrow.Add(dc.ColumnName, dr[dc]); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "CategoryName") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "subCategoryName") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "BrandName") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "GST") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "SchemeName") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "Quantity") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc])); 
                                        }
                                        if (Convert.ToString(dc.ColumnName) == "FreeQuantity") { 
                                            oChildrow.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                        }
                                        
                                        if (Convert.ToString(dc.ColumnName) == "ValidDate")
                                        {
                                            // DBNull prints as empty text, so a null ValidDate
                                            // takes the empty branch; non-empty text is parsed
                                            // exactly as in the product search.
                                            string validDate = dr[dc].ToString();
                                            if (validDate != "")
                                            {
                                                validDate = validDate.Substring(0, 10);

                                                string[] spliValidDate = validDate.Split('/');
                                                DateTime dtValidDate = new DateTime(Convert.ToInt32(spliValidDate[2]), Convert.ToInt32(spliValidDate[0]), Convert.ToInt32(spliValidDate[1]));
                                                DateTime dtToday = DateTime.Today;
                                                if (dtValidDate >= dtToday)
                                                {
                                                    oChildrow.Add("ValidDate", validDate);
                                                }
                                                else
                                                {
                                                    oChildrow.Add("ValidDate", Convert.ToString(""));
                                                }
                                            }
                                            else
                                            {
                                                oChildrow.Add("ValidDate", Convert.ToString(""));
                                            }
                                        }
                                    }
                                    // Added after the column loop for every row, since each item
                                    // here comes from the wishlist.
                                    oChildrow.Add("IsWishlist", true);
                                    lstResultRow.Add(oChildrow);
                                }
                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }

            return sReturnJsonString.Replace("u0026", "&").Replace("u0027", "'").Replace("amp;", "");
        }
        #endregion

        #region Wishlist Delete
        /// <summary>
        /// Removes one product from the partner's wishlist, identified by BusinessPartnerId and
        /// ProductId.
        /// </summary>
        public string Product_Wishlist_Delete(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;

            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string productId = Convert.ToString(dtRequest.Rows[0]["ProductId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            string[] spWishParameters = { "@BusinessPartnerId", "@ProductId" };
                            // Both values go through as the posted text; success is reported
                            // whenever the call does not throw, whether or not a row matched.
                            object[] objWishParameters = { businessPartnerId, productId };

                            objSqlParameters = new List<SqlParameter>();
                            objSqlParameters = SqlHelper.Set_SQL_Parameters(spWishParameters, objWishParameters);
                            SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Product_Wishlist_Delete", objSqlParameters.ToArray());

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Status", "success");
                            oChildrow.Add("StatusMsg", "success");
                            ResultRow.Add(oChildrow);
                            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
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
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                ResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);
            }

            return sReturnJsonString.Replace("u0026", "&");
        }
        #endregion

        #region Static - Get Dashboard Stastistics
        /// <summary>
        /// Returns one object with WishlistCount, OrderAmount and OrderCount, taken from the first
        /// row of the procedure's first three result tables. The procedure must return at least
        /// three tables, because indexing a missing one throws and the reply becomes an error.
        /// </summary>
        public string Dashboard_Statistics(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    
                    


                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {

                            // The partner id is passed as text, and the result tables are read by
                            // position: 0 wishlist, 1 amount, 2 count.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, "BusinessPartner_Dashboard_Statistics", businessPartnerId);
                            if (dsResult.Tables.Count > 0)
                            {
                                // A single object is built; each key is added only when its table
                                // has a row.
                                oChildrow = new Dictionary<string, object>();
                                if (dsResult.Tables[0].Rows.Count > 0)
                                {
                                    
                                    oChildrow.Add("WishlistCount", Convert.ToString(dsResult.Tables[0].Rows[0]["WishlistProductCnt"]));
                                }
                                // All three values are sent as strings, whatever the column types
                                // are.
                                if (dsResult.Tables[1].Rows.Count > 0)
                                {
                                    
                                    oChildrow.Add("OrderAmount", Convert.ToString(dsResult.Tables[1].Rows[0]["OrderAmount"]));
                                }
                                if (dsResult.Tables[2].Rows.Count > 0)
                                {
                                    
                                    oChildrow.Add("OrderCount", Convert.ToString(dsResult.Tables[2].Rows[0]["OrderCount"]));
                                }
                                lstResultRow.Add(oChildrow);

                                Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                ResultMaster.Add("responseData", lstResultRow);
                                ResultMaster.Add("Status", "success");
                                ResultRow.Add(ResultMaster);
                                sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                        throw new Exception("Invalid SessionId or Business PartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region Dashboard Banner
        /// <summary>
        /// Returns a fixed list of eight relative image paths, banner1.jpg through banner8.jpg
        /// under banner/, after the session check. The paths are not prefixed with sDomainName.
        /// </summary>
        public string Dashboard_Banner(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    lstResultRow = new List<Dictionary<string, object>>();
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            // The order of these entries is the order the app receives them in.
                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner1.jpg");
                            lstResultRow.Add(oChildrow);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner2.jpg");
                            lstResultRow.Add(oChildrow);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner3.jpg");
                            lstResultRow.Add(oChildrow);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner4.jpg");
                            lstResultRow.Add(oChildrow);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner5.jpg");
                            lstResultRow.Add(oChildrow);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner6.jpg");
                            lstResultRow.Add(oChildrow);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner7.jpg");
                            lstResultRow.Add(oChildrow);

                            oChildrow = new Dictionary<string, object>();
                            oChildrow.Add("Banner", "banner/banner8.jpg");
                            lstResultRow.Add(oChildrow);

                            Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                            ResultMaster.Add("responseData", lstResultRow);
                            ResultMaster.Add("Status", "success");
                            ResultRow.Add(ResultMaster);
                            sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                            sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or Business PartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion

        #region BP Statistics
        /// <summary>
        /// Returns monthly order totals for the posted year as MonthName and OrderAmount pairs.
        /// </summary>
        public string Get_BP_Statictics(string requestData)
        {
            string sReturnJsonString = "";
            var oJavaScriptSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> ResultRow = new List<Dictionary<string, object>>(), lstResultRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> oChildrow = null;
            try
            {
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = dsRequest.Tables[0];
                    if (!dtRequest.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!dtRequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtRequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtRequest.Columns.Contains("iYear")) throw new Exception("Year Missing");
                    if (!dtRequest.Columns.Contains("iMonth")) throw new Exception("Month Missing");

                    string businessPartnerId = Convert.ToString(dtRequest.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    // iYear and iMonth must both be numeric; only the year is passed on below.
                    int year = Convert.ToInt32(dtRequest.Rows[0]["iYear"]);
                    int month = Convert.ToInt32(dtRequest.Rows[0]["iMonth"]);

                    string[] spParameters = { "@BusinessPartnerId" };
                    object[] objParameters = { businessPartnerId };

                    List<SqlParameter> objSqlParameters = new List<SqlParameter>();
                    objSqlParameters = SqlHelper.Set_SQL_Parameters(spParameters, objParameters);

                    object oBZInfo = SqlHelper.ExecuteScalar(this.connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", objSqlParameters.ToArray());
                    if (oBZInfo != null)
                    {
                        string[] sLoginInfo = Convert.ToString(oBZInfo).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(sLoginInfo[0], sLoginInfo[1]);
                        if (newSessionId == sessionId)
                        {
                            string[] spStatParameters = { "@BusinessPartnerId", "@Year" };
                            object[] objStatParameters = { businessPartnerId, year };

                            objSqlParameters = new List<SqlParameter>();
                            objSqlParameters = SqlHelper.Set_SQL_Parameters(spStatParameters, objStatParameters);

                            // Two named parameters: the partner id as text and the year as Int32.
                            DataSet dsResult = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, "Get_BP_Statictics", objSqlParameters.ToArray());
                            // Fewer than twelve tables, or an empty first table, gives the generic
                            // administrator message.
                            if (dsResult != null && dsResult.Tables.Count >= 12)
                            {
                                if (dsResult.Tables[0].Rows.Count > 0)
                                {
                                    // The first row of each of the first twelve tables supplies
                                    // one month. An empty table is skipped, so if table 4 has no
                                    // row the reply has eleven entries instead of a zero for that
                                    // month.
                                    for (int i = 0; i < 12; i++)
                                    {
                                        if (dsResult.Tables[i].Rows.Count > 0)
                                        {
                                            DataRow dr = dsResult.Tables[i].Rows[0];
                                            string monthName = dr["MonthName"].ToString();
                                            string totalAmount = dr["TotalAmount"].ToString().Trim();

                                            oChildrow = new Dictionary<string, object>();
                                            oChildrow.Add("MonthName", monthName);
                                            // A blank TotalAmount is sent as "0", while non-blank
                                            // text is sent trimmed as given.
                                            oChildrow.Add("OrderAmount", totalAmount.Length > 0 ? totalAmount : "0");
                                            lstResultRow.Add(oChildrow);
                                        }
                                    }
                                    Dictionary<string, object> ResultMaster = new Dictionary<string, object>();
                                    ResultMaster.Add("responseData", lstResultRow);
                                    ResultMaster.Add("Status", "success");
                                    ResultRow.Add(ResultMaster);
                                    sReturnJsonString = oJavaScriptSerializer.Serialize(ResultRow);

                                    sReturnJsonString = sReturnJsonString.Replace(@"\u0026", "&");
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
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid SessionId or Business PartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception Ex)
            {
                oChildrow = new Dictionary<string, object>();
                oChildrow.Add("Status", "error");
                oChildrow.Add("StatusMsg", Ex.Message.ToString());
                lstResultRow.Add(oChildrow);
                sReturnJsonString = oJavaScriptSerializer.Serialize(lstResultRow);
            }
            return sReturnJsonString.Replace(@"u0026", "&");
        }
        #endregion
    }

}
