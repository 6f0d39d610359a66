/*
 * Handles tour-plan requests from a mobile client. Each string-in, string-out method parses a JSON
 * request into a DataSet, checks that required columns exist, and authenticates the caller: it
 * rebuilds a session id from the employee's login record and compares it with the one sent. It
 * then runs stored procedures through SqlHelper against the shared connString. Results become
 * lists of dictionaries serialized by JavaScriptSerializer, and any exception thrown inside a
 * method's try block comes back as a JSON array holding one object with Status "error" and the
 * message. Searches wrap success data as [{responseData, Status}], while delete and save return
 * [{Status, StatusMsg}]; TourPlan_Exists_4_Deviation_new returns a number instead.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data;
using SynoLia;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using System.Configuration;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        #region [TOUR PLAN]

        /// <summary>
        /// Lists the business partners an employee can put on a tour plan, filtered by customer
        /// type, best day to visit and area. Stockists (type 2) come from a separate procedure and
        /// are reshaped to the partner field names, so the client receives one row shape either
        /// way. Returns a JSON string and never throws: every failure is reported in the serialized
        /// error object.
        /// </summary>
        public string TourPlan_Search_BusinessPartner_v2(string requestData)
        {
            string strOutput = "";
            Dictionary<string, object> row;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> container = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> temp_dict;
                // The whole request becomes a DataSet, and only the first table is read. If that
                // table does not exist, Tables[0] throws and the catch turns it into an error
                // response.
                DataSet DS = Helper.convertJsonStringToDataSet(requestData);
                if (DS.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = DS.Tables[0];
                    // These checks test only that each column is present, not that it holds a
                    // value. Only row 0 is read below, so any further rows in the request are
                    // ignored.
                    if (!dt.Columns.Contains("EmployeeId")) throw (new Exception("EmployeeId Missing"));
                    if (!dt.Columns.Contains("SessionID")) throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID")) throw (new Exception("DeviceID Missing"));
                    if (!dt.Columns.Contains("CustomerTypeId")) throw (new Exception("CustomerTypeId Missing"));
                    if (!dt.Columns.Contains("DayOfWeek")) throw (new Exception("DayOfWeek Missing"));
                    if (!dt.Columns.Contains("AreaName")) throw (new Exception("AreaName Missing"));                    
                    string sEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string sAreaName = Convert.ToString(dt.Rows[0]["AreaName"]);
                    // An empty CustomerTypeId becomes 0, so it falls to the all-partners branch.
                    // For example, "2" converts to 2 and selects the stockist branch, while "3" or
                    // "" query TourPlan_Search_BusinessPartner. A non-numeric value throws a
                    // FormatException, which is reported as an error.
                    int sCustomerTypeId = (Convert.ToString(dt.Rows[0]["CustomerTypeId"])!="" ?  Convert.ToInt16(dt.Rows[0]["CustomerTypeId"]) : 0);
                    bool bIsStockist = ((sCustomerTypeId == 2) ? true : false);
                    string sBestDaytoVisit = Convert.ToString(dt.Rows[0]["DayOfWeek"]);
                    // Authentication looks up the login record by EmployeeId alone. The session id
                    // sent by the client is checked against a value derived from that record.
                    string[] lstFieldNames = { "@EmployeeId" };
                    object[] lstFieldValues = { sEmployeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames, lstFieldValues);
                    object OBJ_RESULT = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    // When the login lookup yields no value, the request is rejected with the
                    // "Invalid SessionId or EmployeeId." message.
                    if (OBJ_RESULT != null)
                    {
                        // The login scalar is expected to hold at least two '|'-separated parts,
                        // and the first two feed session generation. A value without a '|' makes
                        // index [1] throw, and that exception surfaces as the error message.
                        string[] strOBJ_RESULT = Convert.ToString(OBJ_RESULT).Split(new Char[] { '|' });
                        string sNewSessionId = Helper.Generate_N_Validate_Session(strOBJ_RESULT[0], strOBJ_RESULT[1]);
                        // This is an exact, case-sensitive string comparison, so any difference in
                        // the client's session id rejects the call.
                        if (sNewSessionId == sSessionId)
                        {
                            string[] lstFieldNames1 = { "@EmployeeId", "@CustomerType", "@BestDaytoVisit", "@AreaName" };
                            // EmployeeId is converted to Int64 here, while the authentication call
                            // passed it as a string. A non-numeric id therefore gets through
                            // authentication and fails at this point with a format error.
                            object[] lstFieldValues1 = { Convert.ToInt64(sEmployeeId), sCustomerTypeId , sBestDaytoVisit, sAreaName };
                            parameters=new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames1, lstFieldValues1);
                            DataSet DS1 = new DataSet();
                            // Stockists are fetched by employee alone through SqlHelper's
                            // positional-value overload, which supplies 0 and the employee id. The
                            // day-of-week and area parameters built above are passed only in the
                            // else branch.
                            if (sCustomerTypeId == 2) // Only Stockist 
                            {
                                DS1 = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App", 0, Convert.ToInt64(sEmployeeId));
                            }
                            else
                            {
                                DS1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Search_BusinessPartner", parameters.ToArray());
                            }
                            // A missing table and an empty result are both reported as the error
                            // "No Records Found.", not as an empty success list.
                            if (DS1.Tables.Count > 0 && DS1.Tables[0].Rows.Count > 0)
                            {
                                if (sCustomerTypeId == 2) // Only Stockist 
                                {
                                    // Stockist columns are mapped onto partner keys. StockistCode
                                    // goes into BusinessName, LastName is always empty, and
                                    // CustomerTypeId is the string "2" rather than a number.
                                    foreach (DataRow dr in DS1.Tables[0].Rows)
                                    {
                                        row = new Dictionary<string, object>();
                                        row.Add("BusinessPartnerId", dr["StockistId"]);
                                        row.Add("FirstName", dr["StockistName"]);
                                        row.Add("LastName", "");
                                        row.Add("CustomerTypeId", "2");
                                        row.Add("BusinessName", dr["StockistCode"]);
                                        // Falls back to StateName when AreaName is DBNull. For
                                        // example, a stockist with no area but state "X" is sent
                                        // with AreaName "X".
                                        row.Add("AreaName", (dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]));
                                        response.Add(row);
                                    }
                                }
                                else // All Business Partners
                                {
                                    foreach (DataRow dr in DS1.Tables[0].Rows)
                                    {
                                        row = new Dictionary<string, object>();
                                        // Copies only the listed columns, so extra columns from
                                        // the procedure are dropped and absent ones are simply
                                        // missing from the row. AreaName falls back to the row's
                                        // StateName when it is null, which needs a StateName
                                        // column in the result.
                                        foreach (DataColumn dc in DS1.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId")
                                                row.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "Code")
                                                row.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "FirstName")
                                                row.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "LastName")
                                                row.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "BusinessName")
                                                row.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "BestDaytoVisit")
                                                row.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "IsApproved")
                                                row.Add(dc.ColumnName, dr[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == "AreaName")
                                                row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? dr["StateName"] : dr[dc]));
                                            else if (Convert.ToString(dc.ColumnName) == "CustomerTypeId")
                                                row.Add(dc.ColumnName, dr[dc]);
                                        }                                        
                                        response.Add(row);
                                    }
                                }
                                // The success envelope is a one-element array whose object carries
                                // the row list under responseData plus Status "success".
                                temp_dict = new Dictionary<string, object>();
                                temp_dict.Add("responseData", response);
                                temp_dict.Add("Status", "success");
                                container.Add(temp_dict);
                                strOutput = serializer.Serialize(container);
                                strOutput = strOutput.Replace(@"\u0026", "&");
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
                    // When the first table has no rows, the raw request text itself becomes the
                    // error message sent back.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Errors use a different shape from success: an array with one {Status, StatusMsg}
                // object and no responseData key.
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                response.Add(row);
                strOutput = serializer.Serialize(response);
            }
            // This final replace runs on both the success and error output before returning.
            return (strOutput).Replace(@"u0026", "&");
        }

        /// <summary>
        /// Returns an employee's tour plans for one month and year, for editing. It authenticates
        /// the same way as the partner search, runs TourPlan_Get_By_RM_From_RMID_TourMonthYear_v2,
        /// and formats dates and type labels as display strings. For each row it also makes one
        /// extra query to find the employee tied to the tour plan.
        /// </summary>
        public string TourPlan_Search_By_RM_By_TourDate_4_Edit_v2(string requestData)
        {
            string strOutput = "";
            Dictionary<string, object> row;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> container = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> temp_dict;
                DataSet DS = Helper.convertJsonStringToDataSet(requestData);
                if (DS.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = DS.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw (new Exception("EmployeeId Missing"));
                    if (!dt.Columns.Contains("SessionID")) throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID")) throw (new Exception("DeviceID Missing"));
                    // Month and year are passed to the procedure as strings without conversion
                    // here, so any range or format check happens in the database.
                    if (!dt.Columns.Contains("TourPlanMonth")) throw (new Exception("TourPlanMonth Missing"));
                    if (!dt.Columns.Contains("TourPlanYear")) throw (new Exception("TourPlanYear Missing"));
                    
                    string sEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string sTourPlanMonth = Convert.ToString(dt.Rows[0]["TourPlanMonth"]);
                    string sTourPlanYear = Convert.ToString(dt.Rows[0]["TourPlanYear"]);

                    string[] lstFieldNames = { "@EmployeeId" };
                    object[] lstFieldValues = { sEmployeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames, lstFieldValues);
                    object OBJ_RESULT = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (OBJ_RESULT != null)
                    {
                        string[] strOBJ_RESULT = Convert.ToString(OBJ_RESULT).Split(new Char[] { '|' });
                        string sNewSessionId = Helper.Generate_N_Validate_Session(strOBJ_RESULT[0], strOBJ_RESULT[1]);
                        if (sNewSessionId == sSessionId)
                        {
                            // Unlike the partner search, EmployeeId is sent as a string and is not
                            // converted to Int64.
                            string[] lstFieldNames1 = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" };
                            object[] lstFieldValues1 = { sEmployeeId, sTourPlanMonth, sTourPlanYear };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames1, lstFieldValues1);
                            DataSet DS1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_RMID_TourMonthYear_v2", parameters.ToArray());
                            if (DS1.Tables.Count > 0 && DS1.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in DS1.Tables[0].Rows)
                                {
                                    row = new Dictionary<string, object>();
                                    // Output columns are chosen by name, so any column not handled
                                    // below is left out of the row. Every handled value is turned
                                    // into a string, with "" for DBNull.
                                    foreach (DataColumn dc in DS1.Tables[0].Columns)
                                    {
                                        if (dc.ColumnName == "TourPlanDate")
                                        {
                                            // The custom format "dd/MM/yyyy" uses the current
                                            // culture's date separator in place of '/'. For
                                            // example, the 5th of March 2024 becomes "05/03/2024"
                                            // under a culture whose separator is '/'.
                                            row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy")));
                                        }
                                        else if (dc.ColumnName == "BPCount" || dc.ColumnName == "TourPlanName" || dc.ColumnName == "TourPlanId" || dc.ColumnName == "IsApproved" || dc.ColumnName == "Remark")
                                        {
                                            row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc])));
                                        }
                                        else if (dc.ColumnName == "EmployeeId")
                                        {
                                            // Runs once per row, so a month with 30 plans issues
                                            // 30 extra queries. It reads the row's TourPlanId, so
                                            // that column must be present and numeric. The query
                                            // runs before the DBNull check on EmployeeId, and the
                                            // returned value replaces the row's own EmployeeId.
                                            string sBMEmployeeId = Convert.ToString(SqlHelper.ExecuteScalar(connString, "GetBMEmployeeId_By_TourPlan_v2", Convert.ToInt64(dr["TourPlanId"])));
                                            row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToString(sBMEmployeeId)));
                                        }
                                        else if (dc.ColumnName == "TourPlanType")
                                        {
                                            // Builds a label instead of sending the raw code. For
                                            // example, type "1" with OtherFieldWorkName "Training"
                                            // becomes "Other Work (Training)", while any other
                                            // value, including null, becomes "Field Work". This
                                            // needs an OtherFieldWorkName column whenever
                                            // TourPlanType is present.
                                            row.Add("TourPlanType", (Convert.ToString(dr["TourPlanType"]) == "1" ? ("Other Work (" + Convert.ToString(dr["OtherFieldWorkName"]) + ")") : "Field Work"));
                                        }
                                        else if (dc.ColumnName == "CreatedDateTime")
                                        {
                                            // The creation time is formatted with a 24-hour clock.
                                            // For example, 2:30 pm becomes "… 14:30".
                                            row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy HH:mm")));
                                        }
                                    }
                                    response.Add(row);
                                }
                                temp_dict = new Dictionary<string, object>();
                                temp_dict.Add("responseData", response);
                                temp_dict.Add("Status", "success");
                                container.Add(temp_dict);
                                strOutput = serializer.Serialize(container);
                                strOutput = strOutput.Replace(@"\u0026", "&");
                                // SET OUTPUT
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
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                response.Add(row);
                strOutput = serializer.Serialize(response);
            }
            return (strOutput).Replace(@"u0026", "&");
        }
        /// <summary>
        /// Deletes one tour plan for the authenticated employee by running
        /// TourPlan_Delete_By_TourPlanId_By_RM_v2 with the plan and employee ids. It returns a
        /// {Status, StatusMsg} array rather than the responseData envelope used by the searches.
        /// </summary>
        public string TourPlan_Delete_By_RM_v2(string requestData)
        {
            string strOutput = "";
            Dictionary<string, object> row;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> container = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> temp_dict;
                DataSet DS = Helper.convertJsonStringToDataSet(requestData);
                if (DS.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = DS.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw (new Exception("EmployeeId Missing"));
                    if (!dt.Columns.Contains("SessionID")) throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID")) throw (new Exception("DeviceID Missing"));
                    // Presence of TourPlanId is checked here, but its value is converted only
                    // after authentication succeeds.
                    if (!dt.Columns.Contains("TourPlanId")) throw (new Exception("TourPlanId Missing"));                    

                    string sEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string[] lstFieldNames = { "@EmployeeId" };
                    object[] lstFieldValues = { sEmployeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames, lstFieldValues);
                    object OBJ_RESULT = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (OBJ_RESULT != null)
                    {
                        string[] strOBJ_RESULT = Convert.ToString(OBJ_RESULT).Split(new Char[] { '|' });
                        string sNewSessionId = Helper.Generate_N_Validate_Session(strOBJ_RESULT[0], strOBJ_RESULT[1]);
                        if (sNewSessionId == sSessionId)
                        {
                            // A non-numeric TourPlanId throws a FormatException here, and that
                            // exception is reported as the error message.
                            long lTourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);
                            string[] lstFieldNames1 = { "@TourPlanId", "@EmployeeId" };
                            object[] lstFieldValues1 = { lTourPlanId, sEmployeeId };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames1, lstFieldValues1);
                            // The call's result is not inspected, so success is reported whenever
                            // the procedure completes without throwing, whether or not any row was
                            // removed.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "TourPlan_Delete_By_TourPlanId_By_RM_v2", parameters.ToArray());  
                            row = new Dictionary<string, object>();
                            row.Add("Status", "success");
                            row.Add("StatusMsg", "Tour Plan successfully deleted.");
                            response.Add(row);
                            strOutput = serializer.Serialize(response);
                            strOutput = strOutput.Replace(@"\u0026", "&");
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
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                response.Add(row);
                strOutput = serializer.Serialize(response);
            }
            // This path returns the output without the final "u0026" replace applied by the search
            // methods.
            return strOutput;
        }
        /// <summary>
        /// Returns tour plans for a month and year, scoped by the caller's EmployeeId and by a
        /// second id, BMEmployeeId, taken from the request. The caller is authenticated against
        /// EmployeeId only; BMEmployeeId is passed through to
        /// TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2 as a filter.
        /// </summary>
        public string TourPlan_Search_By_RM_From_BMId_N_TourDate_v2(string requestData)
        {
            string strOutput = "";
            Dictionary<string, object> row;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> container = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> temp_dict;
                DataSet DS = Helper.convertJsonStringToDataSet(requestData);
                if (DS.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = DS.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) throw (new Exception("EmployeeId Missing"));
                    if (!dt.Columns.Contains("SessionID")) throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID")) throw (new Exception("DeviceID Missing"));
                    if (!dt.Columns.Contains("BMEmployeeId")) throw (new Exception("BMEmployeeId Missing"));
                    if (!dt.Columns.Contains("TourPlanMonth")) throw (new Exception("TourPlanMonth Missing"));
                    if (!dt.Columns.Contains("TourPlanYear")) throw (new Exception("TourPlanYear Missing"));
                    
                    string sEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // BMEmployeeId is read as a string and not converted, so an empty value
                    // reaches the procedure as an empty string.
                    string sBMEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);
                    string sTourPlanMonth = Convert.ToString(dt.Rows[0]["TourPlanMonth"]);
                    string sTourPlanYear = Convert.ToString(dt.Rows[0]["TourPlanYear"]);
                    
                    string[] lstFieldNames = { "@EmployeeId" };
                    object[] lstFieldValues = { sEmployeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames, lstFieldValues);
                    object OBJ_RESULT = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (OBJ_RESULT != null)
                    {
                        string[] strOBJ_RESULT = Convert.ToString(OBJ_RESULT).Split(new Char[] { '|' });
                        string sNewSessionId = Helper.Generate_N_Validate_Session(strOBJ_RESULT[0], strOBJ_RESULT[1]);
                        if (sNewSessionId == sSessionId)
                        {
                            // The parameter order here must line up with the names in
                            // lstFieldNames1, because Set_SQL_Parameters pairs the two arrays.
                            string[] lstFieldNames1 = { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear", "@BMEmployeeId" };
                            object[] lstFieldValues1 = { sEmployeeId, sTourPlanMonth, sTourPlanYear, sBMEmployeeId };
                            parameters = new List<SqlParameter>();
                            parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames1, lstFieldValues1);
                            DataSet DS1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2", parameters.ToArray());
                            if (DS1.Tables.Count > 0 && DS1.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in DS1.Tables[0].Rows)
                                {
                                    row = new Dictionary<string, object>();
                                    foreach (DataColumn dc in DS1.Tables[0].Columns)
                                    {
                                        // Only four fields are emitted: TourPlanDate,
                                        // BusinessPartnerCount, TourPlanName and TourPlanId. Every
                                        // other column from the procedure is dropped.
                                        if (dc.ColumnName == "TourPlanDate")
                                        {
                                            row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy")));
                                        }
                                        else if (dc.ColumnName == "BusinessPartnerCount" || dc.ColumnName == "TourPlanName" || dc.ColumnName == "TourPlanId")
                                        {
                                            row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc])));
                                        }
                                    }
                                    response.Add(row);
                                }
                                temp_dict = new Dictionary<string, object>();
                                temp_dict.Add("responseData", response);
                                temp_dict.Add("Status", "success");
                                container.Add(temp_dict);
                                strOutput = serializer.Serialize(container);
                                strOutput = strOutput.Replace(@"\u0026", "&");
                                // SET OUTPUT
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
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                response.Add(row);
                strOutput = serializer.Serialize(response);
            }
            return (strOutput).Replace(@"u0026", "&");
        }
        /// <summary>
        /// Looks up whether an employee has a tour plan on a given date, by running
        /// TourPlan_Exists_4_Deviation_new. Unlike the other methods it has no authentication and
        /// no try/catch, so database errors propagate to the caller.
        /// </summary>
        public long TourPlan_Exists_4_Deviation_new(long EmployeeId, DateTime TourPlanDate)
        {
            string[] lstFieldNames = { "@EmployeeId", "@TourPlanDate" };
            object[] lstFieldValues = { EmployeeId, TourPlanDate };
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames, lstFieldValues);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Exists_4_Deviation_new", parameters.ToArray());
            // Both a null result (no row) and DBNull map to 0; anything else is converted to long.
            // A non-numeric scalar would throw here.
            return (obj == DBNull.Value ? 0 : (obj == null ? 0 : Convert.ToInt64(obj)));
        }
        /// <summary>
        /// Saves a tour plan header and its business-partner details for the authenticated
        /// employee, and notifies the employee's parent. The steps run in a fixed order: save the
        /// header, send the notification, clear the existing details, then re-save a detail for
        /// each partner that already has a detail row. Each step is a separate call with no shared
        /// transaction.
        /// </summary>
        public string TourPlan_Save_By_RM_v2(string requestData)
        {
            string strOutput = "";
            Dictionary<string, object> row;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            List<Dictionary<string, object>> response = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> container = new List<Dictionary<string, object>>();
            try
            {
                Dictionary<string, object> temp_dict;
                DataSet DS = Helper.convertJsonStringToDataSet(requestData);
                if (DS.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = DS.Tables[0];
                    // The detail rows come from a table named PlanDetails in the parsed request.
                    // If it is missing, the lookup yields null and the Columns access below
                    // throws; that exception is reported as the error message.
                    DataTable dt_PlanDetails = DS.Tables["PlanDetails"];
                    if (!dt.Columns.Contains("EmployeeId")) throw (new Exception("EmployeeId Missing"));
                    if (!dt.Columns.Contains("SessionID")) throw (new Exception("SessionId Missing"));
                    if (!dt.Columns.Contains("DeviceID")) throw (new Exception("DeviceID Missing"));
                    if (!dt.Columns.Contains("TourPlanId")) throw (new Exception("TourPlanId Missing"));
                    // The checks on PlanDetails cover only its columns. An empty PlanDetails table
                    // passes, and the method then saves only the header.
                    if (!dt_PlanDetails.Columns.Contains("BusinessPartnerId")) throw (new Exception("BusinessPartnerId Missing in Tour Plan Details"));
                    if (!dt_PlanDetails.Columns.Contains("IsApproved")) throw (new Exception("IsApproved Missing in Tour Plan Details"));
                    string sEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string sSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // TourPlanId and EmployeeId are converted before authentication, so
                    // non-numeric values fail with a format error before any session check.
                    long lTourPlanId = Convert.ToInt64(dt.Rows[0]["TourPlanId"]);
                    long lEmployeeId = Convert.ToInt64(sEmployeeId);
                    // Every save records the same remark, whether the plan is new or updated.
                    string Remark = "Tour Plan Created";
                    string[] lstFieldNames = { "@EmployeeId" };
                    object[] lstFieldValues = { sEmployeeId };

                    List<SqlParameter> parameters = new List<SqlParameter>();
                    parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames, lstFieldValues);
                    object OBJ_RESULT = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", parameters.ToArray());
                    if (OBJ_RESULT != null)
                    {
                        string[] strOBJ_RESULT = Convert.ToString(OBJ_RESULT).Split(new Char[] { '|' });
                        string sNewSessionId = Helper.Generate_N_Validate_Session(strOBJ_RESULT[0], strOBJ_RESULT[1]);
                        if (sNewSessionId == sSessionId)
                        {
                            // Writes happen only for a positive TourPlanId. With 0 or a negative
                            // id nothing is stored, yet the method still returns the success
                            // message.
                            if (lTourPlanId > 0)
                            {
                                string[] lstFieldNames1 = { "@TourPlanId", "@EmployeeId", "@Remark" };
                                object[] lstFieldValues1 = { lTourPlanId, lEmployeeId, Remark };
                                parameters = new List<SqlParameter>();
                                parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames1, lstFieldValues1);
                                // The scalar result of the header save is discarded; detail rows
                                // below reuse the TourPlanId from the request.
                                SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Employee_Save_v2", parameters.ToArray());
                                #region Setting Notifications
                                // The notification goes to the employee's parent as found by
                                // Helper.getParentEmployeeId. It is sent before the details are
                                // written, so a later failure still leaves the notification in
                                // place.
                                long lParentEmployeeId = Helper.getParentEmployeeId(lEmployeeId, connString);
                                Add_Notification_Details(lEmployeeId, "TourPlan Created.", "has Created/Updated TourPlan.", lParentEmployeeId);
                                #endregion
                                // Runs the detail-delete procedure for this employee and plan
                                // through the positional overload before the loop re-saves details
                                // from the request.
                                SqlHelper.ExecuteScalar(connString, "TourPlan_Detail_Employee_Delete_By_EmployeeId_v2", lEmployeeId, lTourPlanId);
                                long lTourPlanDetailId = 0;
                                // Each detail row is handled on its own. A failure part-way
                                // through stops the loop, and the rows already written stay
                                // written.
                                foreach (DataRow dr in dt_PlanDetails.Rows)
                                {
                                    long lBusinessPartnerId = Convert.ToInt64(dr["BusinessPartnerId"]);
                                    // IsApproved must convert to an integer; an empty or
                                    // non-numeric value throws and ends the save.
                                    int lIsApproved = Convert.ToInt32(dr["IsApproved"]);
                                    // Partner ids of 0 or below are skipped silently.
                                    if (lBusinessPartnerId > 0)
                                    {
                                        string[] lstFieldNames2 = { "@TourPlanId", "@BusinessPartnerId" };
                                        object[] lstFieldValues2 = { lTourPlanId, lBusinessPartnerId };
                                        parameters = new List<SqlParameter>();
                                        parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames2, lstFieldValues2);
                                        // Finds the existing detail row for this plan and partner.
                                        // A null result converts to 0 and skips the partner, so
                                        // only partners that already have a detail row are saved.
                                        lTourPlanDetailId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_By_TourPlanId_BusinessPartnerId_v2", parameters.ToArray()));
                                        if (lTourPlanDetailId > 0)
                                        {
                                            string[] lstFieldNames3 = { "@TourPlanDetailId", "@EmployeeId", "@IsApproved", "@TourPlanId" };
                                            object[] lstFieldValues3 = { lTourPlanDetailId, lEmployeeId, lIsApproved, lTourPlanId };
                                            parameters = new List<SqlParameter>();
                                            parameters = SqlHelper.Set_SQL_Parameters(lstFieldNames3, lstFieldValues3);
                                            // Saves the detail with its approval flag, keyed by
                                            // the detail id found above together with the employee
                                            // and plan ids.
                                            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Details_Employee_Save_v2", parameters.ToArray());
                                        }
                                    }
                                }
                            }
                            #region SET RESPONSE
                            // The same success message is sent whether details were saved,
                            // skipped, or the id was non-positive.
                            row = new Dictionary<string, object>();
                            row.Add("Status", "success");
                            row.Add("StatusMsg", "Tour Plan successfully created. Kindly wait for approval");
                            response.Add(row);
                            strOutput = serializer.Serialize(response);
                            #endregion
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
                row = new Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", ex.Message.ToString());
                response.Add(row);
                strOutput = serializer.Serialize(response);
            }
            return (strOutput);
        }

        #endregion
    }
}
