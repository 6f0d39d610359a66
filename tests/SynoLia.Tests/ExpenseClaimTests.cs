/*
 * Tests the BM side of an expense claim using ExpenseSeed. The tests list the month's tours; save,
 * check and delete other expenses; read a tour's execution detail; and claim a daily allowance and
 * fare. ExpenseSeed writes the employees, rate, fare chart and tours directly with SQL, and most
 * operation calls then go through AsBm or AsRm, which merge a signed-in employee's fields into the
 * request. The seed's constructor must finish before any helper runs, since the helpers use the
 * ids it sets. Expenses and claims target Tour, while LaterTour stays unvisited, so the month
 * lists show one tour in each state.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>
    /// A BM (GPS off) under an RM, both signed in, with two tours in March 2024: the first with two
    /// visited lines and their trail, the second not visited yet; an expense type, and a travel type
    /// with the BM's daily allowance and approved standard fare (Bus).
    /// </summary>
    class ExpenseSeed
    {
        readonly ServiceFixture service;
        /// <summary>
        /// Sign-in answers for the two employees, used as the base of every request built by AsBm
        /// and AsRm.
        /// </summary>
        readonly JObject rm, bm;
        public readonly long Rm, Bm, Tour, LaterTour, FoodType, TravelTypeId;
        /// <summary>
        /// A fresh code per seed. It prefixes the partner codes (Tag + 1, Tag + 2) and ends the
        /// type names, so each seed's rows can be told apart and the approval test can match line
        /// codes.
        /// </summary>
        public readonly string Tag = ServiceFixture.New_Code("EX");

        public ExpenseSeed(ServiceFixture service)
        {
            this.service = service;
            rm = service.Sign_In_Employee("RM");
            Rm = rm.Id();
            bm = service.Sign_In_Employee("BM", Rm);
            Bm = bm.Id();
            // With GPS off, the detail calls report IsGpsEnable as False.
            service.Sql("UPDATE EmployeeMaster SET isGPSEnable = 0 WHERE EmployeeId = @p0", Bm);
            FoodType = service.Insert("INSERT INTO ExpenseTypeMaster (ExpenseTypeName) VALUES (@p0)", "Food " + Tag);
            TravelTypeId = service.Insert("INSERT INTO TravelType (TravelTypeName) VALUES (@p0)", "EX-HQ " + Tag);
            // The daily allowance of 250 in this rate row is the TotalDA the execution detail is
            // expected to report.
            service.Sql("INSERT INTO ExpenseRate (DesignationId, LocationFilterId, DailyAllowance, RatePerKM) VALUES (1, @p0, 250, 3)", TravelTypeId);
            // An approved Bus fare of 120 over 64 km for this BM under the new travel type. The v2
            // execution detail is expected to report Fare 120 and DistanceInKM 64 from it.
            service.Sql("INSERT INTO TerritoryStandardFareChart (TerritoryBreakupId_From, TerritoryBreakupId_To, EmployeeId, ModeOfTravel, DistanceInKM, Fare, TravelTypeId, IsApproved) " +
                "VALUES (0, 0, @p0, 'Bus', 64, 120, @p1, 1)", Bm, TravelTypeId);
            // Dated the 5th and 6th of March; the month lists are expected with Tour first and
            // LaterTour second.
            Tour = Add_Tour("2024-03-05", true);
            LaterTour = Add_Tour("2024-03-06", false);
        }

        /// <summary>
        /// Adds an approved tour for the BM with two partners, each with a detail line and a
        /// line-employee row; a visited tour also gets a three-point trail on each line.
        /// </summary>
        long Add_Tour(string date, bool visited)
        {
            long tour = service.Insert("INSERT INTO TourPlan (EmployeeId, TourPlanName, TourPlanDate, IsApproved) VALUES (@p0, @p1, @p2, 1)", Bm, "Tour " + date, date);
            service.Sql("INSERT INTO TourPlanEmployee (TourPlanId, EmployeeId, IsApproved) VALUES (@p0, @p1, 1)", tour, Bm);
            // i feeds the partner code Tag + i and the name "Shop " + i, which the tests match on.
            for (int i = 1; i <= 2; i++)
            {
                long bp = service.Insert("INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId) VALUES (@p0, 'Asha', 'Kumar', @p1, 1, @p2)",
                    Tag + i, "Shop " + i, Bm);
                // visited goes into IsMeetingFinished, and every line starts at 09:00 on the tour
                // date.
                long line = service.Insert("INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, CustomerTypeId, IsApproved, IsMeetingFinished, TourStartDateTime) " +
                    "VALUES (@p0, @p1, 1, 1, @p2, @p3)", tour, bp, visited, date + " 09:00:00");
                service.Sql("INSERT INTO TourPlanDetailEmployee (TourPlanDetailId, TourPlanId, EmployeeId, IsApproved) VALUES (@p0, @p1, @p2, 1)", line, tour, Bm);
                // The trail points have VisitStatus 1, 2 and 4 and KMTravelled 0, 1 and 3.5. The
                // detail calls report their sum, 4.50, as each line's KM, with the first point as
                // aLatLng and the last as bLatLng; the v2 waypoints start at the middle point,
                // 18.55.
                if (visited)
                    service.Sql("INSERT INTO VisitDetailLatitudeLongitude (TourPlanDetailId, VisitStatus, Latitude, Longitude, KMTravelled) " +
                        "VALUES (@p0, 1, '18.5', '73.8', 0), (@p0, 2, '18.55', '73.85', 1), (@p0, 4, '18.6', '73.9', 3.5)", line);
            }
            return tour;
        }

        public JObject AsBm(object fields) => bm.With(fields);

        /// <summary>
        /// Every RM request names the seeded BM in BMEmployeeId, added to the RM's signed-in fields
        /// before the caller's own fields.
        /// </summary>
        public JObject AsRm(object fields) => rm.With(new { BMEmployeeId = Bm }).With(fields);

        public JToken Call(string operation, JObject request) => service.Call(operation, request);

        /// <summary>
        /// Saves a new other expense on Tour. TourPlanOtherExpenseId "0" adds a row on each call,
        /// and ReceiptNo is built from the amount, so 80m gives "R80" and 80.5m gives "R80.5".
        /// </summary>
        public JToken Save_Expense(long type, decimal amount, string travelType = "", string mode = "", string image = "")
        {
            return Call("Employee_TourPlan_OtherExpense_Save", AsBm(new
            {
                TourPlanOtherExpenseId = "0", TourPlanId = Tour, ExpenseTypeId = type, ReceiptNo = "R" + amount, ExpenseAmount = amount,
                Remark = "paid", ExpenseRecieptImageName = image, TravelType = travelType, TravelMode = mode
            }));
        }

        /// <summary>
        /// Claims Tour with the given DA and fare; a later claim replaces the earlier amounts, as
        /// the totals test shows.
        /// </summary>
        public JToken Claim(decimal allowance, decimal fare) =>
            Call("Employee_TourPlan_Claim_Expense", AsBm(new { TourPlanId = Tour, DailyAllowance = allowance, Fare = fare }));

        /// <summary>
        /// The v2 month list for March 2024, which also carries the month totals the tests read.
        /// </summary>
        public JToken Month_v2() => Call("Employee_TourPlan_Search_by_MonthYear_4_ExpenseClaim_v2", AsBm(new { TourPlanMonth = 3, TourPlanYear = 2024 }));
    }

    /// <summary>A BM lists the month's tours, reads a tour's execution, keeps other expenses and claims the expense.</summary>
    [Collection("service")]
    public class ExpenseClaimTests
    {
        readonly ServiceFixture service;

        public ExpenseClaimTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void A_BM_keeps_other_expenses_of_a_visited_tour_and_claims_it()
        {
            ExpenseSeed s = new ExpenseSeed(service);
            // Before any expense is saved, the visited Tour lists as UnClaimed and the unvisited
            // LaterTour as Upcoming.
            JToken month = s.Call("Employee_TourPlan_Search_by_MonthYear_4_ExpenseClaim", s.AsBm(new { TourPlanMonth = 3, TourPlanYear = 2024 }))["responseData"];
            Assert.Equal(new[] { s.Tour + "|UnClaimed", s.LaterTour + "|Upcoming" }, month.Select(t => t["TourPlanId"] + "|" + t["Status"]));
            // The v2 check is sent with only the tour id, not the BM's fields. It answers
            // NoDuplicate while no expenses exist, and Duplicate once several expenses of one type
            // are saved.
            Assert.Equal("NoDuplicate", (string)s.Call("Employee_TourPlan_OtherExpense_Check_v2", new JObject { ["TourPlanId"] = s.Tour })["Status"]);

            // The first expense carries a base64 receipt image, whose bytes are checked on disk
            // further down.
            Assert.Equal("success", (string)s.Save_Expense(s.FoodType, 80.5m, image: Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 1, 2 }))["Status"]);
            s.Save_Expense(s.FoodType, 5m);
            // The third expense carries a travel type id and mode, as a travel expense is saved.
            s.Save_Expense(s.FoodType, 120m, s.TravelTypeId.ToString(), "Bus");
            Assert.Equal("Duplicate", (string)s.Call("Employee_TourPlan_OtherExpense_Check_v2", new JObject { ["TourPlanId"] = s.Tour })["Status"]);
            JToken expenses = s.Call("Employee_TourPlan_OtherExpense_Get_By_TourPlanId", s.AsBm(new { TourPlanId = s.Tour }))["responseData"];
            // The list keeps save order: 80.5, 5, 120.
            Assert.Equal(new[] { 80.5m, 5m, 120m }, expenses.Select(e => (decimal)e["ExpenseAmount"]));
            string tea = (string)expenses[1]["TourPlanOtherExpenseId"];
            // Deletes the 5 expense; reading it by id afterwards gives the not-found message,
            // including its trailing dot.
            Assert.Equal("success", (string)s.Call("Employee_TourPlan_OtherExpense_Delete", s.AsBm(new { TourPlanOtherExpenseId = tea }))["Status"]);
            Assert.Equal("No Records Found.", (string)s.Call("Employee_TourPlan_OtherExpense_Get_Id", s.AsBm(new { TourPlanOtherExpenseId = tea }))["StatusMsg"]);

            JToken food = s.Call("Employee_TourPlan_OtherExpense_Get_Id", s.AsBm(new { TourPlanOtherExpenseId = expenses[0]["TourPlanOtherExpenseId"] }))["responseData"][0];
            // The receipt is stored as tour_expenseType_employee.jpg under src/expense-type in the
            // fixture Root, and the API returns a path ending in that name.
            string image = s.Tour + "_" + s.FoodType + "_" + s.Bm + ".jpg";
            Assert.EndsWith("/expense-type/" + image, (string)food["ExpenseRecieptImageName"]);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2 }, File.ReadAllBytes(Path.Combine(ServiceFixture.Root, "src/expense-type", image)));
            Assert.Equal("Food " + s.Tag, (string)food["ExpenseTypeName"]);

            JToken detail = s.Call("Employee_TourPlan_Execution_Detail_by_TourPlanId", s.AsBm(new { TourPlanId = s.Tour }));
            // Each visited line reports its partner, the 4.50 KM from its trail, and the first and
            // last trail points.
            Assert.Equal(new[] { "Shop 1|4.50|18.5,73.8|18.6,73.9", "Shop 2|4.50|18.5,73.8|18.6,73.9" },
                detail["responseData"].Select(l => l["BusinessName"] + "|" + l["KM"] + "|" + l["aLatLng"] + "|" + l["bLatLng"]));
            // TotalOtherExpense is 80.5 + 120 = 200.5 once the 5 is deleted; nothing is approved
            // yet, so 0.
            Assert.Equal("250|200.5|0", detail["TotalDA"] + "|" + detail["TotalOtherExpense"] + "|" + detail["TotalApprovedAmount"]);
            JToken detail2 = s.Call("Employee_TourPlan_Execution_Detail_by_TourPlanId_v2", s.AsBm(new { TourPlanId = s.Tour }));
            Assert.Equal("18.55", (string)detail2["responseData"][0]["WayPoints"][0]["aLat"]);
            // Fare and distance come from the seeded Bus chart row, 120 and 64.
            Assert.Equal("False|120|64", detail2["IsGpsEnable"] + "|" + (decimal)detail2["Fare"] + "|" + (decimal)detail2["DistanceInKM"]);

            // Claims with the DA and fare the v2 detail just reported.
            Assert.Equal("success", (string)s.Claim((decimal)detail2["TotalDA"], (decimal)detail2["Fare"])["Status"]);
            JToken claimed = s.Month_v2();
            Assert.Equal(s.Tour + "|Claimed", claimed["responseData"][0]["TourPlanId"] + "|" + claimed["responseData"][0]["ClaimStatus"]);
            // The unvisited LaterTour stays Upcoming after Tour is claimed.
            Assert.Equal("Upcoming", (string)claimed["responseData"][1]["ClaimStatus"]);
        }

        [Fact]
        public void The_claimed_total_is_the_allowance_plus_the_other_expenses_and_a_new_claim_replaces_it()
        {
            ExpenseSeed s = new ExpenseSeed(service);
            s.Save_Expense(s.FoodType, 80.5m);
            s.Claim(250m, 120m);
            JToken month = s.Month_v2();
            // TotalExpense is DA plus other expenses, 250 + 80.5 = 330.50; the 120 fare is
            // reported separately and not added.
            Assert.Equal("330.50|250.00|120.00", month["TotalExpense"] + "|" + month["TotalDailyAllowance"] + "|" + month["TotalFare"]);

            s.Save_Expense(s.FoodType, 19.5m);
            // The new claim replaces the first: 300 + 80.5 + 19.5 = 400.00, and the fare is now
            // 0.00.
            s.Claim(300m, 0m);
            month = s.Month_v2();
            Assert.Equal("400.00|300.00|0.00", month["TotalExpense"] + "|" + month["TotalDailyAllowance"] + "|" + month["TotalFare"]);
        }

        [Fact]
        public void A_claim_without_its_fare_gets_the_operations_error()
        {
            ExpenseSeed s = new ExpenseSeed(service);
            // Fare is left out to get the missing-field answer.
            JToken answer = s.Call("Employee_TourPlan_Claim_Expense", s.AsBm(new { TourPlanId = s.Tour, DailyAllowance = 250 }));
            Assert.Equal("error|Fare Missing", answer["Status"] + "|" + answer["StatusMsg"]);
        }
    }
}
