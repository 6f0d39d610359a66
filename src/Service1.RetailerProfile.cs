/*
 * Serves mobile-app requests from business partners: one method saves a partner's profile fields,
 * and four return product categories, brands, subcategories or product details. All five methods
 * follow the same path. Helper.convertJsonStringToDataSet turns the request text into a DataSet,
 * required columns are checked on its first table, and values are read from its first row. The
 * session is then checked by running Login_Get_By_BusinessPartnerId_4_App_Authentication,
 * splitting its result on '|', and comparing Helper.Generate_N_Validate_Session's output with the
 * request's SessionId; only after a match does the data call on the shared connString run.
 * Failures are thrown and caught at the end of each method, so callers get a JSON array holding
 * one Status/StatusMsg object rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Data;


namespace SynoLia
{
    public partial class Service1 : IService1
    {

        /// <summary>
        /// Checks the request for 31 named columns, reads the first row and checks the session. It
        /// then resolves state, city and area names to ids and saves all fields through
        /// BusinessPartnerMaster_Save. On success it returns
        /// [{"Status":"success","StatusMsg":"Profile successfully Updated"}]. Unlike the listing
        /// methods below, it returns the serializer output unchanged, with no backslash or u0026
        /// rewriting.
        /// </summary>
        public string BP_UpdateProfile_Via_App(string requestData)
        {
            // Every path assigns response before the return: the success branch does so, and every
            // other branch throws into the catch, which also assigns it.
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            // Holds exactly one status dictionary on either path; the method serializes the list,
            // so callers always receive a one-element JSON array.
            List<Dictionary<string, Object>> objResult = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> objD = null;

            List<Dictionary<string, Object>> rootObjects = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> rootObject = null;

            try
            {
                // If the conversion yields no tables, indexing Tables[0] throws; that exception is
                // caught below and its message becomes StatusMsg like any other failure.
                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                // Only the first row is read; any further rows in the request table are ignored.
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable tableMB = dataSet.Tables[0];

                    // DataColumnCollection.Contains ignores case, so this check passes when the
                    // request key is spelled "SessionId". The checks run in this order, so when
                    // several columns are absent only the first one listed is reported, e.g. a
                    // request lacking both Code and Phone1 gets "Code Missing".
                    if (!tableMB.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!tableMB.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    if (!tableMB.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!tableMB.Columns.Contains("Code")) throw new Exception("Code Missing");
                    if (!tableMB.Columns.Contains("FirstName")) throw new Exception("FirstName Missing");
                    if (!tableMB.Columns.Contains("MiddleName")) throw new Exception("MiddleName Missing");
                    if (!tableMB.Columns.Contains("LastName")) throw new Exception("LastName Missing");
                    if (!tableMB.Columns.Contains("CustomerTypeId")) throw new Exception("CustomerTypeId Missing");
                    if (!tableMB.Columns.Contains("RegistrationDate")) throw new Exception("RegistrationDate Missing");
                    if (!tableMB.Columns.Contains("SchemeOpted")) throw new Exception("SchemeOpted Missing");
                    if (!tableMB.Columns.Contains("BusinessName")) throw new Exception("BusinessName Missing");
                    if (!tableMB.Columns.Contains("Phone1")) throw new Exception("Phone1 Missing");
                    if (!tableMB.Columns.Contains("Phone2")) throw new Exception("Phone2 Missing");
                    if (!tableMB.Columns.Contains("Address1")) throw new Exception("Address1 Missing");
                    if (!tableMB.Columns.Contains("StateName")) throw new Exception("StateName Missing");
                    if (!tableMB.Columns.Contains("CityName")) throw new Exception("CityName Missing");
                    if (!tableMB.Columns.Contains("PinCode")) throw new Exception("PinCode Missing");
                    if (!tableMB.Columns.Contains("CityAreaName")) throw new Exception("CityAreaName Missing");

                    if (!tableMB.Columns.Contains("Latitude")) throw new Exception("Latitude Missing");
                    if (!tableMB.Columns.Contains("Longitude")) throw new Exception("Longitude Missing");
                    if (!tableMB.Columns.Contains("PANCardNo")) throw new Exception("PANCardNo Missing");
                    if (!tableMB.Columns.Contains("DLNo")) throw new Exception("DLNo Missing");
                    if (!tableMB.Columns.Contains("EmailId")) throw new Exception("EmailId Missing");
                    if (!tableMB.Columns.Contains("BestDaytoVisit")) throw new Exception("BestDaytoVisit Missing");
                    if (!tableMB.Columns.Contains("BusinessCapacity")) throw new Exception("BusinessCapacity Missing");
                    if (!tableMB.Columns.Contains("Classification")) throw new Exception("Classification Missing");
                    if (!tableMB.Columns.Contains("CreditDays")) throw new Exception("CreditDays Missing");
                    if (!tableMB.Columns.Contains("CreditLimit")) throw new Exception("CreditLimit Missing");
                    if (!tableMB.Columns.Contains("SiteLocation")) throw new Exception("SiteLocation Missing");
                    if (!tableMB.Columns.Contains("CaptureLocation")) throw new Exception("CaptureLocation Missing");
                    if (!tableMB.Columns.Contains("SchemeId")) throw new Exception("SchemeId Missing");


                    // The row indexer falls back to a case-insensitive match, which is why reading
                    // "SessionId" works after the presence check used "SessionID".
                    string sessionId = Convert.ToString(tableMB.Rows[0]["SessionId"]);

                    string businessPartnerId = Convert.ToString(tableMB.Rows[0]["BusinessPartnerId"]);
                    string businessPartnerCode = Convert.ToString(tableMB.Rows[0]["Code"]);
                    string firstName = Convert.ToString(tableMB.Rows[0]["FirstName"]);
                    string middleName = Convert.ToString(tableMB.Rows[0]["MiddleName"]);
                    string lastName = Convert.ToString(tableMB.Rows[0]["LastName"]);
                    string customerTypeId = Convert.ToString(tableMB.Rows[0]["CustomerTypeId"]);
                    string registrationDate = Convert.ToString(tableMB.Rows[0]["RegistrationDate"]);  //dd/MM/yyyy
                    string schemeOpted = Convert.ToString(tableMB.Rows[0]["SchemeOpted"]);
                    string businessName = Convert.ToString(tableMB.Rows[0]["BusinessName"]);
                    string phone1 = Convert.ToString(tableMB.Rows[0]["Phone1"]);
                    string phone2 = Convert.ToString(tableMB.Rows[0]["Phone2"]);
                    string address1 = Convert.ToString(tableMB.Rows[0]["Address1"]);
                    string stateName = Convert.ToString(tableMB.Rows[0]["StateName"]);
                    string cityName = Convert.ToString(tableMB.Rows[0]["CityName"]);
                    string pinCode = Convert.ToString(tableMB.Rows[0]["PinCode"]);
                    string cityAreaName = Convert.ToString(tableMB.Rows[0]["CityAreaName"]);

                    string latitude = Convert.ToString(tableMB.Rows[0]["Latitude"]);
                    string longitude = Convert.ToString(tableMB.Rows[0]["Longitude"]);
                    string panCardNo = Convert.ToString(tableMB.Rows[0]["PANCardNo"]);
                    string dlNo = Convert.ToString(tableMB.Rows[0]["DLNo"]);
                    string emailId = Convert.ToString(tableMB.Rows[0]["EmailId"]);
                    string bestDaytoVisit = Convert.ToString(tableMB.Rows[0]["BestDaytoVisit"]);
                    string businessCapacity = Convert.ToString(tableMB.Rows[0]["BusinessCapacity"]);
                    string classification = Convert.ToString(tableMB.Rows[0]["Classification"]);
                    string creditDays = Convert.ToString(tableMB.Rows[0]["CreditDays"]);
                    string creditLimit = Convert.ToString(tableMB.Rows[0]["CreditLimit"]);
                    string siteLocation = Convert.ToString(tableMB.Rows[0]["SiteLocation"]);
                    string captureLocation = Convert.ToString(tableMB.Rows[0]["CaptureLocation"]);
                    // The conversion runs before the session check, so a non-numeric or empty
                    // SchemeId fails here and its conversion error is returned even when the
                    // session would also have been rejected.
                    long schemeId = Convert.ToInt64(tableMB.Rows[0]["SchemeId"]);

                    //VALIDATE SESSIONID
                    string[] fieldNames = { "@BusinessPartnerId" };
                    object[] fieldValues = { businessPartnerId };
                    List<SqlParameter> spParams = new List<SqlParameter>();
                    spParams = SqlHelper.Set_SQL_Parameters(fieldNames, fieldValues);

                    // ExecuteScalar yields the first column of the first row; the null test treats
                    // "no matching login row" as an unknown partner id.
                    object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", spParams.ToArray());
                    if (obj != null)
                    {
                        // The scalar must hold at least two '|'-separated parts. With only one
                        // part, values[1] throws IndexOutOfRangeException, and that exception's
                        // message is returned as the error text.
                        string[] values = Convert.ToString(obj).Split('|');
                        string sessionExpired = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        // Ordinal, case-sensitive string equality: the client's SessionId must
                        // match the generated value character for character.
                        if(sessionExpired == sessionId)
                        {
                            // Only the exact text "Yes" counts as opted in; "yes", "YES" or "Y"
                            // all give false.
                            bool isSchemeOpted = (schemeOpted == "Yes" ? true : false);
                            // The three lookups must run in this order because each id feeds the
                            // next: stateId narrows the city lookup and cityId narrows the area
                            // lookup, so a misspelled state name can change both later ids.
                            long stateId = Helper.State_Id_Get_By_StateName(connString, stateName, 0);
                            long cityId = Helper.City_Id_Get_By_CityName(connString, cityName, stateId, 0);
                            long cityAreaId = Helper.CityArea_Id_Get_By_CityAreaName(connString, cityAreaName, cityId, 0);

                            // The text must be day/month/four-digit year with two-digit day and
                            // month and '/' separators. A value such as a single-digit day, or a
                            // year-first date, throws FormatException, which is caught and
                            // reported.
                            DateTime registrationTime = DateTime.ParseExact(registrationDate, "dd/MM/yyyy",
                                                       System.Globalization.CultureInfo.InvariantCulture);

                            //UPDATE PROFILE
                            string[] fieldNames2 = { "@BusinessPartnerId", "@Code", "@FirstName", "@MiddleName", "@LastName", "@CustomerType", "@RegistrationDate", "@SchemeOpted", "@BusinessName", "@Phone1", "@Phone2", "@Address1", "@Address2", "@Landmark", "@StateId", "@CityId", "@PinCode", "@AreaTerritoryId", "@CityAreaId", "@Latitude", "@Longitude", "@PANCardNo", "@DLNo", "@Remark", "@EmployeeId", "@EmailId", "@BestDaytoVisit", "@BusinessCapacity", "@Clasification", "@CreditDays", "@CreditLimit", "@SiteLocation", "@CaptureLocation", "@SchemeId" };
                            // Values pair with fieldNames2 purely by position, and both arrays
                            // hold 34 entries. Address2 and Landmark are sent as empty strings,
                            // AreaTerritoryId and EmployeeId as 0, and Remark as fixed text.
                            // Adding a parameter means inserting the name and the value at the
                            // same index, or every later value shifts onto the wrong parameter.
                            // Convert.ToInt16 throws for empty text and overflows above 32767, so
                            // CustomerTypeId must be a small integer.
                            object[] fieldValues2 = { Convert.ToInt64(businessPartnerId),
                            businessPartnerCode, firstName, middleName, lastName, Convert.ToInt16(customerTypeId),registrationTime,
                            isSchemeOpted, businessName, phone1, phone2, address1, "", "",
                            stateId, cityId, pinCode, 0, cityAreaId,
                            latitude,longitude,panCardNo,dlNo,"Business Partner Update via APP",0,emailId,bestDaytoVisit,businessCapacity,
                            classification,creditDays,creditLimit,siteLocation,captureLocation, schemeId};
                            List<SqlParameter> spParams2 = new List<SqlParameter>();
                            spParams2 = SqlHelper.Set_SQL_Parameters(fieldNames2, fieldValues2);

                            // The returned value is converted but not inspected afterwards, so
                            // success is reported whenever the save and the conversion complete
                            // without throwing.
                            long retValue = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "BusinessPartnerMaster_Save", spParams2.ToArray()));


                            objD = new Dictionary<string, Object>();

                            objD.Add("Status", "success");
                            objD.Add("StatusMsg", "Profile successfully Updated");

                            objResult.Add(objD);
                            response = serializer.Serialize(objResult);
                        }
                        else
                        {
                            // Reached when a login row exists but the generated session text
                            // differs from the client's SessionId.
                            throw new Exception("Invalid SessionId or SessionId is not valid.");
                        }
                    }
                    else
                    {
                        // Reached when the authentication procedure returns no value for this
                        // BusinessPartnerId.
                        throw new Exception("Invalid SessionId or Business Partner Id.");
                    }
                }
                else
                {
                    // The exception message is the raw request text, so an empty first table sends
                    // the caller's own request back as StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                // Catches every failure above: parsing, missing columns, conversions, SQL errors
                // and the deliberate throws. Each becomes a Status "error" object whose StatusMsg
                // is the exception message.
                objD = new Dictionary<string, Object>();
                objD.Add("Status", "error");
                objD.Add("StatusMsg", e.Message.ToString());

                objResult.Add(objD);
                response = serializer.Serialize(objResult);
            }

            return response;
        }

        /// <summary>
        /// Lists product categories after the same session check, returning only rows whose Status
        /// is true. Each item is reduced to its CategoryId, CategoryName and Status. Success output
        /// is wrapped as [{"responseData":[...],"Status":"success"}] and then has its escapes
        /// rewritten before return.
        /// </summary>
        public string BP_Master_Category(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            List<Dictionary<string, Object>> objResult = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> objD = null;

            List<Dictionary<string, Object>> rootObjects = new List<Dictionary<string, Object>>();

            try
            {
                Dictionary<string, Object> rootObject = null;

                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                // As in the profile update, only the first request row matters and an empty table
                // echoes the request text as the error message.
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable tableMB = dataSet.Tables[0];
                    // Only three columns are required here. Their checks run in this order, so a
                    // request missing all three reports "BusinessPartnerId Missing".
                    if (!tableMB.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!tableMB.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!tableMB.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(tableMB.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(tableMB.Rows[0]["SessionId"]);

                    //VALIDATE SESSIONID
                    string[] fieldNames = { "@BusinessPartnerId" };
                    object[] fieldValues = { businessPartnerId };
                    List<SqlParameter> spParams = new List<SqlParameter>();
                    spParams = SqlHelper.Set_SQL_Parameters(fieldNames, fieldValues);

                    // Same authentication call and '|' split as the profile update; a missing row
                    // or a mismatched session ends in the catch with the matching message.
                    object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", spParams.ToArray());
                    if (obj != null)
                    {
                        string[] values = Convert.ToString(obj).Split('|');
                        string sessionExpired = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        if (sessionExpired == sessionId)
                        {
                            // Passes the literal 0 as the single argument after the procedure
                            // name; the request supplies no filter for this list.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductCategory_Get", 0);

                            // The emptiness test counts every returned row, active or not. So if
                            // rows exist but none has a true Status, the result is success with an
                            // empty responseData list rather than "No Records Found."
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    // Convert.ToBoolean accepts a bool or the text "True"/"False"
                                    // in any case; a DBNull or other text throws and sends the
                                    // whole request to the catch.
                                    if (Convert.ToBoolean(row["Status"]))
                                    {
                                        objD = new Dictionary<string, Object>();
                                        // Walks the result's columns in table order and copies
                                        // only the named ones, so the JSON keys keep the
                                        // procedure's column order and spelling. Extra columns the
                                        // procedure returns are dropped.
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            // Matching uses exact, case-sensitive names.
                                            // CategoryName goes through Convert.ToString, so a
                                            // DBNull name becomes an empty string, while
                                            // CategoryId and Status keep their database types.
                                            if (Convert.ToString(col.ColumnName) == "CategoryId") objD.Add(col.ColumnName, row[col]);
                                            else if (Convert.ToString(col.ColumnName) == "CategoryName") objD.Add(col.ColumnName, Convert.ToString(row[col]));
                                            else if (Convert.ToString(col.ColumnName) == "Status") objD.Add(col.ColumnName, row[col]);
                                        }

                                        objResult.Add(objD);
                                    }
                                }
                                // The status sits beside the list rather than inside each item,
                                // giving [{"responseData":[{...},{...}],"Status":"success"}].
                                rootObject = new Dictionary<string, Object>();
                                rootObject.Add("responseData", objResult);
                                rootObject.Add("Status", "success");

                                rootObjects.Add(rootObject);

                                response = serializer.Serialize(rootObjects);
                                response = response.Replace('\\'.ToString(), "");

                            }
                            else
                            {
                                // Reached only when the procedure returns no table or a table with
                                // zero rows.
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    // Same behaviour as the profile update: an empty request table returns the
                    // request text as StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                // The error path skips the backslash strip above, so only the final Replace
                // touches this text.
                objD = new Dictionary<string, Object>();
                objD.Add("Status", "error");
                objD.Add("StatusMsg", e.Message.ToString());

                objResult.Add(objD);
                response = serializer.Serialize(objResult);
            }

            // This undoes the '&' escape. It also runs on the error path.
            return response.Replace(@"u0026", @"&"); ;
        }

        /// <summary>
        /// Lists product brands filtered by category and subcategory, after the same session check.
        /// Only rows with a true Status are returned, each reduced to ProductBrandId, BrandName and
        /// Status. Output shape and escape rewriting match the category list.
        /// </summary>
        public string BP_Master_Brand(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            List<Dictionary<string, Object>> objResult = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> objD = null;

            List<Dictionary<string, Object>> rootObjects = new List<Dictionary<string, Object>>();

            try
            {
                Dictionary<string, Object> rootObject = null;

                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable tableMB = dataSet.Tables[0];
                    if (!tableMB.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    if (!tableMB.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!tableMB.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
                    // CategoryId and SubCategoryId must be present as keys but may be empty; the
                    // empty case is turned into 0 further down.
                    if (!tableMB.Columns.Contains("CategoryId")) throw new Exception("CategoryId Missing");
                    if (!tableMB.Columns.Contains("SubCategoryId")) throw new Exception("SubCategoryId Missing");

                    // All four values come from the first row only; later rows in the request are
                    // ignored.
                    string businessPartnerId = Convert.ToString(tableMB.Rows[0]["BusinessPartnerId"]);
                    string sessionId = Convert.ToString(tableMB.Rows[0]["SessionId"]);
                    string categoryId = Convert.ToString(tableMB.Rows[0]["CategoryId"]);
                    string subCategoryId = Convert.ToString(tableMB.Rows[0]["SubCategoryId"]);

                    //VALIDATE SESSIONID
                    string[] fieldNames = { "@BusinessPartnerId" };
                    object[] fieldValues = { businessPartnerId };
                    List<SqlParameter> spParams = new List<SqlParameter>();
                    spParams = SqlHelper.Set_SQL_Parameters(fieldNames, fieldValues);

                    object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", spParams.ToArray());
                    if (obj != null)
                    {
                        string[] values = Convert.ToString(obj).Split('|');
                        string sessionExpired = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        if (sessionExpired == sessionId)
                        {
                            // Empty text maps to 0 and anything else must parse as a 64-bit
                            // integer. For example, CategoryId "" with SubCategoryId "7" sends (0,
                            // 7). A non-numeric value such as "abc" throws FormatException and is
                            // reported as the error.
                            long catId = (categoryId == "" ? 0 : Convert.ToInt64(categoryId));
                            long subCatId = (subCategoryId == "" ? 0 : Convert.ToInt64(subCategoryId));
                            // The two ids are passed in this order, category first, after the
                            // procedure name.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductBrand_Get_Filter_by_Category_SubCategory_Koffice", catId, subCatId);

                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    // Same active-row filter as the category list; if every
                                    // returned row is inactive, the response is success with an
                                    // empty responseData.
                                    if (Convert.ToBoolean(row["Status"]))
                                    {
                                        objD = new Dictionary<string, Object>();
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            // Only ProductBrandId, BrandName and Status are
                                            // copied, in the result's column order. BrandName is
                                            // stringified so a DBNull becomes "", while the id and
                                            // Status keep their database types.
                                            if (Convert.ToString(col.ColumnName) == "ProductBrandId") objD.Add(col.ColumnName, row[col]);
                                            else if (Convert.ToString(col.ColumnName) == "BrandName") objD.Add(col.ColumnName, Convert.ToString(row[col]));
                                            else if (Convert.ToString(col.ColumnName) == "Status") objD.Add(col.ColumnName, row[col]);
                                        }

                                        objResult.Add(objD);
                                    }
                                }
                                rootObject = new Dictionary<string, Object>();
                                rootObject.Add("responseData", objResult);
                                rootObject.Add("Status", "success");

                                rootObjects.Add(rootObject);

                                response = serializer.Serialize(rootObjects);
                                // Removes every backslash so the u0026 rewrite on return restores
                                // '&' in brand names.
                                response = response.Replace('\\'.ToString(), "");

                            }
                            else
                            {
                                // Thrown only when the procedure returns no table or zero rows,
                                // not when all rows are inactive.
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    // Echoes the raw request as the error text when the request's first table has
                    // no rows.
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                // Error objects are not wrapped in responseData; they have the same one-element
                // array shape as the profile update's errors.
                objD = new Dictionary<string, Object>();
                objD.Add("Status", "error");
                objD.Add("StatusMsg", e.Message.ToString());

                objResult.Add(objD);
                response = serializer.Serialize(objResult);
            }

            return response.Replace(@"u0026", @"&"); ;
        }

        /// <summary>
        /// Lists the subcategories of one category after the session check, returning active rows
        /// reduced to SubCategoryId, subCategoryName and Status. Output shape and escape rewriting
        /// match the category and brand lists.
        /// </summary>
        public string BP_Master_SubCategory_By_categoryId(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            List<Dictionary<string, Object>> objResult = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> objD = null;

            List<Dictionary<string, Object>> rootObjects = new List<Dictionary<string, Object>>();

            try
            {
                Dictionary<string, Object> rootObject = null;

                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable tableMB = dataSet.Tables[0];
                    if (!tableMB.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    // CategoryId is required as a key, but unlike the brand filter it is not
                    // converted here, so its text goes to the procedure as given.
                    if (!tableMB.Columns.Contains("CategoryId")) throw new Exception("CategoryId Missing");
                    if (!tableMB.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!tableMB.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    // Values are read from the first request row only, using the same
                    // case-insensitive column lookup as above.
                    string businessPartnerId = Convert.ToString(tableMB.Rows[0]["BusinessPartnerId"]);
                    string categoryId = Convert.ToString(tableMB.Rows[0]["CategoryId"]);
                    string sessionId = Convert.ToString(tableMB.Rows[0]["SessionId"]);

                    //VALIDATE SESSIONID
                    string[] fieldNames = { "@BusinessPartnerId" };
                    object[] fieldValues = { businessPartnerId };
                    List<SqlParameter> spParams = new List<SqlParameter>();
                    spParams = SqlHelper.Set_SQL_Parameters(fieldNames, fieldValues);

                    object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", spParams.ToArray());
                    if (obj != null)
                    {
                        string[] values = Convert.ToString(obj).Split('|');
                        string sessionExpired = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        if (sessionExpired == sessionId)
                        {
                            // categoryId is passed as the string read from the request, not as a
                            // number; an empty string is not mapped to 0 here.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductSubcategory_Get_By_CategoryId", categoryId);

                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    // Only rows whose Status converts to true are output; a DBNull
                                    // Status throws and ends in the catch.
                                    if (Convert.ToBoolean(row["Status"]))
                                    {
                                        objD = new Dictionary<string, Object>();
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            // The lowercase "subCategoryName" must match the
                                            // procedure's column name exactly, because == is
                                            // case-sensitive; a column spelled "SubCategoryName"
                                            // would be silently left out of every item.
                                            if (Convert.ToString(col.ColumnName) == "SubCategoryId") objD.Add(col.ColumnName, row[col]);
                                            else if (Convert.ToString(col.ColumnName) == "subCategoryName") objD.Add(col.ColumnName, Convert.ToString(row[col]));
                                            else if (Convert.ToString(col.ColumnName) == "Status") objD.Add(col.ColumnName, row[col]);
                                        }

                                        objResult.Add(objD);
                                    }
                                }
                                rootObject = new Dictionary<string, Object>();
                                rootObject.Add("responseData", objResult);
                                rootObject.Add("Status", "success");

                                rootObjects.Add(rootObject);

                                response = serializer.Serialize(rootObjects);
                                // Same backslash strip as the other lists, so the u0026
                                // replacement on return can restore '&'.
                                response = response.Replace('\\'.ToString(), "");

                            }
                            else
                            {
                                // Thrown only when the procedure returns no table or zero rows for
                                // this category.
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a failed Convert.ToBoolean on a row, ends here with a
                // single error object.
                objD = new Dictionary<string, Object>();
                objD.Add("Status", "error");
                objD.Add("StatusMsg", e.Message.ToString());

                objResult.Add(objD);
                response = serializer.Serialize(objResult);
            }

            return response.Replace(@"u0026", @"&"); ;
        }


        /// <summary>
        /// Returns detail rows for one product id after the session check. Active rows are reduced
        /// to ProductCode, ProductName, ProductDescription, Pack and Status, wrapped in the same
        /// responseData envelope as the other lists, and have their escapes rewritten on return.
        /// </summary>
        public string BP_Master_ProductDetail_By_ProductId(string requestData)
        {
            string response = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            List<Dictionary<string, Object>> objResult = new List<Dictionary<string, Object>>();
            Dictionary<string, Object> objD = null;

            List<Dictionary<string, Object>> rootObjects = new List<Dictionary<string, Object>>();

            try
            {
                Dictionary<string, Object> rootObject = null;

                DataSet dataSet = Helper.convertJsonStringToDataSet(requestData);
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataTable tableMB = dataSet.Tables[0];
                    if (!tableMB.Columns.Contains("BusinessPartnerId")) throw new Exception("BusinessPartnerId Missing");
                    // ProductId must be present as a key; its value is not converted, so any text
                    // is passed on to the procedure.
                    if (!tableMB.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");
                    if (!tableMB.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
                    if (!tableMB.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");

                    string businessPartnerId = Convert.ToString(tableMB.Rows[0]["BusinessPartnerId"]);
                    string productId = Convert.ToString(tableMB.Rows[0]["ProductId"]);
                    string sessionId = Convert.ToString(tableMB.Rows[0]["SessionId"]);

                    //VALIDATE SESSIONID
                    string[] fieldNames = { "@BusinessPartnerId" };
                    object[] fieldValues = { businessPartnerId };
                    List<SqlParameter> spParams = new List<SqlParameter>();
                    spParams = SqlHelper.Set_SQL_Parameters(fieldNames, fieldValues);

                    object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_BusinessPartnerId_4_App_Authentication", spParams.ToArray());
                    if (obj != null)
                    {
                        string[] values = Convert.ToString(obj).Split('|');
                        string sessionExpired = Helper.Generate_N_Validate_Session(values[0], values[1]);

                        if (sessionExpired == sessionId)
                        {

                            // productId is passed as the request's string; whatever rows the
                            // procedure returns for it are all processed below.
                            DataSet ds = SqlHelper.ExecuteDataset(connString, "ProductMaster_Get", productId);

                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    // Each returned row is checked separately, so a product with
                                    // several rows can yield several items, one for each row with
                                    // a true Status.
                                    if (Convert.ToBoolean(row["Status"]))
                                    {
                                        objD = new Dictionary<string, Object>();
                                        foreach (DataColumn col in ds.Tables[0].Columns)
                                        {
                                            // All five columns are copied with their database
                                            // types and none is stringified, so DBNull values are
                                            // not turned into empty strings here as they are for
                                            // the names in the other lists.
                                            if (Convert.ToString(col.ColumnName) == "ProductCode") objD.Add(col.ColumnName, row[col]);
                                            else if (Convert.ToString(col.ColumnName) == "ProductName") objD.Add(col.ColumnName, row[col]);
                                            else if (Convert.ToString(col.ColumnName) == "ProductDescription") objD.Add(col.ColumnName, row[col]);
                                            else if (Convert.ToString(col.ColumnName) == "Pack") objD.Add(col.ColumnName, row[col]);
                                            else if (Convert.ToString(col.ColumnName) == "Status") objD.Add(col.ColumnName, row[col]);
                                        }

                                        objResult.Add(objD);
                                    }
                                }
                                rootObject = new Dictionary<string, Object>();
                                rootObject.Add("responseData", objResult);
                                rootObject.Add("Status", "success");

                                rootObjects.Add(rootObject);

                                response = serializer.Serialize(rootObjects);
                                // Backslash strip as in the other lists; product descriptions
                                // containing '&' rely on it together with the final Replace.
                                response = response.Replace('\\'.ToString(), "");

                            }
                            else
                            {
                                // Raised when the procedure returns no table or no rows for the
                                // product id, not when all rows are inactive.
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
                        throw new Exception("Invalid SessionId or BusinessPartnerId.");
                    }
                }
                else
                {
                    // As in every method here, an empty request table returns the request text as
                    // StatusMsg.
                    throw new Exception(requestData);
                }
            }
            catch (Exception e)
            {
                // Builds the single error object from the exception message; the same object shape
                // is used by every method in this class part.
                objD = new Dictionary<string, Object>();
                objD.Add("Status", "error");
                objD.Add("StatusMsg", e.Message.ToString());

                objResult.Add(objD);
                response = serializer.Serialize(objResult);
            }

            return response.Replace(@"u0026", @"&"); ;
        }

    }
}
