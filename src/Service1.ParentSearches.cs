/*
 * Answers mobile-app lookup requests: travel types, other field work, area names, tour-plan
 * business partners and territory route pairs, each returned as a JSON string. Every public method
 * follows the same path. It converts the request JSON into a DataSet and requires certain columns
 * on its first row. It then authenticates with a login lookup and a session value that must match
 * the caller's SessionId. Only then does it run a stored procedure and map each result row into a
 * dictionary. Success is serialized as a one-element array holding responseData and Status
 * "success". Any exception is caught and serialized as a one-element array holding Status "error"
 * and StatusMsg. The two territory methods call the protected route-check helpers once per
 * candidate pair, to drop pairs that already have a stored route for the employee.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns travel types. The first request row must have EmployeeId, SessionID, DeviceID
        /// and TravelTypeId columns. On success each item carries TravelTypeId, TravelTypeName and
        /// Status, all as strings.
        /// </summary>
        public string TravelType_Get(string requestData)
        {
            string responseData = "";
            // One serializer instance builds both the success output and the error output of this
            // call.
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();

            // final_list holds the mapped rows on success, and the catch block also appends the
            // error dictionary to it. The catch block serializes final_list directly, without the
            // root wrapper that success uses.
            List<Dictionary<string, object>> final_list = new List<Dictionary<string, object>>();
            Dictionary<string, object> list_inner = null;
            List<Dictionary<string, object>> rootResp = new List<Dictionary<string, object>>();

            try
            {

                Dictionary<string, object> root = null;
                // Only Tables[0] row 0 of the converted request is read; any further rows are
                // ignored. If the conversion yields no table, indexing Tables[0] throws and the
                // catch block returns that exception's message.
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);

                // An empty first table raises an exception whose message is the raw request text,
                // so the client gets its own input back in StatusMsg.
                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dt1 = dsRequest.Tables[0];

                    #region Request Variables

                    // The presence checks run in this order, so the first missing column decides
                    // the error message. A column that is present but empty passes. DataTable
                    // column lookup falls back to a case-insensitive match, so the SessionID check
                    // and the SessionId read below resolve to the same column.
                    if (!dt1.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt1.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt1.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt1.Columns.Contains("TravelTypeId")) throw new Exception("TravelTypeId Missing");


                    // EmployeeId goes to the login lookup as a string; it is not converted to a
                    // number here.
                    string EmployeeId = Convert.ToString(dt1.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt1.Rows[0]["SessionId"]);

                    // if any record contains blank String set default value for query
                    string TravelTypeId = string.IsNullOrEmpty(Convert.ToString(dt1.Rows[0]["TravelTypeId"])) ? "0" : Convert.ToString(dt1.Rows[0]["TravelTypeId"]);
                    #endregion

                    string[] parameterName = new string[] { "@EmployeeId"};
                    object[] parameterValues = new object[] { EmployeeId };

                    List<SqlParameter> sqlParameter = new List<SqlParameter>();
                    sqlParameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    // Despite its name, connectionString holds the scalar returned by the login
                    // lookup procedure. It is null when the procedure returns no row, and that
                    // case is reported as an invalid session.
                    object connectionString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameter.ToArray());

                    if (connectionString != null)
                    {
                        // The scalar must split on '|' into at least two parts. For example, a
                        // DBNull scalar passes the null test but converts to an empty string, and
                        // splitting that gives one part, so settings[1] throws and the caught
                        // message is returned.
                        string[] settings = Convert.ToString(connectionString).Split('|');
                        // The value built from the first two parts is the session the server
                        // expects for this employee. Nothing past this point runs unless it
                        // matches.
                        string actualSessionId = Helper.Generate_N_Validate_Session(settings[0], settings[1]);

                        // String == is an ordinal, case-sensitive comparison, so the client's
                        // SessionId must match exactly.
                        if (actualSessionId == SessionId)
                        {
                            String[] parameterNames = new String[] { "@TravelTypeId" };
                            // TravelTypeId has already been defaulted to "0" when blank. A value
                            // such as "abc" throws FormatException and "40000" throws
                            // OverflowException, and both come back as error responses.
                            object[] parameterValue = new object[] { Convert.ToInt16(TravelTypeId) };

                            sqlParameter = new List<SqlParameter>();
                            sqlParameter = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValue);

                            DataSet dsResponse = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TravelType_Get", sqlParameter.ToArray());

                            // A missing table and an empty table both become "No Records Found.",
                            // so this method never returns an empty list as a success.
                            if (dsResponse.Tables.Count > 0 && dsResponse.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsResponse.Tables[0].Rows)
                                {
                                    list_inner = new Dictionary<string, object>();
                                    // ToString on a DBNull cell yields "", so null columns appear
                                    // as empty strings rather than JSON null.
                                    list_inner.Add("TravelTypeId", row["TravelTypeId"].ToString());
                                    list_inner.Add("TravelTypeName", row["TravelTypeName"].ToString());
                                    list_inner.Add("Status", row["Status"].ToString());
                                    final_list.Add(list_inner);
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }

                            #region Forming JSON

                            root = new Dictionary<string, object>();
                            root.Add("responseData", final_list);
                            root.Add("Status", "success");
                            rootResp.Add(root);
                            responseData = json_serializer.Serialize(rootResp);
                            // The serializer's escaping of '&' is undone; the other escapes stay.
                            responseData = responseData.Replace(@"\u0026", "&");

                            #endregion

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

                    // Reached only when the first request table has no rows.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                list_inner = new Dictionary<string, object>();
                list_inner.Add("Status", "error");
                list_inner.Add("StatusMsg", ex.Message.ToString());
                final_list.Add(list_inner);

                responseData = json_serializer.Serialize(final_list);
            }

            // Replaces every remaining occurrence of the text u0026 with an ampersand. This also
            // touches the error output, which had no earlier replacement step.
            return responseData.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns other-field-work entries for the given OtherFieldWorkId. Authentication is the
        /// same as for travel types, but the procedure is called through the overload that takes
        /// parameter values positionally. Each item also carries NeedRemark as a JSON boolean.
        /// </summary>
        public string OtherFieldWork_Get(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> final_list = new List<Dictionary<string, object>>();
            Dictionary<string, object> list_inner = null;
            List<Dictionary<string, object>> rootResp = new List<Dictionary<string, object>>();

            try
            {

                Dictionary<string, object> root = null;
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);

                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dt1 = dsRequest.Tables[0];

                    #region Request Variables

                    if (!dt1.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt1.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt1.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt1.Columns.Contains("OtherFieldWorkId")) throw new Exception("OtherFieldWorkId Missing");


                    string EmployeeId = Convert.ToString(dt1.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt1.Rows[0]["SessionId"]);
                    // No default is applied here: a blank OtherFieldWorkId is passed to the
                    // procedure as an empty string.
                    string OtherFieldWorkId = Convert.ToString(dt1.Rows[0]["OtherFieldWorkId"]);

                    #endregion

                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValues = new object[] { EmployeeId };

                    List<SqlParameter> sqlParameter = new List<SqlParameter>();
                    sqlParameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    object connectionString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameter.ToArray());

                    if (connectionString != null)
                    {
                        string[] settings = Convert.ToString(connectionString).Split('|');
                        string actualSessionId = Helper.Generate_N_Validate_Session(settings[0], settings[1]);

                        if (actualSessionId == SessionId)
                        {
                            // The id is passed as the only positional value and stays a string;
                            // this call builds no named parameter list.
                            DataSet dsResponse = SqlHelper.ExecuteDataset(connString, "OtherFieldWork_Get", OtherFieldWorkId);

                            // Only the row count is checked here, so an empty result becomes "No
                            // Records Found."
                            if (dsResponse.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsResponse.Tables[0].Rows)
                                {
                                    list_inner = new Dictionary<string, object>();
                                    list_inner.Add("OtherFieldWorkId", Convert.ToString(row["OtherFieldWorkId"]));
                                    list_inner.Add("OtherFieldWorkName", Convert.ToString(row["OtherFieldWorkName"]));
                                    list_inner.Add("Status", Convert.ToString(row["Status"]));
                                    // NeedRemark is the only field kept as a bool rather than a
                                    // string. A DBNull value makes Convert.ToBoolean throw
                                    // InvalidCastException, which turns the whole response into an
                                    // error.
                                    list_inner.Add("NeedRemark", Convert.ToBoolean(row["NeedRemark"]));
                                    final_list.Add(list_inner);
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }

                            #region Forming JSON

                            root = new Dictionary<string, object>();
                            root.Add("responseData", final_list);
                            root.Add("Status", "success");
                            rootResp.Add(root);
                            responseData = json_serializer.Serialize(rootResp);
                            responseData = responseData.Replace(@"\u0026", "&");

                            #endregion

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
                list_inner = new Dictionary<string, object>();
                list_inner.Add("Status", "error");
                list_inner.Add("StatusMsg", ex.Message.ToString());
                final_list.Add(list_inner);

                responseData = json_serializer.Serialize(final_list);
            }

            // Applies the same final u0026 replacement as the other methods, on both the success
            // and the error path.
            return responseData.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns business-partner area names for the employee. The request needs no column beyond
        /// EmployeeId, SessionID and DeviceID.
        /// </summary>
        public string offline_BusinessPartnerAreaName_Get_By_ParentEmployeeId(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> final_list = new List<Dictionary<string, object>>();
            Dictionary<string, object> list_inner = null;
            List<Dictionary<string, object>> rootResp = new List<Dictionary<string, object>>();

            try
            {

                Dictionary<string, object> root = null;
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);

                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dt1 = dsRequest.Tables[0];

                    #region Request Variables

                    if (!dt1.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt1.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt1.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");


                    string EmployeeId = Convert.ToString(dt1.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt1.Rows[0]["SessionId"]);

                    #endregion

                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValues = new object[] { EmployeeId };

                    List<SqlParameter> sqlParameter = new List<SqlParameter>();
                    sqlParameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    object connectionString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameter.ToArray());

                    if (connectionString != null)
                    {
                        string[] settings = Convert.ToString(connectionString).Split('|');
                        string actualSessionId = Helper.Generate_N_Validate_Session(settings[0], settings[1]);

                        if (actualSessionId == SessionId)
                        {
                            String[] parameterNames = new String[] { "@EmployeeId" };
                            // The login lookup used the EmployeeId string, but here it is
                            // converted with Convert.ToInt64. A non-numeric id therefore throws
                            // FormatException at this point, after the session check has already
                            // passed.
                            object[] parameterValue = new object[] { Convert.ToInt64(EmployeeId) };

                            sqlParameter = new List<SqlParameter>();
                            sqlParameter = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValue);

                            DataSet dsResponse = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_AreaName_Get_By_ParentEmployeeId", sqlParameter.ToArray());

                            if (dsResponse.Tables.Count > 0 && dsResponse.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsResponse.Tables[0].Rows)
                                {
                                    list_inner = new Dictionary<string, object>();
                                    list_inner.Add("AreaName", row["AreaName"].ToString());
                                    // The result column CityAreaId is exposed under the key
                                    // AreaId, so the response keys do not mirror the column names
                                    // one-to-one.
                                    list_inner.Add("AreaId", row["CityAreaId"].ToString());
                                    list_inner.Add("CityName", row["CityName"].ToString());
                                    list_inner.Add("IsApproved", row["IsApproved"].ToString());
                                    list_inner.Add("EmployeeId", row["EmployeeId"].ToString());
                                    final_list.Add(list_inner);
                                }

                                #region Forming JSON

                                // The JSON is formed inside the non-empty branch here, but the
                                // output shape is the same as in the other methods.
                                root = new Dictionary<string, object>();
                                root.Add("responseData", final_list);
                                root.Add("Status", "success");
                                rootResp.Add(root);
                                responseData = json_serializer.Serialize(rootResp);
                                responseData = responseData.Replace(@"\u0026", "&");


                                #endregion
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
                list_inner = new Dictionary<string, object>();
                list_inner.Add("Status", "error");
                list_inner.Add("StatusMsg", ex.Message.ToString());
                final_list.Add(list_inner);

                responseData = json_serializer.Serialize(final_list);
            }

            return responseData.Replace("u0026", "&");
        }

        /// <summary>
        /// Searches tour-plan business partners for a parent employee. CustomerTypeId 2 switches to
        /// a stockist procedure with a fixed set of output keys. Any other type runs the
        /// parameterized search and copies a whitelist of result columns. Both outputs share the
        /// same success and error wrappers.
        /// </summary>
        public string TourPlan_Search_BusinessPartner_By_Parent(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> final_list = new List<Dictionary<string, object>>();
            Dictionary<string, object> list_inner = null;
            List<Dictionary<string, object>> rootResp = new List<Dictionary<string, object>>();

            try
            {

                Dictionary<string, object> root = null;
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);

                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dt1 = dsRequest.Tables[0];

                    #region Request Variables

                    if (!dt1.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt1.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt1.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt1.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");
                    if (!dt1.Columns.Contains("DayOfWeek")) throw new Exception("DayOfWeek Missing");
                    if (!dt1.Columns.Contains("AreaName")) throw new Exception("AreaName Missing");


                    string EmployeeId = Convert.ToString(dt1.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt1.Rows[0]["SessionId"]);
                    string AreaName = Convert.ToString(dt1.Rows[0]["AreaName"]);
                    // An empty or DBNull cell gives 0; otherwise the raw cell is converted with
                    // Convert.ToInt16. For example, "2" gives 2, while a non-numeric value throws
                    // and returns an error response.
                    int CustomerTypeId = Convert.ToString(dt1.Rows[0]["CustomerTypeId"]) == "" ? 0 : Convert.ToInt16(dt1.Rows[0]["CustomerTypeId"]);
                    bool isCallFromStockist = CustomerTypeId == 2;
                    // DayOfWeek is passed unchanged to @BestDaytoVisit; no format check is made
                    // here.
                    string DayOfWeek = Convert.ToString(dt1.Rows[0]["DayOfWeek"]);

                    #endregion


                    #region Authentication

                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValues = new object[] { EmployeeId };

                    List<SqlParameter> sqlParameter = new List<SqlParameter>();
                    sqlParameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    object connectionString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameter.ToArray());

                    #endregion

                    if (connectionString != null)
                    {
                        string[] settings = Convert.ToString(connectionString).Split('|');
                        string actualSessionId = Helper.Generate_N_Validate_Session(settings[0], settings[1]);

                        if (actualSessionId == SessionId)
                        {
                            #region Valid Session Response

                            // Set_SQL_Parameters pairs the names and values by position, so both
                            // arrays must keep the same order and length.
                            String[] parameterNames = new String[] { "@EmployeeId", "@CustomerType", "@BestDaytoVisit", "@AreaName" };
                            object[] parameterValue = new object[] { Convert.ToInt64(EmployeeId), CustomerTypeId, DayOfWeek, AreaName };

                            sqlParameter = new List<SqlParameter>();
                            sqlParameter = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValue);

                            DataSet dsResponse = new DataSet();

                            // incase of stockist, sql error is returning from sql procedure, thus code to fetch response "TourPlan_Search_BusinessPartner_By_Parent" procedure 
                            if (CustomerTypeId == 2)
                            {
                                // The stockist call passes 0 and the employee id positionally; the
                                // four-parameter list built above is not used on this branch.
                                dsResponse = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App_By_Parent", 0, Convert.ToInt64(EmployeeId));
                            }
                            else // CustomerTypeId == 1 OR  CustomerTypeId == 0
                            {
                                dsResponse = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Search_BusinessPartner_By_Parent", sqlParameter.ToArray());
                            }

                            // When the result has no table or no rows, either branch reports "No
                            // Records Found."
                            if (dsResponse.Tables.Count > 0 && dsResponse.Tables[0].Rows.Count > 0)
                            {
                                if (CustomerTypeId == 2)
                                {
                                    //for stockist use column different ToArray & alias column added
                                    foreach (DataRow row in dsResponse.Tables[0].Rows)
                                    {
                                        list_inner = new Dictionary<string, object>();
                                        // Values are added as raw cell objects, not strings, so
                                        // the column types carry into the JSON. CustomerTypeId,
                                        // however, is always the string "2" on this branch.
                                        list_inner.Add("BusinessPartnerId", row["StockistId"]);
                                        list_inner.Add("FirstName", row["StockistName"]);
                                        list_inner.Add("LastName", "");
                                        list_inner.Add("CustomerTypeId", "2");
                                        list_inner.Add("BusinessName", row["StockistCode"]);
                                        // AreaName falls back to StateName when it is DBNull. The
                                        // result therefore needs a StateName column whenever
                                        // AreaName can be null, or the lookup throws.
                                        list_inner.Add("AreaName", row["AreaName"] == DBNull.Value ? row["StateName"] : row["AreaName"]);
                                        final_list.Add(list_inner);
                                    }
                                }
                                else
                                {
                                    foreach (DataRow row in dsResponse.Tables[0].Rows)
                                    {
                                        list_inner = new Dictionary<string, object>();

                                        // Only whitelisted columns are copied, and each keeps its
                                        // own column name as the key, in the result's column
                                        // order. A whitelisted column missing from the result is
                                        // simply absent from the item. For example, columns
                                        // BusinessPartnerId, Code and Mobile give keys
                                        // BusinessPartnerId and Code only.
                                        foreach (DataColumn dc in dsResponse.Tables[0].Columns)
                                        {
                                            // These comparisons are exact and case-sensitive, so a
                                            // column named businesspartnerid would be dropped.
                                            // AreaName uses the same StateName fallback as the
                                            // stockist branch.
                                            if (Convert.ToString(dc.ColumnName) == ("BusinessPartnerId")) list_inner.Add(dc.ColumnName, row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("Code")) list_inner.Add(dc.ColumnName, row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("FirstName")) list_inner.Add(dc.ColumnName, row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("LastName")) list_inner.Add(dc.ColumnName, row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("BusinessName")) list_inner.Add(dc.ColumnName, row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("BestDaytoVisit")) list_inner.Add(dc.ColumnName, row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("IsApproved")) list_inner.Add(dc.ColumnName, row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("AreaName")) list_inner.Add(dc.ColumnName, row["AreaName"] == DBNull.Value ? row["StateName"] : row[dc]);
                                            else if (Convert.ToString(dc.ColumnName) == ("CustomerTypeId")) list_inner.Add(dc.ColumnName, row[dc]);
                                        }

                                        // Every row yields an item, even one with no whitelisted
                                        // column, in which case it serializes as an empty object.
                                        final_list.Add(list_inner);
                                    }
                                }

                                #region Forming JSON

                                root = new Dictionary<string, object>();
                                root.Add("responseData", final_list);
                                root.Add("Status", "success");
                                rootResp.Add(root);
                                responseData = json_serializer.Serialize(rootResp);
                                responseData = responseData.Replace(@"\u0026", "&");

                                #endregion
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }

                            #endregion
                        }
                        else
                        {

                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // A failed login lookup gets a different message here than in the other
                        // methods, naming EmployeeId.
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
                list_inner = new Dictionary<string, object>();
                list_inner.Add("Status", "error");
                list_inner.Add("StatusMsg", ex.Message.ToString());
                final_list.Add(list_inner);

                responseData = json_serializer.Serialize(final_list);
            }

            return responseData.Replace("u0026", "&");
        }

        /// <summary>
        /// Builds candidate routes from every ordered pair of territory break-ups returned for the
        /// employee. Pairs for which a route already exists are dropped, and the rest are returned
        /// as display names and id pairs.
        /// </summary>
        public string Get_Offline_TerritoryBreakUp_Type_Fare_By_Parent(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> final_list = new List<Dictionary<string, object>>();
            Dictionary<string, object> list_inner = null;
            List<Dictionary<string, object>> rootResp = new List<Dictionary<string, object>>();

            try
            {

                Dictionary<string, object> root = null;
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);

                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dt1 = dsRequest.Tables[0];

                    #region Request Variables

                    if (!dt1.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt1.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt1.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    // TerritoryBreakupId must be present and numeric; a blank value throws
                    // FormatException at the Int64 conversion below.
                    if (!dt1.Columns.Contains("TerritoryBreakupId")) throw new Exception("TerritoryBreakupId Missing");



                    string EmployeeId = Convert.ToString(dt1.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt1.Rows[0]["SessionId"]);
                    string TerritoryBreakupId = Convert.ToString(dt1.Rows[0]["TerritoryBreakupId"]);

                    #endregion

                    #region Authentication

                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValues = new object[] { EmployeeId };

                    List<SqlParameter> sqlParameter = new List<SqlParameter>();
                    sqlParameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    object connectionString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameter.ToArray());

                    #endregion

                    if (connectionString != null)
                    {
                        string[] settings = Convert.ToString(connectionString).Split('|');
                        string actualSessionId = Helper.Generate_N_Validate_Session(settings[0], settings[1]);

                        if (actualSessionId == SessionId)
                        {
                            #region Valid Session Response

                            String[] parameterNames = new String[] { "@TerritoryBreakupId", "@EmployeeId" };
                            // Both values are converted with Convert.ToInt64, so either one being
                            // non-numeric turns the response into an error after authentication.
                            object[] parameterValue = new object[] { Convert.ToInt64(TerritoryBreakupId), Convert.ToInt64(EmployeeId) };

                            sqlParameter = new List<SqlParameter>();
                            sqlParameter = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValue);

                            DataSet dsResponse = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get_By_Parent", sqlParameter.ToArray());

                            if (dsResponse.Tables.Count > 0 && dsResponse.Tables[0].Rows.Count > 0)
                            {

                                // The nested loops visit every ordered pair, including each row
                                // paired with itself, and each pair costs one database call. For
                                // example, 3 rows give 9 route checks, and both 5|7 and 7|5 are
                                // candidates.
                                foreach (DataRow rowL1 in dsResponse.Tables[0].Rows)
                                {
                                    foreach (DataRow rowL2 in dsResponse.Tables[0].Rows)
                                    {
                                        // A new dictionary is created for every pair, but it is
                                        // added to final_list only when the pair is kept.
                                        list_inner = new Dictionary<string, object>();
                                        // A pair is kept only when the route helper reports no
                                        // stored route for this employee from the rowL1 territory
                                        // to the rowL2 territory.
                                        if (!doesTerritoryBreakUpRouteExists_4_Filter(Convert.ToInt64(EmployeeId), Convert.ToInt64(rowL1["TerritoryBreakupId"]), Convert.ToInt64(rowL2["TerritoryBreakupId"])))
                                        {
                                            // Names are joined with ↔ and ids with '|'. For
                                            // example, ids 5 and 7 give "5|7", and the client must
                                            // split on '|' to recover them.
                                            list_inner.Add("TerritoryBreakupName", rowL1["TerritoryBreakupName"].ToString() + "↔" + rowL2["TerritoryBreakupName"].ToString());
                                            list_inner.Add("TerritoryBreakupId", rowL1["TerritoryBreakupId"].ToString() + "|" + rowL2["TerritoryBreakupId"].ToString());

                                            final_list.Add(list_inner);
                                        }
                                    }
                                }

                                // When every pair was filtered out, the error is built here rather
                                // than thrown, so it is wrapped in rootResp like a success. Its
                                // StatusMsg text also differs from the caught "No Records Found."
                                if (final_list.Count > 0)
                                {
                                    #region Forming JSON

                                    root = new Dictionary<string, object>();
                                    root.Add("responseData", final_list);
                                    root.Add("Status", "success");
                                    rootResp.Add(root);
                                    responseData = json_serializer.Serialize(rootResp);
                                    // Besides &, the < and > escapes are undone, so territory
                                    // names containing them come back literally.
                                    responseData = responseData.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");

                                    #endregion
                                }
                                else
                                {
                                    root = new Dictionary<string, object>();
                                    root.Add("Status", "error");
                                    root.Add("StatusMsg", "No Recored Found.");
                                    rootResp.Add(root);
                                    responseData = json_serializer.Serialize(rootResp);
                                    responseData = responseData.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");
                                }
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }

                            #endregion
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
                list_inner = new Dictionary<string, object>();
                list_inner.Add("Status", "error");
                list_inner.Add("StatusMsg", ex.Message.ToString());
                final_list.Add(list_inner);

                responseData = json_serializer.Serialize(final_list);
            }

            // The same final u0026 replacement applies to both paths.
            return responseData.Replace("u0026", "&");
        }

        /// <summary>
        /// Returns true only when the duplicate check returns a number greater than 0. The same
        /// territory id is passed as both ends of the route. For example, 2 gives true, while 0 or
        /// DBNull gives false; a null result converts to 0 and also gives false. A value above
        /// 32767 would overflow Convert.ToInt16 and throw.
        /// </summary>
        protected bool doesTerritoryBreakUpRouteExists(long EmployeeId, long TerritoryBreakUpId)
        {
            object objResult = SqlHelper.ExecuteScalar(connString, "tblTerritory_StandardFare_Duplicate", new object[] { EmployeeId, TerritoryBreakUpId, TerritoryBreakUpId });
            return objResult == DBNull.Value ? false : Convert.ToInt16(objResult) <= 0 ? false : true;
        }

        /// <summary>
        /// Works like the single-id check, but with distinct ends passed in from-then-to order, so
        /// from 5 to 7 and from 7 to 5 are separate lookups. Exceptions are not caught here; they
        /// propagate to the calling method's catch block and turn its whole response into an error.
        /// </summary>
        protected bool doesTerritoryBreakUpRouteExists_4_Filter(long EmployeeId, long TerritoryBreakUpId_From, long TerritoryBreakUpId_To)
        {
            object objResult = SqlHelper.ExecuteScalar(connString, "tblTerritory_StandardFare_Duplicate", new object[] { EmployeeId, TerritoryBreakUpId_From, TerritoryBreakUpId_To });
            return objResult == DBNull.Value ? false : Convert.ToInt16(objResult) <= 0 ? false : true;
        }

        /// <summary>
        /// Pairs one left territory, chosen by the app, with every territory returned for the
        /// employee, and omits pairs whose route already exists. Unlike the all-pairs method, a
        /// left id that matches no row gives a success response with an empty list.
        /// </summary>
        public string Offline_Territory_Marketwise_Get_Filter_By_Parent(string requestData)
        {
            string responseData = "";
            JavaScriptSerializer json_serializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> final_list = new List<Dictionary<string, object>>();
            Dictionary<string, object> list_inner = null;
            List<Dictionary<string, object>> rootResp = new List<Dictionary<string, object>>();

            try
            {

                Dictionary<string, object> root = null;
                DataSet dsRequest = Helper.convertJsonStringToDataSet(requestData);

                if (dsRequest.Tables[0].Rows.Count > 0)
                {
                    DataTable dt1 = dsRequest.Tables[0];

                    #region Request Variables

                    if (!dt1.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt1.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt1.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt1.Columns.Contains("TerritoryBreakUpId")) throw new Exception("TerritoryBreakUpId Missing");


                    string EmployeeId = Convert.ToString(dt1.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt1.Rows[0]["SessionId"]);
                    //Incase of parent it wont have any id
                    long TerritoryBreakupId = string.IsNullOrEmpty(Convert.ToString(dt1.Rows[0]["TerritoryBreakUpId"])) ? 0 : Convert.ToInt64(dt1.Rows[0]["TerritoryBreakUpId"]);

                    #endregion

                    #region Authentication

                    string[] parameterName = new string[] { "@EmployeeId" };
                    object[] parameterValues = new object[] { EmployeeId };

                    List<SqlParameter> sqlParameter = new List<SqlParameter>();
                    sqlParameter = SqlHelper.Set_SQL_Parameters(parameterName, parameterValues);

                    object connectionString = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameter.ToArray());

                    #endregion

                    if (connectionString != null)
                    {
                        string[] settings = Convert.ToString(connectionString).Split('|');
                        string actualSessionId = Helper.Generate_N_Validate_Session(settings[0], settings[1]);

                        if (actualSessionId == SessionId)
                        {
                            #region Valid Session Response

                            String[] parameterNames = new String[] { "@TerritoryBreakupId", "@EmployeeId" };
                            // The procedure always receives 0 for @TerritoryBreakupId. The
                            // request's id is used only locally, to pick the left row out of the
                            // returned table.
                            object[] parameterValue = new object[] { 0, Convert.ToInt64(EmployeeId) };

                            sqlParameter = new List<SqlParameter>();
                            sqlParameter = SqlHelper.Set_SQL_Parameters(parameterNames, parameterValue);

                            DataSet dsResponse = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TerritoryBreakup_Get_By_Parent", sqlParameter.ToArray());

                            if (dsResponse.Tables.Count > 0 && dsResponse.Tables[0].Rows.Count > 0)
                            {
                                // Left dropdown value from App
                                DataRow[] rw = dsResponse.Tables[0].Select($"TerritoryBreakupId='{TerritoryBreakupId}'");

                                // With no matching row, such as when the request id was blank and
                                // became 0, the loop is skipped and final_list stays empty. It is
                                // still serialized as a success.
                                if (rw.Count() > 0)
                                {
                                    foreach (DataRow row in dsResponse.Tables[0].Rows)
                                    {
                                        list_inner = new Dictionary<string, object>();
                                        // The left territory is fixed, and the right side runs
                                        // over every row, including the left one itself. For
                                        // example, left 5 with rows 5, 7 and 9 gives candidates
                                        // 5|5, 5|7 and 5|9, minus those with an existing route.
                                        if (!doesTerritoryBreakUpRouteExists_4_Filter(Convert.ToInt64(EmployeeId), TerritoryBreakupId, Convert.ToInt64(row["TerritoryBreakupId"].ToString())))
                                        {
                                            // The left name comes from rw[0], so if several rows
                                            // share the id, only the first match names the route.
                                            list_inner.Add("TerritoryBreakupName", Convert.ToString(rw[0]["TerritoryBreakupName"]) + "↔" + row["TerritoryBreakupName"].ToString());
                                            list_inner.Add("TerritoryBreakupId", TerritoryBreakupId.ToString() + "|" + row["TerritoryBreakupId"].ToString());
                                            final_list.Add(list_inner);
                                        }
                                    }
                                }
                                #region Forming JSON 

                                root = new Dictionary<string, object>();
                                root.Add("responseData", final_list);
                                root.Add("Status", "success");
                                rootResp.Add(root);
                                responseData = json_serializer.Serialize(rootResp);
                                responseData = responseData.Replace(@"\u0026", "&").Replace(@"\u003c", "<").Replace(@"\u003e", ">");

                                #endregion
                            }
                            else
                            {
                                throw new Exception("No Records Found.");
                            }

                            #endregion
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
                list_inner = new Dictionary<string, object>();
                list_inner.Add("Status", "error");
                list_inner.Add("StatusMsg", ex.Message.ToString());
                final_list.Add(list_inner);

                responseData = json_serializer.Serialize(final_list);
            }

            // Applies the same final u0026 replacement to both the success and the error output.
            return responseData.Replace("u0026", "&");
        }
    }
}
