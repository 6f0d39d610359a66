/*
 * Implements employee-facing service operations that each take a JSON request string and return a
 * JSON string: changing a password, reading profile, device and policy-agreement data, recording
 * policy acceptance with an email and notification, and listing an employee's direct reports.
 * Every operation follows the same path: Helper.convertJsonStringToDataSet turns the request into
 * a table, and the first row supplies the inputs. A session check against the value stored for the
 * employee must pass before any other stored procedure runs. Database work goes through SqlHelper
 * with the class's shared connString. Exceptions, including the validation failures thrown on
 * purpose, are caught at the end of each operation and returned as an array holding Status "error"
 * and the message, so callers must read Status rather than expect a fault. IsUnderEmployee backs
 * the manager-scoped listing by walking the reporting chain upward.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Configuration;
using System.Web.Script.Serialization;
using System.Net.Mail;


namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region Employee_Change_Password
        /// <summary>
        /// Changes an employee's password after checking the session and the old password, and
        /// returns a one-element JSON array holding Status and StatusMsg. The steps run in a fixed
        /// order: required columns, session lookup by EmployeeId, session match, old-password
        /// match, and then the update. The old password is checked against the record found by
        /// EmpCode, while the update is keyed by EmployeeId.
        /// </summary>
        public String Employee_Change_Password(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResDict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> lstFinalResDict = new List<Dictionary<string, object>>();
            Dictionary<string, object> finalResDict = new Dictionary<string, object>();
            try
            {
                // Only the first table and its first row are read, so any further rows in the
                // request are ignored. An empty first table falls through to the outer else
                // branch.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = ds.Tables[0];
                    // Each check throws with a message naming the field, so the caller learns
                    // about the first missing column in this order. DataColumnCollection lookups
                    // ignore case, so checking "SessionID" also accepts the "SessionId" column
                    // that is read below.
                    if (!dtRequestData.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtRequestData.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequestData.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dtRequestData.Columns.Contains("OldPassword"))
                        throw new Exception("OldPassword Missing");
                    if (!dtRequestData.Columns.Contains("NewPassword"))
                        throw new Exception("NewPassword Missing");
                    if (!dtRequestData.Columns.Contains("EmpCode"))
                        throw new Exception("EmpCode Missing");

                    // Convert.ToString turns DBNull into an empty string, so a null field becomes
                    // "" here instead of failing.
                    string strEmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string strOldPassword = Convert.ToString(dtRequestData.Rows[0]["OldPassword"]);
                    string strNewPassword = Convert.ToString(dtRequestData.Rows[0]["NewPassword"]);
                    string strEmpCode = Convert.ToString(dtRequestData.Rows[0]["EmpCode"]);
                    string strSessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { strEmployeeId };
                    List<System.Data.SqlClient.SqlParameter> paramsList = new List<System.Data.SqlClient.SqlParameter>();
                    paramsList = SqlHelper.Set_SQL_Parameters(parmName, parmValue);
                    // Fetches the stored session material for the employee. ExecuteScalar yields
                    // null when the procedure returns no row, and that case is reported as an
                    // invalid SessionId or EmployeeId.
                    object DBSessionId = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramsList.ToArray());
                    if (DBSessionId != null)
                    {
                        // The stored value is expected to hold two parts separated by '|'. Both
                        // parts go to Generate_N_Validate_Session, whose result is the session
                        // string the client must present. A value without '|' makes split[1]
                        // throw, and the catch returns that exception's message.
                        string[] split = Convert.ToString(DBSessionId).Split('|');
                        // The comparison that follows is an exact, case-sensitive string match
                        // against the SessionId sent in the request.
                        string currentSession = Helper.Generate_N_Validate_Session(split[0], split[1]);
                        //Validate Session
                        if (currentSession == strSessionId)
                        {
                            // Both passwords are encrypted before use because the stored Password
                            // column is compared in encrypted form. The old password can only
                            // match if Encrypt returns the same text for the same input each time,
                            // and the new password is saved in that same form.
                            strOldPassword = CryptorEngine.Encrypt(strOldPassword, true);
                            strNewPassword = CryptorEngine.Encrypt(strNewPassword, true);

                            //Validate Old Password
                            string[] strb = { "@EmployeeCode" };
                            object[] objb = { strEmpCode };
                            paramsList = new List<System.Data.SqlClient.SqlParameter>();
                            paramsList = SqlHelper.Set_SQL_Parameters(strb, objb);
                            // The employee record is fetched by EmpCode. No row means the code is
                            // unknown, and the request fails before anything is written.
                            DataSet dsb = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Login_Authenticate_Employee_By_EmployeeCode", paramsList.ToArray());
                            if (dsb.Tables[0].Rows.Count > 0)
                            {

                                // Both sides are trimmed, so trailing padding in the stored column
                                // or in the encrypted text does not break an otherwise equal
                                // match.
                                if (Convert.ToString(dsb.Tables[0].Rows[0]["Password"]).Trim()==strOldPassword.Trim())
                                {
                                    string[] strc = { "@EmployeeId", "@Password" };
                                    object[] objc = { strEmployeeId, strNewPassword };
                                    paramsList = new List<System.Data.SqlClient.SqlParameter>();
                                    paramsList = SqlHelper.Set_SQL_Parameters(strc, objc);
                                    
                                    // The update is the last step, so any earlier failure leaves
                                    // the stored password unchanged. The success reply is built
                                    // only after ExecuteNonQuery returns without throwing.
                                    SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Login_ChangePassword", paramsList.ToArray());
                                    dict = new Dictionary<string, object>();
                                    dict.Add("Status", "success");
                                    dict.Add("StatusMsg", "Your Password has been successfully Changed");
                                    lstResDict.Add(dict);
                                    responseData = jss.Serialize(lstResDict);
                                }
                                else
                                {
                                    throw new Exception("Old Password does not match.");
                                }
                            }
                            else
                            {
                                throw new Exception("Employee Code does not exists");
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
                    // When the request has no rows, the whole request string becomes the exception
                    // message, so the caller sees its own input echoed back in StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every failure path ends here. The exception message becomes StatusMsg in a
                // one-element array, which has the same shape as the success reply, so callers
                // tell the two outcomes apart only by Status.
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstResDict.Add(dict);
                responseData = jss.Serialize(lstResDict);
            }
            return responseData;
        }
        #endregion

        #region Employee_Asset_Policy
        /// <summary>
        /// Returns the employee's profile fields, assigned devices and policy-agreement flag after
        /// a session check. On success the result is an array with one object that holds
        /// responseData, Status and PolicyAgreement. responseData mixes profile objects and device
        /// objects in one list, and they can be told apart only by their keys.
        /// </summary>
        public String Employee_Asset_Policy(string requestData)
        {

            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResDict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> lstFinalResDict = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> finalResDict;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = ds.Tables[0];
                    // Only EmployeeId is checked up front. SessionId is read without a check, so
                    // if that column is absent the indexer throws and the catch reports the
                    // exception message.
                    if (!dtRequestData.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    string strEmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { strEmployeeId };
                    List<System.Data.SqlClient.SqlParameter> paramsList = new List<System.Data.SqlClient.SqlParameter>();
                    // This single @EmployeeId parameter list is reused for the session lookup and
                    // for both of the data calls that follow.
                    paramsList = SqlHelper.Set_SQL_Parameters(parmName, parmValue);
                    object DBSessionId = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramsList.ToArray());

                    if (DBSessionId != null)
                    {
                        string[] split = Convert.ToString(DBSessionId).Split('|');
                        // This is the same session rule as in the password change: the stored
                        // value must split on '|', and the generated string must equal SessionId
                        // exactly.
                        string currentSession = Helper.Generate_N_Validate_Session(split[0], split[1]);
                        //Validate Session
                        if (currentSession == strSessionId)
                        {
                            //Employee Master
                            
                            DataSet ds0 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get", paramsList.ToArray());
                            // If the employee call yields no DataSet or no tables, this block is
                            // skipped. The method then returns the initial empty string, with
                            // neither Status nor responseData.
                            if (ds0 != null && ds0.Tables.Count > 0)
                            {
                                if (ds0.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr0 in ds0.Tables[0].Rows)
                                    {
                                        dict = new Dictionary<string, object>();
                                        foreach (DataColumn dc0 in ds0.Tables[0].Columns)
                                        {
                                            // Only these profile columns are copied, with DBNull
                                            // replaced by "". Any other columns returned by the
                                            // procedure are dropped.
                                            if (dc0.ColumnName == "FirstName" || dc0.ColumnName == "LastName" || dc0.ColumnName == "EmployeeCode"
                                                || dc0.ColumnName == "OfficialEmailId" || dc0.ColumnName == "DesignationName" || dc0.ColumnName == "DepartmentName")
                                            {
                                                dict.Add(dc0.ColumnName, dr0[dc0] == DBNull.Value ? "" : dr0[dc0]);
                                            }
                                            else if (dc0.ColumnName == "HqName")
                                            {
                                                // HqName and HQCode are joined with " - ". For
                                                // example, "North" and "N01" give "North - N01", and
                                                // two nulls give " - ". This branch fires on the
                                                // HqName column, so HQCode is read straight from the
                                                // row and must exist in the result.
                                                dict.Add("HQLocation", (dr0["HqName"] == DBNull.Value ? "" : dr0["HqName"]) + " - " + (dr0["HQCode"] == DBNull.Value ? "" : dr0["HQCode"]));
                                            }

                                        }
                                        // Each profile row becomes its own object in the shared
                                        // list, ahead of any device objects.
                                        lstResDict.Add(dict);
                                    }
                                }

                                // Devices are fetched with the same parameter list and appended
                                // after the profile objects in lstResDict.
                                DataSet ds1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "AssetDeviceMaster_Get_By_EmployeeId", paramsList.ToArray());
                                if (ds1.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in ds1.Tables[0].Rows)
                                    {
                                        dict = new Dictionary<string, object>();
                                        foreach (DataColumn dc in ds1.Tables[0].Columns)
                                        {
                                            // Only these device columns are kept, each with DBNull
                                            // mapped to "". Every matching row becomes a separate
                                            // object.
                                            if (dc.ColumnName == "DeviceName" || dc.ColumnName == "DeviceID" || dc.ColumnName == "SerialNo" || dc.ColumnName == "IMEINo"
                                                || dc.ColumnName == "MACID" || dc.ColumnName == "Model" || dc.ColumnName == "PartNo")
                                            {
                                                dict.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                            }
                                        }
                                        lstResDict.Add(dict);
                                    }
                                }

                                // The policy check uses the SqlHelper overload that takes a
                                // procedure name and raw values. Convert.ToInt16 turns a null
                                // scalar into 0, so PolicyAgreement is "0" when nothing comes
                                // back. A DBNull value would throw and be reported as an error.
                                int pa = Convert.ToInt16(SqlHelper.ExecuteScalar(connString, "Login_Employee_Policy_Check", new object[] { strEmployeeId }));

                                finalResDict = new Dictionary<string, object>();
                                finalResDict.Add("responseData", lstResDict);
                                finalResDict.Add("Status", "success");
                                finalResDict.Add("PolicyAgreement", pa.ToString());
                                lstFinalResDict.Add(finalResDict);
                                responseData = jss.Serialize(lstFinalResDict);
                                responseData = responseData.Replace(@"\u0026", "&");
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
                // lstResDict may already hold profile or device objects when a later step throws.
                // In that case the error object is appended after them instead of standing alone.
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstResDict.Add(dict);
                responseData = jss.Serialize(lstResDict);
            }
            return responseData;
        }
        #endregion

        #region Employee_Asset_Policy_Agreement_Commit
        /// <summary>
        /// Records that the employee accepted the asset policy, then emails an HTML copy of the
        /// policy with the employee's details and devices, and adds a notification. The agreement
        /// is stored before any email work, and send failures are discarded. A success reply
        /// therefore means the database update ran, not that the mail was delivered.
        /// </summary>
        public String Employee_Asset_Policy_Agreement_Commit(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResDict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> lstFinalResDict = new List<Dictionary<string, object>>();
            Dictionary<string, object> finalResDict;
            // dt collects the employee detail rows and dt1 collects the device rows. Both hold
            // HTML table rows that are placed into the mail body later.
            StringBuilder dt = new StringBuilder();
            StringBuilder dt1 = new StringBuilder();
            string location = "";
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = ds.Tables[0];
                    if (!dtRequestData.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    string strEmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { strEmployeeId };
                    List<System.Data.SqlClient.SqlParameter> paramsList = new List<System.Data.SqlClient.SqlParameter>();
                    paramsList = SqlHelper.Set_SQL_Parameters(parmName, parmValue);
                    object DBSessionId = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramsList.ToArray());

                    if (DBSessionId != null)
                    {
                        string[] split = Convert.ToString(DBSessionId).Split('|');
                        string currentSession = Helper.Generate_N_Validate_Session(split[0], split[1]);
                        //Validate Session
                        if (currentSession == strSessionId)
                        {
                            //Employee Master code
                            DataSet ds0 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get", paramsList.ToArray());
                            // Each employee row appends a block of label and value rows.
                            // Convert.ToString maps DBNull to an empty cell. For the name,
                            // FirstName and LastName are joined with two spaces, so "First" and
                            // "Last" give "First  Last".
                            if (ds0.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr0 in ds0.Tables[0].Rows)
                                {
                                    location = (dr0["HQName"] == DBNull.Value ? "" : dr0["HQName"]) + " - " + (dr0["HQCode"] == DBNull.Value ? "" : dr0["HQCode"]);

                                    dt.Append("<tr><td colspan=\"2\"><b>Employee / User Details</b></td></tr>");
                                    dt.Append("<tr><td>Emp Name</td><td>" + Convert.ToString(dr0["FirstName"] + "  "+ dr0["LastName"]) + "</td></tr>");
                                    dt.Append("<tr><td>Emp code</td><td>" + Convert.ToString(dr0["EmployeeCode"]) + "</td></tr>");
                                    dt.Append("<tr><td>Designation</td><td>" + Convert.ToString(dr0["DesignationName"]) + "</td></tr>");
                                    dt.Append("<tr><td>Department</td><td>" + Convert.ToString(dr0["DepartmentName"]) + "</td></tr>");
                                    dt.Append("<tr><td>Email Id</td><td>" + Convert.ToString(dr0["OfficialEmailId"]) + "</td></tr>");
                                    dt.Append("<tr><td>HQ Desc</td><td>" + Convert.ToString(dr0["HQName"]) + " - " + Convert.ToString(dr0["HQCode"]) + "</td></tr>");
                                }
                            }

                            // Device rows call ToString on each named column, so every listed
                            // column must be present in the result. DeviceName fills both the
                            // Asset Information row and the Asset Name row.
                            DataSet ds1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "AssetDeviceMaster_Get_By_EmployeeId", paramsList.ToArray());
                            if (ds1.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds1.Tables[0].Rows)
                                {
                                    dt1.Append("<tr><td>Asset Information</td><td>" + dr["DeviceName"].ToString() + "</td></tr>");
                                    dt1.Append("<tr><td>Asset Name</td><td>" + dr["DeviceName"].ToString() + "</td></tr>");
                                    dt1.Append("<tr><td>Device ID</td><td>" + dr["DeviceId"].ToString() + "</td></tr>");
                                    dt1.Append("<tr><td>Serial No</td><td>" + dr["SerialNo"].ToString() + "</td></tr>");
                                    dt1.Append("<tr><td>IMEI No</td><td>" + dr["IMEINO"].ToString() + "</td></tr>");
                                    dt1.Append("<tr><td>MAC ID</td><td>" + dr["MACID"].ToString() + "</td></tr>");
                                    dt1.Append("<tr><td>Model</td><td>" + dr["Model"].ToString() + "</td></tr>");
                                    dt1.Append("<tr><td>Part No</td><td>" + dr["PartNo"].ToString() + "</td></tr>");
                                }
                            }

                            // This header row spans both columns and is the first row of the mail
                            // table.
                            string ki =
                               "<tr><td style=\"background:#000;color:#fff;text-align:center;\" colspan=\"2\">NORLAVEL ASSET POLICY</td></tr>";

                            // Fixed policy text follows: objective, scope, guidelines and
                            // restrictive clauses, then the annexure headings. None of it depends
                            // on the request.
                            StringBuilder data = new StringBuilder();
                            data.Append("<tr><td colspan=\"2\"><h4>OBJECTIVE</h4><td></tr>");
                            data.Append("<tr><td colspan=\"2\">The purpose of this policy is to guide all employees, on the use and care of Company assets provided to employees to discharge their official duties<td></tr>");
                            data.Append("<tr><td colspan=\"2\"><h4>SCOPE</h4><td></tr>");
                            data.Append("<tr><td colspan=\"2\">This policy is applicable to all employees of NORLAVEL Pharmaceuticals Pvt. Ltd. as well as its subsidiary companies. <td></tr>");
                            data.Append("<tr><td colspan=\"2\"><h4>Guidelines</h4><td></tr>");
                            data.Append("<tr><td colspan=\"2\">This policy is applicable to all employees of NORLAVEL Pharmaceuticals Pvt. Ltd. as well as its subsidiary companies. <td></tr>");
                            data.Append("<tr><td colspan=\"2\"><ul><li>All Company provided physical assets such as laptops, pen drives, Tabs, dongles are provided to discharge official duties only.Unauthorized and unreasonable use shall be deemed be a violation and shall be dealt with accordingly.</li>");
                            data.Append("<li>Every employee is individually responsible and accountable for the care and upkeep of the assets allocated to him/her. </li>");
                            data.Append("<li>Employees are not allowed to lend Company provided assets to anyone. </li>");
                            data.Append("<li>All Employees provided with Company assets shall be required to sign undertaking and declaration of acceptance (Attached Annexure-A) on the care & guidelines to be adhered to in handling the asset.</li>");
                            data.Append("<li>When the Employee is on long leave due to sickness or other reason due to which the employee may not be able to discharge his duties, the reporting manager needs to take a call on whether to continue providing the asset to the Employee or withdraw it temporarily till such time the Employee reports back on duty. </li>");
                            data.Append("<li>Employee separating from the Company needs to handover the asset to the reporting manager immediately, unless advised on the contrary by the company. </li>");
                            data.Append("<li>The responsibility of reimbursing the damages on account of loss or damage due to negligence to the Company provided asset shall be the responsibility of the employee. The same shall be recovered from the Employee’s salary at the replacement value as mentioned in the Company book of accounts. </li>");
                            data.Append("<li>Employees are advised not to undertake repair of a Company provided asset damaged by them. Instead, they are required to bring it to the attention of the Company who will undertake the asset repair from an authorized dealer.</li>");
                            data.Append("</ul><td></tr>");
                            data.Append("<tr><td colspan=\"2\"><h4>Restrictive Clauses</h4><td></tr>");
                            data.Append("<tr><td colspan=\"2\"><ul><li>In all matters pertaining to this policy rests exclusively with the discretion and decision of the Company is final and binding.");
                            data.Append("<li>Any exceptions to the above would be at the sole discretion of Management. </li>");
                            data.Append("<li>The Company reserves the right to change this policy to meet the changing needs of its business. </li>");
                            data.Append("</li></ul></td></tr>");

                            data.Append("<tr><td colspan=\"2\"><h4>ANNEXURE - A </h4></td></tr>");
                            data.Append("<tr><td colspan=\"2\"><h3>COMPANY ASSET DECLARATION</h3></td></tr>");

                            // The declaration paragraphs close the mail body, after the employee
                            // details.
                            StringBuilder data1 = new StringBuilder();
                            data1.Append("<tr><td colspan=\"2\"><p>I hereby agree to read the care and guidelines of the asset being provided to me for discharging my official work.</p></td></tr>");
                            data1.Append("<tr><td colspan=\"2\"><p>In the event, that I lose or damage the asset provided to me, due to negligence, I authorize the Company to recover the same from any amount that may be due to me. In absence of any amount payable to me, I agree to pay the entire amount as mentioned in the books of accounts required to purchase or repair the Asset.</p></td></tr>");

                            // The body order is header, policy text, device rows, employee rows
                            // and then the declaration, all inside one full-width table.
                            string mailText =
                            "<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"
                            + ki + data.ToString() + dt1.ToString() + " " + dt.ToString() + data1.ToString()
                        + "</table>";

                            // The agreement flag is saved as 1 before the email lookups. If a
                            // lookup or the notification step then throws, the flag stays recorded
                            // even though the reply reports an error.
                            string[] parmNamed = { "@EmployeeId", "@AssetPolicyAgree" };
                            object[] parmValued = { strEmployeeId, 1 };
                            paramsList = new List<System.Data.SqlClient.SqlParameter>();
                            paramsList = SqlHelper.Set_SQL_Parameters(parmNamed, parmValued);
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Asset_Policy_Agree", paramsList.ToArray());
                            //emailids
                            String toEmail = Convert.ToString(SqlHelper.ExecuteScalar(connString, "Employee_Email_Get_by_EmployeeId", new object[] { strEmployeeId }));
                            object ccEmail = Convert.ToString(SqlHelper.ExecuteScalar(connString, "EmployeeMaster_Get_ParentEmailId", new object[] { strEmployeeId }));
                            string cc = ccEmail.ToString();
                            // The manager's address becomes the CC list. When it is blank, the
                            // fixed admin address is used alone. Otherwise the admin address is
                            // appended after a semicolon, giving "manager;admin".
                            cc = (cc.Trim() == "") ? "asset.admin@mail.example" : cc + ";asset.admin@mail.example";
                            // When the employee has no address, neither the notification nor the
                            // mail is produced, yet the reply still reports success.
                            if (!string.IsNullOrEmpty(toEmail))
                            {
                                // Convert.ToInt64 throws for a non-numeric EmployeeId, and the
                                // outer catch reports that. The parent id is looked up so it can
                                // be passed with the employee id to Add_Notification_Details.
                                long empParentId = Helper.getParentEmployeeId(Convert.ToInt64(strEmployeeId), connString);
                                Add_Notification_Details(Convert.ToInt64(strEmployeeId), "Accepted Asset Policy", "has Accepted Asset Policy.", Convert.ToInt64(empParentId));

                                // The policy table is wrapped in the standard email template. The
                                // sender address is taken from the SMTP_FromEmail app setting.
                                string htmlMessage = Helper.Email_Standard_Template(mailText);
                                try
                                {
                                    // Any exception from sending is discarded, so the reply stays
                                    // successful even when delivery fails.
                                    Helper.Send_Email_Custom_Sender(toEmail, htmlMessage, "Bradeto Health Asset Policy Agreement", "", cc, ConfigurationManager.AppSettings["SMTP_FromEmail"]);
                                }
                                catch (Exception)
                                { }
                            }

                            // The success reply uses the flat Status and StatusMsg shape with no
                            // data, unlike the asset read.
                            dict = new Dictionary<string, object>();
                            dict.Add("Status", "success");
                            dict.Add("StatusMsg", "success");
                            lstResDict.Add(dict);
                            responseData = jss.Serialize(lstResDict);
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
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstResDict.Add(dict);
                responseData = jss.Serialize(lstResDict);
            }
            return responseData;
        }
        #endregion

        #region Employee_List_Get_By_ParentEmployeeId
        /// <summary>
        /// Lists the employees whose parent is the requesting employee, after the session check.
        /// Every column of each row is returned as a string under responseData.
        /// </summary>
        public String Employee_List_Get_By_ParentEmployeeId(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResDict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> lstFinalResDict = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> finalResDict;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = ds.Tables[0];
                    if (!dtRequestData.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtRequestData.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequestData.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    string strEmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { strEmployeeId };
                    List<System.Data.SqlClient.SqlParameter> paramsList = new List<System.Data.SqlClient.SqlParameter>();
                    paramsList = SqlHelper.Set_SQL_Parameters(parmName, parmValue);
                    object DBSessionId = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramsList.ToArray());

                    if (DBSessionId != null)
                    {
                        string[] split = Convert.ToString(DBSessionId).Split('|');
                        // This uses the same session rule as the other operations: a '|'-separated
                        // stored value, an exact match against SessionId, and an error reply
                        // otherwise.
                        string currentSession = Helper.Generate_N_Validate_Session(split[0], split[1]);
                        //Validate Session
                        if (currentSession == strSessionId)
                        {
                            // The requester's own id is passed as @ParentEmployeeId, so only that
                            // employee's direct reports are returned.
                            string[] parmValues = { "@ParentEmployeeId" };
                            object[] values = { strEmployeeId };
                            paramsList = new List<System.Data.SqlClient.SqlParameter>();
                            paramsList = SqlHelper.Set_SQL_Parameters(parmValues, values);
                            DataSet ds0 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get_By_ParentEployeeID", paramsList.ToArray());

                            if (ds0.Tables.Count > 0 && ds0.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr0 in ds0.Tables[0].Rows)
                                {
                                    dict = new Dictionary<string, object>();
                                    foreach (DataColumn dc0 in ds0.Tables[0].Columns)
                                    {
                                        // All columns are copied through Convert.ToString. DBNull
                                        // becomes "", and numbers or dates become their text form
                                        // under the server's current culture.
                                        dict.Add(dc0.ColumnName, Convert.ToString(dr0[dc0]));
                                    }
                                    lstResDict.Add(dict);
                                }

                                finalResDict = new Dictionary<string, object>();
                                finalResDict.Add("responseData", lstResDict);
                                finalResDict.Add("Status", "success");
                                lstFinalResDict.Add(finalResDict);
                                responseData = jss.Serialize(lstFinalResDict);
                                responseData = responseData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty result is reported as an error instead of an empty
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
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstResDict.Add(dict);
                responseData = jss.Serialize(lstResDict);
            }
            // This replace is applied to every reply, including error replies that skipped the
            // earlier replace. It rewrites any remaining "u0026" sequence to "&".
            return responseData.Replace("u0026", "&");
        }
        #endregion

        #region Employee_List_Get_By_ParentEmployeeId_ZM
        /// <summary>
        /// Performs the same listing as Employee_List_Get_By_ParentEmployeeId, but for the direct
        /// reports of RMEmployeeId. That id must be the requester or someone below the requester in
        /// the reporting chain.
        /// </summary>
        public String Employee_List_Get_By_ParentEmployeeId_ZM(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResDict = new List<Dictionary<string, object>>();
            Dictionary<string, object> dict;
            List<Dictionary<string, object>> lstFinalResDict = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> finalResDict;
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = ds.Tables[0];
                    if (!dtRequestData.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dtRequestData.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dtRequestData.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dtRequestData.Columns.Contains("RMEmployeeId"))
                        throw new Exception("RMEmployeeId Missing");

                    string strEmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    // RMEmployeeId must be numeric. Convert.ToInt64 throws on other text or
                    // DBNull, and the catch reports the message.
                    Int64 strRMEmployeeId = Convert.ToInt64(dtRequestData.Rows[0]["RMEmployeeId"]);
                    string strSessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { strEmployeeId };
                    List<System.Data.SqlClient.SqlParameter> paramsList = new List<System.Data.SqlClient.SqlParameter>();
                    paramsList = SqlHelper.Set_SQL_Parameters(parmName, parmValue);
                    object DBSessionId = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramsList.ToArray());

                    if (DBSessionId != null)
                    {
                        string[] split = Convert.ToString(DBSessionId).Split('|');
                        // The session must match, as in the other operations, before the hierarchy
                        // check and the lookup run.
                        string currentSession = Helper.Generate_N_Validate_Session(split[0], split[1]);
                        //Validate Session
                        if (currentSession == strSessionId)
                        {
                            // The hierarchy check rejects any RMEmployeeId outside the requester's
                            // reporting line before any data is read. Because IsUnderEmployee
                            // starts its walk at the RM itself, passing one's own id is accepted.
                            if (!IsUnderEmployee(Convert.ToInt64(strEmployeeId), strRMEmployeeId))
                            {
                                throw new Exception("Invalid RMEmployeeId.");
                            }
                            string[] parmValues = { "@ParentEmployeeId" };
                            // The verified RM id, not the requester's, selects which reports are
                            // returned.
                            object[] values = { strRMEmployeeId };
                            paramsList = new List<System.Data.SqlClient.SqlParameter>();
                            paramsList = SqlHelper.Set_SQL_Parameters(parmValues, values);
                            DataSet ds0 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get_By_ParentEployeeID", paramsList.ToArray());

                            if (ds0.Tables.Count > 0 && ds0.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr0 in ds0.Tables[0].Rows)
                                {
                                    dict = new Dictionary<string, object>();
                                    foreach (DataColumn dc0 in ds0.Tables[0].Columns)
                                    {
                                        dict.Add(dc0.ColumnName, Convert.ToString(dr0[dc0]));
                                    }
                                    lstResDict.Add(dict);
                                }

                                finalResDict = new Dictionary<string, object>();
                                finalResDict.Add("responseData", lstResDict);
                                finalResDict.Add("Status", "success");
                                lstFinalResDict.Add(finalResDict);
                                responseData = jss.Serialize(lstFinalResDict);
                                responseData = responseData.Replace(@"\u0026", "&");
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
                dict = new Dictionary<string, object>();
                dict.Add("Status", "error");
                dict.Add("StatusMsg", ex.Message.ToString());
                lstResDict.Add(dict);
                responseData = jss.Serialize(lstResDict);
            }
            // As in the other listing, every reply passes through this replace, so any remaining
            // "u0026" text becomes "&".
            return responseData.Replace("u0026", "&");
        }
        #endregion

        /// <summary>
        /// Walks upward from managerEmployeeId through Helper.getParentEmployeeId and returns true
        /// when employeeId appears in that chain, the starting id included. It returns false once
        /// an id of 0 or less is reached or an id repeats, so a cyclic hierarchy cannot loop
        /// forever. For example, with parents 30→20→10→0, asking for 10 under 30 checks 30, 20 and
        /// then 10 and returns true. Asking for 99 reaches 0 and returns false, and a loop 5→6→5
        /// stops at the second 5.
        /// </summary>
        private bool IsUnderEmployee(long employeeId, long managerEmployeeId)
        {
            HashSet<long> visited = new HashSet<long>();
            long current = managerEmployeeId;
            // visited.Add returns false for an id already seen, so this condition ends the loop on
            // a repeat as well as on a non-positive id.
            while (current > 0 && visited.Add(current))
            {
                if (current == employeeId)
                    return true;
                // Each step makes one database call through the helper, so the cost grows with the
                // depth of the chain.
                current = Helper.getParentEmployeeId(current, connString);
            }
            return false;
        }
    }
}
