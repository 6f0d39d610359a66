/*
 * Handles tour-plan requests made on behalf of another employee: approving or rejecting a plan and
 * its detail rows, searching business partners and monthly plans for a BM employee, saving a plan
 * with its partner list, rebuilding a plan's details and deleting a plan. Every public method
 * takes a JSON string, turns it into a DataSet through Helper.convertJsonStringToDataSet, and
 * reads its parameters from row 0 of the first table. Each then authenticates the caller before
 * running any tour-plan procedure. It fetches a pipe-separated value for EmployeeId from
 * Login_Get_By_EmployeeId_4_App_Authentication, passes its first two parts to
 * Helper.Generate_N_Validate_Session, and compares the result with the SessionId sent. Only after
 * that match do the methods call their stored procedures through SqlHelper on the shared
 * connString. Each method catches every exception and returns a JSON array holding one object with
 * Status "error" and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using System.Web;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        public String Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId(String requestData)
        {
            String response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> resp = new List<Dictionary<string, object>>();
            Dictionary<string, object> temp;
            List<Dictionary<string, object>> tem = new List<Dictionary<string, object>>();
            Dictionary<string, object> newDr;

            try
            {
                // Row 0 of the first table carries every request field. An input that yields no
                // tables makes Tables[0] throw, and the catch turns that into an error response.
                DataSet dataset = Helper.convertJsonStringToDataSet(requestData);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = dataset.Tables[0];

                    // Column presence is checked before any value is read, so a missing field
                    // produces a named message instead of an exception from the row indexer.
                    // DataColumnCollection.Contains ignores case, so the check for SessionID here
                    // matches the SessionId column read below.
                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!dtMaster.Columns.Contains("IsApproved")) throw new Exception("IsApproved Missing");
                    if (!dtMaster.Columns.Contains("Reason")) throw new Exception("Reason Missing");
                    if (!dtMaster.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId  Missing");

                    string iEmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string iSessionId = Convert.ToString(dtMaster.Rows[0]["SessionId"]);
                    // The detail list arrives as one string of id=flag pairs, optionally wrapped
                    // in braces. For example "{12=1,15=0}" becomes "12=1,15=0" after trimming and
                    // removing the braces, and it is split further down.
                    String strIdes = Convert.ToString(dtMaster.Rows[0]["TourPlanDetailId"]).Trim().Replace("{", "").Replace("}", "");

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { iEmployeeId };

                    List<SqlParameter> collectionOfParameters = new List<SqlParameter>();
                    collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName, parmValue);

                    // The scalar is expected to be a pipe-separated string whose first two parts
                    // feed session generation. Null means no login record exists for this
                    // EmployeeId. A value with fewer than two parts makes the index into
                    // Response_Data throw, which ends in an error response.
                    object SessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", collectionOfParameters.ToArray());
                    if (SessionData != null)
                    {
                        string[] Response_Data = Convert.ToString(SessionData).Split('|');
                        string SessionId = Helper.Generate_N_Validate_Session(Response_Data[0], Response_Data[1]);
                        // The session is accepted only on an exact, case-sensitive string match
                        // with what the client sent. Any difference ends the request before any
                        // tour-plan procedure runs.
                        if (SessionId == iSessionId)
                        {
                            Int64 iParentEmployeeId = Convert.ToInt64(iEmployeeId);
                            // TourPlanId must be numeric, because Convert.ToInt64 throws on empty
                            // or non-numeric text. In that case the request fails before the plan
                            // update.
                            Int64 ITourPlanId = Convert.ToInt64(dtMaster.Rows[0]["TourPlanId"]);
                            // Convert.ToInt16 throws on empty or non-numeric text and on values
                            // outside the short range, so IsApproved must be a small integer.
                            int IIsApproved = Convert.ToInt16(dtMaster.Rows[0]["IsApproved"]);
                            string strReason = Convert.ToString(dtMaster.Rows[0]["Reason"]);

                            string[] parmName_1 = { "@TourPlanId", "@IsApproved", "@Remark" };
                            object[] parmValue_1 = { ITourPlanId, IIsApproved, strReason };

                            collectionOfParameters = new List<SqlParameter>();
                            collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_1, parmValue_1);
                            // This call runs whatever the sign of TourPlanId. Only the detail loop
                            // below is guarded by a positive TourPlanId.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Update_ApprovalStatus_by_ParentEmployeeId", collectionOfParameters.ToArray());

                            if (ITourPlanId > 0)
                            {
                                // Tracing "12=1,15=0": the split gives "12=1" and "15=0".
                                // Splitting each pair on '=' gives id 12 with flag 1 and id 15
                                // with flag 0, and one detail update runs for each. An empty list
                                // splits into a single empty piece, which has no '=' and is
                                // skipped.
                                string[] str_Ides = strIdes.Split(',');

                                if (str_Ides.Length > 0)
                                {
                                    for (int iCount = 0; iCount < str_Ides.Length; iCount++)
                                    {
                                        string[] str_Ide_IsApproved = str_Ides[iCount].Split('=');

                                        // Pieces without exactly one '=', such as "12" or
                                        // "12=1=3", are skipped silently rather than rejected.
                                        // Pieces that do match still throw on non-numeric parts,
                                        // which stops the loop part way with earlier updates
                                        // already applied.
                                        if (str_Ide_IsApproved.Length == 2)
                                        {
                                            Int64 iTourPlanDetailId = Convert.ToInt64(str_Ide_IsApproved[0]);
                                            int ISApproved = Convert.ToInt16(str_Ide_IsApproved[1]);

                                            // Ids of zero or below are ignored, so a pair like
                                            // "0=1" causes no procedure call.
                                            if (iTourPlanDetailId > 0)
                                            {
                                                string[] parmName_2 = { "@TourplanDetailsId", "@IsApproved" };
                                                object[] parmValue_2 = { iTourPlanDetailId, ISApproved };

                                                collectionOfParameters = new List<SqlParameter>();
                                                collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_2, parmValue_2);
                                                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Update_ApprovalStatus_by_ParentEmployeeId", collectionOfParameters.ToArray());
                                            }
                                        }
                                    }
                                }
                            }
                            // The success response carries no data, only Status and StatusMsg,
                            // both set to "success".
                            temp = new Dictionary<string, object>();
                            temp.Add("Status", "success");
                            temp.Add("StatusMsg", "success");
                            resp.Add(temp);
                            response = serializer.Serialize(resp);
                           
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
                    // An empty first table returns the raw request text itself as the error
                    // message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every failure lands here: validation, session mismatch, conversion errors and
                // database exceptions. It is reported as a one-element array with Status "error"
                // and the exception message.
                temp = new Dictionary<string, object>();
                temp.Add("Status", "error");
                temp.Add("StatusMsg", ex.Message.ToString());
                resp.Add(temp);
                response = serializer.Serialize(resp);
            }


            return response;
        }

        /// <summary>
        /// Lists business partners for a given BM employee, filtered by customer type, best day to
        /// visit and area, after authenticating the calling employee. The caller's EmployeeId is
        /// used only for the session check, and the search itself runs for BMEmployeeId. Results
        /// are wrapped as a one-element array holding responseData and Status "success".
        /// </summary>
        public string TourPlan_Search_By_RM_4_TourPlanApproval(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> resp = new List<Dictionary<string, object>>();
            Dictionary<string, object> temp;
            List<Dictionary<string, object>> tem = new List<Dictionary<string, object>>();
            Dictionary<string, object> newDr;
            try
            {
                DataSet dataset = Helper.convertJsonStringToDataSet(requestData);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = dataset.Tables[0];

                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");
                    if (!dtMaster.Columns.Contains("DayOfWeek")) throw new Exception("DayOfWeek Missing");
                    if (!dtMaster.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!dtMaster.Columns.Contains("AreaName")) throw new Exception("AreaName Missing");

                    string iEmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string iSessionId = Convert.ToString(dtMaster.Rows[0]["SessionId"]);
                    // An empty CustomerTypeId becomes 0. Convert.ToString returns an empty string
                    // for a DBNull cell, so that also takes the 0 path. Any other value goes
                    // through Convert.ToInt16 and must be a numeric short.
                    int iCustomerTypeId = (Convert.ToString(dtMaster.Rows[0]["CustomerTypeId"]) == "") ? 0 : Convert.ToInt16(dtMaster.Rows[0]["CustomerTypeId"]);
                    string strDayOfWeek = Convert.ToString(dtMaster.Rows[0]["DayOfWeek"]);
                    string strBMEmployeeId = Convert.ToString(dtMaster.Rows[0]["BMEmployeeId"]);
                    string strAreaName = Convert.ToString(dtMaster.Rows[0]["AreaName"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { iEmployeeId };

                    List<SqlParameter> collectionOfParameters = new List<SqlParameter>();
                    collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName, parmValue);

                    object SessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", collectionOfParameters.ToArray());
                    if (SessionData != null)
                    {
                        string[] Response_Data = Convert.ToString(SessionData).Split('|');
                        string SessionId = Helper.Generate_N_Validate_Session(Response_Data[0], Response_Data[1]);
                        if (SessionId == iSessionId)
                        {
                            string[] parmName_1 = { "@EmployeeId", "@CustomerType", "@BestDaytoVisit", "@AreaName" };
                            // BMEmployeeId is converted to Int64 only here. A missing or
                            // non-numeric value therefore fails after the session check has
                            // passed, not during column validation.
                            object[] parmValue_1 = { Convert.ToInt64(strBMEmployeeId), iCustomerTypeId, strDayOfWeek, strAreaName };

                            collectionOfParameters = new List<SqlParameter>();
                            collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_1, parmValue_1);
                            DataSet dataSet = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Search_BusinessPartner", collectionOfParameters.ToArray());
                            // An empty result set is treated as an error. Callers get Status
                            // "error" with "No Records Found." rather than an empty responseData
                            // list.
                            if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dataSet.Tables[0].Rows)
                                {
                                    temp = new Dictionary<string, object>();

                                    // Only eight named columns are copied, in the order the result
                                    // set lists them, and any other column is dropped. A column
                                    // absent from the result leaves its key out of the row object.
                                    // Values are copied as returned, with no null or date
                                    // conversion.
                                    foreach (DataColumn dc in dataSet.Tables[0].Columns)
                                    {
                                        if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId") temp.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "Code") temp.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "FirstName") temp.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "LastName") temp.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName") temp.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BusinessName") temp.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "BestDaytoVisit") temp.Add(dc.ColumnName, dr[dc]);
                                        else if (Convert.ToString(dc.ColumnName) == "AreaName") temp.Add(dc.ColumnName, dr[dc]);
                                    }
                                    resp.Add(temp);
                                }
                                newDr = new Dictionary<string, object>();
                                newDr.Add("responseData", resp);
                                newDr.Add("Status", "success");
                                tem.Add(newDr);
                                response = serializer.Serialize(tem);
                                response = response.Replace(@"\u0026", "&");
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
                temp = new Dictionary<string, object>();
                temp.Add("Status", "error");
                temp.Add("StatusMsg", ex.Message.ToString());
                resp.Add(temp);
                response = serializer.Serialize(resp);
            }
            return response.Replace("u0026", "&");
        }

        /// <summary>
        /// Creates or updates a tour plan for a BM employee and replaces its list of business
        /// partners. The incoming TourPlanId sets the approval flag given to the detail rows. A
        /// positive id stores them as approved, while zero stores them as not approved.
        /// TourPlan_CheckDuplicate must return zero or less before anything is written.
        /// </summary>
        public String TourPlan_Approval_Save_By_RM(String requestData)
        {
            String response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> resp = new List<Dictionary<string, object>>();
            Dictionary<string, object> temp;
            List<Dictionary<string, object>> tem = new List<Dictionary<string, object>>();
            Dictionary<string, object> newDr;

            try
            {
                DataSet dataset = Helper.convertJsonStringToDataSet(requestData);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = dataset.Tables[0];
                    // The partner list comes from a separate table named PlanDetails. If the JSON
                    // has no such table, this lookup returns null, and the column check further
                    // down throws, which is reported as an error.
                    DataTable dtTourDetails = dataset.Tables["PlanDetails"];

                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!dtMaster.Columns.Contains("TourPlanName")) throw new Exception("TourPlanName Missing");
                    if (!dtMaster.Columns.Contains("TourPlanDate")) throw new Exception("TourPlanDate Missing");
                    if (!dtMaster.Columns.Contains("Remark")) throw new Exception("Remark Missing");
                    if (!dtMaster.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");
                    if (!dtMaster.Columns.Contains("StateId")) throw new Exception("StateId Missing");
                    if (!dtMaster.Columns.Contains("CityId")) throw new Exception("CityId Missing");
                    if (!dtMaster.Columns.Contains("CityAreaId")) throw new Exception("CityAreaId Missing");
                    if (!dtMaster.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    // This only checks that the column exists. Individual rows are checked inside
                    // the save loop.
                    if (!dtTourDetails.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing in Tour Plan Details");

                    string iEmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string iSessionId = Convert.ToString(dtMaster.Rows[0]["SessionId"]);
                    string strBMEmployeeId = Convert.ToString(dtMaster.Rows[0]["BMEmployeeId"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { iEmployeeId };

                    List<SqlParameter> collectionOfParameters = new List<SqlParameter>();
                    collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName, parmValue);

                    object SessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", collectionOfParameters.ToArray());
                    if (SessionData != null)
                    {
                        string[] Response_Data = Convert.ToString(SessionData).Split('|');
                        string SessionId = Helper.Generate_N_Validate_Session(Response_Data[0], Response_Data[1]);
                        if (SessionId == iSessionId)
                        {
                            bool IsApproved = false;

                            Int64 iRMEmployeeId = Convert.ToInt64(iEmployeeId);
                            // CustomerTypeId has no empty-string fallback here, unlike in the
                            // search method, so it must be numeric. StateId, CityId and CityAreaId
                            // default to 0 when empty.
                            int iCustomerTypeId = Convert.ToInt16(dtMaster.Rows[0]["CustomerTypeId"]);
                            Int64 iStateId = (Convert.ToString(dtMaster.Rows[0]["StateId"]) == "") ? 0 : Convert.ToInt64(dtMaster.Rows[0]["StateId"]);
                            Int64 iCityId = (Convert.ToString(dtMaster.Rows[0]["CityId"]) == "") ? 0 : Convert.ToInt64(dtMaster.Rows[0]["CityId"]);
                            Int64 iCityAreaId = (Convert.ToString(dtMaster.Rows[0]["CityAreaId"]) == "") ? 0 : Convert.ToInt64(dtMaster.Rows[0]["CityAreaId"]);
                            Int64 iTourPlanId = Convert.ToInt64(dtMaster.Rows[0]["TourPlanId"]);
                            // This flag is captured from the incoming id before TourPlan_Save
                            // overwrites iTourPlanId with the saved id. It therefore reflects
                            // whether the caller sent an existing plan id, not whether the save
                            // produced one.
                            IsApproved = (iTourPlanId > 0) ? true : false;
                            String strTourPlanName = Convert.ToString(dtMaster.Rows[0]["TourPlanName"]);
                            string strTourPlanDate = Convert.ToString(dtMaster.Rows[0]["TourPlanDate"]);

                            string strRemark = Convert.ToString(dtMaster.Rows[0]["Remark"]);
                            // The date must match two-digit day, two-digit month and four-digit
                            // year separated by slashes, or ParseExact throws. The same parsed
                            // date yields both the week-of-month value and the weekday name.
                            DateTime dtTourPlanDate = DateTime.ParseExact(strTourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            int iWeekOfMonth = dtTourPlanDate.GetWeekOfMonth();
                            // The weekday name is formatted with the current culture of the
                            // running thread, while parsing used the invariant culture. The
                            // PreferredDay text passed to the duplicate check and the save
                            // therefore follows the server's culture.
                            string strPreferredDay = DateTime.ParseExact(strTourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("dddd");
                            // Check Duplicate
                            int IsExists = TourPlan_CheckDuplicate(iTourPlanId, strTourPlanName, Convert.ToInt64(strBMEmployeeId), strPreferredDay, dtTourPlanDate);
                            // Any positive result from the duplicate check aborts the save with
                            // "TourPlan detail already exists". Zero or a negative value lets it
                            // proceed.
                            if (IsExists <= 0)
                            {

                                string[] parmName_1 = { "@TourPlanId", "@TourPlanName", "@EmployeeId", "@PreferredDay", "@TourPlanDate", "@Remark", "@StateId", "@CityId", "@CityAreaId", "@CustomerTypeId", "@RMEmployeeId", "@ZMEmployeeId", "@WeekOfMonth" };
                                // EmployeeId receives the BM employee id as text, RMEmployeeId and
                                // ZMEmployeeId are both sent as 0, and WeekOfMonth comes from the
                                // parsed date. Each value sits at the same index as its name in
                                // parmName_1, so the two arrays must be edited together.
                                object[] parmValue_1 = { iTourPlanId, strTourPlanName, strBMEmployeeId, strPreferredDay,
                                dtTourPlanDate, strRemark, iStateId, iCityId, iCityAreaId,iCustomerTypeId, 0, 0, iWeekOfMonth};

                                collectionOfParameters = new List<SqlParameter>();
                                collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_1, parmValue_1);
                                // TourPlan_Save returns the plan id as a scalar, and that value
                                // replaces the incoming id. A result of zero or less skips the
                                // detail rows but still reports success.
                                iTourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Save", collectionOfParameters.ToArray()));

                                if (iTourPlanId > 0)
                                {
                                    bool isApprovedTourPlan = IsApproved;
                                    // Existing details for the plan are removed before the rows
                                    // are re-inserted. After a successful run, the stored partner
                                    // list therefore matches the PlanDetails rows of this request
                                    // rather than accumulating.
                                    SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Delete_By_TourPlanId", iTourPlanId);
                                    foreach (DataRow dr in dtTourDetails.Rows)
                                    {
                                        Int64 iCustomerId = Convert.ToInt64(dr["BusinessPartnerId"]);
                                        // Rows whose BusinessPartnerId is zero or negative are
                                        // skipped. A non-numeric or null value throws and stops
                                        // the loop, leaving the deletion done and only the earlier
                                        // rows saved.
                                        if (iCustomerId > 0)
                                        {
                                            string[] parmName_2 = { "@TourPlanId", "@BusinessPartnerId", "@IsApproved", "@RMEmployeeId", "@ZMEmployeeId" };
                                            object[] parmValue_2 = { iTourPlanId, iCustomerId, isApprovedTourPlan, 0, 0 };

                                            collectionOfParameters = new List<SqlParameter>();
                                            collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_2, parmValue_2);
                                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save", collectionOfParameters.ToArray());
                                        }
                                    }
                                }
                                temp = new Dictionary<string, object>();
                                temp.Add("Status", "success");
                                // The same message is sent whether a new plan was created or an
                                // existing one was updated.
                                temp.Add("StatusMsg", "Tour Plan successfully created. Kindly wait for approval");
                                resp.Add(temp);
                                response = serializer.Serialize(resp);
                            }
                            else throw new Exception("TourPlan detail already exists");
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
                temp = new Dictionary<string, object>();
                temp.Add("Status", "error");
                temp.Add("StatusMsg", ex.Message.ToString());
                resp.Add(temp);
                response = serializer.Serialize(resp);
            }
            return response;
        }

        /// <summary>
        /// Returns a BM employee's tour plans for one month and year, after the caller's own
        /// session check. Each plan row is reduced to TourPlanDate, BPCount, TourPlanName and
        /// TourPlanId, all as strings. The rows are wrapped like the partner search, as a
        /// one-element array holding responseData and Status "success".
        /// </summary>
        public string TourPlan_Search_By_RM_From_BMId_N_TourDate(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> resp = new List<Dictionary<string, object>>();
            Dictionary<string, object> temp;
            List<Dictionary<string, object>> tem = new List<Dictionary<string, object>>();
            Dictionary<string, object> newDr;


            List<Dictionary<string, object>> tem1 = new List<Dictionary<string, object>>();
            try
            {
                DataSet dataset = Helper.convertJsonStringToDataSet(requestData);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = dataset.Tables[0];

                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!dtMaster.Columns.Contains("TourPlanMonth")) throw new Exception("TourPlanMonth Missing");
                    if (!dtMaster.Columns.Contains("TourPlanYear")) throw new Exception("TourPlanYear Missing");


                    string iEmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string iSessionId = Convert.ToString(dtMaster.Rows[0]["SessionId"]);
                    string strBMEmployeeId = Convert.ToString(dtMaster.Rows[0]["BMEmployeeId"]);
                    string strTourPlanMonth = Convert.ToString(dtMaster.Rows[0]["TourPlanMonth"]);
                    string strTourPlanYear = Convert.ToString(dtMaster.Rows[0]["TourPlanYear"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { iEmployeeId };

                    List<SqlParameter> collectionOfParameters = new List<SqlParameter>();
                    collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName, parmValue);

                    object SessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", collectionOfParameters.ToArray());
                    if (SessionData != null)
                    {
                        string[] Response_Data = Convert.ToString(SessionData).Split('|');
                        string SessionId = Helper.Generate_N_Validate_Session(Response_Data[0], Response_Data[1]);
                        if (SessionId == iSessionId)
                        {
                            string[] parmName_1 = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            // Month, year and BM id are passed on as the text received, with no
                            // numeric check or conversion in this method.
                            object[] parmValue_1 = { strBMEmployeeId, strTourPlanMonth, strTourPlanYear };

                            collectionOfParameters = new List<SqlParameter>();
                            collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_1, parmValue_1);
                            DataSet dataSet = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_BMID_TourMonthYear", collectionOfParameters.ToArray());
                            // As in the partner search, no rows yields an error response with "No
                            // Records Found." rather than an empty list.
                            if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dataSet.Tables[0].Rows)
                                {
                                    temp = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dataSet.Tables[0].Columns)
                                    {
                                        if (dc.ColumnName == "TourPlanDate")
                                        {
                                            // Dates are formatted in the same dd/MM/yyyy layout
                                            // that TourPlan_Approval_Save_By_RM parses, and DBNull
                                            // becomes an empty string.
                                            temp.Add(dc.ColumnName, (dr[dc] == DBNull.Value) ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dc.ColumnName == "BPCount" || dc.ColumnName == "TourPlanName" || dc.ColumnName == "TourPlanId")
                                        {
                                            // These three columns are sent as strings, with DBNull
                                            // mapped to an empty string. TourPlanId and BPCount
                                            // therefore reach the client as text rather than
                                            // numbers.
                                            temp.Add(dc.ColumnName, (dr[dc] == DBNull.Value) ? "" : Convert.ToString(dr[dc]));
                                        }
                                    }
                                    resp.Add(temp);
                                }
                                newDr = new Dictionary<string, object>();
                                newDr.Add("responseData", resp);
                                newDr.Add("Status", "success");
                                tem1.Add(newDr);
                                response = serializer.Serialize(tem1);
                                response = response.Replace(@"\u0026", "&");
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
                temp = new Dictionary<string, object>();
                temp.Add("Status", "error");
                temp.Add("StatusMsg", ex.Message.ToString());
                resp.Add(temp);
                response = serializer.Serialize(resp);
            }
            return response.Replace("u0026", "&"); ;
        }

        /// <summary>
        /// Applies an employee's edits to an existing tour plan. TourPlan_Save_By_RM runs with the
        /// plan id and the caller's EmployeeId. The plan's details are then cleared through
        /// TourPlan_Detail_Delete_By_TourPlanId_By_RM and rebuilt from PlanDetails with
        /// TourPlan_Detail_Save_4_RM. Unlike TourPlan_Approval_Save_By_RM, this method makes no
        /// duplicate check and reads no date or area fields.
        /// </summary>
        public string TourPlan_Save_By_RM(String requestData)
        {
            String response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> resp = new List<Dictionary<string, object>>();
            Dictionary<string, object> temp;
            List<Dictionary<string, object>> tem = new List<Dictionary<string, object>>();
            Dictionary<string, object> newDr;

            try
            {
                DataSet dataset = Helper.convertJsonStringToDataSet(requestData);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = dataset.Tables[0];
                    DataTable dtTourDetails = dataset.Tables["PlanDetails"];

                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!dtTourDetails.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing in Tour Plan Details");

                    string iEmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string iSessionId = Convert.ToString(dtMaster.Rows[0]["SessionId"]);

                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { iEmployeeId };

                    List<SqlParameter> collectionOfParameters = new List<SqlParameter>();
                    collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName, parmValue);

                    object SessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", collectionOfParameters.ToArray());
                    if (SessionData != null)
                    {
                        string[] Response_Data = Convert.ToString(SessionData).Split('|');
                        string SessionId = Helper.Generate_N_Validate_Session(Response_Data[0], Response_Data[1]);
                        if (SessionId == iSessionId)
                        {
                            bool IsApproved = false;

                            // TourPlanId must be numeric, because Convert.ToInt64 throws on empty
                            // or non-numeric text.
                            Int64 iTourPlanId = Convert.ToInt64(dtMaster.Rows[0]["TourPlanId"]);

                            string[] parmName_1 = { "@TourPlanId", "@RMEmployeeId" };
                            // The caller's EmployeeId is passed as the RM id in the text form it
                            // arrived in.
                            object[] parmValue_1 = { iTourPlanId, iEmployeeId};

                            collectionOfParameters = new List<SqlParameter>();
                            collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_1, parmValue_1);
                            // This call runs even when TourPlanId is zero. Only the detail rebuild
                            // below depends on a positive id.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Save_By_RM", collectionOfParameters.ToArray());

                            if (iTourPlanId > 0)
                            {
                                bool isApprovedTourPlan = IsApproved;
                                // Deleting before re-inserting makes the stored detail set equal
                                // to this request's PlanDetails rows. A failure mid-loop leaves
                                // the plan with only the rows saved so far.
                                SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Delete_By_TourPlanId_By_RM", iTourPlanId);
                                foreach (DataRow dr in dtTourDetails.Rows)
                                {
                                    Int64 iCustomerId = Convert.ToInt64(dr["BusinessPartnerId"]);
                                    // Business partner ids of zero or less are skipped rather than
                                    // saved. Each saved row also carries the caller's EmployeeId.
                                    if (iCustomerId > 0)
                                    {
                                        string[] parmName_2 = { "@TourPlanId", "@BusinessPartnerId", "@RMEmployeeId" };
                                        object[] parmValue_2 = { iTourPlanId, iCustomerId, iEmployeeId };

                                        collectionOfParameters = new List<SqlParameter>();
                                        collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_2, parmValue_2);
                                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save_4_RM", collectionOfParameters.ToArray());
                                    }
                                }
                            }
                            temp = new Dictionary<string, object>();
                            temp.Add("Status", "success");
                            // Success is reported whenever the session matches and no call throws,
                            // including when TourPlanId was zero and no details were written.
                            temp.Add("StatusMsg", "Tour Plan successfully created. Kindly wait for approval");
                            resp.Add(temp);
                            response = serializer.Serialize(resp);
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
                temp = new Dictionary<string, object>();
                temp.Add("Status", "error");
                temp.Add("StatusMsg", ex.Message.ToString());
                resp.Add(temp);
                response = serializer.Serialize(resp);
            }
            return response;
        }

        /// <summary>
        /// Deletes one tour plan by id through TourPlan_Delete_By_TourPlanId_By_RM once the
        /// caller's session matches. The id is taken as sent, with no check that it is positive.
        /// </summary>
        public String TourPlan_Delete_By_RM(String requestData)
        {
            String response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> resp = new List<Dictionary<string, object>>();
            Dictionary<string, object> temp;
            List<Dictionary<string, object>> tem = new List<Dictionary<string, object>>();
            Dictionary<string, object> newDr;

            try
            {
                DataSet dataset = Helper.convertJsonStringToDataSet(requestData);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtMaster = dataset.Tables[0];

                    if (!dtMaster.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dtMaster.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dtMaster.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dtMaster.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");

                    string iEmployeeId = Convert.ToString(dtMaster.Rows[0]["EmployeeId"]);
                    string iSessionId = Convert.ToString(dtMaster.Rows[0]["SessionId"]);


                    string[] parmName = { "@EmployeeId" };
                    object[] parmValue = { iEmployeeId };

                    List<SqlParameter> collectionOfParameters = new List<SqlParameter>();
                    collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName, parmValue);

                    object SessionData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", collectionOfParameters.ToArray());
                    if (SessionData != null)
                    {
                        string[] Response_Data = Convert.ToString(SessionData).Split('|');
                        string SessionId = Helper.Generate_N_Validate_Session(Response_Data[0], Response_Data[1]);
                        if (SessionId == iSessionId)
                        {
                            // A non-numeric or empty TourPlanId throws here, so nothing is deleted
                            // and an error response is returned.
                            Int64 iTourPlanId = Convert.ToInt64(dtMaster.Rows[0]["TourPlanId"]);

                            string[] parmName_1 = { "@TourPlanId" };
                            object[] parmValue_1 = { iTourPlanId };

                            collectionOfParameters = new List<SqlParameter>();
                            collectionOfParameters = SqlHelper.Set_SQL_Parameters(parmName_1, parmValue_1);
                            // Success is reported once the procedure returns without throwing.
                            // This method does not inspect how many rows the procedure affected.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Delete_By_TourPlanId_By_RM", collectionOfParameters.ToArray());

                            temp = new Dictionary<string, object>();
                            temp.Add("Status", "success");
                            temp.Add("StatusMsg", "Tour Plan successfully deleted.");
                            tem.Add(temp);
                            response = serializer.Serialize(tem);
                            response = response.Replace(@"\u0026", "&");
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
                temp = new Dictionary<string, object>();
                temp.Add("Status", "error");
                temp.Add("StatusMsg", ex.Message.ToString());
                resp.Add(temp);
                response = serializer.Serialize(resp);
            }
            return response;
        }
    }
}
