/*
 * Territory endpoints of the service take a JSON request string, turn it into a DataSet, require
 * certain columns in its first row, and authenticate the caller by looking up the employee and
 * comparing a generated session token with the SessionId sent. Only after that do they run stored
 * procedures through SqlHelper against the shared connString and build replies as dictionaries
 * serialized by JavaScriptSerializer. Each method catches its own exceptions and returns a
 * serialized array with a Status error object rather than throwing. Three listing methods return
 * territory breakup pairs whose id has the form 'FromId|ToId', and
 * Offline_TerritoryStandardFareChart_Save splits exactly that form when it stores fare charts. Two
 * further methods list a market detail's business partners and record its approval.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Device.Location;
using System.Linq;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Lists the business partners of one territory market detail. After the request and
        /// session checks, it passes TerritoryMarketDetailId to TerritoryMarketBusinessPartner_Get
        /// and maps each returned row to a dictionary. The rows are wrapped as responseData in a
        /// one-element array with Status success. An empty result set counts as a failure, so the
        /// caller gets the error shape instead of an empty responseData list.
        /// </summary>
        public string Offline_TerritoryMarketDetailGet_AllBusinessPartner_Detail(string requestData)
        {
            string jsonGeneratedResult = "";
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();

            // jsonOutPut carries the success envelope, while jsonObjectList1 holds the partner
            // rows on success and receives the error object on failure, so the two paths serialize
            // different lists.
            List<Dictionary<string, object>> jsonOutPut = new List<Dictionary<string, object>>();

            Dictionary<string, object> jsonResult;
            List<Dictionary<string, object>> jsonObjectList1 = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> jsonObjectList1Summary;

                // The request JSON becomes a DataSet. Only row 0 of the first table is read for
                // parameters, so any extra rows in that table are ignored.
                DataSet dsParameter = Helper.convertJsonStringToDataSet(requestData);
                // If the converter yields no table at all, indexing Tables[0] throws and the catch
                // reports that exception's message.
                if (dsParameter.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsParameter.Tables[0];
                    // DataTable column names are matched without regard to case unless two columns
                    // differ only by case, so checking SessionID here and reading SessionId below
                    // refer to the same column. The checks run in this order, so only the first
                    // missing column is reported.
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtJson.Columns.Contains("TerritoryMarketDetailId")) { throw new Exception("TerritoryMarketDetailId Missing"); }
                    //Get Employee Details
                    string employerid = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionid = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string territorymarketdetailid = Convert.ToString(dtJson.Rows[0]["TerritoryMarketDetailId"]);

                    string[] spParameter_Name1 = { "@EmployeeId" };
                    object[] spParameter_Value1 = { employerid };
                    List<SqlParameter> spParam = new List<SqlParameter>();
                    spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name1, spParameter_Value1);
                    // The authentication procedure is expected to return one pipe-separated value.
                    // A null scalar means no employee was found and leads to the session error
                    // further down.
                    object employeeObjData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spParam.ToArray());
                    if (employeeObjData != null)
                    {
                        // Only the first two pipe-separated parts are used. A value with no '|'
                        // makes index 1 throw, and the catch reports that exception's message.
                        string[] strEmployeeDeatils = Convert.ToString(employeeObjData).Split('|');
                        string sessionCheck = Helper.Generate_N_Validate_Session(strEmployeeDeatils[0], strEmployeeDeatils[1]);
                        // The session is valid only when the token derived from those two parts
                        // equals the SessionId the client sent, compared as an exact,
                        // case-sensitive string.
                        if (sessionCheck == sessionid)
                        {
                            string[] spParameter_Name2 = { "@TerritoryMarketDetailId" };
                            // Convert.ToInt64 throws for empty or non-numeric text such as "abc",
                            // so a bad id ends as a caught FormatException message and never
                            // reaches the procedure.
                            object[] spParameter_Value2 = { Convert.ToInt64(territorymarketdetailid) };
                            spParam = new List<SqlParameter>();
                            spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name2, spParameter_Value2);
                            DataSet dstTerritoryMarketaDetailGet_AllBusinessPartner = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryMarketBusinessPartner_Get", spParam.ToArray());
                            // Both conditions are needed: if the procedure returned no table,
                            // indexing Tables[0] would throw.
                            if (dstTerritoryMarketaDetailGet_AllBusinessPartner.Tables.Count > 0 && dstTerritoryMarketaDetailGet_AllBusinessPartner.Tables[0].Rows.Count > 0)
                            {
                                // Each procedure row becomes one dictionary. Every value except
                                // AreaName goes through ToString(), so a DBNull column arrives as
                                // an empty string.
                                foreach (DataRow drTerritoryMarketDetail in dstTerritoryMarketaDetailGet_AllBusinessPartner.Tables[0].Rows)
                                {
                                    jsonResult = new Dictionary<string, object>();
                                    jsonResult.Add("BusinessPartnerId", drTerritoryMarketDetail["BusinessPartnerId"].ToString());
                                    jsonResult.Add("Code", drTerritoryMarketDetail["Code"].ToString());
                                    jsonResult.Add("FirstName", drTerritoryMarketDetail["FirstName"].ToString());
                                    jsonResult.Add("LastName", drTerritoryMarketDetail["LastName"].ToString());
                                    jsonResult.Add("BusinessName", drTerritoryMarketDetail["BusinessName"].ToString());
                                    jsonResult.Add("CustomerTypeId", drTerritoryMarketDetail["CustomerTypeId"].ToString());
                                    jsonResult.Add("CustomerTypeName", drTerritoryMarketDetail["CustomerTypeName"].ToString());
                                    jsonResult.Add("IsApproved", drTerritoryMarketDetail["IsApproved"].ToString());
                                    // AreaName falls back to StateName when AreaName holds DBNull.
                                    // Unlike the other fields, it is stored as the raw column
                                    // value rather than as a string.
                                    jsonResult.Add("AreaName", (drTerritoryMarketDetail["AreaName"] == DBNull.Value) ? drTerritoryMarketDetail["StateName"] : drTerritoryMarketDetail["AreaName"]);
                                    jsonObjectList1.Add(jsonResult);
                                }
                            }
                            else
                            {
                                // An empty partner list is reported through the catch as an error,
                                // not as success with an empty responseData.
                                throw new Exception("No Records Found.");
                            }
                            jsonObjectList1Summary = new Dictionary<string, object>();
                            jsonObjectList1Summary.Add("responseData", jsonObjectList1);
                            jsonObjectList1Summary.Add("Status", "success");
                            jsonOutPut.Add(jsonObjectList1Summary);
                            jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                            jsonGeneratedResult = jsonGeneratedResult.Replace(@"\u0026", "&");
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
                    // An empty first table throws with the whole request text as its message, so
                    // the client gets its own input back in StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Every failure above, including conversion and database exceptions, ends here and
                // is serialized with Status error and the exception message. Callers should read
                // Status before looking for responseData.
                jsonResult = new Dictionary<string, object>();
                jsonResult.Add("Status", "error");
                jsonResult.Add("StatusMsg", ex.Message.ToString());
                jsonObjectList1.Add(jsonResult);
                jsonGeneratedResult = oSerializer.Serialize(jsonObjectList1);
            }
            // This replacement runs on both the success string and the error string. On the
            // success path, the escaped ampersands were already turned back above.
            return jsonGeneratedResult.Replace("u0026", "&");
        }

        public string Offline_Territory_MarketDetail_Approved_Status(string requestData)
        {
            string jsonGeneratedResult = "";

            JavaScriptSerializer oSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> jsonOutPut = new List<Dictionary<string, object>>();
            Dictionary<string, object> jsonResult;
            try
            {
                DataSet dsParameter = Helper.convertJsonStringToDataSet(requestData);
                if (dsParameter.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsParameter.Tables[0];                    
                    if (!dtJson.Columns.Contains("TerritoryMarketDetailId")) { throw new Exception("TerritoryMarketDetailId Missing"); }
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }
                    // All five columns are required before any database call, and the first
                    // missing one ends the request with its own message.
                    if (!dtJson.Columns.Contains("TerritoryBPDetails")) { throw new Exception("Territory BusinessPartner Details Missing"); }
                    //Get Employee Details
                    string empid = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionid = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    //Get Employee Details
                    string[] spParameter_Name1 = { "@EmployeeId" };
                    object[] spParameter_Value1 = { empid };
                    List<SqlParameter> spParam = new List<SqlParameter>();
                    spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name1, spParameter_Value1);
                    object employeeObjData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spParam.ToArray());
                    if (employeeObjData != null)
                    {
                        string[] strEmployeeDeatils = Convert.ToString(employeeObjData).Split('|');
                        string sessionCheck = Helper.Generate_N_Validate_Session(strEmployeeDeatils[0], strEmployeeDeatils[1]);
                        // This uses the same session rule as the other endpoints: the caller's
                        // SessionId must equal the token generated from the employee lookup.
                        if (sessionCheck == sessionid)
                        {
                            // The authenticated caller's EmployeeId doubles as the approver id and
                            // is sent as @ApprovedParentId.
                            long approvedid = Convert.ToInt64(empid);
                            long territoryMarketdetailid = Convert.ToInt64(dtJson.Rows[0]["TerritoryMarketDetailId"]);
                            // IsApproved goes through Convert.ToInt32, so numeric text such as "1"
                            // gives 1, while non-numeric text throws and is returned as the error
                            // message.
                            int isApproved = Convert.ToInt32(dtJson.Rows[0]["IsApproved"]);
                            string TerritoryBPDetails = Convert.ToString(dtJson.Rows[0]["TerritoryBPDetails"]).Replace("{", "").Replace("}", "");
                            string[] spParameter_Name = { "@TerritoryMarketDetailId", "@IsApproved", "@ApprovedParentId" };
                            object[] spParameter_Value = { territoryMarketdetailid, isApproved, approvedid };
                            spParam = new List<SqlParameter>();
                            spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name, spParameter_Value);
                            int result = Convert.ToInt32(SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TerritoryMarket_ApprovedStatus_By_ParentEmployeeId", spParam.ToArray()));
                            // The reply is chosen by the sign of the requested detail id. For
                            // example, id 42 gives the success message, while id 0 or below gives
                            // 'Market Detail Not Approved.'
                            if (territoryMarketdetailid > 0)
                            {
                                jsonResult = new Dictionary<string, object>();
                                jsonResult.Add("Status", "success");
                                jsonResult.Add("StatusMsg", "Market Detail successfully Approved.");
                                jsonOutPut.Add(jsonResult);
                                jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                            }
                            else
                            {
                                jsonResult = new Dictionary<string, object>();
                                // This path uses Status "Error" with a capital E, while the catch
                                // uses "error". Clients comparing Status should ignore case.
                                jsonResult.Add("Status", "Error");
                                jsonResult.Add("StatusMsg", "Market Detail Not Approved.");
                                jsonOutPut.Add(jsonResult);
                                jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // A missing employee record gets a different message here than the
                        // session-mismatch branch above.
                        throw new Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // An empty first table echoes the raw request text back as StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                jsonResult = new Dictionary<string, object>();
                jsonResult.Add("Status", "error");
                jsonResult.Add("StatusMsg", ex.Message.ToString());
                jsonOutPut.Add(jsonResult);
                jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
            }
            return jsonGeneratedResult;
        }

        /// <summary>
        /// Builds every ordered pair of territory breakups returned for the caller.
        /// TerritoryBreakup_Get is called with the breakup id and the caller's EmployeeId, and the
        /// rows are crossed with themselves. Each pair is named 'From↔To' and given the id
        /// 'FromId|ToId', which is the form Offline_TerritoryStandardFareChart_Save later splits on
        /// '|'.
        /// </summary>
        public string Get_Offline_TerritoryBreakUp_Type_Fare(string requestData)
        {
            string jsonGeneratedResult = "";
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> jsonOutPut = new List<Dictionary<string, object>>();

            Dictionary<string, object> jsonResult;
            List<Dictionary<string, object>> jsonObjectList1 = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> jsonObjectList1Summary;

                DataSet dsParameter = Helper.convertJsonStringToDataSet(requestData);
                if (dsParameter.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsParameter.Tables[0];
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtJson.Columns.Contains("TerritoryBreakupId")) { throw new Exception("TerritoryBreakupId Missing"); }
                    //Get Employee Details
                    string employerid = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionid = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string territorybreakupid = Convert.ToString(dtJson.Rows[0]["TerritoryBreakupId"]);

                    string[] spParameter_Name1 = { "@EmployeeId" };
                    object[] spParameter_Value1 = { employerid };
                    List<SqlParameter> spParam = new List<SqlParameter>();
                    spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name1, spParameter_Value1);
                    object employeeObjData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spParam.ToArray());
                    if (employeeObjData != null)
                    {
                        string[] strEmployeeDeatils = Convert.ToString(employeeObjData).Split('|');
                        string sessionCheck = Helper.Generate_N_Validate_Session(strEmployeeDeatils[0], strEmployeeDeatils[1]);
                        if (sessionCheck == sessionid)
                        {
                            string[] spParameter_Name2 = { "@TerritoryBreakupId", "@EmployeeId" };
                            // Both ids must parse as 64-bit integers. The employee id string read
                            // earlier is converted again here for the procedure.
                            object[] spParameter_Value2 = { Convert.ToInt64(territorybreakupid), Convert.ToInt64(employerid) };
                            spParam = new List<SqlParameter>();
                            spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name2, spParameter_Value2);
                            DataSet dsttbu = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get", spParam.ToArray());
                            if (dsttbu.Tables.Count > 0 && dsttbu.Tables[0].Rows.Count > 0)
                            {
                                // The nested loops over the same rows produce n×n entries,
                                // including each breakup paired with itself and both directions of
                                // every pair. With rows A (id 1) and B (id 2), the list is A↔A
                                // 1|1, A↔B 1|2, B↔A 2|1 and B↔B 2|2.
                                foreach (DataRow drTerritoryBreakUp_From in dsttbu.Tables[0].Rows)
                                {
                                    foreach (DataRow drTerritoryBreakUp_To in dsttbu.Tables[0].Rows)
                                    {
                                        jsonResult = new Dictionary<string, object>();
                                        jsonResult.Add("TerritoryBreakupName", drTerritoryBreakUp_From["TerritoryBreakupName"].ToString() + "↔" + drTerritoryBreakUp_To["TerritoryBreakupName"].ToString());
                                        jsonResult.Add("TerritoryBreakupId", drTerritoryBreakUp_From["TerritoryBreakupId"].ToString() + "|" + drTerritoryBreakUp_To["TerritoryBreakupId"].ToString());
                                        jsonObjectList1.Add(jsonResult);
                                    }
                                }
                            }
                            else
                            {
                                // No breakup rows means an error reply through the catch, never an
                                // empty success list.
                                throw new Exception("No Records Found.");
                            }
                            jsonObjectList1Summary = new Dictionary<string, object>();
                            jsonObjectList1Summary.Add("responseData", jsonObjectList1);
                            jsonObjectList1Summary.Add("Status", "success");
                            jsonOutPut.Add(jsonObjectList1Summary);
                            jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                            jsonGeneratedResult = jsonGeneratedResult.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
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
                jsonResult = new Dictionary<string, object>();
                jsonResult.Add("Status", "error");
                jsonResult.Add("StatusMsg", ex.Message.ToString());
                jsonObjectList1.Add(jsonResult);
                jsonGeneratedResult = oSerializer.Serialize(jsonObjectList1);
            }
            return jsonGeneratedResult.Replace("u0026", "&");
        }

        /// <summary>
        /// Pairs breakups the same way as Get_Offline_TerritoryBreakUp_Type_Fare. Each from/to pair
        /// is passed with the caller's EmployeeId to doesTerritoryBreakUpRouteExists_4_Filter and
        /// kept only when that call returns false. If every pair is filtered out, the method
        /// answers directly with an error object instead of throwing.
        /// </summary>
        public string Get_Offline_TerritoryBreakUp_Type_Fare_New(string requestData)
        {
            string jsonGeneratedResult = "";
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> jsonOutPut = new List<Dictionary<string, object>>();

            Dictionary<string, object> jsonResult;
            List<Dictionary<string, object>> jsonObjectList1 = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> jsonObjectList1Summary;

                DataSet dsParameter = Helper.convertJsonStringToDataSet(requestData);
                if (dsParameter.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsParameter.Tables[0];
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtJson.Columns.Contains("TerritoryBreakupId")) { throw new Exception("TerritoryBreakupId Missing"); }
                    //Get Employee Details
                    string employerid = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionid = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string territorybreakupid = Convert.ToString(dtJson.Rows[0]["TerritoryBreakupId"]);

                    string[] spParameter_Name1 = { "@EmployeeId" };
                    object[] spParameter_Value1 = { employerid };
                    List<SqlParameter> spParam = new List<SqlParameter>();
                    spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name1, spParameter_Value1);
                    object employeeObjData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spParam.ToArray());
                    if (employeeObjData != null)
                    {
                        string[] strEmployeeDeatils = Convert.ToString(employeeObjData).Split('|');
                        string sessionCheck = Helper.Generate_N_Validate_Session(strEmployeeDeatils[0], strEmployeeDeatils[1]);
                        if (sessionCheck == sessionid)
                        {
                            string[] spParameter_Name2 = { "@TerritoryBreakupId", "@EmployeeId" };
                            object[] spParameter_Value2 = { Convert.ToInt64(territorybreakupid), Convert.ToInt64(employerid) };
                            spParam = new List<SqlParameter>();
                            spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name2, spParameter_Value2);
                            DataSet dsttbu = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get", spParam.ToArray());
                            if (dsttbu.Tables.Count > 0 && dsttbu.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow drTerritoryBreakUp_From in dsttbu.Tables[0].Rows)
                                {
                                    foreach (DataRow drTerritoryBreakUp_To in dsttbu.Tables[0].Rows)
                                    {
                                        jsonResult = new Dictionary<string, object>();
                                        // The filter is called once per pair, so n breakup rows
                                        // mean n×n calls; for example, 10 rows give 100 checks.
                                        // The ids passed come straight from the rows, not from the
                                        // joined string built below.
                                        if (!doesTerritoryBreakUpRouteExists_4_Filter(Convert.ToInt64(employerid), Convert.ToInt64(drTerritoryBreakUp_From["TerritoryBreakupId"]), Convert.ToInt64(drTerritoryBreakUp_To["TerritoryBreakupId"])))
                                        {
                                            jsonResult.Add("TerritoryBreakupName", drTerritoryBreakUp_From["TerritoryBreakupName"].ToString() + "↔" + drTerritoryBreakUp_To["TerritoryBreakupName"].ToString());
                                            jsonResult.Add("TerritoryBreakupId", drTerritoryBreakUp_From["TerritoryBreakupId"].ToString() + "|" + drTerritoryBreakUp_To["TerritoryBreakupId"].ToString());
                                            jsonObjectList1.Add(jsonResult);
                                        }
                                    }
                                }
                                // Breakups can exist and still have every pair filtered out; this
                                // check tells that case apart from a non-empty list.
                                if (jsonObjectList1.Count > 0)
                                {
                                    jsonObjectList1Summary = new Dictionary<string, object>();
                                    jsonObjectList1Summary.Add("responseData", jsonObjectList1);
                                    jsonObjectList1Summary.Add("Status", "success");
                                    jsonOutPut.Add(jsonObjectList1Summary);
                                    jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                                    jsonGeneratedResult = jsonGeneratedResult.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                                else
                                {
                                    // This error object is built directly rather than thrown, so
                                    // it skips the catch. Its StatusMsg text differs from the
                                    // message thrown when no breakups come back at all, which
                                    // matters to clients matching on that text.
                                    jsonObjectList1Summary = new Dictionary<string, object>();
                                    jsonObjectList1Summary.Add("Status", "error");
                                    jsonObjectList1Summary.Add("StatusMsg", "No Recored Found.");
                                    jsonOutPut.Add(jsonObjectList1Summary);
                                    jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                                    jsonGeneratedResult = jsonGeneratedResult.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }

                            }
                            else
                            {
                                // This is reached only when the procedure returns no breakup rows
                                // at all.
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
                jsonResult = new Dictionary<string, object>();
                jsonResult.Add("Status", "error");
                jsonResult.Add("StatusMsg", ex.Message.ToString());
                jsonObjectList1.Add(jsonResult);
                jsonGeneratedResult = oSerializer.Serialize(jsonObjectList1);
            }
            return jsonGeneratedResult.Replace("u0026", "&");
        }

        /// <summary>
        /// Lists breakup pairs for a parent reviewing another employee's territory. Breakups are
        /// fetched for BMEmployeeId, while the per-pair check against
        /// tblTerritory_StandardFare_Duplicate uses the caller's EmployeeId. A pair is listed only
        /// when that count is 0. As in the _New variant, an empty list after filtering is answered
        /// with an error object.
        /// </summary>
        public string Get_Offline_TerritoryBreakUp_Type_Fare_4_Parents(string requestData)
        {
            string jsonGeneratedResult = "";
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> jsonOutPut = new List<Dictionary<string, object>>();

            Dictionary<string, object> jsonResult;
            List<Dictionary<string, object>> jsonObjectList1 = new List<Dictionary<string, object>>();

            try
            {
                Dictionary<string, object> jsonObjectList1Summary;

                DataSet dsParameter = Helper.convertJsonStringToDataSet(requestData);
                if (dsParameter.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsParameter.Tables[0];
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    // BMEmployeeId is required in addition to EmployeeId, but only the caller's
                    // EmployeeId is checked against the session.
                    if (!dtJson.Columns.Contains("BMEmployeeId")) { throw new Exception("BMEmployeeId Missing"); }
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtJson.Columns.Contains("TerritoryBreakupId")) { throw new Exception("TerritoryBreakupId Missing"); }
                    //Get Employee Details
                    string employerid = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionid = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string territorybreakupid = Convert.ToString(dtJson.Rows[0]["TerritoryBreakupId"]);

                    string bmEmployeeId = Convert.ToString(dtJson.Rows[0]["BMEmployeeId"]);


                    string[] spParameter_Name1 = { "@EmployeeId" };
                    object[] spParameter_Value1 = { employerid };
                    List<SqlParameter> spParam = new List<SqlParameter>();
                    spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name1, spParameter_Value1);
                    object employeeObjData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spParam.ToArray());
                    if (employeeObjData != null)
                    {
                        string[] strEmployeeDeatils = Convert.ToString(employeeObjData).Split('|');
                        string sessionCheck = Helper.Generate_N_Validate_Session(strEmployeeDeatils[0], strEmployeeDeatils[1]);
                        if (sessionCheck == sessionid)
                        {
                            string[] spParameter_Name2 = { "@TerritoryBreakupId", "@EmployeeId" };
                            // The breakup list here belongs to BMEmployeeId, not to the session
                            // employee. For example, caller 5 sending BMEmployeeId 9 receives
                            // employee 9's breakups.
                            object[] spParameter_Value2 = { Convert.ToInt64(territorybreakupid), Convert.ToInt64(bmEmployeeId) };
                            spParam = new List<SqlParameter>();
                            spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name2, spParameter_Value2);
                            DataSet dsttbu = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get", spParam.ToArray());
                            if (dsttbu.Tables.Count > 0 && dsttbu.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow drTerritoryBreakUp_From in dsttbu.Tables[0].Rows)
                                {
                                    foreach (DataRow drTerritoryBreakUp_To in dsttbu.Tables[0].Rows)
                                    {
                                        jsonResult = new Dictionary<string, object>();
                                        // This runs one query per pair, passing the caller's id
                                        // and the two breakup ids as text. A null scalar converts
                                        // to 0 and keeps the pair, while any nonzero count leaves
                                        // the pair out.
                                        int standardFareChartCnt = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, "tblTerritory_StandardFare_Duplicate", new object[] { Convert.ToInt64(employerid), drTerritoryBreakUp_From["TerritoryBreakupId"].ToString(), drTerritoryBreakUp_To["TerritoryBreakupId"].ToString() }));
                                        if (standardFareChartCnt == 0)
                                        {
                                            jsonResult.Add("TerritoryBreakupName", drTerritoryBreakUp_From["TerritoryBreakupName"].ToString() + "↔" + drTerritoryBreakUp_To["TerritoryBreakupName"].ToString());
                                            jsonResult.Add("TerritoryBreakupId", drTerritoryBreakUp_From["TerritoryBreakupId"].ToString() + "|" + drTerritoryBreakUp_To["TerritoryBreakupId"].ToString());
                                            jsonObjectList1.Add(jsonResult);
                                        }
                                    }
                                }
                                if (jsonObjectList1.Count > 0)
                                {
                                    jsonObjectList1Summary = new Dictionary<string, object>();
                                    jsonObjectList1Summary.Add("responseData", jsonObjectList1);
                                    jsonObjectList1Summary.Add("Status", "success");
                                    jsonOutPut.Add(jsonObjectList1Summary);
                                    jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                                    jsonGeneratedResult = jsonGeneratedResult.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                                else
                                {
                                    jsonObjectList1Summary = new Dictionary<string, object>();
                                    jsonObjectList1Summary.Add("Status", "error");
                                    jsonObjectList1Summary.Add("StatusMsg", "No Recored Found.");
                                    jsonOutPut.Add(jsonObjectList1Summary);
                                    jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                                    jsonGeneratedResult = jsonGeneratedResult.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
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
                jsonResult = new Dictionary<string, object>();
                jsonResult.Add("Status", "error");
                jsonResult.Add("StatusMsg", ex.Message.ToString());
                jsonObjectList1.Add(jsonResult);
                jsonGeneratedResult = oSerializer.Serialize(jsonObjectList1);
            }
            return jsonGeneratedResult.Replace("u0026", "&");
        }

        /// <summary>
        /// Saves standard fare chart rows from the request's SFCDetails table. Each row's
        /// TerritoryBreakupId is the 'FromId|ToId' string produced by the breakup listing methods.
        /// Rows with StandardFareChartId 0 are first checked with
        /// Territory_Standard_Fare_CheckDuplicate_v2. Each row then goes to
        /// Territory_standard_Fare_Chart_Save, and a notification is sent to the employee's
        /// reporting parent. Rows are handled one at a time, and a failing row stops the loop.
        /// </summary>
        public string Offline_TerritoryStandardFareChart_Save(string requestData)
        {
            string jsonGeneratedResult = "";
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> jsonOutPut = new List<Dictionary<string, object>>();
            Dictionary<string, object> jsonResult;
            try
            {
                DataSet dsParameter = Helper.convertJsonStringToDataSet(requestData);
                if (dsParameter.Tables[0].Rows.Count > 0)
                {
                    DataTable dtJson = dsParameter.Tables[0];
                    // The detail rows come from a separate table named SFCDetails. If the request
                    // has no such table, this is null, the column check below throws, and the
                    // catch reports the failure.
                    DataTable dtSFCDetails = dsParameter.Tables["SFCDetails"];
                    if (!dtJson.Columns.Contains("DeviceID")) { throw new Exception("DeviceID Missing"); }
                    if (!dtJson.Columns.Contains("EmployeeId")) { throw new Exception("EmployeeId Missing"); }
                    if (!dtJson.Columns.Contains("SessionID")) { throw new Exception("SessionId Missing"); }
                    if (!dtJson.Columns.Contains("IsActualFare")) { throw new Exception("IsActualFare Missing"); }
                    if (!dtJson.Columns.Contains("IsApproved")) { throw new Exception("IsApproved Missing"); }
                    // Detail columns are checked once on the table before any row is processed, so
                    // a missing column rejects the whole batch.
                    if (!dtSFCDetails.Columns.Contains("StandardFareChartId")) { throw new Exception("StandardFareChartId Missing"); }
                    if (!dtSFCDetails.Columns.Contains("TerritoryBreakupId")) { throw new Exception("TerritoryBreakupId Missing"); }
                    if (!dtSFCDetails.Columns.Contains("TerritoryBreakupName")) { throw new Exception("TerritoryBreakupName Missing"); }
                    if (!dtSFCDetails.Columns.Contains("ModeOfTravel")) { throw new Exception("ModeOfTravel Missing"); }
                    if (!dtSFCDetails.Columns.Contains("DistanceInKM")) { throw new Exception("DistanceInKM Missing"); }
                    if (!dtSFCDetails.Columns.Contains("Fare")) { throw new Exception("Fare Missing"); }
                    if (!dtSFCDetails.Columns.Contains("TravelTypeId")) { throw new Exception("TravelTypeId Missing"); }
                    //Get Employee Details
                    string empid = Convert.ToString(dtJson.Rows[0]["EmployeeId"]);
                    string sessionid = Convert.ToString(dtJson.Rows[0]["SessionId"]);
                    string[] spParameter_Name1 = { "@EmployeeId" };
                    object[] spParameter_Value1 = { empid };
                    List<SqlParameter> spParam = new List<SqlParameter>();
                    spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name1, spParameter_Value1);
                    object employeeObjData = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spParam.ToArray());
                    if (employeeObjData != null)
                    {
                        string[] strEmployeeDeatils = Convert.ToString(employeeObjData).Split('|');
                        string sessionCheck = Helper.Generate_N_Validate_Session(strEmployeeDeatils[0], strEmployeeDeatils[1]);
                        if (sessionCheck == sessionid)
                        {
                            // IsApproved and IsActualFare are read once from the header row and
                            // applied to every detail row. IsActualFare is passed to the procedure
                            // as text.
                            int isApproved = Convert.ToInt32(dtJson.Rows[0]["IsApproved"]);
                            string isActualFare = Convert.ToString(dtJson.Rows[0]["IsActualFare"]);

                            if (dtSFCDetails.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtSFCDetails.Rows)
                                {
                                    long standardfarechartid = Convert.ToInt64(dr["StandardFareChartId"]);
                                    // The breakup id must have the form 'From|To'; for example,
                                    // '12|15' gives from 12 and to 15. Text without a '|' throws
                                    // on index 1 and ends the batch at this row.
                                    string[] territorybreakupid = Convert.ToString(dr["TerritoryBreakupId"]).Split('|');
                                    long tBUFrom = Convert.ToInt64(territorybreakupid[0]);
                                    long tBUTo = Convert.ToInt64(territorybreakupid[1]);
                                    long employeeid = Convert.ToInt64(empid);
                                    string modeoftravel = Convert.ToString(dr["ModeOfTravel"]);
                                    decimal distanceinKM = Convert.ToDecimal(dr["DistanceInKM"]);
                                    decimal fare = Convert.ToDecimal(dr["Fare"]);
                                    // An empty or DBNull TravelTypeId becomes 0. Any other value
                                    // goes through Convert.ToInt16, so it must fit in a short (at
                                    // most 32767) or the batch ends with an overflow message.
                                    int traveltypeid = (!string.IsNullOrEmpty(Convert.ToString(dr["TravelTypeId"]))) ? Convert.ToInt16(dr["TravelTypeId"]) : 0;
                                    // Only rows with id 0 are checked for an existing chart on the
                                    // same employee and route. A nonzero id yields a count of 0,
                                    // so such rows always reach the save procedure. For example,
                                    // id 0 with a count of 1 throws 'already exists', while id 7
                                    // goes straight to save.
                                    int standardFareChartCnt = (standardfarechartid == 0) ? Territory_Standard_Fare_CheckDuplicate_v2(employeeid, tBUFrom, tBUTo) : 0;
                                    if (!(standardFareChartCnt > 0))
                                    {
                                        string[] spParameter_Name = { "@StandardFareChartId", "@TerritoryBreakUpId_From", "@TerritoryBreakUpId_To", "@EmployeeId", "@ModeOfTravel", "@DistanceInKM", "@Fare", "@IsActualFare", "@IsApproved", "@TravelTypeId" };
                                        object[] spParameter_Value = { standardfarechartid, tBUFrom, tBUTo, employeeid, modeoftravel, distanceinKM, fare, isActualFare, isApproved, traveltypeid };
                                        spParam = new List<SqlParameter>();
                                        spParam = SqlHelper.Set_SQL_Parameters(spParameter_Name, spParameter_Value);
                                        standardfarechartid = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Territory_standard_Fare_Chart_Save", spParam.ToArray()));

                                        // The parent lookup and notification happen once per saved
                                        // row, so a batch of three rows sends three notifications.
                                        long reporting_to_emp_Id = Helper.getParentEmployeeId(employeeid, connString);
                                        Add_Notification_Details(employeeid, "Standard Fare Chart Created", "has Created Standard Fare Chart.", reporting_to_emp_Id);
                                    }
                                    else
                                    {
                                        // Throwing here abandons the remaining rows. Rows earlier
                                        // in the list have already been saved and notified, yet
                                        // the reply shows only the error.
                                        throw new Exception("Territory Standard Fare Chart Detail already exists");
                                    }
                                }
                                jsonResult = new Dictionary<string, object>();
                                jsonResult.Add("Status", "success");
                                jsonResult.Add("StatusMsg", "Territory Standard Fare Chart Detail successfully created");
                                jsonOutPut.Add(jsonResult);
                                jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
                            }
                            else
                            {
                                // An SFCDetails table with no rows does not raise an exception. It
                                // returns Status "Error" (capital E) with a 'Not Created' message.
                                jsonResult = new Dictionary<string, object>();
                                jsonResult.Add("Status", "Error");
                                jsonResult.Add("StatusMsg", "Territory Standard Fare Chart Detail Not Created.");
                                jsonOutPut.Add(jsonResult);
                                jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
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
                    // An empty first table echoes the raw request text back as StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // The catch uses the same one-element array shape as the success reply, so every
                // reply from this method is an array holding one Status/StatusMsg object.
                jsonResult = new Dictionary<string, object>();
                jsonResult.Add("Status", "error");
                jsonResult.Add("StatusMsg", ex.Message.ToString());
                jsonOutPut.Add(jsonResult);
                jsonGeneratedResult = oSerializer.Serialize(jsonOutPut);
            }
            return jsonGeneratedResult;
        }
    }
}
