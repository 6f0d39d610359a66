/*
 * Serves four request handlers of the Service1 partial class that look up tour-plan candidates,
 * business managers and area names for an employee. Each handler turns the JSON request into a
 * DataSet and checks that its first table has the required columns. It reads its values from the
 * first row, then loads a stored login value for EmployeeId and goes on only if
 * Helper.Generate_N_Validate_Session, given the first two '|'-separated parts of that value,
 * returns the SessionId that was sent. A stored procedure chosen from the request values then
 * runs, and its rows are mapped into dictionaries and serialized as a one-element array holding
 * responseData and Status "success". Every failure, including failed checks and empty results, is
 * thrown inside the try and caught in the same method, which returns a JSON array ending in an
 * entry with Status "error" and the message. All working state is local to each call; the handlers
 * share only connString and the helper classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Data;
using System.Web.Script.Serialization;
using Newtonsoft;
using Newtonsoft.Json;
using System.Net.Mail;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region Fetch TourPlan
        
        /// <summary>
        /// Returns the business partners or stockists that can be put on a tour plan for the given
        /// BM employees, choosing the query from TourPlanType and CustomerTypeId. When TourPlanDate
        /// is filled, it also returns the entries each listed BM employee has already saved for
        /// that date. On success the JSON carries responseData, an optional BusinessParterSavedList
        /// and Status; on any failure it carries an error entry instead.
        /// </summary>
        public string TourPlan_Search_BusinessPartner_4_RMZM(string requestData)
        {
            // Holds the serialized result; it stays empty until either the success path or the
            // catch block fills it.
            string strDataSetToJSON = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // rows becomes the outer array of the success response and never holds more than one
            // entry.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;

            // objRowList collects the mapped search rows on success and also receives the error
            // entry in the catch block, so rows gathered before a failure are serialized together
            // with the error.
            List<Dictionary<string, object>> objRowList = new List<Dictionary<string, object>>();
            Dictionary<string, object> Dict;

            // objRowListTBP gathers tour-plan entries already saved for TourPlanDate, kept apart
            // from the search results so they can be returned under their own key.
            List<Dictionary<string, object>> objRowListTBP = new List<Dictionary<string, object>>();
            Dictionary<string, object> DictTBP;

            try
            {
                // Only the first table and its first row are read; an input that yields no tables
                // makes Tables[0] throw, which the catch reports as an error.
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                // With an empty first table the raw request text itself becomes the error message
                // (see the else branch at the end).
                if ((ds.Tables[0].Rows.Count > 0))
                {
                    DataTable dtRowCustInfo = ds.Tables[0];

                    // Each of these columns must exist even when its value is blank; presence is
                    // checked here, and blank values are handled where each value is read.
                    if (!dtRowCustInfo.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dtRowCustInfo.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dtRowCustInfo.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dtRowCustInfo.Columns.Contains("CustomerTypeId"))
                        throw new Exception("CustomerTypeId Missing");

                    if (!dtRowCustInfo.Columns.Contains("DayOfWeek"))
                        throw new Exception("DayOfWeek Missing");

                    if (!dtRowCustInfo.Columns.Contains("TourPlanType"))
                        throw new Exception("TourPlanType Missing");

                    // TerritoryMarketDetailId and BMEmployeeIds must be sent even for tour plan
                    // types that do not use them, with 0 as the neutral value the messages ask
                    // for.
                    if (!dtRowCustInfo.Columns.Contains("TerritoryMarketDetailId"))
                        throw new Exception("TerritoryMarketDetailId Missing. Pass 0 if not applicable");

                    if (!dtRowCustInfo.Columns.Contains("BMEmployeeIds"))
                        throw new Exception("BMEmployeeIds Missing. Pass 0 if not applicable");

                    if (!dtRowCustInfo.Columns.Contains("TourPlanDate"))
                        throw new Exception("TourPlanDate Missing");

                    // AreaName is optional and feeds only the TourPlanType 3 query.
                    string strAreaName = dtRowCustInfo.Columns.Contains("AreaName") ? Convert.ToString(dtRowCustInfo.Rows[0]["AreaName"]) : "";
                    // A comma list such as North,O'Hare becomes 'North','O''Hare': each item is
                    // wrapped in single quotes and any quote inside it is doubled, so the whole
                    // list can be passed on as one quoted text value.
                    strAreaName = string.IsNullOrEmpty(strAreaName) ? "" :  string.Join(",", strAreaName.Split(',').Select(x => string.Format("'{0}'", x.Replace("'", "''"))).ToList());
                    string strEmployeeId = Convert.ToString(dtRowCustInfo.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dtRowCustInfo.Rows[0]["SessionId"]);
                    // A blank CustomerTypeId means 0; a non-numeric value or one above 32767 makes
                    // Convert.ToInt16 throw, and the call returns an error.
                    int strCustomerTypeId = Convert.ToString(dtRowCustInfo.Rows[0]["CustomerTypeId"]) == "" ? 0 : Convert.ToInt16(dtRowCustInfo.Rows[0]["CustomerTypeId"]);
                    string strBestDaytoVisit = Convert.ToString(dtRowCustInfo.Rows[0]["DayOfWeek"]);
                    // Kept as text; an empty value skips the saved-plan lookup further down.
                    string strTourPlanDate = Convert.ToString(dtRowCustInfo.Rows[0]["TourPlanDate"]);
                    // A blank TourPlanType means 0, which selects the plain search branches; the
                    // same Int16 limits apply as for CustomerTypeId.
                    int strTourPlanType = !string.IsNullOrEmpty(Convert.ToString(dtRowCustInfo.Rows[0]["TourPlanType"])) ? Convert.ToInt16(dtRowCustInfo.Rows[0]["TourPlanType"]) : 0;
                    // A blank value becomes 0. This only matters for TourPlanType 2, where 0 is
                    // rejected.
                    long strTerritoryMarketDetailId = string.IsNullOrEmpty(Convert.ToString(dtRowCustInfo.Rows[0]["TerritoryMarketDetailId"])) ? 0 : Convert.ToInt64(dtRowCustInfo.Rows[0]["TerritoryMarketDetailId"]);
                    // A blank value becomes "0", so the saved-plan loop later still runs once, for
                    // employee id 0.
                    string strBMEmployeeIds = string.IsNullOrEmpty(Convert.ToString(dtRowCustInfo.Rows[0]["BMEmployeeIds"])) ? "0" : Convert.ToString(dtRowCustInfo.Rows[0]["BMEmployeeIds"]);

                    // Session check: fetch the stored login value for EmployeeId before anything
                    // else is queried.
                    string[] ObjParam = { "@EmployeeId" };
                    object[] ObjValue = { strEmployeeId };
                    List<SqlParameter> objsqlparam = new List<SqlParameter>();
                    objsqlparam = SqlHelper.Set_SQL_Parameters(ObjParam, ObjValue);
                    // A null result, meaning no login row matched, leads to the 'Invalid SessionId
                    // or EmployeeId.' error.
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", objsqlparam.ToArray());

                    if (value != null)
                    {
                        // The scalar is split on '|' and its first two parts go to
                        // Helper.Generate_N_Validate_Session. A value with no '|' makes values[1]
                        // throw, and the catch reports that as an error.
                        string[] values = Convert.ToString(value).Split('|');
                        string strSessionIdValidation = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        // Ordinal string comparison: the SessionId sent must match the generated
                        // value exactly, including case.
                        if (strSessionIdValidation == strSessionId)
                        {
                         // lst keeps the raw ids for the per-employee tour-plan lookups, so it
                         // must be taken before the next line quotes the list. For 12,15, lst is
                         // [12, 15] while strBMEmployeeIds becomes '12','15'.
                         string[]    lst = strBMEmployeeIds.Split(',');
                            strBMEmployeeIds = string.Join(",", strBMEmployeeIds.Split(',').Select(x => string.Format("'{0}'", x.Replace("'", "''"))).ToList());

                            // Starts empty so that a TourPlanType with no branch below, for
                            // example 1, leaves no tables and ends in 'No Records Found.'
                            DataSet objds = new DataSet();

                            // CustomerTypeId 2 with TourPlanType 0 lists stockists. This test must
                            // come first, because the next branch also matches TourPlanType 0.
                            if (strCustomerTypeId == 2 && strTourPlanType == 0)
                            {
                                 // The quoted id list is the only parameter value passed.
                                 objds = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App_by_RMZM", strBMEmployeeIds);
                            }
                            else if (strTourPlanType == 0)
                            {
                                // In this branch AreaName is always sent as an empty string,
                                // whatever the request held.
                                string[] objParams = { "@EmployeeId", "@CustomerType", "@BestDaytoVisit", "@AreaName" };
                                object[] objValues = {
                                                          strBMEmployeeIds
                                                        , strCustomerTypeId
                                                        , strBestDaytoVisit
                                                        , ""
                                                     };

                                List<SqlParameter> objsqlparams = new List<SqlParameter>();
                                objsqlparams = SqlHelper.Set_SQL_Parameters(objParams, objValues);
                                    // Passes the quoted BM id list as @EmployeeId together with
                                    // the customer type and day.
                                    objds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Search_BusinessPartner_4_RMZM", objsqlparams.ToArray());
                                
                            }
                            else if (strTourPlanType == 2)
                            {
                                // A patch/beat id is required here; 0 or a negative id is rejected
                                // before any query runs.
                                if (strTerritoryMarketDetailId > 0)
                                {
                                    objds = SqlHelper.ExecuteDataset(connString, "TerritoryMarketBusinessPartner_Get", strTerritoryMarketDetailId);
                                }
                                else
                                {
                                    throw new Exception("Invalid Patch/Beat. Please select appropriate Patch/Beat");
                                }
                            }
                            else if (strTourPlanType == 3)
                            {
                                // Passes both the quoted BM id list and the quoted area list built
                                // from AreaName; with no AreaName in the request the area list is
                                // an empty string.
                                objds = SqlHelper.ExecuteDataset(connString, "TourPlan_Search_BusinessPartner_By_Area_By_Parent", strBMEmployeeIds, strAreaName);
                            }

                           
                            // The mapping below repeats the branch tests so that each result set
                            // is read with the column names its own procedure returns.
                            if (objds.Tables.Count > 0 && objds.Tables[0].Rows.Count > 0)
                            {
                                if (strCustomerTypeId == 2 && strTourPlanType == 0)
                                {
                                    // Stockist columns are renamed to the partner shape, with
                                    // StockistId as BusinessPartnerId and StockistCode as
                                    // BusinessName, and CustomerTypeId is fixed to "2", so the
                                    // client gets one row shape for both kinds.
                                    foreach (DataRow dr in objds.Tables[0].Rows)
                                    {
                                        Dict = new Dictionary<string, object>();
                                        Dict.Add("BusinessPartnerId", dr["StockistId"]);
                                        Dict.Add("FirstName", dr["StockistName"]);
                                        Dict.Add("LastName", "");
                                        Dict.Add("CustomerTypeId", "2");
                                        Dict.Add("BusinessName", dr["StockistCode"]);
                                        // AreaName falls back to StateName when it is null, and
                                        // StateName is read only in that case. A null BMId is sent
                                        // as "0"; the partner mappings below follow the same two
                                        // rules.
                                        Dict.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                        Dict.Add("EmployeeId", dr["BMId"] == DBNull.Value ? "0" : dr["BMId"]);
                                        objRowList.Add(Dict);
                                    }
                                }
                                else if (strTourPlanType == 0)
                                {
                                    // Partner rows are copied field by field, giving the same keys
                                    // as the stockist rows.
                                    foreach (DataRow dr in objds.Tables[0].Rows)
                                    {
                                        Dict = new Dictionary<string, object>();
                                        Dict.Add("BusinessPartnerId", dr["BusinessPartnerId"]);
                                        Dict.Add("FirstName", dr["FirstName"]);
                                        Dict.Add("LastName", dr["LastName"]);
                                        Dict.Add("BusinessName", dr["BusinessName"]);
                                        Dict.Add("CustomerTypeId", dr["CustomerTypeId"]);
                                        Dict.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                        Dict.Add("EmployeeId", dr["BMId"] == DBNull.Value ? "0" : dr["BMId"]);
                                        objRowList.Add(Dict);
                                    }
                                }
                                else if (strTourPlanType == 2)
                                {
                                    // Sorts by BusinessName through the default view; ToTable
                                    // copies the rows in that order, and the loop follows it.
                                    objds.Tables[0].DefaultView.Sort = "BusinessName ASC";
                                    DataTable objdt = objds.Tables[0].DefaultView.ToTable();

                                    foreach (DataRow dr in objdt.Rows)
                                    {
                                        // Only rows with IsApproved equal to 1 are returned, and a
                                        // null IsApproved makes Convert.ToInt16 throw. If no row
                                        // is approved the list stays empty and the call ends with
                                        // 'No Record Found.'
                                        if (Convert.ToInt16(dr["IsApproved"]) == 1)
                                        {
                                            Dict = new Dictionary<string, object>();
                                            Dict.Add("BusinessPartnerId", dr["BusinessPartnerId"]);
                                            Dict.Add("FirstName", dr["FirstName"]);
                                            Dict.Add("LastName", dr["LastName"]);
                                            Dict.Add("BusinessName", dr["BusinessName"]);
                                            Dict.Add("CustomerTypeId", dr["CustomerTypeId"]);
                                            Dict.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                            Dict.Add("EmployeeId", dr["BMId"] == DBNull.Value ? "0" : dr["BMId"]);
                                            objRowList.Add(Dict);

                                        }
                                    }
                                    

                                    
                                }
                                else if (strTourPlanType == 3)
                                {
                                    // Area search rows use the same field mapping as the
                                    // TourPlanType 0 partner search.
                                    foreach (DataRow dr in objds.Tables[0].Rows)
                                    {
                                        Dict = new Dictionary<string, object>();
                                        Dict.Add("BusinessPartnerId", dr["BusinessPartnerId"]);
                                        Dict.Add("FirstName", dr["FirstName"]);
                                        Dict.Add("LastName", dr["LastName"]);
                                        Dict.Add("BusinessName", dr["BusinessName"]);
                                        Dict.Add("CustomerTypeId", dr["CustomerTypeId"]);
                                        Dict.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                        Dict.Add("EmployeeId", dr["BMId"] == DBNull.Value ? "0" : dr["BMId"]);
                                        objRowList.Add(Dict);
                                    }
                                }

                                // Saved entries are looked up only when a TourPlanDate was sent
                                // and the search itself returned rows.
                                if (strTourPlanDate.Length > 0)
                                {
                                    // The date must be in dd/MM/yyyy form. Any other layout throws
                                    // FormatException, and the whole call returns an error with no
                                    // search results.
                                    DateTime DtTourPlanDate = DateTime.ParseExact(strTourPlanDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                                    // One lookup per raw BM id, in the order given. Each id must
                                    // parse as Int64 or the call fails at that point.
                                    for (var l = 0; l < lst.Length; l++)
                                    {
                                        // Gets that employee's tour plan id for the date. A null
                                        // result or a value not above 0 means nothing is saved,
                                        // and that employee is skipped.
                                        object objIsTourPlanValue = SqlHelper.ExecuteScalar(connString, "TourPlan_Get_TourPlanId_By_TourPlanDate", Convert.ToInt64(lst[l]), DtTourPlanDate);

                                        if (objIsTourPlanValue != null)
                                        {
                                            if (Convert.ToInt64(objIsTourPlanValue) > 0)
                                            {
                                                // Loads the saved detail rows of that tour plan for
                                                // the same employee.
                                                DataSet objDataSet = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_by_TourPlanId_4_APP_4_Edit_BM", Convert.ToInt64(objIsTourPlanValue), Convert.ToInt64(lst[l]));

                                                if (objDataSet.Tables.Count > 0 && objDataSet.Tables[0].Rows.Count > 0)
                                                {
                                                    foreach (DataRow dr in objDataSet.Tables[0].Rows)
                                                    {
                                                        DictTBP = new Dictionary<string, object>();
                                                        // Unlike the search mapping, null fields become
                                                        // empty strings here. Each entry is tagged with its
                                                        // TourPlanId as text, its TourPlanDetailId and the
                                                        // BM id it came from, so the client can match saved
                                                        // entries to employees.
                                                        DictTBP.Add("BusinessPartnerId", dr["BusinessPartnerId"] == DBNull.Value ? "" : dr["BusinessPartnerId"]);
                                                        DictTBP.Add("FirstName", dr["FirstName"] == DBNull.Value ? "" : dr["FirstName"]);
                                                        DictTBP.Add("LastName", dr["LastName"] == DBNull.Value ? "" : dr["LastName"]);
                                                        DictTBP.Add("BusinessName", dr["BusinessName"] == DBNull.Value ? "" : dr["BusinessName"]);
                                                        DictTBP.Add("CustomerTypeId", dr["CustomerTypeId"] == DBNull.Value ? "" : dr["CustomerTypeId"]);
                                                        DictTBP.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                                        DictTBP.Add("TourPlanId", objIsTourPlanValue.ToString());
                                                        DictTBP.Add("TourPlanDetailId", dr["TourPlanDetailId"]);
                                                        DictTBP.Add("EmployeeId", Convert.ToString(lst[l]));
                                                        objRowListTBP.Add(DictTBP);
                                                    }

                                                   
                                                }

                                            }
                                        }
                                    }

                                   
                                }

                                // An empty partner list is an error even when saved entries were
                                // found, which happens when TourPlanType 2 filters out every row.
                                if (objRowList.Count > 0)
                                {
                                    row = new Dictionary<string, object>();
                                    row.Add("responseData", objRowList);
                                    // The saved-list key is added only when it has entries, so
                                    // callers must treat it as optional.
                                    if (objRowListTBP.Count > 0)
                                        row.Add("BusinessParterSavedList", objRowListTBP);
                                    row.Add("Status", "success");
                                    rows.Add(row);
                                }
                                else
                                {
                                    // Two empty cases give different messages: 'No Record Found.'
                                    // here means rows came back but none survived the mapping,
                                    // while 'No Records Found.' below means the procedure returned
                                    // nothing.
                                    throw new Exception("No Record Found.");
                                }

                                strDataSetToJSON = serializer.Serialize(rows);
                                strDataSetToJSON = strDataSetToJSON.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }

                            
                        }
                        else
                        {
                            // A session mismatch and an unknown employee produce different
                            // messages.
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
                    // The raw request is echoed as the error message when the first table has no
                    // rows.
                    throw new Exception(requestData);
                }
            }
            catch (Exception exp)
            {
                // Error shape: a JSON array whose last object holds Status "error" and StatusMsg
                // with the exception message.
                Dict = new Dictionary<string, object>();
                Dict.Add("Status", "error");
                Dict.Add("StatusMsg", exp.Message.ToString());
                objRowList.Add(Dict);

                strDataSetToJSON = serializer.Serialize(objRowList);
            }

            // This replace runs on both the success and the error text before returning.
            string strOutput = strDataSetToJSON.Replace("u0026", "&");

            return strOutput;
        }
        

        /// <summary>
        /// Returns the business managers found for EmployeeId by
        /// BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater, after the same session check
        /// as the other handlers. Every column of every row is passed through, so the response
        /// fields follow whatever the procedure returns.
        /// </summary>
        public string TourPlan_Search_Employee_HeadQuater_Wise(string requestData)
        {
            string strDataSetToJSON = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;

            List<Dictionary<string, object>> objRowList = new List<Dictionary<string, object>>();
            Dictionary<string, object> Dict;

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                if ((ds.Tables[0].Rows.Count > 0))
                {
                    DataTable dtRowCustInfo = ds.Tables[0];

                    // Only EmployeeId, SessionID and DeviceID are required here.
                    if (!dtRowCustInfo.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dtRowCustInfo.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dtRowCustInfo.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                   
                    string strEmployeeId = Convert.ToString(dtRowCustInfo.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dtRowCustInfo.Rows[0]["SessionId"]);
                    
                    string[] ObjParam = { "@EmployeeId" };
                    object[] ObjValue = { strEmployeeId };
                    List<SqlParameter> objsqlparam = new List<SqlParameter>();
                    objsqlparam = SqlHelper.Set_SQL_Parameters(ObjParam, ObjValue);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", objsqlparam.ToArray());

                    if (value != null)
                    {
                        string[] values = Convert.ToString(value).Split('|');
                        // Same session check as in the RMZM search: the first two '|' parts go
                        // through Helper.Generate_N_Validate_Session and the result is compared
                        // with SessionId.
                        string strSessionIdValidation = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        if (strSessionIdValidation == strSessionId)
                        {
                            // The employee id is passed as text, unlike the Int64 value used by
                            // the by-parent partner search.
                            string[] objParams = { "@EmployeeId" };
                            object[] objValues = {  Convert.ToString(strEmployeeId) };

                            objsqlparam = new List<SqlParameter>();
                            objsqlparam = SqlHelper.Set_SQL_Parameters(objParams, objValues);

                            DataSet objds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater", objsqlparam.ToArray());

                            if (objds.Tables.Count > 0 && objds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in objds.Tables[0].Rows)
                                {
                                    Dict = new Dictionary<string, object>();

                                    // Each column is copied under its own name through
                                    // Convert.ToString, so a NULL becomes an empty string and
                                    // numbers and dates arrive as text.
                                    foreach (DataColumn dc in objds.Tables[0].Columns)
                                    {
                                        Dict.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                    }

                                    objRowList.Add(Dict);
                                }

                                // Success shape: a one-element array holding responseData and
                                // Status.
                                row = new Dictionary<string, object>();
                                row.Add("responseData", objRowList);
                                row.Add("Status", "success");
                                rows.Add(row);
                                strDataSetToJSON = serializer.Serialize(rows);
                                strDataSetToJSON = strDataSetToJSON.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty result is reported as an error, not as an empty list.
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
                    // The raw request is echoed as the message when the first table is empty.
                    throw new Exception(requestData);
                }
            }

            catch (Exception exp)
            {
                // Same error shape as the other handlers: an array ending in Status "error" and
                // StatusMsg.
                Dict = new Dictionary<string, object>();
                Dict.Add("Status", "error");
                Dict.Add("StatusMsg", exp.Message.ToString());
                objRowList.Add(Dict);

                strDataSetToJSON = serializer.Serialize(objRowList);
            }

            string strOutput = strDataSetToJSON.Replace("u0026", "&");

            return strOutput;
        }

        /// <summary>
        /// Returns the area names linked to the employee's headquarter through
        /// BusinessPartnerMaster_AreaName_Get_By_Parent_HeadQuater. It uses the same required
        /// columns, session check, column pass-through and error shape as
        /// TourPlan_Search_Employee_HeadQuater_Wise.
        /// </summary>
        public string offline_BusinessPartnerAreaName_Get_By_ParentHeadQuater(string requestData)
        {
            string strDataSetToJSON = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;

            List<Dictionary<string, object>> objRowList = new List<Dictionary<string, object>>();
            Dictionary<string, object> Dict;

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                if ((ds.Tables[0].Rows.Count > 0))
                {
                    DataTable dtRowCustInfo = ds.Tables[0];

                    if (!dtRowCustInfo.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dtRowCustInfo.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dtRowCustInfo.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    string strEmployeeId = Convert.ToString(dtRowCustInfo.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dtRowCustInfo.Rows[0]["SessionId"]);

                    string[] ObjParam = { "@EmployeeId" };
                    object[] ObjValue = { strEmployeeId };
                    List<SqlParameter> objsqlparam = new List<SqlParameter>();
                    objsqlparam = SqlHelper.Set_SQL_Parameters(ObjParam, ObjValue);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", objsqlparam.ToArray());

                    if (value != null)
                    {
                        string[] values = Convert.ToString(value).Split('|');
                        // The session value is built from the first two '|' parts of the stored
                        // login value and must equal SessionId exactly.
                        string strSessionIdValidation = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        if (strSessionIdValidation == strSessionId)
                        {
                            string[] objParams = { "@EmployeeId" };
                            object[] objValues = { Convert.ToString(strEmployeeId) };

                            objsqlparam = new List<SqlParameter>();
                            objsqlparam = SqlHelper.Set_SQL_Parameters(objParams, objValues);

                            // The employee id is the only parameter; the areas returned depend
                            // entirely on the procedure.
                            DataSet objds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_AreaName_Get_By_Parent_HeadQuater", objsqlparam.ToArray());

                            if (objds.Tables.Count > 0 && objds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in objds.Tables[0].Rows)
                                {
                                    Dict = new Dictionary<string, object>();

                                    // Every value is sent as a string, with NULL as an empty
                                    // string.
                                    foreach (DataColumn dc in objds.Tables[0].Columns)
                                    {
                                        Dict.Add(dc.ColumnName, Convert.ToString(dr[dc]));
                                    }

                                    objRowList.Add(Dict);
                                }

                                row = new Dictionary<string, object>();
                                row.Add("responseData", objRowList);
                                row.Add("Status", "success");
                                rows.Add(row);
                                strDataSetToJSON = serializer.Serialize(rows);
                                strDataSetToJSON = strDataSetToJSON.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // No rows is an error here too, so the client never receives an
                                // empty responseData.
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

            catch (Exception exp)
            {
                Dict = new Dictionary<string, object>();
                Dict.Add("Status", "error");
                Dict.Add("StatusMsg", exp.Message.ToString());
                objRowList.Add(Dict);

                strDataSetToJSON = serializer.Serialize(objRowList);
            }

            string strOutput = strDataSetToJSON.Replace("u0026", "&");

            return strOutput;
        }
        /// <summary>
        /// Returns tour plan candidates under the employee's headquarter: stockists when
        /// CustomerTypeId is 2, otherwise business partners filtered by CustomerTypeId, DayOfWeek
        /// and AreaName. Unlike the RMZM search it requires AreaName but has no TourPlanType, date
        /// or saved-entry handling.
        /// </summary>
        public string TourPlan_Search_BusinessPartner_By_Parent_HeadQuater(string requestData)
        {
            string strDataSetToJSON = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;

            List<Dictionary<string, object>> objRowList = new List<Dictionary<string, object>>();
            Dictionary<string, object> Dict;

            try
            {
                DataSet ds = Helper.convertJsonStringToDataSet(requestData);

                if ((ds.Tables[0].Rows.Count > 0))
                {
                    DataTable dtRowCustInfo = ds.Tables[0];

                    if (!dtRowCustInfo.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dtRowCustInfo.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dtRowCustInfo.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dtRowCustInfo.Columns.Contains("CustomerTypeId"))
                        throw new Exception("CustomerTypeId Missing");

                    if (!dtRowCustInfo.Columns.Contains("DayOfWeek"))
                        throw new Exception("DayOfWeek Missing");

                    // AreaName must be present but may be blank. It is passed to the procedure as
                    // is, without the quoting the RMZM search applies.
                    if (!dtRowCustInfo.Columns.Contains("AreaName"))
                        throw new Exception("AreaName Missing");

                    string strEmployeeId = Convert.ToString(dtRowCustInfo.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dtRowCustInfo.Rows[0]["SessionId"]);
                    string strAreaName = Convert.ToString(dtRowCustInfo.Rows[0]["AreaName"]);
                    // A blank value becomes 0; values outside the Int16 range make the call fail.
                    int strCustomerTypeId = Convert.ToString(dtRowCustInfo.Rows[0]["CustomerTypeId"]) == "" ? 0 : Convert.ToInt16(dtRowCustInfo.Rows[0]["CustomerTypeId"]);
                    
                    bool IsRSMUser = strCustomerTypeId == 2 ? true : false;

                    string strBestDaytoVisit = Convert.ToString(dtRowCustInfo.Rows[0]["DayOfWeek"]);

                    string[] ObjParam = { "@EmployeeId" };
                    object[] ObjValue = { strEmployeeId };
                    List<SqlParameter> objsqlparam = new List<SqlParameter>();
                    objsqlparam = SqlHelper.Set_SQL_Parameters(ObjParam, ObjValue);
                    object value = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", objsqlparam.ToArray());

                    if (value != null)
                    {
                        string[] values = Convert.ToString(value).Split('|');
                        string strSessionIdValidation = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        if (strSessionIdValidation == strSessionId)
                        {
                            string[] objParams = { "@EmployeeId", "@CustomerType", "@BestDaytoVisit", "@AreaName" };
                            // The parameter array is built before the branch, so a non-numeric
                            // EmployeeId fails in Convert.ToInt64 even on the stockist path, which
                            // does not use these parameters.
                            object[] objValues = {
                                                          Convert.ToInt64(strEmployeeId)
                                                        , strCustomerTypeId
                                                        , strBestDaytoVisit
                                                        , strAreaName
                                                     };

                            objsqlparam = new List<SqlParameter>();
                            objsqlparam = SqlHelper.Set_SQL_Parameters(objParams, objValues);

                            DataSet objds = new DataSet();

                            if (strCustomerTypeId == 2)
                            {
                                 // Stockists are fetched with 0 as the first value and the
                                 // employee id as the second; CustomerTypeId, DayOfWeek and
                                 // AreaName play no part in this query.
                                 objds = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App_By_Parent", 0 , Convert.ToInt64(strEmployeeId));
                            }
                            else
                            {
                                 objds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Search_BusinessPartner_By_Parent_HeadQuater", objsqlparam.ToArray());
                            }

                            if (objds.Tables.Count > 0 && objds.Tables[0].Rows.Count > 0)
                            {
                                if (strCustomerTypeId == 2)
                                {
                                    // Same stockist-to-partner renaming as in the RMZM search, but
                                    // without an EmployeeId field.
                                    foreach (DataRow dr in objds.Tables[0].Rows)
                                    {
                                        Dict = new Dictionary<string, object>();
                                        Dict.Add("BusinessPartnerId", dr["StockistId"]);
                                        Dict.Add("FirstName", dr["StockistName"]);
                                        Dict.Add("LastName", "");
                                        Dict.Add("CustomerTypeId", "2");
                                        Dict.Add("BusinessName", dr["StockistCode"]);
                                        Dict.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                        objRowList.Add(Dict);
                                    }
                                }
                                else
                                {
                                    foreach (DataRow dr in objds.Tables[0].Rows)
                                    {
                                        Dict = new Dictionary<string, object>();

                                        // Only the nine named columns are copied, under their own
                                        // names. Any other column the procedure returns is
                                        // dropped, and a named column that is absent simply does
                                        // not appear. A null AreaName falls back to StateName,
                                        // which is read only in that case.
                                        foreach (DataColumn dc in objds.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "Code")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "FirstName")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "LastName")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "BusinessName")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "BestDaytoVisit")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "IsApproved")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "AreaName")
                                                Dict.Add(dc.ColumnName, dr[dc] == DBNull.Value ? dr["StateName"] : dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "CustomerTypeId")
                                                Dict.Add(dc.ColumnName, dr[dc]);
                                        }

                                        objRowList.Add(Dict);
                                    }
                                }
                                
                                // Success shape: a one-element array holding responseData and
                                // Status, with no saved-entry list.
                                row = new Dictionary<string, object>();
                                row.Add("responseData", objRowList);
                                row.Add("Status", "success");
                                rows.Add(row);
                                strDataSetToJSON = serializer.Serialize(rows);
                                strDataSetToJSON = strDataSetToJSON.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty result set from either procedure is reported as an
                                // error.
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
                    // The raw request is echoed as the message when the first table is empty.
                    throw new Exception(requestData);
                }
            }
            catch (Exception exp)
            {
                // Any rows mapped before a failure stay in objRowList and are serialized ahead of
                // this error entry.
                Dict = new Dictionary<string, object>();
                Dict.Add("Status", "error");
                Dict.Add("StatusMsg", exp.Message.ToString());
                objRowList.Add(Dict);

                strDataSetToJSON = serializer.Serialize(objRowList);
            }

            // This replace runs on both the success and the error text.
            string strOutput = strDataSetToJSON.Replace("u0026", "&");

            return strOutput;
        }
        #endregion Fetch TourPlan

    }
}
