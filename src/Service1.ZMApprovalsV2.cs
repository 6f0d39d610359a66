/*
 * Provides JSON-in, JSON-out service operations for reviewing tour plans: one saves approval
 * decisions for a plan's business partners, and the others list a month's plans or the partner
 * rows of one plan. Every operation follows the same path. The request text becomes a DataSet
 * through Helper.convertJsonStringToDataSet, and the required columns are checked on its first
 * table. A stored token for EmployeeId is then turned into a session value by
 * Helper.Generate_N_Validate_Session and compared with SessionId, and only after that do the
 * stored procedures run through SqlHelper. Any exception on the way, including validation failures
 * thrown on purpose, is caught and returned as JSON with Status "error" and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Device.Location;


namespace SynoLia
{
    // NOTE: You can use the "Rename" command on the "Refactor" menu to change the class name "Service1" in code, svc and config file together.
    // NOTE: In order to launch WCF Test Client for testing this service, please select Service1.svc or Service1.svc.cs at the Solution Explorer and start debugging.
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Replaces the partner rows of one tour plan with the approval decisions sent by the app.
        /// Header values come from the first table and partner rows from a table named PlanDetails.
        /// After the session check it removes the plan's existing details. Then, for each partner
        /// with a positive id, it saves a detail row and, when that save returns a positive id,
        /// records the decision against BMEmployeeId. The reply is
        /// [{"Status":"success","StatusMsg":...}] or the shared error shape.
        /// </summary>
        public string TourPlan_Approval_Save_By_RM_v2(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> listRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> obj;
            List<Dictionary<string, object>> responseArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> serializedJson;
            try
            {

                // Tables[0] holds the header fields. Indexing it throws when the JSON produced no
                // tables, and the catch turns that into an error reply carrying the framework's
                // message.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    // Looked up by name, so it is null when the request has no PlanDetails array.
                    // The column check below then fails with a NullReferenceException instead of
                    // one of the "Missing" messages.
                    DataTable dtPlanDetail = ds.Tables["PlanDetails"];


                    // Only the presence of each column is checked, not its value, so an empty
                    // value passes here and can fail later in a conversion. DataTable column names
                    // match case-insensitively when no exact match exists, which is why the check
                    // for SessionID and the read of SessionId find the same column.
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

                    if (!dt.Columns.Contains("Remark"))
                        throw new Exception("Remark Missing");

                    if (!dt.Columns.Contains("CustomerTypeId"))
                        throw new Exception("CustomerTypeId Missing");

                    if (!dt.Columns.Contains("BMEmployeeId"))
                        throw new Exception("BMEmployeeId Missing");


                    if (!dtPlanDetail.Columns.Contains("BusinessPartnerId"))
                        throw new Exception("BusinessPartnerId Missing in Tour Plan Details");

                    if (!dtPlanDetail.Columns.Contains("IsApproved"))
                        throw new Exception("IsApproved Missing in Tour Plan Details");

                    // Only the first header row is read; any further rows in the first table are
                    // ignored.
                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String bmEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);


                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };

                    List<SqlParameter> sqlList = new List<SqlParameter>();
                    sqlList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    // Returns a single stored value for this employee, or null when the procedure
                    // finds none, which leads to the "Invalid SessionId or EmployeeId." error
                    // below.
                    object toekn = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlList.ToArray());

                    if (toekn != null)
                    {
                        // The stored value must hold at least two '|'-separated parts. With fewer,
                        // arrToken[1] throws IndexOutOfRangeException and the request ends in the
                        // error reply. Parts after the second are ignored.
                        string[] arrToken = Convert.ToString(toekn).Split('|');
                        string sessionToken = Helper.Generate_N_Validate_Session(arrToken[0], arrToken[1]);
                        // Ordinal string equality, so the session id sent by the app must match
                        // the regenerated value exactly, including letter case.
                        if (sessionToken == sessionId)
                        {

                            // These conversions run only after authentication. A non-numeric
                            // EmployeeId or TourPlanId surfaces as a FormatException message in
                            // the error reply.
                            long empId = Convert.ToInt64(employeeId);
                            long tourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);

                            // delete existing tour plan details before saving

                            SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Delete_By_TourPlanId", tourPlanId);

                            // When the id is zero or negative no details are saved, yet control
                            // still falls through to the success reply below.
                            if (tourPlanId > 0)
                            {
                                foreach (DataRow dr in dtPlanDetail.Rows)
                                {
                                    // A non-numeric BusinessPartnerId or IsApproved throws here
                                    // and stops the loop. The delete above and the rows saved
                                    // before the failure are not undone by this method.
                                    long bpId = Convert.ToInt64(dr["BusinessPartnerId"]);
                                    int isApproved = Convert.ToInt32(dr["IsApproved"]);
                                    // Rows with a partner id of zero or less are skipped without
                                    // any message.
                                    if (bpId > 0)
                                    {
                                        string[] paramName1 = { "@TourPlanId", "@BusinessPartnerId" };
                                        object[] paramValue1 = { tourPlanId, bpId, isApproved };
                                        sqlList = new List<SqlParameter>();
                                        sqlList = SqlHelper.Set_SQL_Parameters(paramName1, paramValue1);
                                        // The procedure's scalar result is taken as the new detail
                                        // id. A null result converts to 0 and skips the follow-up
                                        // save.
                                        long tourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString,
                                            CommandType.StoredProcedure, "TourPlan_Detail_Save_RM_v2", sqlList.ToArray()));

                                        if (tourPlanDetailId > 0)
                                        {
                                            // The decision is stored against BMEmployeeId from the
                                            // header, not against the authenticated EmployeeId.
                                            string[] paramName2 = { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId" };
                                            object[] paramValue2 = { tourPlanDetailId, bmEmployeeId, isApproved, tourPlanId };
                                            sqlList = new List<SqlParameter>();
                                            sqlList = SqlHelper.Set_SQL_Parameters(paramName2, paramValue2);
                                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_v2", sqlList.ToArray());
                                        }
                                    }


                                }

                            }

                            // Reached by every authenticated request that gets this far, whatever
                            // number of detail rows was actually saved.
                            obj = new Dictionary<string, object>();
                            obj.Add("Status", "success");
                            obj.Add("StatusMsg", "Tour Plan successfully created. Kindly wait for approval");
                            listRow.Add(obj);
                            strResponse = jsSerializer.Serialize(listRow);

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
                    // An empty first table produces an error whose message is the raw request text
                    // itself.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // On every path that throws in this method, nothing has been added to listRow yet,
                // so the error reply holds exactly one object.
                obj = new Dictionary<string, object>();
                obj.Add("Status", "error");
                obj.Add("StatusMsg", ex.Message.ToString());
                listRow.Add(obj);
                strResponse = jsSerializer.Serialize(listRow);
            }
            return strResponse;
        }

        /// <summary>
        /// Lists the tour plans for a month and year, queried with the caller's EmployeeId and the
        /// BMEmployeeId from the request. Each result row becomes a dictionary holding only the
        /// allowed columns. The reply is [{"responseData":[...],"Status":"success"}], and an empty
        /// result is reported as the error "No Records Found.".
        /// </summary>
        public string Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2_ZM(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> listRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> obj;
            List<Dictionary<string, object>> responseArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> serializedJson;
            List<Dictionary<string, object>> mainArray = new List<Dictionary<string, object>>();
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("BMEmployeeId"))
                        throw new Exception("BMEmployeeId Missing");

                    if (!dt.Columns.Contains("TourPlanMonth"))
                        throw new Exception("TourPlanMonth Missing");

                    if (!dt.Columns.Contains("TourPlanYear"))
                        throw new Exception("TourPlanYear Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String bmEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);
                    // Month and year are passed on as the strings received, with no range or
                    // format check in this method.
                    string tourPlanMonth = Convert.ToString(dt.Rows[0]["TourPlanMonth"]);
                    string tourPlanYear = Convert.ToString(dt.Rows[0]["TourPlanYear"]);



                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> sqlList = new List<SqlParameter>();
                    sqlList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    // Same session check as in the save operation: token lookup by EmployeeId,
                    // split on '|', regenerate, then compare with SessionId.
                    object toekn = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlList.ToArray());

                    if (toekn != null)
                    {
                        string[] arrToken = Convert.ToString(toekn).Split('|');
                        string sessionToken = Helper.Generate_N_Validate_Session(arrToken[0], arrToken[1]);

                        if (sessionToken == sessionId)
                        {
                            string[] paramName1 = { "@EmployeeId", "@BMEmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            object[] paramValue1 = { employeeId, bmEmployeeId, tourPlanMonth, tourPlanYear };
                            sqlList = new List<SqlParameter>();
                            sqlList = SqlHelper.Set_SQL_Parameters(paramName1, paramValue1);
                            DataSet dsTourPlan = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                                "TourPlan_Get_By_Month_And_EmployeeId_4_App_v2_ZM", sqlList.ToArray());
                            // Tables.Count is tested first, so a procedure that returns no result
                            // set gives "No Records Found." instead of an index error.
                            if (dsTourPlan.Tables.Count > 0 && dsTourPlan.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTourPlan.Tables[0].Rows)
                                {
                                    obj = new Dictionary<string, object>();

                                    foreach (DataColumn dc in dsTourPlan.Tables[0].Columns)
                                    {
                                        // Columns not named in these branches are left out of the
                                        // reply. TourPlanDate is reformatted as day, month and
                                        // four-digit year: a date on day 5 of month 3 becomes
                                        // "05/03/" followed by the year. In a custom .NET format
                                        // the '/' is replaced by the current culture's date
                                        // separator.
                                        if (dc.ColumnName == "TourPlanDate")
                                        {
                                            obj.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" :
                                                Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dc.ColumnName == "BusinessPartnerCount" || dc.ColumnName == "TourPlanName" ||
                                            dc.ColumnName == "TourPlanId" || dc.ColumnName == "TourPlanType" || dc.ColumnName == "OtherFieldWorkName")
                                        {
                                            // DBNull becomes an empty string and other values are
                                            // converted to strings, so every kept field, numbers
                                            // included, reaches the client as a string.
                                            obj.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" :
                                                 Convert.ToString(dr[dc]));
                                        }

                                    }

                                    listRow.Add(obj);
                                }



                                // The rows are wrapped in a single object, so the client reads
                                // responseData from the first element of the outer array.
                                serializedJson = new Dictionary<string, object>();
                                serializedJson.Add("responseData", listRow);
                                serializedJson.Add("Status", "success");
                                responseArray.Add(serializedJson);
                                strResponse = jsSerializer.Serialize(responseArray);
                                strResponse = strResponse.Replace(@"\u0026", "&");


                            }
                            else
                            {
                                // An empty result goes through the error path, so the client sees
                                // Status "error" instead of an empty responseData list.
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
                // If a conversion throws while rows are being built, listRow already holds those
                // rows, so the error reply then lists them ahead of the error object.
                obj = new Dictionary<string, object>();

                obj.Add("Status", "error");
                obj.Add("StatusMsg", ex.Message.ToString());
                listRow.Add(obj);
                strResponse = jsSerializer.Serialize(listRow);
            }

            // Runs on both success and error text and replaces the bare letters u0026 wherever
            // they occur. On success, the escaped form has already been replaced above.
            return strResponse.Replace("u0026", "&");
        }

        /// <summary>
        /// Searches a month's tour plans for the employee named by RMEmployeeId, after
        /// IsUnderEmployee accepts that id for the caller. The reply shape and column handling
        /// match the monthly listing above. The difference is that only TourPlanDate,
        /// BusinessPartnerCount, TourPlanName and TourPlanId are kept.
        /// </summary>
        public string TourPlan_Search_By_RM_From_BMId_N_TourDate_v2_ZM(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> listRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> obj;
            List<Dictionary<string, object>> responseArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> serializedJson;
            List<Dictionary<string, object>> mainArray = new List<Dictionary<string, object>>();
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("RMEmployeeId"))
                        throw new Exception("RMEmployeeId Missing");

                    if (!dt.Columns.Contains("TourPlanMonth"))
                        throw new Exception("TourPlanMonth Missing");

                    if (!dt.Columns.Contains("TourPlanYear"))
                        throw new Exception("TourPlanYear Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String rmEmployeeId = Convert.ToString(dt.Rows[0]["RMEmployeeId"]);
                    string tourPlanMonth = Convert.ToString(dt.Rows[0]["TourPlanMonth"]);
                    string tourPlanYear = Convert.ToString(dt.Rows[0]["TourPlanYear"]);



                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> sqlList = new List<SqlParameter>();
                    sqlList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    object toekn = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlList.ToArray());

                    if (toekn != null)
                    {
                        string[] arrToken = Convert.ToString(toekn).Split('|');
                        string sessionToken = Helper.Generate_N_Validate_Session(arrToken[0], arrToken[1]);

                        if (sessionToken == sessionId)
                        {
                            // Runs only after the session check has passed. A non-numeric
                            // EmployeeId or RMEmployeeId throws FormatException here, and a false
                            // result rejects the request.
                            if (!IsUnderEmployee(Convert.ToInt64(employeeId), Convert.ToInt64(rmEmployeeId)))
                            {
                                throw new Exception("Invalid RMEmployeeId.");
                            }
                            // The procedure receives the caller's id and the RM id together, along
                            // with month and year as strings.
                            string[] paramName1 = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear", "@RMEmployeeId" };
                            object[] paramValue1 = { employeeId, tourPlanMonth, tourPlanYear, rmEmployeeId };
                            sqlList = new List<SqlParameter>();
                            sqlList = SqlHelper.Set_SQL_Parameters(paramName1, paramValue1);
                            DataSet dsTourPlan = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                                "TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2_zm", sqlList.ToArray());
                            if (dsTourPlan.Tables.Count > 0 && dsTourPlan.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsTourPlan.Tables[0].Rows)
                                {
                                    obj = new Dictionary<string, object>();

                                    foreach (DataColumn dc in dsTourPlan.Tables[0].Columns)
                                    {
                                        // Same rule as the monthly listing: TourPlanDate is
                                        // formatted and three other columns are copied as strings,
                                        // and everything else is dropped.
                                        if (dc.ColumnName == "TourPlanDate")
                                        {
                                            obj.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" :
                                                Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy"));
                                        }
                                        else if (dc.ColumnName == "BusinessPartnerCount" || dc.ColumnName == "TourPlanName" ||
                                            dc.ColumnName == "TourPlanId")
                                        {
                                            obj.Add(dc.ColumnName, dr[dc] == DBNull.Value ? "" :
                                                 Convert.ToString(dr[dc]));
                                        }

                                    }

                                    listRow.Add(obj);
                                }



                                serializedJson = new Dictionary<string, object>();
                                serializedJson.Add("responseData", listRow);
                                serializedJson.Add("Status", "success");
                                responseArray.Add(serializedJson);
                                strResponse = jsSerializer.Serialize(responseArray);
                                strResponse = strResponse.Replace(@"\u0026", "&");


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
                obj = new Dictionary<string, object>();

                obj.Add("Status", "error");
                obj.Add("StatusMsg", ex.Message.ToString());
                listRow.Add(obj);
                strResponse = jsSerializer.Serialize(listRow);
            }

            return strResponse.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns the partner rows of one tour plan for the employee in RMEmployeeId, after the
        /// same IsUnderEmployee check as the search. Each row is copied field by field into a fixed
        /// set of keys. TourPlanId is echoed from the request rather than read from the row.
        /// </summary>
        public string Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2_ZM_GET(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> listRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> obj;
            List<Dictionary<string, object>> responseArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> serializedJson;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanId"))
                        throw new Exception("TourPlanId Missing");

                    if (!dt.Columns.Contains("RMEmployeeId"))
                        throw new Exception("RMEmployeeId Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String tourPlanId = Convert.ToString(dt.Rows[0]["TourPlanId"]);
                    string rmEmployeeId = Convert.ToString(dt.Rows[0]["RMEmployeeId"]);



                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> sqlList = new List<SqlParameter>();
                    sqlList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    object toekn = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlList.ToArray());

                    if (toekn != null)
                    {
                        string[] arrToken = Convert.ToString(toekn).Split('|');
                        string sessionToken = Helper.Generate_N_Validate_Session(arrToken[0], arrToken[1]);
                        if (sessionToken == sessionId)
                        {
                            if (!IsUnderEmployee(Convert.ToInt64(employeeId), Convert.ToInt64(rmEmployeeId)))
                            {
                                throw new Exception("Invalid RMEmployeeId.");
                            }
                            // This overload takes parameter values by position: plan id first,
                            // then RM id, and their order must match the procedure's parameters.
                            // Both conversions throw FormatException on non-numeric input.
                            DataSet ds1 = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId_v2_RM_GET_ZM",
                                Convert.ToInt64(tourPlanId), Convert.ToInt64(rmEmployeeId));
                            if (ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds1.Tables[0].Rows)
                                {
                                    obj = new Dictionary<string, object>();
                                    // Fields are read by fixed column names, so a result set
                                    // lacking any of them throws ArgumentException and the whole
                                    // request fails. Convert.ToString turns DBNull into an empty
                                    // string.
                                    obj.Add("TourPlanId", tourPlanId);
                                    obj.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    obj.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    obj.Add("Code", Convert.ToString(dr["Code"]));
                                    obj.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    obj.Add("LastName", Convert.ToString(dr["LastName"]));
                                    obj.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    obj.Add("PreferredDay", Convert.ToString(dr["PreferredDay"]));
                                    obj.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    // The client key CustomerTypeId is filled from the column
                                    // named CustomerType.
                                    obj.Add("CustomerTypeId", Convert.ToString(dr["CustomerType"]));
                                    obj.Add("TPDEIsApproved", Convert.ToString(dr["TPDEIsApproved"]));


                                    listRow.Add(obj);
                                }

                                serializedJson = new Dictionary<string, object>();
                                serializedJson.Add("responseData", listRow);
                                serializedJson.Add("Status", "success");
                                responseArray.Add(serializedJson);
                                strResponse = jsSerializer.Serialize(responseArray);
                                strResponse = strResponse.Replace(@"\u0026", "&");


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
                // Rows added to listRow before a failure inside the loop stay in place, ahead of
                // the error object in the reply.
                obj = new Dictionary<string, object>();

                obj.Add("Status", "error");
                obj.Add("StatusMsg", ex.Message.ToString());
                listRow.Add(obj);
                strResponse = jsSerializer.Serialize(listRow);
            }

            return strResponse.Replace("u0026", "&");
        }



        /// <summary>
        /// Returns the partner rows of one tour plan for editing, looked up with the plan id and
        /// the caller's own EmployeeId. This operation makes no IsUnderEmployee call. Each row adds
        /// AreaName to the keys used by the ZM detail operation, and PreferredDay is not included.
        /// </summary>
        public string Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2_RM_NEW(string requestData)
        {
            string strResponse = "";
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> listRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> obj;
            List<Dictionary<string, object>> responseArray = new List<Dictionary<string, object>>();
            Dictionary<string, object> serializedJson;
            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanId"))
                        throw new Exception("TourPlanId Missing");
                    if (!dt.Columns.Contains("BMEmployeeId"))
                        throw new Exception("BMEmployeeId Missing");

                    String employeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    String sessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    String tourPlanId = Convert.ToString(dt.Rows[0]["TourPlanId"]);
                    // An empty or DBNull BMEmployeeId becomes "0". Convert.ToString returns an
                    // empty string for DBNull, which IsNullOrEmpty catches.
                    string bmEmployeeId = string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["BMEmployeeId"])) ? "0" : Convert.ToString(dt.Rows[0]["BMEmployeeId"]);



                    string[] paramName = { "@EmployeeId" };
                    object[] paramValue = { employeeId };
                    List<SqlParameter> sqlList = new List<SqlParameter>();
                    sqlList = SqlHelper.Set_SQL_Parameters(paramName, paramValue);
                    object toekn = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlList.ToArray());

                    if (toekn != null)
                    {
                        string[] arrToken = Convert.ToString(toekn).Split('|');
                        string sessionToken = Helper.Generate_N_Validate_Session(arrToken[0], arrToken[1]);
                        if (sessionToken == sessionId)
                        {
                            // The second value is the caller's EmployeeId, passed as the string
                            // received. The plan id is converted to long and throws
                            // FormatException when it is not numeric.
                            DataSet ds1 = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_by_TourPlanId_4_APP_4_Edit_BM",
                                Convert.ToInt64(tourPlanId), employeeId);
                            if (ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in ds1.Tables[0].Rows)
                                {
                                    obj = new Dictionary<string, object>();
                                    obj.Add("TourPlanId", tourPlanId);
                                    obj.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    obj.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    obj.Add("Code", Convert.ToString(dr["Code"]));
                                    obj.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    obj.Add("LastName", Convert.ToString(dr["LastName"]));
                                    obj.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    obj.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    // Here the column is named CustomerTypeId, and the client key
                                    // TPDEIsApproved is filled from a column named IsApproved.
                                    obj.Add("CustomerTypeId", Convert.ToString(dr["CustomerTypeId"]));
                                    obj.Add("TPDEIsApproved", Convert.ToString(dr["IsApproved"]));
                                    // When AreaName is DBNull, the StateName value read from the
                                    // row is stored as the object itself, without string
                                    // conversion.
                                    obj.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"].ToString());

                                    listRow.Add(obj);
                                }

                                serializedJson = new Dictionary<string, object>();
                                serializedJson.Add("responseData", listRow);
                                serializedJson.Add("Status", "success");
                                responseArray.Add(serializedJson);
                                strResponse = jsSerializer.Serialize(responseArray);
                                strResponse = strResponse.Replace(@"\u0026", "&");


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
                // Same error shape as the other operations; rows built before a failure inside the
                // loop precede the error object.
                obj = new Dictionary<string, object>();

                obj.Add("Status", "error");
                obj.Add("StatusMsg", ex.Message.ToString());
                listRow.Add(obj);
                strResponse = jsSerializer.Serialize(listRow);
            }

            return strResponse.Replace("u0026", "&");
        }
    }
}
