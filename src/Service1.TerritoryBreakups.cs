/*
 * Backs mobile-app endpoints for reviewing tour-plan expenses and for managing territory breakups.
 * Each public string method turns its JSON request into a DataSet with
 * Helper.convertJsonStringToDataSet, reads only the first row and answers with a JSON array built
 * by JavaScriptSerializer. Five of the six endpoints first authenticate the caller. They load
 * login data for EmployeeId, rebuild a session id with Helper.Generate_N_Validate_Session and
 * compare it with the supplied SessionId. Validation and lookup failures are thrown inside the
 * try, and the catch turns them into a one-entry array with Status "error" and the exception
 * message. All database work runs through SqlHelper stored-procedure calls on the shared
 * connString field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting.Contexts;
using System.Security.Policy;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Builds the expense-review view of one tour plan for a reviewer. The caller's session is
        /// checked against EmployeeId, and the plan's details are loaded for BMEmployeeId. For each
        /// detail that has travel data, one entry is added with names, start and end times, the
        /// first two GPS points and KM. The result is wrapped in a root object that also carries
        /// DA, fare, other-expense total and the GPS flag of BMEmployeeId.
        /// </summary>
        public string BM_Expense_Approval_Detail_By_TourPlanId_N_RM_v2(string requestData)
        {
            string serializedDRResult = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            // Gets one dictionary per tour-plan detail that has travel rows. In the catch it gets
            // the single error entry instead, and any detail entries added before the failure are
            // serialized ahead of it.
            List<Dictionary<string, object>> TourPlanDRInfo = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictRow;

            List<Dictionary<string, object>> aRootObject = new List<Dictionary<string, object>>();

            try
            {
                // Only Tables[0].Rows[0] of the converted request is used. If the conversion
                // yields no tables, the Tables[0] access throws and the caller gets the error
                // response.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    // DataColumnCollection lookups fall back to a case-insensitive match. So the
                    // "SessionID" check here and the "SessionId" read below address the same
                    // column.
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!dt.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");


                    // Convert.ToString turns DBNull into an empty string. A present but null field
                    // therefore passes the column check and reaches the stored procedures as "".
                    String employeeID = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String tourPlanId = Convert.ToString(dt.Rows[0]["TourPlanId"]);
                    String bmEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);

                    string[] param = new string[] { "@EmployeeId" };
                    object[] value1 = new object[]{ employeeID };

                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(param, value1);
                    // The login lookup is keyed only by the caller's EmployeeId. A null result
                    // means no login record and ends in the "Invalid SessionId or EmployeeId."
                    // error.
                    object empData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());
                    if (empData != null)
                    {
                        // These totals span all tour-plan details in the loop. totalDA and
                        // totalOtherExpense are overwritten rather than summed, so the response
                        // carries the values from the last detail that had travel data.
                        long wsPackage = 0;
                        double totalKMS = 0;
                        double totalDA = 0;
                        double totalOtherExpense = 0;

                        // The login record is a '|'-separated string, and its first two parts feed
                        // the session generator. A record with fewer than two parts throws
                        // IndexOutOfRangeException, which is reported as an error.
                        string[] loginData = Convert.ToString(empData).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(loginData[0], loginData[1]);
                        // The request is accepted only when the regenerated session id equals the
                        // one sent by the app, compared as exact, case-sensitive text.
                        if (newSessionId == sessionId)// Valid login employee
                        {
                            // The tour plan is loaded for BMEmployeeId, not for the authenticated
                            // caller. This lets one employee review another's plan once their own
                            // session checks out.
                            string[] paramT = new string[] { "@TourPlanId", "@EmployeeId" };
                            object[] valT = new object[] { tourPlanId, bmEmployeeId };
                            sqlParam = new List<SqlParameter>();
                            sqlParam = SqlHelper.Set_SQL_Parameters(paramT, valT);
                            DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense_v2", sqlParam.ToArray());

                            // Neither a missing result table nor an empty one returns success.
                            // Both go to "No Records Found." at the else branch.
                            if (dsEmployee.Tables.Count > 0 && dsEmployee.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dRow in dsEmployee.Tables[0].Rows)
                                {
                                    // 2. Fetch TourTravel Detail, On basis of TourPlanDetailId & tourdate and Fetch Details
                                    string[] paramS = new string[] { "@EmployeeId", "@TourPlanId", "@TourPlanDetailsId" };
                                    // TourPlanDetailId is converted with Convert.ToInt64. A DBNull
                                    // or non-numeric value there throws and aborts the whole
                                    // response, not just this detail.
                                    object[] valS = new object[] { bmEmployeeId, tourPlanId, Convert.ToInt64(dRow["TourPlanDetailId"]) };
                                    sqlParam = new List<SqlParameter>();
                                    sqlParam = SqlHelper.Set_SQL_Parameters(paramS, valS);
                                    DataSet dsClaims = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Tour_Travel_Details_Get_By_DateTime_And_EmployeeId_v2", sqlParam.ToArray());
                                    // Details whose travel query returns no rows in the first
                                    // table are skipped and produce no entry in responseData.
                                    if (dsClaims.Tables.Count > 0 && dsClaims.Tables[0].Rows.Count > 0)
                                    {
                                        #region adding data
                                        // A new dictionary per detail is needed because
                                        // Dictionary.Add throws ArgumentException on a repeated
                                        // key. Reusing one across details would fail on the second
                                        // detail.
                                        dictRow = new Dictionary<string, object>();
                                        if (dsClaims.Tables[0].Rows.Count > 0)
                                        {
                                            // The break after the first row keeps each key added
                                            // once. Without it, a second row would hit
                                            // Dictionary.Add with existing keys and turn the whole
                                            // reply into an error.
                                            foreach (DataRow row in dsClaims.Tables[0].Rows)
                                            {
                                                dictRow.Add("TourPlanName", row["TourPlanName"].ToString());
                                                dictRow.Add("BusinessName", row["BusinessName"].ToString());
                                                dictRow.Add("FirstName", row["FirstName"].ToString());
                                                dictRow.Add("LastName", row["LastName"].ToString());
                                                dictRow.Add("Code", row["Code"].ToString());
                                                dictRow.Add("CustomerTypeName", row["CustomerTypeName"].ToString());
                                                dictRow.Add("OptionName", row["OptionName"].ToString());
                                                break;
                                            }
                                        }

                                        // Tables[1] through Tables[5] are indexed directly, so the
                                        // travel procedure must return at least six result sets.
                                        // Fewer makes the indexer throw and the caller receives an
                                        // error.
                                        if (dsClaims.Tables[1].Rows.Count > 0)
                                        {
                                            foreach (DataRow row in dsClaims.Tables[1].Rows)
                                            {
                                                // DataRow values that are DBNull already render as
                                                // "" through ToString. The ternary therefore passes
                                                // the text through unchanged and yields "" for null.
                                                dictRow.Add("TourStartDateTime", (String.IsNullOrEmpty(row["TourStartDateTime"].ToString()) ? "" : row["TourStartDateTime"].ToString()));
                                                break;
                                            }
                                        }

                                        if (dsClaims.Tables[2].Rows.Count > 0)
                                        {
                                            foreach (DataRow row in dsClaims.Tables[2].Rows)
                                            {
                                                dictRow.Add("TourEndDateTime", (String.IsNullOrEmpty(row["TourEndDateTime"].ToString()) ? "" : row["TourEndDateTime"].ToString()));
                                                break;
                                            }
                                        }
                                        // Only the first two GPS rows are used. The first becomes
                                        // aLatLng and the second becomes bLatLng, and the loop
                                        // stops there.
                                        if (dsClaims.Tables[3].Rows.Count > 0)
                                        {
                                            // With a single GPS row only aLatLng is added, and
                                            // bLatLng is absent from that entry.
                                            double oldLat = 0;
                                            double oldLong = 0;
                                            double newLat = 0;
                                            double newLong = 0;

                                            int isOld = 0;
                                            foreach (DataRow drow in dsClaims.Tables[3].Rows)
                                            {
                                                if (isOld == 0)
                                                {
                                                    oldLat = (Convert.ToString(drow["Latitude"]) == "" ? 0 : Convert.ToDouble(drow["Latitude"]));
                                                    oldLong = (Convert.ToString(drow["Longitude"]) == "" ? 0 : Convert.ToDouble(drow["Longitude"]));
                                                    dictRow.Add("aLatLng", oldLat.ToString() + "," + oldLong.ToString());
                                                    isOld = 1;
                                                }
                                                else
                                                {
                                                    newLat = (Convert.ToString(drow["Latitude"]) == "" ? 0 : Convert.ToDouble(drow["Latitude"]));
                                                    newLong = (Convert.ToString(drow["Longitude"]) == "" ? 0 : Convert.ToDouble(drow["Longitude"]));
                                                    // For example, rows (12.9, 77.5) then (13.0, 77.6)
                                                    // produce aLatLng "12.9,77.5" and bLatLng "13,77.6".
                                                    // The output uses the server culture's double
                                                    // formatting.
                                                    dictRow.Add("bLatLng", newLat.ToString() + "," + newLong.ToString());
                                                    oldLat = newLat;
                                                    oldLong = newLong;
                                                    break;
                                                }
                                            }

                                        }

                                        if (dsClaims.Tables[4].Rows.Count > 0)
                                        {
                                            // KM is added only when the first column of the first
                                            // row is not DBNull. Otherwise the entry has no KM key
                                            // at all.
                                            if (dsClaims.Tables[4].Rows[0][0] != DBNull.Value)
                                            {
                                                dictRow.Add("KM", Convert.ToString(dsClaims.Tables[4].Rows[0][0]));
                                                if (Convert.ToDouble(dsClaims.Tables[4].Rows[0][0]) > 0)
                                                {
                                                    totalKMS += Convert.ToDouble(dsClaims.Tables[4].Rows[0][0]);
                                                }
                                            }
                                        }
                                        if (dsClaims.Tables[5].Rows.Count > 0)
                                        {
                                            // DA is read by column name from the sixth result set.
                                            // A DBNull DA leaves totalDA at its previous value.
                                            if (dsClaims.Tables[5].Rows[0]["DA"] != DBNull.Value)
                                            {
                                                // Convert.ToInt64 rounds half to even before storing
                                                // into the double. For example, a DA of 250.5
                                                // becomes 250 and 251.5 becomes 252, so TotalDA
                                                // never carries a fraction.
                                                totalDA = Convert.ToInt64(dsClaims.Tables[5].Rows[0]["DA"]);

                                            }
                                        }
                                        TourPlanDRInfo.Add(dictRow);
                                        // The same tourPlanId is passed on every iteration, so
                                        // repeated calls return the same total. If no detail has
                                        // travel rows, this never runs and TotalOtherExpense stays
                                        // "0".
                                        totalOtherExpense = Get_OtherExpense_Total(Convert.ToInt64(tourPlanId), connString);
                                        #endregion
                                    }

                                }
                                Dictionary<string, object> rootRow;
                                // The fare total goes through the SqlHelper overload that takes
                                // the procedure name and a positional value array.
                                // Convert.ToString turns a null result into "".
                                string others = Convert.ToString(SqlHelper.ExecuteScalar(connString, "TourPlan_TotalFare_Get_By_TourPlanId", new object[] { tourPlanId }));
                                rootRow = new Dictionary<string, object>();
                                // The success reply is an array with one object. That object holds
                                // responseData (the per-detail list), Status "success" and the
                                // totals, with TotalDA and TotalOtherExpense as strings and
                                // IsGpsEnable as a boolean.
                                rootRow.Add("responseData", TourPlanDRInfo);
                                rootRow.Add("Status", "success");
                                rootRow.Add("TotalDA", totalDA.ToString());
                                rootRow.Add("Fare", others);
                                rootRow.Add("TotalOtherExpense", totalOtherExpense.ToString());
                                // Convert.ToInt64 on bmEmployeeId throws for non-numeric text,
                                // which turns an otherwise complete result into the error reply.
                                rootRow.Add("IsGpsEnable", Employee_IsGPS_Enabled(Convert.ToInt64(bmEmployeeId), connString));

                                aRootObject.Add(rootRow);

                                serializedDRResult = jsSerializer.Serialize(aRootObject);
                                serializedDRResult = serializedDRResult.Replace(@"\u0026", "&");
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
                    // An empty first table echoes the raw request text back as the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error reply is an array holding one object with Status "error" and
                // StatusMsg. It has no responseData key, so clients must check Status first.
                dictRow = new Dictionary<string, object>();
                dictRow.Add("Status", "error");
                dictRow.Add("StatusMsg", ex.Message.ToString());
                TourPlanDRInfo.Add(dictRow);
                serializedDRResult = jsSerializer.Serialize(TourPlanDRInfo);
            }

            return serializedDRResult.Replace("u0026", "&");
        }

        /// <summary>
        /// Reports whether other-expense details already exist for a tour plan. It does not
        /// authenticate the caller: only TourPlanId is required, and no session lookup runs.
        /// </summary>
        public string Employee_TourPlan_OtherExpense_Check_v2(string requestData)
        {
            string serializedDRResult = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> TourPlanDRInfo = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictRow;


            List<Dictionary<string, object>> aRootObject = new List<Dictionary<string, object>>();
            Dictionary<string, object> rootRow;

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];

                    if (!dt.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");

                    // Convert.ToInt64 throws on a non-numeric TourPlanId, and the caller gets that
                    // parse message as StatusMsg.
                    long tourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);

                    string[] param = new string[] { "@TourPlanId" };
                    object[] value = new object[] { tourPlanId };

                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(param, value);
                    // Convert.ToInt32 maps a null scalar to 0, which is then reported as
                    // NoDuplicate. A DBNull scalar throws InvalidCastException and returns an
                    // error.
                    int duplicateStatus = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Check_OtherExpenses_Details_v2", sqlParam.ToArray()));
                    // Only an exact 0 means no existing record. Any other count, for example 1 or
                    // 3, is reported as Duplicate.
                    if (duplicateStatus == 0)
                    {
                        dictRow = new Dictionary<string, object>();
                        dictRow.Add("Status", "NoDuplicate");
                        dictRow.Add("StatusMsg", "Other Expense Details Successfull Saved");
                        aRootObject.Add(dictRow);
                        serializedDRResult = jsSerializer.Serialize(aRootObject);
                    }
                    else
                    {
                        dictRow = new Dictionary<string, object>();
                        dictRow.Add("Status", "Duplicate");
                        dictRow.Add("StatusMsg", "Other Expense Already Saved");
                        aRootObject.Add(dictRow);
                        serializedDRResult = jsSerializer.Serialize(aRootObject);
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                dictRow = new Dictionary<string, object>();
                dictRow.Add("Status", "error");
                dictRow.Add("StatusMsg", ex.Message.ToString());
                TourPlanDRInfo.Add(dictRow);
                serializedDRResult = jsSerializer.Serialize(TourPlanDRInfo);
            }

            return serializedDRResult;
        }
        /// <summary>
        /// Reads the GPS flag of one employee from EmployeeMaster_GPS_Enable_Get, using the
        /// connection string passed in rather than the field. Convert.ToBoolean gives false for a
        /// null scalar and throws InvalidCastException for DBNull, which surfaces as the caller's
        /// error reply.
        /// </summary>
        public bool Employee_IsGPS_Enabled(long EmployeeId, string connString)
        {
            return Convert.ToBoolean(SqlHelper.ExecuteScalar(connString, "EmployeeMaster_GPS_Enable_Get", new object[] { EmployeeId }));
        }

        /// <summary>
        /// Returns the territory types matching TerritoryTypeId for an authenticated caller. Each
        /// returned row becomes one entry with its id, name and status, wrapped in a root object
        /// with Status "success".
        /// </summary>
        public string Get_Offline_Territory_Type(string requestData)
        {
            string serializedDRResult = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> aRootObject = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictRow;
            // rootObject wraps the list of types on success. The error path serializes aRootObject
            // directly, so error and success replies differ in nesting.
            List<Dictionary<string, object>> rootObject = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> rootRow;

                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    // DeviceID must be present, though its value is not read anywhere in this
                    // method.
                    if (!dt.Columns.Contains("TerritoryTypeId")) throw new Exception("TerritoryTypeId Missing");


                    String employeeID = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String territoryTypeId = Convert.ToString(dt.Rows[0]["TerritoryTypeId"]);

                    string[] param = new string[] { "@EmployeeId" };
                    object[] value1 = new object[]{ employeeID };

                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(param, value1);
                    object empData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());
                    if (empData != null)
                    {

                        string[] loginData = Convert.ToString(empData).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(loginData[0], loginData[1]);
                        // A missing login record (below) and a session mismatch both produce the
                        // same "Invalid SessionId or SessionId is not valid." text here.
                        if (newSessionId == sessionId)// Valid login employee
                        {
                            string[] territoryTypeParam = new string[] { "@TerritoryTypeId" };
                            // Convert.ToInt64 runs only after the session check passes. A
                            // non-numeric TerritoryTypeId therefore fails only for callers who
                            // authenticated.
                            object[] territoryTypeValue = new object[] { Convert.ToInt64(territoryTypeId) };

                            sqlParam = new List<SqlParameter>();
                            sqlParam = SqlHelper.Set_SQL_Parameters(territoryTypeParam, territoryTypeValue);
                            DataSet dsTerritoryTYpe = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryType_Get", sqlParam.ToArray());

                            if (dsTerritoryTYpe.Tables.Count > 0 && dsTerritoryTYpe.Tables[0].Rows.Count > 0)
                            {
                                // Every column is read by name. A row that throws midway leaves
                                // the earlier types in aRootObject, and the catch appends the
                                // error entry after them.
                                foreach (DataRow dRow in dsTerritoryTYpe.Tables[0].Rows)
                                {
                                    dictRow = new Dictionary<string, object>();
                                    dictRow.Add("TerritoryTypeId", dRow["TerritoryTypeId"].ToString());
                                    dictRow.Add("TerritoryTypeName", dRow["TerritoryTypeName"].ToString());
                                    dictRow.Add("Status", dRow["Status"].ToString());
                                    aRootObject.Add(dictRow);
                                }
                            }
                            else
                            {
                                // An empty result is treated as a failure rather than an empty
                                // success list.
                                throw new Exception("No Records Found.");
                            }
                            rootRow = new Dictionary<string, object>();
                            rootRow.Add("responseData", aRootObject);
                            rootRow.Add("Status", "success");
                            rootObject.Add(rootRow);
                            serializedDRResult = jsSerializer.Serialize(rootObject);
                            serializedDRResult = serializedDRResult.Replace(@"\u0026", "&");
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
                dictRow = new Dictionary<string, object>();
                dictRow.Add("Status", "error");
                dictRow.Add("StatusMsg", ex.Message.ToString());
                aRootObject.Add(dictRow);
                serializedDRResult = jsSerializer.Serialize(aRootObject);
            }

            return serializedDRResult.Replace("u0026", "&");
        }
        /// <summary>
        /// Creates a territory breakup, or saves over an existing one, for the authenticated
        /// employee. A new name is rejected when the duplicate check finds a match for the same
        /// employee and territory type. After the save, a notification goes to the employee's
        /// parent, and the reply reports success only when the procedure returns a positive id.
        /// </summary>
        public string Offline_Territory_Breakup_Master_save(string requestData)
        {
            string serializedDRResult = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> aRootObject = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictRow;

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("TerritoryTypeId")) throw new Exception("TerritoryTypeId Missing");
                    if (!dt.Columns.Contains("TerritoryBreakUpName")) throw new Exception("TerritoryBreakUpName Missing");
                    // DeviceID is not required here, unlike the list and delete endpoints.
                    if (!dt.Columns.Contains("IsHillstation")) throw new Exception("IsHillstation Missing");

                    String employeeID = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] param = new string[] { "@EmployeeId" };
                    object[] value1 = new object[]{ employeeID };

                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(param, value1);
                    object empData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());
                    if (empData != null)
                    {
                        string[] loginData = Convert.ToString(empData).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(loginData[0], loginData[1]);
                        if (newSessionId == sessionId)// Valid login employee
                        {
                            // These conversions run only for an authenticated caller. A
                            // non-numeric id throws, and an IsHillstation that arrives as text
                            // must read true or false or Convert.ToBoolean throws FormatException.
                            long empId = Convert.ToInt64(employeeID);
                            long territoryTypeId = Convert.ToInt64(dt.Rows[0]["TerritoryTypeId"]);
                            long territoruBreakupId = Convert.ToInt64(dt.Rows[0]["TerritoryBreakupId"]);
                            string terrBkpName = Convert.ToString(dt.Rows[0]["TerritoryBreakUpName"]);
                            bool isHillStation = Convert.ToBoolean(dt.Rows[0]["IsHillstation"]);

                            // The duplicate check runs for every request, but its count matters
                            // only when TerritoryBreakupId is 0 or less.
                            int validCount = TerritoryBreakup_CheckDuplicate_v2(terrBkpName, empId, territoryTypeId);
                            // A positive TerritoryBreakupId marks an edit of an existing breakup,
                            // so the duplicate count is discarded. Renaming an existing breakup to
                            // a name already used is therefore not blocked here.
                            if (territoruBreakupId > 0)
                            {
                                validCount = 0;
                            }
                            // Example: a new breakup (id 0) whose check returns 1 goes to "already
                            // exists". The same request with id 15 proceeds to the save.
                            if (!(validCount > 0))
                            {
                                string[] param1 = new string[] { "@TerritoryBreakupId", "@TerritoryTypeId", "@TerritoryBreakUpName", "@IsHillstation", "@EmployeeId" };
                                object[] value2 = new object[] { territoruBreakupId, territoryTypeId, terrBkpName, isHillStation, empId };
                                sqlParam = new List<SqlParameter>();
                                sqlParam = SqlHelper.Set_SQL_Parameters(param1, value2);
                                // The procedure's scalar replaces the incoming id, and that
                                // returned id decides success below. Convert.ToInt64 maps a null
                                // scalar to 0, which gives the "not created" reply.
                                territoruBreakupId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Territory_BreakUp_Save", sqlParam.ToArray()));

                                // The parent lookup and the notification run before the save
                                // result is checked. The parent is notified even when the
                                // procedure returns 0.
                                long pEmpId = Helper.getParentEmployeeId(empId, connString);// get the employee Parent id
                                Add_Notification_Details(empId, "Area Type Created", "has Created/Updated Area Type.", pEmpId);
                                if (territoruBreakupId > 0)
                                {
                                    dictRow = new Dictionary<string, object>();
                                    dictRow.Add("Status", "success");
                                    dictRow.Add("StatusMsg", "Territory Breakup successfully created. Kindly wait for approval");
                                    aRootObject.Add(dictRow);
                                    serializedDRResult = jsSerializer.Serialize(aRootObject);
                                }
                                else
                                {
                                    dictRow = new Dictionary<string, object>();
                                    // This branch uses Status "Error" with a capital E, while the
                                    // catch uses "error". Clients comparing Status must allow both
                                    // spellings.
                                    dictRow.Add("Status", "Error");
                                    dictRow.Add("StatusMsg", "Territory Breakup not created.");
                                    aRootObject.Add(dictRow);
                                    serializedDRResult = jsSerializer.Serialize(aRootObject);
                                }
                            }
                            else
                            {
                                // Throwing here routes the duplicate case through the catch, so
                                // the reply has Status "error".
                                throw new Exception("Territory Breakup Detail already exists");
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
                dictRow = new Dictionary<string, object>();
                dictRow.Add("Status", "error");
                dictRow.Add("StatusMsg", ex.Message.ToString());
                aRootObject.Add(dictRow);
                serializedDRResult = jsSerializer.Serialize(aRootObject);
            }

            return serializedDRResult;
        }

        /// <summary>
        /// Deletes one territory breakup on behalf of the authenticated employee. The procedure
        /// receives both the breakup id and the caller's id, and a positive id returned from it is
        /// reported as success.
        /// </summary>
        public string Offline_Territory_Breakup_Master_Delete(string requestData)
        {
            string serializedDRResult = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> aRootObject = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictRow;

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    // Convert.ToInt64 below throws for a non-numeric or DBNull TerritoryBreakupId,
                    // and the caller sees that conversion message.
                    if (!dt.Columns.Contains("DeviceId")) throw new Exception("DeviceId Missing");

                    string employeeID = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] param = new string[] { "@EmployeeId" };
                    object[] value1 = new object[]{ employeeID };

                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(param, value1);
                    object empData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());
                    if (empData != null)
                    {

                        string[] loginData = Convert.ToString(empData).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(loginData[0], loginData[1]);


                        if (newSessionId == sessionId)
                        {
                            long empId = Convert.ToInt64(employeeID);// logged in EmployeeId

                            long territoryBreakupId = Convert.ToInt64(dt.Rows[0]["TerritoryBreakupId"]);


                            string[] param1 = new string[] { "@TerritoryBreakupId", "@EmployeeId" };
                            object[] value2 = new object[] { territoryBreakupId, empId };
                            sqlParam = new List<SqlParameter>();
                            sqlParam = SqlHelper.Set_SQL_Parameters(param1, value2);
                            // The returned scalar overwrites the requested id. A null or zero
                            // result falls into the "not Deleted" branch.
                            territoryBreakupId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TerritoryBreakUp_Delete", sqlParam.ToArray()));

                            // Example: deleting id 42 succeeds only if the procedure returns a
                            // value above 0, such as 42. A result of 0 yields Status "Error".
                            if (territoryBreakupId > 0)
                            {
                                dictRow = new Dictionary<string, object>();
                                dictRow.Add("Status", "success");
                                dictRow.Add("StatusMsg", "Territory Breakup successfully Deleted");
                                aRootObject.Add(dictRow);
                                serializedDRResult = jsSerializer.Serialize(aRootObject);
                            }
                            else
                            {
                                dictRow = new Dictionary<string, object>();
                                dictRow.Add("Status", "Error");
                                dictRow.Add("StatusMsg", "Territory Breakup not Deleted.");
                                aRootObject.Add(dictRow);
                                serializedDRResult = jsSerializer.Serialize(aRootObject);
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
                dictRow = new Dictionary<string, object>();
                dictRow.Add("Status", "error");
                dictRow.Add("StatusMsg", ex.Message.ToString());
                aRootObject.Add(dictRow);
                serializedDRResult = jsSerializer.Serialize(aRootObject);
            }

            return serializedDRResult;
        }
        /// <summary>
        /// Records a reviewer's approval decision on a territory breakup. It passes the breakup
        /// fields, the caller's id, BMEmployeeId and IsApproved to Territory_BreakUp_Approve_By_RM.
        /// Whatever the procedure returns, the reply says "successfully Approved." unless an
        /// exception is thrown.
        /// </summary>
        public string Offline_Territory_Breakup_Master_Update(string requestData)
        {
            string serializedDRResult = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> aRootObject = new List<Dictionary<string, object>>();
            Dictionary<string, object> dictRow;

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                if (ds.Tables[0].Rows.Count > 0)
                {

                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("TerritoryTypeId")) throw new Exception("TerritoryTypeId Missing");
                    if (!dt.Columns.Contains("TerritoryBreakUpName")) throw new Exception("TerritoryBreakUpName Missing");
                    if (!dt.Columns.Contains("IsHillstation")) throw new Exception("IsHillstation Missing");
                    if (!dt.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    // All eight columns must exist, even though the same stored procedure receives
                    // them all on every call.
                    if (!dt.Columns.Contains("IsApproved")) throw new Exception("IsApproved Missing");


                    String employeeID = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] param = new string[] { "@EmployeeId" };
                    object[] value1 = new object[]{ employeeID };

                    List<SqlParameter> sqlParam = new List<SqlParameter>();
                    sqlParam = SqlHelper.Set_SQL_Parameters(param, value1);
                    object empData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParam.ToArray());
                    if (empData != null)
                    {
                        string[] loginData = Convert.ToString(empData).Split('|');
                        string newSessionId = Helper.Generate_N_Validate_Session(loginData[0], loginData[1]);
                        if (newSessionId == sessionId)// Valid login employee
                        {
                            long empId = Convert.ToInt64(employeeID);
                            long territoryTypeId = Convert.ToInt64(dt.Rows[0]["TerritoryTypeId"]);
                            long territoruBreakupId = Convert.ToInt64(dt.Rows[0]["TerritoryBreakupId"]);
                            string terrBkpName = Convert.ToString(dt.Rows[0]["TerritoryBreakUpName"]);
                            bool isHillStation = Convert.ToBoolean(dt.Rows[0]["IsHillstation"]);

                            // BMEmployeeId is converted as a 32-bit int and then widened to long.
                            // Values outside the int range throw OverflowException and produce the
                            // error reply.
                            long bmEmpId = Convert.ToInt32(dt.Rows[0]["BMEmployeeId"]);
                            // IsApproved is passed as an int, for example 1 or 0. Its meaning is
                            // left to the stored procedure.
                            int isApproved = Convert.ToInt32(dt.Rows[0]["IsApproved"]);

                            string[] param1 = new string[] { "@TerritoryBreakupId", "@TerritoryTypeId", "@TerritoryBreakUpName", "@IsHillstation", "@EmployeeId", "@BMEmployeeId", "@IsApproved" };
                            object[] value2 = new object[] { territoruBreakupId, territoryTypeId, terrBkpName, isHillStation, empId, bmEmpId, isApproved };
                            sqlParam = new List<SqlParameter>();
                            sqlParam = SqlHelper.Set_SQL_Parameters(param1, value2);
                            // The returned scalar is stored but not inspected. A zero or null
                            // result still reaches the success reply below.
                            territoruBreakupId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Territory_BreakUp_Approve_By_RM", sqlParam.ToArray()));

                            dictRow = new Dictionary<string, object>();
                            dictRow.Add("Status", "success");
                            dictRow.Add("StatusMsg", "successfully Approved.");
                            aRootObject.Add(dictRow);
                            serializedDRResult = jsSerializer.Serialize(aRootObject);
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
                dictRow = new Dictionary<string, object>();
                dictRow.Add("Status", "error");
                dictRow.Add("StatusMsg", ex.Message.ToString());
                aRootObject.Add(dictRow);
                serializedDRResult = jsSerializer.Serialize(aRootObject);
            }

            return serializedDRResult;
        }

        /// <summary>
        /// Returns the count of existing breakups that match the name, employee and territory type.
        /// The save endpoint treats any count above 0 as a duplicate for new records.
        /// </summary>
        public int TerritoryBreakup_CheckDuplicate_v2(string TerritoryBreakUpName, long EmployeeId, long TerritoryTypeId)
        {
            string[] param = new string[] { "@TerritoryBreakUpName", "@EmployeeId", "@TerritoryTypeId" };
            object[] value = new object[] { TerritoryBreakUpName, EmployeeId, TerritoryTypeId };
            List<SqlParameter> sqlParam = new List<SqlParameter>();
            sqlParam = SqlHelper.Set_SQL_Parameters(param, value);
            // Convert.ToInt16 turns a null scalar into 0. A count above 32767 throws
            // OverflowException, and a DBNull scalar throws InvalidCastException.
            return Convert.ToInt16(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TerritoryBreakUp_CheckDuplicate", sqlParam.ToArray()));
        }
    }
}
