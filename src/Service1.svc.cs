/*
 * Handles the JSON-string service operations for employee login, first-time password setup,
 * password recovery by SMS, and the customer-type, product-category and brand lists. Each
 * operation parses requestData with Helper.convertJsonStringToDataSet and reads only the first row
 * of the first table. It checks that the required columns are present, calls stored procedures
 * through SqlHelper with the shared connString, and serializes a list of dictionaries with
 * JavaScriptSerializer. Login hands out a session id from Helper.Generate_N_Validate_Session. The
 * list operations rebuild that id from the employee's login record and require the client's
 * SessionId to match, so a client must log in first. Exceptions inside each operation are caught
 * and returned as a Status "error" entry carrying the exception text in StatusMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data;
using System.Security.Cryptography;
using System.Device.Location;
using System.Web.Configuration;
using System.Configuration;
using System.Security;
using System.Web;
using System.Web.Script.Serialization;
using System.Dynamic;
using static System.Net.Mime.MediaTypeNames;
namespace SynoLia
{
    public partial class Service1 : IService1
    {

        #region Login
        /// <summary>
        /// Authenticates an employee by code and password and returns the profile, session id,
        /// manager details and pending popup messages. The supplied password is encrypted and
        /// compared with the stored value. The Status flag is checked only after the password
        /// matches, so an inactive employee who gives a wrong password gets the password error.
        /// Every failure is raised as an exception so the single catch block builds the error
        /// reply.
        /// </summary>
        public string Validate_Employee_Login(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtrow;
            List<Dictionary<string, object>> routerd = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtrowd;
            // Manager fields start as "0" and empty text so the response always carries these
            // keys, even when the RM/ZM lookup returns no row.
            string rmid = "0";
            string rmname = "";
            string zmid = "0";
            string zmname = "";
            try
            {
                // If the parsed DataSet has no table, Tables[0] throws, and the catch returns that
                // exception's message as the error text.
                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];
                    // All three columns must exist in the request, although DeviceID is not read
                    // afterwards in this method.
                    if (!dtrequest.Columns.Contains("EmpCode")) throw new Exception("Employee Code Missing");
                    if (!dtrequest.Columns.Contains("Password")) throw new Exception("Password Missing");
                    if (!dtrequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string EmployeeCode = Convert.ToString(dtrequest.Rows[0]["EmpCode"]);
                    // Passwords are compared in encrypted form. The match holds only if
                    // CryptorEngine.Encrypt with useHashing true gives the same output for the
                    // same text as when the stored value was written.
                    string Password = CryptorEngine.Encrypt(Convert.ToString(dtrequest.Rows[0]["Password"]), true);
                    string[] ParamName = { "@EmployeeCode" };
                    object[] ParamValue = { EmployeeCode };

                    List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                    sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);

                    // This procedure's first row supplies every employee field read below,
                    // including Password, Status, EmployeeId, LoginId and HeadQuaterId.
                    DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Login_Authenticate_Employee_By_EmployeeCode", sparam.ToArray());
                    // A missing result set and an empty one both end in the same "does not exists"
                    // message, so a client cannot tell the two apart.
                    if (dsEmployee.Tables.Count > 0)
                    {
                        if (dsEmployee.Tables[0].Rows.Count > 0)
                        {
                            // Only the stored side is trimmed, and the string comparison is exact
                            // and case-sensitive, so a supplied password with trailing spaces
                            // encrypts to a different value and fails.
                            if (Convert.ToString(dsEmployee.Tables[0].Rows[0]["Password"]).Trim() == Password)
                            {
                                if (Convert.ToBoolean(dsEmployee.Tables[0].Rows[0]["Status"]))
                                {
                                    long iEmployeeId = Convert.ToInt64(dsEmployee.Tables[0].Rows[0]["EmployeeId"]);
                                    // The list operations later call the same helper with the two
                                    // values returned by
                                    // Login_Get_By_EmployeeId_4_App_Authentication and compare the
                                    // result with this id. Those values must therefore correspond
                                    // to this EmployeeId and LoginId pair for later requests to
                                    // pass.
                                    string sSessionID = Helper.Generate_N_Validate_Session(Convert.ToString(dsEmployee.Tables[0].Rows[0]["EmployeeId"]), Convert.ToString(dsEmployee.Tables[0].Rows[0]["LoginId"]));
                                    // Tables[0] is read without a count check, so the procedure
                                    // must return at least one result set, even an empty one, or
                                    // the whole login fails with an error.
                                    DataSet dsRMZM = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get_RMZM_Detail", iEmployeeId);
                                    if (dsRMZM.Tables[0].Rows.Count > 0)
                                    {
                                        rmid = Convert.ToString(dsRMZM.Tables[0].Rows[0]["RMEmployeeId"]).Trim();
                                        zmid = Convert.ToString(dsRMZM.Tables[0].Rows[0]["ZMEmployeeId"]).Trim();
                                        rmname = Convert.ToString(dsRMZM.Tables[0].Rows[0]["RMName"]).Trim();
                                        zmname = Convert.ToString(dsRMZM.Tables[0].Rows[0]["ZMName"]).Trim();
                                    }
                                    // Produces only a true or false flag; the response sends it as
                                    // 1 or 0 under the HeadQuaterId key, not the actual
                                    // headquarters id.
                                    bool bResult = Checking_Employee_HeadQuarter_Done(Convert.ToInt64(dsEmployee.Tables[0].Rows[0]["EmployeeId"]));
                                    // Convert.ToInt32 throws on DBNull, so an employee row without
                                    // HeadQuaterId turns the whole login into an error reply.
                                    int HqId = Convert.ToInt32(dsEmployee.Tables[0].Rows[0]["HeadQuaterId"]);
                                    string hqnames = Convert.ToString(SqlHelper.ExecuteScalar(connString, "Hqmaster_Get_By_HQNameCode", HqId));

                                    dtrow = new Dictionary<string, object>();
                                    dtrow.Add("Status", "success");

                                    dtrow.Add("EmployeeId", Convert.ToString(dsEmployee.Tables[0].Rows[0]["EmployeeId"]));
                                    dtrow.Add("EmployeeCode", Convert.ToString(dsEmployee.Tables[0].Rows[0]["EmployeeCode"]));
                                    // Convert.ToString maps DBNull to an empty string, so a
                                    // missing LastName yields the first name followed by a
                                    // trailing space.
                                    dtrow.Add("EmployeeName", Convert.ToString(dsEmployee.Tables[0].Rows[0]["FirstName"]) + " " + Convert.ToString(dsEmployee.Tables[0].Rows[0]["LastName"]));
                                    dtrow.Add("Designation", Convert.ToString(dsEmployee.Tables[0].Rows[0]["DesignationName"]));
                                    dtrow.Add("IsGPSEnable", Convert.ToString(dsEmployee.Tables[0].Rows[0]["isGPSEnable"]));
                                    // A stored file name becomes a full address under
                                    // sProfileDomainName plus "profile-photo/". A database null
                                    // gives an empty string rather than a bare folder path.
                                    dtrow.Add("ProfilePhoto", dsEmployee.Tables[0].Rows[0]["ProfilePhoto"] == DBNull.Value ? "" : sProfileDomainName + "profile-photo/" + Convert.ToString(dsEmployee.Tables[0].Rows[0]["ProfilePhoto"]));

                                    dtrow.Add("AssetPolicyAgree", Convert.ToString(dsEmployee.Tables[0].Rows[0]["AssetPolicyAgree"]));
                                    dtrow.Add("HeadQuaterId", bResult ? 1 : 0);
                                    // Comes straight from the "marketingWindow" appSetting; if
                                    // that key is absent the value is null and serializes as JSON
                                    // null.
                                    dtrow.Add("MeetingWindow", ConfigurationManager.AppSettings["marketingWindow"]);
                                    dtrow.Add("SessionId", sSessionID);
                                    dtrow.Add("HqName", hqnames);
                                    dtrow.Add("RMEmployeeId", rmid);
                                    // The key is "RNName" while its value is the RM name; clients
                                    // read this exact key, so renaming it changes the response
                                    // contract.
                                    dtrow.Add("RNName", rmname);
                                    dtrow.Add("ZMEmployeeId", zmid);
                                    dtrow.Add("ZMName", zmname);

                                    // As with the RM/ZM lookup, Tables[0] is read without checking
                                    // that a result set exists.
                                    DataSet dsPopUp = SqlHelper.ExecuteDataset(connString, "Popup_Message_Show_By_EmployeeId", iEmployeeId);
                                    if (dsPopUp.Tables[0].Rows.Count > 0)
                                    {
                                        foreach (DataRow dr in dsPopUp.Tables[0].Rows)
                                        {
                                            dtrowd = new Dictionary<string, object>();

                                            dtrowd.Add("MessageId", dr["MessageId"].ToString());
                                            dtrowd.Add("Description", dr["Description"].ToString());
                                            routerd.Add(dtrowd);
                                        }
                                    }
                                    // Always added, so PopMessageDetails is an empty array when
                                    // the employee has no messages.
                                    dtrow.Add("PopMessageDetails", routerd);

                                    // Every path through the method leaves exactly one dictionary
                                    // in router, so clients always receive a one-element JSON
                                    // array.
                                    router.Add(dtrow);
                                }
                                else
                                {
                                    throw new Exception("Employee Status is inactive. Kindly coordinate with Administrator.");
                                }
                            }
                            else
                            {
                                throw new Exception("Invalid Employee Code or Password.");
                            }
                        }
                        else
                        {
                            throw new Exception("Employee Code does not exists");
                        }
                    }
                    else
                    {
                        throw new Exception("Employee Code does not exists");
                    }
                }
                else
                {
                    // An empty first table produces an error whose StatusMsg echoes the raw
                    // request text back to the caller.
                    dtrow = new Dictionary<string, object>();
                    dtrow.Add("Status", "error");
                    dtrow.Add("StatusMsg", requestData);
                    router.Add(dtrow);
                }
            }
            catch (Exception ex)
            {
                // Catches both validation exceptions thrown above and failures from parsing, the
                // database or conversions, and turns each into the same error shape.
                dtrow = new Dictionary<string, object>();
                dtrow.Add("Status", "error");
                dtrow.Add("StatusMsg", ex.Message.ToString());
                router.Add(dtrow);
            }
            sReturn = js.Serialize(router);
            return sReturn;
        }

        /// <summary>
        /// Returns true only when the first row of the lookup has an HQLocationId greater than
        /// zero. No result set, no row, or zero gives false. A DBNull HQLocationId makes
        /// Convert.ToInt64 throw to the caller, which in Validate_Employee_Login becomes an error
        /// reply.
        /// </summary>
        public bool Checking_Employee_HeadQuarter_Done(long EmployeeId)
        {
            bool bReturn = false;
            DataSet dsHQCheck = SqlHelper.ExecuteDataset(connString, "SetHQLocation_Get_4_EmployeeId", EmployeeId);
            if (dsHQCheck.Tables.Count > 0)
            {
                if (dsHQCheck.Tables[0].Rows.Count > 0)
                {
                    if (Convert.ToInt64(dsHQCheck.Tables[0].Rows[0]["HQLocationId"]) > 0) bReturn = true;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Reports whether an active employee still has to create a first password, without asking
        /// for one. It uses the same authentication procedure as login, but reads only Status and
        /// IsFirstTimeLogin.
        /// </summary>
        public string ValidateLogin_Check_Employee_FirstTime_Login(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtrow;
            try
            {
                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];
                    if (!dtrequest.Columns.Contains("EmpCode")) throw new Exception("Employee Code Missing");
                    if (!dtrequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string EmployeeCode = Convert.ToString(dtrequest.Rows[0]["EmpCode"]);
                    string[] ParamName = { "@EmployeeCode" };
                    object[] ParamValue = { EmployeeCode };

                    List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                    sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);

                    DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Login_Authenticate_Employee_By_EmployeeCode", sparam.ToArray());
                    if (dsEmployee.Tables.Count > 0)
                    {
                        if (dsEmployee.Tables[0].Rows.Count > 0)
                        {
                            if (Convert.ToBoolean(dsEmployee.Tables[0].Rows[0]["Status"]))
                            {
                                dtrow = new Dictionary<string, object>();
                                dtrow.Add("Status", "success");
                                // Sent as a JSON boolean (true or false) rather than text, unlike
                                // most other fields in these replies.
                                dtrow.Add("FirstTimeLogin", Convert.ToBoolean(dsEmployee.Tables[0].Rows[0]["IsFirstTimeLogin"]));
                                router.Add(dtrow);
                            }
                            else
                            {
                                throw new Exception("Employee Status is inactive. Kindly coordinate with Administrator.");
                            }
                        }
                        else
                        {
                            throw new Exception("Employee Code does not exists");
                        }
                    }
                    else
                    {
                        throw new Exception("Employee Code does not exists");
                    }
                }
                else
                {
                    dtrow = new Dictionary<string, object>();
                    dtrow.Add("Status", "error");
                    dtrow.Add("StatusMsg", requestData);
                    router.Add(dtrow);
                }
            }
            catch (Exception ex)
            {
                dtrow = new Dictionary<string, object>();
                dtrow.Add("Status", "error");
                dtrow.Add("StatusMsg", ex.Message.ToString());
                router.Add(dtrow);
            }
            sReturn = js.Serialize(router);
            return sReturn;
        }

        /// <summary>
        /// Sets the initial password for an employee who has not yet created one. It first resolves
        /// the code to an id, then re-reads the employee row to confirm IsFirstTimeLogin. Only
        /// after both checks does it store the encrypted password. The plain password is not
        /// checked for length or content, so an empty value is accepted and stored in encrypted
        /// form.
        /// </summary>
        public string Create_Password_For_FirstTime(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtrow;
            try
            {
                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];

                    if (!dtrequest.Columns.Contains("EmpCode")) throw new Exception("Employee Code Missing");
                    if (!dtrequest.Columns.Contains("Password")) throw new Exception("Password Field is Missing");

                    string EmployeeCode = Convert.ToString(dtrequest.Rows[0]["EmpCode"]);
                    string Password = Convert.ToString(dtrequest.Rows[0]["Password"]);

                    // Only used to confirm that the code exists and to supply the id for the
                    // update below.
                    object oEmpid = SqlHelper.ExecuteScalar(connString, "Login_Get_EmployeeId_By_EmployeeCode", EmployeeCode);

                    // Convert.ToInt64 of a null reference also gives 0, so both DBNull and null
                    // results end in the "does not exists" branch.
                    long iEmployeeId = oEmpid == DBNull.Value ? 0 : Convert.ToInt64(oEmpid);
                    if (iEmployeeId > 0)
                    {
                        string[] CheckParamName = { "@EmployeeCode" };
                        object[] CheckParamValue = { EmployeeCode };
                        List<System.Data.SqlClient.SqlParameter> checkparam = SqlHelper.Set_SQL_Parameters(CheckParamName, CheckParamValue);
                        DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Login_Authenticate_Employee_By_EmployeeCode", checkparam.ToArray());
                        // The short-circuit order avoids indexing an absent table or row. When
                        // either is missing the flag is false and the caller gets the "already
                        // been created" message.
                        bool bFirstTimeLogin = dsEmployee.Tables.Count > 0 && dsEmployee.Tables[0].Rows.Count > 0 && Convert.ToBoolean(dsEmployee.Tables[0].Rows[0]["IsFirstTimeLogin"]);
                        if (!bFirstTimeLogin) throw new Exception("Password has already been created for this Employee Code");

                        // Uses the same Encrypt call and useHashing flag as
                        // Validate_Employee_Login, so a password stored here matches on the next
                        // login.
                        Password = CryptorEngine.Encrypt(Password, true);
                        string[] ParamName = { "@EmployeeId", "@Password"};
                        object[] ParamValue = { iEmployeeId, Password };

                        List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                        sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);
                        // The row count is not inspected; success is reported whenever the
                        // procedure runs without throwing.
                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Login_Create_Password_4_First_Time", sparam.ToArray());

                        dtrow = new Dictionary<string, object>();
                        dtrow.Add("Status", "success");
                        dtrow.Add("StatusMsg", "Password has been successfully created");
                        router.Add(dtrow);
                    }
                    else
                    {
                        throw new Exception("Invalid Employee Code or Employee Code does not exists");
                    }
                }
                else
                {
                    dtrow = new Dictionary<string, object>();
                    dtrow.Add("Status", "error");
                    dtrow.Add("StatusMsg", requestData);
                    router.Add(dtrow);
                }
            }
            catch (Exception ex)
            {
                dtrow = new Dictionary<string, object>();
                dtrow.Add("Status", "error");
                dtrow.Add("StatusMsg", ex.Message.ToString());
                router.Add(dtrow);
            }
            sReturn = js.Serialize(router);
            return sReturn;
        }

        /// <summary>
        /// Looks up an employee by code, decrypts the stored password and passes the name and
        /// password as query values to Helper.Call_SMS_URL, addressed to the stored contact number.
        /// No email is sent by this method.
        /// </summary>
        public string ForgotPassword_By_Employee_Send_Email(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtrow;
            try
            {
                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];
                    if (!dtrequest.Columns.Contains("EmpCode")) throw new Exception("Employee Code Missing");
                    if (!dtrequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    string EmployeeCode = Convert.ToString(dtrequest.Rows[0]["EmpCode"]);
                    string[] ParamName = { "@EmployeeCode" };
                    object[] ParamValue = { EmployeeCode };
                    
                    List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                    sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);

                    // Uses a different procedure from login; its first row must provide
                    // EmployeeId, EmployeeName, loginId, Password and ContactNo, because each is
                    // read below.
                    DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get_EmployeeId_By_EmployeeCode", sparam.ToArray());
                    if (dsEmployee.Tables.Count > 0)
                    {
                        if (dsEmployee.Tables[0].Rows.Count > 0)
                        {
                            long employeeId = Convert.ToInt64(dsEmployee.Tables[0].Rows[0]["EmployeeId"]);
                            string employeeName = Convert.ToString(dsEmployee.Tables[0].Rows[0]["EmployeeName"]);
                            long loginid = Convert.ToInt64(dsEmployee.Tables[0].Rows[0]["loginId"]);
                            string password = dsEmployee.Tables[0].Rows[0]["Password"].ToString();
                            string mobno = dsEmployee.Tables[0].Rows[0]["ContactNo"].ToString();
                            // Decrypts with useHashing true, matching the flag used when the
                            // password was encrypted at creation and checked at login.
                            string sPassword = CryptorEngine.Decrypt(password, true);
                            // The request's outcome is not examined here, so the success message
                            // is returned whenever Call_SMS_URL returns without throwing.
                            Helper.Call_SMS_URL("https://2factor.in/API/R1/?module=TRANS_SMS&apikey=<SMS_API_KEY>&to=" + mobno + "&from=KNHKON&templatename=GALDEMEX&var1=" + employeeName + "&var2=" + sPassword + "");

                            dtrow = new Dictionary<string, object>();
                            dtrow.Add("Status", "success");
                            dtrow.Add("StatusMsg", "Your Password has been sent to you registered mobile no. Kindly reset your password.");
                            router.Add(dtrow);
                        }
                        else
                        {
                            throw new Exception("Employee Code does not exists");
                        }
                    }
                    else
                    {
                        throw new Exception("Employee Code does not exists");
                    }
                }
                else
                {
                    dtrow = new Dictionary<string, object>();
                    dtrow.Add("Status", "error");
                    dtrow.Add("StatusMsg", requestData);
                    router.Add(dtrow);
                }
            }
            catch (Exception ex)
            {
                dtrow = new Dictionary<string, object>();
                dtrow.Add("Status", "error");
                dtrow.Add("StatusMsg", ex.Message.ToString());
                router.Add(dtrow);
            }
            sReturn = js.Serialize(router);
            return sReturn;
        }

        /// <summary>
        /// Retailer counterpart of the employee recovery. It looks the retailer up by the "Code"
        /// column through RE_Get_By_RECode and sends BusinessName and the decrypted password to the
        /// stored ContactNo through Helper.Call_SMS_URL. Unlike the employee operations it does not
        /// require a DeviceID column.
        /// </summary>
        public string ForgotPassword_By_Retailer_Send_Email(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtrow;
            try
            {
                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];
                    if (!dtrequest.Columns.Contains("Code")) throw new Exception("Retailer Code Missing");
                    string RetailerCode = Convert.ToString(dtrequest.Rows[0]["Code"]);
                    string[] ParamName = { "@RECode" };
                    object[] ParamValue = { RetailerCode };

                    List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                    sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);

                    DataSet dsRetailer = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "RE_Get_By_RECode", sparam.ToArray());
                    if (dsRetailer.Tables.Count > 0)
                    {
                        if (dsRetailer.Tables[0].Rows.Count > 0)
                        {
                            // BusinessPartnerId, BusinessName, Password and ContactNo must all be
                            // present in the retailer row, since each is read and converted here.
                            long employeeId = Convert.ToInt64(dsRetailer.Tables[0].Rows[0]["BusinessPartnerId"]);
                            string employeeName = Convert.ToString(dsRetailer.Tables[0].Rows[0]["BusinessName"]);
                            long loginid = Convert.ToInt64(dsRetailer.Tables[0].Rows[0]["BusinessPartnerId"]);
                            string password = dsRetailer.Tables[0].Rows[0]["Password"].ToString();
                            string mobno = dsRetailer.Tables[0].Rows[0]["ContactNo"].ToString();
                            // Relies on retailer passwords having been stored with the same
                            // CryptorEngine settings (useHashing true) as employee ones.
                            string sPassword = CryptorEngine.Decrypt(password, true);
                            Helper.Call_SMS_URL("https://2factor.in/API/R1/?module=TRANS_SMS&apikey=<SMS_API_KEY>&to=" + mobno + "&from=KNHKON&templatename=GALDEMEX&var1=" + employeeName + "&var2=" + sPassword + "");

                            dtrow = new Dictionary<string, object>();
                            dtrow.Add("Status", "success");
                            dtrow.Add("StatusMsg", "Your Password has been sent to you registered mobile no. Kindly reset your password.");
                            router.Add(dtrow);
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
                    dtrow = new Dictionary<string, object>();
                    dtrow.Add("Status", "error");
                    dtrow.Add("StatusMsg", requestData);
                    router.Add(dtrow);
                }
            }
            catch (Exception ex)
            {
                dtrow = new Dictionary<string, object>();
                dtrow.Add("Status", "error");
                dtrow.Add("StatusMsg", ex.Message.ToString());
                router.Add(dtrow);
            }
            sReturn = js.Serialize(router);
            return sReturn;
        }
        /// <summary>
        /// Turns base64 Triple DES ciphertext back into UTF-8 text, using the "SKey" appSetting as
        /// key material. With useHashing the key is the 16-byte MD5 hash of that setting. Without
        /// it, the setting's raw UTF-8 bytes are used and must form a key length Triple DES accepts
        /// (16 or 24 bytes). Otherwise assigning tdes.Key throws.
        /// </summary>
        public string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            // Convert.FromBase64String throws FormatException on text that is not valid base64,
            // before any key handling.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            // AppSettingsReader.GetValue throws InvalidOperationException when "SKey" is missing
            // from the configuration.
            AppSettingsReader settingsReader = new AppSettingsReader();
            //Get your key from config file to open the lock!
            string key = (string)settingsReader.GetValue("SKey", typeof(String));

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                // Clear releases the hash provider once the key bytes have been computed.
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            // ECB mode takes no IV, so the key alone decides the result. Each 8-byte block
            // decrypts on its own.
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // The whole buffer is processed in one final block. A wrong key or a corrupted input
            // makes PKCS7 padding removal fail with a CryptographicException, which reaches the
            // caller.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return UTF8Encoding.UTF8.GetString(resultArray);
        }

        #endregion
        /// <summary>
        /// Returns the active customer types to a logged-in employee. The request's EmployeeId is
        /// used to fetch a login record, a session id is regenerated from it and compared with the
        /// client's SessionId, and only on a match are the rows read.
        /// </summary>
        public string Master_CustomerType(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> dtrow = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtritems;
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            try
            {

                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];
                    if (!dtrequest.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtrequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    // DataColumnCollection.Contains and the DataRow name indexer both match
                    // without regard to case, so checking "SessionID" and reading "SessionId"
                    // address the same column.
                    if (!dtrequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string sEmpId = Convert.ToString(dtrequest.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dtrequest.Rows[0]["SessionId"]); // randam session Id for authentication

                    string[] ParamName = { "@EmployeeId" };
                    object[] ParamValue = { sEmpId };

                    List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                    sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);

                    // The scalar is expected to be text of two parts joined by '|'; for example
                    // "25|40" splits into "25" and "40", which are passed to the session helper in
                    // that order.
                    object oLoginID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sparam.ToArray());
                    // Only a null reference is rejected here. A DBNull result becomes an empty
                    // string whose split has one element, so Splitres[1] throws and the catch
                    // returns that index error instead of this message.
                    if (oLoginID != null)
                    {
                        string[] Splitres = Convert.ToString(oLoginID).Split('|');

                        string Sess = Helper.Generate_N_Validate_Session(Splitres[0], Splitres[1]);  // this function return session id

                        // Exact, case-sensitive comparison: any difference from the regenerated
                        // id, including surrounding spaces, rejects the request.
                        if (Sess == sSessionId)
                        {
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "CustomerTypeMaster_Get", 0);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)  // Note that there can be more than 1 Row. 
                                {
                                    // Inactive rows are skipped. If every row is inactive the
                                    // reply is still "success" with an empty responseData, because
                                    // "No Records Found." is raised only for an empty table.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        dtritems = new Dictionary<string, object>();
                                        // Only the three named columns are copied, by exact
                                        // case-sensitive name, so any other column the procedure
                                        // returns is left out of the reply.
                                        foreach (DataColumn dc in ds.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "CustomerTypeId")
                                                dtritems.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName")
                                                dtritems.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status")
                                                dtritems.Add(dc.ColumnName, dr[dc]);
                                        }
                                        dtrow.Add(dtritems);
                                    }
                                }
                                // Successful replies have the shape [{"responseData": [...],
                                // "Status": "success"}], unlike the login operations, which put
                                // their fields at the top level.
                                Dictionary<string, object> clsRoot = new Dictionary<string, object>();
                                clsRoot.Add("responseData", dtrow);
                                clsRoot.Add("Status", "success");
                                router.Add(clsRoot);
                                sReturn = js.Serialize(router);
                                sReturn = sReturn.Replace(@"\u0026", "&");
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
                    // An empty request table raises an exception whose message is the raw request
                    // text, so StatusMsg echoes what was sent.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error entry is added to dtrow, the item list, rather than to router, so
                // errors serialize as [{"Status": "error", "StatusMsg": ...}] with no responseData
                // wrapper. If a conversion fails partway through the row loop, items already added
                // come before the error entry in that array.
                Dictionary<string, object> dtrow1 = new Dictionary<string, object>();
                dtrow1.Add("Status", "error");
                dtrow1.Add("StatusMsg", ex.Message.ToString());
                dtrow.Add(dtrow1);
                sReturn = js.Serialize(dtrow);
            }
            return sReturn;
        }

        #region Master_Category
        /// <summary>
        /// Same session check and reply shape as Master_CustomerType, but it lists active product
        /// categories from ProductCategory_Get, copying CategoryId, CategoryName and Status.
        /// </summary>
        public string Master_Category(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> dtrow = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtritems;
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];

                    if (!dtrequest.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtrequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtrequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string sEmpId = Convert.ToString(dtrequest.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dtrequest.Rows[0]["SessionId"]); // randam session Id for authentication

                    string[] ParamName = { "@EmployeeId" };
                    object[] ParamValue = { sEmpId };

                    List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                    sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);

                    // Same two-part login record as in Master_CustomerType; a value without '|'
                    // makes Splitres[1] throw, and the caller receives that error.
                    object oLoginID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sparam.ToArray());
                    if (oLoginID != null)
                    {
                        string[] Splitres = Convert.ToString(oLoginID).Split('|');

                        string Sess = Helper.Generate_N_Validate_Session(Splitres[0], Splitres[1]);  // this function return session id

                        if (Sess == sSessionId)
                        {
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductCategory_Get", 0);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)  // Note that there can be more than 1 Row. 
                                {
                                    // Inactive categories are dropped, so an all-inactive table
                                    // still returns "success" with an empty responseData list.
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        dtritems = new Dictionary<string, object>();
                                        foreach (DataColumn dc in ds.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "CategoryId")
                                                dtritems.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "CategoryName")
                                                dtritems.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "Status")
                                                dtritems.Add(dc.ColumnName, dr[dc]);
                                        }
                                        dtrow.Add(dtritems);
                                    }
                                }
                                Dictionary<string, object> clsRoot = new Dictionary<string, object>();
                                clsRoot.Add("responseData", dtrow);
                                clsRoot.Add("Status", "success");
                                router.Add(clsRoot);
                                sReturn = js.Serialize(router);
                                sReturn = sReturn.Replace(@"\u0026", "&");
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
                // As in Master_CustomerType, the error entry joins the item list, and that list
                // alone is serialized.
                Dictionary<string, object> dtrow1 = new Dictionary<string, object>();
                dtrow1.Add("Status", "error");
                dtrow1.Add("StatusMsg", ex.Message.ToString());
                dtrow.Add(dtrow1);
                sReturn = js.Serialize(dtrow);
            }
            return sReturn.Replace("u0026","&");
        }
        #endregion
        #region Master_Brand
        /// <summary>
        /// Lists active brands for a logged-in employee, filtered by category and subcategory.
        /// Unlike the other list operations, it builds each item from a fixed set of columns. The
        /// session is validated before the filter values are converted to numbers.
        /// </summary>
        public string Master_Brand(string requestData)
        {
            string sReturn = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> dtrow = new List<Dictionary<string, object>>();
            Dictionary<string, object> dtritems;
            List<Dictionary<string, object>> router = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsQry = Helper.convertJsonStringToDataSet(requestData);
                if (dsQry.Tables[0].Rows.Count > 0)
                {
                    DataTable dtrequest = dsQry.Tables[0];

                    if (!dtrequest.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtrequest.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtrequest.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    if (!dtrequest.Columns.Contains("CategoryId")) throw new Exception("CategoryId Missing");
                    // Both filter columns must be present in the request, though each may hold an
                    // empty value.
                    if (!dtrequest.Columns.Contains("SubCategoryId")) throw new Exception("SubCategoryId Missing");

                    string sEmpId = Convert.ToString(dtrequest.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dtrequest.Rows[0]["SessionId"]); // randam session Id for authentication

                    string sCategoryId = Convert.ToString(dtrequest.Rows[0]["CategoryId"]);
                    string subCategoryId = Convert.ToString(dtrequest.Rows[0]["SubCategoryId"]);


                    string[] ParamName = { "@EmployeeId" };
                    object[] ParamValue = { sEmpId };

                    List<System.Data.SqlClient.SqlParameter> sparam = new List<System.Data.SqlClient.SqlParameter>();
                    sparam = SqlHelper.Set_SQL_Parameters(ParamName, ParamValue);

                    object oLoginID = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sparam.ToArray());
                    if (oLoginID != null)
                    {
                        string[] Splitres = Convert.ToString(oLoginID).Split('|');

                        string Sess = Helper.Generate_N_Validate_Session(Splitres[0], Splitres[1]);  // this function return session id

                        if (Sess == sSessionId)
                        {
                            // Only an exact empty string maps to 0. For example CategoryId "3"
                            // with SubCategoryId "" passes 3 and 0 to the procedure. Any other
                            // non-numeric text makes Convert.ToInt64 throw FormatException, which
                            // the catch returns as an error.
                            long iCategoryId = sCategoryId == "" ? 0 : Convert.ToInt64(sCategoryId);
                            long iSubCategoryId = subCategoryId == "" ? 0 : Convert.ToInt64(subCategoryId);
                            // The two ids are passed positionally, so their order must match the
                            // procedure's parameter order.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductBrand_Get_Filter_by_Category_SubCategory_Koffice", iCategoryId, iSubCategoryId);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)  // Note that there can be more than 1 Row. 
                                {
                                    if (Convert.ToBoolean(dr["Status"]))
                                    {
                                        dtritems = new Dictionary<string, object>();
                                        // Columns are read by fixed name, so the procedure's
                                        // result must include every column listed here. A missing
                                        // one makes the row indexer throw and the request fails.
                                        dtritems.Add("ProductBrandId", dr["ProductBrandId"]);
                                        dtritems.Add("BrandName", Convert.ToString(dr["BrandName"]));
                                        dtritems.Add("Status", dr["Status"]);
                                        // Category and subcategory values are passed as the raw
                                        // database objects rather than converted to strings, so
                                        // their JSON types follow the column types.
                                        dtritems.Add("CategoryId", (dr["CategoryId"]));
                                        dtritems.Add("SubCategoryId", (dr["SubCategoryId"]));
                                        dtritems.Add("CategoryName", dr["CategoryName"]);
                                        dtritems.Add("SubCategoryName", dr["SubCategoryName"]);
                                        dtrow.Add(dtritems);
                                    }
                                }
                                // Reply shape matches the other list operations: one object
                                // holding responseData and Status "success".
                                Dictionary<string, object> clsRoot = new Dictionary<string, object>();
                                clsRoot.Add("responseData", dtrow);
                                clsRoot.Add("Status", "success");
                                router.Add(clsRoot);
                                sReturn = js.Serialize(router);
                                sReturn = sReturn.Replace(@"\u0026", "&");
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
                // Error replies again contain only the item list with the error entry added,
                // without a responseData wrapper.
                Dictionary<string, object> dtrow1 = new Dictionary<string, object>();
                dtrow1.Add("Status", "error");
                dtrow1.Add("StatusMsg", ex.Message.ToString());
                dtrow.Add(dtrow1);
                sReturn = js.Serialize(dtrow);
            }
            return sReturn.Replace("u0026", "&");
        }
        #endregion
    }

}
