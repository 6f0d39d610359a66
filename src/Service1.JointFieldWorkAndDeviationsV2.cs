/*
 * Four service endpoints each take a JSON request string, turn it into a DataSet through
 * Helper.convertJsonStringToDataSet, and read the first row of the first table after checking that
 * its required columns are present. Each then authenticates the caller. It fetches a login string
 * for the EmployeeId, splits it on '|', passes the first two parts to
 * Helper.Generate_N_Validate_Session, and requires the result to equal the SessionId the caller
 * sent. After that they call stored procedures through SqlHelper to add employees to a visit,
 * record a deviation visit on a tour plan, or attach business partners to an existing tour plan.
 * Any exception raised inside their try blocks is caught and returned the same way as a success: a
 * JSON array holding one dictionary with Status and StatusMsg, serialized by JavaScriptSerializer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Adds every employee listed in PEmployeeId to the visit named by TourPlanDetailId,
        /// checking a scanned QR code and visit eligibility for each entry. While the meeting is
        /// unfinished it answers with the business partner and manager names of that visit;
        /// otherwise it answers with a bare success.
        /// </summary>
        public string Visit_Tour_Save_Join_FieldWork(string requestData)
        {
            // Stays empty until a response is serialized, and the empty check near the end uses
            // that to choose the plain success reply.
            String returnData = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            try
            {
                // Only the first row of the first table is read below, so any further rows in the
                // request are ignored.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // These checks run before any database call, and the first missing column
                    // decides the error text. DataColumnCollection looks names up without regard
                    // to case when there is no exact match, so the "SessionID" check also covers
                    // the "SessionId" column read below.
                    if (!dt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("TourPlanDetailId")) { throw new Exception("TourPlanDetailId Missing"); }
                    if (!dt.Columns.Contains("PEmployeeId")) { throw new Exception("PEmployeeId Missing"); }

                    String strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String strSessionid = Convert.ToString(dt.Rows[0]["SessionId"]);

                    // A single @EmployeeId parameter drives the login lookup; the employee id is
                    // still a string here and is parsed later.
                    string[] strPNames = { "@EmployeeId" };
                    object[] strPValues = { strEmployeeId };

                    // fetch the records from database
                    List<System.Data.SqlClient.SqlParameter> lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                    lstParameters = SqlHelper.Set_SQL_Parameters(strPNames, strPValues);
                    // A null scalar means no login row exists for this employee and leads to the
                    // "Invalid SessionId or EmployeeId." error.
                    object oResultCheckLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", lstParameters.ToArray());
                    if (oResultCheckLogin != null)
                    {
                        // The login value must contain at least one '|'; with fewer than two
                        // parts, reading index 1 throws IndexOutOfRangeException, which the catch
                        // turns into an error reply.
                        String[] strSessionDetails = Convert.ToString(oResultCheckLogin).Split('|');
                        String oNewSessionId = Helper.Generate_N_Validate_Session(strSessionDetails[0], strSessionDetails[1]);

                        // String == is an ordinal, case-sensitive comparison, so the client's
                        // SessionId must match the regenerated value character for character.
                        if (oNewSessionId == strSessionid)
                        {
                            long lEmployeeId = Convert.ToInt64(strEmployeeId);
                            // A non-numeric TourPlanDetailId throws FormatException here, before
                            // any employee is processed.
                            long lTourPlanDetailId = Convert.ToInt64(dt.Rows[0]["TourPlanDetailId"]);
                            if (dt.Rows.Count > 0)
                            {
                                String strPEmployeeId = Convert.ToString(dt.Rows[0]["PEmployeeId"]);
                                // PEmployeeId is a comma-separated list, and each entry is either
                                // a bare employee id or an id followed by '-' and more text that
                                // marks a QR scan. For example, "12,34-AB" gives entry "12"
                                // (employee 12, no QR) and entry "34-AB" (employee 34, QR code
                                // "34-AB").
                                String[] strPEmployee = strPEmployeeId.Split(Convert.ToChar(","));


                                // Entries are handled in order and the first exception ends the
                                // whole request. Saves already made for earlier entries are not
                                // undone in this method.
                                for (int iCnt = 0; iCnt < strPEmployee.Length; iCnt++)
                                {
                                    bool _qrPresent = false;
                                    // Any '-' in the entry marks it as a QR entry, wherever the
                                    // '-' appears.
                                    if (strPEmployee[iCnt].Contains("-"))
                                    { _qrPresent = true; };
                                    // The QR code sent to the database is the whole entry, id
                                    // prefix included, not just the text after the '-'.
                                    String _strQRCode = _qrPresent ? strPEmployee[iCnt] : "";
                                    // Only the part before the first '-' is parsed as the employee
                                    // id. An empty entry, such as the one a trailing comma in
                                    // "12," produces, makes Convert.ToInt64 throw FormatException.
                                    long _strPEmployeeId = _qrPresent ? Convert.ToInt64(strPEmployee[iCnt].Split(Convert.ToChar("-"))[0]) : Convert.ToInt64(strPEmployee[iCnt]);

                                    if (!string.IsNullOrEmpty(_strQRCode))
                                    {
                                        // A result of zero or less rejects the whole request with
                                        // the rescan message; this check runs before the
                                        // eligibility check, so a bad QR code stops the request
                                        // even for an eligible employee.
                                        Int32 iQRCode = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, "Check_Employee_QRCode_Elibigility", _strQRCode));
                                        if (iQRCode <= 0) { throw new Exception("QR Code scanned does not matched or QR Code already scanned, please generate new QR code so rescan"); };
                                    }

                                    // The employee must be eligible for this tour plan detail; a
                                    // result of zero or less ends the request with "No Tour Plan
                                    // Exists for selected Scan.".
                                    Int32 iChkElibigiblity = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, "Check_Employee_TourVisit_Elibigility", _strPEmployeeId, lTourPlanDetailId));
                                    if (iChkElibigiblity > 0)
                                    {
                                        // Counts whether the employee is already linked to this
                                        // visit. When the count is positive the entry is skipped
                                        // without an error, so submitting the same employee twice
                                        // adds only one link.
                                        Int32 iCountMedRepDetail = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, "Visit_Employee_Detail_Get", 1, lTourPlanDetailId, _strPEmployeeId));
                                        if (iCountMedRepDetail <= 0)
                                        {
                                            // The QR code is marked as scanned only after a new
                                            // link is saved. An employee who was already linked
                                            // leaves the QR code unmarked.
                                            SqlHelper.ExecuteNonQuery(connString, "Visit_Detail_Employee_Save_new", 1, lTourPlanDetailId, _strPEmployeeId);
                                            if (!string.IsNullOrEmpty(_strQRCode))
                                            { 
                                            SqlHelper.ExecuteNonQuery(connString, "QRCode_Scan_Update", _strQRCode);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Record not found
                                        throw new Exception("No Tour Plan Exists for selected Scan.");
                                    }
                                }

                            }
                            // The detailed reply is built only for a positive TourPlanDetailId
                            // whose detail row exists and whose meeting is not finished. Every
                            // other case falls through to the bare success reply below.
                            if (lTourPlanDetailId > 0)
                            {
                                DataSet dstourplandetails = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanDetailId", lTourPlanDetailId);
                                if (dstourplandetails.Tables[0].Rows.Count > 0)
                                {
                                    // The flag is compared as text, and a false bit value prints
                                    // as "False". A DBNull prints as an empty string, which does
                                    // not match, so in that case the reply carries no details.
                                    if (dstourplandetails.Tables[0].Rows[0]["IsMeetingFinished"].ToString() == "False")
                                    {
                                        // childRow collects the reply keys in order: Status first,
                                        // then the optional names, then StatusMsg.
                                        childRow = new Dictionary<string, object>();
                                        childRow.Add("Status", "success");
                                        // BusinessPartnerName is added only when the partner
                                        // lookup returns a row; otherwise the key is absent from
                                        // the reply.
                                        DataSet dsbp = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get", Convert.ToInt64(dstourplandetails.Tables[0].Rows[0]["BusinessPartnerId"]));
                                        if (dsbp.Tables[0].Rows.Count > 0)
                                        {
                                            childRow.Add("BusinessPartnerName", dsbp.Tables[0].Rows[0]["FirstName"].ToString() + " " + dsbp.Tables[0].Rows[0]["LastName"].ToString());
                                        }
                                        // Each employee linked to the visit is looked up in turn,
                                        // and their name is filed under a key chosen by
                                        // designation name.
                                        DataSet dsTourPlanVisitEmployeeDetailGet = SqlHelper.ExecuteDataset(connString, "TourPlanVisit_Employee_Detail_Get", lTourPlanDetailId);
                                        if (dsTourPlanVisitEmployeeDetailGet.Tables[0].Rows.Count > 0)
                                        {
                                            foreach (DataRow drtpved in dsTourPlanVisitEmployeeDetailGet.Tables[0].Rows)
                                            {
                                                DataSet dsEmpdetails = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Details_Get_By_EmployeeId", Convert.ToInt64(drtpved["EmployeeId"]));
                                                if (dsEmpdetails.Tables[0].Rows.Count > 0)
                                                {
                                                    // The Business Manager key is set through the
                                                    // indexer, so when several business managers are
                                                    // linked the last one read wins.
                                                    if (dsEmpdetails.Tables[0].Rows[0]["DesignationName"].ToString() == "Business Manager")
                                                    {
                                                        childRow["BusinessManagerName"] = dsEmpdetails.Tables[0].Rows[0]["FirstName"].ToString() + " " + dsEmpdetails.Tables[0].Rows[0]["LastName"].ToString();
                                                    }
                                                    // Designation names must match exactly and with the
                                                    // same case. Employees with any other designation
                                                    // add nothing to the reply.
                                                    if (dsEmpdetails.Tables[0].Rows[0]["DesignationName"].ToString() == "Region Manager")
                                                    {
                                                        // Region managers accumulate: a second match appends
                                                        // with a comma, so "A B" followed by "C D" gives "A
                                                        // B,C D". Add is used only for the first match, to
                                                        // avoid a duplicate-key exception.
                                                        if (childRow.ContainsKey("RegionManagerName"))
                                                        {
                                                            childRow["RegionManagerName"] = childRow["RegionManagerName"]?.ToString() + "," + dsEmpdetails.Tables[0].Rows[0]["FirstName"].ToString() + " " + dsEmpdetails.Tables[0].Rows[0]["LastName"].ToString();
                                                        }
                                                        else
                                                            childRow.Add("RegionManagerName", dsEmpdetails.Tables[0].Rows[0]["FirstName"].ToString() + " " + dsEmpdetails.Tables[0].Rows[0]["LastName"].ToString());
                                                    }
                                                    if (dsEmpdetails.Tables[0].Rows[0]["DesignationName"].ToString() == "Zone Manager")
                                                    {
                                                        // Zone managers accumulate the same way as region
                                                        // managers, joined by commas in the order the
                                                        // employee rows come back.
                                                        if (childRow.ContainsKey("ZoneManagerName"))
                                                        {
                                                            childRow["ZoneManagerName"] = childRow["ZoneManagerName"]?.ToString() + "," + dsEmpdetails.Tables[0].Rows[0]["FirstName"].ToString() + " " + dsEmpdetails.Tables[0].Rows[0]["LastName"].ToString();
                                                        }
                                                        else
                                                            childRow.Add("ZoneManagerName", dsEmpdetails.Tables[0].Rows[0]["FirstName"].ToString() + " " + dsEmpdetails.Tables[0].Rows[0]["LastName"].ToString());
                                                    }
                                                }
                                            }
                                        }
                                        // The set of keys between Status and StatusMsg varies with
                                        // what was found, so callers cannot rely on every name key
                                        // being present.
                                        childRow.Add("StatusMsg", "success");
                                        parentRow.Add(childRow);
                                        returnData = js.Serialize(parentRow);
                                    }
                                }
                            }
                            // Reached when the detailed reply was not built: detail id not
                            // positive, no detail row, or meeting finished. The employees were
                            // still saved in these cases.
                            if (string.IsNullOrEmpty(returnData))
                            {
                                childRow = new Dictionary<string, object>();
                                childRow.Add("Status", "success");
                                childRow.Add("StatusMsg", "success");
                                parentRow.Add(childRow);
                                returnData = js.Serialize(parentRow);
                            }
                        }
                        else
                        {
                            // A login row exists, but the session value the client sent does not
                            // match the regenerated one.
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
                    // When the first table has no rows, the raw request text itself becomes the
                    // error message.
                    throw new Exception(requestData);
                }
            }
            catch (System.Exception ex)
            {
                // Every exception from the try block, including conversion and index errors, ends
                // here, and its message is returned as StatusMsg with Status "error".
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                returnData = js.Serialize(parentRow);
            }

            return returnData;
        }

        /// <summary>
        /// Records a deviation visit. It copies the business partner and plan attributes of an
        /// existing tour plan detail onto the employee's tour plan for TourPlanDate, and marks the
        /// new detail approved for that employee. If no plan exists for that date, it creates the
        /// plan, links the employee to it and adds the detail. If a plan exists, it adds only the
        /// detail to that plan.
        /// </summary>
        public string TourPlan_Save_4_Deviation_v2(string requestData)
        {
            String returnData = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    // TourPlanDate must be text in exactly dd/MM/yyyy form, because it is parsed
                    // with ParseExact below.
                    if (!dt.Columns.Contains("TourPlanDate")) { throw new Exception("TourPlanDate Missing"); }
                    if (!dt.Columns.Contains("TourPlanDetailId")) { throw new Exception("TourPlanDetailId Missing"); }
                    
                    String strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String strSessionid = Convert.ToString(dt.Rows[0]["SessionId"]);
                
                    string[] strPNames = { "@EmployeeId" };
                    object[] strPValues = { strEmployeeId };

                    // fetch the records from database
                    List<System.Data.SqlClient.SqlParameter> lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                    lstParameters = SqlHelper.Set_SQL_Parameters(strPNames, strPValues);
                    object oResultCheckLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", lstParameters.ToArray());
                    if (oResultCheckLogin != null)
                    {
                        String[] strSessionDetails = Convert.ToString(oResultCheckLogin).Split('|');
                        String oNewSessionId = Helper.Generate_N_Validate_Session(strSessionDetails[0], strSessionDetails[1]);

                        if (oNewSessionId == strSessionid)
                        {
                            //Automatically approve the tour plan
                            long lEmployeeId = Convert.ToInt64(strEmployeeId);
                            long lTourPlanDetailId = Convert.ToInt64(dt.Rows[0]["TourPlanDetailId"]);
                            // The source detail supplies every value copied into the deviation
                            // plan. When no row comes back, each copied value falls back to 0 or
                            // false.
                            DataSet dsTourPlanDetailsGet4Deviation = SqlHelper.ExecuteDataset(connString, "TourPlan_Get_Details_4_Deviation", lTourPlanDetailId);
                            
                            long BusinessPartnerId =  dsTourPlanDetailsGet4Deviation.Tables[0].Rows.Count == 0 ? 0 : Convert.ToInt64(dsTourPlanDetailsGet4Deviation.Tables[0].Rows[0]["BusinessPartnerId"]);
                            // Convert.ToInt16 throws OverflowException for a CustomerTypeId
                            // outside the Int16 range, even though the variable is an Int32.
                            Int32 CustomerTypeId = dsTourPlanDetailsGet4Deviation.Tables[0].Rows.Count == 0 ? 0 : Convert.ToInt16(dsTourPlanDetailsGet4Deviation.Tables[0].Rows[0]["CustomerTypeId"]);
                            // Starts at 0 and is set by whichever branch below runs; a failed
                            // lookup leaves it at 0.
                            long TourPlanId = Convert.ToInt64(0);
                            Int32 TourPlanType = dsTourPlanDetailsGet4Deviation.Tables[0].Rows.Count == 0 ? 0 : Convert.ToInt16(dsTourPlanDetailsGet4Deviation.Tables[0].Rows[0]["TourPlanType"]);
                            long TerritoryMarketDetailId = dsTourPlanDetailsGet4Deviation.Tables[0].Rows.Count == 0 ? 0 : Convert.ToInt64(dsTourPlanDetailsGet4Deviation.Tables[0].Rows[0]["TerritoryMarketDetailId"]);
                            bool IsStockist = dsTourPlanDetailsGet4Deviation.Tables[0].Rows.Count == 0 ? false : Convert.ToBoolean(dsTourPlanDetailsGet4Deviation.Tables[0].Rows[0]["IsStockist"]);

                            // The plan number is "TPN" followed by the date with its slashes
                            // removed, so a dd/MM/yyyy date becomes "TPN" plus eight digits in
                            // ddMMyyyy order.
                            String strTourPlanNumber = "TPN" + Convert.ToString(dt.Rows[0]["TourPlanDate"]).Replace("/", "");

                            String strTourPlanDate =  Convert.ToString(dt.Rows[0]["TourPlanDate"]);
                            String strTourPlanName = "Deviation Executed";
                            // A date that breaks the exact pattern, such as a single-digit day
                            // without a leading zero, throws FormatException, which is reported as
                            // an error.
                            DateTime oTourPlanDate = DateTime.ParseExact(strTourPlanDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            // The week number is sent as @WeekOfMonth when a new plan is saved.
                            int WeekFour = oTourPlanDate.GetWeekOfMonth();
                            // ToString("dddd") uses the current thread culture, so the day name
                            // sent as @PreferredDay follows the server's culture settings.
                            String strPreferredDay = DateTime.ParseExact(strTourPlanDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("dddd");

                            // A result of 0 means the employee has no plan for this date and a new
                            // plan is created. Any other value takes the reuse branch below.
                            long TourPlanId_Temp = TourPlan_Exists_4_Deviation_new(lEmployeeId, oTourPlanDate);
                            if(TourPlanId_Temp == 0)
                            {
                                // save tour plan
                                string[] strPNames1 = { "@TourPlanId", "@TourPlanName", "@PreferredDay", "@TourPlanDate", "@TourPlanType", "@TerritoryMarketDetailId", "@OtherFieldWorkId", "@WeekOfMonth" };
                                // @TourPlanId 0 asks the procedure for a new plan. The
                                // @TourPlanName parameter receives the generated TPN number, and
                                // @OtherFieldWorkId is fixed at 0.
                                object[] strPValues1 = { 0, strTourPlanNumber, strPreferredDay, oTourPlanDate, TourPlanType, TerritoryMarketDetailId, 0, WeekFour };

                                // fetch the records from database
                                lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                lstParameters = SqlHelper.Set_SQL_Parameters(strPNames1, strPValues1);

                                // The scalar is read as the new plan's id. A value of zero or less
                                // skips every following save, yet the method still reports
                                // success.
                                TourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Save_v2", lstParameters.ToArray()));
                                long TourPlanDetailId_temp = 0;
                                if (TourPlanId > 0)
                                {
                                    // Links the requesting employee to the newly created plan
                                    // before any detail is added.
                                    SqlHelper.ExecuteNonQuery(connString, "TourPlan_Employee_Save_v2", TourPlanId, strEmployeeId);

                                    // save tour plan details
                                    if (BusinessPartnerId > 0)
                                    {
                                        string[] strPNames_2 = { "@TourPlanId", "@BusinessPartnerId", "@CustomerTypeId", "@IsStockist" };
                                        object[] strPValues_2 = { TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist };

                                        // fetch the records from database
                                        lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                        lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_2, strPValues_2);

                                        TourPlanDetailId_temp = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Detail_Save_v2", lstParameters.ToArray()));
                                    }


                                    // The test is on the incoming TourPlanDetailId, not on the new
                                    // detail id. So when no partner was found, the approval row is
                                    // sent with @TourPlanDetailId 0.
                                    if (lTourPlanDetailId > 0)
                                    {
                                        string[] strPNames_3 = { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId" };
                                        // IsApproved is fixed to true, which is what approves the
                                        // deviation automatically.
                                        object[] strPValues_3 = { TourPlanDetailId_temp, lEmployeeId, true, TourPlanId };

                                        // fetch the records from database
                                        lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                        lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_3, strPValues_3);

                                        SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_v2", lstParameters.ToArray());
                                    }
                                }
                            }
                            else
                            {
                                long TourPlanDetailId = 0;
                                // The existing plan is looked up by the raw date string and the
                                // employee id string. If nothing comes back, TourPlanId stays 0
                                // and the detail below is saved with @TourPlanId 0.
                                DataSet dsTourPlanGetByDateandEmployeeId = SqlHelper.ExecuteDataset(connString, "TourPlan_Get_By_Date_And_EmployeeId_new", strTourPlanDate, strEmployeeId);
                                if (dsTourPlanGetByDateandEmployeeId.Tables[0].Rows.Count > 0)
                                {
                                    TourPlanId = Convert.ToInt64(dsTourPlanGetByDateandEmployeeId.Tables[0].Rows[0]["TourPlanId"]);
                                }

                                // save TourPlanDetail
                                    string[] strPNames_2 = { "@TourPlanId", "@BusinessPartnerId", "@CustomerTypeId", "@IsStockist" };
                                    // In this branch the detail is saved without checking
                                    // BusinessPartnerId, so a missing source row sends partner 0.
                                    object[] strPValues_2 = { TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist };

                                    // fetch the records from database
                                    lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                    lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_2, strPValues_2);
                                    
                                    // The returned scalar is taken as the new detail's id and is
                                    // used for the approval row below.
                                    TourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Detail_Save_v2", lstParameters.ToArray()));
                                
                                if (lTourPlanDetailId > 0)
                                {
                                    string[] strPNames_3 = { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId" };
                                    // The approval row carries TourPlanId_Temp from the existence
                                    // check, while the detail above was saved under TourPlanId
                                    // from the date lookup; the two come from separate queries.
                                    object[] strPValues_3 = { TourPlanDetailId, lEmployeeId, true, TourPlanId_Temp };

                                    // fetch the records from database
                                    lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                    lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_3, strPValues_3);

                                    SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_v2", lstParameters.ToArray());
                                }
                            }
                            
                            // Success is reported whichever branch ran and whatever ids the
                            // procedures returned.
                            childRow = new Dictionary<string, object>();
                            childRow.Add("Status", "success");
                            childRow.Add("StatusMsg", "success");
                            parentRow.Add(childRow);
                            returnData = js.Serialize(parentRow);
                        
                        }
                        else
                            throw new Exception("Invalid SessionId or SessionId is not valid");
                    }
                    else
                    {
                        // This message is also used when no login row exists for the employee, so
                        // the two failures cannot be told apart from the reply.
                        throw new Exception("Invalid SessionId or SessionId is not valid");
                    }
                }
                else
                {
                    // Unlike the other endpoints, an empty first table here reports a session
                    // message instead of echoing the request text.
                    throw new Exception("Invalid SessionId or EmployeeId");
                }
            }
            catch (System.Exception ex)
            {
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                returnData = js.Serialize(parentRow);
            }

            return returnData;
        }

        /// <summary>
        /// Attaches each business partner in the PlanDetails table to an existing tour plan. For
        /// every saved detail it adds an employee row with the IsApproved value from the request,
        /// then copies the same partner onto each plan that the joint-field-work lookup returns for
        /// this tour plan. After the loop it calls TourPlan_Details_Employee_Delete_v2 for the
        /// employee and plan, then reports success.
        /// </summary>
        public string TourPlan_Save_Existing_BusinessPartner_List_From_FieldVisit_v2(string requestData)
        {
            String returnData = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> parentRow_1 = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow_1;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // DataSet.Tables[name] returns null when no PlanDetails table was sent. The
                    // BusinessPartnerId check below then throws NullReferenceException, whose
                    // generic message becomes the error text.
                    DataTable dt_TPD = ds.Tables["PlanDetails"];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("TourPlanId")) { throw new Exception("TourPlanId Missing"); }
                    if (!dt_TPD.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing in Tour Plan Details"); }

                    String strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String strSessionid = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] strPNames = { "@EmployeeId" };
                    object[] strPValues = { strEmployeeId };

                    // fetch the records from database
                    List<System.Data.SqlClient.SqlParameter> lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                    lstParameters = SqlHelper.Set_SQL_Parameters(strPNames, strPValues);
                    object oResultCheckLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", lstParameters.ToArray());
                    if (oResultCheckLogin != null)
                    {
                        // As in the other endpoints, the login value needs a '|', or reading index
                        // 1 throws and the catch reports the error.
                        String[] strSessionDetails = Convert.ToString(oResultCheckLogin).Split('|');
                        String oNewSessionId = Helper.Generate_N_Validate_Session(strSessionDetails[0], strSessionDetails[1]);

                        if (oNewSessionId == strSessionid)
                        {
                            bool bIsTourExists = false;
                            //Automatically approve the tour plan
                            long lEmployeeId = Convert.ToInt64(strEmployeeId);
                            // TourPlanId must be positive; zero or a negative value ends the
                            // request with the "TourPlanId is 0" error.
                            long lTourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);

                            bIsTourExists = lTourPlanId > 0 ? true : false;
                            
                            if (lTourPlanId > 0)
                            {
                                bool bIsEditOrCreate = bIsTourExists;
                                // save tour plan details
                                foreach (DataRow dr in dt_TPD.Rows)
                                {
                                    long lClientId = Convert.ToInt64(dr["BusinessPartnerId"]);
                                    // IsApproved is not among the checked columns. A missing
                                    // column throws ArgumentException, and a null value throws
                                    // InvalidCastException. This read happens before the partner
                                    // id test, so even rows that are skipped need a usable value.
                                    int strIsApproved = Convert.ToInt32(dr["IsApproved"]);
                                    // An empty or null CustomerTypeId defaults to 1. For example,
                                    // "" gives 1, while "2" gives 2 and makes the row a stockist
                                    // below.
                                    Int32 strCustomerTypeId = !string.IsNullOrEmpty(Convert.ToString(dr["CustomerTypeId"])) ? Convert.ToInt16(dr["CustomerTypeId"]) : 1;
                                    // Rows whose partner id is zero or negative are skipped
                                    // without an error and do not stop the loop.
                                    if (lClientId > 0)
                                    {
                                        // Only customer type 2 counts as a stockist; every other
                                        // type, including the default 1, does not.
                                        bool IsStockist = strCustomerTypeId == 2 ? true : false;

                                        string[] strPNames_1 = { "@TourPlanId", "@BusinessPartnerId", "@CustomerTypeId", "@IsStockist" };
                                        object[] strPValues_1 = { lTourPlanId, lClientId, strCustomerTypeId, IsStockist };

                                        // fetch the records from database
                                        lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                        lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_1, strPValues_1);

                                        // The scalar is taken as the saved detail's id. When it is
                                        // zero or less, the approval and propagation steps for
                                        // that row are skipped.
                                        long TourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Detail_Save_v2", lstParameters.ToArray()));

                                        if (TourPlanDetailId > 0)
                                        {
                                            string[] strPNames_2 = { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId" };
                                            // The approval value is passed through from the
                                            // request as an int, instead of being forced to true
                                            // as in the other endpoints.
                                            object[] strPValues_2 = { TourPlanDetailId, lEmployeeId, strIsApproved, lTourPlanId };

                                            // fetch the records from database
                                            lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                            lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_2, strPValues_2);

                                            SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_v2", lstParameters.ToArray());

                                            //All the approvers above the requesting approver should be automatically approved whenever user is joining api.
                                            DataSet dsDistinctTourPaln = SqlHelper.ExecuteDataset(connString, "TourPlan_Get_Distinct_Tourplan_4_JointFieldWork_RMZM", lTourPlanId);
                                            // Both the table count and the row count are checked,
                                            // so an empty result simply skips propagation for this
                                            // partner.
                                            if (dsDistinctTourPaln.Tables.Count > 0)
                                            {
                                                if (dsDistinctTourPaln.Tables[0].Rows.Count > 0)
                                                {
                                                    foreach (DataRow drdp in dsDistinctTourPaln.Tables[0].Rows)
                                                    {
                                                        SqlHelper.ExecuteNonQuery(connString, "TourPlan_Detail_Save_4_JointField_Work_During_FieldVisit",
                                                                                            Convert.ToInt64(drdp["TourPlanId"]), lClientId, strCustomerTypeId, IsStockist,
                                                                                            TourPlanDetailId, Convert.ToInt64(drdp["EmployeeId"]));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    }

                                // delete if unchecked record exists
                                SqlHelper.ExecuteScalar(connString, "TourPlan_Details_Employee_Delete_v2", lEmployeeId, lTourPlanId);

                                // Reached after the loop and the delete call for this employee and
                                // plan. Success is reported even if every row was skipped or the
                                // PlanDetails table was empty.
                                childRow = new Dictionary<string, object>();
                                childRow.Add("Status", "success");
                                childRow.Add("StatusMsg", "Tour Plan successfully created");
                                parentRow.Add(childRow);
                                returnData = js.Serialize(parentRow);
                            }
                            else
                            {
                                // Raised only after the session check passes, so a bad plan id is
                                // reported only to an authenticated caller.
                                throw new Exception("Invalid TourPlanId or TourPlanId is 0.");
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
                    // When the first table has no rows, the raw request text becomes the error
                    // message.
                    throw new Exception(requestData);
                }
            }
            catch (System.Exception ex)
            {
                // Conversion errors, missing columns and database failures all end here as an
                // error reply carrying the exception's message.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                returnData = js.Serialize(parentRow);
            }

            return returnData;
        }

        /// <summary>
        /// A simpler sibling of the endpoint above. Each positive BusinessPartnerId in PlanDetails
        /// becomes a detail on the given tour plan, and for each detail saved, an approved employee
        /// row follows. There is no customer type, no propagation to related plans and no delete
        /// step.
        /// </summary>
        public string TourPlan_Save_From_FieldVisit_v2(string requestData)
        {
            String returnData = "";
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> parentRow_1 = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow_1;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // As above, a missing PlanDetails table leaves this null, and the
                    // BusinessPartnerId check then throws NullReferenceException.
                    DataTable dt_TPD = ds.Tables["PlanDetails"];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("TourPlanId")) { throw new Exception("TourPlanId Missing"); }
                    if (!dt.Columns.Contains("TourPlanName")) { throw new Exception("TourPlanName Missing"); }
                    if (!dt.Columns.Contains("TourPlanDate")) { throw new Exception("TourPlanDate Missing"); }
                    if (!dt_TPD.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing in Tour Plan Details"); }

                    String strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String strSessionid = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] strPNames = { "@EmployeeId" };
                    object[] strPValues = { strEmployeeId };

                    // fetch the records from database
                    List<System.Data.SqlClient.SqlParameter> lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                    lstParameters = SqlHelper.Set_SQL_Parameters(strPNames, strPValues);
                    object oResultCheckLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", lstParameters.ToArray());
                    if (oResultCheckLogin != null)
                    {
                        String[] strSessionDetails = Convert.ToString(oResultCheckLogin).Split('|');
                        // The session check is the same as in the other endpoints: the regenerated
                        // value must equal the sent SessionId exactly.
                        String oNewSessionId = Helper.Generate_N_Validate_Session(strSessionDetails[0], strSessionDetails[1]);

                        if (oNewSessionId == strSessionid)
                        {
                            bool bIsTourExists = false;
                            //Automatically approve the tour plan
                            long lEmployeeId = Convert.ToInt64(strEmployeeId);
                            // A non-numeric TourPlanId throws FormatException; a value of zero or
                            // less is rejected after the session check.
                            long lTourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);

                            bIsTourExists = lTourPlanId > 0 ? true : false;
                            if (lTourPlanId > 0)
                            {
                                bool bIsEditOrCreate = bIsTourExists;
                                // save tour plan details
                                foreach (DataRow dr in dt_TPD.Rows)
                                {
                                    // Only BusinessPartnerId is read from each row, so IsApproved
                                    // and CustomerTypeId, if sent, have no effect here.
                                    long lClientId = Convert.ToInt64(dr["BusinessPartnerId"]);
                                    // Rows whose partner id is zero or negative are skipped
                                    // without an error.
                                    if (lClientId > 0)
                                    {
                                        bool IsStockist = false;

                                        // Only the plan and partner ids are sent to
                                        // TourPlan_Detail_Save_v2, while the other callers in this
                                        // class also pass @CustomerTypeId and @IsStockist.
                                        string[] strPNames_1 = { "@TourPlanId", "@BusinessPartnerId" };
                                        object[] strPValues_1 = { lTourPlanId, lClientId };

                                        // fetch the records from database
                                        lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                        lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_1, strPValues_1);

                                        long TourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Detail_Save_v2", lstParameters.ToArray()));

                                        // The approval row is written only when the detail save
                                        // returns a positive id.
                                        if(TourPlanDetailId > 0)
                                        {
                                            string[] strPNames_2 = { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId" };
                                            // IsApproved is always true here, so each detail saved
                                            // by this endpoint is approved at once for the
                                            // requesting employee.
                                            object[] strPValues_2 = { TourPlanDetailId, lEmployeeId, true, lTourPlanId };

                                            // fetch the records from database
                                            lstParameters = new List<System.Data.SqlClient.SqlParameter>();
                                            lstParameters = SqlHelper.Set_SQL_Parameters(strPNames_2, strPValues_2);

                                            SqlHelper.ExecuteScalar(connString, System.Data.CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_v2", lstParameters.ToArray());
                                        } 
                                    }
                                }

                                // Success is reported after the loop even when no detail was
                                // saved, for example when every partner id was zero.
                                childRow = new Dictionary<string, object>();
                                childRow.Add("Status", "success");
                                childRow.Add("StatusMsg", "Tour Plan successfully created");
                                parentRow.Add(childRow);
                                returnData = js.Serialize(parentRow);
                            }
                            else
                            {
                                // Raised only after a valid session, when TourPlanId is zero or
                                // negative.
                                throw new Exception("Invalid TourPlanId or TourPlanId is 0.");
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
                    // When the first table has no rows, the raw request text is echoed back as the
                    // error message.
                    throw new Exception(requestData);
                }
            }
            catch (System.Exception ex)
            {
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                returnData = js.Serialize(parentRow);
            }

            return returnData;
        }
    }
}
