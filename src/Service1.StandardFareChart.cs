/*
 * Handles territory standard fare charts over a JSON-in, JSON-out service: an employee saves a
 * fare between two territory breakups, a BM or RM lists charts, an RM approves or rejects one with
 * adjusted values, a BM deletes one, and markets are listed for an employee. Each method converts
 * the request through Helper.convertJsonStringToDataSet, reads row 0 of the first table, checks
 * the required columns, then authenticates. Authentication fetches a pipe-separated login record
 * for EmployeeId, derives a session id with Helper.Generate_N_Validate_Session and compares it
 * with the SessionId sent. Only then does a stored procedure run through SqlHelper on connString.
 * Errors are thrown, caught in the same method and returned as a JSON status object.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Web.Configuration;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region TerritoryStandardFareChart

        #region InsertTerritoryStandardFareChart
        /// <summary>
        /// Creates or updates one fare chart from the first request row. The session check runs
        /// before any write. A StandardFareChartId of 0 means a new chart, and only then is the
        /// employee and from/to breakup pair checked for duplicates. Any other id goes straight to
        /// the save procedure as an update. The reply is a JSON array holding one object with
        /// Status and StatusMsg, on success and on failure alike.
        /// </summary>
        public string Offline_TerritoryStandardFareChart_Update(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer TerritoryStandardFareChart_Save = new JavaScriptSerializer();
            // Holds the single status object. It is serialized as an array, so clients always read
            // element 0 rather than a bare object.
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            try
            {
                // Tables[0] is indexed without a count check. If the helper yields no table, the
                // indexer throws and the catch block turns that into the error reply.
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                // An empty first table is rejected in the else branch below, before any column is
                // checked.
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParam = dataSet.Tables[0];
                    // Checks run in this order and the first missing column stops the method. The
                    // order therefore decides which "Missing" message the client sees when several
                    // columns are absent.
                    if (!dtParam.Columns.Contains("StandardFareChartId")) { throw new Exception("StandardFareChartId Missing"); }
                    if (!dtParam.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtParam.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    // DataTable column lookups ignore case when only one column matches. This is
                    // why checking "SessionID" here and reading "SessionId" below refer to the
                    // same column.
                    if (!dtParam.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }

                    if (!dtParam.Columns.Contains("TerritoryBreakupId")) { throw new Exception("TerritoryBreakupId Missing"); }
                    if (!dtParam.Columns.Contains("TerritoryBreakupName")) { throw new Exception("TerritoryBreakupName Missing"); }
                    if (!dtParam.Columns.Contains("ModeOfTravel")) { throw new Exception("ModeOfTravel Missing"); }
                    if (!dtParam.Columns.Contains("DistanceInKM")) { throw new Exception("DistanceInKM Missing"); }
                    if (!dtParam.Columns.Contains("Fare")) { throw new Exception("Fare Missing"); }
                    if (!dtParam.Columns.Contains("IsActualFare")) { throw new Exception("IsActualFare Missing"); }
                    if (!dtParam.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }
                    if (!dtParam.Columns.Contains("TravelTypeId")) { throw new Exception("TravelTypeId Missing"); }

                    // Only row 0 is read. Any further rows in the request are ignored.
                    String EmployeeId = Convert.ToString(dtParam.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dtParam.Rows[0]["SessionId"]);

                    // The login lookup receives EmployeeId as the raw string. Numeric conversion
                    // of it happens only later, at the save step.
                    string[] sParam = new string[] { "@EmployeeId" };
                    object[] oParam = new object[] { EmployeeId };
                    List<SqlParameter> MasterParameters = new List<SqlParameter>();
                    MasterParameters = SqlHelper.Set_SQL_Parameters(sParam, oParam);
                    // Returns one scalar login record for the employee. A null result means no
                    // record exists, and the else branch reports "Invalid SessionId or
                    // EmployeeId."
                    object objEmployee = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MasterParameters.ToArray());
                    if (objEmployee != null)
                    {
                        String strsession = Convert.ToString(objEmployee);
                        // The record must split into at least two parts, and both feed the session
                        // generator. A record without a pipe throws IndexOutOfRangeException,
                        // which the catch returns as the error message.
                        string[] loginDetail = strsession.Split('|');
                        String SessionID = Helper.Generate_N_Validate_Session(loginDetail[0], loginDetail[1]);
                        // Plain string equality, so the comparison is ordinal and case-sensitive.
                        // Any difference in the client's SessionId fails authentication.
                        if (SessionID == SessionId)
                        {
                            // The breakup column carries both ends as "from|to". For example,
                            // "12|45" yields From 12 and To 45. A value without a pipe, or a
                            // non-numeric part, throws and is reported through the catch.
                            string[] strTerritoryBreakupId = Convert.ToString(dtParam.Rows[0]["TerritoryBreakupId"]).Split('|');
                            Int64 TerritoryBreakupId_From = Convert.ToInt64(strTerritoryBreakupId[0]);
                            Int64 TerritoryBreakupId_To = Convert.ToInt64(strTerritoryBreakupId[1]);
                            Int64 iEmployeeId = Convert.ToInt64(EmployeeId);
                            String ModeOfTravel = Convert.ToString(dtParam.Rows[0]["ModeOfTravel"]);
                            // DistanceInKM and Fare are decimals here, while the approval method
                            // reads the same fields as doubles. Both must be non-blank, because
                            // converting an empty value throws.
                            decimal DistanceInKM = Convert.ToDecimal(dtParam.Rows[0]["DistanceInKM"]);
                            decimal Fare = Convert.ToDecimal(dtParam.Rows[0]["Fare"]);
                            // IsApproved must be numeric. Unlike TravelTypeId, a blank value is
                            // not defaulted and throws here.
                            int IsApproved = Convert.ToInt32(dtParam.Rows[0]["IsApproved"]);
                            String IsActualFare = Convert.ToString(dtParam.Rows[0]["IsActualFare"]);
                            Int64 StandardFareChart_Id = Convert.ToInt64(dtParam.Rows[0]["StandardFareChartId"]);

                            // A blank TravelTypeId becomes 0. Otherwise the value goes through
                            // Int16, so anything outside -32768..32767, such as 40000, throws
                            // OverflowException.
                            int TravelTypeId = !string.IsNullOrEmpty(Convert.ToString(dtParam.Rows[0]["TravelTypeId"])) ? Convert.ToInt16(dtParam.Rows[0]["TravelTypeId"]) : 0;
                            int Duplicate = 0;
                            // Only new charts (id 0) are checked for an existing entry with the
                            // same employee and breakup pair. Updates to an existing id skip the
                            // check.
                            if (StandardFareChart_Id == 0)
                            {
                                Duplicate = Territory_Standard_Fare_CheckDuplicate_v2(iEmployeeId, TerritoryBreakupId_From, TerritoryBreakupId_To);
                            }
                            else
                            {
                                Duplicate = 0;
                            }
                            // The duplicate procedure returns a count. Zero or less lets the save
                            // proceed. A count such as 1 falls to the else branch and is reported
                            // as "Standard Fare Chart already exists".
                            if (Duplicate <= 0)
                            {
                                {
                                    // Parameter names and values are matched by position. Both
                                    // arrays must keep the same order and length when a field is
                                    // added.
                                    string[] param = new string[] { "@StandardFareChartId", "@TerritoryBreakUpId_From", "@TerritoryBreakUpId_To", "@EmployeeId", "@ModeOfTravel", "@DistanceInKM", "@Fare", "@IsActualFare", "@IsApproved", "@TravelTypeId" };
                                    object[] oVal = new object[] {  StandardFareChart_Id, TerritoryBreakupId_From , TerritoryBreakupId_To ,iEmployeeId , ModeOfTravel , DistanceInKM , Fare , IsActualFare ,IsApproved , TravelTypeId };
                                    MasterParameters = new List<SqlParameter>();
                                    MasterParameters = SqlHelper.Set_SQL_Parameters(param, oVal);
                                    // The save procedure returns the chart id as a scalar, and it
                                    // is written back into StandardFareChart_Id. A null result
                                    // converts to 0, and the check below then reports the chart as
                                    // not created.
                                    StandardFareChart_Id = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Territory_standard_Fare_Chart_Save", MasterParameters.ToArray()));

                                    // The parent of the saving employee becomes the recipient of
                                    // the notification sent next.
                                    long ParentEmployeeId = Helper.getParentEmployeeId(iEmployeeId, connString);

                                    // The notification is recorded right after the save, before
                                    // the returned id is checked. It is therefore sent even when
                                    // the save returned 0.
                                    Add_Notification_Details(iEmployeeId, "Standard Fare Chart Updated.", "has Updated Standard Fare Chart.", ParentEmployeeId);
                                }
                                // A positive id is the only success signal. The procedure's
                                // returned value decides which reply is built.
                                if (StandardFareChart_Id > 0)
                                {

                                    childRow = new Dictionary<string, object>();
                                    childRow.Add("Status", "success");
                                    // The same "created" message is returned whether the call
                                    // inserted a new chart or updated an existing one.
                                    childRow.Add("StatusMsg", "Standard Fare Chart successfully created.kindly wait for approval.");
                                    parentRow.Add(childRow);
                                    strResponse = TerritoryStandardFareChart_Save.Serialize(parentRow);
                                }
                                else
                                {
                                    // This branch sets Status to "Error" with a capital E, while
                                    // the catch block uses "error". A client matching the value
                                    // exactly sees two spellings.
                                    childRow = new Dictionary<string, object>();
                                    childRow.Add("Status", "Error");
                                    childRow.Add("StatusMsg", "Standard Fare Chart Not Created.");
                                    parentRow.Add(childRow);
                                    strResponse = TerritoryStandardFareChart_Save.Serialize(parentRow);
                                }
                            }
                            else
                            {
                                // Thrown rather than returned, so the duplicate case reaches the
                                // client through the common catch block as Status "error".
                                throw new Exception("Standard Fare Chart already exists");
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
                    // The exception message is the raw request text, so the client receives its
                    // own payload echoed back in StatusMsg.
                    throw new Exception(requestData);
                }

            }

            catch (Exception ex)
            {
                // Every failure above lands here. StatusMsg carries either a validation text or
                // the runtime exception's message, such as a format or overflow error.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                strResponse = TerritoryStandardFareChart_Save.Serialize(parentRow);
            }
            return strResponse;
        }

        //******************************** Check for duplicate Standard Fare Chart ******************************
        public int Territory_Standard_Fare_CheckDuplicate_v2(Int64 EmployeeId, Int64 TerritoryBreakupId_from, Int64 TerritoryBreakupId_to)
        {
            // Counts existing charts for this employee and from/to breakup pair. The update method
            // uses the count only when creating a new chart. A null scalar converts to 0, which
            // callers treat as no duplicate, and a count above 32767 would overflow the Int16
            // conversion.
            string[] param = new string[] { "@EmployeeId", "@TerritoryBreakUpId_From", "@TerritoryBreakUpId_To" };
            object[] oVal = new object[] { EmployeeId, TerritoryBreakupId_from, TerritoryBreakupId_to };
            List<SqlParameter> MasterParameters = new List<SqlParameter>();
            MasterParameters = SqlHelper.Set_SQL_Parameters(param, oVal);
            return Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Territory_standard_Fare_CheckDuplicate", MasterParameters.ToArray()));
        }
        #endregion

        #region GetTerritoryStandardFareChart_BM
        /// <summary>
        /// Lists fare charts for the calling employee, optionally narrowed by StandardFareChartId.
        /// On success it returns [{"responseData":[rows...],"Status":"success"}]. On failure it
        /// returns [{"Status":"error","StatusMsg":...}].
        /// </summary>
        public string Offline_TerritoryStandardFareChart_Get_BM(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer TerritoryStandardFareChart_Get = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            // The outer array that wraps the success envelope. The error path serializes parentRow
            // instead, so the two reply shapes differ.
            List<Dictionary<string, object>> childRow1 = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> childRow2;
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParam = dataSet.Tables[0];
                    if (!dtParam.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtParam.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParam.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtParam.Columns.Contains("StandardFareChartId")) { throw new Exception("StandardFareChartId Missing"); }
                    String EmployeeId = Convert.ToString(dtParam.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dtParam.Rows[0]["SessionId"]);
                    // A blank StandardFareChartId is passed to the query as 0 instead of failing
                    // conversion.
                    long StandardFareChartId = string.IsNullOrEmpty(Convert.ToString(dtParam.Rows[0]["StandardFareChartId"])) ? 0 : Convert.ToInt64(dtParam.Rows[0]["StandardFareChartId"]);
                    string[] sParam = new string[] { "@EmployeeId" };
                    object[] oParam = new object[] { EmployeeId };
                    List<SqlParameter> MasterParameters = new List<SqlParameter>();
                    MasterParameters = SqlHelper.Set_SQL_Parameters(sParam, oParam);
                    object objEmployee = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MasterParameters.ToArray());
                    if (objEmployee != null)
                    {
                        String strsession = Convert.ToString(objEmployee);
                        string[] loginDetail = strsession.Split('|');
                        String SessionID = Helper.Generate_N_Validate_Session(loginDetail[0], loginDetail[1]);
                        if (SessionID == SessionId)
                        {
                            string[] param = new string[] { "@StandardFareChartId", "@EmployeeId" };
                            // EmployeeId is converted to Int64 only here, after authentication. A
                            // non-numeric value throws and is reported through the catch.
                            object[] oVal = new object[] { StandardFareChartId, Convert.ToInt64(EmployeeId) };
                            MasterParameters = new List<SqlParameter>();
                            MasterParameters = SqlHelper.Set_SQL_Parameters(param, oVal);
                            DataSet dsTask = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, "Territory_Standard_Fare_Chart_Get", MasterParameters.ToArray());
                            // A missing table or zero rows is treated as an error ("No Records
                            // Found."), not as an empty success list.
                            if (dsTask.Tables.Count > 0 && dsTask.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTask.Tables[0].Rows)
                                {
                                    // Every column is sent as a string via ToString, so numbers
                                    // and dates arrive as text and DBNull becomes "". A missing
                                    // column throws mid-loop.
                                    childRow = new Dictionary<string, object>();
                                    childRow.Add("StandardFareChartId", dr["StandardFareChartId"].ToString());
                                    childRow.Add("TerritoryBreakupId_From", dr["TerritoryBreakupId_From"].ToString());
                                    childRow.Add("TerritoryBreakupId_To", dr["TerritoryBreakupId_To"].ToString());
                                    childRow.Add("TerritoryBreakupName", dr["TerritoryBreakupName"].ToString());
                                    childRow.Add("EmployeeId", dr["EmployeeId"].ToString());
                                    childRow.Add("ModeOfTravel", dr["ModeOfTravel"].ToString());
                                    childRow.Add("DistanceInKM", dr["DistanceInKM"].ToString());
                                    childRow.Add("Fare", dr["Fare"].ToString());
                                    childRow.Add("IsActualFare", dr["IsActualFare"].ToString());
                                    childRow.Add("IsApproved", dr["IsApproved"].ToString());
                                    childRow.Add("Status", dr["Status"].ToString());

                                    childRow.Add("CreatedDateTime", dr["CreatedDateTime"].ToString());
                                    childRow.Add("TravelTypeId", dr["TravelTypeId"].ToString());
                                    childRow.Add("TravelTypeName", dr["TravelTypeName"].ToString());

                                    // Because the catch appends to parentRow, an exception partway
                                    // through this loop returns the rows built so far, followed by
                                    // the error object.
                                    parentRow.Add(childRow);
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                            childRow2 = new Dictionary<string, object>();
                            childRow2.Add("responseData", parentRow);
                            childRow2.Add("Status", "success");
                            childRow1.Add(childRow2);
                            strResponse = TerritoryStandardFareChart_Get.Serialize(childRow1);
                            strResponse = strResponse.Replace(@"\u0026", "&").Replace("?", "↔");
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                strResponse = TerritoryStandardFareChart_Get.Serialize(parentRow);
            }
            // Applied to both the success and the error reply. Any remaining "u0026" sequence is
            // turned into "&".
            return strResponse.Replace("u0026", "&");
        }
        #endregion

        #region GetTerritoryStandardFareChart_RM
        /// <summary>
        /// Same flow and reply shape as the BM list. The session is still validated for EmployeeId,
        /// but the rows are fetched for BMEmployeeId through a separate procedure.
        /// </summary>
        public string Offline_TerritoryStandardFareChart_Get_RM(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer TerritoryStandardFareChart_Get = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> childRow1 = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> childRow2;
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParam = dataSet.Tables[0];
                    if (!dtParam.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    // BMEmployeeId is required here. It is converted only when the query is built,
                    // so a blank or non-numeric value throws there and is reported through the
                    // catch.
                    if (!dtParam.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    if (!dtParam.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParam.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtParam.Columns.Contains("StandardFareChartId")) { throw new Exception("StandardFareChartId Missing"); }
                    String EmployeeId = Convert.ToString(dtParam.Rows[0]["EmployeeId"]);
                    String BMEmployeeId = Convert.ToString(dtParam.Rows[0]["BMEmployeeId"]);
                    String SessionId = Convert.ToString(dtParam.Rows[0]["SessionId"]);

                    long StandardFareChartId = string.IsNullOrEmpty(Convert.ToString(dtParam.Rows[0]["StandardFareChartId"])) ? 0 : Convert.ToInt64(dtParam.Rows[0]["StandardFareChartId"]);
                    string[] sParam = new string[] { "@EmployeeId" };
                    object[] oParam = new object[] { EmployeeId };
                    List<SqlParameter> MasterParameters = new List<SqlParameter>();
                    MasterParameters = SqlHelper.Set_SQL_Parameters(sParam, oParam);
                    object objEmployee = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MasterParameters.ToArray());
                    if (objEmployee != null)
                    {
                        String strsession = Convert.ToString(objEmployee);
                        string[] loginDetail = strsession.Split('|');
                        String SessionID = Helper.Generate_N_Validate_Session(loginDetail[0], loginDetail[1]);
                        if (SessionID == SessionId)
                        {
                            string[] param = new string[] { "@StandardFareChartId", "@EmployeeId" };
                            // The chart list belongs to BMEmployeeId, not to the authenticated
                            // caller.
                            object[] oVal = new object[] { StandardFareChartId, Convert.ToInt64(BMEmployeeId) };
                            MasterParameters = new List<SqlParameter>();
                            MasterParameters = SqlHelper.Set_SQL_Parameters(param, oVal);
                            DataSet dsTask = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, "Territory_Standard_Fare_Chart_Get_BY_RM", MasterParameters.ToArray());
                            // As in the BM list, no rows produce an error reply rather than an
                            // empty responseData array.
                            if (dsTask.Tables.Count > 0 && dsTask.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTask.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                    childRow.Add("StandardFareChartId", dr["StandardFareChartId"].ToString());
                                    childRow.Add("TerritoryBreakupId_From", dr["TerritoryBreakupId_From"].ToString());
                                    childRow.Add("TerritoryBreakupId_To", dr["TerritoryBreakupId_To"].ToString());
                                    childRow.Add("TerritoryBreakupName", dr["TerritoryBreakupName"].ToString());
                                    childRow.Add("EmployeeId", dr["EmployeeId"].ToString());
                                    childRow.Add("ModeOfTravel", dr["ModeOfTravel"].ToString());
                                    childRow.Add("DistanceInKM", dr["DistanceInKM"].ToString());
                                    childRow.Add("Fare", dr["Fare"].ToString());
                                    childRow.Add("IsActualFare", dr["IsActualFare"].ToString());
                                    childRow.Add("IsApproved", dr["IsApproved"].ToString());
                                    childRow.Add("Status", dr["Status"].ToString());

                                    childRow.Add("CreatedDateTime", dr["CreatedDateTime"].ToString());
                                    childRow.Add("TravelTypeId", dr["TravelTypeId"].ToString());
                                    childRow.Add("TravelTypeName", dr["TravelTypeName"].ToString());
                                    parentRow.Add(childRow);
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                            childRow2 = new Dictionary<string, object>();
                            childRow2.Add("responseData", parentRow);
                            childRow2.Add("Status", "success");
                            childRow1.Add(childRow2);
                            strResponse = TerritoryStandardFareChart_Get.Serialize(childRow1);
                            // Restores '&' from the serializer's escape and replaces every '?' in
                            // the reply with "↔", matching the BM list output.
                            strResponse = strResponse.Replace(@"\u0026", "&").Replace("?", "↔");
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                strResponse = TerritoryStandardFareChart_Get.Serialize(parentRow);
            }
            return strResponse.Replace("u0026", "&");
        }
        #endregion

        #region UpdateApprovedStatus_StandardFareChart_RM
        /// <summary>
        /// Lets the authenticated employee set the approval state of one chart. The same call also
        /// sends possibly adjusted mode of travel, distance, fare and travel type. Afterwards the
        /// chart's owner is looked up and notified.
        /// </summary>
        public string Offline_TerritoryStandardFareChart_Approved_Status_BY_RM(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer TerritoryStandardFareChart_Save = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> childRow1 = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> childRow2;
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParam = dataSet.Tables[0];
                    if (!dtParam.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtParam.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParam.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtParam.Columns.Contains("StandardFareChartId")) { throw new Exception("StandardFareChartId Missing"); }

                    if (!dtParam.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }

                    if (!dtParam.Columns.Contains("ModeOfTravel")) { throw new Exception("ModeOfTravel Missing"); }
                    if (!dtParam.Columns.Contains("DistanceInKM")) { throw new Exception("DistanceInKM Missing"); }
                    if (!dtParam.Columns.Contains("Fare")) { throw new Exception("Fare Missing"); }
                    if (!dtParam.Columns.Contains("TravelTypeId")) { throw new Exception("TravelTypeId Missing"); }
                    String EmployeeId = Convert.ToString(dtParam.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dtParam.Rows[0]["SessionId"]);
                    long StandardFareChartId = string.IsNullOrEmpty(Convert.ToString(dtParam.Rows[0]["StandardFareChartId"])) ? 0 : Convert.ToInt64(dtParam.Rows[0]["StandardFareChartId"]);
                    // Kept as a string here and converted to Int32 when the parameters are built.
                    // A blank value therefore throws at that point.
                    string IsApproved = Convert.ToString(dtParam.Rows[0]["IsApproved"]);

                    string ModeOfTravel = Convert.ToString(dtParam.Rows[0]["ModeOfTravel"]);
                    // Distance and fare are doubles in this method, and a blank value becomes 0
                    // instead of throwing.
                    double DistanceInKM = string.IsNullOrEmpty(Convert.ToString(dtParam.Rows[0]["DistanceInKM"])) ? 0 : Convert.ToDouble(dtParam.Rows[0]["DistanceInKM"]);
                    double Fare = string.IsNullOrEmpty(Convert.ToString(dtParam.Rows[0]["Fare"])) ? 0 : Convert.ToDouble(dtParam.Rows[0]["Fare"]);

                    // Same rule as in the save method: blank becomes 0, otherwise Int16 range
                    // applies.
                    int TravelTypeId = !string.IsNullOrEmpty(Convert.ToString(dtParam.Rows[0]["TravelTypeId"])) ? Convert.ToInt16(dtParam.Rows[0]["TravelTypeId"]) : 0;
                    string[] sParam = new string[] { "@EmployeeId" };
                    object[] oParam = new object[] { EmployeeId };
                    List<SqlParameter> MasterParameters = new List<SqlParameter>();
                    MasterParameters = SqlHelper.Set_SQL_Parameters(sParam, oParam);
                    object objEmployee = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MasterParameters.ToArray());
                    if (objEmployee != null)
                    {
                        String strsession = Convert.ToString(objEmployee);
                        string[] loginDetail = strsession.Split('|');
                        String SessionID = Helper.Generate_N_Validate_Session(loginDetail[0], loginDetail[1]);
                        if (SessionID == SessionId)
                        {
                            string[] param = new string[] { "@StandardFareChartId", "@EmployeeId", "@IsApproved", "@ModeOfTravel", "@DistanceInKM", "@Fare", "@TravelTypeId" };
                            object[] oVal = new object[] { StandardFareChartId, Convert.ToInt64(EmployeeId), Convert.ToInt32(IsApproved), ModeOfTravel, DistanceInKM, Fare, TravelTypeId };
                            MasterParameters = new List<SqlParameter>();
                            MasterParameters = SqlHelper.Set_SQL_Parameters(param, oVal);
                            // ExecuteNonQuery returns the number of affected rows, not an id. That
                            // count is used below as the success flag.
                            long iStandardFareChartId = SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Territory_Standard_Fare_Chart_Approved_Status_RM", MasterParameters.ToArray());

                            // Uses the SqlHelper overload that takes a procedure name and
                            // positional values. It returns the employee who owns the chart, and
                            // that employee receives the notification.
                            long  iEmployeeId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "EmployeeId_Get_by_TerritoryStandardFareChartId" ,new object[] { StandardFareChartId }));

                            // The approving employee is the sender. The notification is recorded
                            // before the affected-row count is checked.
                            Add_Notification_Details(Convert.ToInt64(EmployeeId), "Standard Fare Chart Approved/Rejected", "has Approved/Rejected Standard Fare Chart.",  iEmployeeId  );

                            // Only a positive count builds a reply. When no rows are affected, no
                            // branch sets strResponse, and the method returns an empty string.
                            if (iStandardFareChartId > 0)
                            {
                                childRow = new Dictionary<string, object>();
                                childRow.Add("Status", "success");
                                childRow.Add("StatusMsg", "Standard Fare Chart Submitted.");
                                childRow1.Add(childRow);
                                strResponse = TerritoryStandardFareChart_Save.Serialize(childRow1);
                                // Restores the characters JavaScriptSerializer escapes in its
                                // output: &, < and >.
                                strResponse = strResponse.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                strResponse = TerritoryStandardFareChart_Save.Serialize(parentRow);
            }
            // Also applies to the error reply built in the catch block.
            return strResponse.Replace("u0026", "&");
        }
        #endregion

        #region DeleteConveyanceChart_BM

        /// <summary>
        /// Removes one chart by StandardFareChartId for the authenticated employee and passes
        /// IsApproved through to the delete procedure. The reply is a single Status/StatusMsg
        /// object in an array.
        /// </summary>
        public string Offline_TerritoryStandardFareChart_delete_by_BM(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer ConvenyanceChart_save = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            try
            {
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParam = dataSet.Tables[0];
                    if (!dtParam.Columns.Contains("StandardFareChartId")) { throw new Exception("StandardFareChartId Missing"); }
                    if (!dtParam.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtParam.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtParam.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParam.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }

                    String EmployeeId = Convert.ToString(dtParam.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dtParam.Rows[0]["SessionId"]);

                    string[] sParam = new string[] { "@EmployeeId" };
                    object[] oParam = new object[] { EmployeeId };
                    List<SqlParameter> MasterParameters = new List<SqlParameter>();
                    MasterParameters = SqlHelper.Set_SQL_Parameters(sParam, oParam);
                    object objEmployee = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MasterParameters.ToArray());
                    if (objEmployee != null)
                    {
                        String strsession = Convert.ToString(objEmployee);
                        string[] loginDetail = strsession.Split('|');
                        String SessionID = Helper.Generate_N_Validate_Session(loginDetail[0], loginDetail[1]);
                        if (SessionID == SessionId)
                        {
                            long iEmployeeId = Convert.ToInt64(EmployeeId);
                            // IsApproved must be numeric. A blank value throws here and is
                            // reported through the catch.
                            int IsApproved = Convert.ToInt32(dtParam.Rows[0]["IsApproved"]);

                            // Any id is passed to the procedure, including 0. Whether anything is
                            // deleted shows only in the affected-row count.
                            long StandardFareChart_Id = Convert.ToInt64(dtParam.Rows[0]["StandardFareChartId"]);
                            {
                                string[] param = new string[] { "@StandardFareChartId", "@EmployeeId", "@IsApproved" };
                                object[] oVal = new object[] { StandardFareChart_Id, iEmployeeId, IsApproved };
                                MasterParameters = new List<SqlParameter>();
                                MasterParameters = SqlHelper.Set_SQL_Parameters(param, oVal);
                                // The affected-row count overwrites the chart id variable. For
                                // example, 1 row affected gives success, and 0 gives "Not
                                // Deleted".
                                StandardFareChart_Id = Convert.ToInt64(SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Territory_standard_Fare_Chart_delete", MasterParameters.ToArray()));
                            }
                            if (StandardFareChart_Id > 0)
                            {

                                childRow = new Dictionary<string, object>();
                                childRow.Add("Status", "success");
                                childRow.Add("StatusMsg", "Territory Standard Fare Chart Detail successfully Deleted");
                                parentRow.Add(childRow);
                                strResponse = ConvenyanceChart_save.Serialize(parentRow);
                            }
                            else
                            {
                                // Uses Status "Error" with a capital E, like the save method's
                                // failure branch, unlike the catch block's "error".
                                childRow = new Dictionary<string, object>();
                                childRow.Add("Status", "Error");
                                childRow.Add("StatusMsg", "Territory Standard Fare Chart Detail Not Deleted.");
                                parentRow.Add(childRow);
                                strResponse = ConvenyanceChart_save.Serialize(parentRow);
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                strResponse = ConvenyanceChart_save.Serialize(parentRow);
            }
            return strResponse;
        }
        #endregion

        #region GetMarket-By-EmployeeId

        /// <summary>
        /// Returns the markets (TerritoryMarketDetailId and TerritoryMarketName) for the caller, or
        /// for a BM when BMEmployeeId is supplied. The success reply uses the same responseData
        /// envelope as the chart lists.
        /// </summary>
        public string Get_Patch_By_EmployeeId(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer MarketDetail_Get = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> childRow1 = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> childRow2;
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable dtParam = dataSet.Tables[0];
                    if (!dtParam.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtParam.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtParam.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    String EmployeeId = Convert.ToString(dtParam.Rows[0]["EmployeeId"]);
                    String SessionId = Convert.ToString(dtParam.Rows[0]["SessionId"]);

                    // BMEmployeeId is optional. An absent column gives 0, but a present column
                    // with a blank or non-numeric value throws.
                    long  BMEmployeeId= (dtParam.Columns.Contains("BMEmployeeId")) ? Convert.ToInt64(dtParam.Rows[0]["BMEmployeeId"]) : 0;

                    string[] sParam = new string[] { "@EmployeeId" };
                    object[] oParam = new object[] { EmployeeId };
                    List<SqlParameter> MasterParameters = new List<SqlParameter>();
                    MasterParameters = SqlHelper.Set_SQL_Parameters(sParam, oParam);
                    object objEmployee = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", MasterParameters.ToArray());
                    if (objEmployee != null)
                    {
                        String strsession = Convert.ToString(objEmployee);
                        string[] loginDetail = strsession.Split('|');
                        String SessionID = Helper.Generate_N_Validate_Session(loginDetail[0], loginDetail[1]);
                        if (SessionID == SessionId)
                        {
                            string[] param = new string[] { "@EmployeeId" };
                            // A BMEmployeeId of 0 falls back to the caller. For example,
                            // EmployeeId "7" with no BMEmployeeId queries employee 7, while
                            // BMEmployeeId 15 queries employee 15.
                            object[] oVal = new object[] { BMEmployeeId == 0 ? Convert.ToInt64(EmployeeId): BMEmployeeId };
                            MasterParameters = new List<SqlParameter>();
                            MasterParameters = SqlHelper.Set_SQL_Parameters(param, oVal);
                            DataSet dsTask = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.StoredProcedure, "Get_Patch_By_EmployeeId", MasterParameters.ToArray());
                            // No markets produce the "No Records Found." error instead of an empty
                            // list.
                            if (dsTask.Tables.Count > 0 && dsTask.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTask.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                   
                                    // Only these two fields are copied from each row, both as
                                    // strings.
                                    childRow.Add("TerritoryMarketDetailId", dr["TerritoryMarketDetailId"].ToString());
                                    childRow.Add("TerritoryMarketName", dr["TerritoryMarketName"].ToString());

                                    parentRow.Add(childRow);
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                            childRow2 = new Dictionary<string, object>();
                            childRow2.Add("responseData", parentRow);
                            childRow2.Add("Status", "success");
                            childRow1.Add(childRow2);
                            strResponse = MarketDetail_Get.Serialize(childRow1);
                            strResponse = strResponse.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");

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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                strResponse = MarketDetail_Get.Serialize(parentRow);
            }
            // Applied to both reply shapes before returning.
            return strResponse.Replace("u0026", "&");
        }
        #endregion
        #endregion

    }
}
