using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Employees, retailers and sign-ins that the business-partner and retailer tests share.</summary>
    static class Partners
    {
        public const string Welcome = "g+P1f9gARw+oBfQ2UI4TEw=="; // Welcome@123 as the sign-in stores it

        public static long Id(ServiceFixture service, string sql, params object[] values)
        {
            return Convert.ToInt64(service.Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        /// <summary>An employee with a password, signed in: the fields that each of its calls carries.</summary>
        public static JObject Employee(ServiceFixture service, string designation, long parentId = 0, long hqId = 0)
        {
            string code = ServiceFixture.New_Code(designation);
            long id = service.Add_Employee(code, designation, parentId, hqId);
            service.Sql("UPDATE Login SET Password = @p1, IsFirstTimeLogin = 0 WHERE EmployeeId = @p0", id, Welcome);
            JToken login = service.Call("Service1", "Validate_Employee_Login", new { EmpCode = code, Password = "Welcome@123", DeviceID = "D1" })[0];
            return new JObject { ["EmployeeId"] = id.ToString(), ["SessionID"] = (string)login["SessionId"], ["DeviceID"] = "D1" };
        }

        /// <summary>A retailer of the employee, with a login that has no password yet; gives its id.</summary>
        public static long Retailer(ServiceFixture service, string code, long employeeId, long customerTypeId = 1, string phone = "9811111111")
        {
            long id = Id(service, "INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId, Phone1) " +
                "VALUES (@p0, 'Asha', 'Kale', CONCAT('Shop ', @p0), @p1, @p2, @p3)", code, customerTypeId, employeeId, phone);
            service.Sql("INSERT INTO Login (BusinessPartnerId, Password) VALUES (@p0, '')", id);
            return id;
        }

        /// <summary>The request with the operation's own fields added.</summary>
        public static JObject And(this JObject request, object fields)
        {
            JObject all = (JObject)request.DeepClone();
            all.Merge(JObject.FromObject(fields));
            return all;
        }

        /// <summary>The fields of a retailer's registration or profile.</summary>
        public static JObject Registration(string code, string name, string phone, string state, string city, string area, string day = "Monday")
        {
            return JObject.FromObject(new
            {
                BusinessPartnerId = "0", Code = code, FirstName = "Asha", MiddleName = "", LastName = "Kale", CustomerTypeId = "1",
                RegistrationDate = "01/12/2026", SchemeOpted = "No", BusinessName = name, Phone1 = phone, Phone2 = "", Address1 = "12 MG Road",
                Address2 = "", Landmark = "Temple", StateName = state, CityName = city, PinCode = "411001", CityAreaName = area,
                Latitude = "18.52", Longitude = "73.85", PANCardNo = "", DLNo = "", EmailId = "shop@mail.example", BestDaytoVisit = day,
                BusinessCapacity = "", Classification = "", CreditDays = "30", CreditLimit = "5000", SiteLocation = "", CaptureLocation = "", SchemeId = ""
            });
        }

        public static string[] Values(JToken list, string field)
        {
            return list.Select(item => (string)item[field]).ToArray();
        }
    }

    /// <summary>J05: business partners (retailers) kept by employees.</summary>
    [Collection("service")]
    public class BusinessPartnerTests
    {
        readonly ServiceFixture service;

        public BusinessPartnerTests(ServiceFixture service)
        {
            this.service = service;
        }

        JToken Call(string operation, JObject request)
        {
            return service.Call("Service1", operation, request)[0];
        }

        [Fact]
        public void A_BM_and_his_RM_register_retailers_that_are_listed_approved_targeted_and_deleted()
        {
            string tag = ServiceFixture.New_Code("");
            long hq = Partners.Id(service, "INSERT INTO HQMaster (HQName) VALUES (@p0)", tag);
            JObject zm = Partners.Employee(service, "ZM", 0, hq);
            JObject rm = Partners.Employee(service, "RM", (long)zm["EmployeeId"], hq);
            JObject bm = Partners.Employee(service, "BM", (long)rm["EmployeeId"], hq);
            long scheme = Partners.Id(service, "INSERT INTO SchemeMaster (SchemeName, EligibilityCriteriaPrice, ValidFrom, ValidTo) VALUES (@p0, 120000, CURDATE(), CURDATE())", tag);
            long market = Partners.Id(service, "INSERT INTO TerritoryMarketDetail (EmployeeId, TerritoryMarketName) VALUES (@p0, @p1)", (long)bm["EmployeeId"], tag);
            string state = "State " + tag, city = "City " + tag, kothrud = "Kothrud " + tag, baner = "Baner " + tag;

            JToken a = Call("BusinessPartner_Save_Via_App", bm.And(Partners.Registration("A" + tag, "Asha " + tag, "9800000001", state, city, kothrud))
                .And(new { SchemeOpted = "Yes", SchemeId = scheme.ToString(), AutoApprove = "1" }));
            Assert.Equal("Retailer successfully created", (string)a["StatusMsg"]);
            JToken b = Call("RM_BusinessPartner_Save_Via_App", rm.And(Partners.Registration("B" + tag, "Bala " + tag, "9800000002", state, city, baner, "Friday"))
                .And(new { BMEmployeeId = (string)bm["EmployeeId"], TerritoryMarketDetailId = market.ToString() }));
            long idA = (long)a["BusinessPartnerId"], idB = (long)b["BusinessPartnerId"];
            Assert.Equal(1L, Convert.ToInt64(service.Sql("SELECT COUNT(*) FROM BusinessPartnerSchemes WHERE BusinessPartnerId = @p0 AND SchemeId = @p1", idA, scheme)));
            Assert.Equal(idB, Convert.ToInt64(service.Sql("SELECT BusinessPartnerId FROM TerritoryMarketBusinessPartner WHERE TerritoryMarketDetailId = @p0", market)));
            Assert.Equal("", service.Sql("SELECT Password FROM Login WHERE BusinessPartnerId = @p0", idB));

            JToken list = Call("BusinessPartner_Get_List", bm.And(new { BusinessPartnerId = "0", SearchText = "", PageIndex = "1" }));
            Assert.Equal("2", (string)list["TotalRecords"]);
            Assert.Equal(new[] { kothrud, baner }, Partners.Values(list["responseData"], "AreaName"));
            JToken one = Call("BusinessPartner_Get_List_By_BusinessPartnerId", bm.And(new { BusinessPartnerId = idB.ToString() }))["responseData"][0];
            Assert.Equal(new[] { state, city, baner, "01/12/2026" }, new[] { (string)one["StateName"], (string)one["CityName"], (string)one["CityAreaName"], (string)one["RegistrationDate"] });
            Assert.Equal(new[] { idB.ToString() }, Partners.Values(Call("BusinessPartner_Get_Pending_List_By_EmployeeId", rm.And(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"], "BusinessPartnerId"));

            Assert.Equal("success", (string)Call("Employee_BusinessPartner_Approval_Rejection_By_ParentEmployeeId", rm.And(new { BusinessPartnerId = idB.ToString(), ApprovalStatus = "1", ApprovalReason = "Seen" }))["Status"]);
            Assert.Equal("No Records Found.", (string)Call("BusinessPartner_Get_Pending_List_By_EmployeeId", rm.And(new { BMEmployeeId = bm["EmployeeId"] }))["StatusMsg"]);
            JObject filter = JObject.FromObject(new { BusinessPartnerId = "0", PageIndex = "1", CustomerTypeId = "0", IsApprovedStatus = "1", PreferedDay = "Friday" });
            Assert.Equal(new[] { "B" + tag }, Partners.Values(Call("BusinessPartner_Get_List_Filter_v2", bm.And(filter))["responseData"], "Code"));
            Assert.Equal("2", (string)Call("BusinessPartner_Get_List_Filter_v2_RM", rm.And(filter).And(new { PreferedDay = "", BMEmployeeId = bm["EmployeeId"] }))["TotalRecords"]);
            Assert.Equal(new[] { "Bala " + tag }, Partners.Values(Call("RM_BusinessPartner_Get_List", rm.And(new { BMEmployeeId = bm["EmployeeId"], BusinessPartnerId = "0", SearchText = "Bala", PageIndex = "1" }))["responseData"], "BusinessName"));
            Assert.Equal(2, Call("RM_BM_BusinessPartner_List", rm.And(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"].Count());
            Assert.Equal(2, Call("BusinessPartner_Get_List_All", bm)["responseData"].Count());
            JObject visited = JObject.FromObject(new { SearchText = "", BusinessPartnerList = new[] { new { BusinessPartnerId = idA.ToString() } } });
            Assert.Equal(new[] { idB.ToString() }, Partners.Values(Call("BusinessPartner_Get_List_4_FieldVisit", bm.And(visited))["responseData"], "BusinessPartnerId"));
            Assert.Equal(new[] { idB.ToString() }, Partners.Values(Call("BusinessPartner_Get_List_4_FieldVisit_By_RMZM", zm.And(visited))["responseData"], "BusinessPartnerId"));

            string[] areas = { baner, kothrud };
            Assert.Equal(areas, Partners.Values(Call("offline_BusinessPartnerAreaName_Get", bm)["responseData"], "AreaName"));
            Assert.Equal(areas, Partners.Values(Call("offline_BusinessPartnerAreaName_Get_By_RM", rm.And(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"], "AreaName"));
            Assert.Equal(areas, Partners.Values(Call("offline_BusinessPartnerAreaName_Get_By_ParentEmployeeId", zm)["responseData"], "AreaName"));
            Assert.Equal(areas, Partners.Values(Call("offline_BusinessPartnerAreaName_Get_By_ParentHeadQuater", rm)["responseData"], "AreaName"));
            Assert.Equal(areas, Partners.Values(Call("get_Distinct_BusinessPartner_Area_EmployeeWise", bm)["responseData"], "AreaName"));
            Assert.Equal(areas, Partners.Values(Call("get_Distinct_BusinessPartner_Area_EmployeeWise_By_Parent", rm.And(new { BMEmployeeId = bm["EmployeeId"] }))["responseData"], "AreaName"));
            Assert.StartsWith("RE", (string)Call("BusinessPartner_Get_BusinessAutoCode", bm.And(new { CustomerTypeId = "1", CustomerTypeName = "Retailer" }))["StatusMsg"]);

            service.Sql("INSERT INTO Orders (OrderNo, BusinessPartnerId, EmployeeId, TotalAmount) VALUES (@p0, @p1, @p2, 12000)", tag, idA, (long)bm["EmployeeId"]);
            JToken slab = Call("Get_BusinessPartner_Slab_Status", bm.And(new { BusinessPartnerId = idA.ToString() }))["responseData"][0];
            Assert.Equal(new[] { "120000.00", "108000.00", "10000.00", "0.00", "0.00", scheme.ToString() },
                new[] { "YearTarget", "RemainYearTarget", "MonthTarget", "RemainMonthTarget", "WeekTarget", "SchemeId" }.Select(f => (string)slab[f]));
            Assert.Equal("Cannot delete Business Partner as we found order against Business Partner.",
                (string)Call("BusinessPartner_Delete_By_BusinessPartnerId", bm.And(new { BusinessPartnerId = idA.ToString() }))["StatusMsg"]);
            Assert.Equal("success", (string)Call("BusinessPartner_Delete_By_BusinessPartnerId", bm.And(new { BusinessPartnerId = idB.ToString() }))["Status"]);
            Assert.True(Convert.ToBoolean(service.Sql("SELECT IsDelete FROM BusinessPartnerMaster WHERE BusinessPartnerId = @p0", idB)));
        }

        [Fact]
        public void A_duplicate_retailer_and_a_change_of_a_locked_location_are_refused()
        {
            string tag = ServiceFixture.New_Code("");
            JObject bm = Partners.Employee(service, "BM");
            JObject shop = bm.And(Partners.Registration("A" + tag, "Shop " + tag, "9700000001", "S" + tag, "C" + tag, "A" + tag));
            JToken saved = Call("BusinessPartner_Save_Via_App", shop);
            Assert.Equal("Retailer successfully created", (string)saved["StatusMsg"]);
            long id = (long)saved["BusinessPartnerId"];
            Assert.Equal("Retailer already exists for selected State and City", (string)Call("BusinessPartner_Save_Via_App", shop.And(new { Code = "B" + tag }))["StatusMsg"]);

            Assert.Equal("success", (string)Call("BusinessPartner_Save_Via_App", shop.And(new { BusinessPartnerId = id.ToString(), Address1 = "New" }))["Status"]);
            service.Sql("UPDATE BusinessPartnerMaster SET LockLocation = 1 WHERE BusinessPartnerId = @p0", id);
            Assert.Equal("Retailer location is Locked, please contact Admin", (string)Call("BusinessPartner_Save_Via_App", shop.And(new { BusinessPartnerId = id.ToString() }))["StatusMsg"]);
            Assert.Equal("Retailer location is Locked, please contact Admin", (string)Call("BusinessPartner_Get_List_By_BusinessPartnerId", bm.And(new { BusinessPartnerId = id.ToString() }))["StatusMsg"]);
            Assert.Equal("New", service.Sql("SELECT Address1 FROM BusinessPartnerMaster WHERE BusinessPartnerId = @p0", id));
        }

        [Fact]
        public void A_missing_field_or_a_wrong_session_gets_the_operations_error()
        {
            JObject bm = Partners.Employee(service, "BM");
            JObject shop = bm.And(Partners.Registration("X", "X", "1", "S", "C", "A"));
            shop.Remove("CaptureLocation");
            Assert.Equal("CaptureLocation Missing", (string)Call("BusinessPartner_Save_Via_App", shop)["StatusMsg"]);
            Assert.Equal("BMEmployeeId Missing", (string)Call("RM_BusinessPartner_Get_List", bm.And(new { BusinessPartnerId = "0", SearchText = "", PageIndex = "1" }))["StatusMsg"]);
            Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)Call("BusinessPartner_Get_List_All", bm.And(new { SessionID = "wrong" }))["StatusMsg"]);
        }
    }
}
