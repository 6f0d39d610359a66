/*
 * Serves the tour-plan requests of a mobile app. Each public string method turns a JSON request
 * into a DataSet with Helper.convertJsonStringToDataSet and checks that the required columns are
 * present. It then verifies the caller's session against a value returned by the
 * Login_Get_By_EmployeeId_4_App_Authentication procedure, calls tour-plan stored procedures, and
 * returns a JSON array built with JavaScriptSerializer. Every failure, from a missing column to a
 * database error, surfaces as an Exception that the method's own catch turns into a single
 * {Status: "error", StatusMsg} object, so these methods report problems as JSON instead of
 * throwing. Saving runs TourPlan_CheckDuplicate before writing the plan header and then replaces
 * its detail rows, and the read methods flatten DataRows into dictionaries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region Tour Plan

        /// <summary>
        /// Creates or updates one tour plan and its list of business partners, returning a
        /// one-element JSON array with Status "success" or "error". Only the first row of the first
        /// table is read for header fields. The plan's partners come from a separate table named
        /// PlanDetails in the same request.
        /// </summary>
        public string TourPlan_Save(string requestData)
        {
            
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> objAlerts = new List<Dictionary<string, object>>();
            Dictionary<string, object> objAlert;

            List<Dictionary<string, object>> Usage_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> record;
            try
            {
                // The request JSON is expected to yield a DataSet whose first table holds the
                // header row and whose "PlanDetails" table holds one row per business partner.
                DataSet dsReqData = Helper.convertJsonStringToDataSet(requestData);
                if (dsReqData.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = dsReqData.Tables[0];
                    // If the request carries no PlanDetails table, this is null and the
                    // BusinessPartnerId check below throws, which the catch reports as an error.
                    DataTable dtPlanDetails = dsReqData.Tables["PlanDetails"];

                    // Only column presence is checked, not values, so an empty or malformed value
                    // passes here and fails later in a Convert or ParseExact call.
                    // DataColumnCollection.Contains ignores case, so "SessionID" here and
                    // "SessionId" read below match the same column.
                    if (reqData.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (reqData.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (reqData.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (reqData.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");
                    if (reqData.Columns.Contains("TourPlanName") == false) throw new Exception("TourPlanName Missing");
                    if (reqData.Columns.Contains("TourPlanDate") == false) throw new Exception("TourPlanDate Missing");
                    if (reqData.Columns.Contains("Remark") == false) throw new Exception("Remark Missing");
                    if (reqData.Columns.Contains("CustomerTypeId") == false) throw new Exception("CustomerTypeId Missing");
                    if (reqData.Columns.Contains("StateId") == false) throw new Exception("StateId Missing");
                    if (reqData.Columns.Contains("CityId") == false) throw new Exception("CityId Missing");
                    if (reqData.Columns.Contains("CityAreaId") == false) throw new Exception("CityAreaId Missing");

                    // The detail table must have the column even when it has no rows; with zero
                    // rows the plan header is still saved and ends up with no partners.
                    if (dtPlanDetails.Columns.Contains("BusinessPartnerId") == false) throw new Exception("BusinessPartnerId Missing in Tour Plan Details");

                    string employeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(reqData.Rows[0]["SessionId"]);

                    string[] paramNames = { "@EmployeeId" };
                    object[] paramValues = { employeeId };

                    List<SqlParameter> paramCollections = new List<SqlParameter>();
                    paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

                    // Returns the stored session material for the employee; ExecuteScalar yields
                    // null when the procedure returns no rows, which takes the "Invalid SessionId
                    // or EmployeeId" branch.
                    object objValidSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramCollections.ToArray());

                    if (objValidSession != null)
                    {
                        // The stored value must contain at least one '|' separator; with none,
                        // DBSessionId[1] throws IndexOutOfRangeException and the caller gets that
                        // message as an error. A DBNull value converts to "" and fails the same
                        // way.
                        string[] DBSessionId = Convert.ToString(objValidSession).Split('|');
                        // The two stored parts are handed to the helper, and its output is
                        // compared with the session id the client sent; any difference rejects the
                        // request.
                        string validSessionId = Helper.Generate_N_Validate_Session(DBSessionId[0], DBSessionId[1]);

                        if (validSessionId == sessionId)
                        {
                            bool inApprovalModeI = false;

                            long lEmployeeId = Convert.ToInt64(employeeId);
                            // Convert.ToInt16 throws OverflowException for values above 32767 and
                            // FormatException for non-numeric text, both reported through the
                            // catch.
                            int lCustomerTypeId = Convert.ToInt16(reqData.Rows[0]["CustomerTypeId"]);
                            // An empty StateId, CityId or CityAreaId is stored as 0 instead of
                            // failing the Int64 conversion; any other text must be a valid number.
                            long lStateId = Convert.ToString(reqData.Rows[0]["StateId"]) == "" ? 0 : Convert.ToInt64(reqData.Rows[0]["StateId"]);
                            long lCityId = Convert.ToString(reqData.Rows[0]["CityId"]) == "" ? 0 : Convert.ToInt64(reqData.Rows[0]["CityId"]);
                            long lAreaId = Convert.ToString(reqData.Rows[0]["CityAreaId"]) == "" ? 0 : Convert.ToInt64(reqData.Rows[0]["CityAreaId"]);

                            // A TourPlanId above 0 marks the request as an edit of an existing
                            // plan, and 0 as a new plan. The flag derived here is later written
                            // into every detail row as @IsApproved. For example, TourPlanId 0
                            // gives false and TourPlanId 15 gives true.
                            long lTourPlanId = Convert.ToInt64(reqData.Rows[0]["TourPlanId"]);
                            inApprovalModeI = lTourPlanId > 0 ? true : false;

                            string TourPlanName = Convert.ToString(reqData.Rows[0]["TourPlanName"]);
                            String TourPlanDate = Convert.ToString(reqData.Rows[0]["TourPlanDate"]);
                            String Remark = Convert.ToString(reqData.Rows[0]["Remark"]);

                            // ParseExact demands a two-digit day, two-digit month and four-digit
                            // year separated by slashes; single-digit parts without a leading zero
                            // throw FormatException.
                            DateTime iTourPlanDate = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            int weekCount = iTourPlanDate.GetWeekOfMonth();
                            // The date string is parsed again only to get the weekday name. "dddd"
                            // is formatted with the thread's current culture, so under an English
                            // culture the stored PreferredDay is a name such as "Monday".
                            string dayName = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("dddd");
                            // The duplicate check receives the same id, name, employee, weekday
                            // and date that will be saved, so the procedure can tell an edit of
                            // the plan itself apart from a clash with another plan.
                            int iDuplicate = TourPlan_CheckDuplicate(lTourPlanId, TourPlanName, lEmployeeId, dayName, iTourPlanDate);
                            // Any result of 0 or less means no clash, including a null scalar,
                            // which Convert.ToInt16 turns into 0; a positive count rejects the
                            // save with "TourPlan detail already exists".
                            if (iDuplicate <= 0)
                            {
                                // Names and values are matched by position, so the two arrays must
                                // keep the same order and length; @RMEmployeeId and @ZMEmployeeId
                                // are always sent as 0 from here.
                                string[] paramNamesD = { "@TourPlanId", "@TourPlanName", "@EmployeeId", "@PreferredDay", "@TourPlanDate", "@Remark", "@StateId", "@CityId", "@CityAreaId", "@CustomerTypeId", "@RMEmployeeId", "@ZMEmployeeId", "@WeekOfMonth" };
                                object[] paramValuesD = { lTourPlanId, TourPlanName, lEmployeeId, dayName, iTourPlanDate, Remark, lStateId, lCityId, lAreaId, lCustomerTypeId, 0, 0, weekCount };

                                paramCollections = new List<SqlParameter>();
                                paramCollections = SqlHelper.Set_SQL_Parameters(paramNamesD, paramValuesD);

                                // The procedure's scalar result replaces the request id, so a new
                                // plan (id 0) continues with its newly assigned id for the detail
                                // rows.
                                lTourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Save", paramCollections.ToArray()));

                                // When the save returns 0 or less, the detail rows are skipped,
                                // yet the success message below is still returned.
                                if (lTourPlanId > 0)
                                {
                                    bool inApprovalMode = inApprovalModeI;
                                    // Deleting all existing detail rows before the loop makes the
                                    // request's PlanDetails the complete new partner list. On an
                                    // edit, partners left out of the request are removed instead
                                    // of kept alongside the new ones.
                                    SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Delete_By_TourPlanId", new object[] { lTourPlanId });
                                    foreach (DataRow dr in dtPlanDetails.Rows)
                                    {
                                        // A DBNull or non-numeric BusinessPartnerId makes this
                                        // conversion throw, which stops the loop. Partners already
                                        // inserted in this loop stay saved.
                                        long BusinessPartnerId = Convert.ToInt64(dr["BusinessPartnerId"]);

                                        // Rows with an id of 0 or below are skipped silently, so a
                                        // client can send placeholder rows without creating detail
                                        // records.
                                        if (BusinessPartnerId > 0)
                                        {
                                            string[] paramNamesDD = { "@TourPlanId", "@BusinessPartnerId", "@IsApproved", "@RMEmployeeId", "@ZMEmployeeId" };
                                            // Every detail row of one request gets the same
                                            // @IsApproved value, taken from whether the incoming
                                            // TourPlanId was above 0.
                                            object[] paramValuesDD = { lTourPlanId, BusinessPartnerId, inApprovalMode, 0, 0 };

                                            paramCollections = new List<SqlParameter>();
                                            paramCollections = SqlHelper.Set_SQL_Parameters(paramNamesDD, paramValuesDD);

                                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save", paramCollections.ToArray());
                                        }
                                    }
                                }

                                // The success message does not depend on how many detail rows were
                                // written.
                                objAlert = new Dictionary<string, object>();
                                objAlert.Add("Status", "success");
                                objAlert.Add("StatusMsg", "Tour Plan successfully created. Kindly wait for approval");

                                objAlerts.Add(objAlert);
                                result = jsSerializer.Serialize(objAlerts);
                            }
                            else
                                throw new Exception("TourPlan detail already exists");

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
                    // When the first table has no rows, the raw request text itself becomes the
                    // StatusMsg of the error response.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // All exceptions from validation, session checks, conversions and database calls
                // end here. Only ex.Message is returned, inside the same array shape as the
                // success case.
                objAlert = new Dictionary<string, object>();
                objAlert.Add("Status", "error");
                objAlert.Add("StatusMsg", ex.Message.ToString());

                objAlerts.Add(objAlert);
                result = jsSerializer.Serialize(objAlerts);
            }
            return result;
        }

        /// <summary>
        /// Lets the app ask whether a plan with this id, name and date would clash before saving.
        /// It returns Status "success" when TourPlan_CheckDuplicate reports 0 or less, and an error
        /// with StatusMsg "failure" otherwise. It performs the same session validation as the save
        /// method but reads fewer columns.
        /// </summary>
        public string TourPlan_CheckDuplicate_By_Date(string requestData)
        {
            string result = "";
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> objAlerts = new List<Dictionary<string, object>>();
            Dictionary<string, object> objAlert;

            List<Dictionary<string, object>> Usage_Record = new List<Dictionary<string, object>>();
            Dictionary<string, object> record;
            try
            {
                DataSet dsReqData = Helper.convertJsonStringToDataSet(requestData);
                if (dsReqData.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = dsReqData.Tables[0];
                    if (reqData.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (reqData.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (reqData.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (reqData.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");
                    if (reqData.Columns.Contains("TourPlanName") == false) throw new Exception("TourPlanName Missing");
                    if (reqData.Columns.Contains("TourPlanDate") == false) throw new Exception("TourPlanDate Missing");

                    string employeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(reqData.Rows[0]["SessionId"]);

                    string[] paramNames = { "@EmployeeId"};
                    object[] paramValues = { employeeId };

                    List<SqlParameter> paramCollections = new List<SqlParameter>();
                    paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

                    object objValidSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramCollections.ToArray());

                    if (objValidSession != null)
                    {
                        // The same '|' split and helper comparison as in the save method; a stored
                        // value without a separator throws and is reported as an error.
                        string[] DBSessionId = Convert.ToString(objValidSession).Split('|');
                        string validSessionId = Helper.Generate_N_Validate_Session(DBSessionId[0], DBSessionId[1]);

                        if (validSessionId == sessionId)
                        {
                            long lEmployeeId = Convert.ToInt64(employeeId);

                            long iTourPlanId = Convert.ToInt64(reqData.Rows[0]["TourPlanId"]);
                            string TourPlanName = Convert.ToString(reqData.Rows[0]["TourPlanName"]);
                            string TourPlanDate = Convert.ToString(reqData.Rows[0]["TourPlanDate"]);

                            // The date must use the same dd/MM/yyyy format as in the save method,
                            // otherwise ParseExact throws FormatException.
                            DateTime iTourPlanDate = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            // An empty PreferredDay is passed here, unlike the save method, so any
                            // weekday matching in the procedure receives "" for this check.
                            int iDuplicate = TourPlan_CheckDuplicate(iTourPlanId, TourPlanName, lEmployeeId, "",iTourPlanDate);
                            if (iDuplicate <= 0)
                            {
                                objAlert = new Dictionary<string, object>();
                                objAlert.Add("Status", "success");
                                objAlert.Add("StatusMsg", "success");

                                objAlerts.Add(objAlert);
                                result = jsSerializer.Serialize(objAlerts);
                            }
                            else
                                throw new Exception("failure");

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
                objAlert = new Dictionary<string, object>();
                objAlert.Add("Status", "error");
                objAlert.Add("StatusMsg", ex.Message.ToString());

                objAlerts.Add(objAlert);
                result = jsSerializer.Serialize(objAlerts);
            }
            return result;
        }

        /// <summary>
        /// Runs the TourPlan_CheckDuplicate procedure and returns its scalar as a count. Callers
        /// treat 0 or less as no clash. A null scalar converts to 0, and a value above 32767 makes
        /// Convert.ToInt16 throw OverflowException.
        /// </summary>
        public int TourPlan_CheckDuplicate(long TourPlanId, string TourPlanName, long EmployeeId, string PreferredDay, DateTime TourPlanDate)
        {
            string[] paramNames = { "@TourPlanId", "@TourPlanName", "@EmployeeId", "@PreferredDay", "@TourPlanDate" };
            object[] paramValues = { TourPlanId, TourPlanName, EmployeeId, PreferredDay, TourPlanDate };

            List<SqlParameter> paramCollections = new List<SqlParameter>();
            paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

            return Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_CheckDuplicate", paramCollections.ToArray()));
        }

        /// <summary>
        /// Same parameters as TourPlan_CheckDuplicate but calls the _v2 procedure and converts the
        /// scalar to Int64, so a larger value such as a record id fits. A null scalar converts to
        /// 0, while DBNull makes Convert.ToInt64 throw.
        /// </summary>
        public long TourPlan_CheckDuplicate_v2(long TourPlanId, string TourPlanName, long EmployeeId, string PreferredDay, DateTime TourPlanDate)
        {
            string[] paramNames = { "@TourPlanId", "@TourPlanName", "@EmployeeId", "@PreferredDay", "@TourPlanDate" };
            object[] paramValues = { TourPlanId, TourPlanName, EmployeeId, PreferredDay, TourPlanDate };

            List<SqlParameter> paramCollections = new List<SqlParameter>();
            paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

            return Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_CheckDuplicate_v2", paramCollections.ToArray()));
        }

        /// <summary>
        /// Asks the TourPlan_Exists_4_Deviation procedure about an employee's plan on a given date
        /// and returns its scalar as a long.
        /// </summary>
        public long TourPlan_Exists_4_Deviation(long EmployeeId, DateTime TourPlanDate)
        {
            string[] paramNames = { "@EmployeeId", "@TourPlanDate"};
            object[] paramValues = { EmployeeId, TourPlanDate };

            List<SqlParameter> paramCollections = new List<SqlParameter>();
            paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

            object iDuplicate = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Exists_4_Deviation", paramCollections.ToArray());

            // Both DBNull (a NULL first column) and null (no rows) map to 0, so callers get 0
            // rather than an exception when nothing is found.
            return iDuplicate == DBNull.Value ? 0 : iDuplicate == null ? 0 : Convert.ToInt64(iDuplicate);
        }

        /// <summary>
        /// Returns the employee's tour plans for one month and year as {responseData: [...],
        /// Status: "success"}. An empty result is reported as the error "No Records Found." rather
        /// than as an empty list.
        /// </summary>
        public string TourPlan_Get_List_By_EmployeeId(string requestData)
        {
            string result = "";

            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> objResult = new List<Dictionary<string, object>>();
            Dictionary<string, object> record;

            List<Dictionary<string, object>> mainRecord = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsReqData = Helper.convertJsonStringToDataSet(requestData);
                if (dsReqData.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = dsReqData.Tables[0];
                    if (reqData.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (reqData.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (reqData.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (reqData.Columns.Contains("iMonth") == false) throw new Exception("iMonth Missing");
                    if (reqData.Columns.Contains("iYear") == false) throw new Exception("iYear Missing");

                    string employeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(reqData.Rows[0]["SessionId"]);
                    // Month and year go through Convert.ToInt16, so non-numeric text throws. The
                    // range of the values is not checked here and is left to the procedure.
                    int iMonth = Convert.ToInt16(reqData.Rows[0]["iMonth"]);
                    int iYear = Convert.ToInt16(reqData.Rows[0]["iYear"]);
                    string[] paramNames = { "@EmployeeId" };
                    object[] paramValues = { employeeId };

                    List<SqlParameter> paramCollections = new List<SqlParameter>();
                    paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

                    object objValidSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramCollections.ToArray());

                    if (objValidSession != null)
                    {
                        string[] DBSessionId = Convert.ToString(objValidSession).Split('|');
                        string validSessionId = Helper.Generate_N_Validate_Session(DBSessionId[0], DBSessionId[1]);

                        if (validSessionId == sessionId)
                        {
                            object[] paramValuesS = { employeeId, iMonth, iYear };
                            string[] paramNamesS = { "@EmployeeId", "@iMonth", "@iYear" };

                            paramCollections = new List<SqlParameter>();
                            paramCollections = SqlHelper.Set_SQL_Parameters(paramNamesS, paramValuesS);

                            // Uses the first table of the procedure's result; any further tables
                            // are ignored.
                            DataSet dsData = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_EmployeeId_4_App", paramCollections.ToArray());
                            if (dsData.Tables.Count > 0 && dsData.Tables[0].Rows.Count > 0)

                            {
                                foreach (DataRow dr in dsData.Tables[0].Rows)
                                {
                                    record = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsData.Tables[0].Columns)
                                    {
                                        // Only the listed columns are copied, so any other column
                                        // the procedure returns is dropped from the response.
                                        // BPCount is renamed to BusinessPartnerCount. TourPlanDate
                                        // is reformatted to dd/MM/yyyy, and a NULL TourPlanDate
                                        // makes Convert.ToDateTime throw InvalidCastException.
                                        // Only StateName and CityName turn NULL into "".
                                        if (Convert.ToString(dc.ColumnName) == "TourPlanId")
                                            record.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "TourPlanName")
                                            record.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "PreferredDay")
                                            record.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "TourPlanDate")
                                            record.Add(dc.ColumnName, Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(dc.ColumnName) == "BPCount")
                                            record.Add("BusinessPartnerCount", dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "IsApproved")
                                            record.Add(dc.ColumnName, dr[dc]);
                                        else if(Convert.ToString(dc.ColumnName) == "StateName")
                                            record.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "CityName")
                                            record.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                    }
                                    objResult.Add(record);
                                }

                                // Wrapping the list in a one-element array keeps the success
                                // response the same outer shape as the error response, which is
                                // also an array.
                                Dictionary<string, object> objResult2 = new Dictionary<string, object>();
                                objResult2.Add("responseData", objResult);
                                objResult2.Add("Status", "success");
                                mainRecord.Add(objResult2);

                                result = jsSerializer.Serialize(mainRecord);
                                result = result.Replace(@"\u0026", "&");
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
                // The error object is added to the same objResult list used for records. At this
                // point it is empty in every failure path except a failure inside the record loop.
                Dictionary<string, object> objErrorResult = new Dictionary<string, object>();

                objErrorResult.Add("Status", "error");
                objErrorResult.Add("StatusMsg", ex.Message);

                objResult.Add(objErrorResult);

                result = jsSerializer.Serialize(objResult);
            }
            // The final replacement runs on both success and error output and turns any remaining
            // "u0026" text into "&".
            return result.Replace(@"u0026", "&");
        }

        /// <summary>
        /// Returns one tour plan for editing as {tourData, tourdetailData, Status}: the plan's
        /// header rows and its detail rows. A missing header yields "No Records Found.", while a
        /// plan with no detail rows still succeeds with an empty tourdetailData list.
        /// </summary>
        public string TourPlan_Get_List_By_TourPlanId(string requestData)
        {
            string result = "";

            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> objIssueMainResult = new List<Dictionary<string, object>>();
            Dictionary<string, object> record;

            List<Dictionary<string, object>> objIssueDetailSubResult = new List<Dictionary<string, object>>();

            List<Dictionary<string, object>> mainRecord = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsReqData = Helper.convertJsonStringToDataSet(requestData);
                if (dsReqData.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = dsReqData.Tables[0];
                    if (reqData.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (reqData.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (reqData.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (reqData.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");

                    string employeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(reqData.Rows[0]["SessionId"]);

                    string[] paramNames = { "@EmployeeId" };
                    object[] paramValues = { employeeId };

                    List<SqlParameter> paramCollections = new List<SqlParameter>();
                    paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

                    object objValidSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramCollections.ToArray());

                    if (objValidSession != null)
                    {
                        string[] DBSessionId = Convert.ToString(objValidSession).Split('|');
                        string validSessionId = Helper.Generate_N_Validate_Session(DBSessionId[0], DBSessionId[1]);

                        if (validSessionId == sessionId)
                        {
                            // The plan is loaded by id only; the employee id in the request is
                            // used for the session check and is not passed to the plan queries.
                            long lTourPlanId = Convert.ToInt64(reqData.Rows[0]["TourPlanId"]);

                            string[] paramNamesS = { "@TourPlanId" };
                            object[] paramValuesS = { lTourPlanId };

                            paramCollections = new List<SqlParameter>();
                            paramCollections = SqlHelper.Set_SQL_Parameters(paramNamesS, paramValuesS);

                            // The header procedure's first table supplies tourData; an empty
                            // result throws "No Records Found." before the detail query runs.
                            DataSet dsData = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_by_TourPlanId_4_APP", paramCollections.ToArray());

                            if (dsData.Tables.Count > 0 && dsData.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsData.Tables[0].Rows)
                                {
                                    record = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsData.Tables[0].Columns)
                                    {
                                        // Every column is copied, with NULL values turned into "".
                                        // The two date columns are also reformatted to dd/MM/yyyy,
                                        // which drops their time part.
                                        if (Convert.ToString(dc.ColumnName) == "TourPlanDate")
                                            record.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(dc.ColumnName) == "ApprovalDateTime")
                                            record.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        else
                                            record.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);                                       
                                    }
                                    objIssueMainResult.Add(record);
                                }

                                // The detail query is given the same @TourPlanId parameter list
                                // that was used for the header query.
                                DataSet dsDetailData = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_by_TourPlanId_4_APP_4_Edit", paramCollections.ToArray());
                                if (dsDetailData.Tables.Count > 0 && dsDetailData.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dsDetailData.Tables[0].Rows)
                                    {
                                        record = new Dictionary<string, object>();
                                        foreach (DataColumn dc in dsDetailData.Tables[0].Columns)
                                        {
                                            // Detail columns are copied as returned, with no
                                            // renaming or date formatting, and NULL values become
                                            // "".
                                            record.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : dr[dc]);
                                        }
                                        objIssueDetailSubResult.Add(record);
                                    }
                                }

                                // tourData is a list, so a header procedure that returns several
                                // rows yields several entries under it.
                                Dictionary<string, object> objIssueResult = new Dictionary<string, object>();
                                objIssueResult.Add("tourData", objIssueMainResult);
                                objIssueResult.Add("tourdetailData", objIssueDetailSubResult);
                                objIssueResult.Add("Status", "success");
                                mainRecord.Add(objIssueResult);

                                result = jsSerializer.Serialize(mainRecord);
                                result = result.Replace(@"\u0026", "&");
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
                // Errors are appended to objIssueMainResult. If the failure happened after header
                // rows were collected, those rows are serialized together with the error object.
                Dictionary<string, object> objErrorResult = new Dictionary<string, object>();

                objErrorResult.Add("Status", "error");
                objErrorResult.Add("StatusMsg", ex.Message);

                objIssueMainResult.Add(objErrorResult);

                result = jsSerializer.Serialize(objIssueMainResult);
            }

           return result.Replace(@"u0026", "&");
        }
        

        /// <summary>
        /// Deletes a tour plan by id after the usual session check and returns a one-element array
        /// with the status.
        /// </summary>
        public string TourPlan_Delete_By_TourPlanId(string requestData)
        {
            string result = "";

            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> objResult = new List<Dictionary<string, object>>();
            Dictionary<string, object> record;

            List<Dictionary<string, object>> mainRecord = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsReqData = Helper.convertJsonStringToDataSet(requestData);
                if (dsReqData.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = dsReqData.Tables[0];
                    if (reqData.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (reqData.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (reqData.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (reqData.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");

                    string employeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(reqData.Rows[0]["SessionId"]);
                    string[] paramNames = { "@EmployeeId" };
                    object[] paramValues = { employeeId };

                    List<SqlParameter> paramCollections = new List<SqlParameter>();
                    paramCollections = SqlHelper.Set_SQL_Parameters(paramNames, paramValues);

                    object objValidSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paramCollections.ToArray());

                    if (objValidSession != null)
                    {

                        string[] DBSessionId = Convert.ToString(objValidSession).Split('|');
                        string validSessionId = Helper.Generate_N_Validate_Session(DBSessionId[0], DBSessionId[1]);
                        if (validSessionId == sessionId)
                        {
                            // The plan id comes only from the request; ownership of the plan is
                            // not compared with the employee id here.
                            long lTourPlanId = Convert.ToInt64(reqData.Rows[0]["TourPlanId"]);

                            string[] paramNamesI = { "@TourPlanId" };
                            object[] paramValuesI = { lTourPlanId };

                            paramCollections = new List<SqlParameter>();
                            paramCollections = SqlHelper.Set_SQL_Parameters(paramNamesI, paramValuesI);

                            // The outcome of ExecuteNonQuery is not inspected, so an id that
                            // matches nothing still returns the success message below.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Delete_By_TourPlanId", paramCollections.ToArray());

                            Dictionary<string, object> objAlert = new Dictionary<string, object>();
                            objAlert.Add("Status", "success");
                            objAlert.Add("StatusMsg", "Tour Plan successfully deleted.");

                            mainRecord.Add(objAlert);
                            result = jsSerializer.Serialize(mainRecord);
                            result = result.Replace(@"\u0026", "&");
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
                    // As in the other methods, an empty first table echoes the raw request text
                    // back as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error object goes into objResult while the success object goes into
                // mainRecord; both are serialized as a one-element array, so clients see the same
                // shape either way.
                Dictionary<string, object> objErrorResult = new Dictionary<string, object>();

                objErrorResult.Add("Status", "error");
                objErrorResult.Add("StatusMsg", ex.Message);

                objResult.Add(objErrorResult);

                result = jsSerializer.Serialize(objResult);
            }

            return result;
        }

        #endregion
    }
}
