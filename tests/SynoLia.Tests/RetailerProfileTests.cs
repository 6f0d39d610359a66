/*
 * Checks the master lists that a retailer profile draws on, and the profile update, in retailerapp
 * and Service1. The first test seeds a customer type, a state with one city and two areas, and a
 * BM employee. It signs a retailer in against that type and employee, checks the four lists in
 * both services, then updates the profile through one service and reads it through the other. It
 * does this once with known city and area names and once with new ones. The second test checks a
 * missing field and a wrong session.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The retailer's profile with the customer type, state, city and area lists.</summary>
    [Collection("service")]
    public class RetailerProfileTests
    {
        readonly ServiceFixture service;

        public RetailerProfileTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void A_retailer_reads_the_lists_and_updates_the_profile_in_both_apps()
        {
            string tag = ServiceFixture.New_Code("");
            long type = service.Insert("INSERT INTO CustomerTypeMaster (CustomerTypeName) VALUES (@p0)", "Type " + tag);
            long state = service.Insert("INSERT INTO StateMaster (StateName, Status) VALUES ('Gone', 0); INSERT INTO StateMaster (StateName) VALUES (@p0)", "State " + tag);
            long city = service.Insert("INSERT INTO CityMaster (StateId, CityName) VALUES (@p0, @p1)", state, "City " + tag);
            service.Insert("INSERT INTO CityAreaMaster (CityId, CityAreaName, PinCode) VALUES (@p0, @p1, '411001'), (@p0, @p2, '411002')", city, "Baner " + tag, "Aundh " + tag);
            long bm = Convert.ToInt64(service.Add_Employee(ServiceFixture.New_Code("BM"), "BM"));
            // The retailer is tied to the seeded type and BM, which the profile read later reports
            // back.
            JObject me = service.Sign_In_Retailer(type, bm, "A" + tag);

            foreach (string svc in new[] { "retailerapp", "Service1" })
            {
                Assert.Contains("Type " + tag, service.Call(svc, "BP_Master_CustomerType", me)[0]["responseData"].Names("CustomerTypeName"));
                string[] states = service.Call(svc, "BP_Master_State", me)[0]["responseData"].Names("StateName");
                Assert.Contains("State " + tag, states);
                // No state in the list may come back without a name.
                Assert.All(states, Assert.NotNull);
                // Ids are sent as strings.
                Assert.Equal(new[] { "City " + tag }, service.Call(svc, "BP_Master_City_By_StateId", me.With(new { StateId = state.ToString() }))[0]["responseData"].Names("CityName"));
                // The areas are sorted here before comparing, so the order in which the service
                // returns them does not matter.
                Assert.Equal(new[] { "Aundh " + tag, "Baner " + tag }, service.Call(svc, "BP_Master_CityArea_By_CityId", me.With(new { CityId = city.ToString() }))[0]["responseData"].Names("AreaName").OrderBy(a => a));
            }

            // Registration builds the update fields from the names. The second With sets the
            // partner id, the type id as a string, the registration date and SchemeId "0".
            JObject profile = me.With(Partners.Registration("A" + tag, "New " + tag, "9822222222", "State " + tag, "City " + tag, "Baner " + tag))
                .With(new { BusinessPartnerId = me["BusinessPartnerId"], CustomerTypeId = type.ToString(), RegistrationDate = "05/11/2026", SchemeId = "0" });
            Assert.Equal("Profile successfully Updated", (string)service.Call("retailerapp", "BP_UpdateProfile_Via_App", profile)[0]["StatusMsg"]);
            // The profile is read back through the other service, which must see the update made
            // through retailerapp.
            JToken read = service.Call("Service1", "BP_Get_By_BusinessPartnerId", me)[0]["responseData"][0];
            // EmployeeId still holds the BM the retailer was created with.
            Assert.Equal(new[] { "New " + tag, "City " + tag, "Baner " + tag, "05/11/2026", "Type " + tag, bm.ToString() },
                new[] { "BusinessName", "CityName", "CityAreaName", "RegistrationDate", "CustomerTypeName", "EmployeeId" }.Select(f => (string)read[f]));

            // This city and area are not in the masters yet.
            Assert.Equal("success", (string)service.Call("Service1", "BP_UpdateProfile_Via_App", profile.With(new { CityName = "Other " + tag, CityAreaName = "Hill " + tag }))[0]["Status"]);
            read = service.Call("retailerapp", "BP_Get_By_BusinessPartnerId", me)[0]["responseData"][0];
            Assert.Equal(new[] { "State " + tag, "Other " + tag, "Hill " + tag }, new[] { "StateName", "CityName", "CityAreaName" }.Select(f => (string)read[f]));
            // The update added a CityMaster row for the new city under the profile's existing
            // state.
            Assert.Equal(state, Convert.ToInt64(service.Sql("SELECT StateId FROM CityMaster WHERE CityName = @p0", "Other " + tag)));
        }

        [Fact]
        public void A_missing_field_or_a_wrong_session_gets_the_operations_error()
        {
            JObject me = service.Sign_In_Retailer();
            Assert.Equal("StateId Missing", (string)service.Call("retailerapp", "BP_Master_City_By_StateId", me)[0]["StatusMsg"]);
            JObject profile = me.With(Partners.Registration("X", "X", "1", "S", "C", "A"));
            // Registration includes SchemeId, so removing it leaves that as the missing field.
            profile.Remove("SchemeId");
            Assert.Equal("SchemeId Missing", (string)service.Call("Service1", "BP_UpdateProfile_Via_App", profile)[0]["StatusMsg"]);
            // A valid partner with a wrong SessionID gets the session message.
            Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)service.Call("Service1", "BP_Get_By_BusinessPartnerId", me.With(new { SessionID = "wrong" }))[0]["StatusMsg"]);
        }
    }
}
