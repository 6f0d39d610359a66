/*
 * Tests the RM side of expense approval on top of ExpenseSeed. The BM claims a tour, and the RM
 * finds it in the month search, reads its detail and other expenses, then approves or rejects it.
 * The helpers fix the month to March 2024, where ExpenseSeed places its tours, and route RM calls
 * through AsRm so each request names the seeded BM. Each test builds its own seed, so the tour and
 * expense ids it checks belong to that test alone.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The RM lists a BM's claimed tours, reads their detail and other expenses, and approves the claim.</summary>
    [Collection("service")]
    public class ExpenseApprovalTests
    {
        readonly ServiceFixture service;

        public ExpenseApprovalTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Commits the RM's decision on the seed's tour with a fixed DA of 250 and one
        /// other-expense line approved at the given amount. In these tests IsApproved 1 approves
        /// and 2 rejects.
        /// </summary>
        static JToken Commit(ExpenseSeed s, int isApproved, long expenseId, decimal approved) =>
            s.Call("BM_TourPlan_Approval_Commit_by_RM", s.AsRm(new
            {
                TourPlanId = s.Tour, Remark = "checked", DAAmount = 250, IsApproved = isApproved,
                OtherExpenseDetail = new[] { new { TourPlanOtherExpenseId = expenseId, ApprovedAmount = approved } }
            }));

        /// <summary>
        /// Reads the Status of the first row of the BM's own month list, which is the seeded
        /// visited Tour.
        /// </summary>
        static string Bm_Status(ExpenseSeed s) =>
            (string)s.Call("Employee_TourPlan_Search_by_MonthYear_4_ExpenseClaim", s.AsBm(new { TourPlanMonth = 3, TourPlanYear = 2024 }))["responseData"][0]["Status"];

        /// <summary>
        /// Runs the named RM month operation for March 2024 with the RM's fields plus the BM's id.
        /// </summary>
        static JToken Rm_Month(ExpenseSeed s, string operation) => s.Call(operation, s.AsRm(new { TourPlanMonth = 3, TourPlanYear = 2024 }));

        [Fact]
        public void The_RM_reads_a_claimed_tour_and_approves_it_and_the_BM_sees_it_approved()
        {
            ExpenseSeed s = new ExpenseSeed(service);
            s.Save_Expense(s.FoodType, 80m);
            s.Claim(250m, 120m);
            // Both versions of the RM search list only the claimed tour, with BPCount 2 for its
            // two lines; the unvisited, unclaimed LaterTour is absent.
            foreach (string search in new[] { "BM_Expense_Approval_Search_Tour_By_MonthYear", "BM_Expense_Approval_Search_Tour_By_MonthYear_v2" })
                Assert.Equal(new[] { s.Tour + "|Claimed|2" }, Rm_Month(s, search)["responseData"].Select(t => t["TourPlanId"] + "|" + t["Status"] + "|" + t["BPCount"]));

            JToken detail = s.Call("BM_Expense_Approval_Detail_By_TourPlanId_N_RM", s.AsRm(new { TourPlanId = s.Tour }));
            Assert.Equal(new[] { s.Tag + "1", s.Tag + "2" }, detail["responseData"].Select(l => (string)l["Code"]));
            // TotalDA is the claimed 250 and TotalOtherExpense the single saved 80.
            Assert.Equal("250|80", detail["TotalDA"] + "|" + detail["TotalOtherExpense"]);
            JToken detail2 = s.Call("BM_Expense_Approval_Detail_By_TourPlanId_N_RM_v2", s.AsRm(new { TourPlanId = s.Tour }));
            // The v2 detail adds the fare, the GPS flag the seed turned off, and per-line KM: 4.50
            // is the seeded trail's 0 + 1 + 3.5.
            Assert.Equal("120.00|False|4.50", detail2["Fare"] + "|" + detail2["IsGpsEnable"] + "|" + detail2["responseData"][1]["KM"]);
            JToken expense = s.Call("BM_Expense_Approval_Get_OtherExpense_List", s.AsRm(new { TourPlanId = s.Tour }))["responseData"].Single();
            Assert.Equal(80m, (decimal)expense["ExpenseAmount"]);

            // Approving 70 against the 80 claimed makes the approved amount the RM's figure, and
            // the BM's v2 month then totals 70.00.
            Assert.Equal("success", (string)Commit(s, 1, (long)expense["TourPlanOtherExpenseId"], 70m)["Status"]);
            Assert.Equal("Claimed & Approved", Bm_Status(s));
            JToken month = s.Month_v2();
            Assert.Equal("Claimed & Approved|70.00", month["responseData"][0]["ClaimStatus"] + "|" + month["TotalApprovedOtherExpense"]);
            // Once approved, the tour leaves the RM's pending search, which answers with no
            // records.
            Assert.Equal("No Records Found", (string)Rm_Month(s, "BM_Expense_Approval_Search_Tour_By_MonthYear")["StatusMsg"]);
            // The commit is expected to leave one notification from this RM to this BM.
            Assert.Equal(1L, Convert.ToInt64(service.Sql("SELECT COUNT(*) FROM Notification WHERE SenderEmployeeId = @p0 AND ReceiverEmployeeId = @p1", s.Rm, s.Bm)));
        }

        [Fact]
        public void A_rejected_claim_lists_as_unclaimed_until_the_BM_claims_it_again()
        {
            ExpenseSeed s = new ExpenseSeed(service);
            s.Save_Expense(s.FoodType, 80m);
            s.Claim(250m, 120m);
            // Reads the id of the newest other expense on this tour straight from the table,
            // without going through the RM's expense list.
            long expense = Convert.ToInt64(service.Sql("SELECT MAX(TourPlanOtherExpenseId) FROM TourPlanOtherExpense WHERE TourPlanId = @p0", s.Tour));
            // A rejection (IsApproved 2) sends the tour back to UnClaimed for the BM, and the RM's
            // v2 search then answers error, with nothing pending.
            Commit(s, 2, expense, 0m);
            Assert.Equal("UnClaimed", Bm_Status(s));
            Assert.Equal("error", (string)Rm_Month(s, "BM_Expense_Approval_Search_Tour_By_MonthYear_v2")["Status"]);

            // A new claim puts the tour back in the RM's queue with status Claimed.
            s.Claim(250m, 120m);
            Assert.Equal("Claimed", Bm_Status(s));
            Assert.Equal(s.Tour.ToString(), (string)Rm_Month(s, "BM_Expense_Approval_Search_Tour_By_MonthYear_v2")["responseData"][0]["TourPlanId"]);
        }

        [Fact]
        public void An_approval_without_its_decision_gets_the_operations_error()
        {
            ExpenseSeed s = new ExpenseSeed(service);
            // IsApproved is left out to get the missing-field answer.
            JToken answer = s.Call("BM_TourPlan_Approval_Commit_by_RM", s.AsRm(new { TourPlanId = s.Tour, Remark = "x", DAAmount = 0 }));
            Assert.Equal("error|IsApproved Missing", answer["Status"] + "|" + answer["StatusMsg"]);
        }
    }
}
