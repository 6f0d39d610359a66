/*
 * Implements JSON-in, JSON-out service operations for tour plans and visits, each of which turns
 * requestData into a DataSet with Helper.convertJsonStringToDataSet and reads its fields from the
 * first row of the first table. Every public operation follows the same path: it requires certain
 * columns, then checks the caller. For that check it loads a login value for EmployeeId, splits it
 * on '|', rebuilds a session string with Helper.Generate_N_Validate_Session and compares it to
 * SessionId. It then calls stored procedures through SqlHelper with the class's connString and
 * serializes lists of dictionaries. Any failure is raised as an exception and caught at the end of
 * the method, which returns a one-element array holding Status "error" and StatusMsg. The two
 * protected helpers look up whether an employee already has other field work on a date; one of
 * them is the guard in the date-based tour plan lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;

namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Returns the detail lines of one tour plan for editing. It joins the rows of two stored
        /// procedures into one list, first those from TourPlan_Detail_Get_By_TourPlanId_v2_RM_1
        /// flagged as approved, then those from the "_N" procedure flagged as not approved.
        /// </summary>
        public string RM_TourPlan_Update_v2(string requestData)
        {
            var oJson = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> Row;
            List<Dictionary<string, object>> rowlist = new List<Dictionary<string, object>>();

            try
            {
                // Only the first table, and later only its first row, is read; any further rows in
                // the request are ignored.
                var data = Helper.convertJsonStringToDataSet(requestData);

                // An empty first table gives an error whose message is the raw request text
                // itself.
                if (data.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = data.Tables[0]; // Getting Table Data
                    // DataTable column lookup ignores case when there is no exact match, so the
                    // "SessionID" check here and the "SessionId" read below refer to the same
                    // column. Columns are checked in this order, and the first missing one decides
                    // the message.
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanId")) throw new Exception("TourPlanId Missing");
                    if (!dt.Columns.Contains("BMEmployeeId")) throw new Exception("BMEmployeeId Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string TourPlanId = Convert.ToString(dt.Rows[0]["TourPlanId"]);
                    string BMEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);

                    var sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@EmployeeId" }, new object[] { EmployeeId });
                    // The procedure's scalar is null when it finds no login row for this
                    // EmployeeId, and that case gives "Invalid SessionId or EmployeeId."
                    var TimeStamp = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());
                    if (TimeStamp != null)
                    {
                        // The login value must hold two parts separated by '|'. A value with no
                        // '|' makes TimeStampDetail[1] throw IndexOutOfRangeException, which comes
                        // back as an error response. The rebuilt string must equal SessionId
                        // exactly, including case.
                        string[] TimeStampDetail = Convert.ToString(TimeStamp).Split('|');
                        string VarifySession = Helper.Generate_N_Validate_Session(TimeStampDetail[0], TimeStampDetail[1]);
                        if (VarifySession == SessionId)
                        {
                            // This ExecuteDataset overload takes its values by position, in the
                            // procedure's parameter order. TourPlanId must parse as Int64 or a
                            // FormatException ends the call. Both procedures run before either
                            // result is looked at.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId_v2_RM_1", Convert.ToInt64(TourPlanId), EmployeeId, BMEmployeeId);
                            DataSet dsNotApproved = SqlHelper.ExecuteDataset(connString, "TourPlan_Detail_Get_By_TourPlanId_v2_RM_1_N", Convert.ToInt64(TourPlanId), EmployeeId, BMEmployeeId);
                            // Only the approved set decides success: if it is empty the reply is
                            // "No Records Found.", even when the not-approved set has rows.
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                DataTable dtTours = ds.Tables[0];
                                foreach (DataRow dr in dtTours.Rows)
                                {
                                    // Each row becomes a dictionary of strings in which the
                                    // request's TourPlanId is echoed and the CustomerType column
                                    // is sent under the key CustomerTypeId.
                                    Row = new Dictionary<string, object>();
                                    Row.Add("TourPlanId", TourPlanId);
                                    Row.Add("TourPlanDetailId", Convert.ToString(dr["TourPlanDetailId"]));
                                    Row.Add("BusinessPartnerId", Convert.ToString(dr["BusinessPartnerId"]));
                                    Row.Add("Code", Convert.ToString(dr["Code"]));
                                    Row.Add("FirstName", Convert.ToString(dr["FirstName"]));
                                    Row.Add("LastName", Convert.ToString(dr["LastName"]));
                                    Row.Add("BusinessName", Convert.ToString(dr["BusinessName"]));
                                    Row.Add("PreferredDay", Convert.ToString(dr["PreferredDay"]));
                                    Row.Add("CustomerTypeName", Convert.ToString(dr["CustomerTypeName"]));
                                    Row.Add("CustomerTypeId", Convert.ToString(dr["CustomerType"]));
                                    // "1" marks lines from the first procedure and "0" marks those
                                    // added in the loop below, so approved lines always come first
                                    // in responseData.
                                    Row.Add("TPDEIsApproved", "1");
                                    Rows.Add(Row);
                                }
                                // Assumes the second procedure returns at least one table;
                                // Tables[0] on a DataSet with no tables throws.
                                foreach (DataRow item in dsNotApproved.Tables[0].Rows)
                                {
                                    Row = new Dictionary<string, object>();
                                    Row.Add("TourPlanId", TourPlanId);
                                    Row.Add("TourPlanDetailId", Convert.ToString(item["TourPlanDetailId"]));
                                    Row.Add("BusinessPartnerId", Convert.ToString(item["BusinessPartnerId"]));
                                    Row.Add("Code", Convert.ToString(item["Code"]));
                                    Row.Add("FirstName", Convert.ToString(item["FirstName"]));
                                    Row.Add("LastName", Convert.ToString(item["LastName"]));
                                    Row.Add("BusinessName", Convert.ToString(item["BusinessName"]));
                                    Row.Add("PreferredDay", Convert.ToString(item["PreferredDay"]));
                                    Row.Add("CustomerTypeName", Convert.ToString(item["CustomerTypeName"]));
                                    Row.Add("CustomerTypeId", Convert.ToString(item["CustomerType"]));
                                    Row.Add("TPDEIsApproved", "0");
                                    Rows.Add(Row);
                                }

                                // The success reply is an array with a single object that holds
                                // responseData and Status "success".
                                Row = new Dictionary<string, object>();
                                Row.Add("responseData", Rows);
                                Row.Add("Status", "success");
                                rowlist.Add(Row);
                                oJson = jSearializer.Serialize(rowlist);
                                oJson = oJson.Replace(@"\u0026", "&");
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
                // The error object is appended to Rows. If the exception is raised while data rows
                // are being added, those partly built rows come before the error object in the
                // returned array.
                Row = new Dictionary<string, object>();
                Row.Add("Status", "error");
                Row.Add("StatusMsg", ex.Message.ToString());
                Rows.Add(Row);
                oJson = jSearializer.Serialize(Rows);
            }
            return oJson.Replace("u0026", "&");
        }

        /// <summary>
        /// Lists the tour plans for a given month and year through
        /// TourPlan_Get_By_RM_From_RMID_TourMonthYear_v2. Each result row is copied into a
        /// dictionary that keeps only a fixed set of columns, and for every row a further query
        /// supplies the EmployeeId value that is sent back.
        /// </summary>
        public string TourPlan_Search_By_ZM_By_TourDate_4_Edit_v2(string requestData)
        {
            var oJson = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> Row;
            List<Dictionary<string, object>> rowlist = new List<Dictionary<string, object>>();

            try
            {
                var data = Helper.convertJsonStringToDataSet(requestData);

                if (data.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = data.Tables[0]; // Getting Table Data
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanMonth")) throw new Exception("TourPlanMonth Missing");
                    if (!dt.Columns.Contains("TourPlanYear")) throw new Exception("TourPlanYear Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // Month and year stay strings here; any conversion to numbers is left to the
                    // parameter helper and the procedure.
                    string TourPlanMonth = Convert.ToString(dt.Rows[0]["TourPlanMonth"]);
                    string TourPlanYear = Convert.ToString(dt.Rows[0]["TourPlanYear"]);

                    var sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@EmployeeId" }, new object[] { EmployeeId });
                    var TimeStamp = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());
                    if (TimeStamp != null)
                    {
                        string[] TimeStampDetail = Convert.ToString(TimeStamp).Split('|');
                        string VarifySession = Helper.Generate_N_Validate_Session(TimeStampDetail[0], TimeStampDetail[1]);
                        if (VarifySession == SessionId)
                        {
                            // Replaces the authentication parameter list with the three search
                            // parameters for the listing procedure.
                            sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@EmployeeId", "@TourPlanMonth", "@TourPlanYear" }, new object[] { EmployeeId, TourPlanMonth, TourPlanYear });
                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_By_RM_From_RMID_TourMonthYear_v2", sqlParameters.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                DataTable dtTours = ds.Tables[0];
                                foreach (DataRow dr in dtTours.Rows)
                                {
                                    Row = new Dictionary<string, object>();
                                    // Columns not named in one of the branches below are left out
                                    // of the output, and the keys follow the column order of the
                                    // result set.
                                    foreach (DataColumn dc in ds.Tables[0].Columns)
                                    {
                                        if (dc.ColumnName == "TourPlanDate")
                                        {
                                            // Dates are sent as a two-digit day, two-digit month
                                            // and four-digit year joined by '/'; a null date
                                            // becomes "".
                                            Row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToDateTime(dr[dc]).ToString("dd/MM/yyyy")));
                                        }
                                        else if (dc.ColumnName == "BPCount" || dc.ColumnName == "TourPlanName"
                                            || dc.ColumnName == "TourPlanId" || dc.ColumnName == "IsApproved" || dc.ColumnName == "Remark")
                                        {
                                            Row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToString(dr[dc])));
                                        }
                                        else if (dc.ColumnName == "EmployeeId")
                                        {
                                            // Issues one extra scalar query per row, keyed by that
                                            // row's TourPlanId, and its result is sent in place of
                                            // the stored EmployeeId. A null TourPlanId makes
                                            // Convert.ToInt64 throw, and the whole call then
                                            // returns an error. When the EmployeeId column is null
                                            // the lookup still runs, but "" is emitted.
                                            string ZMEmployeeId = Convert.ToString(SqlHelper.ExecuteScalar(connString, "TourPlan_Get_By_ZM_From_TourPlanId", Convert.ToInt64(dr["TourPlanId"])));
                                            Row.Add(dc.ColumnName, (dr[dc] == DBNull.Value ? "" : Convert.ToString(ZMEmployeeId)));
                                        }
                                    }
                                    Rows.Add(Row);
                                }
                                Row = new Dictionary<string, object>();
                                Row.Add("responseData", Rows);
                                // Both keys hold the same list object, so the serialized reply
                                // carries the rows twice.
                                Row.Add("EmployeeDetails", Rows);
                                Row.Add("Status", "success");
                                rowlist.Add(Row);
                                oJson = jSearializer.Serialize(rowlist);
                                oJson = oJson.Replace(@"\u0026", "&");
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
                Row = new Dictionary<string, object>();
                Row.Add("Status", "error");
                Row.Add("StatusMsg", ex.Message.ToString());
                Rows.Add(Row);
                oJson = jSearializer.Serialize(Rows);
            }
            return oJson.Replace("u0026", "&");
        }

        /// <summary>
        /// For one employee and one date, the method first checks for other field work on that date
        /// and then finds the tour plan for the date. It returns that plan's visit details together
        /// with a claim indicator and a meeting count, all in one object.
        /// </summary>
        public string TourPlan_Get_List_By_EmployeeId_N_TourPlanDate_v2(string requestData)
        {
            var oJson = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            // Lifts the serializer's default length limit so that long detail lists can be
            // serialized. The other operations in this file keep the default, and output above it
            // makes Serialize throw InvalidOperationException, which becomes an error reply.
            jSearializer.MaxJsonLength = Int32.MaxValue;
            List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> detailsJson = new List<Dictionary<string, object>>();
            Dictionary<string, object> Row;
            List<Dictionary<string, object>> rowlist = new List<Dictionary<string, object>>();

            try
            {
                var data = Helper.convertJsonStringToDataSet(requestData);
                if (data.Tables[0].Rows.Count > 0)
                {
                    // TourPlanDate is not among the checked columns; if it is absent, the read at
                    // the ParseExact line throws ArgumentException and the message of that
                    // exception is returned.
                    DataTable dt = data.Tables[0]; // Getting Table Data
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    var sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@EmployeeId" }, new object[] { EmployeeId });
                    var TimeStamp = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());
                    if (TimeStamp != null)
                    {
                        string[] TimeStampDetail = Convert.ToString(TimeStamp).Split('|');
                        string VarifySession = Helper.Generate_N_Validate_Session(TimeStampDetail[0], TimeStampDetail[1]);
                        if (VarifySession == SessionId)
                        {
                            long TourPlanId = 0;
                            // ParseExact accepts only a two-digit day, two-digit month and
                            // four-digit year separated by '/'; a single-digit day such as "5/..."
                            // raises FormatException and an error reply.
                            DateTime dtTourPlanDate = DateTime.ParseExact(Convert.ToString(dt.Rows[0]["TourPlanDate"]), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            // These parameters are used by the listing procedure further down,
                            // because the other-field-work check in between builds its own
                            // parameter list.
                            sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@TourPlanDate", "@EmployeeId" }, new object[] { dtTourPlanDate, EmployeeId });
                            // EmployeeId must parse as Int64 here. A non-empty name returned by
                            // the check becomes the error message, so a date that already has
                            // other field work is refused before any plan lookup.
                            string EmpFieldWorkName = Check_Employee_TourPlan_Has_OtherFieldWork(dtTourPlanDate, Convert.ToInt64(EmployeeId));
                            if (!string.IsNullOrEmpty(EmpFieldWorkName)) throw new Exception(EmpFieldWorkName);

                            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_by_TourPlanDate_4_APP_v2", sqlParameters.ToArray());
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // The inner break stops after the first column, so each row sets
                                // TourPlanId once and the last row wins: rows with ids 10 and then
                                // 12 leave 12.
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    foreach (DataColumn dc in ds.Tables[0].Columns)
                                    {
                                        TourPlanId = Convert.ToInt64(dr["TourPlanId"]);
                                        break;
                                    }
                                }
                                //Get Tour And meeting Detail
                                sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@TourPlanId", "@EmployeeId" }, new object[] { TourPlanId, EmployeeId });
                                // When this procedure returns no table or no rows, detailsJson
                                // stays empty and the reply is still "success".
                                DataSet dsTour = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_by_TourPlanId_4_APP_v2_BM_NEW", sqlParameters.ToArray());
                                if (dsTour.Tables.Count > 0)
                                {
                                    if (dsTour.Tables[0].Rows.Count > 0)
                                    {
                                        foreach (DataRow dr in dsTour.Tables[0].Rows)
                                        {
                                            Row = new Dictionary<string, object>();
                                            // DBNull becomes "", while other values keep their
                                            // database type, so numbers and booleans are
                                            // serialized as JSON numbers and booleans rather than
                                            // strings.
                                            Row.Add("TourPlanDetailId", dr["TourPlanDetailId"] == DBNull.Value ? "" : dr["TourPlanDetailId"]);
                                            Row.Add("TourPlanId", dr["TourPlanId"] == DBNull.Value ? "" : dr["TourPlanId"]);
                                            Row.Add("BusinessPartnerId", dr["BusinessPartnerId"] == DBNull.Value ? "" : dr["BusinessPartnerId"]);
                                            Row.Add("Code", dr["Code"] == DBNull.Value ? "" : dr["Code"]);
                                            Row.Add("FirstName", dr["FirstName"] == DBNull.Value ? "" : dr["FirstName"]);
                                            Row.Add("LastName", dr["LastName"] == DBNull.Value ? "" : dr["LastName"]);
                                            Row.Add("BusinessName", dr["BusinessName"] == DBNull.Value ? "" : dr["BusinessName"]);
                                            Row.Add("CustomerType", dr["CustomerType"] == DBNull.Value ? "" : dr["CustomerType"]);
                                            Row.Add("BPIsApproved", dr["BPIsApproved"] == DBNull.Value ? "" : dr["BPIsApproved"]);
                                            Row.Add("Latitude", dr["Latitude"] == DBNull.Value ? "" : dr["Latitude"]);
                                            Row.Add("Longitude", dr["Longitude"] == DBNull.Value ? "" : dr["Longitude"]);
                                            Row.Add("Mobile", dr["Mobile"] == DBNull.Value ? "" : dr["Mobile"]);
                                            Row.Add("CustomerTypeName", dr["CustomerTypeName"] == DBNull.Value ? "" : dr["CustomerTypeName"]);
                                            // A null IsMeetingFinished is sent as false, and a
                                            // null AreaName is replaced by the row's StateName.
                                            Row.Add("IsMeetingFinished", dr["IsMeetingFinished"] == DBNull.Value ? false : dr["IsMeetingFinished"]);
                                            Row.Add("AreaName", dr["AreaName"] == DBNull.Value ? dr["StateName"] : dr["AreaName"]);
                                            detailsJson.Add(Row);
                                        }
                                    }
                                }
                                sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@TourPlanId", "@EmployeeId" }, new object[] { TourPlanId, EmployeeId });
                                // Convert.ToInt32 of a null scalar gives 0, so a procedure that
                                // returns nothing is reported as IsClaim 0.
                                var IsAClaim = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Claim_Detail_Get_By_TourPlanID", sqlParameters.ToArray()));
                                var oMeetingPendingVisit = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Detail_Get_Meeting_N_TourPlan_Count", sqlParameters.ToArray());
                                // The success object here carries tourdetailData, IsClaim and
                                // AllMeetingFinished rather than the responseData key that the
                                // other operations use.
                                Row = new Dictionary<string, object>();
                                Row.Add("tourdetailData", detailsJson);
                                Row.Add("Status", "success");
                                Row.Add("IsClaim", IsAClaim);
                                // DBNull becomes "0", while a null scalar passes through
                                // Convert.ToString and becomes "".
                                Row.Add("AllMeetingFinished", oMeetingPendingVisit == DBNull.Value ? "0" : Convert.ToString(oMeetingPendingVisit));
                                rowlist.Add(Row);
                                oJson = jSearializer.Serialize(rowlist);
                                oJson = oJson.Replace(@"\u0026", "&");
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
                Row = new Dictionary<string, object>();
                Row.Add("Status", "error");
                Row.Add("StatusMsg", ex.Message.ToString());
                Rows.Add(Row);
                oJson = jSearializer.Serialize(Rows);
            }
            return oJson.Replace("u0026", "&");
        }
        /* check tourplan has already other filed work */
        protected string Check_Employee_TourPlan_Has_OtherFieldWork(DateTime tourPlanDate, long EmployeeId)
        {
            // Returns OtherFieldWorkName from the first row that
            // TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId finds for this date and employee. It
            // returns "" when there is no table, no row or a null name, and callers treat any
            // non-empty result as a conflict.
            var oValue = "";
            try
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@TourPlanDate", "@EmployeeId" }, new object[] { tourPlanDate, EmployeeId });

                DataSet dsStatus = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId", sqlParameters.ToArray());
                if (dsStatus.Tables.Count > 0)
                {
                    if (dsStatus.Tables[0].Rows.Count > 0)
                    {
                        // Convert.ToString of DBNull gives "", so a row with a null name counts as
                        // no conflict.
                        oValue = Convert.ToString(dsStatus.Tables[0].Rows[0]["OtherFieldWorkName"]);
                    }
                }
            }
            catch (Exception)
            {
                // Any database or conversion error is swallowed, and the employee is treated as
                // having no other field work, so a failing lookup never blocks the caller.
                oValue = "";
            }
            return oValue;
        }
        /* check employee has already select other filedwork */
        protected bool hasEmployeeSelectTourPlan4OtherFieldWork(int tourPlanDay, int tourPlanMonth, int tourPlanYear, long EmployeeId)
        {
            // Asks TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId_4_Attendence, with the date
            // passed as separate day, month and year integers, whether the employee has other
            // field work on that date. There is no try block here, so a database error reaches the
            // caller.
            object hasEmployeeSelectTourPlan4OtherFieldWork = false;
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@TourPlanDay", "@TourPlanMonth", "@TourPlanYear", "@EmployeeId" }, new object[] { tourPlanDay, tourPlanMonth, tourPlanYear, EmployeeId });

            hasEmployeeSelectTourPlan4OtherFieldWork = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId_4_Attendence", sqlParameters.ToArray());
            // The result is true only when the scalar is neither null nor DBNull and its text
            // parses as Int16 greater than zero. "2" gives true, while "0", null and DBNull give
            // false. Text that is not numeric, or that lies outside the Int16 range, throws to the
            // caller.
            return (hasEmployeeSelectTourPlan4OtherFieldWork == DBNull.Value ? 0 : hasEmployeeSelectTourPlan4OtherFieldWork == null ? 0 : Convert.ToInt16(hasEmployeeSelectTourPlan4OtherFieldWork.ToString()) > 0 ? 1 : 0) == 1;
        }

        /// <summary>
        /// Records one step of a visit for a tour plan detail line. TourStatus decides which
        /// timestamp is set and which extra work is done for accompanying employees, and then a
        /// single procedure stores the step along with position, distance and device flags. The
        /// reply is an array with one object holding Status and StatusMsg.
        /// </summary>
        public string VisitDetail_Save_4_APP_v2(string requestData)
        {
            var oJson = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
            Dictionary<string, object> Row;

            try
            {
                var data = Helper.convertJsonStringToDataSet(requestData);

                if (data.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = data.Tables[0]; // Getting Table Data
                    if (!dt.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
                    if (!dt.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!dt.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!dt.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
                    if (!dt.Columns.Contains("TourStatus")) throw new Exception("TourStatus Missing");
                    if (!dt.Columns.Contains("BMMeetingOptionId")) throw new Exception("BMMeetingOptionId Missing");
                    if (!dt.Columns.Contains("OtherRemark")) throw new Exception("OtherRemarkToTime Missing");
                    if (!dt.Columns.Contains("PEmployeeId")) throw new Exception("PEmployeeId Missing");
                    if (!dt.Columns.Contains("IsBatteryStatus")) throw new Exception("IsBatteryStatus Missing");
                    if (!dt.Columns.Contains("TrackMode")) throw new Exception("TrackMode Missing");

                    // Stays 0 unless the status is 2 and a stored start position is found.
                    double distance = 0;

                    var EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);

                    var sqlParameters = SqlHelper.Set_SQL_Parameters(new string[] { "@EmployeeId" }, new object[] { EmployeeId });
                    var TimeStamp = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParameters.ToArray());
                    if (TimeStamp != null)
                    {
                        string[] TimeStampDetail = Convert.ToString(TimeStamp).Split('|');
                        string VarifySession = Helper.Generate_N_Validate_Session(TimeStampDetail[0], TimeStampDetail[1]);
                        if (VarifySession == SessionId)
                        {
                            long UserId = Convert.ToInt64(EmployeeId);
                            // An empty TourPlanDetailId becomes 0 and is still used in every
                            // procedure call below.
                            long TourPlanDetailId = Convert.ToString(dt.Rows[0]["TourPlanDetailId"]) == ""
                                ? 0
                                : Convert.ToInt64(dt.Rows[0]["TourPlanDetailId"]);
                            // TourStatus must parse as Int16; any other text throws and the call
                            // returns an error.
                            int TourStatus = Convert.ToInt16(dt.Rows[0]["TourStatus"]);
                            // Latitude and Longitude are optional columns, and when either is
                            // absent or empty, "0" is used in its place.
                            string lat = dt.Columns.Contains("Latitude") ? (string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["Latitude"])) ? "0" : Convert.ToString(dt.Rows[0]["Latitude"])) : "0";
                            string lon = dt.Columns.Contains("Longitude") ? (string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["Longitude"])) ? "0" : Convert.ToString(dt.Rows[0]["Longitude"])) : "0";
                            // IsGPSEnable is read without a presence check. Convert.ToBoolean
                            // later needs the text "true" or "false" in any case; an empty value
                            // or a missing column ends in an error reply before anything is saved.
                            string IsGPSEnable = Convert.ToString(dt.Rows[0]["IsGPSEnable"]);
                            var latstart = "";
                            var lonstart = "";
                            // An empty option id becomes 0, and any other value must parse as
                            // Int16.
                            int BMMeetingOptionId = (Convert.ToString(dt.Rows[0]["BMMeetingOptionId"]) == "" ? 0 : Convert.ToInt16(dt.Rows[0]["BMMeetingOptionId"]));
                            string OtherRemark = Convert.ToString(dt.Rows[0]["OtherRemark"]);
                            DateTime? tourStartDateTime = null;
                            DateTime? tourEndDateTime = null;
                            DateTime? tourReachedDistanationDateTime = null;
                            DateTime? tourMeetingStartedDateTime = null;
                            string IsBatteryStatus = Convert.ToString(dt.Rows[0]["IsBatteryStatus"]);
                            string TrackMode = Convert.ToString(dt.Rows[0]["TrackMode"]);
                            // The track-mode flag is true only for the exact lowercase text
                            // "true"; "True" or "1" give false.
                            bool isMapMyIndiaTrackMode = Convert.ToBoolean((TrackMode.ToString() == "true" ? 1 : 0) != 0);
                            distance = 0;

                            string[] TimeValidate;
                            object[] TimeValidateValue;

                            // The status checks are independent ifs, and each value matches at
                            // most one of them. A status outside 1 to 6 is saved with all four
                            // timestamps null and without any work for accompanying employees.
                            if (TourStatus == 1)
                            {
                                tourStartDateTime = DateTime.Now;
                                if (dt.Rows.Count > 0)
                                {
                                    string strPEmployeeId = Convert.ToString(dt.Rows[0]["PEmployeeId"]);

                                    // PEmployeeId is a comma-separated list whose entries start
                                    // with a numeric id before the first '-'. "12-A,15-B," yields
                                    // ids 12 and 15, and the trailing empty entry is skipped. A
                                    // non-numeric id throws before the final save, but rows
                                    // already inserted for earlier ids remain.
                                    string[] strArray = strPEmployeeId.Split(',');
                                    for (int j = 0; j < strArray.Length; j++)
                                    {
                                        if (strArray[j] != "")
                                        {
                                            long tourPlanDetailId = TourPlanDetailId;
                                            long peMployeeId = Convert.ToInt64(strArray[j].Split('-')[0]);
                                            // The leading 1 is passed to both procedures, and the
                                            // row is inserted only when the count is 0, so a
                                            // repeated start request does not add a second row for
                                            // the same employee.
                                            int exist_PEToured = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, "Visit_Employee_Detail_Get", 1, tourPlanDetailId, peMployeeId));
                                            if (exist_PEToured == 0)
                                            {
                                                SqlHelper.ExecuteNonQuery(connString, "Visit_Detail_Employee_Save_new", 1, tourPlanDetailId, peMployeeId);
                                            }
                                        }
                                    }
                                }
                            }

                            if (TourStatus == 2)
                            {
                                tourReachedDistanationDateTime = DateTime.Now;
                                // The stored start position comes back as two values separated by
                                // '|'. An empty result leaves distance at 0, and a result with no
                                // '|' makes sAddress[1] throw, which ends in an error reply.
                                string latlng = Convert.ToString(SqlHelper.ExecuteScalar(connString, "Visit_Detail_Latitude_Longitude_From_APP_Get_TourStart_LatLong_By_TourPlanDetailId", TourPlanDetailId));
                                if (latlng.Length > 0)
                                {
                                    string[] sAddress = latlng.Split('|');
                                    latstart = string.IsNullOrEmpty(sAddress[0]) ? "0" : sAddress[0];
                                    lonstart = string.IsNullOrEmpty(sAddress[1]) ? "0" : sAddress[1];
                                    distance = Helper.CalculateDistanceInKms(latstart == "" ? 0 : Convert.ToDouble(latstart), lonstart == "" ? 0 : Convert.ToDouble(lonstart), lat == "" ? 0 : Convert.ToDouble(lat), lon == "" ? 0 : Convert.ToDouble(lon));
                                }
                            }
                            if (TourStatus == 3)
                            {
                                tourMeetingStartedDateTime = DateTime.Now;
                            }
                            if (TourStatus == 4)
                            {
                                tourEndDateTime = DateTime.Now;
                                // At status 4 each accompanying employee's joint-field-work
                                // meeting status is updated, and unlike at status 1 no existence
                                // check is made first.
                                if (dt.Rows.Count > 0)
                                {
                                    string strPEmployeeId = Convert.ToString(dt.Rows[0]["PEmployeeId"]);

                                    string[] strArray = strPEmployeeId.Split(',');
                                    for (int j = 0; j < strArray.Length; j++)
                                    {
                                        if (strArray[j] != "")
                                        {
                                            long tourPlanDetailId = TourPlanDetailId;
                                            long peMployeeId = Convert.ToInt64(strArray[j].Split('-')[0]);
                                            if (TourStatus == 4)
                                            {
                                                SqlHelper.ExecuteNonQuery(connString, "Visit_Detail_Latitude_Longitude_From_APP_Update_Meeting_Status_4_JointFieldWork", tourPlanDetailId, peMployeeId);
                                            }
                                        }
                                    }
                                }
                            }
                            // Statuses 5 and 6 only set the end time and leave accompanying
                            // employees untouched.
                            if (TourStatus == 5)
                            {
                                tourEndDateTime = DateTime.Now;
                            }
                            if (TourStatus == 6)
                            {
                                tourEndDateTime = DateTime.Now;
                            }
                            /* Now Saving tour detail */
                            TimeValidate = new string[] { "@TourPlanDetailId", "@TourStartDateTime", "@TourReachedDestinationDateTime", "@TourMeetingStartedDateTime", "@TourEndDateTime", "@Latitude", "@Longitude", "@BMMeetingOptionId", "@VisitStatus", "@OtherRemark", "@KMTravelled", "@IsGPSEnable", "@IsBatteryStatus", "@TrackMode" };
                            TimeValidateValue = new object[] { TourPlanDetailId, tourStartDateTime, tourReachedDistanationDateTime, tourMeetingStartedDateTime, tourEndDateTime, lat, lon, BMMeetingOptionId, TourStatus, OtherRemark, distance, Convert.ToBoolean(IsGPSEnable), IsBatteryStatus, isMapMyIndiaTrackMode };

                            sqlParameters = SqlHelper.Set_SQL_Parameters(TimeValidate, TimeValidateValue);
                            // The save is the last step, and the success reply below is built only
                            // if it does not throw.
                            SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, "Visit_Detail_Latitude_Longitude_From_APP_Save_new", sqlParameters.ToArray());
                            Row = new Dictionary<string, object>();
                            // The success reply carries a fixed message and no data rows.
                            Row.Add("Status", "success");
                            Row.Add("StatusMsg", "Visit Details successfully saved");
                            Rows.Add(Row);
                            oJson = jSearializer.Serialize(Rows);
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
                Row = new Dictionary<string, object>();
                Row.Add("Status", "error");
                Row.Add("StatusMsg", ex.Message.ToString());
                Rows.Add(Row);
                oJson = jSearializer.Serialize(Rows);
            }
            return oJson;
        }
    }
}
