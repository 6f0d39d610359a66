/*
 * Serves tour plan requests as JSON in and JSON out. Each public method converts the request with
 * Helper.convertJsonStringToDataSet and requires named columns in its first table. It then
 * validates the session before any plan data is read or written: the value from
 * Login_Get_By_EmployeeId_4_App_Authentication is split on '|', its first two parts go to
 * Helper.Generate_N_Validate_Session, and the result must equal the request's SessionId. The
 * methods then save, change the status of, list, delete or read plans through stored procedures on
 * the shared connString. Every method returns a JSON array, and failures are caught and reported
 * as Status 'error' with the exception message.
 */
using System;
using System.Net.NetworkInformation;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.ServiceModel.Channels;
using System.Net.NetworkInformation;

using System.ServiceProcess;
using System.Net.Mail;
using System.Windows.Forms;



using System.Globalization;


using System.Web.Script.Serialization;



using static Helper;
namespace SynoLia
{
    public partial class Service1 : IService1
    {
		    /// <summary>
		    /// Saves or re-saves a tour plan for the calling employee, in a fixed order: session
		    /// check, expense-claim gate, duplicate check, plan header, employee link,
		    /// notification, and finally the partner detail rows for plans whose type is not 1. The
		    /// header fields come from the first table of the request, and the detail rows come
		    /// from a PlanDetails table.
		    /// </summary>
		    public string TourPlan_Save_v2(string requestData)
        {
            string response = "";

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // parentRow collects the objects that are serialized as the response, and the catch
            // block reuses it, so the output is a JSON array whether the call succeeds or fails.
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            //Business Logic
            List<Dictionary<string, object>> lstResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> drResponse_Get_Category;
            try
            {
                // Only the first row of the first table is read for header values. A request whose
                // JSON yields no tables makes Tables[0] throw, and the catch below turns that into
                // an error response.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // This is null when the request has no PlanDetails array. That only shows up
                    // inside the detail loop, after the plan header has already been written.
                    DataTable dtChild = ds.Tables["PlanDetails"];

                    // Each missing column stops the request with its own message before any
                    // database call. The checks only test whether the column is present, so an
                    // empty value passes here and is handled by the parsing further down.
                    if (dt.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");
                    if (dt.Columns.Contains("TourPlanName") == false) throw new Exception("TourPlanName Missing");
                    if (dt.Columns.Contains("TourPlanDate") == false) throw new Exception("TourPlanDate Missing");
                    if (dt.Columns.Contains("TourPlanType") == false) throw new Exception("TourPlanType Missing");
                    if (dt.Columns.Contains("TerritoryMarketDetailId") == false) throw new Exception("TerritoryMarketDetailId Missing");
                    if (dt.Columns.Contains("OtherFieldWorkId") == false) throw new Exception("OtherFieldWorkId Missing");
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    // The column is checked as SessionID but read as SessionId. DataTable column
                    // lookup falls back to a case-insensitive match, so both names refer to the
                    // same column.
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    //Validate Session
                    string[] array = new string[] { "@EmployeeId" };
                    object[] instance = new object[] { EmployeeId };
                    List<SqlParameter> SQLParameters = new List<SqlParameter>();
                    SQLParameters = SqlHelper.Set_SQL_Parameters(array, instance);
                    // The procedure returns a value whose parts are separated by '|'. A null
                    // result means there is no login record for this EmployeeId and ends in the
                    // 'Invalid SessionId or EmployeeId.' error.
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SQLParameters.ToArray());

                    if (objRes != null)
                    {
                        string[] strTemp = Convert.ToString(objRes).Split('|');
                        // The comparison that follows is ordinal and case-sensitive. A stored
                        // value with fewer than two '|'-separated parts makes strTemp[1] throw,
                        // which is reported as an error rather than as a session mismatch.
                        string SessionID = Helper.Generate_N_Validate_Session(strTemp[0], strTemp[1]);
                        if (SessionID == SessionId)
                        {
                            // From here on EmployeeId must be numeric. A non-numeric value throws
                            // a FormatException, and its message is returned as StatusMsg.
                            long LoginId = Convert.ToInt64(EmployeeId);

                            //Check Field Expense Claim is compulsory daily <=3
                            DataSet dsCheckFEC = SqlHelper.ExecuteDataset(connString, "Check_FieldExpenseClaim_Post_3_Days", new object[] { LoginId });
                            // The procedure is expected to return one row with RecordFound and
                            // DateFor. A RecordFound of 0 blocks the whole save, and the message
                            // shows DateFor as day-month-year with dashes, unlike the slash format
                            // used for TourPlanDate. An empty result makes Rows[0] throw.
                            if (Convert.ToInt16(dsCheckFEC.Tables[0].Rows[0]["RecordFound"]) == 0) throw new Exception("Please claim expense for " + Convert.ToDateTime(dsCheckFEC.Tables[0].Rows[0]["DateFor"]).ToString("dd-MM-yyyy") + " in order to start today meeting");

                            long TourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);
                            string TourPlanName = Convert.ToString(dt.Rows[0]["TourPlanName"]);
                            string TourPlanDate = Convert.ToString(dt.Rows[0]["TourPlanDate"]);
                            // An empty TourPlanType becomes -1, empty TerritoryMarketDetailId and
                            // OtherFieldWorkId become 0, and a missing OtherFieldWorkRemark column
                            // becomes an empty string. Non-empty values go through Int16 or Int64
                            // conversion, so text, or a number such as 40000 in an Int16 field,
                            // throws and is reported as an error.
                            int TourPlanType = !string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["TourPlanType"])) ? Convert.ToInt16(Convert.ToString(dt.Rows[0]["TourPlanType"])) : -1;
                            long TerritoryMarketDetailId = string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["TerritoryMarketDetailId"])) ? 0 : Convert.ToInt64(Convert.ToString(dt.Rows[0]["TerritoryMarketDetailId"]));
                            int OtherFieldWorkId = !string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["OtherFieldWorkId"])) ? Convert.ToInt16(Convert.ToString(dt.Rows[0]["OtherFieldWorkId"])) : 0;
                            string OtherFieldWorkRemark = dt.Columns.Contains("OtherFieldWorkRemark") ? Convert.ToString(dt.Rows[0]["OtherFieldWorkRemark"]) : "";

                            //Extract Week of month
                            DateTime TPDate = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            // TourPlanDate is parsed with the exact pattern dd/MM/yyyy and the
                            // invariant culture, so day and month need two digits and slashes; any
                            // other shape throws before anything is saved. The week number comes
                            // from the GetWeekOfMonth extension and is stored with the plan.
                            int WeekOfMonth = TPDate.GetWeekOfMonth();

                            //Preferred Day
                            string PreferredDay = DateTime.ParseExact(TourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("dddd");

                            //Check TourPlan Duplicate
                            long EmployeetpCount = TourPlan_CheckDuplicate_v2(TourPlanId, TourPlanName, LoginId, PreferredDay, TPDate);
                            // PreferredDay is the full weekday name of the plan date, and
                            // ToString("dddd") without a culture uses the server's current culture
                            // for that name. The duplicate check receives the id, name, employee,
                            // weekday and date, and any positive count rejects the request before
                            // anything is written.
                            if (EmployeetpCount <= 0)
                            {

                                string[] array_TourPlan = new string[] { "@TourPlanId", "@TourPlanName", "@PreferredDay", "@TourPlanDate", "@TourPlanType", "@TerritoryMarketDetailId", "@OtherFieldWorkId", "@OtherFieldWorkRemark", "@WeekOfMonth" };
                                object[] instance_TourPlan = new object[] { TourPlanId, TourPlanName, PreferredDay, TPDate, TourPlanType, TerritoryMarketDetailId, OtherFieldWorkId, OtherFieldWorkRemark, WeekOfMonth };
                                SQLParameters = new List<SqlParameter>();
                                SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan, instance_TourPlan);
                                // TourPlan_Save receives the TourPlanId from the request and
                                // returns the id used from here on, which replaces the local
                                // value. A null result converts to 0.
                                TourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Save", SQLParameters.ToArray()));
                                // When the returned id is 0 or less, the employee link,
                                // notification and detail handling are all skipped, and the code
                                // still reaches the success response below.
                                if (TourPlanId > 0)
                                {
                                    string[] array_TourPlan_Emp = new string[] { "@TourPlanId", "@EmployeeId" };
                                    object[] instance_TourPlan_Emp = new object[] { TourPlanId, LoginId };
                                    SQLParameters = new List<SqlParameter>();
                                    SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan_Emp, instance_TourPlan_Emp);
                                    // Links the plan to the requesting employee. The scalar result
                                    // is not read.
                                    SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Employee_Save_v2", SQLParameters.ToArray());

                                    //Notification for TourPlan Created
                                    long ParentEmployeeId = Helper.getParentEmployeeId(LoginId, connString);
                                    // The notification goes from the employee to the parent
                                    // employee returned by Helper.getParentEmployeeId, with the
                                    // same title and text for new and edited plans. It is issued
                                    // before the detail rows are rebuilt, so it has already been
                                    // called if the detail loop later fails.
                                    Add_Notification_Details(LoginId, "TourPlan Created", "has Created/Updated TourPlan.", ParentEmployeeId);

                                    //Delete Old Details and Save New
                                    var objTPDD = SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Delete_By_TourPlanId", new object[] { TourPlanId });
                                    // Type 1 is the type the list method shows as 'Other Work',
                                    // and only the other types get business partner rows. An empty
                                    // TourPlanType was turned into -1 above, so it counts as a
                                    // plan with details.
                                    if (TourPlanType != 1)
                                    {
                                        long TourPlanDetailId = 0;
                                        // Without a PlanDetails table, dtChild is null and this
                                        // loop throws a NullReferenceException. By then the plan
                                        // header, employee link and detail deletion have already
                                        // run, so the response is an error while those writes
                                        // remain.
                                        foreach (DataRow drChild in dtChild.Rows)
                                        {
                                            // Each detail row needs BusinessPartnerId, IsApproved
                                            // and CustomerTypeId columns holding numeric values. A
                                            // missing column or a null value throws, which stops
                                            // the remaining rows and leaves the rows already
                                            // written in place.
                                            long BusinessPartnerId = Convert.ToInt64(drChild["BusinessPartnerId"]);
                                            int IsApproved = Convert.ToInt32(drChild["IsApproved"]);
                                            int CustomerTypeId = Convert.ToInt32(drChild["CustomerTypeId"]);
                                            // A CustomerTypeId of 2 is sent as IsStockist true;
                                            // every other value, including 0, is sent as false.
                                            bool IsStockist = CustomerTypeId == 2 ? true : false;
                                            // Rows with a BusinessPartnerId of 0 or below are
                                            // skipped without an error.
                                            if (BusinessPartnerId > 0)
                                            {
                                                string[] array_TourPlan_Detail = new string[] { "@TourPlanId", "@BusinessPartnerId", "@CustomerTypeId", "@IsStockist" };
                                                object[] instance_TourPlan_Detail = new object[] { TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist };
                                                SQLParameters = new List<SqlParameter>();
                                                SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan_Detail, instance_TourPlan_Detail);
                                                TourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save_v2", SQLParameters.ToArray()));
                                                // The employee link for a detail is only written
                                                // when the detail save returns a positive id.
                                                if (TourPlanDetailId > 0)
                                                {
                                                    string[] array_TourPlan_D_Emp = new string[] { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId" };
                                                    // Each detail-employee link is written with
                                                    // IsApproved 0 and also carries the plan id.
                                                    object[] instance_TourPlan_D_Emp = new object[] { TourPlanDetailId, LoginId, 0, TourPlanId };
                                                    SQLParameters = new List<SqlParameter>();
                                                    SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan_D_Emp, instance_TourPlan_D_Emp);
                                                    SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_v2", SQLParameters.ToArray());
                                                }
                                            }
                                        }
                                        // Runs once, after every detail row has been handled, and
                                        // only for plans whose type is not 1. The values are
                                        // passed by position as LoginId then TourPlanId with no
                                        // parameter names, so that order has to match the
                                        // procedure's parameter list.
                                        SqlHelper.ExecuteScalar(connString, "TourPlan_Details_Employee_Delete_v2", new object[] { LoginId, TourPlanId });
                                    }
                                }

                                //Set Response & Return
                                childRow = new Dictionary<string, object>();
                                // The success object has the same Status/StatusMsg shape as the
                                // error object and is wrapped in a one-element array.
                                childRow.Add("Status", "success");
                                childRow.Add("StatusMsg", "Tour Plan successfully created. Kindly wait for approval");
                                parentRow.Add(childRow);
                                response = serializer.Serialize(parentRow);
                            }
                            else
                            {
                                throw new Exception("TourPlan detail already exists");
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
                    // When the first table has no rows, the raw request text itself becomes the
                    // StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every failure above ends here, including conversion and database exceptions, so
                // no exception leaves the method. Callers have to inspect Status to tell success
                // from failure.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());

                parentRow.Add(childRow);
                response = serializer.Serialize(parentRow);
            }
            return response;
        }
        /// <summary>
        /// Changes the stored status of an existing plan for the calling employee through
        /// TourPlan_Employee_Update_Rejected_Status_V2, after the same column and session checks
        /// used by the save method. It then notifies the parent employee. No expense-claim or
        /// duplicate check runs here, and the response is success whatever value the procedure
        /// returns.
        /// </summary>
        public string TourPlan_Save_Update_Pending_Status_From_Rejected(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            //Business Logic
            List<Dictionary<string, object>> lstResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> drResponse_Get_Category;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    if (dt.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    //Validate Session
                    string[] array = new string[] { "@EmployeeId" };
                    object[] instance = new object[] { EmployeeId };
                    List<SqlParameter> SQLParameters = new List<SqlParameter>();
                    SQLParameters = SqlHelper.Set_SQL_Parameters(array, instance);
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SQLParameters.ToArray());

                    if (objRes != null)
                    {
                        string[] strTemp = Convert.ToString(objRes).Split('|');
                        string SessionID = Helper.Generate_N_Validate_Session(strTemp[0], strTemp[1]);
                        if (SessionID == SessionId)
                        {
                            long LoginId = Convert.ToInt64(EmployeeId);

                            // TourPlanId must convert to Int64. An empty or non-numeric value
                            // throws after the session check and is reported as an error.
                            long TourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);
                            string[] array_TourPlan_Emp = new string[] { "@TourPlanId", "@EmployeeId" };
                            object[] instance_TourPlan_Emp = new object[] { TourPlanId, LoginId };
                            SQLParameters = new List<SqlParameter>();
                            SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan_Emp, instance_TourPlan_Emp);
                            TourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Employee_Update_Rejected_Status_V2", SQLParameters.ToArray()));

                            //Notification for TourPlan Created
                            long ParentEmployeeId = Helper.getParentEmployeeId(LoginId, connString);
                            // Uses the same 'TourPlan Created' title and text as the save method.
                            Add_Notification_Details(LoginId, "TourPlan Created", "has Created/Updated TourPlan.", ParentEmployeeId);

                            //Set Response & Return
                            childRow = new Dictionary<string, object>();
                            childRow.Add("Status", "success");
                            childRow.Add("StatusMsg", "Tour Plan Status successfully Updated. Kindly wait for approval");
                            parentRow.Add(childRow);
                            response = serializer.Serialize(parentRow);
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
                response = serializer.Serialize(parentRow);
            }
            return response;
        }
        /// <summary>
        /// Lists the employee's plans for one month and year. Rows from
        /// TourPlan_Get_By_EmployeeId_4_App_v2_news become objects under responseData, with dates
        /// reformatted and the numeric type turned into a label.
        /// </summary>
        public string TourPlan_Get_List_By_EmployeeId_v2(string requestData)
        {
            string response = "";

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            //Business Logic
            List<Dictionary<string, object>> lstResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> drResponse_Get_Category;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    if (dt.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt.Columns.Contains("iMonth") == false) throw new Exception("iMonth Missing");
                    if (dt.Columns.Contains("iYear") == false) throw new Exception("iYear Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // iMonth and iYear go through Int16 conversion before the session check, so a
                    // null or non-numeric value fails the request even when the session is valid.
                    int intMonth = Convert.ToInt16(dt.Rows[0]["iMonth"]);
                    int intYear = Convert.ToInt16(dt.Rows[0]["iYear"]);
                    //Validate Session
                    string[] array = new string[] { "@EmployeeId" };
                    object[] instance = new object[] { EmployeeId };
                    List<SqlParameter> SQLParameters = new List<SqlParameter>();
                    SQLParameters = SqlHelper.Set_SQL_Parameters(array, instance);
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SQLParameters.ToArray());

                    if (objRes != null)
                    {
                        string[] strTemp = Convert.ToString(objRes).Split('|');
                        string SessionID = Helper.Generate_N_Validate_Session(strTemp[0], strTemp[1]);
                        if (SessionID == SessionId)
                        {
                            // The procedure receives EmployeeId as the original string, while
                            // month and year are passed as integers.
                            object[] instance_TourPlan = new object[] { EmployeeId, intMonth, intYear };
                            string[] array_TourPlan = new string[] { "@EmployeeId", "@iMonth", "@iYear" };
                            SQLParameters = new List<SqlParameter>();
                            SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan, instance_TourPlan);
                            DataSet obj_TourPlan = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_EmployeeId_4_App_v2_news", SQLParameters.ToArray());
                            // A missing result table and an empty one both end in 'No Records
                            // Found.', which is returned with Status 'error' rather than as an
                            // empty list.
                            if (obj_TourPlan.Tables.Count > 0 && obj_TourPlan.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow drow in obj_TourPlan.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                    childRow.Add("TourPlanId", drow["TourPlanId"]);
                                    childRow.Add("TourPlanName", drow["TourPlanName"]);
                                    childRow.Add("PreferredDay", drow["PreferredDay"]);
                                    // CreatedDateTime is output as TPCreatedDate with the time to
                                    // the minute, and TourPlanDate as a date only, both with
                                    // slashes. A null in either column makes Convert.ToDateTime
                                    // throw, which ends the whole listing in an error.
                                    childRow.Add("TPCreatedDate", Convert.ToDateTime(drow["CreatedDateTime"]).ToString("dd/MM/yyyy HH:mm"));
                                    childRow.Add("TourPlanDate", Convert.ToDateTime(drow["TourPlanDate"]).ToString("dd/MM/yyyy"));
                                    // Type 1 becomes 'Other Work (' plus the OtherFieldWorkName
                                    // value plus ')', for example 'Other Work (Meeting)' when the
                                    // name is Meeting. Every other type, including -1, is shown as
                                    // 'Field Work'.
                                    childRow.Add("TourPlanType", Convert.ToInt16(drow["TourPlanType"]) == 1 ? "Other Work (" + Convert.ToString(drow["OtherFieldWorkName"]) + ")" : "Field Work");
                                    // These values are passed through unchanged, without the
                                    // null-to-empty-string handling used by the plan-detail
                                    // method.
                                    childRow.Add("BusinessPartnerCount", drow["BusinessPartnerCount"]);
                                    childRow.Add("IsApproved", drow["IsApproved"]);
                                    childRow.Add("Remark", drow["Remark"]);

                                    parentRow.Add(childRow);
                                }
                                lstResponse = new List<Dictionary<string, object>>();
                                drResponse_Get_Category = new Dictionary<string, object>();
                                // A successful list is wrapped differently from an error: a
                                // one-element array whose object holds the rows under responseData
                                // and Status 'success', with no StatusMsg.
                                drResponse_Get_Category.Add("responseData", parentRow);
                                drResponse_Get_Category.Add("Status", "success");
                                lstResponse.Add(drResponse_Get_Category);
                                response = serializer.Serialize(lstResponse);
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());

                // parentRow may already hold plan rows added before the failure, for example when
                // a date conversion fails partway through the loop. The error object is then
                // appended after them in the same array.
                parentRow.Add(childRow);
                response = serializer.Serialize(parentRow);
            }

            return response.Replace("u0026", "&");
        }
        /// <summary>
        /// Deletes one plan by its id through TourPlan_Delete_By_TourPlanId_v2 once the session is
        /// valid, and sends the success message after the call returns.
        /// </summary>
        public string TourPlan_Delete_By_TourPlanId_v2(string requestData)
        {
            string response = "";

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            //Business Logic
            List<Dictionary<string, object>> lstResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> drResponse_Get_Category;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string[] array = new string[] { "@EmployeeId" };
                    object[] instance = new object[] { EmployeeId };
                    List<SqlParameter> SQLParameters = new List<SqlParameter>();
                    SQLParameters = SqlHelper.Set_SQL_Parameters(array, instance);
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SQLParameters.ToArray());

                    if (objRes != null)
                    {
                        string[] strTemp = Convert.ToString(objRes).Split('|');
                        string SessionID = Helper.Generate_N_Validate_Session(strTemp[0], strTemp[1]);
                        if (SessionID == SessionId)
                        {
                            // The id must convert to Int64 and is the only value sent to the
                            // procedure.
                            long TourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);
                            string[] array_TourPlan = new string[] { "@TourPlanId" };
                            object[] instance_TourPlan = new object[] { TourPlanId };
                            SQLParameters = new List<SqlParameter>();
                            SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan, instance_TourPlan);
                            object obj_TourPlan = SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Delete_By_TourPlanId_v2", SQLParameters.ToArray());
                            childRow = new Dictionary<string, object>();
                            childRow.Add("Status", "success");
                            childRow.Add("StatusMsg", "Tour Plan successfully deleted.");
                            // Here the success object goes into lstResponse while errors use
                            // parentRow; both produce the same one-element array shape.
                            lstResponse.Add(childRow);
                            response = serializer.Serialize(lstResponse);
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                parentRow.Add(childRow);
                response = serializer.Serialize(parentRow);
            }
            return response;
        }
        /// <summary>
        /// Returns one plan for editing: header rows from TourPlan_Get_by_TourPlanId_4_APP_v2_New
        /// under tourData, and partner rows from TourPlan_Detail_Get_by_TourPlanId_4_APP_4_Edit_BM
        /// under tourdetailData. Columns are copied by name, so any column the procedures return
        /// appears in the output. Only an empty header result is an error; an empty detail result
        /// gives an empty tourdetailData list.
        /// </summary>
        public string TourPlan_Get_List_By_TourPlanId_v2(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> parentChemistRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childChemistRow;
            //Business Logic
            List<Dictionary<string, object>> lstResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> drResponse_Get_Category;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    if (dt.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    //Validate Session
                    string[] array = new string[] { "@EmployeeId" };
                    object[] instance = new object[] { EmployeeId };
                    List<SqlParameter> SQLParameters = new List<SqlParameter>();
                    SQLParameters = SqlHelper.Set_SQL_Parameters(array, instance);
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SQLParameters.ToArray());

                    if (objRes != null)
                    {
                        string[] strTemp = Convert.ToString(objRes).Split('|');
                        string SessionID = Helper.Generate_N_Validate_Session(strTemp[0], strTemp[1]);
                        if (SessionID == SessionId)
                        {
                            long TourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);
                            string sp_Tour = "TourPlan_Get_by_TourPlanId_4_APP_v2_New", spDetails = "TourPlan_Detail_Get_by_TourPlanId_4_APP_4_Edit_BM";
                            string[] array_TourPlan = new string[] { "@TourPlanId", "@EmployeeId" };
                            // Both procedures receive the plan id and the employee id as Int64. A
                            // non-numeric EmployeeId throws here, after the session check has
                            // already passed.
                            object[] instance_TourPlan = new object[] { TourPlanId, Convert.ToInt64(EmployeeId) };
                            SQLParameters = new List<SqlParameter>();
                            SQLParameters = SqlHelper.Set_SQL_Parameters(array_TourPlan, instance_TourPlan);

                            DataSet dsTourPlan = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sp_Tour, SQLParameters.ToArray());
                            if (dsTourPlan.Tables.Count > 0 && dsTourPlan.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow drow in dsTourPlan.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                    // Every column of a header row is copied under its own name,
                                    // with nulls turned into empty strings. TourPlanDate is
                                    // reformatted to dd/MM/yyyy text.
                                    foreach (DataColumn col in dsTourPlan.Tables[0].Columns)
                                    {
                                        if ((Convert.ToString(col.ColumnName) == "TourPlanDate"))
                                        {
                                            childRow.Add(col.ColumnName, drow[col] == DBNull.Value ? "" : Convert.ToDateTime(drow[col]).ToString("dd/MM/yyyy"));
                                        }
                                        else
                                        {
                                            childRow.Add(col.ColumnName, drow[col] == DBNull.Value ? "" : drow[col]);
                                        }
                                    }
                                    parentRow.Add(childRow);
                                }

                                // The detail procedure gets its values by position, plan id first
                                // and employee id second. It is queried only after the header
                                // result has at least one row.
                                DataSet dsTourPlanDetail = SqlHelper.ExecuteDataset(connString, spDetails, new object[] { TourPlanId, Convert.ToInt64(EmployeeId) });
                                if (dsTourPlanDetail.Tables.Count > 0 && dsTourPlanDetail.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow drow in dsTourPlanDetail.Tables[0].Rows)
                                    {
                                        childRow = new Dictionary<string, object>();
                                        foreach (DataColumn col in dsTourPlanDetail.Tables[0].Columns)
                                        {
                                            // A null AreaName is replaced by the row's StateName
                                            // value. This needs a StateName column in the result,
                                            // and that value is copied even when it is null too;
                                            // other null columns become empty strings.
                                            if (col.ColumnName == "AreaName")
                                                childRow.Add("AreaName", drow[col] == DBNull.Value ? drow["StateName"] : drow[col]);
                                            else
                                                childRow.Add(col.ColumnName, drow[col] == DBNull.Value ? "" : drow[col]);
                                        }
                                        parentChemistRow.Add(childRow);
                                    }
                                }

                                lstResponse = new List<Dictionary<string, object>>();
                                drResponse_Get_Category = new Dictionary<string, object>();
                                drResponse_Get_Category.Add("tourData", parentRow);
                                drResponse_Get_Category.Add("tourdetailData", parentChemistRow);
                                drResponse_Get_Category.Add("Status", "success");
                                lstResponse.Add(drResponse_Get_Category);
                                response = serializer.Serialize(lstResponse);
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());

                // If the detail query or its loop fails, parentRow already holds the header rows,
                // so the error object is appended after them.
                parentRow.Add(childRow);
                response = serializer.Serialize(parentRow);
            }

            return response.Replace("u0026", "&");
        }
        /// <summary>
        /// Returns the partner detail rows of one plan for approval or rejection, using
        /// TourPlan_Detail_Get_By_TourPlanId_v2 with the plan id and the requesting employee id.
        /// Each value is passed through Convert.ToString, so database nulls become empty strings
        /// rather than failing.
        /// </summary>
        public string Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            //Business Logic
            List<Dictionary<string, object>> lstResponse = new List<Dictionary<string, object>>();
            Dictionary<string, object> drResponse_Get_Category;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];

                    if (dt.Columns.Contains("EmployeeId") == false) throw new Exception("EmployeeId Missing");
                    if (dt.Columns.Contains("SessionID") == false) throw new Exception("SessionId Missing");
                    if (dt.Columns.Contains("DeviceID") == false) throw new Exception("DeviceID Missing");
                    if (dt.Columns.Contains("TourPlanId") == false) throw new Exception("TourPlanId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // TourPlanId is kept as text for the output and converted to Int64 only when
                    // the procedure is called. A non-numeric value fails there, after the session
                    // check.
                    string TourPlanId = Convert.ToString(dt.Rows[0]["TourPlanId"]);

                    //Validate Session
                    string[] array = new string[] { "@EmployeeId" };
                    object[] instance = new object[] { EmployeeId };
                    List<SqlParameter> SQLParameters = new List<SqlParameter>();
                    SQLParameters = SqlHelper.Set_SQL_Parameters(array, instance);
                    object objRes = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", SQLParameters.ToArray());

                    if (objRes != null)
                    {
                        string[] strTemp = Convert.ToString(objRes).Split('|');
                        string SessionID = Helper.Generate_N_Validate_Session(strTemp[0], strTemp[1]);
                        if (SessionID == SessionId)
                        {
                            // The values go by position: the plan id as Int64, then EmployeeId as
                            // the original string.
                            var obj_TourPlan = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId_v2", new object[] { Convert.ToInt64(TourPlanId), EmployeeId });
                            if (obj_TourPlan.Tables.Count > 0 && obj_TourPlan.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow drow in obj_TourPlan.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                    // TourPlanId is echoed from the request on every row instead
                                    // of being read from the result.
                                    childRow.Add("TourPlanId", Convert.ToString(TourPlanId));
                                    childRow.Add("TourPlanDetailId", Convert.ToString(drow["TourPlanDetailId"]));
                                    childRow.Add("BusinessPartnerId", Convert.ToString(drow["BusinessPartnerId"]));
                                    childRow.Add("Code", Convert.ToString(drow["Code"]));
                                    childRow.Add("FirstName", Convert.ToString(drow["FirstName"]));
                                    childRow.Add("LastName", Convert.ToString(drow["LastName"]));
                                    childRow.Add("BusinessName", Convert.ToString(drow["BusinessName"]));
                                    childRow.Add("PreferredDay", Convert.ToString(drow["PreferredDay"]));
                                    childRow.Add("CustomerTypeName", Convert.ToString(drow["CustomerTypeName"]));
                                    // The output key CustomerTypeId is filled from the
                                    // CustomerType column. A result without that column makes the
                                    // row lookup throw.
                                    childRow.Add("CustomerTypeId", Convert.ToString(drow["CustomerType"]));
                                    childRow.Add("TPDEIsApproved", Convert.ToString(drow["TPDEIsApproved"]));
                                    parentRow.Add(childRow);
                                }
                                lstResponse = new List<Dictionary<string, object>>();
                                drResponse_Get_Category = new Dictionary<string, object>();
                                drResponse_Get_Category.Add("responseData", parentRow);
                                drResponse_Get_Category.Add("Status", "success");
                                lstResponse.Add(drResponse_Get_Category);
                                response = serializer.Serialize(lstResponse);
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
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());

                // As in the other readers, rows added before a failure stay in parentRow ahead of
                // the error object.
                parentRow.Add(childRow);
                response = serializer.Serialize(parentRow);
            }

            return response.Replace("u0026", "&");
        }
    }
}
