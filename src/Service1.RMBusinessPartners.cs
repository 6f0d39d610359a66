/*
 * Exposes four app-facing business-partner operations, each taking a JSON request string and
 * returning a JSON array string. Each one follows the same path: Helper.convertJsonStringToDataSet
 * turns the request into a DataSet, required columns are checked on its first table, and a login
 * value is read by stored procedure. That value is split on '|' and both parts go to
 * Helper.Generate_N_Validate_Session, and the real work runs only when the result equals the
 * caller's SessionId. The work is a scheme lookup with a 30 percent uplift, a target-status read,
 * a retailer save with follow-up login, territory and scheme rows, or a paged retailer list. Every
 * exception, including the validation failures thrown on purpose, is caught and returned as an
 * object with Status "error" and the exception text.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Globalization;
using System.Net.Mail;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.XPath;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Device.Location;


namespace SynoLia
{
    public partial class Service1 : IService1
    {
        /// <summary>
        /// Authenticates a business partner, raises the posted Amount by 30 percent and asks the
        /// scheme table whether any scheme matches that raised price. If one does, it returns a
        /// prompt telling the partner how much more to buy. The amount quoted is the 30 percent
        /// increment itself, not a distance to a particular scheme.
        /// </summary>
        public string BP_Scheme_Get_Details_By_Value_Probability(string requestData)
        {
            string strReturn = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            // RootData is serialized only on the error path; the success path serializes Data
            // instead. Either way the caller receives a JSON array holding one object.
            List<Dictionary<string, Object>> RootData = new List<Dictionary<string, object>>();
            List<Dictionary<string, Object>> Data = new List<Dictionary<string, object>>();
            Dictionary<string, Object> aRecord;
            Dictionary<string, Object> errobjRecord;
            List<Dictionary<string, Object>> errData = new List<Dictionary<string, object>>();
            try
            {
                // Only the first row of the first table is ever read, so extra rows in the request
                // are ignored. A request that yields no table makes Tables[0] throw, and that
                // lands in the catch below as an error response.
                DataSet dsData = Helper.convertJsonStringToDataSet(requestData);
                if (dsData.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsData.Tables[0];
                    // Each missing column throws with its own message, so the first absent one in
                    // this order is the one reported. DataTable column lookups by name fall back
                    // to a case-insensitive match, so the "SessionID" check and the "SessionId"
                    // read below refer to the same column.
                    if (!dt.Columns.Contains("BusinessPartnerId")) { throw new System.Exception("BusinessPartnerId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new System.Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new System.Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("Amount")) { throw new System.Exception("Amount Missing"); }

                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    double value = Convert.ToDouble(dt.Rows[0]["Amount"]);

                    string[] array1 = { "@BusinessPartnerId" };

                    object[] obj1 = { BusinessPartnerId };
                    List<SqlParameter> paras = new List<SqlParameter>();
                    paras = SqlHelper.Set_SQL_Parameters(array1, obj1);

                    // The login procedure returns a single value; a null result (no matching row)
                    // means the partner is unknown. That case is reported as an invalid session or
                    // partner.
                    object Sess = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", paras.ToArray());
                    if (Sess != null)
                    {
                        // The stored value must contain at least one '|'; with none, parts[1]
                        // throws and the caller gets an error response instead of a session
                        // mismatch.
                        string[] parts = Convert.ToString(Sess).Split('|');
                        string Session = Helper.Generate_N_Validate_Session(parts[0], parts[1]);
                        // Plain string equality against the regenerated token, so the comparison
                        // is case- and whitespace-sensitive.
                        if (Session == SessionId)
                        {


                            //Additional 30 percent
                            double extwenty = value * 30 / 100;
                            // Example: Amount 1000 gives extwenty 300 and value 1300, so schemes
                            // are looked up at an eligibility price of 1300. Amount 999 gives
                            // 299.7, and that fractional figure appears unrounded in the message.
                            value = value + extwenty;

                            string[] array2 = { "@EligibilityPrice" };
                            object[] obj2 = { value };
                            paras = new List<SqlParameter>();
                            paras = SqlHelper.Set_SQL_Parameters(array2, obj2);

                            // Only the presence of rows matters here; the scheme rows themselves
                            // are not returned to the caller.
                            DataSet dsAll = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_EligibilityPrice", paras.ToArray());
                            if (dsAll.Tables.Count > 0 && dsAll.Tables[0].Rows.Count > 0)
                            {
                                aRecord = new Dictionary<string, object>();
                                // The prefix is the Indian rupee sign, followed by the 30 percent
                                // increment, not the raised total. With Amount 1000 the text reads
                                // "Add more ₹300 valued Product ...".
                                aRecord.Add("StatusMsg", "Add more " + '\u20B9' + extwenty + " valued Product and you will get scratch card free.");
                                aRecord.Add("Status", "success");
                                Data.Add(aRecord);
                                strReturn = jSearializer.Serialize(Data);
                                strReturn = strReturn.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // No matching scheme is reported through the same error shape as a
                                // failed session check.
                                throw new System.Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new System.Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new System.Exception("Invalid SessionId or Business Partner.");
                    }
                }
                else
                {
                    // An empty first table echoes the whole raw request back as the error message.
                    throw new System.Exception(requestData);
                }

            }
            catch (System.Exception ex)
            {

                // Any exception from parsing, conversion, the database or the checks above ends
                // here. The method therefore never throws to its caller, and the exception text
                // goes to the client as StatusMsg.
                errobjRecord = new Dictionary<string, object>();
                errobjRecord.Add("Status", "error");
                errobjRecord.Add("StatusMsg", ex.Message.ToString());
                RootData.Add(errobjRecord);
                strReturn = jSearializer.Serialize(RootData);
            }
            return strReturn;
        }

        /// <summary>
        /// Authenticates an employee and returns the year, month and week target figures for one
        /// business partner. Each result row becomes one entry in responseData, and the entries are
        /// wrapped with Status "success".
        /// </summary>
        public string Get_BusinessPartner_Slab_Status(string requestData)
        {
            string strReturn = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            List<Dictionary<string, Object>> RootData = new List<Dictionary<string, object>>();
            Dictionary<string, Object> objRecord;
            Dictionary<string, Object> errobjRecord;

            try
            {
                List<Dictionary<string, Object>> responseData = new List<Dictionary<string, object>>();
                Dictionary<string, Object> aRecord;
                DataSet dsData = Helper.convertJsonStringToDataSet(requestData);
                if (dsData.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsData.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new System.Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new System.Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new System.Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("BusinessPartnerId")) { throw new System.Exception("BusinessPartnerId Missing"); }


                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    // An empty BusinessPartnerId becomes "0", so the Convert.ToInt64 below
                    // receives a number instead of throwing.
                    string BusinessPartnerId = string.IsNullOrEmpty(Convert.ToString(dt.Rows[0]["BusinessPartnerId"])) ? "0" : Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);

                    string[] array1 = { "@EmployeeId" };

                    object[] obj1 = { EmployeeId };
                    List<SqlParameter> paras = new List<SqlParameter>();
                    paras = SqlHelper.Set_SQL_Parameters(array1, obj1);

                    // Here the session record is looked up by EmployeeId, not by the partner, so
                    // the caller authenticates as the employee.
                    object Sess = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paras.ToArray());
                    if (Sess != null)
                    {
                        string[] parts = Convert.ToString(Sess).Split('|');
                        // Same token check as the scheme method: both '|' parts of the stored
                        // login value regenerate the expected session, and a value without '|'
                        // fails with an index error.
                        string Session = Helper.Generate_N_Validate_Session(parts[0], parts[1]);
                        if (Session == SessionId)
                        {

                            string[] array2 = { "@BusinessPartnerId" };
                            // The ID is sent as a long, so a non-numeric BusinessPartnerId throws
                            // at this point and is reported as an error.
                            object[] obj2 = { Convert.ToInt64(BusinessPartnerId) };
                            paras = new List<SqlParameter>();
                            paras = SqlHelper.Set_SQL_Parameters(array2, obj2);

                            // Only the first result table is read; any further tables the
                            // procedure returns are ignored.
                            DataSet dsScheme = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "BusinessPartner_Target_remaining_year_month_weekwise", paras.ToArray());
                            if (dsScheme.Tables.Count > 0 && dsScheme.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsScheme.Tables[0].Rows)
                                {
                                    objRecord = new Dictionary<string, object>();
                                    // A NULL cell stringifies to "", so every figure falls back to
                                    // "0". All figures stay strings in the JSON, not numbers.
                                    objRecord.Add("YearTarget", string.IsNullOrEmpty(dr["YearTarget"].ToString()) ? "0" : dr["YearTarget"].ToString());

                                    objRecord.Add("RemainYearTarget", string.IsNullOrEmpty(dr["RemainYearTarget"].ToString()) ? "0" : dr["RemainYearTarget"].ToString());

                                    objRecord.Add("MonthTarget", string.IsNullOrEmpty(dr["MonthTarget"].ToString()) ? "0" : dr["MonthTarget"].ToString());
                                    objRecord.Add("RemainMonthTarget", string.IsNullOrEmpty(dr["RemainMonthTarget"].ToString()) ? "0" : dr["RemainMonthTarget"].ToString());

                                    objRecord.Add("WeekTarget", string.IsNullOrEmpty(dr["WeekTarget"].ToString()) ? "0" : dr["WeekTarget"].ToString());

                                    // SchemeId is passed through alongside the targets, with the
                                    // same empty-to-"0" rule.
                                    objRecord.Add("SchemeId", string.IsNullOrEmpty(dr["SchemeId"].ToString()) ? "0" : dr["SchemeId"].ToString());

                                    responseData.Add(objRecord);
                                }
                            }
                            else
                            {
                                // Because an empty result throws, a success response always
                                // carries at least one responseData entry.
                                throw new System.Exception("No Records Found.");
                            }


                            aRecord = new Dictionary<string, object>();
                            // The list sits under responseData inside a one-element array, unlike
                            // the scheme method, which returns its message at the top level.
                            aRecord.Add("responseData", responseData);
                            aRecord.Add("Status", "success");
                            RootData.Add(aRecord);
                            strReturn = jSearializer.Serialize(RootData);

                            strReturn = strReturn.Replace(@"\u0026", "&");

                        }
                        else
                        {
                            throw new System.Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // A missing login row gives the same message as a token mismatch, so the
                        // caller cannot tell the two apart.
                        throw new System.Exception("Invalid SessionId or SessionId is not valid.");
                    }
                }
                else
                {
                    throw new System.Exception(requestData);
                }
            }
            catch (System.Exception ex)
            {
                errobjRecord = new Dictionary<string, object>();
                errobjRecord.Add("Status", "error");
                errobjRecord.Add("StatusMsg", ex.Message.ToString());
                RootData.Add(errobjRecord);
                strReturn = jSearializer.Serialize(RootData);
            }

            return strReturn.Replace("u0026", "&");
        }

        /// <summary>
        /// Registers a retailer from the app. It authenticates the employee, resolves state, city
        /// and area IDs from their names and rejects a duplicate name and phone. It then saves the
        /// master row and, on a positive new ID, creates its login plus optional territory and
        /// scheme links.
        /// </summary>
        public string RM_BusinessPartner_Save_Via_App(string requestData)
        {
            string strReturn = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            List<Dictionary<string, Object>> RootData = new List<Dictionary<string, object>>();
            Dictionary<string, Object> objRecord;
            Dictionary<string, Object> errobjRecord;
            try
            {
                DataSet dsData = Helper.convertJsonStringToDataSet(requestData);
                if (dsData.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsData.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new System.Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("BMEmployeeId")) { throw new System.Exception("BMEmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new System.Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new System.Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("BusinessPartnerId")) { throw new System.Exception("BusinessPartnerId Missing"); }
                    if (!dt.Columns.Contains("Code")) { throw new System.Exception("Code Missing"); }
                    if (!dt.Columns.Contains("FirstName")) { throw new System.Exception("FirstName Missing"); }
                    if (!dt.Columns.Contains("MiddleName")) { throw new System.Exception("MiddleName Missing"); }
                    if (!dt.Columns.Contains("LastName")) { throw new System.Exception("LastName Missing"); }
                    if (!dt.Columns.Contains("CustomerTypeId")) { throw new System.Exception("CustomerTypeId Missing"); }
                    if (!dt.Columns.Contains("RegistrationDate")) { throw new System.Exception("RegistrationDate Missing"); }
                    if (!dt.Columns.Contains("SchemeOpted")) { throw new System.Exception("SchemeOpted Missing"); }
                    if (!dt.Columns.Contains("BusinessName")) { throw new System.Exception("BusinessName Missing"); }
                    if (!dt.Columns.Contains("Phone1")) { throw new System.Exception("Phone1 Missing"); }
                    if (!dt.Columns.Contains("Phone2")) { throw new System.Exception("Phone2 Missing"); }
                    if (!dt.Columns.Contains("Address1")) { throw new System.Exception("Address1 Missing"); }
                    if (!dt.Columns.Contains("Address2")) { throw new System.Exception("Address2 Missing"); }
                    if (!dt.Columns.Contains("Landmark")) { throw new System.Exception("Landmark Missing"); }
                    if (!dt.Columns.Contains("StateName")) { throw new System.Exception("StateName Missing"); }
                    if (!dt.Columns.Contains("CityName")) { throw new System.Exception("CityName Missing"); }
                    if (!dt.Columns.Contains("PinCode")) { throw new System.Exception("PinCode Missing"); }
                    if (!dt.Columns.Contains("CityAreaName")) { throw new System.Exception("CityAreaName Missing"); }
                    if (!dt.Columns.Contains("Latitude")) { throw new System.Exception("Latitude Missing"); }
                    if (!dt.Columns.Contains("Longitude")) { throw new System.Exception("Longitude Missing"); }
                    if (!dt.Columns.Contains("PANCardNo")) { throw new System.Exception("PANCardNo Missing"); }
                    if (!dt.Columns.Contains("DLNo")) { throw new System.Exception("DLNo Missing"); }
                    if (!dt.Columns.Contains("EmailId")) { throw new System.Exception("EmailId Missing"); }
                    if (!dt.Columns.Contains("BestDaytoVisit")) { throw new System.Exception("BestDaytoVisit Missing"); }
                    if (!dt.Columns.Contains("BusinessCapacity")) { throw new System.Exception("BusinessCapacity Missing"); }
                    if (!dt.Columns.Contains("Classification")) { throw new System.Exception("Classification Missing"); }
                    if (!dt.Columns.Contains("CreditDays")) { throw new System.Exception("CreditDays Missing"); }
                    if (!dt.Columns.Contains("CreditLimit")) { throw new System.Exception("CreditLimit Missing"); }
                    if (!dt.Columns.Contains("SiteLocation")) { throw new System.Exception("SiteLocation Missing"); }
                    if (!dt.Columns.Contains("CaptureLocation")) { throw new System.Exception("CaptureLocation Missing"); }
                    // All of these columns must be present, though most may hold empty strings.
                    // Only the fields converted to numbers or dates below reject bad content.
                    if (!dt.Columns.Contains("SchemeId")) { throw new System.Exception("SchemeId Missing"); }

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string BMEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);
                    string Code = Convert.ToString(dt.Rows[0]["Code"]);
                    string FirstName = Convert.ToString(dt.Rows[0]["FirstName"]);
                    string MiddleName = Convert.ToString(dt.Rows[0]["MiddleName"]);
                    string LastName = Convert.ToString(dt.Rows[0]["LastName"]);
                    // An empty CustomerTypeId becomes "0" so the Convert.ToInt16 calls later do
                    // not fail. Values outside the 16-bit range still throw.
                    string CustomerTypeId = Convert.ToString(dt.Rows[0]["CustomerTypeId"]) == "" ? "0" : Convert.ToString(dt.Rows[0]["CustomerTypeId"]);
                    string RegistrationDate = Convert.ToString(dt.Rows[0]["RegistrationDate"]);
                    string SchemeOpted = Convert.ToString(dt.Rows[0]["SchemeOpted"]);
                    string BusinessName = Convert.ToString(dt.Rows[0]["BusinessName"]);
                    string Phone1 = Convert.ToString(dt.Rows[0]["Phone1"]);
                    string Phone2 = Convert.ToString(dt.Rows[0]["Phone2"]);
                    string Address1 = Convert.ToString(dt.Rows[0]["Address1"]);
                    string Address2 = Convert.ToString(dt.Rows[0]["Address2"]);
                    string Landmark = Convert.ToString(dt.Rows[0]["Landmark"]);
                    string StateName = Convert.ToString(dt.Rows[0]["StateName"]);
                    string CityName = Convert.ToString(dt.Rows[0]["CityName"]);
                    string PinCode = Convert.ToString(dt.Rows[0]["PinCode"]);
                    string CityAreaName = Convert.ToString(dt.Rows[0]["CityAreaName"]);
                    string Latitude = Convert.ToString(dt.Rows[0]["Latitude"]);
                    string Longitude = Convert.ToString(dt.Rows[0]["Longitude"]);
                    string PANCardNo = Convert.ToString(dt.Rows[0]["PANCardNo"]);
                    string DLNo = Convert.ToString(dt.Rows[0]["DLNo"]);
                    string EmailId = Convert.ToString(dt.Rows[0]["EmailId"]);
                    string BestDaytoVisit = Convert.ToString(dt.Rows[0]["BestDaytoVisit"]);
                    string BusinessCapacity = Convert.ToString(dt.Rows[0]["BusinessCapacity"]);
                    string Classification = Convert.ToString(dt.Rows[0]["Classification"]);
                    string CreditDays = Convert.ToString(dt.Rows[0]["CreditDays"]);
                    string CreditLimit = Convert.ToString(dt.Rows[0]["CreditLimit"]);
                    string SiteLocation = Convert.ToString(dt.Rows[0]["SiteLocation"]);
                    string CaptureLocation = Convert.ToString(dt.Rows[0]["CaptureLocation"]);
                    // SchemeId is optional in content: empty means 0, and 0 skips the scheme save
                    // further down.
                    long SchemeId = Convert.ToString(dt.Rows[0]["SchemeId"]) == "" ? 0 : Convert.ToInt64(dt.Rows[0]["SchemeId"]);
                    // This column is optional, unlike the ones checked above; when it is absent
                    // the ID is 0 and the territory link is skipped.
                    long TerritoryMarketDetailId = dt.Columns.Contains("TerritoryMarketDetailId") ? Convert.ToInt64(dt.Rows[0]["TerritoryMarketDetailId"]) : 0;

                    string[] array1 = { "@EmployeeId" };

                    object[] obj1 = { EmployeeId };
                    List<SqlParameter> paras = new List<SqlParameter>();
                    paras = SqlHelper.Set_SQL_Parameters(array1, obj1);

                    object Sess = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paras.ToArray());
                    if (Sess != null)
                    {
                        // These three lookups run before the session token is compared, and each
                        // takes the previous one's result. The state ID scopes the city lookup,
                        // and the city ID scopes the area lookup.
                        long StateId = Helper.State_Id_Get_By_StateName(connString, StateName, Convert.ToInt64(EmployeeId));
                        long CityId = Helper.City_Id_Get_By_CityName(connString, CityName, StateId, Convert.ToInt64(EmployeeId));

                        long AreaTerritoryMapId = Helper.CityArea_Id_Get_By_CityAreaName(connString, CityAreaName, CityId, Convert.ToInt64(EmployeeId));
                        string[] parts = Convert.ToString(Sess).Split('|');
                        string Session = Helper.Generate_N_Validate_Session(parts[0], parts[1]);
                        if (Session == SessionId)
                        {
                            // Only the exact string "Yes" counts as opted in; "yes", "Y" or "true"
                            // all become false.
                            bool isSchemeOpted = SchemeOpted == "Yes" ? true : false;
                            // Checked against the posted BusinessPartnerId, business name and
                            // primary phone. Any positive count stops the save before anything is
                            // written.
                            int chkduplic = BusinessPartner_CheckDuplicate_BName_N_MobileNo(Convert.ToInt64(BusinessPartnerId), BusinessName, Phone1);
                            if (!(chkduplic > 0))
                            {
                                DateTime RegDate;
                                // RegistrationDate must be day/month/four-digit-year with slashes.
                                // Any other form throws FormatException, and that happens before
                                // the save, so nothing is written.
                                RegDate = DateTime.ParseExact(RegistrationDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                                // The names here and the values in obj2 are paired by position, so
                                // both arrays must keep the same order and length when a field is
                                // added.
                                string[] array2 = { "@BusinessPartnerId", "@Code", "@FirstName", "@MiddleName", "@LastName", "@CustomerType", "@RegistrationDate", "@SchemeOpted", "@BusinessName", "@Phone1", "@Phone2", "@Address1", "@Address2", "@Landmark", "@StateId", "@CityId", "@PinCode", "@AreaTerritoryId", "@CityAreaId", "@Latitude", "@Longitude", "@PANCardNo", "@DLNo", "@Remark", "@EmployeeId", "@EmailId", "@BestDaytoVisit", "@BusinessCapacity", "@Clasification", "@CreditDays", "@CreditLimit", "@SiteLocation", "@CaptureLocation", "@SchemeId" };

                                // In this pairing @AreaTerritoryId always receives 0 and
                                // @CityAreaId receives the looked-up area ID. @EmployeeId receives
                                // BMEmployeeId rather than the authenticated EmployeeId. @Remark
                                // is a fixed text.
                                object[] obj2 = { Convert.ToInt64(BusinessPartnerId), Code, FirstName, MiddleName, LastName, Convert.ToInt16(CustomerTypeId), RegDate, isSchemeOpted, BusinessName, Phone1, Phone2, Address1, Address2, Landmark, Convert.ToInt64(StateId), Convert.ToInt64(CityId), PinCode, 0, Convert.ToInt64(AreaTerritoryMapId), Latitude, Longitude, PANCardNo, DLNo, "Retailer Registered via APP", Convert.ToInt64(BMEmployeeId), EmailId, BestDaytoVisit, BusinessCapacity, Classification, CreditDays, CreditLimit, SiteLocation, CaptureLocation, SchemeId };

                                paras = new List<SqlParameter>();
                                paras = SqlHelper.Set_SQL_Parameters(array2, obj2);

                                // The procedure's scalar result is taken as the new retailer's ID.
                                // Only a value above 0 counts as saved.
                                Int64 HeaderId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Save", paras.ToArray()));

                                if (HeaderId > 0)
                                {
                                    string[] array3 = { "@BusinessPartnerId", "@Password", "Remark" };
                                    // The login row is created with an empty password for the new
                                    // ID.
                                    object[] obj3 = { HeaderId, "", "Business Partner Login Created" };
                                    paras = new List<SqlParameter>();
                                    paras = SqlHelper.Set_SQL_Parameters(array3, obj3);
                                    SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "BusinessPartner_Login_Save", paras.ToArray());

                                    if (TerritoryMarketDetailId > 0)
                                    {
                                        // Unlike the named-parameter calls above, this overload
                                        // takes the values as a plain list, so their order is what
                                        // ties each one to a procedure parameter.
                                        SqlHelper.ExecuteNonQuery(connString, "Territory_MarketDetail_BusinessPartner_Save", TerritoryMarketDetailId, HeaderId, Convert.ToInt16(CustomerTypeId), false);
                                    }

                                    if (SchemeId > 0)
                                    {

                                        try
                                        {
                                            // A 15-character random code, upper-cased, is stored
                                            // with the scheme link. The timestamp comes from
                                            // Helper.getIndianTime rather than the server clock.
                                            string FreshCode = Helper.GetRandomPasswordUsingGUID(15).ToUpper();
                                            DateTime dtNow = Helper.getIndianTime();
                                            // Any failure in this block is caught and ignored. The
                                            // response still reports the retailer as created and
                                            // returns its ID even if the scheme link was not
                                            // written.
                                            SqlHelper.ExecuteNonQuery(connString, "BusinessPartner_Schemes_Save", HeaderId, SchemeId, FreshCode, dtNow, false);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                else throw new System.Exception("Retailer could not be saved.");

                                objRecord = new Dictionary<string, object>();
                                objRecord.Add("Status", "success");
                                objRecord.Add("StatusMsg", "Retailer successfully created");
                                // The new ID is returned as a string so the app can refer to the
                                // retailer it just created.
                                objRecord.Add("BusinessPartnerId", HeaderId.ToString());
                                RootData.Add(objRecord);
                                strReturn = jSearializer.Serialize(RootData);
                            }
                            else
                            {
                                // This message is returned whenever the duplicate count is
                                // positive.
                                throw new System.Exception("Retailer already exists for selected State and City");
                            }
                        }
                        else
                        {
                            throw new System.Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Here the missing login row gets its own message, unlike the
                        // target-status method.
                        throw new System.Exception("Invalid SessionId or EmployeeId.");
                    }
                }
                else
                {
                    // As in the other operations, an empty first table returns the raw request
                    // text as the error message.
                    throw new System.Exception(requestData);
                }
            }
            catch (System.Exception ex)
            {
                errobjRecord = new Dictionary<string, object>();
                errobjRecord.Add("Status", "error");
                errobjRecord.Add("StatusMsg", ex.Message.ToString());
                RootData.Add(errobjRecord);
                strReturn = jSearializer.Serialize(RootData);
            }

            return strReturn;
        }

        /// <summary>
        /// Authenticates an employee, confirms BMEmployeeId falls under that employee, and returns
        /// one page of retailers. Each page is filtered by search text and partner ID, with a fixed
        /// page size of 25. Only a whitelisted set of columns is copied into each record, and the
        /// total count is sent alongside.
        /// </summary>
        public string RM_BusinessPartner_Get_List(string requestData)
        {
            string strReturn = "";
            JavaScriptSerializer jSearializer = new JavaScriptSerializer();
            List<Dictionary<string, Object>> RootData = new List<Dictionary<string, object>>();
            List<Dictionary<string, Object>> Data = new List<Dictionary<string, object>>();
            Dictionary<string, Object> objRecord;
            Dictionary<string, Object> errobjRecord;
            try
            {
                DataSet dsData = Helper.convertJsonStringToDataSet(requestData);
                if (dsData.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dsData.Tables[0];
                    if (!dt.Columns.Contains("EmployeeId")) { throw new System.Exception("EmployeeId Missing"); }
                    if (!dt.Columns.Contains("BMEmployeeId")) { throw new System.Exception("BMEmployeeId Missing"); }
                    if (!dt.Columns.Contains("SessionID")) { throw new System.Exception("SessionId Missing"); }
                    if (!dt.Columns.Contains("DeviceID")) { throw new System.Exception("DeviceID Missing"); }
                    if (!dt.Columns.Contains("BusinessPartnerId")) { throw new System.Exception("BusinessPartnerId Missing"); }
                    if (!dt.Columns.Contains("SearchText")) { throw new System.Exception("SearchText Missing"); }
                    if (!dt.Columns.Contains("PageIndex")) { throw new System.Exception("PageIndex Missing"); }

                    string EmployeeId = Convert.ToString(dt.Rows[0]["EmployeeId"]);
                    string BMEmployeeId = Convert.ToString(dt.Rows[0]["BMEmployeeId"]);
                    string SessionId = Convert.ToString(dt.Rows[0]["SessionId"]);
                    string BusinessPartnerId = Convert.ToString(dt.Rows[0]["BusinessPartnerId"]);

                    string[] array1 = { "@EmployeeId" };

                    object[] obj1 = { EmployeeId };
                    // Stays 0 unless a result row carries a RecordCount column, in which case
                    // TotalRecords reports that value.
                    long recordCount = 0;

                    List<SqlParameter> paras = new List<SqlParameter>();
                    paras = SqlHelper.Set_SQL_Parameters(array1, obj1);


                    object Sess = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", paras.ToArray());
                    if (Sess != null)
                    {
                        string[] parts = Convert.ToString(Sess).Split('|');
                        string Session = Helper.Generate_N_Validate_Session(parts[0], parts[1]);
                        if (Session == SessionId)
                        {
                            // PageIndex passes through a 16-bit conversion, so values outside
                            // -32768..32767 or non-numeric text throw. How the index is counted is
                            // left to the procedure.
                            int PageIndex = Convert.ToInt16(Convert.ToString(dt.Rows[0]["PageIndex"]));
                            int PageSize = 25;
                            string SearchText = Convert.ToString(dt.Rows[0]["SearchText"]);
                            // This check runs only after the session matches. An employee outside
                            // the BMEmployeeId hierarchy gets an error before any list is read.
                            if (!IsUnderEmployee(Convert.ToInt64(EmployeeId), Convert.ToInt64(BMEmployeeId))) { throw new System.Exception("Invalid BMEmployeeId."); }

                            // Arguments go positionally as partner ID, BM employee ID, page index,
                            // page size and search text, so their order must match the procedure.
                            DataSet dsCart = SqlHelper.ExecuteDataset(connString, "BusinessPartnerMaster_Get_List_4_App_By_EmployeeId", Convert.ToInt64(BusinessPartnerId), Convert.ToInt64(BMEmployeeId), PageIndex, PageSize, SearchText);
                            if (dsCart.Tables.Count > 0 && dsCart.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow dr in dsCart.Tables[0].Rows)
                                {
                                    objRecord = new Dictionary<string, object>();
                                    foreach (DataColumn dc in dsCart.Tables[0].Columns)
                                    {
                                        // Columns not named in this chain are dropped from the
                                        // output. RecordCount is overwritten on every row, so the
                                        // last row's value is the one reported. BusinessName,
                                        // StateName and CityName are forced to strings, so a NULL
                                        // becomes "", while the other columns pass the raw cell
                                        // value.
                                        if (Convert.ToString(dc.ColumnName) == "RecordCount") { recordCount = Convert.ToInt64(dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "BusinessPartnerId") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "Code") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "FirstName") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "LastName") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "CustomerTypeName") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "BusinessName") { objRecord.Add(dc.ColumnName, Convert.ToString(dr[dc])); }
                                        else if (Convert.ToString(dc.ColumnName) == "EmailId") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "StateName") { objRecord.Add(dc.ColumnName, Convert.ToString(dr[dc])); }
                                        else if (Convert.ToString(dc.ColumnName) == "CityName") { objRecord.Add(dc.ColumnName, Convert.ToString(dr[dc])); }
                                        else if (Convert.ToString(dc.ColumnName) == "Landmark") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "Phone1") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "IsApproved") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "BestDaytoVisit") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                        else if (Convert.ToString(dc.ColumnName) == "AreaName") { objRecord.Add(dc.ColumnName, dr[dc]); }
                                    }
                                    // Each row yields one record whose keys follow the procedure's
                                    // column order, not the order of this chain.
                                    Data.Add(objRecord);
                                }

                                Dictionary<string, Object> aRecord = new Dictionary<string, object>();
                                aRecord.Add("responseData", Data);
                                aRecord.Add("Status", "success");
                                // Example: 60 matching retailers with page size 25 give
                                // TotalRecords "60" and at most 25 entries in responseData, so the
                                // app can work out that three pages exist.
                                aRecord.Add("TotalRecords", recordCount.ToString());
                                RootData.Add(aRecord);
                                strReturn = jSearializer.Serialize(RootData);
                                strReturn = strReturn.Replace(@"\u0026", "&");
                            }
                            else
                            {
                                // An empty page, such as an index past the last page, is reported
                                // as an error rather than an empty list.
                                throw new System.Exception("No Records Found.");
                            }
                        }
                        else
                        {
                            throw new System.Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        throw new System.Exception("Invalid SessionId or EmployeeId.");
                    }

                }
                else
                {
                    throw new System.Exception(requestData);
                }

            }
            catch (System.Exception ex)
            {

                // Every failure above, including the hierarchy check and bad PageIndex text,
                // arrives here as an error object.
                errobjRecord = new Dictionary<string, object>();
                errobjRecord.Add("Status", "error");
                errobjRecord.Add("StatusMsg", ex.Message.ToString());
                RootData.Add(errobjRecord);
                strReturn = jSearializer.Serialize(RootData);
            }

            return strReturn.Replace("u0026", "&");
        }


    }
}
