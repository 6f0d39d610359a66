/*
 * Exposes five service operations that read or update tour-plan approvals for a mobile client,
 * each taking a JSON request string and returning a JSON string. Every operation follows the same
 * path: it parses the request into a DataSet, checks that the first row's required columns exist,
 * and looks up the stored login value for the EmployeeId. It then recomputes the session token and
 * compares it with the SessionId sent by the client, and only then calls the tour-plan stored
 * procedures on connString. Read operations wrap their rows as one object holding responseData and
 * Status "success". The commit operation returns a single Status/StatusMsg object, and every
 * failure is reported the same way with Status "error" instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        //Start of ViewTourPlan_RM_BMWise_GALDEMEX
        public string Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2_RM(string requestData)
        {
            // Starts empty and is only set by one of the two Serialize calls, so every path out of
            // the try or catch leaves a JSON string here.
            string strReturn = "";
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // OuterList collects one dictionary per result row on success. In the catch it
            // receives the error dictionary, so an error response is a bare one-element array
            // rather than the responseData envelope.
            List<Dictionary<string, object>> OuterList = new List<Dictionary<string, object>>();
            Dictionary<string, object> globRow;
            // Wraps the success payload so the client receives an array holding one object with
            // responseData and Status keys.
            List<Dictionary<string, object>> outerListStack = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> masterRow;
                // Only the first row of the first table is read below. A request that parses to no
                // tables makes Tables[0] throw, and the catch turns that into an error response.
                DataSet requestDataset = Helper.convertJsonStringToDataSet(requestData);
                DataSet dsTourPlanDetails;
                DataSet dsTourPlanDetails1;

                // A first table with no rows is reported by throwing the raw request text, so the
                // error message echoes the caller's input back.
                if (requestDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = requestDataset.Tables[0];
                    // The presence checks use "SessionID" and "DeviceID", while the read below
                    // uses "SessionId". DataTable column lookups fall back to case-insensitive
                    // matching, so both spellings find the same column.
                    if (!dtRequest.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequest.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequest.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequest.Columns.Contains("TourPlanId")) { throw new Exception("TourPlanId Missing"); }
                    if (!dtRequest.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }

                    // Convert.ToString turns a DBNull cell into an empty string, so a present but
                    // null column passes the checks above and flows on as "".
                    string eId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string tourPlanId = Convert.ToString(dtRequest.Rows[0]["TourPlanId"]);
                    string bmEmployeeId = Convert.ToString(dtRequest.Rows[0]["BMEmployeeId"]);

                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { eId };
                    List<SqlParameter> param = new List<SqlParameter>();
                    param = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    // Returns the stored login value for the employee. A null result means no
                    // matching row, which is reported as an invalid SessionId or EmployeeId.
                    object existSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", param.ToArray());
                    if (existSession != null)
                    {
                        // The stored value is split on '|' and its first two parts are passed to
                        // Helper.Generate_N_Validate_Session. A value without '|' makes
                        // sessionValues[1] throw, and the client sees that exception's message.
                        // The recomputed token must match the client's SessionId exactly, using an
                        // ordinal string comparison.
                        string[] sessionValues = Convert.ToString(existSession).Split('|');
                        string actSession = Helper.Generate_N_Validate_Session(sessionValues[0], sessionValues[1]);
                        if (actSession == sessionId)
                        {
                            // Both procedures receive the same positional arguments: the tour plan
                            // id as Int64, the approver's EmployeeId and the BMEmployeeId. A
                            // non-numeric TourPlanId makes Convert.ToInt64 throw before either
                            // query runs.
                            dsTourPlanDetails1 = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId_v2_RM_1", Convert.ToInt64(tourPlanId), eId, bmEmployeeId);
                            dsTourPlanDetails = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId_v2_RM_2", Convert.ToInt64(tourPlanId), eId, bmEmployeeId);
                            // Only the first procedure's result decides success. If it has no rows
                            // the response is "No Records Found." even when the second returned
                            // rows. The second result's Tables[0] is read without a count check,
                            // so that procedure must return at least one table.
                            if (dsTourPlanDetails1.Tables.Count > 0 && dsTourPlanDetails1.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTourPlanDetails1.Tables[0].Rows)
                                {
                                    globRow = new Dictionary<string, object>();
                                    // TourPlanId is echoed from the request string, not read from
                                    // the row.
                                    globRow.Add("TourPlanId", tourPlanId);
                                    globRow.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    globRow.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    globRow.Add("Code", Convert.ToString(dr["Code"]));
                                    globRow.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    globRow.Add("LastName", Convert.ToString(dr["LastName"]));
                                    globRow.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    globRow.Add("PreferredDay", Convert.ToString(dr["PreferredDay"]));
                                    globRow.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    // The response key CustomerTypeId is filled from the
                                    // CustomerType column.
                                    globRow.Add("CustomerTypeId", Convert.ToString(dr["CustomerType"]));
                                    // Rows from the first procedure are flagged "1" and rows from
                                    // the second "0". For example, 3 rows then 2 rows give 5
                                    // responseData entries, the first three flagged "1" and the
                                    // last two "0".
                                    globRow.Add("TPDEIsApproved", "1");

                                    OuterList.Add(globRow);
                                }
                                // Appends after the first loop, so responseData always lists all
                                // "1" rows before all "0" rows.
                                foreach (DataRow dr in dsTourPlanDetails.Tables[0].Rows)
                                {
                                    globRow = new Dictionary<string, object>();
                                    globRow.Add("TourPlanId", tourPlanId);
                                    globRow.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    globRow.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    globRow.Add("Code", Convert.ToString(dr["Code"]));
                                    globRow.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    globRow.Add("LastName", Convert.ToString(dr["LastName"]));
                                    globRow.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    globRow.Add("PreferredDay", Convert.ToString(dr["PreferredDay"]));
                                    globRow.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    globRow.Add("CustomerTypeId", Convert.ToString(dr["CustomerType"]));
                                    globRow.Add("TPDEIsApproved", "0");

                                    OuterList.Add(globRow);
                                }

                                masterRow = new Dictionary<string, object>();
                                masterRow.Add("responseData", OuterList);
                                masterRow.Add("Status", "success");
                                outerListStack.Add(masterRow);
                                strReturn = ser.Serialize(outerListStack);
                                strReturn = strReturn.Replace(@"\u0026", "&");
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
                // Any exception raised in the try, including SQL and conversion errors, ends here.
                // If a row loop fails partway, rows already added stay in OuterList ahead of the
                // error dictionary.
                globRow = new Dictionary<string, object>();
                globRow.Add("Status", "error");
                globRow.Add("StatusMsg", ex.Message.ToString());
                OuterList.Add(globRow);
                strReturn = ser.Serialize(OuterList);
            }
            // Applies to both success and error output. It replaces every occurrence of the five
            // characters u0026, whether or not a backslash precedes them.
            return strReturn.Replace(@"u0026", "&");
        }
        //End of ViewTourPlan_RM_BMWise_GALDEMEX

        //Start of ViewTourPlan_RM_BMWise_GALDEMEX_ALL
        public string Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2_RM_GET(string requestData)
        {
            // Same request, session and response flow as the method above, but it returns one
            // procedure's rows with their stored approval flag.
            string strReturn = "";
            JavaScriptSerializer ser = new JavaScriptSerializer();
            List<Dictionary<string, object>> OuterList = new List<Dictionary<string, object>>();
            Dictionary<string, object> globRow;
            List<Dictionary<string, object>> outerListStack = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> masterRow;
                DataSet requestDataset = Helper.convertJsonStringToDataSet(requestData);
                DataSet dsTourPlanDetails;
                if (requestDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = requestDataset.Tables[0];
                    if (!dtRequest.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequest.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequest.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    // BMEmployeeId is not required here, because the procedure below is keyed only
                    // by the tour plan id.
                    if (!dtRequest.Columns.Contains("TourPlanId")) { throw new Exception("TourPlanId Missing"); }

                    string eId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string tourPlanId = Convert.ToString(dtRequest.Rows[0]["TourPlanId"]);

                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { eId };
                    List<SqlParameter> param = new List<SqlParameter>();
                    param = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object existSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", param.ToArray());
                    if (existSession != null)
                    {
                        string[] sessionValues = Convert.ToString(existSession).Split('|');
                        string actSession = Helper.Generate_N_Validate_Session(sessionValues[0], sessionValues[1]);
                        if (actSession == sessionId)
                        {
                            // Called positionally with the tour plan id alone. A non-numeric
                            // TourPlanId throws in Convert.ToInt64 and is reported as an error.
                            dsTourPlanDetails = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId_v2_RM_GET", Convert.ToInt64(tourPlanId));
                            // Checking Tables.Count before Tables[0] means an empty result set and
                            // a result with zero rows both give "No Records Found."
                            if (dsTourPlanDetails.Tables.Count > 0 && dsTourPlanDetails.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTourPlanDetails.Tables[0].Rows)
                                {
                                    globRow = new Dictionary<string, object>();
                                    globRow.Add("TourPlanId", tourPlanId);
                                    globRow.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    globRow.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    globRow.Add("Code", Convert.ToString(dr["Code"]));
                                    globRow.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    globRow.Add("LastName", Convert.ToString(dr["LastName"]));
                                    globRow.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    globRow.Add("PreferredDay", Convert.ToString(dr["PreferredDay"]));
                                    globRow.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    globRow.Add("CustomerTypeId", Convert.ToString(dr["CustomerType"]));
                                    // The approval flag comes from the TPDEIsApproved column as
                                    // stored, unlike the fixed "1"/"0" flags of the previous
                                    // method.
                                    globRow.Add("TPDEIsApproved", Convert.ToString(dr["TPDEIsApproved"]));

                                    OuterList.Add(globRow);
                                }

                                masterRow = new Dictionary<string, object>();
                                masterRow.Add("responseData", OuterList);
                                masterRow.Add("Status", "success");
                                outerListStack.Add(masterRow);
                                strReturn = ser.Serialize(outerListStack);
                                strReturn = strReturn.Replace(@"\u0026", "&");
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
                // Error output is a bare array with one Status/StatusMsg object, without the
                // responseData wrapper used on success.
                globRow = new Dictionary<string, object>();
                globRow.Add("Status", "error");
                globRow.Add("StatusMsg", ex.Message.ToString());
                OuterList.Add(globRow);
                strReturn = ser.Serialize(OuterList);
            }
            // Replaces every u0026 sequence in the returned text, on both the success and error
            // paths.
            return strReturn.Replace(@"u0026", "&");
        }
        //End of ViewTourPlan_RM_BMWise_GALDEMEX_ALL

        //Start of ViewTourPlan_RM_BMWise_GALDEMEX
        public string Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2(string requestData)
        {
            // Lists the tour plans of a BM employee for one month after validating the approver's
            // session; each row becomes one responseData entry.
            string strReturn = "";
            JavaScriptSerializer ser = new JavaScriptSerializer();
            List<Dictionary<string, object>> OuterList = new List<Dictionary<string, object>>();
            Dictionary<string, object> globRow;
            List<Dictionary<string, object>> outerListStack = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> masterRow;
                DataSet requestDataset = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = requestDataset.Tables[0];
                    if (!dtRequest.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequest.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequest.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequest.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    // Month and year are only checked for presence. They are passed on as strings,
                    // and any range or format check is left to the stored procedure.
                    if (!dtRequest.Columns.Contains("TourPlanMonth")) { throw new Exception("TourPlanMonth Missing"); }
                    if (!dtRequest.Columns.Contains("TourPlanYear")) { throw new Exception("TourPlanYear Missing"); }

                    string eId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string bmEmployeeId = Convert.ToString(dtRequest.Rows[0]["BMEmployeeId"]);
                    string tourPlanMonth = Convert.ToString(dtRequest.Rows[0]["TourPlanMonth"]);
                    string tourPlanYear = Convert.ToString(dtRequest.Rows[0]["TourPlanYear"]);

                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { eId };
                    List<SqlParameter> param = new List<SqlParameter>();
                    param = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    // The session is validated for EmployeeId, the approver, while the plans
                    // listed belong to BMEmployeeId.
                    object existSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", param.ToArray());
                    if (existSession != null)
                    {
                        string[] sessionValues = Convert.ToString(existSession).Split('|');
                        string actSession = Helper.Generate_N_Validate_Session(sessionValues[0], sessionValues[1]);
                        if (actSession == sessionId)
                        {
                            // Unlike the positional calls in the other read methods, this call
                            // builds named parameters. The names and values arrays must stay the
                            // same length and in the same order.
                            string[] paramname1 = { "@BMEmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            object[] paramvalue1 = { bmEmployeeId, tourPlanMonth, tourPlanYear };
                            param = new List<SqlParameter>();
                            param = SqlHelper.Set_SQL_Parameters(paramname1, paramvalue1);
                            DataSet dsMonthlyTP = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_Month_And_EmployeeId_4_App_v2", param.ToArray());

                            // A result with no tables, or an empty first table, is reported as "No
                            // Records Found." rather than as an empty list.
                            if (dsMonthlyTP.Tables.Count > 0 && dsMonthlyTP.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsMonthlyTP.Tables[0].Rows)
                                {
                                    globRow = new Dictionary<string, object>();
                                    // Every column maps DBNull to "", so the client always gets
                                    // each key. The date is rendered day first with a four-digit
                                    // year, and the '/' in the format string becomes the current
                                    // culture's date separator.
                                    globRow.Add("TourPlanDate", dr["TourPlanDate"] == DBNull.Value ? "" : Convert.ToDateTime(dr["TourPlanDate"]).ToString("dd/MM/yyyy"));
                                    globRow.Add("BusinessPartnerCount", dr["BusinessPartnerCount"] == DBNull.Value ? "" : Convert.ToString(dr["BusinessPartnerCount"]));
                                    globRow.Add("TourPlanName", dr["TourPlanName"] == DBNull.Value ? "" : Convert.ToString(dr["TourPlanName"]));
                                    globRow.Add("TourPlanId", dr["TourPlanId"] == DBNull.Value ? "" : Convert.ToString(dr["TourPlanId"]));
                                    globRow.Add("TourPlanType", dr["TourPlanType"] == DBNull.Value ? "" : Convert.ToString(dr["TourPlanType"]));
                                    globRow.Add("OtherFieldWorkName", dr["OtherFieldWorkName"] == DBNull.Value ? "" : Convert.ToString(dr["OtherFieldWorkName"]));
                                    globRow.Add("OtherFieldWorkRemark", dr["OtherFieldWorkRemark"] == DBNull.Value ? "" : Convert.ToString(dr["OtherFieldWorkRemark"]));
                                    globRow.Add("BeatName", dr["BeatName"] == DBNull.Value ? "" : Convert.ToString(dr["BeatName"]));
                                    // Uses the same day-first layout plus a 24-hour hour and
                                    // minute. A non-date value in either date column makes
                                    // Convert.ToDateTime throw and turns the whole response into
                                    // an error.
                                    globRow.Add("CreatedDateTime", dr["CreatedDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["CreatedDateTime"]).ToString("dd/MM/yyyy HH:mm"));

                                    OuterList.Add(globRow);
                                }

                                masterRow = new Dictionary<string, object>();
                                masterRow.Add("responseData", OuterList);
                                masterRow.Add("Status", "success");
                                outerListStack.Add(masterRow);
                                strReturn = ser.Serialize(outerListStack);
                                strReturn = strReturn.Replace(@"\u0026", "&");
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
                // Entries added before a failure stay in OuterList, so a failing row leaves
                // earlier rows next to the error object.
                globRow = new Dictionary<string, object>();
                globRow.Add("Status", "error");
                globRow.Add("StatusMsg", ex.Message.ToString());
                OuterList.Add(globRow);
                strReturn = ser.Serialize(OuterList);
            }
            // Replaces every occurrence of u0026 in the output, success or error.
            return strReturn.Replace(@"u0026", "&");
        }
        //End of ViewTourPlan_RM_BMWise_GALDEMEX

        //Start of ViewTourPlan_RM_BMWise_GALDEMEX
        public string Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2(string requestData)
        {
            // Applies an approval decision to a tour plan and, for most plan types, to its detail
            // rows. On success it returns one Status/StatusMsg object with no responseData.
            string strReturn = "";
            JavaScriptSerializer ser = new JavaScriptSerializer();
            List<Dictionary<string, object>> OuterList = new List<Dictionary<string, object>>();
            Dictionary<string, object> globRow;
            try
            {
                DataSet requestDataset = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = requestDataset.Tables[0];
                    if (!dtRequest.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequest.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequest.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequest.Columns.Contains("TourPlanId")) { throw new Exception("TourPlanId Missing"); }
                    if (!dtRequest.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }
                    if (!dtRequest.Columns.Contains("Reason")) { throw new Exception("Reason Missing"); }
                    if (!dtRequest.Columns.Contains("TourPlanDetailId")) { throw new Exception("TourPlanDetailId  Missing"); }
                    if (!dtRequest.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId  Missing"); }
                    // All nine columns must be present, even when their values are empty. Reason
                    // and TourPlanDetailId may therefore be blank but not absent.
                    if (!dtRequest.Columns.Contains("TourPlanType")) { throw new Exception("TourPlanType  Missing"); }

                    string bmEmployeeId = Convert.ToString(dtRequest.Rows[0]["BMEmployeeId"]);
                    string eId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    // The approver recorded in both updates is the EmployeeId whose session is
                    // validated below, not a separate request field.
                    string approvedParentId = eId;
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    // Removes surrounding whitespace and every '{' and '}' character. A null or
                    // empty value becomes "".
                    string TourPlanDetailId = string.IsNullOrEmpty(Convert.ToString(dtRequest.Rows[0]["TourPlanDetailId"])) ? "" : (Convert.ToString(dtRequest.Rows[0]["TourPlanDetailId"]).Trim().Replace("{", "").Replace("}", ""));
                    // An empty TourPlanType becomes -1. A non-numeric value, or one outside the
                    // Int16 range, makes Convert.ToInt16 throw before the session is checked.
                    int tourPlanType = ((!string.IsNullOrEmpty(Convert.ToString(dtRequest.Rows[0]["TourPlanType"]))) ? Convert.ToInt16(dtRequest.Rows[0]["TourPlanType"]) : -1);

                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { eId };
                    List<SqlParameter> param = new List<SqlParameter>();
                    param = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object existSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", param.ToArray());
                    if (existSession != null)
                    {
                        string[] sessionValues = Convert.ToString(existSession).Split('|');
                        string actSession = Helper.Generate_N_Validate_Session(sessionValues[0], sessionValues[1]);
                        if (actSession == sessionId)
                        {
                            // These conversions run only after the session check passes. A
                            // non-numeric TourPlanId or IsApproved is therefore reported as a
                            // conversion error, not as a session error.
                            Int64 iEmpId = Convert.ToInt64(eId);
                            Int64 iTPID = Convert.ToInt64(dtRequest.Rows[0]["TourPlanId"]);
                            // IsApproved must fit Int16, from -32768 to 32767. The value is passed
                            // through unchanged, and its meaning is decided by the stored
                            // procedures.
                            int iIsApproved = Convert.ToInt16(dtRequest.Rows[0]["IsApproved"]);
                            string sReason = Convert.ToString(dtRequest.Rows[0]["Reason"]);

                            string[] paramname1 = { "@TourPlanId", "@IsApproved", "@Remark", "@ApprovedParentId", "@BMEmployeeId" };
                            object[] paramvalue1 = { iTPID, iIsApproved, sReason, approvedParentId, bmEmployeeId };
                            param = new List<SqlParameter>();
                            param = SqlHelper.Set_SQL_Parameters(paramname1, paramvalue1);
                            // Writes the plan-level decision first, with the reason sent as
                            // @Remark and the approver as @ApprovedParentId.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Update_ApprovalStatus_by_ParentEmployeeId_v2", param.ToArray());

                            // Detail rows are updated only for a positive plan id and a type other
                            // than 1. For example, type 2 or an empty type (-1) runs both
                            // procedures, while type 1 runs only the plan-level update.
                            if (iTPID > 0 && tourPlanType != 1)
                            {
                                string[] paramname2 = { "@TourPlanId", "@IsApproved", "@EmployeeId", "@ApprovedParentId" };
                                // In this call the BM employee is passed as @EmployeeId, and the
                                // validated approver goes to @ApprovedParentId.
                                object[] paramvalue2 = { iTPID, iIsApproved, bmEmployeeId, approvedParentId };
                                param = new List<SqlParameter>();
                                param = SqlHelper.Set_SQL_Parameters(paramname2, paramvalue2);
                                // The two updates are separate executions. If this one fails, the
                                // plan-level change above remains and the caller still receives an
                                // error response.
                                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Detail_Update_ApprovalStatus_by_ParentEmployeeId_By_TourPlanId", param.ToArray());
                            }

                            globRow = new Dictionary<string, object>();
                            globRow.Add("Status", "success");
                            // The same success message is returned whether or not the detail
                            // update ran.
                            globRow.Add("StatusMsg", "Tourplan successfully submitted");
                            OuterList.Add(globRow);
                            strReturn = ser.Serialize(OuterList);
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
                globRow = new Dictionary<string, object>();
                globRow.Add("Status", "error");
                globRow.Add("StatusMsg", ex.Message.ToString());
                OuterList.Add(globRow);
                // Errors are serialized the same way as in the read methods, as one
                // Status/StatusMsg object in an array.
                strReturn = ser.Serialize(OuterList);
            }
            return strReturn;
        }
        //End of ViewTourPlan_RM_BMWise_GALDEMEX



        //Start of SalesData_ViewTourPlanRMWise
        public string View_TourPlan_By_RM_v2(string requestData)
        {
            // Returns the detail rows of one tour plan for a BM employee, following the same
            // session check and response envelope as the read methods above.
            string strReturn = "";
            JavaScriptSerializer ser = new JavaScriptSerializer();
            List<Dictionary<string, object>> OuterList = new List<Dictionary<string, object>>();
            Dictionary<string, object> globRow;
            List<Dictionary<string, object>> outerListStack = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> masterRow;
                DataSet requestDataset = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequest = requestDataset.Tables[0];
                    if (!dtRequest.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequest.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequest.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequest.Columns.Contains("TourPlanId")) { throw new Exception("TourPlanId Missing"); }
                    // BMEmployeeId is required because it is the second positional argument of the
                    // procedure below.
                    if (!dtRequest.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }

                    string eId = Convert.ToString(dtRequest.Rows[0]["EmployeeId"]);
                    string sessionId = Convert.ToString(dtRequest.Rows[0]["SessionId"]);
                    string tourPlanId = Convert.ToString(dtRequest.Rows[0]["TourPlanId"]);
                    string bmEmployeeId = Convert.ToString(dtRequest.Rows[0]["BMEmployeeId"]);

                    string[] paramname = { "@EmployeeId" };
                    object[] paramvalue = { eId };
                    List<SqlParameter> param = new List<SqlParameter>();
                    param = SqlHelper.Set_SQL_Parameters(paramname, paramvalue);
                    object existSession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", param.ToArray());
                    if (existSession != null)
                    {
                        string[] sessionValues = Convert.ToString(existSession).Split('|');
                        string actSession = Helper.Generate_N_Validate_Session(sessionValues[0], sessionValues[1]);
                        if (actSession == sessionId)
                        {
                            // The procedure shares this method's name and takes the tour plan id
                            // as Int64 followed by the BMEmployeeId string. A non-numeric
                            // TourPlanId throws and is reported as an error.
                            DataSet dsTourPlanDetails = SqlHelper.ExecuteDataset(connString, "View_TourPlan_By_RM_v2", Convert.ToInt64(tourPlanId), bmEmployeeId);
                            // Zero tables or zero rows both give "No Records Found." instead of an
                            // empty responseData list.
                            if (dsTourPlanDetails.Tables.Count > 0 && dsTourPlanDetails.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTourPlanDetails.Tables[0].Rows)
                                {
                                    globRow = new Dictionary<string, object>();
                                    globRow.Add("TourPlanId", tourPlanId);
                                    globRow.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    globRow.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    globRow.Add("Code", Convert.ToString(dr["Code"]));
                                    globRow.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    globRow.Add("LastName", Convert.ToString(dr["LastName"]));
                                    globRow.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    // Unlike the approval-detail methods, no PreferredDay key is
                                    // written here. The client gets nine keys per row, with
                                    // CustomerTypeId read from the CustomerType column.
                                    globRow.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    globRow.Add("CustomerTypeId", Convert.ToString(dr["CustomerType"]));
                                    // The approval flag is passed through as stored, so a DBNull
                                    // becomes "" rather than "0".
                                    globRow.Add("TPDEIsApproved", Convert.ToString(dr["TPDEIsApproved"]));
                                    
                                    OuterList.Add(globRow);
                                }

                                masterRow = new Dictionary<string, object>();
                                masterRow.Add("responseData", OuterList);
                                masterRow.Add("Status", "success");
                                outerListStack.Add(masterRow);
                                strReturn = ser.Serialize(outerListStack);
                                strReturn = strReturn.Replace(@"\u0026", "&");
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
                // A failure inside the row loop leaves the rows built so far in OuterList,
                // followed by this error object.
                globRow = new Dictionary<string, object>();
                globRow.Add("Status", "error");
                globRow.Add("StatusMsg", ex.Message.ToString());
                OuterList.Add(globRow);
                strReturn = ser.Serialize(OuterList);
            }
            // Replaces every remaining u0026 sequence, on both the success and error paths.
            return strReturn.Replace(@"u0026", "&");
        }
        
    }
}
