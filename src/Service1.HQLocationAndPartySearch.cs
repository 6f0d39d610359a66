/*
 * Mobile service endpoints that each take a JSON request, check the caller's session, run stored
 * procedures and return a JSON string. Each method follows the same path.
 * Helper.convertJsonStringToDataSet turns the request into a DataSet, and the first row is checked
 * for the required columns. The caller's stored login data is fetched with
 * Login_Get_By_EmployeeId_4_App_Authentication and turned back into a session string. That string
 * must equal the SessionId sent by the client before any real work is done. Results are flattened
 * into lists of string-keyed dictionaries and serialized with JavaScriptSerializer. Every
 * exception, including the deliberate validation throws, is caught and returned as a Status
 * "error" entry, so failures come back as JSON rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns the pending business partners of the employee given as BMEmployeeId. This
        /// happens only after the caller's session is confirmed and IsUnderEmployee accepts the
        /// pair (EmployeeId, BMEmployeeId). Success is an array holding one object with
        /// responseData and Status "success". An empty result is reported as an error, not as an
        /// empty list.
        /// </summary>
        public string BusinessPartner_Get_Pending_List_By_EmployeeId(string requestData)
        {
            string ReturnString = "";
            System.Web.Script.Serialization.JavaScriptSerializer Serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Collection collects the result rows. The catch block appends its error entry to this
            // same list, so rows added before an exception are serialized ahead of the error
            // entry.
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> Collection = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            System.Collections.Generic.Dictionary<string, object> row;
            // param holds only the success envelope, a single dictionary wrapping Collection.
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> param = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            try
            {
                // Tables[0] is read without a count check, so a request that converts to no tables
                // fails here and is reported through the catch block.
                DataSet resDataset = Helper.convertJsonStringToDataSet(requestData);
                if (resDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = resDataset.Tables[0];
                    // These checks only test that the columns exist. A present but empty value
                    // passes here and fails later, for example when Convert.ToInt64 meets an empty
                    // id and throws a FormatException whose message becomes StatusMsg.
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing"); 
                    // DataColumnCollection lookups ignore case when only one column matches. The
                    // check for "SessionID" and the later read of "SessionId" therefore reach the
                    // same column.
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("BMEmployeeId"))
                        throw new Exception("BMEmployeeId Missing");

                    // Only the first row is read. Any further rows in the request are ignored.
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string MRBMEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);

                    string[] ParamNames = { "@EmployeeId" };
                    object[] ParamValues = { EmployeeId };
                    List<SqlParameter> ParamArray = new List<SqlParameter>();
                    ParamArray = SqlHelper.Set_SQL_Parameters(ParamNames, ParamValues);
                    // The scalar holds the stored login data. A null result means no login record
                    // for this EmployeeId and produces "Invalid SessionId or EmployeeId."
                    object oDS = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", ParamArray.ToArray());
                    if (oDS != null)
                    {
                        // The value must contain at least two '|'-separated parts. With fewer
                        // parts, index 1 throws IndexOutOfRangeException and that exception's
                        // message is returned as StatusMsg.
                        string[] strSesAndLastLogin = Convert.ToString(oDS).Split('|');

                        // The session is rebuilt from the two stored parts and compared with the
                        // client's SessionId by exact, case-sensitive string equality.
                        string Session = Helper.Generate_N_Validate_Session(strSesAndLastLogin[0], strSesAndLastLogin[1]);
                        if (Session == SessionId)
                        {
                            // Both ids are parsed as Int64 here, so a non-numeric EmployeeId or
                            // BMEmployeeId ends in the catch block before the list query runs.
                            if (!IsUnderEmployee(Convert.ToInt64(EmployeeId), Convert.ToInt64(MRBMEmployeeId)))
                                throw new Exception("Invalid BMEmployeeId.");
                            // The pending list is queried for BMEmployeeId, not for the caller's
                            // own EmployeeId.
                            DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_Pending_List_4_App_By_EmployeeId", Convert.ToInt64(MRBMEmployeeId));
                            if (dsEmployee.Tables.Count > 0 && dsEmployee.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                {
                                    row = new System.Collections.Generic.Dictionary<string, object>();
                                    // Only six named columns are copied and any others are
                                    // dropped. Convert.ToString turns DBNull into "", so
                                    // BusinessName and CustomerTypeName never come out null.
                                    // AreaName maps DBNull to "" explicitly. BusinessPartnerId,
                                    // FirstName and LastName are passed through unchanged.
                                    foreach (DataColumn col in dsEmployee.Tables[0].Columns)
                                    {
                                        if (Convert.ToString(col.ColumnName) == "BusinessPartnerId")
                                            row.Add(col.ColumnName, dr[col]);
                                        else if (Convert.ToString(col.ColumnName) == "FirstName")
                                            row.Add(col.ColumnName, dr[col]);
                                        else if (Convert.ToString(col.ColumnName) == "LastName")
                                            row.Add(col.ColumnName, dr[col]);
                                        else if (Convert.ToString(col.ColumnName) == "BusinessName")
                                            row.Add(col.ColumnName, Convert.ToString(dr[col]));

                                        else if (Convert.ToString(col.ColumnName) == "CustomerTypeName")
                                            row.Add(col.ColumnName, Convert.ToString(dr[col]));
                                        else if (Convert.ToString(col.ColumnName) == "AreaName")
                                            row.Add(col.ColumnName, dr[col] == DBNull.Value ? "" : Convert.ToString(dr[col]));
                                    }
                                    Collection.Add(row);
                                }

                                // Wrapping the envelope in the param list makes the JSON an array
                                // of one object: [{"responseData":[...],"Status":"success"}].
                                row = new System.Collections.Generic.Dictionary<string, object>();
                                row.Add("responseData", Collection);
                                row.Add("Status", "success");
                                param.Add(row);
                                ReturnString = Serializer.Serialize(param);
                                ReturnString = ReturnString.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // A result with no tables or no rows goes out as an error response
                                // carrying this message.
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
                    // With zero request rows, the raw request text itself becomes the StatusMsg of
                    // the error response.
                    throw new Exception(requestData);
                }
            }
            catch (Exception err)
            {
                // Error shape is [{"Status":"error","StatusMsg":"..."}] with no responseData key,
                // preceded by any rows already collected.
                row = new System.Collections.Generic.Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", err.Message.ToString());
                Collection.Add(row);
                ReturnString = Serializer.Serialize(Collection);
            }
            return ReturnString.Replace("u0026", "&");
        }

        /// <summary>
        /// Saves the caller's headquarters location. State, city and city area names are resolved
        /// to ids through Helper lookups, and the record is written with
        /// SetHQLocation_Save_4_EmployeeId. A notification then goes to the id returned by
        /// Helper.getParentEmployeeId. The success reply carries only Status and StatusMsg, without
        /// a responseData envelope.
        /// </summary>
        public string Set_HQ_Location(string requestData)
        {
            string ReturnString = "";
            System.Web.Script.Serialization.JavaScriptSerializer Serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> Collection = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            System.Collections.Generic.Dictionary<string, object> row;
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> param = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            try
            {
                DataSet resDataset = Helper.convertJsonStringToDataSet(requestData);
                if (resDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = resDataset.Tables[0];

                    // All twelve columns must exist before anything else runs. Empty values are
                    // accepted at this stage and are passed on as empty strings.
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("HQLocationId"))
                        throw new Exception("HQLocationId Missing");
                    if (!dt.Columns.Contains("HeadQuaterName"))
                        throw new Exception("HeadQuaterName Missing");
                    if (!dt.Columns.Contains("Address1"))
                        throw new Exception("Address1 Missing");
                    if (!dt.Columns.Contains("StateName"))
                        throw new Exception("StateName Missing");
                    if (!dt.Columns.Contains("CityName"))
                        throw new Exception("CityName Missing");
                    if (!dt.Columns.Contains("PinCode"))
                        throw new Exception("PinCode Missing");
                    if (!dt.Columns.Contains("CityAreaName"))
                        throw new Exception("CityAreaName Missing");
                    if (!dt.Columns.Contains("Latitude"))
                        throw new Exception("Latitude Missing");
                    if (!dt.Columns.Contains("Longitude"))
                        throw new Exception("Longitude Missing");

                    // Every field is taken from the first request row as text. Only the ids are
                    // converted to numbers later.
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string HQLocationId = Convert.ToString(dt.Rows[0]["HQLocationId"]);
                    string HeadQuaterName = Convert.ToString(dt.Rows[0]["HeadQuaterName"]);
                    string Address1 = Convert.ToString(dt.Rows[0]["Address1"]);
                    string StateName = Convert.ToString(dt.Rows[0]["StateName"]);
                    string CityName = Convert.ToString(dt.Rows[0]["CityName"]);
                    string PinCode = Convert.ToString(dt.Rows[0]["PinCode"]);
                    string CityAreaName = Convert.ToString(dt.Rows[0]["CityAreaName"]);
                    string Latitude = Convert.ToString(dt.Rows[0]["Latitude"]);
                    string Longitude = Convert.ToString(dt.Rows[0]["Longitude"]);

                    string[] ParamNames = { "@EmployeeId" };
                    object[] ParamValues = { EmployeeId };
                    List<SqlParameter> ParamArray = new List<SqlParameter>();
                    ParamArray = SqlHelper.Set_SQL_Parameters(ParamNames, ParamValues);
                    // Same session gate as the other endpoints: fetch stored login data, split on
                    // '|', rebuild the session and compare it with the client's value.
                    object oDS = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", ParamArray.ToArray());
                    if (oDS != null)
                    {
                        string[] strSesAndLastLogin = Convert.ToString(oDS).Split('|');

                        string Session = Helper.Generate_N_Validate_Session(strSesAndLastLogin[0], strSesAndLastLogin[1]);
                        if (Session == SessionId)
                        {
                            // The order of these lookups matters. The city lookup needs StateId
                            // and the city-area lookup needs CityId, so the three calls must keep
                            // this sequence. Each call also receives the caller's EmployeeId.
                            long StateId = Helper.State_Id_Get_By_StateName(connString, StateName, Convert.ToInt64(EmployeeId));
                            long CityId = Helper.City_Id_Get_By_CityName(connString, CityName, StateId, Convert.ToInt64(EmployeeId));
                            long CityAreaId = Helper.CityArea_Id_Get_By_CityAreaName(connString, CityAreaName, CityId, Convert.ToInt64(EmployeeId));

                            // Each of the twelve names lines up with the value at the same
                            // position in ParamValues2, so the two arrays must change together.
                            // Address2 and Landmark are sent as empty strings and AreaTerritoryId
                            // as 0. PinCode, Latitude and Longitude go as the raw request strings.
                            string[] ParamNames2 = { "@HeadQuaterName", "@Address1", "@Address2", "@Landmark", "@StateId", "@CityId", "@PinCode", "@AreaTerritoryId", "@CityAreaId", "@Latitude", "@Longitude", "@EmployeeId" };
                            object[] ParamValues2 = { HeadQuaterName, Address1, "", "", Convert.ToInt64(StateId), Convert.ToInt64(CityId), PinCode, 0, Convert.ToInt64(CityAreaId), Latitude, Longitude, Convert.ToInt64(EmployeeId) };
                            List<SqlParameter> ParamArray2 = new List<SqlParameter>();
                            ParamArray2 = SqlHelper.Set_SQL_Parameters(ParamNames2, ParamValues2);
                            // Success is reported as long as this save and the notification steps
                            // below raise no exception.
                            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "SetHQLocation_Save_4_EmployeeId", ParamArray2.ToArray());

                             // These calls run after the save has been executed. If either throws,
                             // the caller receives an error response even though the location
                             // write has already happened.
                             long ParentEmpId = Helper.getParentEmployeeId(Convert.ToInt64(EmployeeId), connString);
                            Add_Notification_Details(Convert.ToInt64(EmployeeId), "HeadQuater Created", "has Created HeadQuater.", Convert.ToInt64(ParentEmpId));

                            row = new System.Collections.Generic.Dictionary<string, object>();
                            row.Add("Status", "success");
                            // The message asks the user to log in again.
                            row.Add("StatusMsg", "HQ Location successfully set. Kindly Re-Login into your account.");
                            Collection.Add(row);
                            ReturnString = Serializer.Serialize(Collection);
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
            catch (Exception err)
            {
                row = new System.Collections.Generic.Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", err.Message.ToString());
                Collection.Add(row);
                ReturnString = Serializer.Serialize(Collection);
            }
            return ReturnString;
        }

        /// <summary>
        /// Returns the caller's saved headquarters location from SetHQLocation_Get_4_EmployeeId.
        /// When that yields no rows, it falls back to fields from EmployeeMaster_Get. If both are
        /// empty, no branch assigns ReturnString, and the method returns an empty string rather
        /// than JSON.
        /// </summary>
        public string Get_HQ_Location(string requestData)
        {
            string ReturnString = "";
            System.Web.Script.Serialization.JavaScriptSerializer Serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> Collection = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            System.Collections.Generic.Dictionary<string, object> row;
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> param = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            try
            {
                DataSet resDataset = Helper.convertJsonStringToDataSet(requestData);
                if (resDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = resDataset.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    string[] ParamNames = { "@EmployeeId" };
                    object[] ParamValues = { EmployeeId };
                    List<SqlParameter> ParamArray = new List<SqlParameter>();
                    ParamArray = SqlHelper.Set_SQL_Parameters(ParamNames, ParamValues);
                    object oDS = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", ParamArray.ToArray());
                    if (oDS != null)
                    {
                        string[] strSesAndLastLogin = Convert.ToString(oDS).Split('|');

                        string Session = Helper.Generate_N_Validate_Session(strSesAndLastLogin[0], strSesAndLastLogin[1]);
                        if (Session == SessionId)
                        {
                            // The DataSet comes back with no tables or rows when no location has
                            // been saved for this EmployeeId, which sends control to the fallback
                            // branch below.
                            DataSet dsEmployee = SqlHelper.ExecuteDataset(connString, "SetHQLocation_Get_4_EmployeeId", Convert.ToInt64(EmployeeId));
                            if (dsEmployee.Tables.Count > 0 && dsEmployee.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                {
                                    row = new System.Collections.Generic.Dictionary<string, object>();
                                    // The AreaName column is emitted under the key CityAreaName,
                                    // the same name Set_HQ_Location expects as input.
                                    // HeadQuaterName is forced to a string, so a DBNull there
                                    // becomes "". The other columns pass through unchanged.
                                    foreach (DataColumn col in dsEmployee.Tables[0].Columns)
                                    {
                                        if (col.ColumnName == "HeadQuaterName")
                                            row.Add("HeadQuaterName", Convert.ToString(dr[col]));
                                        else if (col.ColumnName == "Address1")
                                            row.Add("Address1", dr[col]);
                                        else if (col.ColumnName == "Address2")
                                            row.Add("Address2", dr[col]);
                                        else if (col.ColumnName == "StateName")
                                            row.Add("StateName", dr[col]);
                                        else if (col.ColumnName == "CityName")
                                            row.Add("CityName", dr[col]);
                                        else if (col.ColumnName == "PinCode")
                                            row.Add("PinCode", dr[col]);
                                        else if (col.ColumnName == "AreaName")
                                            row.Add("CityAreaName", dr[col]);
                                        else if (col.ColumnName == "Latitude")
                                            row.Add("Latitude", dr[col]);
                                        else if (col.ColumnName == "Longitude")
                                            row.Add("Longitude", dr[col]);
                                    }
                                    Collection.Add(row);
                                }

                                row = new System.Collections.Generic.Dictionary<string, object>();
                                row.Add("responseData", Collection);
                                row.Add("Status", "success");
                                param.Add(row);
                                ReturnString = Serializer.Serialize(param);
                                ReturnString = ReturnString.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // The fallback row has a different shape. The area is emitted as
                                // AreaName instead of CityAreaName, and there are no Latitude or
                                // Longitude keys.
                                DataSet dsEmployeeMast = SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get", Convert.ToInt64(EmployeeId));

                                if (dsEmployeeMast.Tables.Count > 0 && dsEmployeeMast.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dsEmployeeMast.Tables[0].Rows)
                                    {
                                        row = new System.Collections.Generic.Dictionary<string, object>();
                                        foreach (DataColumn col in dsEmployeeMast.Tables[0].Columns)
                                        {
                                            // HeadQuaterName is built as HqName, "-", HqCode, so
                                            // "North" and "07" give "North-07". dr["HqCode"] is
                                            // read by name, so a result without an HqCode column
                                            // throws ArgumentException and returns an error
                                            // response.
                                            if (col.ColumnName == "HqName")
                                                row.Add("HeadQuaterName", Convert.ToString(dr[col]) + "-" + Convert.ToString(dr["HqCode"]));
                                            else if (col.ColumnName == "Address1")
                                                row.Add("Address1", dr[col]);
                                            else if (col.ColumnName == "Address2")
                                                row.Add("Address2", dr[col]);
                                            else if (col.ColumnName == "StateName")
                                                row.Add("StateName", dr[col]);
                                            else if (col.ColumnName == "CityName")
                                                row.Add("CityName", dr[col]);
                                            else if (col.ColumnName == "PinCode")
                                                row.Add("PinCode", dr[col]);
                                            else if (col.ColumnName == "AreaName")
                                                row.Add("AreaName", dr[col]);
                                        }
                                        Collection.Add(row);
                                    }

                                    // The fallback uses the same success envelope as the primary
                                    // branch, so callers tell the two cases apart only by the keys
                                    // inside responseData.
                                    row = new System.Collections.Generic.Dictionary<string, object>();
                                    row.Add("responseData", Collection);
                                    row.Add("Status", "success");
                                    param.Add(row);
                                    ReturnString = Serializer.Serialize(param);
                                    ReturnString = ReturnString.Replace(@"\u0026", "&");
                                }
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
            catch (Exception err)
            {
                row = new System.Collections.Generic.Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", err.Message.ToString());
                Collection.Add(row);
                ReturnString = Serializer.Serialize(Collection);
            }
            return ReturnString.Replace("u0026", "&");
        }
        /// <summary>
        /// Lists business partners for tour planning. CustomerTypeId 2 switches to
        /// StockistMaster_Get_4_App and remaps its columns to the partner shape. Any other value,
        /// including 0 from an empty field, goes to TourPlan_Search_BusinessPartner together with
        /// the customer type and DayOfWeek.
        /// </summary>
        public string TourPlan_Search_BusinessPartner(string requestData)
        {
            string ReturnString = "";
            System.Web.Script.Serialization.JavaScriptSerializer Serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> Collection = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            System.Collections.Generic.Dictionary<string, object> row;
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> param = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            try
            {
                DataSet resDataset = Helper.convertJsonStringToDataSet(requestData);
                if (resDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = resDataset.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("CustomerTypeId"))
                        throw new Exception("CustomerTypeId Missing");

                    if (!dt.Columns.Contains("DayOfWeek"))
                        throw new Exception("DayOfWeek Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    // An empty CustomerTypeId becomes 0. Otherwise Convert.ToInt16 parses it, so
                    // non-numeric text or a value above 32767 throws and is returned as an error.
                    int CustomerTypeId = Convert.ToString(dt.Rows[0]["CustomerTypeId"]) == "" ? 0 : Convert.ToInt16(dt.Rows[0]["CustomerTypeId"]);
                    // DayOfWeek is passed through as text without any check of its content.
                    string DayOfWeek = Convert.ToString(dt.Rows[0]["DayOfWeek"]);

                    string[] ParamNames = { "@EmployeeId" };
                    object[] ParamValues = { EmployeeId };
                    List<SqlParameter> ParamArray = new List<SqlParameter>();
                    ParamArray = SqlHelper.Set_SQL_Parameters(ParamNames, ParamValues);
                    object oDS = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", ParamArray.ToArray());
                    if (oDS != null)
                    {
                        string[] strSesAndLastLogin = Convert.ToString(oDS).Split('|');

                        string Session = Helper.Generate_N_Validate_Session(strSesAndLastLogin[0], strSesAndLastLogin[1]);
                        if (Session == SessionId)
                        {
                            // dsEmployee starts empty, and both branches below replace it with the
                            // query result.
                            DataSet dsEmployee = new DataSet();
                            if (CustomerTypeId == 2)
                            {
                                dsEmployee = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App", 0, Convert.ToInt64(EmployeeId));
                            }
                            else
                            {
                                string[] ParamNames2 = { "@EmployeeId", "@CustomerType", "@BestDaytoVisit" };
                                object[] ParamValues2 = { Convert.ToInt64(EmployeeId), CustomerTypeId, DayOfWeek };
                                // ParamArray is rebuilt for the search. Names and values line up
                                // by position: @EmployeeId, @CustomerType, @BestDaytoVisit.
                                ParamArray = new List<SqlParameter>();
                                ParamArray = SqlHelper.Set_SQL_Parameters(ParamNames2, ParamValues2);
                                dsEmployee = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Search_BusinessPartner", ParamArray.ToArray());
                            }
                            // An empty result in either branch ends in "No Records Found." rather
                            // than an empty list.
                            if (dsEmployee.Tables.Count > 0 && dsEmployee.Tables[0].Rows.Count > 0)
                            {
                                // The same CustomerTypeId test is repeated here because the
                                // stockist result has StockistId, StockistName and StockistCode
                                // columns instead of the partner columns.
                                if (CustomerTypeId == 2)
                                {
                                    foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                    {
                                        row = new System.Collections.Generic.Dictionary<string, object>();
                                        // Each stockist row is reshaped into partner keys.
                                        // StockistId becomes BusinessPartnerId, StockistName
                                        // becomes FirstName and StockistCode becomes BusinessName.
                                        // LastName is an empty string and CustomerTypeId is the
                                        // string "2", while partner rows carry whatever type the
                                        // database returns.
                                        row.Add("BusinessPartnerId", dr["StockistId"]);
                                        row.Add("FirstName", dr["StockistName"]);
                                        row.Add("LastName", "");
                                        row.Add("CustomerTypeId", "2");
                                        row.Add("BusinessName", dr["StockistCode"]);
                                        Collection.Add(row);
                                    }
                                }
                                else
                                {
                                    foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                    {
                                        row = new System.Collections.Generic.Dictionary<string, object>();
                                        // Partner rows copy only these eight columns. A column
                                        // absent from the result simply leaves its key out of the
                                        // row instead of failing.
                                        foreach (DataColumn col in dsEmployee.Tables[0].Columns)
                                        {
                                            if (Convert.ToString(col.ColumnName) == "BusinessPartnerId")
                                                row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "Code")
                                                row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "FirstName")
                                                row.Add(col.ColumnName, dr[col]);

                                            else if (Convert.ToString(col.ColumnName) == "LastName")
                                                row.Add(col.ColumnName, dr[col]);
                                            else if (Convert.ToString(col.ColumnName) == "CustomerTypeName")
                                                row.Add(col.ColumnName, dr[col]);

                                            else if (Convert.ToString(col.ColumnName) == "BusinessName")
                                                row.Add(col.ColumnName, dr[col]);


                                            else if (Convert.ToString(col.ColumnName) == "BestDaytoVisit")
                                                row.Add(col.ColumnName, dr[col]);

                                            else if (Convert.ToString(col.ColumnName) == "CustomerTypeId")
                                                row.Add(col.ColumnName, dr[col]);
                                        }
                                        Collection.Add(row);
                                    }
                                }
                                row = new System.Collections.Generic.Dictionary<string, object>();
                                row.Add("responseData", Collection);
                                row.Add("Status", "success");
                                param.Add(row);
                                ReturnString = Serializer.Serialize(param);
                                ReturnString = ReturnString.Replace(@"\u0026", "&");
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
                    // With zero request rows, the raw request text becomes the StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception err)
            {
                row = new System.Collections.Generic.Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", err.Message.ToString());
                Collection.Add(row);
                ReturnString = Serializer.Serialize(Collection);
            }
            return ReturnString.Replace("u0026", "&");
        }


        /// <summary>
        /// Extended tour plan search that picks its data source from TourPlanType. Type 0 behaves
        /// like TourPlan_Search_BusinessPartner, with stockists for CustomerTypeId 2. Type 2 lists
        /// the partners of a territory market entry and keeps only approved ones, and type 3
        /// searches by a list of area names. Any other TourPlanType leaves the DataSet with no
        /// tables and ends in "No Records Found." Rows from types 2 and 3 and from the type 0
        /// partner search share the same six keys.
        /// </summary>
        public string TourPlan_Search_BusinessPartner_Advanced(string requestData)
        {
            string ReturnString = "";
            System.Web.Script.Serialization.JavaScriptSerializer Serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> Collection = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            System.Collections.Generic.Dictionary<string, object> row;
            System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> param = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            try
            {
                DataSet resDataset = Helper.convertJsonStringToDataSet(requestData);
                if (resDataset.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = resDataset.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("CustomerTypeId"))
                        throw new Exception("CustomerTypeId Missing");

                    if (!dt.Columns.Contains("DayOfWeek"))
                        throw new Exception("DayOfWeek Missing");

                    if (!dt.Columns.Contains("TourPlanType"))
                        throw new Exception("TourPlanType Missing");

                    // TerritoryMarketDetailId must be present even when TourPlanType does not use
                    // it, and the message tells callers to send 0.
                    if (!dt.Columns.Contains("TerritoryMarketDetailId"))
                        throw new Exception("TerritoryMarketDetailId Missing. Pass 0 if not applicable");

                    // AreaName is optional and becomes "" when absent. Otherwise it is split on
                    // commas, each piece is wrapped in single quotes and embedded quotes are
                    // doubled, so "North,Lake's End" becomes "'North','Lake''s End'". Spaces next
                    // to commas stay inside the quotes.
                    string AreaName = dt.Columns.Contains("AreaName") ? Convert.ToString(dt.Rows[0]["AreaName"]) : "";
                    AreaName = String.IsNullOrEmpty(AreaName) ? "" : String.Join(",", AreaName.Split(',').Select(x => String.Format("'{0}'", x.Replace("'", "''"))).ToList());
                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    int CustomerTypeId = Convert.ToString(dt.Rows[0]["CustomerTypeId"]) == "" ? 0 : Convert.ToInt16(dt.Rows[0]["CustomerTypeId"]);
                    string DayOfWeek = Convert.ToString(dt.Rows[0]["DayOfWeek"]);
                    // Empty TourPlanType and TerritoryMarketDetailId both default to 0.
                    // TourPlanType is parsed as Int16 and the detail id as Int64, and unparsable
                    // text throws into the catch block.
                    int TourPlanType = !String.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["TourPlanType"])) ? Convert.ToInt16(dt.Rows[0]["TourPlanType"]) : 0;
                    long TerritoryMarketDetailId = String.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["TerritoryMarketDetailId"])) ? 0 : Convert.ToInt64(dt.Rows[0]["TerritoryMarketDetailId"]);
                    string[] ParamNames = { "@EmployeeId" };
                    object[] ParamValues = { EmployeeId };
                    List<SqlParameter> ParamArray = new List<SqlParameter>();
                    ParamArray = SqlHelper.Set_SQL_Parameters(ParamNames, ParamValues);
                    object oDS = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", ParamArray.ToArray());
                    if (oDS != null)
                    {
                        string[] strSesAndLastLogin = Convert.ToString(oDS).Split('|');

                        string Session = Helper.Generate_N_Validate_Session(strSesAndLastLogin[0], strSesAndLastLogin[1]);
                        if (Session == SessionId)
                        {
                            DataSet dsEmployee = new DataSet();
                            // CustomerTypeId 2 selects stockists only when TourPlanType is 0. For
                            // types 2 and 3 the customer type plays no part in choosing the
                            // source.
                            if (CustomerTypeId == 2 && TourPlanType == 0)
                            {
                                dsEmployee = SqlHelper.ExecuteDataset(connString, "StockistMaster_Get_4_App", 0, Convert.ToInt64(EmployeeId));
                            }
                            else if(TourPlanType == 0)
                            {
                                string[] ParamNames2 = { "@EmployeeId", "@CustomerType", "@BestDaytoVisit","@AreaName" };
                                // This branch always sends an empty @AreaName, so the area filter
                                // from the request is not applied to the type 0 search.
                                object[] ParamValues2 = { Convert.ToInt64(EmployeeId), CustomerTypeId, DayOfWeek,"" };
                                ParamArray = new List<SqlParameter>();
                                ParamArray = SqlHelper.Set_SQL_Parameters(ParamNames2, ParamValues2);
                                dsEmployee = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Search_BusinessPartner", ParamArray.ToArray());
                            }
                            else if(TourPlanType == 2)
                            {
                                // A detail id of 0 or below is rejected with an explicit error
                                // before any query runs.
                                if (TerritoryMarketDetailId > 0)
                                {
                                    dsEmployee = SqlHelper.ExecuteDataset(connString, "TerritoryMarketBusinessPartner_Get", (TerritoryMarketDetailId));
                                }
                                else
                                {
                                    throw new Exception("Invalid Patch/Beat. Please select appropriate Patch/Beat");
                                }
                            }
                            else if (TourPlanType == 3)
                            {
                                // The quoted, comma-joined AreaName string built above is passed
                                // here together with EmployeeId. An absent AreaName is passed as
                                // "".
                                dsEmployee = SqlHelper.ExecuteDataset(connString, "TourPlan_Search_BusinessPartner_By_Area", Convert.ToInt64(EmployeeId),AreaName);
                            }
                            
                            // The mapping branches below mirror the selection branches and must
                            // stay in step with them, because each branch reads columns only its
                            // own source returns.
                            if (dsEmployee.Tables.Count > 0 && dsEmployee.Tables[0].Rows.Count > 0)
                            {
                                if (CustomerTypeId == 2 && TourPlanType == 0)
                                {
                                    foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                    {
                                        row = new System.Collections.Generic.Dictionary<string, object>();
                                        row.Add("BusinessPartnerId", dr["StockistId"]);
                                        row.Add("FirstName", dr["StockistName"]);
                                        row.Add("LastName", "");
                                        row.Add("CustomerTypeId", "2");
                                        row.Add("BusinessName", dr["StockistCode"]);
                                        // AreaName falls back to StateName when it is DBNull. If
                                        // both are DBNull, the value stays DBNull.
                                        row.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                        Collection.Add(row);
                                    }
                                }
                                else if (TourPlanType == 0)
                                {
                                    foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                    {
                                        row = new System.Collections.Generic.Dictionary<string, object>();
                                        // Columns are read by name here, unlike the
                                        // column-scanning loop in TourPlan_Search_BusinessPartner.
                                        // A result missing any of these columns throws
                                        // ArgumentException and returns an error response.
                                        row.Add("BusinessPartnerId", dr["BusinessPartnerId"]);
                                        row.Add("FirstName", dr["FirstName"]);
                                        row.Add("LastName", dr["LastName"]);
                                        row.Add("BusinessName", dr["BusinessName"]);
                                        row.Add("CustomerTypeId", dr["CustomerTypeId"]);
                                        row.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                        Collection.Add(row);
                                    }
                                }
                                else if (TourPlanType == 2)
                                {
                                    foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                    {
                                        // Only rows whose IsApproved converts to 1 are kept. A
                                        // DBNull IsApproved makes Convert.ToInt16 throw
                                        // InvalidCastException, which turns the whole response
                                        // into an error.
                                        if (Convert.ToInt16(dr["IsApproved"]) == 1)
                                        {
                                            row = new System.Collections.Generic.Dictionary<string, object>();
                                            row.Add("BusinessPartnerId", dr["BusinessPartnerId"]);
                                            row.Add("FirstName", dr["FirstName"]);
                                            row.Add("LastName", dr["LastName"]);
                                            row.Add("BusinessName", dr["BusinessName"]);
                                            row.Add("CustomerTypeId", dr["CustomerTypeId"]);
                                            row.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                            Collection.Add(row);
                                        }
                                    }
                                }
                                else if (TourPlanType == 3)
                                {
                                    foreach (DataRow dr in dsEmployee.Tables[0].Rows)
                                    {
                                        row = new System.Collections.Generic.Dictionary<string, object>();
                                        row.Add("BusinessPartnerId", dr["BusinessPartnerId"]);
                                        row.Add("FirstName", dr["FirstName"]);
                                        row.Add("LastName", dr["LastName"]);
                                        row.Add("BusinessName", dr["BusinessName"]);
                                        row.Add("CustomerTypeId", dr["CustomerTypeId"]);
                                        row.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                        Collection.Add(row);
                                    }
                                }
                                // Type 2 filtering can drop every row, so a non-empty table can
                                // still yield no entries. That case reports "No Record Found.",
                                // while an empty or missing table reports "No Records Found."
                                if (Collection.Count > 0)
                                {
                                    row = new System.Collections.Generic.Dictionary<string, object>();
                                    row.Add("responseData", Collection);
                                    row.Add("Status", "success");
                                    param.Add(row);
                                }
                                else
                                {
                                    throw new Exception("No Record Found.");
                                }
                                // param is serialized only after the check above, so a success
                                // reply always holds at least one row.
                                ReturnString = Serializer.Serialize(param);
                                ReturnString = ReturnString.Replace(@"\u0026", "&");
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
                    // With zero request rows, the raw request text becomes the StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception err)
            {
                // Any rows already added to Collection before a failure are serialized ahead of
                // this error entry.
                row = new System.Collections.Generic.Dictionary<string, object>();
                row.Add("Status", "error");
                row.Add("StatusMsg", err.Message.ToString());
                Collection.Add(row);
                ReturnString = Serializer.Serialize(Collection);
            }
            return ReturnString.Replace("u0026", "&");
        }
    }
}
