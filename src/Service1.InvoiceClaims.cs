/*
 * Handles JSON requests that list and update invoice claims, list distinct business-partner areas,
 * and save tour plans. Each public method takes a JSON request string and returns a JSON string.
 * Each first converts the request to a DataSet and checks that the required columns exist in its
 * first table. It then authenticates: it runs Login_Get_By_EmployeeId_4_App_Authentication for the
 * EmployeeId and compares the string that Helper.Generate_N_Validate_Session builds from the two
 * '|'-separated parts of that result with the supplied SessionId. Only then are the business
 * stored procedures called through SqlHelper with the shared connString. Exceptions raised inside
 * the try, validation and authentication failures included, are caught in the same method and
 * returned as a one-element JSON array holding Status "error" and the message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Linq.Expressions;
using System.Reflection;

namespace SynoLia
{
    public partial class Service1 : IService1
    {



        //Orders_Invoice_Claim
        public string Order_Invoice_Claim_Get_4_RMZM(string requestData)
        {
            // Every path assigns this before the final replacements: the success branch serializes
            // the result, and the catch block serializes the error entry.
            string jsonData = "";
            var jsonSerializer = new JavaScriptSerializer();
            // The error response is built in parentItem and the success response in ResultItem.
            // Both are lists holding one dictionary, so the caller gets a JSON array either way.
            List<Dictionary<string, Object>> parentItem = new List<Dictionary<string, object>>();
            List<Dictionary<string, Object>> ChildItem = new List<Dictionary<string, object>>();
            Dictionary<string, Object> item;
            List<Dictionary<string, Object>> ResultItem = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, Object> itemResult;
                // The code assumes the converter always yields at least one table. The top-level
                // request fields are read from the first row of that table.
                DataSet hdt = Helper.convertJsonStringToDataSet(requestData);
                // An empty first table makes the raw request text itself the error message, so the
                // error response echoes back what was sent.
                if (hdt.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = hdt.Tables[0];

                    //validate json data
                    if (!reqData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    // The checks run in order, so only the first missing column is reported.
                    // DataTable column lookups ignore case when one column matches, so the
                    // "SessionID" check and the later "SessionId" read refer to the same column.
                    if (!reqData.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");
                    if (!reqData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!reqData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!reqData.Columns.Contains("ByMonth")) throw new Exception("ByMonth Missing");
                    if (!reqData.Columns.Contains("ByYear")) throw new Exception("ByYear Missing");
                    if (!reqData.Columns.Contains("ParentType")) throw new Exception("ParentType Missing");

                    // BMEmployeeId is the employee whose claims are fetched. EmployeeId is only
                    // used to authenticate the caller.
                    String bmEmployeeId = Convert.ToString(reqData.Rows[0]["BMEmployeeId"]);
                    String iEmployeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    String sessionID = Convert.ToString(reqData.Rows[0]["SessionId"]);

                    String iMonth = Convert.ToString(reqData.Rows[0]["ByMonth"]);
                    String iYear = Convert.ToString(reqData.Rows[0]["ByYear"]);

                    // This is read as "parentType", but the case-insensitive column lookup finds
                    // the "ParentType" column checked above.
                    String ParentType = Convert.ToString(reqData.Rows[0]["parentType"]);

                    //validating employeeId and sessionId from db
                    string[] parameterName = new string[] { "@EmployeeId" };
                    // Authentication is keyed on the caller's EmployeeId, not on the BMEmployeeId
                    // being queried.
                    object[] parameterValue = new object[] { iEmployeeId };
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(parameterName, parameterValue);
                    // ExecuteScalar returns the first column of the first row. A null result is
                    // treated as an unknown employee.
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (value != null)
                    {
                        // The login value must have at least two '|'-separated parts. With fewer,
                        // the index access throws, and the message comes back as an error
                        // response.
                        string[] values = Convert.ToString(value).Split('|');
                        string G_n_V_SessionId = Helper.Generate_N_Validate_Session(values[0], values[1]);
                        // This is an exact, case-sensitive string comparison with the session id
                        // the client sent.
                        if (G_n_V_SessionId == sessionID)
                        {
                            string[] parameterName2 = new string[] { "@EmployeeId", "@iMonth","@iYear","@ParentType" };
                            // Month, year and parent type are passed as the raw strings from the
                            // request. Any conversion to numbers is left to the stored procedure.
                            object[] parameterValue2 = new object[] { bmEmployeeId, iMonth, iYear, ParentType };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(parameterName2, parameterValue2);

                            List<orderInvoiceData> orderInvoiceDataList = new List<orderInvoiceData>();
                            List<orderInvoiceList> orderData = new List<orderInvoiceList>();

                            DataSet dsOrder = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Order_Invoice_Claim_Get", parameters.ToArray());
                            if (dsOrder.Tables.Count > 0 && dsOrder.Tables[0].Rows.Count > 0)
                            {
                                // This string is declared once outside the loop and never reset.
                                // Each row therefore receives every image id seen so far. For
                                // example, rows with image ids 5, 7 and 9 get "5", "5,7" and
                                // "5,7,9".
                                string invoiceImageIds = "";
                                foreach (DataRow dr in dsOrder.Tables[0].Rows)
                                {
                                    invoiceImageIds = (invoiceImageIds.Length == 0 ? Convert.ToString(dr["OrderInvoiceImageId"]) : invoiceImageIds + "," + Convert.ToString(dr["OrderInvoiceImageId"]));

                                    // Each row maps to one orderInvoiceList entry. DBNull becomes
                                    // 0 for numeric fields and "" for text fields. Date columns
                                    // are converted through a string with the server's current
                                    // culture and then written out as dd/MM/yyyy.
                                    orderData.Add(new orderInvoiceList
                                    {
                                        OrderInvoiceImageId = invoiceImageIds,
                                        OrderId = dr["OrderId"] == DBNull.Value ? 0 : Convert.ToInt64(dr["OrderId"]),
                                        OrderNo = Convert.ToString(dr["OrderNo"]),
                                        InvoiceImage = dr["InvoiceImage"] == DBNull.Value ? "" : Convert.ToString(dr["InvoiceImage"]),
                                        InvoiceNo = dr["InvoiceNo"] == DBNull.Value ? "" : Convert.ToString(dr["InvoiceNo"]),
                                        InvoiceValue = dr["InvoiceValue"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["InvoiceValue"]),
                                        KoyeInvoiceValue = dr["KoyeInvoiceValue"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["KoyeInvoiceValue"]),
                                        Product_DivisionName = dr["Product_DivisionName"] == DBNull.Value ? "" : Convert.ToString(dr["Product_DivisionName"]),
                                        InvoiceClaimDateTime = dr["InvoiceClaimDateTime"] == DBNull.Value ? "" : dr["InvoiceClaimDateTime"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["InvoiceClaimDateTime"])).ToString("dd/MM/yyyy"),
                                        ClaimApproveByRM = dr["ClaimApproveByRM"] == DBNull.Value ? "" : dr["ClaimApproveByRM"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["ClaimApproveByRM"])).ToString("dd/MM/yyyy"),
                                        ClaimApproveByZM = dr["ClaimApproveByZM"] == DBNull.Value ? "" : dr["ClaimApproveByZM"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["ClaimApproveByZM"])).ToString("dd/MM/yyyy"),
                                        ClaimRejectByRM = dr["ClaimRejectByRM"] == DBNull.Value ? "" : dr["ClaimRejectByRM"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["ClaimRejectByRM"])).ToString("dd/MM/yyyy"),
                                        ClaimRejectByZM = dr["ClaimRejectByZM"] == DBNull.Value ? "" : dr["ClaimRejectByZM"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["ClaimRejectByZM"])).ToString("dd/MM/yyyy"),
                                        InvoiceDate = dr["InvoiceDate"] == DBNull.Value ? "" : dr["InvoiceDate"] == DBNull.Value ? "" : Convert.ToDateTime(Convert.ToString(dr["InvoiceDate"])).ToString("dd/MM/yyyy"),
                                    });
                                }

                                // The success shape is [{"Order":[...], "Status":"success",
                                // "StatusMsg":"success"}].
                                itemResult = new Dictionary<string, object>();
                                itemResult.Add("Order", orderData);
                                itemResult.Add("Status", "success");
                                itemResult.Add("StatusMsg", "success");

                                ResultItem.Add(itemResult);
                                jsonData = jsonSerializer.Serialize(ResultItem);
                                jsonData = jsonData.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty result set is reported as an error rather than as an
                                // empty success list.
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
                        // This branch runs when the login lookup returns no value for the
                        // EmployeeId.
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }

                }
                else
                {
                    // The request table had no rows, so the request text becomes the error
                    // message.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown above lands here, including FormatException or
                // IndexOutOfRange from malformed input. Only its message is returned.
                item = new Dictionary<string, object>();
                item.Add("Status", "error");
                item.Add("StatusMsg", ex.Message.ToString());
                parentItem.Add(item);
                jsonData = jsonSerializer.Serialize(parentItem);
            }

            // This runs on both the success and error output. It rewrites "u0026" as "&" and
            // deletes every "amp;" substring, so "&amp;" becomes "&". Text that merely contains
            // "amp;" is shortened too.
            jsonData = jsonData.Replace("u0026", "&").Replace("amp;", "");
            return jsonData;
        }

        /// <summary>
        /// Calls the ExecuteScalar overload that takes a procedure name and positional parameter
        /// values (order id, then invoice number). Convert.ToString turns a null result into "".
        /// </summary>
        private  String getOrderInvoiceIdsBy_OrderId_InvoiceNo(long orderId, string invoiceNo)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar(connString, "Get_InvoiceImageIds_By_InvoiceNo_N_OrderId", orderId, invoiceNo));
        }
        //Order_Invoice_Claim_Approval_Update
        public string Order_Invoice_Claim_Approval_Update_By_RMZM(string requestData)
        {
            // Follows the same validate, authenticate, then act sequence as the claim lookup. Here
            // the action is one approval update per invoice image id.
            string jsonData = "";
            var jsonSerializer = new JavaScriptSerializer();
            List<Dictionary<string, Object>> parentItem = new List<Dictionary<string, object>>();
            Dictionary<string, Object> item;
            List<Dictionary<string, Object>> ResultItem = new List<Dictionary<string, object>>();

            try
            {
                // Besides the top-level fields, this request must carry a nested OrderDetails
                // array. It becomes a separately named table in the DataSet.
                DataSet hdt = Helper.convertJsonStringToDataSet(requestData);
                if (hdt.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = hdt.Tables[0];
                    // If the request has no OrderDetails, this lookup yields null. The column
                    // check below then throws, and the caller gets an error response.
                    DataTable InvoiceDetails = hdt.Tables["OrderDetails"];
                    //validate json data
                    if (!reqData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!reqData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!reqData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!reqData.Columns.Contains("ParentType")) throw new Exception("ParentType Missing");
                    

                    // Each detail row needs OrderId, IsApproved and a comma-separated
                    // OrderInvoiceImageId, the same comma format the claim lookup returns.
                    if (!InvoiceDetails.Columns.Contains("OrderId")) throw new Exception("OrderId Missing in Order Details");
                    if (!InvoiceDetails.Columns.Contains("IsApproved")) throw new Exception("IsApproved Missing in Order Details");
                    if (!InvoiceDetails.Columns.Contains("OrderInvoiceImageId")) throw new Exception("OrderInvoiceImageId Missing in Order Details");

                    String iEmployeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    String sessionID = Convert.ToString(reqData.Rows[0]["SessionId"]);
                    String parentType = Convert.ToString(reqData.Rows[0]["parentType"]);


                    // A non-numeric EmployeeId throws here, before authentication, and comes back
                    // as an error response.
                    long employeeId = Convert.ToInt64(iEmployeeId);

                    long orderId = 0;
                    //validating employeeId and sessionId from db
                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValue = new object[] { iEmployeeId };
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(parameterName, parameterValue);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (value != null)
                    {
                        string[] values = Convert.ToString(value).Split('|');
                        string G_n_V_SessionId = Helper.Generate_N_Validate_Session(values[0], values[1]);
                        if (G_n_V_SessionId == sessionID)
                        {

                            bool overallRes = true;
                            // Rows are processed in request order. Each image id in a row becomes
                            // its own call to Order_Invoice_Claim_Approval_Update.
                            foreach (DataRow dr in InvoiceDetails.Rows)
                            {
                                orderId = Convert.ToInt64(dr["OrderId"]);
                                // For example, "12,15" yields two updates that share the row's
                                // OrderId and IsApproved. An empty string splits to one empty
                                // entry, which becomes image id 0 below.
                                string[] OrderInvoiceImageIds = Convert.ToString(dr["OrderInvoiceImageId"]).Split(',');
                                int IsApproved = Convert.ToInt32(dr["IsApproved"]);
                                // Rows whose OrderId is 0 or negative are skipped without any
                                // error.
                                if (orderId > 0)
                                {
                                    //added for multiple images
                                    for (int i = 0; i < OrderInvoiceImageIds.Length; i++)
                                    {
                                        // Empty entries, such as those from a trailing comma, are
                                        // sent as image id 0. Non-numeric entries throw and end
                                        // the loop with an error response.
                                        long orderInvoiceImageId = OrderInvoiceImageIds[i] == "" ? 0 : Convert.ToInt64(OrderInvoiceImageIds[i]);

                                        if (IsApproved == 2) overallRes = false;

                                        // The timestamp comes from Helper.getIndianTime and is
                                        // taken once per image id, not once per request.
                                        DateTime ClaimDateTime = Helper.getIndianTime();

                                        // Parameter names are passed exactly as written, so they
                                        // must match the stored procedure's declared names.
                                        string[] parameterName2 = new string[] { "@OrderId", "@ParentType", "@IsApprove", "@ClaimDateTime", "@OrderInvoieImageId" };
                                        object[] parameterValue2 = new object[] { orderId, parentType, IsApproved, ClaimDateTime, orderInvoiceImageId };
                                        parameters = new List<SqlParameter>();
                                        parameters = SqlHelper.Set_SQL_Parameters(parameterName2, parameterValue2);
                                        SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Invoice_Claim_Approval_Update", parameters.ToArray());
                                    }
                                }
                            }
                            // Success is reported whenever the loop completes, even if every row
                            // was skipped or the detail table was empty.
                            item = new Dictionary<string, object>();
                            item.Add("Status", "success");
                            item.Add("StatusMsg", "Invoice Claim successfully processed.");
                            parentItem.Add(item);
                            jsonData = jsonSerializer.Serialize(parentItem);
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
                item = new Dictionary<string, object>();
                item.Add("Status", "error");
                item.Add("StatusMsg", ex.Message.ToString());
                parentItem.Add(item);
                jsonData = jsonSerializer.Serialize(parentItem);
            }
            // This method returns the serializer output without the ampersand replacements the
            // other methods apply.
            return jsonData;
        }


        //BusinessPartner_Get_Distinct_Area_EmployeeWise
        public string get_Distinct_BusinessPartner_Area_EmployeeWise(string requestData)
        {
            // Returns the distinct area names tied to the caller's own EmployeeId after the usual
            // session check.
            string jsonData = "";
            var jsonSerializer = new JavaScriptSerializer();
            List<Dictionary<string, Object>> parentItem = new List<Dictionary<string, object>>();
            Dictionary<string, Object> item;

            List<Dictionary<string, Object>> ResultItem = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, Object> itemResult;
                DataSet hdt = Helper.convertJsonStringToDataSet(requestData);
                if (hdt.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = hdt.Tables[0];

                    //validate json data
                    if (!reqData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!reqData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!reqData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    // The caller is both the authenticated employee and the subject of the area
                    // query.
                    String iEmployeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    String sessionID = Convert.ToString(reqData.Rows[0]["SessionId"]);

                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValue = new object[] { iEmployeeId };
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(parameterName, parameterValue);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (value != null)
                    {
                        string[] values = Convert.ToString(value).Split('|');
                        string G_n_V_SessionId = Helper.Generate_N_Validate_Session(values[0], values[1]);
                        if (G_n_V_SessionId == sessionID)
                        {
                            string[] parameterName2 = new string[] { "@EmployeeId" };
                            // The id is passed as a string for the login lookup but converted to
                            // Int64 for the area query. A non-numeric value is caught by the error
                            // handler.
                            object[] parameterValue2 = new object[] { Convert.ToInt64(iEmployeeId) };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(parameterName2, parameterValue2);
                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartner_Get_Distinct_Area_EmployeeWise", parameters.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Each area becomes a {"AreaName": ...} dictionary in parentItem.
                                // That is the same list the catch block appends the error entry
                                // to.
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    item = new Dictionary<string, object>();
                                    item.Add("AreaName", dr["AreaName"].ToString());
                                    parentItem.Add(item);
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }
                            // The success shape is [{"responseData":[{"AreaName":...}, ...],
                            // "Status":"success"}], with no StatusMsg key.
                            itemResult = new Dictionary<string, object>();
                            itemResult.Add("responseData", parentItem);
                            itemResult.Add("Status", "success");
                            ResultItem.Add(itemResult);
                            jsonData = jsonSerializer.Serialize(ResultItem);
                            jsonData = jsonData.Replace(@"\u0026", "&");
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // An unknown employee gets the same message as a session mismatch here.
                        // The invoice methods use a different message for this case.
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
                item = new Dictionary<string, object>();
                item.Add("Status", "error");
                item.Add("StatusMsg", ex.Message.ToString());
                // If a failure happens after some areas were added, those area entries stay in
                // parentItem ahead of the error entry.
                parentItem.Add(item);
                jsonData = jsonSerializer.Serialize(parentItem);
            }
            // Only "u0026" is replaced here; the "amp;" stripping used in the claim lookup is not
            // applied.
            return jsonData.Replace("u0026", "&");
        }


        /// <summary>
        /// Works like the employee-wise area lookup, except that the area query is run for a list
        /// of BMEmployeeId values instead of the caller.
        /// </summary>
        public string get_Distinct_BusinessPartner_Area_EmployeeWise_By_Parent(string requestData)
        {
            string jsonData = "";
            var jsonSerializer = new JavaScriptSerializer();
            List<Dictionary<string, Object>> parentItem = new List<Dictionary<string, object>>();
            Dictionary<string, Object> item;

            List<Dictionary<string, Object>> ResultItem = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, Object> itemResult;
                DataSet hdt = Helper.convertJsonStringToDataSet(requestData);
                if (hdt.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = hdt.Tables[0];

                    //validate json data
                    if (!reqData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!reqData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!reqData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!reqData.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");

                    String iEmployeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    String sessionID = Convert.ToString(reqData.Rows[0]["SessionId"]);
                    String bmEmployees = Convert.ToString(reqData.Rows[0]["BMEmployeeId"]);
                    // Each comma-separated id is trimmed and wrapped in single quotes. For
                    // example, "12, 15" becomes "'12','15'" and "12" becomes "'12'". An empty
                    // value stays "".
                    bmEmployees = string.IsNullOrEmpty(bmEmployees) ? "" : string.Join(",", bmEmployees.Split(',').Select(x => string.Format("'{0}'", x.Trim())).ToList());

                    //validating employeeId and sessionId from db
                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValue = new object[] { iEmployeeId };
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(parameterName, parameterValue);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (value != null)
                    {
                        string[] values = Convert.ToString(value).Split('|');
                        string G_n_V_SessionId = Helper.Generate_N_Validate_Session(values[0], values[1]);
                        if (G_n_V_SessionId == sessionID)
                        {
                            string[] parameterName2 = new string[] { "@EmployeeId" };

                            // The quoted list goes in as a single string value for @EmployeeId.
                            // Splitting it into separate ids is left to the stored procedure.
                            object[] parameterValue2 = new object[] { bmEmployees };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(parameterName2, parameterValue2);
                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartner_Get_Distinct_Area_EmployeeWise_By_Parent", parameters.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    item = new Dictionary<string, object>();
                                    item.Add("AreaName", dr["AreaName"].ToString());
                                    parentItem.Add(item);
                                }
                            }
                            else
                            {
                                // An empty result, which includes an empty BMEmployeeId list when
                                // the procedure returns no rows, becomes an error response.
                                throw new Exception("No Records Found.");
                            }
                            itemResult = new Dictionary<string, object>();
                            itemResult.Add("responseData", parentItem);
                            itemResult.Add("Status", "success");
                            ResultItem.Add(itemResult);
                            jsonData = jsonSerializer.Serialize(ResultItem);
                            jsonData = jsonData.Replace(@"\u0026", "&");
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
                // As in the other lookups, any areas already added stay in parentItem ahead of
                // this error entry.
                item = new Dictionary<string, object>();
                item.Add("Status", "error");
                item.Add("StatusMsg", ex.Message.ToString());
                parentItem.Add(item);
                jsonData = jsonSerializer.Serialize(parentItem);
            }
            return jsonData.Replace("u0026", "&");
        }



        //TourPlan_Save_By_RMZM
        public string TourPlan_Save_By_RMZM(string requestData)
        {
            // Creates or updates a tour plan for the caller after the session check, an
            // expense-claim gate and a duplicate check. The plan type decides which stored
            // procedures run and whether the PlanDetails rows are stored.
            string jsonData = "";
            var jsonSerializer = new JavaScriptSerializer();
            List<Dictionary<string, Object>> parentItem = new List<Dictionary<string, object>>();
            Dictionary<string, Object> item;
            List<Dictionary<string, Object>> ResultItem = new List<Dictionary<string, object>>();
            try
            {
                DataSet hdt = Helper.convertJsonStringToDataSet(requestData);
                if (hdt.Tables[0].Rows.Count > 0)
                {
                    DataTable reqData = hdt.Tables[0];
                    // PlanDetails is read only for plan types other than 1 and 2. It is not
                    // checked for existence or columns until the loop that uses it.
                    DataTable PlanDetails = hdt.Tables["PlanDetails"];

                    //validate json data
                    if (!reqData.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!reqData.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!reqData.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!reqData.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!reqData.Columns.Contains("TourPlanName")) throw new Exception("TourPlanName Missing");
                    if (!reqData.Columns.Contains("TourPlanDate")) throw new Exception("TourPlanDate Missing");
                    if (!reqData.Columns.Contains("TourPlanType")) throw new Exception("TourPlanType Missing");
                    if (!reqData.Columns.Contains("TerritoryMarketDetailId")) throw new Exception("TerritoryMarketDetailId Missing");
                    if (!reqData.Columns.Contains("OtherFieldWorkId")) throw new Exception("OtherFieldWorkId Missing");
                    // OtherFieldWorkRemark is the only optional field. It is read further down and
                    // defaults to "".
                    if (!reqData.Columns.Contains("BMEmployeeIds")) throw new Exception("BMEmployeeIds Missing");

                    String iEmployeeId = Convert.ToString(reqData.Rows[0]["EmployeeId"]);
                    String sessionID = Convert.ToString(reqData.Rows[0]["SessionId"]);

                    //validating employeeId and sessionId from db
                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValue = new object[] { iEmployeeId };
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(parameterName, parameterValue);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (value != null)
                    {
                        string[] values = Convert.ToString(value).Split('|');
                        string G_n_V_SessionId = Helper.Generate_N_Validate_Session(values[0], values[1]);
                        if (G_n_V_SessionId == sessionID)
                        {
                            //validate expense is already claim for previous day or not, if not then not able to create tour plan for today
                            long employeeId = Convert.ToInt64(iEmployeeId);
                            // The procedure is called with the employee id as a positional
                            // argument. It must return a first row with RecordFound and DateFor; a
                            // missing row throws and becomes an error response.
                            DataSet dsClaimStatus = SqlHelper.ExecuteDataset(connString, "Check_FieldExpenseClaim_Post_3_Days", employeeId);
                            // RecordFound 0 blocks the save. The error message names the DateFor
                            // day formatted as dd-MM-yyyy. This gate runs before any plan field is
                            // parsed.
                            if (Convert.ToInt16(dsClaimStatus.Tables[0].Rows[0]["RecordFound"]) == 0)
                                throw new Exception("Please claim expense for " + Convert.ToDateTime(dsClaimStatus.Tables[0].Rows[0]["DateFor"]).ToString("dd-MM-yyyy") + " in order to start today meeting");

                            //business manager list
                            string businessManagerEmpIdIds = Convert.ToString(reqData.Rows[0]["BMEmployeeIds"]);


                            long tourPlanId = Convert.ToInt64(reqData.Rows[0]["TourPlanId"]);
                            String tourPlanName = Convert.ToString(reqData.Rows[0]["TourPlanName"]);
                            String tourPlanDate = (Convert.ToString(reqData.Rows[0]["TourPlanDate"]));

                            // An empty TourPlanType becomes -1, which follows the same path as
                            // every type other than 2. Non-empty values must fit in a 16-bit
                            // integer.
                            int tourPlanType = string.IsNullOrEmpty(Convert.ToString(reqData.Rows[0]["TourPlanType"])) ? -1 : Convert.ToInt16(Convert.ToString(reqData.Rows[0]["TourPlanType"]));

                            // Empty TerritoryMarketDetailId and OtherFieldWorkId values become 0.
                            // OtherFieldWorkId must also fit in a 16-bit integer.
                            long territoryMarketDetailId = string.IsNullOrEmpty(Convert.ToString(reqData.Rows[0]["TerritoryMarketDetailId"])) ? 0 : Convert.ToInt64(Convert.ToString(reqData.Rows[0]["TerritoryMarketDetailId"]));
                            int officeWorkId = string.IsNullOrEmpty(Convert.ToString(reqData.Rows[0]["OtherFieldWorkId"])) ? 0 : Convert.ToInt16(Convert.ToString(reqData.Rows[0]["OtherFieldWorkId"]));

                            string otherFieldWorkRemark = reqData.Columns.Contains("OtherFieldWorkRemark") ? Convert.ToString(reqData.Rows[0]["OtherFieldWorkRemark"]) : "";

                            // TourPlanDate must match dd/MM/yyyy exactly, with two-digit day and
                            // month and a four-digit year. "5/3/..." style input throws
                            // FormatException and comes back as an error response.
                            DateTime tourPlanDateTime = DateTime.ParseExact(tourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            // GetWeekOfMonth is an extension method on DateTime. Its result is
                            // stored with the plan as @WeekOfMonth.
                            int weekOfMonth = tourPlanDateTime.GetWeekOfMonth();
                            // "dddd" without a culture uses the server's current culture, so the
                            // day name stored as the preferred day follows that culture's
                            // language.
                            string dayOfWeek = DateTime.ParseExact(tourPlanDate, "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("dddd");

                            // A positive result means a matching plan already exists, and the
                            // request is rejected with "TourPlan detail already exists".
                            long checkDuplicateId = TourPlan_CheckDuplicate_v2(tourPlanId, tourPlanName, employeeId, dayOfWeek, tourPlanDateTime);
                            if (checkDuplicateId <= 0)
                            {
                                // Type 2 plans go through Create_TourPlan as non-joint work with
                                // BMTourPlanId 0. The TourPlanId from the request and the
                                // PlanDetails rows are not used on this path.
                                if (tourPlanType == 2)
                                {
                                    string[] parameterName11 = new string[] { "@EmployeeId", "@TPlanDate", "@TPName", "@BeatId", "@OtherFieldWorkId", "@Remark", "@IsJointFieldWork", "@BMTourPlanId", "@WeekOfMonth" };
                                    object[] parameterValue11 = new object[] { employeeId, tourPlanDateTime, tourPlanName, territoryMarketDetailId, officeWorkId, otherFieldWorkRemark, false, 0, weekOfMonth };
                                    parameters = new List<SqlParameter>();
                                    parameters = SqlHelper.Set_SQL_Parameters(parameterName11, parameterValue11);

                                    SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Create_TourPlan", parameters.ToArray());
                                }
                                else
                                {
                                    // Every other type, including the -1 default, is saved through
                                    // TourPlan_Save_v2 with the request's TourPlanId and the
                                    // derived day name and week.
                                    string[] parameterName10 = new string[] { "@TourPlanId", "@TourPlanName", "@PreferredDay", "@TourPlanDate", "@TourPlanType"
                                        ,"@TerritoryMarketDetailId","@OtherFieldWorkId","@OtherFieldWorkRemark","@WeekOfMonth"};

                                    object[] parameterValue10 = new object[] { tourPlanId, tourPlanName, dayOfWeek, tourPlanDateTime, tourPlanType,
                                        territoryMarketDetailId, officeWorkId, otherFieldWorkRemark, weekOfMonth };
                                    parameters = new List<SqlParameter>();
                                    parameters = SqlHelper.Set_SQL_Parameters(parameterName10, parameterValue10);

                                    // The procedure's scalar result becomes the working plan id. A
                                    // null result converts to 0, which skips all later steps, yet
                                    // the success message is still returned.
                                    tourPlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Save_v2", parameters.ToArray()));
                                    if (tourPlanId > 0)
                                    {
                                        string[] parameterName4 = new string[] { "@TourPlanId", "@EmployeeId" };
                                        object[] parameterValue4 = new object[] { tourPlanId, employeeId };
                                        parameters = new List<SqlParameter>();
                                        parameters = SqlHelper.Set_SQL_Parameters(parameterName4, parameterValue4);
                                        // This links the calling employee to the saved plan before
                                        // any details are written.
                                        SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Employee_Save_v2", parameters.ToArray());

                                        long ReportingEmpId = Helper.getParentEmployeeId(employeeId, connString);

                                        // Existing details are deleted before the new ones are
                                        // added, so PlanDetails acts as the full replacement set.
                                        // A type 1 plan ends with no details at all.
                                        SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Delete_By_TourPlanId", tourPlanId);
                                        if (tourPlanType != 1)
                                        {
                                            //add new entries
                                            long tourPlanDetailId = 0;

                                            // Each row must have BusinessPartnerId, IsApproved,
                                            // CustomerTypeId, TourPlanDetailId and BMEmployeeId. A
                                            // missing column throws partway through, after the
                                            // delete and after earlier rows were saved.
                                            foreach (DataRow dr in PlanDetails.Rows)
                                            {

                                                long businessPartner = Convert.ToInt64(dr["BusinessPartnerId"]);
                                                int isApproved = (int)Convert.ToInt32(dr["IsApproved"]);
                                                int customerTypeId = Convert.ToInt32(dr["CustomerTypeId"]);
                                                long tourPlanDetailId1 = Convert.ToInt64(dr["TourPlanDetailId"]);
                                                long PBMemployeeID = Convert.ToInt64(dr["BMEmployeeId"]);

                                                // CustomerTypeId 2 marks the business partner as a
                                                // stockist; every other type is not.
                                                bool isStockist = customerTypeId == 2 ? true : false;

                                                // Rows without a positive BusinessPartnerId are
                                                // skipped.
                                                if (businessPartner > 0)
                                                {
                                                    // A row with no detail id gets one from
                                                    // check_N_Create_TourPlan_N_Create_TourPlanDetail_4_Vacant_BM
                                                    // for its BMEmployeeId. If that returns 0 or less,
                                                    // the row is skipped.
                                                    if (tourPlanDetailId1 == 0)
                                                    {
                                                        tourPlanDetailId1 = check_N_Create_TourPlan_N_Create_TourPlanDetail_4_Vacant_BM(employeeId, PBMemployeeID, tourPlanName, tourPlanDate, territoryMarketDetailId, officeWorkId, businessPartner, customerTypeId, tourPlanType);
                                                    }
                                                    if (tourPlanDetailId1 > 0)
                                                    {
                                                        string[] parameterName1 = new string[] { "@TourPlanId", "@BusinessPartnerId", "@CustomerTypeId", "@IsStockist", "@TourPlanDetailId" };
                                                        object[] parameterValue1 = new object[] { tourPlanId, businessPartner, customerTypeId, isStockist, tourPlanDetailId1 };
                                                        parameters = new List<SqlParameter>();
                                                        parameters = SqlHelper.Set_SQL_Parameters(parameterName1, parameterValue1);
                                                        // TourPlan_Detail_Save_By_RMZM returns the stored
                                                        // detail id. Only a positive id leads to the
                                                        // employee link below.
                                                        tourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Detail_Save_By_RMZM", parameters.ToArray()));
                                                        if (tourPlanDetailId > 0)
                                                        {
                                                            string[] parameterName5 = new string[] { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId", "@ParentEmployeeId" };
                                                            // The detail is linked with IsApproved fixed at 1,
                                                            // and the caller is passed as both the employee and
                                                            // the parent employee.
                                                            object[] parameterValue5 = new object[] { tourPlanDetailId, employeeId, 1, tourPlanId, employeeId };
                                                            parameters = new List<SqlParameter>();
                                                            parameters = SqlHelper.Set_SQL_Parameters(parameterName5, parameterValue5);
                                                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_By_RMZM", parameters.ToArray());
                                                        }
                                                    }

                                                }
                                            }
                                        }

                                    }
                                }


                                // The same success message is returned for every plan type once no
                                // exception has been thrown.
                                item = new Dictionary<string, object>();
                                item.Add("Status", "success");
                                item.Add("StatusMsg", "Tour Plan successfully created. Kindly wait for approval");
                                parentItem.Add(item);
                                jsonData = jsonSerializer.Serialize(parentItem);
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
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Failures from date parsing, the expense gate, the duplicate check or any stored
                // procedure all arrive here. Writes made before the failure are not undone by this
                // code.
                item = new Dictionary<string, object>();
                item.Add("Status", "error");
                item.Add("StatusMsg", ex.Message.ToString());
                parentItem.Add(item);
                jsonData = jsonSerializer.Serialize(parentItem);
            }
            // As in the approval update, the serializer output is returned without ampersand
            // replacements.
            return jsonData;
        }
    }
}
