/*
 * Serves mobile-app requests in which a logged-in employee works with data that belongs to another
 * employee, named as BMEmployeeId or found through a business partner: listing partners, order
 * history, monthly tour plans and a tour plan's partners, and approving or rejecting a partner.
 * Every method turns the JSON request into a DataSet with Helper.convertJsonStringToDataSet and
 * reads its fields from the first row of the first table. Each then authenticates the same way.
 * The login procedure returns a '|'-separated value for EmployeeId, its first two parts go to
 * Helper.Generate_N_Validate_Session, and the result must equal the SessionId sent. Only then does
 * a method run its own stored procedure and shape the rows into dictionaries serialized by
 * JavaScriptSerializer. Exceptions thrown for missing fields, bad sessions or empty results are
 * caught in the same method and returned as a JSON array holding an object with Status "error" and
 * the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Web.Script.Serialization;
using System.Data;
using System.Web.UI;
using System.Xml.Serialization;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region Rm Bm
        /// <summary>
        /// Returns the business partners of the employee named by BMEmployeeId, after the session
        /// check and after IsUnderEmployee accepts the caller and that employee. Success yields
        /// [{"responseData":[...],"Status":"success","TotalRecords":"0"}]; TotalRecords is never
        /// reassigned, so it is always sent as "0" whatever the list length.
        /// </summary>
        public string RM_BM_BusinessPartner_List(string requestData)
        {
            string finalResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            // Holds one dictionary per partner on success; on failure the catch block appends the
            // error entry to this same list and serializes it, so rows built before a failure
            // appear ahead of the error object.
            List<Dictionary<string, object>> lstDicBusinessPartnerDetails = new List<Dictionary<string, object>>();
            Dictionary<string, object> dicBusinessPartnerDetails = null;

            // Outer array of the success response; it only ever holds the single result
            // dictionary.
            List<Dictionary<string, object>> lstDic = new List<Dictionary<string, object>>();
            try
            {
                // Only the first row of the first table is read below; a request whose table has
                // no rows falls through to the else branch.
                DataSet dsRequestData = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequestData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = dsRequestData.Tables[0];
                    // Column checks run in this order and stop at the first one missing, so a
                    // request lacking several fields reports only the first. DataColumnCollection
                    // matches names case-insensitively, which is why the check for "SessionID" and
                    // the later read of "SessionId" find the same column.
                    if (!dtRequestData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequestData.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    if (!dtRequestData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequestData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }

                    // Convert.ToString turns a DBNull field into an empty string, so a present but
                    // null value gets past these reads and fails later, for example in
                    // Convert.ToInt64 below, with a FormatException message as the error.
                    string EmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string BMEmployeeId = Convert.ToString(dtRequestData.Rows[0]["BMEmployeeId"]);
                    string SessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);

                    // The login lookup takes only @EmployeeId; names and values are built as
                    // parallel arrays, the name at each index matching the value at the same
                    // index.
                    string[] spName1 = new string[] { "@EmployeeId" };
                    object[] obj1 = new object[] { EmployeeId };
                    long TotalRecords = 0;

                    List<SqlParameter> listSqlParameter = new List<SqlParameter>();
                    listSqlParameter = SqlHelper.Set_SQL_Parameters(spName1, obj1);
                    // A null scalar means the procedure returned nothing for this EmployeeId,
                    // which is reported as an invalid session or employee.
                    object objLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", listSqlParameter.ToArray());

                    if (objLogin != null)
                    {
                        // The login value is split on '|' and its first two parts feed the session
                        // generator. A value with fewer than two parts, including DBNull, which
                        // converts to an empty string, raises IndexOutOfRangeException here, and
                        // the catch turns that into an error response.
                        string[] GetData = Convert.ToString(objLogin).Split('|');
                        string GeneratedSession = Helper.Generate_N_Validate_Session(GetData[0], GetData[1]);
                        // The session check is an exact, case-sensitive string comparison between
                        // the regenerated value and the SessionId sent by the app.
                        if (GeneratedSession == SessionId)
                        {
                            // Both ids are parsed as Int64 here, so a non-numeric id ends the
                            // request with a FormatException message; the listing runs only when
                            // IsUnderEmployee returns true for the caller and BMEmployeeId.
                            if (!IsUnderEmployee(Convert.ToInt64(EmployeeId), Convert.ToInt64(BMEmployeeId)))
                            {
                                throw new Exception("Invalid BMEmployeeId.");
                            }
                            // This overload receives the procedure name and BMEmployeeId as a bare
                            // value rather than a SqlParameter list; the rows returned belong to
                            // BMEmployeeId, not to the caller.
                            DataSet dsUser = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_All_List_4_App_By_EmployeeId", Convert.ToInt64(BMEmployeeId));

                            // Zero tables or zero rows is not treated as an empty list but as the
                            // error "No Records Found.".
                            if (dsUser.Tables.Count > 0 && dsUser.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsUser.Tables[0].Rows)
                                {
                                    dicBusinessPartnerDetails = new Dictionary<string, object>();
                                    dicBusinessPartnerDetails.Add("BusinessPartnerId", dr["BusinessPartnerId"]);
                                    dicBusinessPartnerDetails.Add("Code", dr["Code"]);
                                    dicBusinessPartnerDetails.Add("FirstName", dr["FirstName"]);
                                    dicBusinessPartnerDetails.Add("LastName", dr["LastName"]);
                                    dicBusinessPartnerDetails.Add("CustomerTypeName", dr["CustomerTypeName"]);
                                    // BusinessName alone is converted with Convert.ToString, so a
                                    // NULL business name is sent as an empty string while the
                                    // other NULL fields go to the serializer as DBNull.
                                    dicBusinessPartnerDetails.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    dicBusinessPartnerDetails.Add("EmailId", dr["EmailId"]);
                                    // AreaName falls back to StateName when the row has no area,
                                    // so a row with AreaName NULL and StateName set sends the
                                    // state name under the AreaName key; if both are NULL, DBNull
                                    // is passed on.
                                    dicBusinessPartnerDetails.Add("AreaName", (dr["AreaName"] == DBNull.Value) ? dr["StateName"] : dr["AreaName"]);

                                    lstDicBusinessPartnerDetails.Add(dicBusinessPartnerDetails);
                                }
                                Dictionary<string, object> dicResult = new Dictionary<string, object>();
                                dicResult.Add("responseData", lstDicBusinessPartnerDetails);
                                dicResult.Add("Status", "success");
                                dicResult.Add("TotalRecords", TotalRecords.ToString());

                                lstDic.Add(dicResult);
                                finalResult = js.Serialize(lstDic);
                                finalResult = finalResult.Replace(@"\u0026", "&");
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
                    // An empty request table is reported by using the raw request text itself as
                    // the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The error entry goes into the partner list rather than lstDic, so the error
                // shape is a flat array [{"Status":"error","StatusMsg":...}] without the
                // responseData wrapper.
                dicBusinessPartnerDetails = new Dictionary<string, object>();
                dicBusinessPartnerDetails.Add("Status", "error");
                dicBusinessPartnerDetails.Add("StatusMsg", ex.Message.ToString());
                lstDicBusinessPartnerDetails.Add(dicBusinessPartnerDetails);
                finalResult = js.Serialize(lstDicBusinessPartnerDetails);
            }

            return finalResult.Replace("u0026", "&");
        }
        #endregion

        #region Rm Bm - Order Details
        /// <summary>
        /// Returns the orders of BMEmployeeId with one business partner for a given month and year,
        /// after the same session check. The success shape is
        /// [{"Order":[...],"Status":"success","StatusMsg":"success"}], and every order field is
        /// present even when its column is NULL.
        /// </summary>
        public string RM_BM_Order_History(string requestData)
        {
            string finalResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstDicProductDetails = new List<Dictionary<string, object>>();
            Dictionary<string, object> dicProductDetails = null;

            List<Dictionary<string, object>> lstDic = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequestData = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequestData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = dsRequestData.Tables[0];
                    if (!dtRequestData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequestData.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    // Same parse-and-validate sequence as the partner list, but seven columns are
                    // required here and the first missing one is reported.
                    if (!dtRequestData.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtRequestData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequestData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequestData.Columns.Contains("ByMonth")) { throw new Exception("ByMonth Missing"); }
                    if (!dtRequestData.Columns.Contains("ByYear")) { throw new Exception("ByYear Missing"); }

                    string BusinessPartnerId = Convert.ToString(dtRequestData.Rows[0]["BusinessPartnerId"]);
                    string BMEmployeeId = Convert.ToString(dtRequestData.Rows[0]["BMEmployeeId"]);
                    string EmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);
                    // ByMonth and ByYear are passed to the procedure as the strings received; this
                    // method neither parses nor range-checks them.
                    string ByMonth = Convert.ToString(dtRequestData.Rows[0]["ByMonth"]);
                    string ByYear = Convert.ToString(dtRequestData.Rows[0]["ByYear"]);

                    string[] spName1 = new string[] { "@EmployeeId" };
                    object[] obj1 = new object[] { EmployeeId };

                    List<SqlParameter> listSqlParameter = new List<SqlParameter>();
                    listSqlParameter = SqlHelper.Set_SQL_Parameters(spName1, obj1);
                    object objLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", listSqlParameter.ToArray());

                    if (objLogin != null)
                    {
                        string[] GetData = Convert.ToString(objLogin).Split('|');
                        string GeneratedSession = Helper.Generate_N_Validate_Session(GetData[0], GetData[1]);
                        if (GeneratedSession == SessionId)
                        {
                            // The four names and values are parallel: @EmployeeId receives
                            // BMEmployeeId rather than the caller's id, @BusinessPartnerId the
                            // partner, and @iMonth and @iYear the month and year.
                            string[] spName = new string[] { "@EmployeeId", "@BusinessPartnerId", "@iMonth", "@iYear" };
                            object[] objUser = new object[] { BMEmployeeId, BusinessPartnerId, ByMonth, ByYear };

                            // listSqlParameter is replaced rather than appended to, so the login
                            // parameter is not sent with the order query.
                            listSqlParameter = new List<SqlParameter>();
                            listSqlParameter = SqlHelper.Set_SQL_Parameters(spName, objUser);

                            DataSet dsUser = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Order_Get_By_EmployeeId_N_BusinessPartnerId", listSqlParameter.ToArray());

                            // As in the partner list, a query with no rows is an error, so a month
                            // without orders returns Status "error" instead of an empty Order
                            // list.
                            if (dsUser.Tables.Count > 0 && dsUser.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsUser.Tables[0].Rows)
                                {
                                    dicProductDetails = new Dictionary<string, object>();
                                    // Every field maps DBNull to an empty string, so a client
                                    // always finds each key, with "" standing for a missing value.
                                    dicProductDetails.Add("OrderId", dr["OrderId"] == DBNull.Value ? "" : dr["OrderId"]);
                                    // The date is turned into a string and parsed back with
                                    // Convert.ToDateTime, both in the current culture, then
                                    // written as dd/MM/yyyy; day 5 of month 3, for example, comes
                                    // out as "05/03/" followed by the four-digit year.
                                    dicProductDetails.Add("CreatedDateTime", dr["CreatedDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["CreatedDateTime"])).ToString("dd/MM/yyyy"));
                                    
                                    // InvoiceStatus is derived from two columns. A claim date with
                                    // an RM approval gives "Success", a claim date alone gives
                                    // "Pending", and no claim date gives "" even when
                                    // ClaimApprovebyRM is set.
                                    if (dr["ClaimApprovebyRM"] != DBNull.Value && dr["InvoiceClaimDateTime"] != DBNull.Value)
                                        dicProductDetails.Add("InvoiceStatus", "Success");
                                    else if (dr["InvoiceClaimDateTime"] != DBNull.Value)
                                        dicProductDetails.Add("InvoiceStatus", "Pending");
                                    else
                                        dicProductDetails.Add("InvoiceStatus", "");

                                    dicProductDetails.Add("ClaimApprovebyRM", dr["ClaimApprovebyRM"] == DBNull.Value ? "" : dr["ClaimApprovebyRM"]);
                                    dicProductDetails.Add("ClaimApproveByZM", dr["ClaimApproveByZM"] == DBNull.Value ? "" : dr["ClaimApproveByZM"]);
                                    dicProductDetails.Add("OrderNo", dr["OrderNo"] == DBNull.Value ? "" : dr["OrderNo"]);
                                    dicProductDetails.Add("StockistId", dr["StockistId"] == DBNull.Value ? "" : dr["StockistId"]);
                                    dicProductDetails.Add("TotalAmount", dr["TotalAmount"] == DBNull.Value ? "" : dr["TotalAmount"]);
                                    dicProductDetails.Add("OrderStatusId", dr["OrderStatusId"] == DBNull.Value ? "" : dr["OrderStatusId"]);
                                    dicProductDetails.Add("OrderStatusName", dr["OrderStatusName"] == DBNull.Value ? "" : dr["OrderStatusName"]);
                                    dicProductDetails.Add("IsOrderFinished", dr["IsOrderFinished"] == DBNull.Value ? "" : dr["IsOrderFinished"]);
                                    dicProductDetails.Add("Remark", dr["Remark"] == DBNull.Value ? "" : dr["Remark"]);
                                    dicProductDetails.Add("OrderViaEmployee", dr["OrderViaEmployee"] == DBNull.Value ? "" : dr["OrderViaEmployee"]);
                                    dicProductDetails.Add("StockistName", dr["StockistName"] == DBNull.Value ? "" : dr["StockistName"]);
                                    dicProductDetails.Add("Email", dr["Email"] == DBNull.Value ? "" : dr["Email"]);
                                    dicProductDetails.Add("ContactNo", dr["ContactNo"] == DBNull.Value ? "" : dr["ContactNo"]);
                                    dicProductDetails.Add("TourPlanDetailId", dr["TourPlanDetailId"] == DBNull.Value ? "" : dr["TourPlanDetailId"]);
                                    dicProductDetails.Add("EmployeeId", dr["EmployeeId"] == DBNull.Value ? "" : dr["EmployeeId"]);
                                    dicProductDetails.Add("TourPlanName", dr["TourPlanName"] == DBNull.Value ? "" : dr["TourPlanName"]);
                                    dicProductDetails.Add("BusinessPartnerId", dr["BusinessPartnerId"] == DBNull.Value ? "" : dr["BusinessPartnerId"]);
                                    dicProductDetails.Add("Code", dr["Code"] == DBNull.Value ? "" : dr["Code"]);
                                    dicProductDetails.Add("FirstName", dr["FirstName"] == DBNull.Value ? "" : dr["FirstName"]);
                                    dicProductDetails.Add("LastName", dr["LastName"] == DBNull.Value ? "" : dr["LastName"]);
                                    dicProductDetails.Add("CustomerTypeName", dr["CustomerTypeName"] == DBNull.Value ? "" : dr["CustomerTypeName"]);
                                    dicProductDetails.Add("BusinessName", dr["BusinessName"] == DBNull.Value ? "" : dr["BusinessName"]);
                                    dicProductDetails.Add("AreaName", dr["AreaName"] == DBNull.Value ? "" : dr["AreaName"]);
                                    dicProductDetails.Add("InvoiceNo", dr["InvoiceNo"] == DBNull.Value ? "" : dr["InvoiceNo"]);
                                    dicProductDetails.Add("IsStockist", dr["IsStockist"] == DBNull.Value ? "" : dr["IsStockist"]);
                                    dicProductDetails.Add("InvoiceValue", dr["InvoiceValue"] == DBNull.Value ? "" : dr["InvoiceValue"]);
                                    dicProductDetails.Add("KoyeInvoiceValue", dr["KoyeInvoiceValue"] == DBNull.Value ? "" : dr["KoyeInvoiceValue"]);
                                    dicProductDetails.Add("InvoiceImage", dr["InvoiceImage"] == DBNull.Value ? "" : dr["InvoiceImage"]);
                                    // InvoiceClaimDateTime goes through the same culture
                                    // round-trip and dd/MM/yyyy formatting as CreatedDateTime.
                                    dicProductDetails.Add("InvoiceClaimDateTime", dr["InvoiceClaimDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["InvoiceClaimDateTime"])).ToString("dd/MM/yyyy"));

                                    // Each order dictionary goes into the list that also receives
                                    // the error entry in the catch block, so an exception partway
                                    // through the rows returns the orders already built, followed
                                    // by the error.
                                    lstDicProductDetails.Add(dicProductDetails);
                                }
                                Dictionary<string, object> dicResult = new Dictionary<string, object>();
                                dicResult.Add("Order", lstDicProductDetails);
                                dicResult.Add("Status", "success");
                                dicResult.Add("StatusMsg", "success");
                                lstDic.Add(dicResult);
                                finalResult = js.Serialize(lstDic);
                                finalResult = finalResult.Replace(@"\u0026", "&");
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
                dicProductDetails = new Dictionary<string, object>();
                dicProductDetails.Add("Status", "error");
                dicProductDetails.Add("StatusMsg", ex.Message.ToString());
                lstDicProductDetails.Add(dicProductDetails);
                finalResult = js.Serialize(lstDicProductDetails);
            }

            // The extra "amp;" removal turns an "&amp;" in any field into a bare "&", so "A &amp;
            // B" becomes "A & B"; it removes "amp;" wherever else it appears in the text as well.
            return finalResult.Replace("u0026", "&").Replace("amp;", "");
        }
        #endregion

        #region Employee Approval Rejection By ZM And RM - BusinessPartner Master
        /// <summary>
        /// Records an approval or rejection of a business partner by the caller and notifies the
        /// employee who owns that partner. In order, it reads the owner with one query, checks the
        /// caller against that owner, updates the partner's status and then sends the notification.
        /// </summary>
        public string Employee_BusinessPartner_Approval_Rejection_By_ParentEmployeeId(string requestData)
        {
            string finalResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResponce = new List<Dictionary<string, object>>();
            Dictionary<string, object> dicResponce;
            try
            {
                DataSet dsRequestData = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequestData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = dsRequestData.Tables[0];
                    if (!dtRequestData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequestData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequestData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequestData.Columns.Contains("BusinessPartnerId")) { throw new Exception("BusinessPartnerId Missing"); }
                    if (!dtRequestData.Columns.Contains("ApprovalStatus")) { throw new Exception("ApprovalStatus Missing"); }
                    // ApprovalReason must be present as a column but may be empty; it is sent
                    // unchanged as @Remark.
                    if (!dtRequestData.Columns.Contains("ApprovalReason")) { throw new Exception("ApprovalReason Missing"); }

                    string EmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string BusinessPartnerId = Convert.ToString(dtRequestData.Rows[0]["BusinessPartnerId"]);
                    string SessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);
                    string ApprovalStatus = Convert.ToString(dtRequestData.Rows[0]["ApprovalStatus"]);
                    string ApprovalReason = Convert.ToString(dtRequestData.Rows[0]["ApprovalReason"]);

                    string[] spName1 = new string[] { "@EmployeeId" };
                    object[] obj1 = new object[] { EmployeeId };

                    List<SqlParameter> listSqlParameter = new List<SqlParameter>();
                    listSqlParameter = SqlHelper.Set_SQL_Parameters(spName1, obj1);
                    object objLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", listSqlParameter.ToArray());

                    if (objLogin != null)
                    {
                        string[] GetData = Convert.ToString(objLogin).Split('|');
                        string GeneratedSession = Helper.Generate_N_Validate_Session(GetData[0], GetData[1]);
                        if (GeneratedSession == SessionId)
                        {
                            // The owner lookup passes BusinessPartnerId as a bare value; a null
                            // result converts to 0 through Convert.ToInt64, and a non-numeric
                            // result throws and is reported as the error.
                            long EmpId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "BusinessPartner_EmployeeId_Get_By_BusinessPartnerId", BusinessPartnerId));
                            // The request is refused when the partner belongs to the caller
                            // personally or when IsUnderEmployee does not accept the caller and
                            // the owner. Only partners of other employees that pass that check can
                            // be approved or rejected.
                            if (EmpId == Convert.ToInt64(EmployeeId) || !IsUnderEmployee(Convert.ToInt64(EmployeeId), EmpId))
                            {
                                throw new Exception("Invalid BusinessPartnerId.");
                            }
                            // Only the exact string "1" counts as approval; any other value, such
                            // as "0", "2", "true" or "", is stored as 2, a rejection.
                            int iApprovalStatus = (ApprovalStatus == "1") ? 1 : 2;

                            string[] spName = new string[] { "@BusinessPartnerId", "@IsApproved", "@Remark" };
                            object[] objUser = new object[] { BusinessPartnerId, iApprovalStatus, ApprovalReason };
                            listSqlParameter = new List<SqlParameter>();
                            listSqlParameter = SqlHelper.Set_SQL_Parameters(spName, objUser);

                            // The status update runs before the notification; if
                            // Add_Notification_Details then throws, the update has already been
                            // executed while the response reports an error.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Update_ApprovalStatus_By_ParentEmployeeId", listSqlParameter.ToArray());

                            string strBMName = string.Empty;
                            // Because iApprovalStatus can only be 1 or 2, one of these two texts
                            // is always chosen and strBMName is never left empty.
                            if (iApprovalStatus == 1)
                            {
                                strBMName = "has Approved Business Partner.";
                            }
                            else if (iApprovalStatus == 2)
                            {
                                strBMName = "has Rejected Bussiness Partner.";
                            }

                            // Add_Notification_Details receives the caller's id, a fixed title,
                            // the approval or rejection text chosen above and the owner EmpId.
                            Add_Notification_Details(Convert.ToInt64(EmployeeId), "Bussiness Partner Approved Or Reject", strBMName, EmpId);

                            dicResponce = new Dictionary<string, object>();
                            dicResponce.Add("StatusMsg", "success");
                            dicResponce.Add("Status", "success");

                            lstResponce.Add(dicResponce);
                            // The success reply carries no data, only Status and StatusMsg in a
                            // one-element array.
                            finalResult = js.Serialize(lstResponce);
                            finalResult = finalResult.Replace(@"\u0026", "&");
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
                dicResponce = new Dictionary<string, object>();
                dicResponce.Add("Status", "error");
                dicResponce.Add("StatusMsg", ex.Message.ToString());
                lstResponce.Add(dicResponce);
                finalResult = js.Serialize(lstResponce);
            }

            return finalResult.Replace("u0026", "&");
        }
        #endregion

        #region Employee Approval Rejection By ZM And RM - TourPlan Master
        /// <summary>
        /// Lists the tour plans of BMEmployeeId for one month and year, keeping a few chosen
        /// columns per row. Success is wrapped as [{"responseData":[...],"Status":"success"}].
        /// </summary>
        public string Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId(string requestData)
        {
            string finalResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResponce = new List<Dictionary<string, object>>();
            Dictionary<string, object> dicResponce;

            List<Dictionary<string, object>> lstDic = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequestData = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequestData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = dsRequestData.Tables[0];
                    if (!dtRequestData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequestData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequestData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequestData.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    if (!dtRequestData.Columns.Contains("TourPlanMonth")) { throw new Exception("TourPlanMonth Missing"); }
                    if (!dtRequestData.Columns.Contains("TourPlanYear")) { throw new Exception("TourPlanYear Missing"); }

                    string EmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);
                    string BMEmployeeId = Convert.ToString(dtRequestData.Rows[0]["BMEmployeeId"]);
                    string TourPlanMonth = Convert.ToString(dtRequestData.Rows[0]["TourPlanMonth"]);
                    string TourPlanYear = Convert.ToString(dtRequestData.Rows[0]["TourPlanYear"]);

                    string[] spName1 = new string[] { "@EmployeeId" };
                    object[] obj1 = new object[] { EmployeeId };

                    List<SqlParameter> listSqlParameter = new List<SqlParameter>();
                    listSqlParameter = SqlHelper.Set_SQL_Parameters(spName1, obj1);
                    object objLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", listSqlParameter.ToArray());

                    if (objLogin != null)
                    {
                        string[] GetData = Convert.ToString(objLogin).Split('|');
                        string GeneratedSession = Helper.Generate_N_Validate_Session(GetData[0], GetData[1]);
                        if (GeneratedSession == SessionId)
                        {
                            string[] spName = new string[] { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            // @EmployeeId again receives BMEmployeeId, so the plans returned are
                            // that employee's; month and year are passed as the strings received.
                            object[] objUser = new object[] { BMEmployeeId, TourPlanMonth, TourPlanYear };

                            listSqlParameter = new List<SqlParameter>();
                            listSqlParameter = SqlHelper.Set_SQL_Parameters(spName, objUser);

                            DataSet dsUser = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_Month_And_EmployeeId_4_App", listSqlParameter.ToArray());

                            if (dsUser.Tables.Count > 0 && dsUser.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsUser.Tables[0].Rows)
                                {
                                    dicResponce = new Dictionary<string, object>();
                                    // Columns are picked by name from whatever the procedure
                                    // returns. TourPlanDate is reformatted to dd/MM/yyyy, BPCount,
                                    // TourPlanName and TourPlanId are copied as strings, and every
                                    // other column is left out of the response.
                                    foreach (DataColumn dc in dsUser.Tables[0].Columns)
                                    {
                                        if (dc.ColumnName == "TourPlanDate")
                                        {
                                            // Convert.ToDateTime gets the column value directly
                                            // here, so a DateTime is formatted without a string
                                            // round-trip; DBNull becomes "".
                                            dicResponce.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : (Convert.ToDateTime(dr[dc])).ToString("dd/MM/yyyy"));
                                        }
                                        else
                                        {
                                            if (dc.ColumnName == "BPCount" || dc.ColumnName == "TourPlanName" || dc.ColumnName == "TourPlanId")
                                            {
                                                dicResponce.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc]));
                                            }
                                        }

                                    }

                                    // A row whose result set lacks one of the chosen columns
                                    // simply has fewer keys; nothing fails, because only existing
                                    // columns are visited.
                                    lstResponce.Add(dicResponce);
                                }
                                Dictionary<string, object> dicResult = new Dictionary<string, object>();
                                dicResult.Add("responseData", lstResponce);
                                dicResult.Add("Status", "success");
                                // Only on success is lstResponce nested under responseData; on
                                // failure the same list is serialized flat with the error entry
                                // appended.
                                lstDic.Add(dicResult);
                                finalResult = js.Serialize(lstDic);
                                finalResult = finalResult.Replace(@"\u0026", "&");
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
                dicResponce = new Dictionary<string, object>();
                dicResponce.Add("Status", "error");
                dicResponce.Add("StatusMsg", ex.Message.ToString());
                lstResponce.Add(dicResponce);
                finalResult = js.Serialize(lstResponce);
            }

            return finalResult.Replace("u0026", "&");
        }
        #endregion


        #region GetList of BPs assigned to employee with details on specific Tour Plan
        /// <summary>
        /// Returns the business partners scheduled under the tour plan named by TourPlanId, once
        /// the caller's session is confirmed. Every field is sent as a string, and TourPlanId in
        /// each row is the value from the request, not from the result set.
        /// </summary>
        public string Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId(string requestData)
        {
            string finalResult = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstResponce = new List<Dictionary<string, object>>();
            Dictionary<string, object> dicResponce;

            List<Dictionary<string, object>> lstDic = new List<Dictionary<string, object>>();
            try
            {
                DataSet dsRequestData = Helper.convertJsonStringToDataSet(requestData);
                if (dsRequestData.Tables[0].Rows.Count > 0)
                {
                    DataTable dtRequestData = dsRequestData.Tables[0];
                    if (!dtRequestData.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtRequestData.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtRequestData.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtRequestData.Columns.Contains("TourPlanId")) { throw new Exception("TourPlanId Missing"); }

                    string EmployeeId = Convert.ToString(dtRequestData.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dtRequestData.Rows[0]["SessionId"]);
                    string TourPlanId = Convert.ToString(dtRequestData.Rows[0]["TourPlanId"]);

                    string[] spName1 = new string[] { "@EmployeeId" };
                    object[] obj1 = new object[] { EmployeeId };

                    List<SqlParameter> listSqlParameter = new List<SqlParameter>();
                    listSqlParameter = SqlHelper.Set_SQL_Parameters(spName1, obj1);
                    object objLogin = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", listSqlParameter.ToArray());

                    if (objLogin != null)
                    {
                        string[] GetData = Convert.ToString(objLogin).Split('|');
                        string GeneratedSession = Helper.Generate_N_Validate_Session(GetData[0], GetData[1]);
                        if (GeneratedSession == SessionId)
                        {
                            // TourPlanId is parsed to Int64 before the call, so a non-numeric id
                            // fails with a FormatException message; the id is passed as a bare
                            // value to this ExecuteDataset overload.
                            DataSet dsUser = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId", Convert.ToInt64(TourPlanId));

                            if (dsUser.Tables.Count > 0 && dsUser.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsUser.Tables[0].Rows)
                                {
                                    dicResponce = new Dictionary<string, object>();
                                    dicResponce.Add("TourPlanId", TourPlanId);
                                    // Convert.ToString maps DBNull to "", so every key is present
                                    // and null columns appear as empty strings.
                                    dicResponce.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    dicResponce.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    dicResponce.Add("Code", Convert.ToString(dr["Code"]));
                                    dicResponce.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    dicResponce.Add("LastName", Convert.ToString(dr["LastName"]));
                                    dicResponce.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    dicResponce.Add("PreferredDay", Convert.ToString(dr["PreferredDay"]));
                                    dicResponce.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    // The response key CustomerTypeId is filled from the column
                                    // named CustomerType.
                                    dicResponce.Add("CustomerTypeId", Convert.ToString(dr["CustomerType"]));
                                    dicResponce.Add("RMEmployeeId", Convert.ToString(dr["RMEmployeeId"]));

                                    lstResponce.Add(dicResponce);
                                }
                                Dictionary<string, object> dicResult = new Dictionary<string, object>();
                                dicResult.Add("responseData", lstResponce);
                                dicResult.Add("Status", "success");
                                lstDic.Add(dicResult);
                                finalResult = js.Serialize(lstDic);
                                finalResult = finalResult.Replace(@"\u0026", "&");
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
                    // As in the other methods, an empty request table makes the raw request text
                    // the error message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                dicResponce = new Dictionary<string, object>();
                dicResponce.Add("Status", "error");
                dicResponce.Add("StatusMsg", ex.Message.ToString());
                lstResponce.Add(dicResponce);
                finalResult = js.Serialize(lstResponce);
            }

            return finalResult.Replace("u0026", "&");
        }
        #endregion
    }
}
