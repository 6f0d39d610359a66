/*
 * Drives a BM's territory setup through Service1, together with his RM's approvals: breakups, fare
 * charts between pairs of breakups, and markets with their retailers. Team signs in an RM and a BM
 * under him at a new headquarters. Breakup saves a breakup through the service, reads its id back
 * from the table and can approve it straight in the database. Market builds a market request
 * around a retailer it inserts for the BM. A breakup pair is sent and returned as the two ids
 * joined by "|". Each test makes its own team, and the exact-list assertions rely on the BM's
 * lists holding only that test's rows.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Territory breakups, markets with their retailers and the standard fare chart.</summary>
    [Collection("service")]
    public class TerritoryTests
    {
        readonly ServiceFixture service;

        public TerritoryTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>A signed-in RM with a signed-in BM under him.</summary>
        (JObject rm, JObject bm) Team()
        {
            // A new HQ row on each call; the name and code repeat across calls.
            long hq = service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Nashik', 'NK')");
            JObject rm = service.Sign_In_Employee("RM", 0, hq);
            return (rm, service.Sign_In_Employee("BM", rm.Id(), hq));
        }

        long Breakup(JObject bm, string name, bool approved)
        {
            // TerritoryBreakupId 0 saves a new breakup, always with TerritoryTypeId 1.
            Assert.Equal("success", (string)service.Call("Offline_Territory_Breakup_Master_save", bm,
                new { TerritoryBreakupId = "0", TerritoryTypeId = "1", TerritoryBreakUpName = name, IsHillstation = false })["Status"]);
            // The save answer is not read for the id; the newest breakup of this BM is taken
            // instead, which is his latest save because the BM is new to the test.
            long id = Convert.ToInt64(service.Sql("SELECT MAX(TerritoryBreakupId) FROM TerritoryBreakup WHERE EmployeeId = @p0", bm.Id()));
            // Approval goes straight to the table, skipping the RM's approval call.
            if (approved) service.Sql("UPDATE TerritoryBreakup SET Isapproved = 1 WHERE TerritoryBreakupId = @p0", id);
            return id;
        }

        /// <summary>
        /// The retailer row is inserted each time Market is called, so each call adds another
        /// approved retailer of type 1 for the BM; its id is sent as text like the other fields.
        /// </summary>
        object Market(JObject bm, string name) => new
        {
            TerritoryMarketDetailId = "0", TerritoryMarketName = name,
            TerritoryBPDetails = new[] { new { BusinessPartnerId = service.Insert("INSERT INTO BusinessPartnerMaster (Code, FirstName, BusinessName, " +
                "CustomerTypeId, EmployeeId, IsApproved) VALUES (@p0, 'Asha', 'Asha Medicals', 1, @p1, 1)", ServiceFixture.New_Code("BP"), bm.Id()).ToString(), CustomerTypeId = "1" } }
        };

        [Fact]
        public void A_BM_sets_up_breakups_markets_and_fares_that_his_RM_approves()
        {
            var (rm, bm) = Team();
            long road = Breakup(bm, "Nashik Road", false), ghat = Breakup(bm, "Igatpuri", false);
            // Both breakups were saved unapproved, and the RM's list for this BM returns them in
            // saving order.
            JToken pending = service.Call("Get_Offline_TerritoryBreakUp_Type_RM", rm, new { BMEmployeeId = bm.Id().ToString(), TerritoryBreakupId = "0" });
            Assert.Equal(new[] { "Nashik Road", "Igatpuri" }, pending["responseData"].Names("TerritoryBreakupName"));

            // The RM approves road and sends TerritoryTypeId 2 for it, while ghat, approved by the
            // other operation, keeps type 1 from Breakup.
            Assert.Equal("success", (string)service.Call("Offline_TerritoryBreakUp_Type_ApproveStatus_RM", rm, new
            {
                BMEmployeeId = bm.Id().ToString(), TerritoryBreakupId = road.ToString(), TerritoryTypeId = "2",
                TerritoryBreakUpName = "Nashik Road", IsHillstation = false, IsApproved = "1"
            })["Status"]);
            Assert.Equal("success", (string)service.Call("Offline_Territory_Breakup_Master_Approved_Status", rm, new { TerritoryBreakupId = ghat.ToString(), IsApproved = "1" })["Status"]);
            JToken breakups = service.Call("Get_Offline_TerritoryBreakUp_Type", bm, new { TerritoryBreakupId = "0" });
            Assert.Equal(new[] { "1", "1" }, breakups["responseData"].Names("Isapproved"));
            // Sorted so the check does not depend on list order; the two type ids are expected to
            // give two different type names.
            Assert.Equal(new[] { "EX-HQ", "HQ" }, breakups["responseData"].Names("TerritoryTypeName").OrderBy(n => n));

            JToken pairs = service.Call("Get_Offline_TerritoryBreakUp_Type_Fare_New", bm, new { TerritoryBreakupId = "0" });
            // With both breakups approved, the pair road|ghat is among those offered for a fare.
            Assert.Contains(road + "|" + ghat, pairs["responseData"].Names("TerritoryBreakupId"));
            Assert.Equal("success", (string)service.Call("Offline_TerritoryStandardFareChart_Save", bm, new
            {
                IsActualFare = "false", IsApproved = "0",
                SFCDetails = new[] { new { StandardFareChartId = "0", TerritoryBreakupId = road + "|" + ghat, TerritoryBreakupName = "", ModeOfTravel = "Bus", DistanceInKM = "45", Fare = "120.50", TravelTypeId = "" } }
            })["Status"]);
            JToken fare = service.Call("Offline_TerritoryStandardFareChart_Get_BM", bm, new { StandardFareChartId = "0" })["responseData"][0];
            // The pair is named from both breakup names joined by ↔.
            Assert.Equal("Nashik Road↔Igatpuri", (string)fare["TerritoryBreakupName"]);
            // Sent as "120.50" and expected back unchanged as text.
            Assert.Equal("120.50", (string)fare["Fare"]);

            Assert.Equal("success", (string)service.Call("Offline_Territory_Market_Detail_Save", bm, Market(bm, "College Road"))["Status"]);
            JToken market = service.Call("Get_Offline_Territory_Market_Detail_Get_By_RM", rm, new { BMEmployeeId = bm.Id().ToString(), TerritoryMarketDetailId = "0" })["responseData"][0];
            // Counts the one retailer that Market inserted.
            Assert.Equal("1", (string)market["BusinessPartnerCount"]);
            JToken retailers = service.Call("Offline_TerritoryMarketDetailGet_AllBusinessPartner_Detail", bm, new { TerritoryMarketDetailId = (string)market["TerritoryMarketDetailId"] });
            Assert.Equal(new[] { "Asha Medicals" }, retailers["responseData"].Names("BusinessName"));

            Assert.Equal("success", (string)service.Call("Offline_Territory_MarketDetail_Approved_Status", rm,
                new { TerritoryMarketDetailId = (string)market["TerritoryMarketDetailId"], IsApproved = "1", TerritoryBPDetails = "" })["Status"]);
            // Once approved, the market no longer appears in the RM's list for this BM.
            Assert.Equal("No Records Found.", (string)service.Call("Get_Offline_Territory_Market_Detail_Get_By_RM", rm, new { BMEmployeeId = bm.Id().ToString(), TerritoryMarketDetailId = "0" })["StatusMsg"]);
            // An empty set of fields leaves out TerritoryMarketDetailId.
            Assert.Equal("TerritoryMarketDetailId Missing", (string)service.Call("Get_Offline_Territory_Market_Detail", bm, new { })["StatusMsg"]);
        }

        [Fact]
        public void A_duplicate_breakup_or_market_name_of_the_same_employee_is_refused()
        {
            var (rm, bm) = Team();
            Breakup(bm, "Malegaon", false);
            object again = new { TerritoryBreakupId = "0", TerritoryTypeId = "3", TerritoryBreakUpName = "Malegaon", IsHillstation = false };
            // Same name from the same BM is refused even with a different type id, 3.
            Assert.Equal("Territory Breakup Detail already exists", (string)service.Call("Offline_Territory_Breakup_Master_save", bm, again)["StatusMsg"]);
            // The same request from the RM succeeds, so the duplicate check is per employee.
            Assert.Equal("success", (string)service.Call("Offline_Territory_Breakup_Master_save", rm, again)["Status"]);

            // Built once, so both saves carry the same name and the same retailer id.
            object market = Market(bm, "Panchavati");
            Assert.Equal("success", (string)service.Call("Offline_Territory_Market_Detail_Save", bm, market)["Status"]);
            Assert.Equal("Market Detail already exists", (string)service.Call("Offline_Territory_Market_Detail_Save", bm, market)["StatusMsg"]);
        }

        [Fact]
        public void An_approved_fare_lists_as_approved_and_its_pair_is_no_longer_offered()
        {
            var (rm, bm) = Team();
            // Both breakups are approved in the database so their pair can take a fare.
            long a = Breakup(bm, "Sinnar", true), b = Breakup(bm, "Niphad", true);
            object fare = new
            {
                IsActualFare = "1", IsApproved = "0",
                SFCDetails = new[] { new { StandardFareChartId = "0", TerritoryBreakupId = a + "|" + b, TerritoryBreakupName = "", ModeOfTravel = "Bus", DistanceInKM = "30", Fare = "80", TravelTypeId = "" } }
            };
            service.Call("Offline_TerritoryStandardFareChart_Save", bm, fare);
            // The first save's answer is not checked; the refusal of the second shows the first
            // was stored.
            Assert.Equal("Territory Standard Fare Chart Detail already exists", (string)service.Call("Offline_TerritoryStandardFareChart_Save", bm, fare)["StatusMsg"]);
            string[] offered = service.Call("Offline_Territory_Marketwise_Get_Filter", bm, new { TerritoryBreakUpId = b.ToString() })["responseData"].Names("TerritoryBreakupId");
            // For breakup b only its pair with itself is left, since a|b already has a fare.
            Assert.Equal(new[] { b + "|" + b }, offered);

            string id = (string)service.Call("Offline_TerritoryStandardFareChart_Get_BM", bm, new { StandardFareChartId = "0" })["responseData"][0]["StandardFareChartId"];
            // The RM approves and changes mode, distance and fare in one call.
            Assert.Equal("success", (string)service.Call("Offline_TerritoryStandardFareChart_Approved_Status_BY_RM", rm,
                new { StandardFareChartId = id, IsApproved = "1", ModeOfTravel = "Car", DistanceInKM = "32", Fare = "95", TravelTypeId = "" })["Status"]);
            JToken listed = service.Call("Offline_TerritoryStandardFareChart_Get_RM", rm, new { BMEmployeeId = bm.Id().ToString(), StandardFareChartId = id })["responseData"][0];
            // The RM's list shows the values from the approval, with the fare 95 returned as
            // 95.00.
            Assert.Equal(new[] { "1", "Car", "95.00" }, new[] { (string)listed["IsApproved"], (string)listed["ModeOfTravel"], (string)listed["Fare"] });
        }

        [Fact]
        public void A_BM_deletes_his_breakup_fare_and_asks_to_delete_his_market()
        {
            var (rm, bm) = Team();
            long a = Breakup(bm, "Ozar", true);
            // A fare on the pair of breakup a with itself.
            service.Call("Offline_TerritoryStandardFareChart_Save", bm, new
            {
                IsActualFare = "0", IsApproved = "0",
                SFCDetails = new[] { new { StandardFareChartId = "0", TerritoryBreakupId = a + "|" + a, TerritoryBreakupName = "", ModeOfTravel = "Bus", DistanceInKM = "5", Fare = "20", TravelTypeId = "" } }
            });
            string fare = (string)service.Call("Offline_TerritoryStandardFareChart_Get_BM", bm, new { StandardFareChartId = "0" })["responseData"][0]["StandardFareChartId"];
            // The BM deletes his own unapproved fare chart, after which his list is empty.
            Assert.Equal("success", (string)service.Call("Offline_TerritoryStandardFareChart_delete_by_BM", bm, new { StandardFareChartId = fare, IsApproved = "0" })["Status"]);
            Assert.Equal("No Records Found.", (string)service.Call("Offline_TerritoryStandardFareChart_Get_BM", bm, new { StandardFareChartId = "0" })["StatusMsg"]);

            object delete = new { TerritoryBreakupId = a.ToString() };
            // The RM is refused with this message, while the BM who saved the breakup deletes it.
            Assert.Equal("Territory Breakup not Deleted.", (string)service.Call("Offline_Territory_Breakup_Master_Delete", rm, delete)["StatusMsg"]);
            Assert.Equal("success", (string)service.Call("Offline_Territory_Breakup_Master_Delete", bm, delete)["Status"]);
            Assert.Equal("No Records Found.", (string)service.Call("Get_Offline_TerritoryBreakUp_Details_Get_BM", bm, new { TerritoryBreakupId = "0" })["StatusMsg"]);

            // The save answer is not read; the market's id is fetched from the BM's list.
            service.Call("Offline_Territory_Market_Detail_Save", bm, Market(bm, "Cidco"));
            string market = (string)service.Call("Get_Offline_Territory_Market_Detail", bm, new { TerritoryMarketDetailId = "0" })["responseData"][0]["TerritoryMarketDetailId"];
            Assert.Equal("success", (string)service.Call("Offline_Territory_Market_Detail_Delete", bm, new { TerritoryMarketdetailId = market })["Status"]);
            // The market is still returned after the delete call, now with IsDelete true, which
            // the test name treats as a request to delete.
            Assert.True((bool)service.Call("Get_Offline_Territory_Market_Detail", bm, new { TerritoryMarketDetailId = market })["responseData"][0]["IsDelete"]);
        }
    }
}
