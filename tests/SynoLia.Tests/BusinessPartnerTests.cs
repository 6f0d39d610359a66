/*
 * Drives the service's business-partner (retailer) operations end to end through the shared
 * ServiceFixture. Each test signs in employees, calls an operation by name with the signed-in
 * object merged (With) with request fields, and checks the JSON answer, sometimes also rows read
 * or written directly with Sql or Insert. Partners.Registration gives a retailer's full field set,
 * which tests override field by field, and a tag from New_Code goes into codes, names and places
 * so a test can pick out its own rows. Classes in the "service" collection share one fixture, and
 * xUnit does not run them in parallel with each other.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The retailer's registration that the business-partner and retailer tests share.</summary>
    static class Partners
    {
        /// <summary>The fields of a retailer's registration or profile.</summary>
        public static JObject Registration(string code, string name, string phone, string state, string city, string area, string day = "Monday")
        {
            // Every field is sent as a string, even when empty, and each key must be present:
            // removing CaptureLocation gets "CaptureLocation Missing" in the last test. Only the
            // code, business name, phone, state, city, area and best day to visit vary between
            // callers; the rest is fixed.
            return JObject.FromObject(new
            {
                BusinessPartnerId = "0", Code = code, FirstName = "Asha", MiddleName = "", LastName = "Kale", CustomerTypeId = "1",
                RegistrationDate = "01/12/2026", SchemeOpted = "No", BusinessName = name, Phone1 = phone, Phone2 = "", Address1 = "12 MG Road",
                Address2 = "", Landmark = "Temple", StateName = state, CityName = city, PinCode = "411001", CityAreaName = area,
                Latitude = "18.52", Longitude = "73.85", PANCardNo = "", DLNo = "", EmailId = "shop@mail.example", BestDaytoVisit = day,
                BusinessCapacity = "", Classification = "", CreditDays = "30", CreditLimit = "5000", SiteLocation = "", CaptureLocation = "", SchemeId = ""
            });
        }
    }

    /// <summary>Business partners (retailers) kept by employees.</summary>
    [Collection("service")]
    public class BusinessPartnerTests
    {
        readonly ServiceFixture service;

        public BusinessPartnerTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void A_retailer_name_with_quotes_and_an_apostrophe_is_listed_as_saved()
        {
            // The tag keeps this test's retailer apart from others saved into the same database.
            string tag = ServiceFixture.New_Code("");
            JObject bm = service.Sign_In_Employee("BM");
            // An apostrophe and double quotes in the business name check that the value comes back
            // unchanged from the save and from both list operations.
            string name = "Sai's \"Corner\" " + tag;
            Assert.Equal("success", (string)service.Call("BusinessPartner_Save_Via_App", bm.With(Partners.Registration("Q" + tag, name, "9800000003",
                "State " + tag, "City " + tag, "Area " + tag)))["Status"]);
            // Each list is expected to hold exactly this one name, so the BM signed in above must
            // own no other retailer.
            JObject filter = JObject.FromObject(new { BusinessPartnerId = "0", PageIndex = "1", CustomerTypeId = "0", IsApprovedStatus = "0", PreferedDay = "" });
            Assert.Equal(new[] { name }, service.Call("BusinessPartner_Get_List_Filter_v2", bm.With(filter))["responseData"].Names("BusinessName"));
            Assert.Equal(new[] { name }, service.Call("BusinessPartner_Get_List", bm.With(new { BusinessPartnerId = "0", SearchText = "", PageIndex = "1" }))["responseData"].Names("BusinessName"));
        }

        [Fact]
        public void A_BM_and_his_RM_register_retailers_that_are_listed_approved_targeted_and_deleted()
        {
            string tag = ServiceFixture.New_Code("");
            // One new headquarters holds a chain of three employees. Each sign-in after the first
            // passes the previous employee's id, giving a ZM, an RM under it and a BM under that.
            long hq = service.Insert("INSERT INTO HQMaster (HQName) VALUES (@p0)", tag);
            JObject zm = service.Sign_In_Employee("ZM", 0, hq);
            JObject rm = service.Sign_In_Employee("RM", (long)zm["EmployeeId"], hq);
            JObject bm = service.Sign_In_Employee("BM", (long)rm["EmployeeId"], hq);
            // The scheme's eligibility price of 120000 reappears as the year target in the slab
            // check below.
            long scheme = service.Insert("INSERT INTO SchemeMaster (SchemeName, EligibilityCriteriaPrice, ValidFrom, ValidTo) VALUES (@p0, 120000, CURDATE(), CURDATE())", tag);
            // The market belongs to the BM and is given to retailer B when the RM registers it.
            long market = service.Insert("INSERT INTO TerritoryMarketDetail (EmployeeId, TerritoryMarketName) VALUES (@p0, @p1)", (long)bm["EmployeeId"], tag);
            string state = "State " + tag, city = "City " + tag, kothrud = "Kothrud " + tag, baner = "Baner " + tag;

            // Retailer A is saved by the BM with the scheme opted and AutoApprove "1". Retailer B
            // is saved by the RM for that BM, in another area, with Friday as its day to visit and
            // without AutoApprove.
            JToken a = service.Call("BusinessPartner_Save_Via_App", bm.With(Partners.Registration("A" + tag, "Asha " + tag, "9800000001", state, city, kothrud))
                .With(new { SchemeOpted = "Yes", SchemeId = scheme.ToString(), AutoApprove = "1" }));
            Assert.Equal("Retailer successfully created", (string)a["StatusMsg"]);
            JToken b = service.Call("RM_BusinessPartner_Save_Via_App", rm.With(Partners.Registration("B" + tag, "Bala " + tag, "9800000002", state, city, baner, "Friday"))
                .With(new { BMEmployeeId = (string)bm["EmployeeId"], TerritoryMarketDetailId = market.ToString() }));
            long idA = (long)a["BusinessPartnerId"], idB = (long)b["BusinessPartnerId"];
            // Direct reads confirm the side effects: A is linked to the scheme exactly once, B is
            // the retailer in the BM's market, and B's login row has an empty password.
            Assert.Equal(1L, Convert.ToInt64(service.Sql("SELECT COUNT(*) FROM BusinessPartnerSchemes WHERE BusinessPartnerId = @p0 AND SchemeId = @p1", idA, scheme)));
            Assert.Equal(idB, Convert.ToInt64(service.Sql("SELECT BusinessPartnerId FROM TerritoryMarketBusinessPartner WHERE TerritoryMarketDetailId = @p0", market)));
            Assert.Equal("", service.Sql("SELECT Password FROM Login WHERE BusinessPartnerId = @p0", idB));

            JToken list = service.Call("BusinessPartner_Get_List", bm.With(new { BusinessPartnerId = "0", SearchText = "", PageIndex = "1" }));
            Assert.Equal("2", (string)list["TotalRecords"]);
            Assert.Equal(new[] { kothrud, baner }, list["responseData"].Names("AreaName"));
            JToken one = service.Call("BusinessPartner_Get_List_By_BusinessPartnerId", bm.With(new { BusinessPartnerId = idB.ToString() }))["responseData"][0];
            Assert.Equal(new[] { state, city, baner, "01/12/2026" }, new[] { (string)one["StateName"], (string)one["CityName"], (string)one["CityAreaName"], (string)one["RegistrationDate"] });
            // Only B is pending, since A was saved with AutoApprove "1".
            Assert.Equal(new[] { idB.ToString() }, service.Call("BusinessPartner_Get_Pending_List_By_EmployeeId", rm.With(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"].Names("BusinessPartnerId"));

            // Once the RM approves B, the pending list answers with a message instead of rows.
            Assert.Equal("success", (string)service.Call("Employee_BusinessPartner_Approval_Rejection_By_ParentEmployeeId", rm.With(new { BusinessPartnerId = idB.ToString(), ApprovalStatus = "1", ApprovalReason = "Seen" }))["Status"]);
            Assert.Equal("No Records Found.", (string)service.Call("BusinessPartner_Get_Pending_List_By_EmployeeId", rm.With(new { BMEmployeeId = bm["EmployeeId"] }))["StatusMsg"]);
            // With approved status and Friday, only B matches, since A keeps the default Monday.
            JObject filter = JObject.FromObject(new { BusinessPartnerId = "0", PageIndex = "1", CustomerTypeId = "0", IsApprovedStatus = "1", PreferedDay = "Friday" });
            Assert.Equal(new[] { "B" + tag }, service.Call("BusinessPartner_Get_List_Filter_v2", bm.With(filter))["responseData"].Names("Code"));
            // The RM's version of the filter, with no day, counts both retailers now that both are
            // approved.
            Assert.Equal("2", (string)service.Call("BusinessPartner_Get_List_Filter_v2_RM", rm.With(filter).With(new { PreferedDay = "", BMEmployeeId = bm["EmployeeId"] }))["TotalRecords"]);
            Assert.Equal(new[] { "Bala " + tag }, service.Call("RM_BusinessPartner_Get_List", rm.With(new { BMEmployeeId = bm["EmployeeId"], BusinessPartnerId = "0", SearchText = "Bala", PageIndex = "1" }))["responseData"].Names("BusinessName"));
            Assert.Equal(2, service.Call("RM_BM_BusinessPartner_List", rm.With(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"].Count());
            Assert.Equal(2, service.Call("BusinessPartner_Get_List_All", bm)["responseData"].Count());
            // Passing A in BusinessPartnerList leaves only B in the field-visit lists, both for
            // the BM and for the ZM above him.
            JObject visited = JObject.FromObject(new { SearchText = "", BusinessPartnerList = new[] { new { BusinessPartnerId = idA.ToString() } } });
            Assert.Equal(new[] { idB.ToString() }, service.Call("BusinessPartner_Get_List_4_FieldVisit", bm.With(visited))["responseData"].Names("BusinessPartnerId"));
            Assert.Equal(new[] { idB.ToString() }, service.Call("BusinessPartner_Get_List_4_FieldVisit_By_RMZM", zm.With(visited))["responseData"].Names("BusinessPartnerId"));

            // Six operations, reached from the BM, RM or ZM, must all give the two areas as Baner
            // then Kothrud. That order is alphabetical, while the main list above gave Kothrud
            // first.
            string[] areas = { baner, kothrud };
            Assert.Equal(areas, service.Call("offline_BusinessPartnerAreaName_Get", bm)["responseData"].Names("AreaName"));
            Assert.Equal(areas, service.Call("offline_BusinessPartnerAreaName_Get_By_RM", rm.With(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"].Names("AreaName"));
            Assert.Equal(areas, service.Call("offline_BusinessPartnerAreaName_Get_By_ParentEmployeeId", zm)["responseData"].Names("AreaName"));
            Assert.Equal(areas, service.Call("offline_BusinessPartnerAreaName_Get_By_ParentHeadQuater", rm)["responseData"].Names("AreaName"));
            Assert.Equal(areas, service.Call("get_Distinct_BusinessPartner_Area_EmployeeWise", bm)["responseData"].Names("AreaName"));
            Assert.Equal(areas, service.Call("get_Distinct_BusinessPartner_Area_EmployeeWise_By_Parent", rm.With(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"].Names("AreaName"));
            Assert.StartsWith("RE", (string)service.Call("BusinessPartner_Get_BusinessAutoCode", bm.With(new { CustomerTypeId = "1", CustomerTypeName = "Retailer" }))["StatusMsg"]);

            // An order of 12000 for A drives the slab figures. YearTarget 120000.00 is the
            // scheme's eligibility price, RemainYearTarget 108000.00 is 120000 minus 12000, and
            // MonthTarget 10000.00 is 120000 divided by 12. The remaining month and week figures
            // are expected as 0.00.
            service.Sql("INSERT INTO Orders (OrderNo, BusinessPartnerId, EmployeeId, TotalAmount) VALUES (@p0, @p1, @p2, 12000)", tag, idA, (long)bm["EmployeeId"]);
            JToken slab = service.Call("Get_BusinessPartner_Slab_Status", bm.With(new { BusinessPartnerId = idA.ToString() }))["responseData"][0];
            Assert.Equal(new[] { "120000.00", "108000.00", "10000.00", "0.00", "0.00", scheme.ToString() },
                new[] { "YearTarget", "RemainYearTarget", "MonthTarget", "RemainMonthTarget", "WeekTarget", "SchemeId" }.Select(f => (string)slab[f]));
            // A, which now has an order, cannot be deleted. B can, and it stays in the table with
            // IsDelete set.
            Assert.Equal("Cannot delete Business Partner as we found order against Business Partner.",
                (string)service.Call("BusinessPartner_Delete_By_BusinessPartnerId", bm.With(new { BusinessPartnerId = idA.ToString() }))["StatusMsg"]);
            Assert.Equal("success", (string)service.Call("BusinessPartner_Delete_By_BusinessPartnerId", bm.With(new { BusinessPartnerId = idB.ToString() }))["Status"]);
            Assert.True(Convert.ToBoolean(service.Sql("SELECT IsDelete FROM BusinessPartnerMaster WHERE BusinessPartnerId = @p0", idB)));
        }

        [Fact]
        public void A_duplicate_retailer_and_a_change_of_a_locked_location_are_refused()
        {
            string tag = ServiceFixture.New_Code("");
            JObject bm = service.Sign_In_Employee("BM");
            // shop is the BM's session merged with a full registration; it is reused below with
            // single fields changed.
            JObject shop = bm.With(Partners.Registration("A" + tag, "Shop " + tag, "9700000001", "S" + tag, "C" + tag, "A" + tag));
            JToken saved = service.Call("BusinessPartner_Save_Via_App", shop);
            Assert.Equal("Retailer successfully created", (string)saved["StatusMsg"]);
            long id = (long)saved["BusinessPartnerId"];
            // A second save with only Code changed is refused as a duplicate, so a new code alone
            // does not make a retailer distinct.
            Assert.Equal("Retailer already exists for selected State and City", (string)service.Call("BusinessPartner_Save_Via_App", shop.With(new { Code = "B" + tag }))["StatusMsg"]);

            // Passing the saved id turns the save into an update, which succeeds while the
            // location is unlocked.
            Assert.Equal("success", (string)service.Call("BusinessPartner_Save_Via_App", shop.With(new { BusinessPartnerId = id.ToString(), Address1 = "New" }))["Status"]);
            service.Sql("UPDATE BusinessPartnerMaster SET LockLocation = 1 WHERE BusinessPartnerId = @p0", id);
            // After LockLocation is set directly, both an update and a read by id answer with the
            // lock message. The Address1 read below shows that the refused update, which would
            // have set the registration's address back, changed nothing.
            Assert.Equal("Retailer location is Locked, please contact Admin", (string)service.Call("BusinessPartner_Save_Via_App", shop.With(new { BusinessPartnerId = id.ToString() }))["StatusMsg"]);
            Assert.Equal("Retailer location is Locked, please contact Admin", (string)service.Call("BusinessPartner_Get_List_By_BusinessPartnerId", bm.With(new { BusinessPartnerId = id.ToString() }))["StatusMsg"]);
            Assert.Equal("New", service.Sql("SELECT Address1 FROM BusinessPartnerMaster WHERE BusinessPartnerId = @p0", id));
        }

        [Fact]
        public void A_missing_field_or_a_wrong_session_gets_the_operations_error()
        {
            // Each error comes from one bad input: a missing key, an RM operation called without
            // BMEmployeeId, and a session id overridden with a wrong value.
            JObject bm = service.Sign_In_Employee("BM");
            JObject shop = bm.With(Partners.Registration("X", "X", "1", "S", "C", "A"));
            shop.Remove("CaptureLocation");
            Assert.Equal("CaptureLocation Missing", (string)service.Call("BusinessPartner_Save_Via_App", shop)["StatusMsg"]);
            Assert.Equal("BMEmployeeId Missing", (string)service.Call("RM_BusinessPartner_Get_List", bm.With(new { BusinessPartnerId = "0", SearchText = "", PageIndex = "1" }))["StatusMsg"]);
            Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)service.Call("BusinessPartner_Get_List_All", bm.With(new { SessionID = "wrong" }))["StatusMsg"]);
        }
    }
}
