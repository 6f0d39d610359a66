/*
 * Implements five string-in, string-out service operations. Each one checks an app caller's
 * session and then reads or writes master or employee data through stored procedures. Every
 * operation parses requestData into a DataSet with Helper.convertJsonStringToDataSet and checks
 * the required columns of the first table. It then runs the same session check: it loads a
 * pipe-separated login record for EmployeeId, builds the expected session id from its first two
 * fields with Helper.Generate_N_Validate_Session, and compares that with the SessionId sent by the
 * client. Only on a match does the data procedure run through SqlHelper against connString. Any
 * exception, whether from validation, parsing, SQL or file IO, is caught and returned as a
 * one-element JSON array holding Status "error" and the exception message. The photo file written
 * by the profile update is later returned by the profile read as a URL under the same
 * profile-photo folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Security.Cryptography;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Web.Script.Serialization;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region Master_AreaTerritory_By_CityAreaId

        /// <summary>
        /// Returns the area territories for one CityAreaId after the session check. The request
        /// must have EmployeeId, SessionID, DeviceID and CityAreaId columns. DeviceID is only
        /// checked for presence; its value is not read here. On success the JSON has one entry per
        /// territory row.
        /// </summary>
        public string Master_AreaTerritory_By_CityAreaId(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var eRetList = new List<Dictionary<string, object>>();
            Dictionary<string, object> eRow;
            var jsonResult = new List<Dictionary<string, object>>();
            try
            {
                // Only the first table and its first row are read, so extra request rows are
                // ignored. If the request table has no rows, the else branch throws with the raw
                // request text as the message, and the error reply echoes what was sent.
                var dtResult = Helper.convertJsonStringToDataSet(requestData);
                if (dtResult.Tables[0].Rows.Count > 0)
                {
                    DataTable dtData = dtResult.Tables[0];
                    // Each missing column throws at once, so the reply names only the first
                    // missing column in this order. Only presence is checked: an empty value
                    // passes here and fails later, for example at Convert.ToInt64.
                    if (!dtData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); };
                    if (!dtData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); };
                    if (!dtData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); };
                    if (!dtData.Columns.Contains("CityAreaId")) { throw new Exception("CityAreaId Missing"); };

                    var sEmployeeId = Convert.ToString(dtData.Rows[0]["EmployeeId"]);
                    var sSessionId = Convert.ToString(dtData.Rows[0]["SessionId"]);
                    var sCityAreaId = Convert.ToString(dtData.Rows[0]["CityAreaId"]);

                    // Session check
                    var storeProcedureName = "Login_Get_By_EmployeeId_4_App_Authentication";
                    string[] ParamNameArray = { "@EmployeeId" };
                    object[] ParamValueArray = { sEmployeeId };
                    var sqlParameterArray = new List<SqlParameter>();
                    sqlParameterArray = SqlHelper.Set_SQL_Parameters(ParamNameArray, ParamValueArray);
                    // ExecuteScalar yields the first column of the first row of the login
                    // procedure. Null means no row came back for this EmployeeId, which leads to
                    // the "Invalid SessionId or EmployeeId." error below.
                    var ret = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, storeProcedureName, sqlParameterArray.ToArray());
                    if (ret != null)
                    {
                        // The login value must hold at least two pipe-separated fields; "a|b|c"
                        // gives a and b. With fewer than two fields the index below throws
                        // IndexOutOfRangeException, which the catch turns into an error reply
                        // rather than a session mismatch.
                        string[] mLoginDataArray = Convert.ToString(ret).Split('|');
                        // The expected session id is built on the server from the stored login
                        // fields. It is compared with the client's SessionId by ordinal string
                        // equality, so any difference, including letter case or surrounding
                        // spaces, rejects the call.
                        var sESessionId = Helper.Generate_N_Validate_Session(mLoginDataArray[0], mLoginDataArray[1]);
                        if (sESessionId == sSessionId)
                        {
                            // CityAreaId goes through Convert.ToInt64, so non-numeric or empty
                            // text throws FormatException before the query runs. That message
                            // becomes the StatusMsg of the error reply.
                            var dtRet1 = SqlHelper.ExecuteDataset(connString, "AreaTerritoryMaster_Get_By_Area", Convert.ToInt64(sCityAreaId));

                            // An empty result set is turned into the "No Records Found." error,
                            // not a success with an empty list. The client therefore sees Status
                            // "error" when a city area has no territories.
                            if (dtRet1.Tables.Count > 0 && dtRet1.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow dtRow in dtRet1.Tables[0].Rows)
                                {
                                    eRow = new Dictionary<string, object>();

                                    // Only five named columns are copied. Any other column the
                                    // procedure returns is dropped, and a listed column it does
                                    // not return is simply absent from the entry.
                                    // AreaTerritoryName goes through Convert.ToString, so a
                                    // database null becomes an empty string; the other values are
                                    // passed as stored.
                                    foreach (DataColumn dc in dtRet1.Tables[0].Columns)
                                    {
                                        if (Convert.ToString(dc.ColumnName) == "AreaTerritoryId")
                                        {
                                            eRow.Add(dc.ColumnName, dtRow[dc]);
                                        }
                                        else if (Convert.ToString(dc.ColumnName) == "AreaTerritoryName")
                                        {
                                            eRow.Add(dc.ColumnName, Convert.ToString(dtRow[dc]));
                                        }
                                        else if (Convert.ToString(dc.ColumnName) == "FromCityAreaId") 
                                        {
                                            eRow.Add(dc.ColumnName, dtRow[dc]);
                                        }
                                        else if (Convert.ToString(dc.ColumnName) == "ToCityAreaId")
                                        {
                                            eRow.Add(dc.ColumnName, dtRow[dc]);
                                        }
                                        else if (Convert.ToString(dc.ColumnName) == "Status") 
                                        {
                                            eRow.Add(dc.ColumnName, dtRow[dc]);
                                        }

                                    }

                                    eRetList.Add(eRow);
                                }

                                // The success reply is an array holding one object,
                                // [{"responseData":[...],"Status":"success"}], so clients must
                                // read element 0 before they reach the rows.
                                Dictionary<string, object> jsonRow = new Dictionary<string, object>();
                                jsonRow.Add("responseData", eRetList);
                                jsonRow.Add("Status", "success");
                                jsonResult.Add(jsonRow);

                                responseData = serializer.Serialize(jsonResult);
                                // Puts back the '&' that JavaScriptSerializer escapes; the other
                                // escapes stay, so the JSON stays valid.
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
                // The error reply is a flat array, [{"Status":"error","StatusMsg":...}], with no
                // responseData key. Clients must tell success from error by Status before looking
                // for rows.
                eRow = new Dictionary<string, object>();
                eRow.Add("Status", "error");
                eRow.Add("StatusMsg", ex.Message.ToString());
                eRetList.Add(eRow);
                responseData = serializer.Serialize(eRetList);
            }

            return responseData;
        }
        #endregion


        #region MeetingOptions

        /// <summary>
        /// Lists the active meeting options after the same session check as the other operations.
        /// Only EmployeeId, SessionID and DeviceID are required, and no request value is passed to
        /// the option query.
        /// </summary>
        public string BMMeetingOptions(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var eRetList = new List<Dictionary<string, object>>();
            Dictionary<string, object> eRow;
            var jsonResult = new List<Dictionary<string, object>>();
            try
            {
                var dtResult = Helper.convertJsonStringToDataSet(requestData);
                if (dtResult.Tables[0].Rows.Count > 0)
                {
                    DataTable dtData = dtResult.Tables[0];
                    if (!dtData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); };
                    if (!dtData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); };
                    if (!dtData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); };

                    var sEmployeeId = Convert.ToString(dtData.Rows[0]["EmployeeId"]);
                    var sSessionId = Convert.ToString(dtData.Rows[0]["SessionId"]);
                    // Session check
                    var storeProcedureName = "Login_Get_By_EmployeeId_4_App_Authentication";
                    string[] ParamNameArray = { "@EmployeeId" };
                    object[] ParamValueArray = { sEmployeeId };
                    var sqlParameterArray = new List<SqlParameter>();
                    sqlParameterArray = SqlHelper.Set_SQL_Parameters(ParamNameArray, ParamValueArray);
                    var ret = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, storeProcedureName, sqlParameterArray.ToArray());
                    if (ret != null)
                    {
                        string[] mLoginDataArray = Convert.ToString(ret).Split('|');
                        var sESessionId = Helper.Generate_N_Validate_Session(mLoginDataArray[0], mLoginDataArray[1]);
                        if (sESessionId == sSessionId)
                        {
                            // The procedure always gets the fixed value 0 as its parameter; which
                            // options 0 selects is decided inside the procedure.
                            var dtRet1 = SqlHelper.ExecuteDataset(connString, "BM_Meeting_Option_Get", 0);

                            // This check counts all returned rows before the Status filter. If
                            // rows exist but none is active, the reply is a success with an empty
                            // responseData list, not "No Records Found.".
                            if (dtRet1.Tables.Count > 0 && dtRet1.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow dtRow in dtRet1.Tables[0].Rows)
                                {
                                    // Rows whose Status is false are skipped. Convert.ToBoolean
                                    // throws on a database null, which aborts the whole call into
                                    // the error reply instead of skipping only that row.
                                    if (Convert.ToBoolean(dtRow["Status"]) == true)
                                    {
                                        eRow = new Dictionary<string, object>();

                                        foreach (DataColumn dc in dtRet1.Tables[0].Columns)
                                        {
                                            // Only BMMeetingOptionsId, OptionName and Status are
                                            // sent. OptionName goes through Convert.ToString, so a
                                            // null name reaches the client as an empty string.
                                            if (Convert.ToString(dc.ColumnName) == "BMMeetingOptionsId")
                                            {
                                                eRow.Add(dc.ColumnName, dtRow[dc]);
                                            }
                                            else if (Convert.ToString(dc.ColumnName) == "OptionName")
                                            {
                                                eRow.Add(dc.ColumnName, Convert.ToString(dtRow[dc]));
                                            }
                                            else if (Convert.ToString(dc.ColumnName) == "Status")
                                            {
                                                eRow.Add(dc.ColumnName, dtRow[dc]);
                                            }

                                        }

                                        eRetList.Add(eRow);
                                    }
                                }

                                Dictionary<string, object> jsonRow = new Dictionary<string, object>();
                                jsonRow.Add("responseData", eRetList);
                                jsonRow.Add("Status", "success");
                                jsonResult.Add(jsonRow);

                                responseData = serializer.Serialize(jsonResult);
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
                eRow = new Dictionary<string, object>();
                eRow.Add("Status", "error");
                eRow.Add("StatusMsg", ex.Message.ToString());
                eRetList.Add(eRow);
                responseData = serializer.Serialize(eRetList);
            }
            return responseData.Replace("u0026", "&");
        }
        #endregion

        #region Stockist

        /// <summary>
        /// Returns the stockists for the calling employee after the session check. Unlike the other
        /// list operations, it copies every column the procedure returns; it only reformats the
        /// creation date and turns the address lines into strings.
        /// </summary>
        public string Master_Stockist(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var eRetList = new List<Dictionary<string, object>>();
            Dictionary<string, object> eRow;
            var jsonResult = new List<Dictionary<string, object>>();
            try
            {
                var dtResult = Helper.convertJsonStringToDataSet(requestData);
                if (dtResult.Tables[0].Rows.Count > 0)
                {
                    DataTable dtData = dtResult.Tables[0];
                    if (!dtData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); };
                    if (!dtData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); };
                    if (!dtData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); };

                    var sEmployeeId = Convert.ToString(dtData.Rows[0]["EmployeeId"]);
                    var sSessionId = Convert.ToString(dtData.Rows[0]["SessionId"]);
                    // Session check
                    var storeProcedureName = "Login_Get_By_EmployeeId_4_App_Authentication";
                    string[] ParamNameArray = { "@EmployeeId" };
                    object[] ParamValueArray = { sEmployeeId };
                    var sqlParameterArray = new List<SqlParameter>();
                    sqlParameterArray = SqlHelper.Set_SQL_Parameters(ParamNameArray, ParamValueArray);
                    var ret = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, storeProcedureName, sqlParameterArray.ToArray());
                    if (ret != null)
                    {
                        string[] mLoginDataArray = Convert.ToString(ret).Split('|');
                        var sESessionId = Helper.Generate_N_Validate_Session(mLoginDataArray[0], mLoginDataArray[1]);
                        if (sESessionId == sSessionId)
                        {
                            // The procedure gets two values in this order: the fixed 0, then the
                            // EmployeeId that just passed the session check, converted to Int64.
                            // The list is therefore scoped by the authenticated employee, and a
                            // non-numeric EmployeeId throws here.
                            var dtRet1 = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App_HQs", new object[] { 0, Convert.ToInt64(sEmployeeId) });

                            if (dtRet1.Tables.Count > 0 && dtRet1.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow dtRow in dtRet1.Tables[0].Rows)
                                {
                                    eRow = new Dictionary<string, object>();

                                    foreach (DataColumn dc in dtRet1.Tables[0].Columns)
                                    {
                                        // CreatedDateTime is sent as dd/MM/yyyy text, without the
                                        // time of day. Convert.ToDateTime throws on a database
                                        // null and aborts the call. Rows already added to eRetList
                                        // stay there and are serialized ahead of the error entry
                                        // in the catch.
                                        if (Convert.ToString(dc.ColumnName) == "CreatedDateTime")
                                        {
                                            eRow.Add(dc.ColumnName, Convert.ToDateTime(dtRow[dc]).ToString("dd/MM/yyyy"));
                                        }
                                        else if (Convert.ToString(dc.ColumnName) == "Address1" || Convert.ToString(dc.ColumnName) == "Address2" || Convert.ToString(dc.ColumnName) == "Address3")
                                        {
                                            // The three address lines go through Convert.ToString,
                                            // so a database null reaches the client as an empty
                                            // string.
                                            eRow.Add(dc.ColumnName, Convert.ToString(dtRow[dc]));
                                        }
                                        else
                                        {
                                            // Every other column is passed through with its stored
                                            // value and type. A column added to the procedure
                                            // therefore appears in the reply without any code
                                            // change here.
                                            eRow.Add(dc.ColumnName, dtRow[dc]);
                                        }

                                    }

                                    eRetList.Add(eRow);
                                }

                                Dictionary<string, object> jsonRow = new Dictionary<string, object>();
                                jsonRow.Add("responseData", eRetList);
                                jsonRow.Add("Status", "success");
                                jsonResult.Add(jsonRow);

                                responseData = serializer.Serialize(jsonResult);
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
                eRow = new Dictionary<string, object>();
                eRow.Add("Status", "error");
                eRow.Add("StatusMsg", ex.Message.ToString());
                eRetList.Add(eRow);
                responseData = serializer.Serialize(eRetList);
            }
  
            return responseData.Replace("u0026", "&");

        }

        #endregion

        #region Employee_Update_Profile_Via_App
        /// <summary>
        /// Updates one employee's profile from the app. It checks that every profile column is
        /// present, parses four dates and runs the session check. It then saves an optional base64
        /// photo to disk and calls Employee_Profile_Update with 36 positional parameters. Success
        /// returns a flat [{"Status":"success","StatusMsg":...}] array, without the responseData
        /// wrapper used by the read operations.
        /// </summary>
        public string Employee_Update_Profile_Via_App(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var eRetList = new List<Dictionary<string, object>>();
            Dictionary<string, object> eRow;
            var jsonResult = new List<Dictionary<string, object>>();
            try
            {
                // Before any parsing, the raw request is written to App_Data\profile_request.txt,
                // resolved by MapPath against the current request. File.WriteAllText replaces the
                // file each time, so it holds only the latest request. A failed write ends the
                // call in the error reply before anything else runs.
                File.WriteAllText(HttpContext.Current.Server.MapPath("App_Data\\profile_request.txt"), requestData);
                var dtResult = Helper.convertJsonStringToDataSet(requestData);
                if (dtResult.Tables[0].Rows.Count > 0)
                {
                    DataTable dtData = dtResult.Tables[0];
                    // Unlike the read operations, SessionID and DeviceID are not in this list.
                    // Each missing profile column throws with only its bare name as the message,
                    // such as "Gender" rather than "Gender Missing". A request without SessionId
                    // still fails later, when the row indexer cannot find that column.
                    if (!dtData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); };
                    if (!dtData.Columns.Contains("FirstName")) { throw new Exception("FirstName"); };
                    if (!dtData.Columns.Contains("MiddleName")) { throw new Exception("MiddleName"); };
                    if (!dtData.Columns.Contains("LastName")) { throw new Exception("LastName"); };
                    if (!dtData.Columns.Contains("Gender")) { throw new Exception("Gender"); };
                    if (!dtData.Columns.Contains("DateOfBirth")) { throw new Exception("DateOfBirth"); };

                    if (!dtData.Columns.Contains("MaritalStatus")) { throw new Exception("MaritalStatus"); };
                    if (!dtData.Columns.Contains("BloodGroup")) { throw new Exception("BloodGroup"); };
                    if (!dtData.Columns.Contains("SpouseName")) { throw new Exception("SpouseName"); };
                    if (!dtData.Columns.Contains("Qualification")) { throw new Exception("Qualification"); };
                    if (!dtData.Columns.Contains("AadharCardNo")) { throw new Exception("AadharCardNo"); };

                    if (!dtData.Columns.Contains("DateOfJoining")) { throw new Exception("DateOfJoining"); };
                    if (!dtData.Columns.Contains("DateOfResignation")) { throw new Exception("DateOfResignation"); };
                    if (!dtData.Columns.Contains("LastDateOfWork")) { throw new Exception("LastDateOfWork"); };
                    if (!dtData.Columns.Contains("OfficialEmailId")) { throw new Exception("OfficialEmailId"); };
                    if (!dtData.Columns.Contains("PrimaryVehicleDetail")) { throw new Exception("PrimaryVehicleDetail"); };
                    if (!dtData.Columns.Contains("ContactNo")) { throw new Exception("ContactNo"); };

                    if (!dtData.Columns.Contains("Address1")) { throw new Exception("Address1"); };
                    if (!dtData.Columns.Contains("Address2")) { throw new Exception("Address2"); };
                    if (!dtData.Columns.Contains("StateId")) { throw new Exception("StateId"); };
                    if (!dtData.Columns.Contains("CityId")) { throw new Exception("CityId"); };
                    if (!dtData.Columns.Contains("PinCode")) { throw new Exception("PinCode"); };
                    if (!dtData.Columns.Contains("CityAreaId")) { throw new Exception("CityAreaId"); };

                    if (!dtData.Columns.Contains("OtherEmailId")) { throw new Exception("OtherEmailId"); };
                    if (!dtData.Columns.Contains("PanCardNo")) { throw new Exception("PanCardNo"); };
                    if (!dtData.Columns.Contains("BankName")) { throw new Exception("BankName"); };
                    if (!dtData.Columns.Contains("BankBranch")) { throw new Exception("BankBranch"); };
                    if (!dtData.Columns.Contains("BankAccountNo")) { throw new Exception("BankAccountNo"); };
                    if (!dtData.Columns.Contains("IFSCCode")) { throw new Exception("IFSCCode"); };
                    if (!dtData.Columns.Contains("EmergencyContactNo")) { throw new Exception("EmergencyContactNo"); };
                    if (!dtData.Columns.Contains("UANPFNo")) { throw new Exception("UANPFNo"); };
                    if (!dtData.Columns.Contains("Remark")) { throw new Exception("Remark"); };
                    if (!dtData.Columns.Contains("TotalExperience")) { throw new Exception("TotalExperience"); };
                    if (!dtData.Columns.Contains("LastCompany")) { throw new Exception("LastCompany"); };
                    if (!dtData.Columns.Contains("LastDesignation")) { throw new Exception("LastDesignation"); };

                    // ProfilePhoto must exist as a column but may be empty; an empty or
                    // whitespace-only value skips the photo save below.
                    if (!dtData.Columns.Contains("ProfilePhoto")) { throw new Exception("ProfilePhoto"); };

                    var sEmployeeId = Convert.ToString(dtData.Rows[0]["EmployeeId"]);
                    var sSessionId = Convert.ToString(dtData.Rows[0]["SessionId"]);

                    var sFirstName = Convert.ToString(dtData.Rows[0]["FirstName"]);
                    var sMiddleName = Convert.ToString(dtData.Rows[0]["MiddleName"]);
                    var sLastName = Convert.ToString(dtData.Rows[0]["LastName"]);
                    var sGender = Convert.ToString(dtData.Rows[0]["Gender"]);
                    var sDateOfBirth = Convert.ToString(dtData.Rows[0]["DateOfBirth"]);

                    var sMaritalStatus = Convert.ToString(dtData.Rows[0]["MaritalStatus"]);
                    var sBloodGroup = Convert.ToString(dtData.Rows[0]["BloodGroup"]);
                    var sSpouseName = Convert.ToString(dtData.Rows[0]["SpouseName"]);
                    var sQualification = Convert.ToString(dtData.Rows[0]["Qualification"]);
                    var sAadharCardNo = Convert.ToString(dtData.Rows[0]["AadharCardNo"]);

                    var sDateOfJoining = Convert.ToString(dtData.Rows[0]["DateOfJoining"]);
                    var sDateOfResignation = Convert.ToString(dtData.Rows[0]["DateOfResignation"]);
                    var sLastDateOfWork = Convert.ToString(dtData.Rows[0]["LastDateOfWork"]);
                    var sOfficialEmailId = Convert.ToString(dtData.Rows[0]["OfficialEmailId"]);
                    var sPrimaryVehicleDetail = Convert.ToString(dtData.Rows[0]["PrimaryVehicleDetail"]);
                    var sContactNo = Convert.ToString(dtData.Rows[0]["ContactNo"]);
                    var sAddress1 = Convert.ToString(dtData.Rows[0]["Address1"]);
                    var sAddress2 = Convert.ToString(dtData.Rows[0]["Address2"]);
                    var sStateId = Convert.ToString(dtData.Rows[0]["StateId"]);
                    var sCityId = Convert.ToString(dtData.Rows[0]["CityId"]);
                    var sPinCode = Convert.ToString(dtData.Rows[0]["PinCode"]);
                    var sCityAreaId = Convert.ToString(dtData.Rows[0]["CityAreaId"]);
                    var sOtherEmailId = Convert.ToString(dtData.Rows[0]["OtherEmailId"]);
                    var sPanCardNo = Convert.ToString(dtData.Rows[0]["PanCardNo"]);
                    var sBankName = Convert.ToString(dtData.Rows[0]["BankName"]);
                    var sBankBranch = Convert.ToString(dtData.Rows[0]["BankBranch"]);
                    var sBankAccountNo = Convert.ToString(dtData.Rows[0]["BankAccountNo"]);
                    var sIFSCCode = Convert.ToString(dtData.Rows[0]["IFSCCode"]);
                    var sEmergencyContactNo = Convert.ToString(dtData.Rows[0]["EmergencyContactNo"]);
                    var sUANPFNo = Convert.ToString(dtData.Rows[0]["UANPFNo"]);
                    var sRemark = Convert.ToString(dtData.Rows[0]["Remark"]);
                    var sTotalExperience = Convert.ToString(dtData.Rows[0]["TotalExperience"]);

                    var sLastCompany = Convert.ToString(dtData.Rows[0]["LastCompany"]);
                    var sLastDesignation = Convert.ToString(dtData.Rows[0]["LastDesignation"]);
                    var sProfilePhoto = Convert.ToString(dtData.Rows[0]["ProfilePhoto"]);

                    // A date must match dd/MM/yyyy exactly, with a two-digit day and month and a
                    // four-digit year; a day written as 5 instead of 05 throws FormatException.
                    // Blank or whitespace-only text becomes null. Parsing happens before the
                    // session check, so a malformed date is reported even when the session would
                    // also fail.
                    var dDateOfJoining = string.IsNullOrEmpty(sDateOfJoining.Trim()) ? (DateTime?)null : DateTime.ParseExact(sDateOfJoining, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    var dDateOfBirth = string.IsNullOrEmpty(sDateOfBirth.Trim()) ? (DateTime?)null : DateTime.ParseExact(sDateOfBirth, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    var dDateOfResignation = string.IsNullOrEmpty(sDateOfResignation.Trim()) ? (DateTime?)null : DateTime.ParseExact(sDateOfResignation, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    var dLastDateOfWork = string.IsNullOrEmpty(sLastDateOfWork.Trim()) ? (DateTime?)null : DateTime.ParseExact(sLastDateOfWork, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                    // Session check
                    var storeProcedureName = "Login_Get_By_EmployeeId_4_App_Authentication";
                    string[] ParamNameArray = { "@EmployeeId" };
                    object[] ParamValueArray = { sEmployeeId };
                    var sqlParameterArray = new List<SqlParameter>();
                    sqlParameterArray = SqlHelper.Set_SQL_Parameters(ParamNameArray, ParamValueArray);
                    var ret = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, storeProcedureName, sqlParameterArray.ToArray());
                    if (ret != null)
                    {
                        string[] mLoginDataArray = Convert.ToString(ret).Split('|');
                        var sESessionId = Helper.Generate_N_Validate_Session(mLoginDataArray[0], mLoginDataArray[1]);
                        if (sESessionId == sSessionId)
                        {
                            //Image saving section start here

                            string sfilename = "";
                            // When no photo is sent, bytes stays null and sfilename stays empty,
                            // and that empty sfilename is what goes to @ProfilePhoto.
                            byte[] bytes = null;
                            if (sProfilePhoto.Trim().Length > 0)
                            {
                                // Convert.FromBase64String throws FormatException on text that is
                                // not valid base64, which ends the call before the profile update.
                                // The decoded bytes are written unchanged, so the file holds
                                // whatever the client encoded, regardless of the .jpg extension.
                                bytes = Convert.FromBase64String(sProfilePhoto);                                
                                // The file name joins first name, last name and EmployeeId:
                                // FirstName "A", LastName "B" and EmployeeId "7" give "A_B_7.jpg".
                                // Sending the same names again reuses that name, and
                                // File.WriteAllBytes overwrites the earlier file.
                                sfilename = sFirstName + "_" + sLastName + "_" + sEmployeeId.ToString() + ".jpg";
                                var photoFolder = Path.GetFullPath(HttpContext.Current.Server.MapPath("profile-photo"));
                                var filePath1 = Path.GetFullPath(Path.Combine(photoFolder, sfilename));
                                // Both paths are made absolute, and the file path must start with
                                // the folder path plus one separator, compared case-insensitively.
                                // A name containing ".." or separators that resolve outside
                                // profile-photo throws instead of writing. The appended separator
                                // stops a sibling folder whose name only begins with profile-photo
                                // from passing.
                                if (!filePath1.StartsWith(photoFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new Exception("Invalid profile photo name.");
                                }
                                // The photo is saved before the database update. If
                                // Employee_Profile_Update then fails, the new file stays on disk
                                // while the stored profile is unchanged.
                                File.WriteAllBytes(filePath1, bytes);
                            }

                            
                            //Image saving section end here

                            //Profile update section start here
                            string[] nParamNameArray = { "@EmployeeId", "@FirstName", "@MiddleName", "@LastName", "@Gender", "@DateOfBirth", "@MaritalStatus",
                                "@BloodGroup", "@SpouseName", "@Qualification", "@AadharCardNo", "@DateOfJoining", "@DateOfResignation", "@LastDateOfWork", "@OfficialEmailId",
                                "@PrimaryVehicleDetail", "@ContactNo", "@Address1", "@Address2", "@StateId", "@CityId", "@PinCode",
                                "@CityAreaId", "@OtherEmailId", "@PanCardNo", "@BankName", "@BankBranch", "@BankAccountNo", "@IFSCCode",
                                "@EmergencyContactNo", "@UANPFNo", "@Remark", "@TotalExperience", "@LastCompany", "@LastDesignation", "@ProfilePhoto"};
                            // Values pair with the names above by position: 36 names and 36
                            // values. The four parsed dates are DateTime? and every other value is
                            // the request's text, with the saved file name last. Adding or
                            // reordering a field means editing both arrays in step, or values land
                            // in the wrong parameters.
                            object[] nParamValueArray = { sEmployeeId, sFirstName, sMiddleName, sLastName, sGender, dDateOfBirth, sMaritalStatus, sBloodGroup,
                                 sSpouseName, sQualification, sAadharCardNo, dDateOfJoining, dDateOfResignation, dLastDateOfWork, sOfficialEmailId,
                                 sPrimaryVehicleDetail, sContactNo, sAddress1, sAddress2, sStateId, sCityId, sPinCode,
                                 sCityAreaId, sOtherEmailId, sPanCardNo, sBankName, sBankBranch, sBankAccountNo, sIFSCCode,
                                 sEmergencyContactNo,  sUANPFNo, sRemark, sTotalExperience, sLastCompany, sLastDesignation, sfilename };


                            sqlParameterArray = new List<SqlParameter>();
                            sqlParameterArray = SqlHelper.Set_SQL_Parameters(nParamNameArray, nParamValueArray);
                            // The scalar result is discarded, so any update call that returns
                            // without throwing is reported as success.
                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Employee_Profile_Update", sqlParameterArray.ToArray());


                            eRow = new Dictionary<string, object>();
                            eRow.Add("Status", "success");
                            eRow.Add("StatusMsg", "Profile Successfull Updated");
                            eRetList.Add(eRow);
                            responseData = serializer.Serialize(eRetList);

                            //Profile update section end here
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
                eRow = new Dictionary<string, object>();
                eRow.Add("Status", "error");
                eRow.Add("StatusMsg", ex.Message.ToString());
                eRetList.Add(eRow);
                responseData = serializer.Serialize(eRetList);
            }
            return responseData;
        }

        #endregion
        #region Employee_Profile_Get_By_Id
        /// <summary>
        /// Returns the caller's own employee record after the session check. Date columns are sent
        /// as dd/MM/yyyy text and the stored photo file name is turned into a URL. The record
        /// looked up is always the request's EmployeeId; there is no separate target id.
        /// </summary>
        public string Employee_Profile_Get_By_Id(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            var eRetList = new List<Dictionary<string, object>>();
            Dictionary<string, object> eRow;
            var jsonResult = new List<Dictionary<string, object>>();
            try
            {
                var dtResult = Helper.convertJsonStringToDataSet(requestData);
                if (dtResult.Tables[0].Rows.Count > 0)
                {
                    DataTable dtData = dtResult.Tables[0];
                    if (!dtData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); };
                    if (!dtData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); };
                    if (!dtData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); };

                    var sEmployeeId = Convert.ToString(dtData.Rows[0]["EmployeeId"]);
                    var sSessionId = Convert.ToString(dtData.Rows[0]["SessionId"]);
                    // Session check
                    var storeProcedureName = "Login_Get_By_EmployeeId_4_App_Authentication";
                    string[] ParamNameArray = { "@EmployeeId" };
                    object[] ParamValueArray = { sEmployeeId };
                    var sqlParameterArray = new List<SqlParameter>();
                    sqlParameterArray = SqlHelper.Set_SQL_Parameters(ParamNameArray, ParamValueArray);
                    var ret = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, storeProcedureName, sqlParameterArray.ToArray());
                    if (ret != null)
                    {
                        string[] mLoginDataArray = Convert.ToString(ret).Split('|');
                        var sESessionId = Helper.Generate_N_Validate_Session(mLoginDataArray[0], mLoginDataArray[1]);
                        if (sESessionId == sSessionId)
                        {

                            // The @EmployeeId parameter list built for the session check is passed
                            // again, so EmployeeMaster_Get receives the same employee id that was
                            // just authenticated.
                            var dtRet1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get", sqlParameterArray.ToArray());

                            if (dtRet1.Tables.Count > 0 && dtRet1.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow dtRow in dtRet1.Tables[0].Rows)
                                {
                                    eRow = new Dictionary<string, object>();

                                    foreach (DataColumn dc in dtRet1.Tables[0].Columns)
                                    {
                                        // The five date columns become dd/MM/yyyy text, and a
                                        // database null becomes an empty string. Each value is
                                        // first turned into a string and then parsed back with
                                        // Convert.ToDateTime; both steps use the server's current
                                        // culture.
                                        if (dc.ColumnName == "DateOfJoining" || dc.ColumnName == "DateOfResignation" || dc.ColumnName == "CreatedDateTime" || dc.ColumnName == "DateOfBirth" || dc.ColumnName=="LastDateOfWork")
                                        {
                                            eRow.Add(dc.ColumnName, dtRow[dc] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dtRow[dc])).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dc.ColumnName == "ProfilePhoto")
                                        {

                                            // The URL is sProfileDomainName, then /profile-photo/,
                                            // then the trimmed stored name, which matches the
                                            // folder the update operation writes to; for
                                            // "A_B_7.jpg" the value ends in
                                            // /profile-photo/A_B_7.jpg. When no name is stored,
                                            // the value still ends in the folder path with a
                                            // trailing slash rather than being empty.
                                            eRow.Add(dc.ColumnName, sProfileDomainName + "/profile-photo/" + Convert.ToString(dtRow["ProfilePhoto"]).Trim());
                                        }
                                        else
                                        {
                                            // All remaining columns are passed through with their
                                            // stored values and types.
                                            eRow.Add(dc.ColumnName, dtRow[dc]);



                                        }

                                    }

                                    eRetList.Add(eRow);
                                }

                                Dictionary<string, object> jsonRow = new Dictionary<string, object>();
                                jsonRow.Add("responseData", eRetList);
                                jsonRow.Add("Status", "success");
                                jsonResult.Add(jsonRow);

                                responseData = serializer.Serialize(jsonResult);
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
                eRow = new Dictionary<string, object>();
                eRow.Add("Status", "error");
                eRow.Add("StatusMsg", ex.Message.ToString());
                eRetList.Add(eRow);
                responseData = serializer.Serialize(eRetList);
            }
            return responseData.Replace("u0026", "&");

        }

        #endregion
    }
}
