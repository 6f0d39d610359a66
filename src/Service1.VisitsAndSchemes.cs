/*
 * Handles JSON requests from a mobile app about an employee's visits, visit progress updates, the
 * employee's parent record, and scratch-card schemes matched to a purchase amount. Each method
 * follows the same path. The request string is turned into a DataSet, and the first row of its
 * first table is checked for required columns. The caller's SessionId is then compared with a
 * value derived from the stored login record for that EmployeeId, and only on a match does the
 * method call its own stored procedure and reshape the rows into lists of dictionaries. Results
 * are serialized with JavaScriptSerializer into a JSON array, and any exception, including the
 * validation ones thrown on purpose, becomes an array entry with Status "error" and the exception
 * message. The methods share no instance state beyond connString and sDomainName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns the employee's visits as [{"VisitData":[...],"Status":"success"}], with one
        /// dictionary per row keyed by column name. A failed session check, zero rows or
        /// unconvertible input all end as [{"Status":"error","StatusMsg":...}] instead.
        /// </summary>
        public string Visit_Get_By_EmployeeId(string requestData)
        {
            string jsonResult = "";
            var jss = new JavaScriptSerializer();
            // Collects one dictionary per visit row. The catch block also appends its error entry
            // to this same list, after any rows already added before the failure.
            List<Dictionary<string, object>> lstobj = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> lstobj1;
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> final_lstobj = new List<Dictionary<string, object>>();
            try
            {
                // Only the first table and its first row are read. A request that yields no tables
                // makes Tables[0] throw, and the catch turns that into an error reply.
                DataSet requestParams = Helper.convertJsonStringToDataSet(requestData);

                if (requestParams.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = requestParams.Tables[0];
                    #region Validation
                    // Checks run in this order and stop at the first missing column.
                    // DataColumnCollection.Contains ignores case, so "SessionID" here also matches
                    // the "SessionId" column read below.
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    // DeviceID must be present, but its value is not read anywhere in this method.
                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    #endregion
                    #region Header validation.

                    // Convert.ToString turns a DBNull cell into an empty string, so a null
                    // EmployeeId still goes on to the login lookup, as "".
                    string strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    // Session Validation
                    string[] parametersnull = { "@EmployeeId" };
                    object[] valuesnull = { strEmployeeId };
                    List<SqlParameter> spsn = new List<SqlParameter>();
                    // This @EmployeeId parameter list is passed again to Visit_Get_By_EmployeeId
                    // below, so both procedures are keyed by the same employee.
                    spsn = SqlHelper.Set_SQL_Parameters(parametersnull, valuesnull);
                    // Returns the stored login record as one scalar. Null means no record for this
                    // EmployeeId, which is reported as an invalid session or employee.
                    object objsession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spsn.ToArray());
                    #endregion

                    if (objsession != null)
                    {
                        // The stored value must contain a '|' separator because parts 0 and 1 feed
                        // the session generator. A value without one makes sessionData[1] throw
                        // IndexOutOfRangeException, which is returned as an error reply.
                        string[] sessionData = Convert.ToString(objsession).Split('|');
                        // Encrypt Login Id and current session id and Check if both are matched... if not -> logout.
                        string session = Helper.Generate_N_Validate_Session(sessionData[0], sessionData[1]);
                        // Exact, case-sensitive comparison with the client's SessionId. Only an
                        // identical string lets the data query run.
                        if (session == strSessionId)
                        {
                            // Runs only after the session matches, so an unauthenticated request
                            // never reaches the visit data.
                            DataSet dsVisits = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "Visit_Get_By_EmployeeId", spsn.ToArray());
                            // An empty DataSet and a first table with zero rows both become "No
                            // Records Found." and are sent as an error, not as an empty VisitData
                            // list.
                            if (dsVisits.Tables.Count > 0 && dsVisits.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsVisits.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                    foreach (DataColumn col in dsVisits.Tables[0].Columns)
                                    {
                                        // VisitDate is rewritten as day/month/year text, and the
                                        // '/' in the format is the current culture's date
                                        // separator. A value that is not a date makes
                                        // Convert.ToDateTime throw, and the whole reply becomes an
                                        // error.
                                        if (Convert.ToString(col.ColumnName) == "VisitDate")
                                            childRow.Add(col.ColumnName, row[col] == DBNull.Value ? "" : Convert.ToDateTime(row[col]).ToString("dd/MM/yyyy"));
                                        else childRow.Add(col.ColumnName, (row[col] == DBNull.Value) ? "" : row[col]);
                                    }

                                    lstobj.Add(childRow);
                                }

                                // Wraps the rows in one envelope object and the envelope in a
                                // list, so the success reply is a one-element array like the error
                                // reply.
                                lstobj1 = new Dictionary<string, object>();
                                lstobj1.Add("VisitData", lstobj);
                                lstobj1.Add("Status", "success");
                                parentRow.Add(lstobj1);

                                jsonResult = jss.Serialize(parentRow);
                                jsonResult = jsonResult.Replace(@"\u0026", "&");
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
                    // With no rows, the raw request text itself becomes the error message, so the
                    // client gets back exactly what it sent.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Builds the error entry from ex.Message, so the validation texts thrown above are
                // what the client sees.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                lstobj.Add(childRow);
                jsonResult = jss.Serialize(lstobj);
            }
            return jsonResult;
        }

        /// <summary>
        /// Records one step of a tour for TourPlanDetailId. After validation and the session check,
        /// it sets the timestamp matching TourStatus, estimates kilometres on arrival and saves
        /// everything in one stored procedure call. On success it returns a fixed message, because
        /// no result of the save is read.
        /// </summary>
        public string VisitDetail_Save_4_APP(string requestData)
        {
            string jsonResult = "";
            var jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstobj = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            try
            {
                DataSet requestParams = Helper.convertJsonStringToDataSet(requestData);

                if (requestParams.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = requestParams.Tables[0];
                    #region Validation
                    // All eight columns must be present even where their values may be empty. Only
                    // presence is checked here, and values are converted later.
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("TourPlanDetailId"))
                        throw new Exception("TourPlanDetailId Missing");

                    if (!dt.Columns.Contains("TourStatus"))
                        throw new Exception("TourStatus Missing");

                    if (!dt.Columns.Contains("BMMeetingOptionId"))
                        throw new Exception("BMMeetingOptionId Missing");

                    if (!dt.Columns.Contains("OtherRemark"))
                        throw new Exception("OtherRemarkToTime Missing");

                    if (!dt.Columns.Contains("ParentEmployeeId"))
                        throw new Exception("ParentEmployeeId Missing");
                    #endregion
                    double kmTravelled = 0;
                    #region Header validation.

                    string strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // ParentEmployeeId is read before the session check. An empty value later
                    // becomes 0 for @TravellingWithParentId.
                    string strParentEmployeeId = Convert.ToString(dt.Rows[0]["ParentEmployeeId"]);

                    // Session Validation
                    string[] parametersnull = { "@EmployeeId" };
                    object[] valuesnull = { strEmployeeId };
                    List<SqlParameter> spsn = new List<SqlParameter>();
                    spsn = SqlHelper.Set_SQL_Parameters(parametersnull, valuesnull);
                    object objsession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spsn.ToArray());
                    #endregion

                    if (objsession != null)
                    {
                        string[] sessionData = Convert.ToString(objsession).Split('|');
                        // Encrypt Login Id and current session id and Check if both are matched... if not -> logout.
                        string session = Helper.Generate_N_Validate_Session(sessionData[0], sessionData[1]);
                        if (session == strSessionId)
                        {
                            // Conversions run only after the session matches. A non-numeric
                            // EmployeeId, TourPlanDetailId or TourStatus throws and is returned as
                            // an error reply, and only ParentEmployeeId accepts an empty string,
                            // mapped to 0.
                            long iParentEmployeeId = strParentEmployeeId == "" ? 0 : Convert.ToInt64(strParentEmployeeId);
                            long iEmployeeId = Convert.ToInt64(strEmployeeId);
                            long iTourPlanDetailId = Convert.ToInt64(dt.Rows[0]["TourPlanDetailId"]);
                            // TourStatus goes through Convert.ToInt16, so values outside
                            // -32768..32767 throw OverflowException. It is saved as @VisitStatus.
                            int iTourStatus = Convert.ToInt16(dt.Rows[0]["TourStatus"]);
                            // Coordinates stay as strings. When a column is absent, the text "0"
                            // is used, which also disables the distance step below.
                            string strLatitude = dt.Columns.Contains("Latitude") ? Convert.ToString(dt.Rows[0]["Latitude"]) : "0";
                            string strLongitude = dt.Columns.Contains("Longitude") ? Convert.ToString(dt.Rows[0]["Longitude"]) : "0";
                            string strStartLatitude = "";
                            string strStartLongitude = "";
                            // An empty BMMeetingOptionId maps to 0. Any other value goes through
                            // the same Int16 range limit as TourStatus.
                            int iMeetingOptionId = Convert.ToString(dt.Rows[0]["BMMeetingOptionId"]) == "" ? 0 : Convert.ToInt16(dt.Rows[0]["BMMeetingOptionId"]);
                            string strOtherRemark = Convert.ToString(dt.Rows[0]["OtherRemark"]);

                            // TourStatus selects which one of these four timestamps is set, and
                            // the rest are passed as null. A TourStatus outside 1..5 sets none of
                            // them but is still saved.
                            DateTime? TourStartDateTime = null;
                            DateTime? TourEndDateTime = null;
                            DateTime? TourReachedDestinationDateTime = null;
                            DateTime? TourMeetingStartedDateTime = null;

                            // Stays 0 unless a status-2 request finds a stored start position and
                            // has a current position.
                            kmTravelled = 0;

                            // All timestamps come from DateTime.Now, the server's local clock, not
                            // from a time sent by the app.
                            if (iTourStatus == 1)
                                TourStartDateTime = DateTime.Now;

                            // Status 2 is the only case that computes distance. It looks up where
                            // this tour started and measures from there to the current position.
                            if (iTourStatus == 2)
                            {
                                TourReachedDestinationDateTime = DateTime.Now;
                                // Find for KM Travelled.
                                string sLatLongStart = Convert.ToString(SqlHelper.ExecuteScalar(connString, "Visit_Detail_Latitude_Longitude_From_APP_Get_TourStart_LatLong_By_TourPlanDetailId", iTourPlanDetailId));
                                // Convert.ToString of a null scalar gives "", so a missing start
                                // position skips the distance and leaves kmTravelled at 0.
                                if (sLatLongStart.Length > 0)
                                {
                                    // The start position is expected as "latitude|longitude". For
                                    // example, "10.5|20.25" yields start latitude 10.5 and
                                    // longitude 20.25, while a value without '|' makes sarr[1]
                                    // throw and the save is reported as an error.
                                    string[] sarr = sLatLongStart.Split('|');
                                    strStartLatitude = sarr[0];
                                    strStartLongitude = sarr[1];
                                    // Distance is computed only when the current latitude and
                                    // longitude both differ from the text "0". An empty start part
                                    // is passed as 0.
                                    if (strLatitude != "0" && strLongitude != "0")
                                        kmTravelled = Helper.distanceInKilometer(strStartLatitude == "" ? (double)0 : Convert.ToDouble(strStartLatitude),
                                                                                 strStartLongitude == "" ? (double)0 : Convert.ToDouble(strStartLongitude),
                                                                                 strLatitude == "" ? (double)0 : Convert.ToDouble(strLatitude),
                                                                                 strLongitude == "" ? (double)0 : Convert.ToDouble(strLongitude), 'K');
                                }
                            }

                            if (iTourStatus == 3)
                                TourMeetingStartedDateTime = DateTime.Now;

                            // Statuses 4 and 5 both set only TourEndDateTime. They differ only in
                            // the @VisitStatus value saved.
                            if (iTourStatus == 4)
                            {
                                TourEndDateTime = DateTime.Now;
                            }

                            if (iTourStatus == 5)
                            {
                                TourEndDateTime = DateTime.Now;
                            }

                            // Names and values are paired by position. Both arrays hold 13 entries
                            // in the same order, so adding or moving a parameter means editing
                            // both arrays at the same index.
                            string[] param = { "@TourPlanDetailId", "@TourStartDateTime", "@Latitude", "@Longitude", "@TourEndDateTime", "@VisitStatus", "@BMMeetingOptionId", "@OtherRemark",
                                             "@EmployeeId","@TourReachedDestinationDateTime", "@TourMeetingStartedDateTime","@KMTravelled","@TravellingWithParentId"};
                            object[] values = { iTourPlanDetailId, TourStartDateTime, strLatitude, strLongitude, TourEndDateTime, iTourStatus, iMeetingOptionId, strOtherRemark, 
                                                iEmployeeId, TourReachedDestinationDateTime, TourMeetingStartedDateTime,kmTravelled,iParentEmployeeId };
                            spsn = SqlHelper.Set_SQL_Parameters(param, values);
                            // Runs the save through ExecuteReader. No rows it might return are
                            // read, and the success reply below does not depend on them.
                            SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, "Visit_Detail_Latitude_Longitude_From_APP_Save", spsn.ToArray());

                            // The success reply carries no data, only Status and StatusMsg, inside
                            // a one-element array.
                            childRow = new Dictionary<string, object>();                            
                            childRow.Add("Status", "success");
                            childRow.Add("StatusMsg", "Visit Details successfully saved");
                            lstobj.Add(childRow);

                            jsonResult = jss.Serialize(lstobj);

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
                    // Same raw-request echo as the other methods when the first table has no rows.
                    throw new Exception(requestData);
                }
            }
            catch (Exception ex)
            {
                // Any conversion, lookup or save failure above ends here as Status "error" with
                // the exception text.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                lstobj.Add(childRow);
                jsonResult = jss.Serialize(lstobj);
            }
            return jsonResult;
        }

        /// <summary>
        /// Looks up the employee's parent record and returns its rows under the "StatusMsg" key of
        /// a success envelope, after the same validation and session check as the visit list.
        /// </summary>
        public string Employee_Travel_With_Parent(string requestData)
        {
            string jsonResult = "";
            var jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstobj = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> lstobj1;
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> final_lstobj = new List<Dictionary<string, object>>();
            try
            {
                DataSet requestParams = Helper.convertJsonStringToDataSet(requestData);

                if (requestParams.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = requestParams.Tables[0];
                    #region Validation
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");
                    #endregion
                    #region Header validation.

                    // Read from the first request row only. Extra rows in the request are ignored.
                    string strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    // Session Validation
                    string[] parametersnull = { "@EmployeeId" };
                    object[] valuesnull = { strEmployeeId };
                    List<SqlParameter> spsn = new List<SqlParameter>();
                    spsn = SqlHelper.Set_SQL_Parameters(parametersnull, valuesnull);
                    object objsession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spsn.ToArray());
                    #endregion

                    if (objsession != null)
                    {
                        string[] sessionData = Convert.ToString(objsession).Split('|');
                        // Encrypt Login Id and current session id and Check if both are matched... if not -> logout.
                        string session = Helper.Generate_N_Validate_Session(sessionData[0], sessionData[1]);
                        if (session == strSessionId)
                        {
                            // Receives the same parameter list built for the session procedure, so
                            // this query is keyed by the same @EmployeeId without building new
                            // parameters.
                            DataSet dsVisits = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "EmployeeMaster_Get_ParentEmployeeId", spsn.ToArray());
                            if (dsVisits.Tables.Count > 0 && dsVisits.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsVisits.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                    foreach (DataColumn col in dsVisits.Tables[0].Columns)
                                    {
                                        // Unlike the visit list, DBNull becomes the string "0"
                                        // here, so an empty parent id reads as "0" rather than "".
                                        childRow.Add(col.ColumnName, (row[col] == DBNull.Value) ? "0" : row[col]);
                                    }

                                    lstobj.Add(childRow);
                                }

                                lstobj1 = new Dictionary<string, object>();
                                // The row list is stored under "StatusMsg", not under a data key,
                                // so clients read the parent rows from that field.
                                lstobj1.Add("StatusMsg", lstobj);
                                lstobj1.Add("Status", "success");
                                parentRow.Add(lstobj1);

                                jsonResult = jss.Serialize(parentRow);
                                jsonResult = jsonResult.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // Zero rows is reported as an error, so an employee with no parent
                                // row gets Status "error" rather than an empty list.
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
                lstobj.Add(childRow);
                jsonResult = jss.Serialize(lstobj);
            }
            return jsonResult;
        }

        /// <summary>
        /// Lists the schemes matching the given Amount, each with a "Voucher" list built from its
        /// products, inside [{"Schemes":[...],"Status":"success","StatusMsg":...}].
        /// </summary>
        public string Scheme_Get_Details_By_Value(string requestData)
        {
            string jsonResult = "";
            var jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstobj = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> lstobj1;
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> final_lstobj = new List<Dictionary<string, object>>();
            try
            {
                DataSet requestParams = Helper.convertJsonStringToDataSet(requestData);

                if (requestParams.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = requestParams.Tables[0];
                    #region Validation
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("Amount"))
                        throw new Exception("Amount Missing");

                    if (!dt.Columns.Contains("Amount"))
                        throw new Exception("Amount Missing");
                    #endregion
                    #region Header validation.

                    string strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    Double priceValue = Convert.ToDouble(dt.Rows[0]["Amount"]);

                    // Session Validation
                    string[] parametersnull = { "@EmployeeId" };
                    object[] valuesnull = { strEmployeeId };
                    List<SqlParameter> spsn = new List<SqlParameter>();
                    spsn = SqlHelper.Set_SQL_Parameters(parametersnull, valuesnull);
                    object objsession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spsn.ToArray());
                    #endregion

                    if (objsession != null)
                    {
                        string[] sessionData = Convert.ToString(objsession).Split('|');
                        // Encrypt Login Id and current session id and Check if both are matched... if not -> logout.
                        string session = Helper.Generate_N_Validate_Session(sessionData[0], sessionData[1]);
                        if (session == strSessionId)
                        {
                            // Replaces the session parameter list, so only @EligibilityPrice, the
                            // unchanged Amount, goes to the scheme procedure.
                            string[] param = { "@EligibilityPrice" };
                            object[] values = { priceValue };
                            spsn = new List<SqlParameter>();
                            spsn = SqlHelper.Set_SQL_Parameters(param, values);

                            DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_EligibilityPrice_MultiOption", spsn.ToArray());
                            if (dsSchemes.Tables.Count > 0 && dsSchemes.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in dsSchemes.Tables[0].Rows)
                                {
                                    childRow = new Dictionary<string, object>();
                                    // Recreated for every scheme row, so each scheme's Voucher
                                    // list holds only its own products.
                                    parentRow = new List<Dictionary<string, object>>();

                                    foreach (DataColumn col in dsSchemes.Tables[0].Columns)
                                    {
                                        // Keys follow the result's column order. Voucher is added
                                        // right after SchemeId and only when products exist, so a
                                        // scheme without products has no Voucher key.
                                        if (col.ColumnName == ("SchemeId"))
                                        {
                                            childRow.Add(col.ColumnName, (row[col] == DBNull.Value) ? "" : row[col]);
                                            // Runs one extra query per scheme, passing SchemeId as
                                            // a long. A DBNull or non-numeric SchemeId makes the
                                            // conversion throw, and the reply becomes an error.
                                            DataSet dsProducts = SqlHelper.ExecuteDataset(connString, "Scheme_Product_Get_By_SchemeId", Convert.ToInt64(row["SchemeId"]));
                                            // Reads Tables[0] of the product result directly, so
                                            // the product procedure is expected to return at least
                                            // one table.
                                            if (dsProducts.Tables[0].Rows.Count > 0)
                                            {
                                                for (int i=0; i < dsProducts.Tables[0].Rows.Count; i++)
                                                {
                                                    // Each product becomes one voucher entry with fixed
                                                    // values: VoucherId "0", an empty VoucherCode and
                                                    // IsUsed false. No voucher data is read from the
                                                    // database.
                                                    lstobj1 = new Dictionary<string, object>();
                                                    lstobj1.Add("SchemeId", Convert.ToString(row["SchemeId"]));
                                                    lstobj1.Add("VoucherId", "0");
                                                    lstobj1.Add("VoucherCode", "");
                                                    lstobj1.Add("IsUsed", false);
                                                    lstobj1.Add("ProductId", dsProducts.Tables[0].Rows[i]["ProductId"]);
                                                    lstobj1.Add("ProductName", dsProducts.Tables[0].Rows[i]["ProductName"]);
                                                    // The image URL is sDomainName, then the product
                                                    // media folder, then the trimmed file name. For
                                                    // example, " a.png " becomes sDomainName +
                                                    // "admin/media/product/a.png".
                                                    lstobj1.Add("ProductImageName", sDomainName + "admin/media/product/" + Convert.ToString(dsProducts.Tables[0].Rows[i]["ProductImageName"]).Trim());
                                                    lstobj1.Add("ProductMRP", dsProducts.Tables[0].Rows[i]["MRP"]);
                                                    lstobj1.Add("ProductQty", dsProducts.Tables[0].Rows[i]["Quantity"]);
                                                    parentRow.Add(lstobj1);
                                                }
                                                childRow.Add("Voucher", parentRow);
                                            }
                                        }
                                        else
                                        {
                                            if (col.ColumnName == ("SchemePhoto"))
                                            {
                                                // The photo is always prefixed with the scheme image
                                                // folder. DBNull converts to an empty string, which
                                                // leaves just the folder URL.
                                                childRow.Add(col.ColumnName, sDomainName + "img/scheme-imgs/" + row[col]?.ToString());
                                            }
                                            else childRow.Add(col.ColumnName, (row[col] == DBNull.Value) ? "" : row[col]);
                                        }
                                    }

                                    // Each scheme dictionary is appended once, after all its
                                    // columns, including its Voucher list, are filled in.
                                    lstobj.Add(childRow);
                                }

                                // After all schemes are processed, the list goes into one envelope
                                // with a fixed StatusMsg, and the envelope goes into final_lstobj,
                                // so the reply is a one-element array.
                                lstobj1 = new Dictionary<string, object>();
                                lstobj1.Add("Schemes", lstobj);
                                lstobj1.Add("Status", "success");

                                lstobj1.Add("StatusMsg", "Select below available scratch cards.");
                                final_lstobj.Add(lstobj1);

                                jsonResult = jss.Serialize(final_lstobj);
                                // Restores literal '&' characters, such as any in scheme or
                                // product names, that the serializer escaped.
                                jsonResult = jsonResult.Replace(@"\u0026", "&");

                            }
                            else
                            {
                                // No matching scheme is reported as an error, not as an empty
                                // Schemes list.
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
                lstobj.Add(childRow);
                jsonResult = jss.Serialize(lstobj);
            }
            return jsonResult.Replace("u0026", "&");
        }

        /// <summary>
        /// Checks whether any scheme becomes eligible if the Amount is raised by 30 percent. If one
        /// does, it returns only a message telling the user how much more to add, and no scheme
        /// rows are returned.
        /// </summary>
        public string Scheme_Get_Details_By_Value_Probability(string requestData)
        {
            string jsonResult = "";
            var jss = new JavaScriptSerializer();
            List<Dictionary<string, object>> lstobj = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> parentRow = new List<Dictionary<string, object>>();
            Dictionary<string, object> childRow;
            List<Dictionary<string, object>> final_lstobj = new List<Dictionary<string, object>>();
            try
            {
                DataSet requestParams = Helper.convertJsonStringToDataSet(requestData);

                if (requestParams.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = requestParams.Tables[0];
                    #region Validation
                    if (!dt.Columns.Contains("EmployeeId"))
                        throw new Exception("EmployeeId Missing");

                    if (!dt.Columns.Contains("SessionID"))
                        throw new Exception("SessionId Missing");

                    if (!dt.Columns.Contains("DeviceID"))
                        throw new Exception("DeviceID Missing");

                    if (!dt.Columns.Contains("Amount"))
                        throw new Exception("Amount Missing");
                    #endregion
                    #region Header validation.

                    string strEmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string strSessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // Converted before the session check, like the previous method, so an
                    // unconvertible Amount is reported whatever the session.
                    Double priceValue = Convert.ToDouble(dt.Rows[0]["Amount"]);

                    // Session Validation
                    string[] parametersnull = { "@EmployeeId" };
                    object[] valuesnull = { strEmployeeId };
                    List<SqlParameter> spsn = new List<SqlParameter>();
                    spsn = SqlHelper.Set_SQL_Parameters(parametersnull, valuesnull);
                    object objsession = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", spsn.ToArray());
                    #endregion

                    if (objsession != null)
                    {
                        string[] sessionData = Convert.ToString(objsession).Split('|');
                        // Encrypt Login Id and current session id and Check if both are matched... if not -> logout.
                        string session = Helper.Generate_N_Validate_Session(sessionData[0], sessionData[1]);
                        if (session == strSessionId)
                        {
                            // For example, Amount 1000 gives morePrice 1000 * 30 / 100 = 300 and
                            // an eligibility price of 1300. Because priceValue is a double, Amount
                            // 999 gives 299.7 and 1298.7.
                            double morePrice = priceValue * 30 / 100;
                            priceValue = priceValue + morePrice;

                            string[] param = { "@EligibilityPrice" };
                            object[] values = { priceValue };
                            spsn = new List<SqlParameter>();
                            spsn = SqlHelper.Set_SQL_Parameters(param, values);
                            // Uses SchemeMaster_Get_By_EligibilityPrice, not the MultiOption
                            // procedure of the previous method. Only whether any row comes back
                            // matters, and the rows themselves are not read.
                            DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_EligibilityPrice", spsn.ToArray());
                            if (dsSchemes.Tables.Count > 0 && dsSchemes.Tables[0].Rows.Count > 0)
                            {
                                childRow = new Dictionary<string, object>();
                                // morePrice is formatted with the default double ToString, which
                                // follows the server's current culture, so fractions appear as
                                // computed, such as "Add more ₹299.7 ...".
                                childRow.Add("StatusMsg", "Add more " + "₹" + morePrice.ToString() + " valued Product and you will get scratch card free.");
                                childRow.Add("Status", "success");                                    
                                lstobj.Add(childRow);

                                jsonResult = jss.Serialize(lstobj);
                                jsonResult = jsonResult.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // If no scheme is available even at the raised price, the reply is
                                // an error rather than a message.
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

                // Same error shape as the other methods: a one-element array with Status "error"
                // and the exception text.
                childRow = new Dictionary<string, object>();
                childRow.Add("Status", "error");
                childRow.Add("StatusMsg", ex.Message.ToString());
                lstobj.Add(childRow);
                jsonResult = jss.Serialize(lstobj);
            }
            return jsonResult;
        }

    }
}
