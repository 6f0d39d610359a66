/*
 * Handles the mobile app's tour-plan and field-visit requests. Each method takes a JSON request
 * string and returns a JSON array string. Every method turns the request into a DataSet with
 * Helper.convertJsonStringToDataSet and checks for required columns. It then authenticates by
 * reading a "sessionTime|deviceId" value from Login_Get_By_EmployeeId_4_App_Authentication,
 * rebuilding the session token with Helper.Generate_N_Validate_Session and comparing it with the
 * SessionId the client sent. Only after that does it call the feature's stored procedures through
 * SqlHelper on the shared connString. Every failure is thrown as an exception and caught at the
 * end of the method, which returns a single object with Status "error" and the exception message
 * as StatusMsg.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Device.Location;
using System.Web.Script.Serialization;
using System.Net.Security;
using System.Linq;
using System.Net.Sockets;

namespace SynoLia
{    
    public partial class Service1 : IService1
    {
        #region Tour Plan

        /// <summary>
        /// Returns the employee's tour plan rows for one date, plus the detail rows of a plan, as
        /// one object holding tourData, tourdetailData and Status. If the date query returns
        /// several plan rows, detail is fetched only for the TourPlanId of the last row.
        /// </summary>
        public string TourPlan_Get_List_By_EmployeeId_N_TourPlanDate(string requestData)
        {
            string response = "";
            JavaScriptSerializer js = new JavaScriptSerializer();

            // Also collects the error object in the catch block, so an exception thrown after plan
            // rows were added gives an error array that still contains those rows.
            List<Dictionary<string, object>> tourData = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> tourdetailData = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;

            List<Dictionary<string, object>> finalResult = new List<Dictionary<string, object>>();

            try
            {
                // Any exception in the conversion or in the later indexing, such as a request with
                // no tables, ends in the catch block and comes back as an error object.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    //Checking Coulmns
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    // DataColumnCollection name lookups ignore case when there is no exact match,
                    // so this "SessionID" check and the later read of "SessionId" reach the same
                    // column.
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    // Only the first row of the first table is read; any further request rows are
                    // ignored.
                    string employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    // ExecuteScalar yields the first column of the first row, or null when the
                    // employee has no login row, which leads to the "Invalid SessionId or
                    // EmployeeId." error.
                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (result != null)
                    {
                        // The stored value must contain a '|'; without one, indexing [1] throws
                        // and the catch turns that into an error response.
                        string sessionTime = Convert.ToString(result).Split('|')[0];
                        string deviceId = Convert.ToString(result).Split('|')[1];

                        // The token is recomputed on the server from the stored session time and
                        // device id, and only an exact, case-sensitive string match with the
                        // client's SessionId lets the request through.
                        string newSName = Helper.Generate_N_Validate_Session(sessionTime, deviceId);
                        if (newSName == sessionId)
                        {
                            // Holds the plan id used for the detail query. It is overwritten for
                            // every column of every plan row, so it ends with the last row's
                            // value.
                            Int64 TourPlanId = 0;

                            //Get Tour Plan Details
                            DateTime tourplanDate = DateTime.ParseExact(Convert.ToString(dt.Rows[0]["TourPlanDate"]), "dd/MM/yyyy", CultureInfo.InvariantCulture);

                            // TourPlanDate is not in the required-column checks, so a request
                            // without it fails on the row read above. A value that is not
                            // day/month/four-digit-year with slashes fails ParseExact; both cases
                            // land in the catch.
                            paramName = new string[] { "@TourPlanDate", "@EmployeeId" };
                            paramValue = new object[] { tourplanDate, employeeId };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                            DataSet dsById = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_by_TourPlanDate_4_APP", parameters.ToArray());
                            // Both checks are needed: a procedure that returns no result set
                            // leaves Tables empty, and indexing Tables[0] would throw.
                            if (dsById.Tables.Count > 0 && dsById.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow r in dsById.Tables[0].Rows)
                                {
                                    row = new Dictionary<string, object>();
                                    foreach (DataColumn col in dsById.Tables[0].Columns)
                                    {
                                        // Requires the result set to have a TourPlanId column;
                                        // without it this throws on the first column of the first
                                        // row.
                                        TourPlanId = Convert.ToInt64(r["TourPlanId"]);                                                                              
                                        
                                        // The two date columns are reduced to dd/MM/yyyy text and
                                        // lose their time part. A DBNull in any column becomes an
                                        // empty string, so the client never receives null values.
                                        if (Convert.ToString(col.ColumnName) == "TourPlanDate")
                                            row.Add(col.ColumnName, (r[col] == DBNull.Value) ? "" : Convert.ToDateTime(r[col]).ToString("dd/MM/yyyy"));
                                        else if (Convert.ToString(col.ColumnName) == "ApprovalDateTime")
                                            row.Add(col.ColumnName, (r[col] == DBNull.Value) ? "" : Convert.ToDateTime(r[col]).ToString("dd/MM/yyyy"));
                                        else
                                            row.Add(col.ColumnName, (r[col] == DBNull.Value) ? "" : r[col]);
                                    }
                                    tourData.Add(row);
                                }

                                paramName = new string[] { "@TourPlanId" };
                                paramValue = new object[] { TourPlanId };
                                parameters = new List<SqlParameter>();
                                parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                                // Detail rows come from the single TourPlanId kept above, not from
                                // every plan row returned.
                                DataSet dsdetailById = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_by_TourPlanId_4_APP", parameters.ToArray());
                                // An empty detail result is not an error; tourdetailData is then
                                // serialized as an empty array next to the plan rows.
                                if (dsdetailById.Tables.Count > 0 && dsdetailById.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow r in dsdetailById.Tables[0].Rows)
                                    {
                                        row = new Dictionary<string, object>();
                                        foreach (DataColumn col in dsdetailById.Tables[0].Columns)
                                        {
                                                row.Add(col.ColumnName, (r[col] == DBNull.Value) ? "" : r[col]);
                                        }
                                        tourdetailData.Add(row);
                                    }
                                }

                                // Success shape: an array with one object whose keys are tourData
                                // (list of plan rows), tourdetailData (list of detail rows) and
                                // Status.
                                var finalDict = new Dictionary<string, object>();
                                finalDict.Add("tourData", tourData);
                                finalDict.Add("tourdetailData", tourdetailData);

                                finalDict.Add("Status", "success");
                                finalResult.Add(finalDict);

                                response = js.Serialize(finalResult);
                                response = response.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Raised when the date query yields no table or no rows, so a date
                                // with no plan is reported as an error rather than an empty list.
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
                    // When the request's first table has no rows, the error message is the raw
                    // request text itself.
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", e.Message.ToString());

                tourData.Add(row);

                // The error response is the tourData list itself, so it has no
                // tourData/tourdetailData wrapper like the success shape.
                response = js.Serialize(tourData);
            }
            // Runs on both the success and the error path; on the success path the escaped form
            // was already replaced above.
            return response.Replace("u0026", "&"); ;
        }

        /// <summary>
        /// Records an off-plan visit. It finds the business partner behind an existing tour plan
        /// detail and adds that partner as an approved detail on the employee's plan for the given
        /// date. If the employee has no plan for that date, the plan header is created first.
        /// </summary>
        public string TourPlan_Save_4_Deviation(string requestData)
        {
            string response = "";
            JavaScriptSerializer js = new JavaScriptSerializer();

            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictResult;

            List<Dictionary<string, object>> finalResult = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    //Checking Coulmns
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    // Unlike the read method, this one requires TourPlanDate up front, because the
                    // plan name, week and day are all derived from it.
                    if (!dt.Columns.Contains("TourPlanDate"))
                        throw new Exception("TourPlanDate Missing");
                    if (!dt.Columns.Contains("TourPlanDetailId"))
                        throw new Exception("TourPlanDetailId Missing");

                    string employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (result != null)
                    {
                        string sessionTime = Convert.ToString(result).Split('|')[0];
                        string deviceId = Convert.ToString(result).Split('|')[1];

                        string newSName = Helper.Generate_N_Validate_Session(sessionTime, deviceId);
                        if (newSName == sessionId)
                        {
                            //Get In Request Data

                            Int64 EmployeeId = Convert.ToInt64(employeeId);

                            // The incoming TourPlanDetailId is used only to look up its business
                            // partner; the new detail row gets its own save below.
                            Int64 TourPlanDetailId = Convert.ToInt64(dt.Rows[0]["TourPlanDetailId"]);

                            // Convert.ToInt64 of a null scalar gives 0, so a detail id with no
                            // matching row yields BusinessPartnerId 0. A DBNull value would
                            // instead throw and end in the catch.
                            Int64 BusinessPartnerId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Get_BusinessPartnerId_By_TourPlanDetailId", TourPlanDetailId));
                            // Converted through Int16, so a CustomerTypeId outside -32768..32767
                            // throws OverflowException before any plan is saved.
                            Int32 CustomerTypeId = Convert.ToInt16(SqlHelper.ExecuteScalar(connString, "BusinessPartnerMaster_Get_CustomerTypeId_By_BusinessPartnerId", BusinessPartnerId));

                            // State, city and area ids are sent to TourPlan_Save as 0. TourPlanId
                            // starts at 0 and is replaced by the id that procedure returns.
                            Int64 StateId = 0;
                            Int64 CityId = 0;
                            Int64 CityAreaId = 0;
                            Int64 TourPlanId = 0;

                            // Built from the raw request text before the date is validated. A date
                            // typed as two-digit day, two-digit month and four-digit year gives
                            // "TPN" followed by those eight digits in the same order.
                            String TourPlanName = "TPN" + Convert.ToString(dt.Rows[0]["TourPlanDate"]).Replace("/", "");
                            String TourPlanDate = Convert.ToString(dt.Rows[0]["TourPlanDate"]);
                            String Remark = "Deviation Executed";
                            // The same text parsed as a date; a malformed date throws
                            // FormatException here, after the name was built but before anything
                            // is written.
                            DateTime tourPlanDateTime = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            int WeekOfMonth = tourPlanDateTime.GetWeekOfMonth();
                            // "dddd" gives the full weekday name, formatted with the thread's
                            // current culture because no culture is passed to ToString.
                            String preferredDay = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("dddd");

                            // A result of 0 is taken to mean the employee has no plan for that
                            // date; any other value is the plan the detail is added to.
                            Int64 IfExistingTourPlanId = TourPlan_Exists_4_Deviation(EmployeeId, tourPlanDateTime);

                            if (IfExistingTourPlanId == 0)
                            {
                                // Both manager employee ids are sent as 0 when the header is
                                // created from a deviation.
                                paramName = new string[] { "@TourPlanId", "@TourPlanName", "@EmployeeId", "@PreferredDay", "@TourPlanDate", "@Remark", "@StateId", "@CityId", "@CityAreaId", "@CustomerTypeId", "@RMEmployeeId", "@ZMEmployeeId", "@WeekOfMonth" };
                                paramValue = new object[] { TourPlanId, TourPlanName, EmployeeId, preferredDay, tourPlanDateTime, Remark, StateId, CityId, CityAreaId, CustomerTypeId, 0, 0, WeekOfMonth };
                                parameters = new List<SqlParameter>();
                                parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                                // A null scalar converts to 0, which skips the detail save below;
                                // the method still reports success.
                                TourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Save", parameters.ToArray()));

                                if (TourPlanId > 0)
                                {
                                    // A partner id of 0, for example when the detail lookup found
                                    // nothing, means no detail row is written on this branch.
                                    if (BusinessPartnerId > 0)
                                    {
                                        paramName = new string[] { "@TourPlanId", "@BusinessPartnerId", "@IsApproved" , "@RMEmployeeId", "@ZMEmployeeId"};
                                        // Deviation details are saved with IsApproved true, with
                                        // both manager ids as 0.
                                        paramValue = new object[] { TourPlanId, BusinessPartnerId, true, 0 , 0};
                                        parameters = new List<SqlParameter>();
                                        parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save", parameters.ToArray());
                                    }
                                }
                            }
                            else
                            {
                                // Existing plan: the detail is saved through the positional
                                // overload. The values are in the same order as the named
                                // parameters of the new-plan branch, and BusinessPartnerId is
                                // passed through as resolved.
                                SqlHelper.ExecuteNonQuery(connString,"TourPlan_Detail_Save", IfExistingTourPlanId, BusinessPartnerId, true, 0 , 0);
                            }

                            // Success is reported whenever no exception occurred, including the
                            // branches where no detail row was written.
                            dictResult = new Dictionary<string, object>();
                            dictResult.Add("Status", "success");
                            dictResult.Add("StatusMsg", "success");
                            resultList.Add(dictResult);
                            response = js.Serialize(resultList);
                        }
                        else
                            throw new Exception("Invalid SessionId or SessionId is not valid");
                    }
                    else
                    {
                        // Reached when the employee has no login row; it uses the same message as
                        // a token mismatch.
                        throw new Exception("Invalid SessionId or SessionId is not valid");
                    }
                }
                else
                {
                    // In this method an empty request table is reported with a fixed message
                    // instead of echoing the request text.
                    throw new Exception("Invalid SessionId or EmployeeId");
                }
            }
            catch (Exception ex)
            {
                dictResult = new Dictionary<string, object>();
                dictResult.Add("Status", "error");
                dictResult.Add("StatusMsg", ex.Message.ToString());
                resultList.Add(dictResult);
                response = js.Serialize(resultList);
            }
            return response;
        }

        /// <summary>
        /// Adds each business partner listed in the request's PlanDetails table as a detail row of
        /// an existing tour plan identified by TourPlanId.
        /// </summary>
        public string TourPlan_Save_From_FieldVisit(string requestData)
        {
            string response = "";
            JavaScriptSerializer js = new JavaScriptSerializer();

            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictResult;

            List<Dictionary<string, object>> finalResult = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // Looked up by name, so a request without a "PlanDetails" table gives null
                    // here. The Columns check below then throws and the catch reports the
                    // exception message.
                    DataTable dt1 = ds.Tables["PlanDetails"];

                    //Checking Coulmns
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanId"))
                        throw new Exception("TourPlanId Missing");
                    if (!dt.Columns.Contains("TourPlanName"))
                        throw new Exception("TourPlanName Missing");
                    if (!dt.Columns.Contains("TourPlanDate"))
                        throw new Exception("TourPlanDate Missing");

                    if (!dt1.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing in Tour Plan Details");

                    string employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (result != null)
                    {
                        string sessionTime = Convert.ToString(result).Split('|')[0];
                        string deviceId = Convert.ToString(result).Split('|')[1];

                        string newSName = Helper.Generate_N_Validate_Session(sessionTime, deviceId);
                        if (newSName == sessionId)
                        {
                            //Get In Request Data
                            bool IsNewPlan = false;

                            Int64 EmployeeId = Convert.ToInt64(employeeId);
                            // A TourPlanId of 0 or less is rejected further down, so this method
                            // never creates a plan header.
                            Int64 TourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);
                            
                            // True for every id that passes the check below, so the details in the
                            // loop are always saved with IsApproved true.
                            IsNewPlan = (TourPlanId > 0) ? true : false;

                            if (TourPlanId > 0)
                            {
                                bool isApprooved = IsNewPlan;
                                // Each row is saved in its own procedure call. If a later row
                                // throws, for example on a DBNull partner id, the rows already
                                // saved stay saved and the response is an error.
                                foreach (DataRow r in dt1.Rows)
                                {
                                    Int64 BusinessPartnerId = Convert.ToInt64(r["BusinessPartnerId"]);
                                    // Rows with a partner id of 0 or less are skipped silently. An
                                    // empty PlanDetails table therefore saves nothing and still
                                    // returns success.
                                    if (BusinessPartnerId > 0)
                                    {
                                        paramName = new string[] { "@TourPlanId", "@BusinessPartnerId", "@IsApproved", "@RMEmployeeId", "@ZMEmployeeId" };
                                        paramValue = new object[] { TourPlanId, BusinessPartnerId, isApprooved, 0, 0 };
                                        parameters = new List<SqlParameter>();
                                        parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save", parameters.ToArray());
                                    }
                                }

                                dictResult = new Dictionary<string, object>();
                                dictResult.Add("Status", "success");
                                dictResult.Add("StatusMsg", "Tour Plan successfully created");
                                resultList.Add(dictResult);
                                response = js.Serialize(resultList);
                            }
                            else
                            {
                                // Reached for a TourPlanId of 0 or less after authentication has
                                // succeeded.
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                dictResult = new Dictionary<string, object>();
                dictResult.Add("Status", "error");
                dictResult.Add("StatusMsg", e.Message.ToString());
                resultList.Add(dictResult);
                response = js.Serialize(resultList);
            }
            return response;
        }

        /// <summary>
        /// Adds a list of existing business partners to an existing tour plan as approved details.
        /// It follows the same path as TourPlan_Save_From_FieldVisit but does not require
        /// TourPlanName or TourPlanDate in the request.
        /// </summary>
        public string TourPlan_Save_Existing_BusinessPartner_List_From_FieldVisit(string requestData)
        {
            string response = "";
            JavaScriptSerializer js = new JavaScriptSerializer();

            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictResult;

            List<Dictionary<string, object>> finalResult = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // Null when the request has no "PlanDetails" table; the column check below
                    // then throws into the catch block.
                    DataTable dt1 = ds.Tables["PlanDetails"];

                    //Checking Coulmns
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanId"))
                        throw new Exception("TourPlanId Missing");

                    if (!dt1.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing in Tour Plan Details");

                    string employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (result != null)
                    {
                        string sessionTime = Convert.ToString(result).Split('|')[0];
                        string deviceId = Convert.ToString(result).Split('|')[1];

                        string newSName = Helper.Generate_N_Validate_Session(sessionTime, deviceId);
                        if (newSName == sessionId)
                        {
                            //Get In Request Data
                            bool isNewPlan = false;

                            Int64 EmployeeId = Convert.ToInt64(employeeId);
                            Int64 TourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);

                            // Always true once the TourPlanId check passes, so every detail row
                            // below is written as approved.
                            isNewPlan = (TourPlanId > 0) ? true : false;

                            if (TourPlanId > 0)
                            {
                                bool isApprooved = isNewPlan;
                                // One save per row with a positive partner id. Rows saved before a
                                // failing row remain saved, and an empty table still reports
                                // success.
                                foreach (DataRow r in dt1.Rows)
                                {
                                    Int64 BusinessPartnerId = Convert.ToInt64(r["BusinessPartnerId"]);
                                    if (BusinessPartnerId > 0)
                                    {
                                        paramName = new string[] { "@TourPlanId", "@BusinessPartnerId", "@IsApproved", "@RMEmployeeId", "@ZMEmployeeId" };
                                        paramValue = new object[] { TourPlanId, BusinessPartnerId, isApprooved, 0, 0 };
                                        parameters = new List<SqlParameter>();
                                        parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save", parameters.ToArray());
                                    }
                                }

                                dictResult = new Dictionary<string, object>();
                                dictResult.Add("Status", "success");
                                dictResult.Add("StatusMsg", "Tour Plan successfully created");
                                resultList.Add(dictResult);
                                response = js.Serialize(resultList);
                            }
                            else
                            {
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                dictResult = new Dictionary<string, object>();
                dictResult.Add("Status", "error");
                dictResult.Add("StatusMsg", e.Message.ToString());
                resultList.Add(dictResult);
                response = js.Serialize(resultList);
            }
            return response;
        }

        #endregion

        #region Visit

        /// <summary>
        /// Saves a visit header (date, travel mode, vehicle and tour plan) for an authenticated
        /// employee and returns the VisitId produced by the Visit_Save procedure.
        /// </summary>
        public string Visit_Save(string requestData)
        {
            string response = "";
            JavaScriptSerializer js = new JavaScriptSerializer();

            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictResult;

            List<Dictionary<string, object>> finalResult = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    //Checking Coulmns
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("VisitId"))
                        throw new Exception("VisitId Missing");
                    if (!dt.Columns.Contains("TourPlanId"))
                        throw new Exception("TourPlanId Missing");
                    if (!dt.Columns.Contains("TravelMode"))
                        throw new Exception("TravelMode Missing");
                    if (!dt.Columns.Contains("VehicleRegistrationNo"))
                        throw new Exception("VehicleRegistrationNo Missing");
                    if (!dt.Columns.Contains("VisitDate"))
                        throw new Exception("VisitDate Missing");
                    if (!dt.Columns.Contains("TravelledWithSenior"))
                        throw new Exception("TravelledWithSenior Missing");

                    string employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (result != null)
                    {
                        string sessionTime = Convert.ToString(result).Split('|')[0];
                        string deviceId = Convert.ToString(result).Split('|')[1];

                        string newSName = Helper.Generate_N_Validate_Session(sessionTime, deviceId);
                        if (newSName == sessionId)
                        {
                            // The incoming VisitId is sent to the procedure as given; the value
                            // returned to the client is whatever the procedure yields.
                            Int64 VisitId = Convert.ToInt64(dt.Rows[0]["VisitId"]);
                            // VisitDate must be day/month/four-digit year with slashes; anything
                            // else throws FormatException into the catch.
                            DateTime VisitDate = DateTime.ParseExact(Convert.ToString(dt.Rows[0]["VisitDate"]), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            string TravelMode = Convert.ToString(dt.Rows[0]["TravelMode"]);
                            String VehicleRegistrationNo = Convert.ToString(dt.Rows[0]["VehicleRegistrationNo"]);
                            Boolean TravelledWithSenior = false;
                            Int64 EmployeeId = Convert.ToInt64(employeeId);
                            Int64 TourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);


                            paramName = new string[] { "@VisitId", "@VisitDate", "@TravelMode", "@VehicleRegistrationNo", "@TravelledWithSenior", "@Remark", "@EmployeeId", "@TourPlanId" };
                            // Remark is always sent as an empty string.
                            paramValue = new object[] { VisitId, VisitDate, TravelMode, VehicleRegistrationNo, TravelledWithSenior, "", EmployeeId, TourPlanId };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                            // A null scalar converts to 0, so the client would receive "0" as the
                            // VisitId.
                            VisitId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Visit_Save", parameters.ToArray()));

                            dictResult = new Dictionary<string, object>();
                            dictResult.Add("Status", "success");
                            // The id is sent as a string, not a number, in the JSON response.
                            dictResult.Add("VisitId", VisitId.ToString());
                            resultList.Add(dictResult);
                            response = js.Serialize(resultList);                            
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
            catch (Exception e)
            {
                dictResult = new Dictionary<string, object>();
                dictResult.Add("Status", "error");
                dictResult.Add("StatusMsg", e.Message.ToString());
                resultList.Add(dictResult);
                response = js.Serialize(resultList);
            }
            return response;
        }

        /// <summary>
        /// Saves the detail rows of a visit. For each row of the request's VisitDetails table it
        /// writes a detail record, then a location and time record linked to the id that first save
        /// returns.
        /// </summary>
        public string VisitDetail_Save(string requestData)
        {
            string response = "";
            JavaScriptSerializer js = new JavaScriptSerializer();

            List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictResult;

            List<Dictionary<string, object>> finalResult = new List<Dictionary<string, object>>();

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // Null when the request has no "VisitDetails" table; the column checks below
                    // then throw into the catch.
                    DataTable dt1 = ds.Tables["VisitDetails"];

                    //Checking Coulmns
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("VisitId"))
                        throw new Exception("VisitId Missing");

                    // All these columns are checked before authentication, so a malformed detail
                    // table is rejected without touching the database.
                    if (!dt1.Columns.Contains("BMMeetingOptionsId"))
                        throw new Exception("BMMeetingOptionsId Missing");
                    if (!dt1.Columns.Contains("OtherRemark"))
                        throw new Exception("OtherRemark Missing");
                    if (!dt1.Columns.Contains("TourPlanDetailId"))
                        throw new Exception("TourPlanDetailId Missing");


                    if (!dt1.Columns.Contains("Latitude"))
                        throw new Exception("Latitude Missing");
                    if (!dt1.Columns.Contains("Longitude"))
                        throw new Exception("Longitude Missing");
                    if (!dt1.Columns.Contains("KMTravelled"))
                        throw new Exception("KMTravelled Missing");
                    if (!dt1.Columns.Contains("FromTime"))
                        throw new Exception("FromTime Missing");
                    if (!dt1.Columns.Contains("ToTime"))
                        throw new Exception("ToTime Missing");

                    string employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);

                    object result = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (result != null)
                    {
                        string sessionTime = Convert.ToString(result).Split('|')[0];
                        string deviceId = Convert.ToString(result).Split('|')[1];

                        string newSName = Helper.Generate_N_Validate_Session(sessionTime, deviceId);
                        if (newSName == sessionId)
                        {
                            Int64 VisitId = Convert.ToInt64(dt.Rows[0]["VisitId"]);                              
                            Int64 EmployeeId = Convert.ToInt64(employeeId);

                            // Rows are saved one by one with no rollback here. An exception on a
                            // later row leaves the earlier rows saved and returns an error.
                            foreach (DataRow r in dt1.Rows)
                            {
                                // Converted through Int16, so an option id outside the Int16 range
                                // throws OverflowException for that row.
                                int BMMeetingOptionId = Convert.ToInt16(r["BMMeetingOptionsId"]);
                                string OtherRemark = Convert.ToString(r["OtherRemark"]);
                                Int64 TourPlanDetailId = Convert.ToInt64(r["TourPlanDetailId"]);


                                // Coordinates and times are passed on as text without being parsed
                                // or range-checked here.
                                String Latitude = Convert.ToString(r["Latitude"]);
                                String Longitude = Convert.ToString(r["Longitude"]);
                                // Also converted through Int16; a distance above 32767 throws
                                // OverflowException.
                                Int32 KMTravelled = Convert.ToInt16(r["KMTravelled"]);
                                String FromTime = Convert.ToString(r["FromTime"]);
                                String ToTime = Convert.ToString(r["ToTime"]);

                                Int64 VisitDetailId = 0;

                                paramName = new string[] { "@VisitDetailId", "@VisitId", "@BMMeetingOptionId", "@OtherRemark", "@TourPlanDetailId" };
                                // VisitDetailId is sent as 0 and the procedure's scalar result
                                // becomes the id for the location row.
                                paramValue = new object[] { 0, VisitId, BMMeetingOptionId, OtherRemark, TourPlanDetailId };
                                parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                                // Must run before the location save, because that save links to
                                // the VisitDetailId returned here; a null result would link it to
                                // 0.
                                VisitDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Visit_Detail_Save", parameters.ToArray()));

                                paramName = new string[] { "@VisitDetailLatLongId", "@VisitDetailId", "@Latitude", "@Longitude", "@KMTravelled", "@FromTime", "@ToTime" };
                                paramValue = new object[] { 0, VisitDetailId, Latitude, Longitude, KMTravelled, FromTime, ToTime };
                                parameters = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                                // Stores this row's coordinates, kilometres and from/to times
                                // against the detail just created, again with 0 as the row's own
                                // id.
                                SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, "Visit_Detail_Latitude_Longitude_Save", parameters.ToArray());
                            }

                            dictResult = new Dictionary<string, object>();
                            dictResult.Add("Status", "success");
                            // Returned only after every row has gone through both saves.
                            dictResult.Add("StatusMsg", "Visit Details successfully saved");
                            resultList.Add(dictResult);
                            response = js.Serialize(resultList);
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
            catch (Exception e)
            {
                dictResult = new Dictionary<string, object>();
                dictResult.Add("Status", "error");
                dictResult.Add("StatusMsg", e.Message.ToString());
                resultList.Add(dictResult);
                response = js.Serialize(resultList);
            }
            return response;
        }
        #endregion
    }
}
