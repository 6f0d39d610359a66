/*
 * Serves mobile-app requests for monthly tour plans, per-visit tour details with travel and
 * expense totals, active expense types and single other-expense records, each returned as a JSON
 * string. Every public handler follows the same path: parse the JSON request into a DataSet with
 * Helper.convertJsonStringToDataSet, require certain columns in its first table, fetch the
 * employee's login record, rebuild a session hash from it and compare that hash with the supplied
 * SessionId, then run stored procedures through SqlHelper and flatten result columns into
 * dictionaries. On success the rows are wrapped in a one-element array holding responseData and
 * Status "success". Any exception, including those thrown on purpose for validation, becomes an
 * object with Status "error" and StatusMsg. The protected helpers compute per-plan expense totals
 * and a claim status label from the connection string passed to them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.UI.WebControls;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Device.Location;
namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region "SFA Edit MonthWise Tour Plan"
        /// <summary>
        /// Returns the month's tour plans for EmployeeId from
        /// TourPlan_Get_By_RM_From_RMID_TourMonthYear. Each entry keeps only TourPlanDate, BPCount,
        /// TourPlanName, TourPlanId and IsRMApproved; other result columns are dropped.
        /// </summary>
        public string TourPlan_Search_By_RM_By_TourDate_4_Edit(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row = null;

            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> parentRows;
            List<Dictionary<string, object>> lstParentRows = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> parentRow_Master = null;
                // Only the first row of the first table is read. If that table is empty, the code
                // falls to the final else, and the raw request text becomes the error message.
                DataSet requestDataSet = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable empDt = requestDataSet.Tables[0];
                    // DataColumnCollection lookups and the DataRow name indexer ignore case when
                    // there is no exact match, so the check for SessionID and the read of
                    // SessionId reach the same column. The chain stops at the first missing
                    // column, so only that one is reported.
                    if (!empDt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    else if (!empDt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    else if (!empDt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    else if (!empDt.Columns.Contains("TourPlanMonth")) throw new Exception("TourPlanMonth Missing");
                    else if (!empDt.Columns.Contains("TourPlanYear")) throw new Exception("TourPlanYear Missing");

                    string EmployeeId = Convert.ToString(empDt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(empDt.Rows[0]["SessionId"]);
                    string TourPlanMonth = Convert.ToString(empDt.Rows[0]["TourPlanMonth"]);
                    string TourPlanYear = Convert.ToString(empDt.Rows[0]["TourPlanYear"]);

                    string[] param = { "@EmployeeId" };
                    object[] paramValue = { EmployeeId };
                    List<SqlParameter> SqlDataParam = new List<SqlParameter>();
                    SqlDataParam = SqlHelper.Set_SQL_Parameters(param, paramValue);
                    // The login procedure must return one scalar made of two parts separated by
                    // '|'. A null result ends in the "Invalid SessionId or EmployeeId." error.
                    object retValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SqlDataParam.ToArray());
                    if (retValue != null)
                    {
                        // Both parts go to Helper.Generate_N_Validate_Session, and the result must
                        // equal the client's SessionId under C#'s ordinal, case-sensitive string
                        // comparison. If the scalar has no '|', handlerValue[1] throws, and the
                        // catch turns that into an error response.
                        string[] handlerValue = Convert.ToString(retValue).Split('|');
                        string hash = Helper.Generate_N_Validate_Session(handlerValue[0], handlerValue[1]);
                        if (hash == SessionId)
                        {
                            string[] paramNew = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            object[] paramValueNew = { EmployeeId, TourPlanMonth, TourPlanYear };
                            SqlDataParam = new List<SqlParameter>();
                            SqlDataParam = SqlHelper.Set_SQL_Parameters(paramNew, paramValueNew);
                            // Month and year are passed to the procedure as the client's text,
                            // unconverted.
                            DataSet dsSearch = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_RMID_TourMonthYear", SqlDataParam.ToArray());
                            if (dsSearch.Tables.Count > 0 && dsSearch.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dataRow in dsSearch.Tables[0].Rows)
                                {
                                    parentRow_Master = new Dictionary<string, object>();
                                    // Every result column is visited, but only the names matched
                                    // below are copied, so unlisted columns never reach the
                                    // client.
                                    foreach (DataColumn dataColumn in dsSearch.Tables[0].Columns)
                                    {
                                        if (dataColumn.ColumnName == "TourPlanDate")
                                        {
                                            // Dates are sent as day/month/year text. For example,
                                            // day 5 of month 3 becomes "05/03/" followed by the
                                            // four-digit year, and a NULL date becomes an empty
                                            // string.
                                            parentRow_Master.Add(dataColumn.ColumnName, dataRow[dataColumn] == DBNull.Value ? "" : Convert.ToDateTime(dataRow[dataColumn]).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dataColumn.ColumnName == "BPCount" || dataColumn.ColumnName == "TourPlanName" || dataColumn.ColumnName == "TourPlanId" || dataColumn.ColumnName == "IsRMApproved")
                                        {
                                            // These four columns are always sent as strings, with
                                            // NULL becoming "".
                                            parentRow_Master.Add(dataColumn.ColumnName, (dataRow[dataColumn] == DBNull.Value) ? "" : Convert.ToString(dataRow[dataColumn]));
                                        }
                                    }
                                    rows.Add(parentRow_Master);
                                }
                                parentRows = new Dictionary<string, object>();
                                parentRows.Add("responseData", rows); parentRows.Add("Status", "success");
                                lstParentRows.Add(parentRows);
                                // The success payload is a one-element array shaped as [{
                                // "responseData": [rows], "Status": "success" }].
                                responseData = jsSerializer.Serialize(lstParentRows);
                                responseData = responseData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty result goes through the error path, so clients see
                                // Status "error" with "No Records Found." rather than an empty
                                // success list.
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
                // Errors are serialized from rows rather than lstParentRows, so the error shape is
                // a flat array. Any rows added before the exception appear ahead of the error
                // object.
                parentRow = new List<Dictionary<string, object>>();
                Dictionary<string, object> parentRow1 = new Dictionary<string, object>();
                parentRow1.Add("Status", "error");
                parentRow1.Add("StatusMsg", ex.Message.ToString());
                rows.Add(parentRow1);
                responseData = jsSerializer.Serialize(rows);
            }
            // This runs as a final pass over the serialized text on both the success path and the
            // error path.
            return responseData.Replace("u0026", "&");
        }

        #endregion
        /// <summary>
        /// Uses the same request checks and session validation as the RM search, but reads
        /// TourPlan_Get_By_RM_From_BMID_TourMonthYear. It also adds a per-plan Status label
        /// computed by Employee_TourPlan_Executed_Status.
        /// </summary>
        public string Employee_TourPlan_Search_by_MonthYear_4_ExpenseClaim(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row = null;

            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> parentRows;
            List<Dictionary<string, object>> lstParentRows = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> parentRow_Master = null;
                DataSet requestDataSet = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable empDt = requestDataSet.Tables[0];
                    if (!empDt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    else if (!empDt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    else if (!empDt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    else if (!empDt.Columns.Contains("TourPlanMonth")) throw new Exception("TourPlanMonth Missing");
                    else if (!empDt.Columns.Contains("TourPlanYear")) throw new Exception("TourPlanYear Missing");

                    // EmployeeId stays a string for the login lookup. It is parsed with
                    // Convert.ToInt64 later for the status lookup, and a non-numeric value there
                    // raises a FormatException whose message the catch returns.
                    string EmployeeId = Convert.ToString(empDt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(empDt.Rows[0]["SessionId"]);
                    string TourPlanMonth = Convert.ToString(empDt.Rows[0]["TourPlanMonth"]);
                    string TourPlanYear = Convert.ToString(empDt.Rows[0]["TourPlanYear"]);

                    string[] param = { "@EmployeeId" };
                    object[] paramValue = { EmployeeId };
                    List<SqlParameter> SqlDataParam = new List<SqlParameter>();
                    SqlDataParam = SqlHelper.Set_SQL_Parameters(param, paramValue);
                    object retValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SqlDataParam.ToArray());
                    if (retValue != null)
                    {
                        string[] handlerValue = Convert.ToString(retValue).Split('|');
                        string hash = Helper.Generate_N_Validate_Session(handlerValue[0], handlerValue[1]);
                        if (hash == SessionId)
                        {
                            string[] paramNew = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            object[] paramValueNew = { EmployeeId, TourPlanMonth, TourPlanYear };
                            SqlDataParam = new List<SqlParameter>();
                            SqlDataParam = SqlHelper.Set_SQL_Parameters(paramNew, paramValueNew);
                            // This handler differs from the RM search in this procedure name and
                            // in the columns kept below; IsRMApproved is not copied here.
                            DataSet dsSearch = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_BMID_TourMonthYear", SqlDataParam.ToArray());
                            if (dsSearch.Tables.Count > 0 && dsSearch.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dataRow in dsSearch.Tables[0].Rows)
                                {
                                    parentRow_Master = new Dictionary<string, object>();
                                    foreach (DataColumn dataColumn in dsSearch.Tables[0].Columns)
                                    {
                                        if (dataColumn.ColumnName == "TourPlanDate")
                                        {
                                            parentRow_Master.Add(dataColumn.ColumnName, dataRow[dataColumn] == DBNull.Value ? "" : Convert.ToDateTime(dataRow[dataColumn]).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dataColumn.ColumnName == "BPCount" || dataColumn.ColumnName == "TourPlanName")
                                        {
                                            parentRow_Master.Add(dataColumn.ColumnName, (dataRow[dataColumn] == DBNull.Value) ? "" : Convert.ToString(dataRow[dataColumn]));
                                        }
                                        else if (dataColumn.ColumnName == "TourPlanId")
                                        {
                                            parentRow_Master.Add(dataColumn.ColumnName, (dataRow[dataColumn] == DBNull.Value) ? "" : Convert.ToString(dataRow[dataColumn]));
                                            // Status is added right after TourPlanId and costs one
                                            // or two extra procedure calls per plan row. A NULL
                                            // TourPlanId makes Convert.ToInt64 throw, which turns
                                            // the whole response into an error. This per-row
                                            // Status key is separate from the outer success
                                            // Status.
                                            parentRow_Master.Add("Status", Employee_TourPlan_Executed_Status(Convert.ToInt64(EmployeeId), Convert.ToInt64(dataRow["TourPlanId"]), connString));
                                        }
                                    }
                                    rows.Add(parentRow_Master);
                                }
                                parentRows = new Dictionary<string, object>();
                                parentRows.Add("responseData", rows); parentRows.Add("Status", "success");
                                lstParentRows.Add(parentRows);
                                responseData = jsSerializer.Serialize(lstParentRows);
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
                parentRow = new List<Dictionary<string, object>>();
                Dictionary<string, object> parentRow1 = new Dictionary<string, object>();
                parentRow1.Add("Status", "error");
                parentRow1.Add("StatusMsg", ex.Message.ToString());
                rows.Add(parentRow1);
                responseData = jsSerializer.Serialize(rows);
            }
            return responseData.Replace("u0026", "&");
        }
        /// <summary>
        /// For one tour plan, builds one entry per visit detail that has travel data. Each entry
        /// combines contact fields, tour start and end times, the first two GPS points and the
        /// distance figure. Plan-level DA, other-expense and approved-amount totals are then
        /// attached to the outer object.
        /// </summary>
        public string Employee_TourPlan_Execution_Detail_by_TourPlanId(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row = null;

            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> parentRows;
            List<Dictionary<string, object>> lstParentRows = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> parentRow_Master = null;
                DataSet requestDataSet = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable empDt = requestDataSet.Tables[0];
                    if (!empDt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    else if (!empDt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    else if (!empDt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    else if (!empDt.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");

                    string EmployeeId = Convert.ToString(empDt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(empDt.Rows[0]["SessionId"]);
                    string TourPlanId = Convert.ToString(empDt.Rows[0]["TourPlanId"]);

                    string[] param = { "@EmployeeId" };
                    object[] paramValue = { EmployeeId };
                    List<SqlParameter> SqlDataParam = new List<SqlParameter>();
                    SqlDataParam = SqlHelper.Set_SQL_Parameters(param, paramValue);
                    object retValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SqlDataParam.ToArray());
                    if (retValue != null)
                    {
                        string[] handlerValue = Convert.ToString(retValue).Split('|');
                        string hash = Helper.Generate_N_Validate_Session(handlerValue[0], handlerValue[1]);
                        if (hash == SessionId)
                        {
                            // Totals start at zero. If no detail yields travel data, the response
                            // is still "success", with an empty responseData list and zero totals.
                            Int64 KMExpenseAmount = 0;
                            double TotalOtherExpense = 0;
                            double TotalKM = 0;
                            double TotalDA = 0;
                            double TotalApprovedAmount = 0;
                            string[] paramNew = { "@TourPlanId" };
                            object[] paramValueNew = { TourPlanId };
                            SqlDataParam = new List<SqlParameter>();
                            SqlDataParam = SqlHelper.Set_SQL_Parameters(paramNew, paramValueNew);
                            // Each returned row must carry TourPlanDetailId.
                            // Employee_TourPlan_Executed_Status uses the same procedure to check
                            // meeting completion.
                            DataSet dsSearch = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense", SqlDataParam.ToArray());
                            if (dsSearch.Tables.Count > 0 && dsSearch.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dataRow in dsSearch.Tables[0].Rows)
                                {
                                    string[] param1 = { "@EmployeeId", "@TourPlanId", "@TourPlanDetailsId" };
                                    // TourPlanId goes to the procedure as the client's string,
                                    // while the detail id is converted to Int64. A NULL
                                    // TourPlanDetailId throws and ends the whole request.
                                    object[] paramValue1 = { EmployeeId, TourPlanId, Convert.ToInt64(dataRow["TourPlanDetailId"]) };
                                    SqlDataParam = new List<SqlParameter>();
                                    SqlDataParam = SqlHelper.Set_SQL_Parameters(param1, paramValue1);
                                    // This is one call per detail row. The result must hold at
                                    // least six tables, read by position: 0 plan and contact
                                    // fields, 1 start time, 2 end time, 3 GPS points, 4 distance,
                                    // 5 DA. Fewer tables throw IndexOutOfRangeException.
                                    DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Tour_Travel_Details_Get_By_DateTime_And_EmployeeId", SqlDataParam.ToArray());
                                    // Details whose first table is empty are skipped entirely, so
                                    // they neither appear in responseData nor change the totals.
                                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                    {
                                        parentRow_Master = new Dictionary<string, object>();
                                        if (ds.Tables[0].Rows.Count>0)
                                        {
                                            foreach (DataRow dataRow1 in ds.Tables[0].Rows)
                                            {
                                                // Only the first row is used, and the break that
                                                // follows it also keeps Dictionary.Add from throwing
                                                // on a repeated key.
                                                parentRow_Master.Add("TourPlanName", dataRow1["TourPlanName"].ToString());
                                                parentRow_Master.Add("BusinessName", dataRow1["BusinessName"].ToString());
                                                parentRow_Master.Add("FirstName", dataRow1["FirstName"].ToString());
                                                parentRow_Master.Add("LastName", dataRow1["LastName"].ToString());
                                                parentRow_Master.Add("Code", dataRow1["Code"].ToString());
                                                parentRow_Master.Add("CustomerTypeName", dataRow1["CustomerTypeName"].ToString());
                                                parentRow_Master.Add("OptionName", dataRow1["OptionName"].ToString());
                                                break;
                                            }
                                        }
                                        // Tables 1 and 2 each contribute their first row's time
                                        // when a row exists. With no row the key is omitted; a
                                        // NULL or empty value is sent as "".
                                        if (ds.Tables[1].Rows.Count > 0)
                                        {
                                            foreach (DataRow dataRow1 in ds.Tables[1].Rows)
                                            {
                                                // A non-empty value is sent as its default ToString
                                                // text, so a date column's format follows the
                                                // server's current culture.
                                                parentRow_Master.Add("TourStartDateTime", string.IsNullOrEmpty(dataRow1["TourStartDateTime"].ToString()) ? "" : dataRow1["TourStartDateTime"].ToString());
                                                break;
                                            }
                                        }
                                        if (ds.Tables[2].Rows.Count > 0)
                                        {
                                            foreach (DataRow dataRow1 in ds.Tables[2].Rows)
                                            {
                                                parentRow_Master.Add("TourEndDateTime", string.IsNullOrEmpty(dataRow1["TourEndDateTime"].ToString()) ? "" : dataRow1["TourEndDateTime"].ToString());
                                                break;
                                            }
                                        }
                                        if (ds.Tables[3].Rows.Count > 0)
                                        {
                                            //Start
                                            double x1 = 0;
                                            double y1 = 0;
                                            double x2 = 0;
                                            double y2 = 0;
                                            // Only the first two point rows are used: the first
                                            // becomes aLatLng, the second bLatLng, and then the
                                            // loop stops. For example, rows (12.5, 77.1) and
                                            // (12.6, 77.2) give "12.5,77.1" and "12.6,77.2". With
                                            // a single row, bLatLng is absent. A blank coordinate
                                            // becomes 0, and double.ToString follows the server
                                            // culture's decimal separator.
                                            int Iterator = 0;
                                            foreach (DataRow dataRow1 in ds.Tables[3].Rows)
                                            {
                                                if (Iterator == 0)
                                                {
                                                    x1 = Convert.ToString(dataRow1["Latitude"]) == "" ? 0.0 : Convert.ToDouble(dataRow1["Latitude"]);
                                                    y1 = Convert.ToString(dataRow1["Longitude"]) == "" ? 0.0 : Convert.ToDouble(dataRow1["Longitude"]);                                                   
                                                    parentRow_Master.Add("aLatLng", x1.ToString()+","+ y1.ToString());
                                                    Iterator = 1;
                                                }
                                                else
                                                {
                                                    x2 = Convert.ToString(dataRow1["Latitude"]) == "" ? 0.0 : Convert.ToDouble(dataRow1["Latitude"]);
                                                    y2 = Convert.ToString(dataRow1["Longitude"]) == "" ? 0.0 : Convert.ToDouble(dataRow1["Longitude"]);
                                                    parentRow_Master.Add("bLatLng", x2.ToString() + "," + y2.ToString());
                                                    x1 = x2;
                                                    y1 = y2;
                                                    break;
                                                }
                                            }
                                            //End
                                        }
                                        if (ds.Tables[4].Rows.Count > 0)
                                        {
                                            // Only the first cell of the first row is read. A NULL
                                            // value leaves KM out of the entry. Otherwise the
                                            // value is sent as text and, when positive, added to
                                            // TotalKM, so zero or negative distances are shown but
                                            // not summed.
                                            if (ds.Tables[4].Rows[0][0] != DBNull.Value)
                                            {
                                                parentRow_Master.Add("KM", Convert.ToString(ds.Tables[4].Rows[0][0]));
                                                if (Convert.ToDouble(ds.Tables[4].Rows[0][0]) > 0)
                                                {
                                                    TotalKM = TotalKM + (Convert.ToDouble(ds.Tables[4].Rows[0][0]));
                                                }
                                            }
                                        }
                                        if (ds.Tables[5].Rows.Count > 0)
                                        {
                                            if (ds.Tables[5].Rows[0]["DA"] != DBNull.Value)
                                            {
                                                // TotalDA is overwritten, not summed. The response
                                                // carries the DA of the last detail that has one,
                                                // converted to a whole number by Convert.ToInt64.
                                                TotalDA = Convert.ToInt64(ds.Tables[5].Rows[0]["DA"]);
                                            }
                                        }
                                        rows.Add(parentRow_Master);
                                        // Both totals depend only on TourPlanId, so every detail
                                        // with travel data recomputes them with the same result.
                                        // Each call runs TourPlan_OtherExpense_Get_By_TourPlanId
                                        // once more.
                                        TotalOtherExpense = Get_OtherExpense_Total(Convert.ToInt64(TourPlanId),connString);
                                        TotalApprovedAmount = Get_OtherExpense_Total_ApprovedAmount(Convert.ToInt64(TourPlanId), connString);
                                    }
                                }
                                parentRows = new Dictionary<string, object>();
                                parentRows.Add("responseData", rows); parentRows.Add("Status", "success");
                                // Unlike the other handlers, the outer object here also carries
                                // TotalDA and TotalOtherExpense as strings and TotalApprovedAmount
                                // as a number.
                                parentRows.Add("TotalDA", TotalDA.ToString());
                                parentRows.Add("TotalOtherExpense", TotalOtherExpense.ToString());
                                parentRows.Add("TotalApprovedAmount", TotalApprovedAmount);
                                lstParentRows.Add(parentRows);
                                responseData = jsSerializer.Serialize(lstParentRows);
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
                parentRow = new List<Dictionary<string, object>>();
                Dictionary<string, object> parentRow1 = new Dictionary<string, object>();
                parentRow1.Add("Status", "error");
                parentRow1.Add("StatusMsg", ex.Message.ToString());
                rows.Add(parentRow1);
                responseData = jsSerializer.Serialize(rows);
            }

            return responseData.Replace("u0026", "&");
        }
        protected double CalculatedExpense(int DesignationId, double TotalKmsTravelled, int LocationFilterId, string connString)
        {
            string[] param = { "@DesignationId", "@LocationFilterId", "@TotalKmTravelled" };
            object[] paramValue = { DesignationId, LocationFilterId, TotalKmsTravelled };
            List<SqlParameter> SqlDataParam = new List<SqlParameter>();
            SqlDataParam = SqlHelper.Set_SQL_Parameters(param, paramValue);
            var retValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Get_Expense_Amount", SqlDataParam.ToArray());
            return Convert.ToDouble(retValue);
        }
        protected double Get_OtherExpense_Total(Int64 TourPlanId, string connString)
        {
            double TotalOtherExpense = 0;
            // TourPlanId is handed to SqlHelper as a bare parameter value rather than as a named
            // SqlParameter.
            DataSet Data = SqlHelper.ExecuteDataset(connString, "TourPlan_OtherExpense_Get_By_TourPlanId", TourPlanId);
            if (Data != null && Data.Tables.Count > 0)
            {
                if (Data.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dataRow in Data.Tables[0].Rows)
                    {
                        TotalOtherExpense = TotalOtherExpense + Convert.ToDouble(dataRow["ExpenseAmount"]);
                    }
                }
            }
            return TotalOtherExpense;
        }
        /// <summary>
        /// Runs the same query as Get_OtherExpense_Total but sums ApprovedAmount, so each call
        /// repeats the procedure. The same zero and NULL rules apply.
        /// </summary>
        protected double Get_OtherExpense_Total_ApprovedAmount(Int64 TourPlanId, string connString)
        {
            double TotalOtherExpense = 0;
            DataSet Data = SqlHelper.ExecuteDataset(connString, "TourPlan_OtherExpense_Get_By_TourPlanId", TourPlanId);
            if (Data != null && Data.Tables.Count > 0)
            {
                if (Data.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dataRow in Data.Tables[0].Rows)
                    {
                        TotalOtherExpense = TotalOtherExpense + Convert.ToDouble(dataRow["ApprovedAmount"]);
                    }
                }
            }
            return TotalOtherExpense;
        }
        /// <summary>
        /// Labels a tour plan's claim state. The result is "Upcoming" while the plan has no detail
        /// rows or any meeting is unfinished. Once every meeting is finished, the first expense row
        /// decides between "Claimed &amp; Approved", "Claimed" and "UnClaimed". Any exception gives
        /// "Fail" instead of propagating, so one bad plan does not turn the caller's whole list
        /// into an error.
        /// </summary>
        protected static string Employee_TourPlan_Executed_Status(long EmployeeId,long TourPlanId,string connectionString)
        {
            string Status = "";
            try
            {
                Boolean IsAllMeetingFinished = true;
                // A null dataset or missing table throws here, and the catch below reports it as
                // "Fail".
                DataSet dataSet = SqlHelper.ExecuteDataset(connectionString, "TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense", TourPlanId);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataSet.Tables[0].Rows)
                    {
                        // The scan stops at the first unfinished meeting. A NULL flag makes
                        // Convert.ToBoolean throw, which also yields "Fail".
                        if (!Convert.ToBoolean(dataRow["IsMeetingFinished"]))
                        {
                            IsAllMeetingFinished = false;
                            break;
                        }
                    }
                    if (IsAllMeetingFinished)
                    {
                        Boolean IsClaimed = false;
                        int IsApproved = 0;
                        // Only the first expense row is read. With no row, IsClaimed stays false
                        // and the plan is "UnClaimed".
                        DataSet Data = SqlHelper.ExecuteDataset(connectionString, "TourPlan_Expense_get_By_TourplanId", TourPlanId);
                        if (Data != null && Data.Tables.Count > 0)
                        {
                            if (Data.Tables[0].Rows.Count > 0)
                            {
                                // A NULL in either flag makes the conversion throw, and the result
                                // is "Fail".
                                IsClaimed = Convert.ToBoolean(Data.Tables[0].Rows[0]["IsClaimed"]);
                                IsApproved = Convert.ToInt32(Data.Tables[0].Rows[0]["IsApproved"]);
                            }
                        }
                        // IsApproved is an integer code. With a claim, 1 gives "Claimed &
                        // Approved" and 0 gives "Claimed"; any other value, such as 2, falls
                        // through to "UnClaimed".
                        if (IsClaimed && IsApproved == 1) Status = "Claimed & Approved";
                        else if (IsClaimed && IsApproved == 0) Status = "Claimed";
                        else Status = "UnClaimed";
                    }
                    else
                    {
                        Status = "Upcoming";
                    }
                }
                else
                {
                    Status = "Upcoming";
                }
            }
            catch (Exception ex)
            {
                // The exception detail is discarded; callers only see the word "Fail".
                Status = "Fail";
            }
            return Status;
        }

        #region "ExpenseType"
        /// <summary>
        /// Returns the expense types whose Status flag is true. Each entry holds only
        /// ExpenseTypeId, ExpenseTypeName and Status.
        /// </summary>
        public string Employee_ExpenseType_Get(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row = null;

            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> parentRows;
            List<Dictionary<string, object>> lstParentRows = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> parentRow_Master = null;
                DataSet requestDataSet = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable empDt = requestDataSet.Tables[0];
                    if (!empDt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    else if (!empDt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    else if (!empDt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string EmployeeId = Convert.ToString(empDt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(empDt.Rows[0]["SessionId"]);

                    string[] param = { "@EmployeeId" };
                    object[] paramValue = { EmployeeId };
                    List<SqlParameter> SqlDataParam = new List<SqlParameter>();
                    SqlDataParam = SqlHelper.Set_SQL_Parameters(param, paramValue);
                    object retValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SqlDataParam.ToArray());
                    if (retValue != null)
                    {
                        string[] handlerValue = Convert.ToString(retValue).Split('|');
                        string hash = Helper.Generate_N_Validate_Session(handlerValue[0], handlerValue[1]);
                        if (hash == SessionId)
                        {
                            // ExpenseTypeMaster_Get is called with 0 as its single parameter
                            // value.
                            DataSet Data = SqlHelper.ExecuteDataset(connString, "ExpenseTypeMaster_Get", 0);
                            // The no-records error fires only when the procedure returns no rows.
                            // If every type is inactive, the response is still "success" with an
                            // empty responseData list.
                            if (Data.Tables.Count > 0 && Data.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dataRow in Data.Tables[0].Rows)
                                {
                                    // A NULL Status makes Convert.ToBoolean throw, which turns the
                                    // whole reply into an error.
                                    if (Convert.ToBoolean(dataRow["Status"]))
                                    {
                                        parentRow_Master = new Dictionary<string, object>();
                                        foreach (DataColumn dataColumn in Data.Tables[0].Columns)
                                        {
                                            // ExpenseTypeId and Status keep their database types
                                            // in the output, while the name is forced to a string.
                                            if (Convert.ToString(dataColumn.ColumnName) == "ExpenseTypeId")
                                                parentRow_Master.Add(dataColumn.ColumnName, dataRow[dataColumn]);
                                            else if (Convert.ToString(dataColumn.ColumnName) == "ExpenseTypeName")
                                                parentRow_Master.Add(dataColumn.ColumnName, Convert.ToString(dataRow[dataColumn]));
                                            else if (Convert.ToString(dataColumn.ColumnName) == "Status")
                                                parentRow_Master.Add(dataColumn.ColumnName, dataRow[dataColumn]);
                                        }
                                        rows.Add(parentRow_Master);
                                    }
                                }
                                parentRows = new Dictionary<string, object>();
                                parentRows.Add("responseData", rows); parentRows.Add("Status", "success");
                                lstParentRows.Add(parentRows);
                                responseData = jsSerializer.Serialize(lstParentRows);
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
                parentRow = new List<Dictionary<string, object>>();
                Dictionary<string, object> parentRow1 = new Dictionary<string, object>();
                parentRow1.Add("Status", "error");
                parentRow1.Add("StatusMsg", ex.Message.ToString());
                rows.Add(parentRow1);
                responseData = jsSerializer.Serialize(rows);
            }
            return responseData.Replace("u0026", "&");
        }
        #endregion

        #region "Tour Plan Expense"
        /// <summary>
        /// Returns one other-expense record by TourPlanOtherExpenseId for the given employee. Every
        /// column is passed through, except CreatedDateTime, which is reformatted, and the receipt
        /// name, which becomes a URL.
        /// </summary>
        public string Employee_TourPlan_OtherExpense_Get_Id(string requestData)
        {
            string responseData = "";
            System.Web.Script.Serialization.JavaScriptSerializer jsSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row = null;

            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> parentRows;
            List<Dictionary<string, object>> lstParentRows = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> parentRow_Master = null;
                DataSet requestDataSet = Helper.convertJsonStringToDataSet(requestData);
                if (requestDataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable empDt = requestDataSet.Tables[0];
                    if (!empDt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    else if (!empDt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    else if (!empDt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    else if (!empDt.Columns.Contains("TourPlanOtherExpenseId")) throw new Exception("TourPlanOtherExpenseId Missing");

                    string EmployeeId = Convert.ToString(empDt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(empDt.Rows[0]["SessionId"]);
                    // A blank or whitespace-only id becomes "0" so that the check below can reject
                    // it.
                    string TourPlanOtherExpenseId = Convert.ToString(empDt.Rows[0]["TourPlanOtherExpenseId"]).Trim() == "" ? "0" : Convert.ToString(empDt.Rows[0]["TourPlanOtherExpenseId"]).Trim();
                    string[] param = { "@EmployeeId" };
                    object[] paramValue = { EmployeeId };
                    List<SqlParameter> SqlDataParam = new List<SqlParameter>();
                    SqlDataParam = SqlHelper.Set_SQL_Parameters(param, paramValue);
                    object retValue = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SqlDataParam.ToArray());
                    if (retValue != null)
                    {
                        string[] handlerValue = Convert.ToString(retValue).Split('|');
                        string hash = Helper.Generate_N_Validate_Session(handlerValue[0], handlerValue[1]);
                        if (hash == SessionId)
                        {
                            // The id is checked only after authentication, so a bad session
                            // reports the session error even when the id is also blank.
                            if (TourPlanOtherExpenseId == "0")
                            {
                                throw new Exception("Invalid Tour Plan Other Expense Id");
                            }
                            // The expense id and EmployeeId are sent to the procedure as strings,
                            // in that order.
                            DataSet Data = SqlHelper.ExecuteDataset(connString, "TourPlan_OtherExpense_Get", TourPlanOtherExpenseId, EmployeeId);
                            if (Data.Tables.Count > 0 && Data.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dataRow in Data.Tables[0].Rows)
                                {
                                    // All columns are copied. Only the two named below are
                                    // reshaped; the rest keep their raw database values.
                                    parentRow_Master = new Dictionary<string, object>();
                                    foreach (DataColumn dataColumn in Data.Tables[0].Columns)
                                    {
                                        if (dataColumn.ColumnName == "CreatedDateTime")
                                        {
                                            // The value is turned into a string before
                                            // Convert.ToDateTime, so parsing follows the server's
                                            // current culture. The output is day/month/year.
                                            parentRow_Master.Add(dataColumn.ColumnName, (dataRow[dataColumn] == DBNull.Value) ? "" : Convert.ToDateTime(Convert.ToString(dataRow[dataColumn])).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dataColumn.ColumnName == "ExpenseRecieptImageName")
                                        {
                                            // The trimmed receipt name is appended to
                                            // sProfileDomainName + "/expense-type/". A NULL or
                                            // empty name still yields a URL that ends at that
                                            // folder.
                                            parentRow_Master.Add(dataColumn.ColumnName, sProfileDomainName + @"/expense-type/" + (Convert.ToString(dataRow["ExpenseRecieptImageName"]).Trim()));
                                        }
                                        else
                                            parentRow_Master.Add(dataColumn.ColumnName, dataRow[dataColumn]);
                                    }
                                    rows.Add(parentRow_Master);
                                }
                                parentRows = new Dictionary<string, object>();
                                parentRows.Add("responseData", rows); parentRows.Add("Status", "success");
                                lstParentRows.Add(parentRows);
                                responseData = jsSerializer.Serialize(lstParentRows);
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
                // As in the other handlers, the error object is appended to rows and serialized as
                // a flat array.
                parentRow = new List<Dictionary<string, object>>();
                Dictionary<string, object> parentRow1 = new Dictionary<string, object>();
                parentRow1.Add("Status", "error");
                parentRow1.Add("StatusMsg", ex.Message.ToString());
                rows.Add(parentRow1);
                responseData = jsSerializer.Serialize(rows);
            }
            return responseData.Replace("u0026", "&");
        }


        #endregion
    }

}
