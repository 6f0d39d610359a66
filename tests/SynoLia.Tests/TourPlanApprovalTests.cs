/*
 * Drives the tour-plan approval operations end to end, through a shared service fixture and
 * signed-in employees arranged as ZM over RM over BM. Each test first builds its own people and
 * retailers with direct inserts. It then calls the named operations as the BM and its parents and
 * checks the fields of each response. The static Month, M and Y make every plan date and every
 * month filter fall in the month after today's. Values is the common check: it fails the test on
 * any non-success answer before reading a field.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The parent approves or rejects the team's tour plans; RM and ZM plans and joint field work.</summary>
    [Collection("service")]
    public class TourPlanApprovalTests
    {
        /// <summary>
        /// Injected by xUnit for the "service" collection. Each test creates its own employees and
        /// retailers instead of assuming an empty database.
        /// </summary>
        readonly ServiceFixture service;
        /// <summary>
        /// Computed once for the class. Day() builds dates in this month, and M and Y filter the
        /// month listings on it.
        /// </summary>
        static readonly DateTime Month = DateTime.Today.AddMonths(1);
        /// <summary>
        /// These are plain numbers without padding, e.g. "3" for March, as the month and year
        /// request fields carry them.
        /// </summary>
        static readonly string M = Month.Month.ToString(), Y = Month.Year.ToString();

        public TourPlanApprovalTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>An employee who has signed in (with a headquarters, as sign-in needs).</summary>
        JObject Employee(string designation, JObject parent = null)
        {
            // Each call adds a new HQMaster row, so every employee gets a headquarters of its own.
            long hq = service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Plan HQ', 'PH')");
            // With no parent, 0 is passed as the parent id. Otherwise the parent's string
            // EmployeeId is parsed back to a number.
            return service.Sign_In_Employee(designation, parent == null ? 0 : long.Parse(Id(parent)), hq);
        }

        /// <summary>The EmployeeId as the requests carry it.</summary>
        static string Id(JObject employee) => (string)employee["EmployeeId"];

        string Retailer(JObject bm, string name)
        {
            return service.Insert("INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId, IsApproved) " +
                "VALUES (@p0, @p1, 'Shah', @p1, 1, @p2, 1)", ServiceFixture.New_Code("BP"), name, Id(bm)).ToString();
        }

        /// <summary>
        /// Gives the dd/MM/yyyy form the requests use. A day past the end of the month would throw,
        /// which is why the tests only use days 3 to 9.
        /// </summary>
        static string Day(int day)
        {
            return new DateTime(Month.Year, Month.Month, day).ToString("dd/MM/yyyy");
        }

        /// <summary>The week of the month of the day, weeks starting on Sunday.</summary>
        static int Week(int day) => (day + (int)new DateTime(Month.Year, Month.Month, 1).DayOfWeek - 1) / 7 + 1;

        /// <summary>
        /// Asserts success first, so a failing call reports its status rather than a missing field.
        /// It then returns the field's values from responseData as strings.
        /// </summary>
        static string[] Values(JToken answer, string field)
        {
            Assert.Equal("success", (string)answer["Status"]);
            return answer["responseData"].Names(field);
        }

        [Fact]
        public void The_RM_approves_rejects_and_edits_a_BMs_plans_joins_one_and_the_ZM_approves_the_RMs_part()
        {
            // Builds the chain ZM over RM over BM. Each parent is passed so the child is signed in
            // under it.
            JObject zm = Employee("ZM"), rm = Employee("RM", zm), bm = Employee("BM", rm);
            string asha = Retailer(bm, "Asha Stores"), bina = Retailer(bm, "Bina Mart");
            // The BM saves two pending plans, days 3 and 4, each with both retailers and every
            // line sent with IsApproved "0".
            foreach (int day in new[] { 3, 4 })
                Assert.Equal("success", (string)service.Call("TourPlan_Save_v2", bm, new
                {
                    TourPlanId = "0", TourPlanName = "Day " + day, TourPlanDate = Day(day), TourPlanType = "0", TerritoryMarketDetailId = "", OtherFieldWorkId = "",
                    PlanDetails = new[] { new { BusinessPartnerId = asha, IsApproved = "0", CustomerTypeId = "1" }, new { BusinessPartnerId = bina, IsApproved = "0", CustomerTypeId = "1" } }
                })["Status"]);

            JToken month = service.Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2", rm, new { BMEmployeeId = Id(bm), TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "Day 3", "Day 4" }, Values(month, "TourPlanName"));
            Assert.Equal(new[] { Day(3), Day(4) }, Values(month, "TourPlanDate"));
            Assert.Equal(new[] { "2", "2" }, Values(month, "BusinessPartnerCount"));
            // Taking index 0 and 1 relies on the listing being ordered by date, as the assertion
            // on TourPlanDate above shows.
            string approved = (string)month["responseData"][0]["TourPlanId"], rejected = (string)month["responseData"][1]["TourPlanId"];
            JToken lines = service.Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2", rm, new { TourPlanId = approved });
            Assert.Equal(new[] { "Asha Stores", "Bina Mart" }, Values(lines, "BusinessName"));
            Assert.Equal(new[] { "0", "0" }, Values(lines, "TPDEIsApproved"));

            // An empty TourPlanDetailId applies the decision to the whole plan. The view at 78
            // shows both lines turned to "1".
            service.Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", rm, new { TourPlanId = approved, IsApproved = "1", Reason = "Fine", TourPlanDetailId = "", BMEmployeeId = Id(bm), TourPlanType = "0" });
            // IsApproved "2" with a reason marks the day-4 plan rejected. The BM then sees "2" and
            // the reason as its Remark.
            service.Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", rm, new { TourPlanId = rejected, IsApproved = "2", Reason = "Too far", TourPlanDetailId = "", BMEmployeeId = Id(bm), TourPlanType = "0" });
            JToken own = service.Call("TourPlan_Get_List_By_EmployeeId_v2", bm, new { iMonth = M, iYear = Y });
            Assert.Equal(new[] { "1", "2" }, Values(own, "IsApproved"));
            Assert.Equal(new[] { "Fine", "Too far" }, Values(own, "Remark"));
            Assert.Equal(new[] { "1", "1" }, Values(service.Call("View_TourPlan_By_RM_v2", rm, new { TourPlanId = approved, BMEmployeeId = Id(bm) }), "TPDEIsApproved"));
            service.Call("TourPlan_Approval_Save_By_RM_v2", rm, new
            {
                TourPlanId = rejected, TourPlanName = "Day 4", TourPlanDate = Day(4), Remark = "", CustomerTypeId = "1", BMEmployeeId = Id(bm),
                PlanDetails = new[] { new { BusinessPartnerId = bina, IsApproved = "1" } }
            });

            // The RM joins the approved day at one retailer; the ZM sees and approves the RM's part.
            service.Call("TourPlan_Save_By_RM_v2", rm, new { TourPlanId = approved, PlanDetails = new[] { new { BusinessPartnerId = asha, IsApproved = "1" } } });
            // Lists every line of the BM's plan with the RM's own approval per line. Only Asha
            // Stores, the line the RM joined, reads "1".
            JToken joint = service.Call("RM_TourPlan_Update_v2", rm, new { TourPlanId = approved, BMEmployeeId = Id(bm) });
            Assert.Equal(new[] { "Asha Stores", "Bina Mart" }, Values(joint, "BusinessName"));
            Assert.Equal(new[] { "1", "0" }, Values(joint, "TPDEIsApproved"));
            // The RM's plans carry the BM's id as EmployeeId. The RM's participation shows "0"
            // until the ZM decides on it.
            JToken rmPlans = service.Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { Id(bm) }, Values(rmPlans, "EmployeeId"));
            Assert.Equal(new[] { "0" }, Values(rmPlans, "IsApproved"));
            // The ZM's listing for the RM holds only Day 3, the day the RM joined, and its detail
            // only the RM's retailer.
            Assert.Equal(new[] { "Day 3" }, Values(service.Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2_ZM", zm, new { BMEmployeeId = Id(rm), TourPlanMonth = M, TourPlanYear = Y }), "TourPlanName"));
            Assert.Equal(new[] { "Asha Stores" }, Values(service.Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2_ZM_GET", zm, new { TourPlanId = approved, RMEmployeeId = Id(rm) }), "BusinessName"));
            // The same commit operation serves the ZM. The RM's id then goes in the BMEmployeeId
            // field.
            service.Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", zm, new { TourPlanId = approved, IsApproved = "1", Reason = "Go", TourPlanDetailId = "", BMEmployeeId = Id(rm), TourPlanType = "0" });
            Assert.Equal(new[] { "1" }, Values(service.Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y }), "IsApproved"));

            // The RM leaves the day: the BM keeps it (and the day the RM cut to one retailer).
            service.Call("TourPlan_Delete_By_RM_v2", rm, new { TourPlanId = approved });
            // Deleting removes the RM from the day, so the RM's own search returns no records at
            // all.
            Assert.Equal("No Records Found.", (string)service.Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);
            // The BM's plans are untouched: Day 3 keeps two retailers and Day 4 the one the RM
            // left it.
            Assert.Equal(new[] { "2", "1" }, Values(service.Call("TourPlan_Search_By_RM_From_BMId_N_TourDate_v2", rm, new { BMEmployeeId = Id(bm), TourPlanMonth = M, TourPlanYear = Y }), "BusinessPartnerCount"));
        }

        [Fact]
        public void A_first_app_plan_is_approved_with_a_rejected_line_and_the_RM_joins_and_leaves_it()
        {
            JObject rm = Employee("RM"), bm = Employee("BM", rm);
            string asha = Retailer(bm, "Asha Stores"), bina = Retailer(bm, "Bina Mart");
            // This is the first app's save, whose detail lines carry only BusinessPartnerId and no
            // approval flag.
            service.Call("TourPlan_Save", bm, new
            {
                TourPlanId = "0", TourPlanName = "Day 5", TourPlanDate = Day(5), Remark = "", CustomerTypeId = "1", StateId = "", CityId = "", CityAreaId = "",
                PlanDetails = new[] { new { BusinessPartnerId = asha }, new { BusinessPartnerId = bina } }
            });
            // The first app's listing names the count BPCount where v2 uses BusinessPartnerCount.
            JToken month = service.Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId", rm, new { BMEmployeeId = Id(bm), TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "2" }, Values(month, "BPCount"));
            string plan = (string)month["responseData"][0]["TourPlanId"];
            // The order of these detail ids is reused below. The first id is the approved line and
            // the second the rejected one, and the second is the line the RM joins.
            string[] lines = Values(service.Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId", rm, new { TourPlanId = plan }), "TourPlanDetailId");

            // Per-line decisions are passed as "{id=status,...}". For detail ids 41 and 42 this
            // would be "{41=1,42=2}", approving the first line and rejecting the second while the
            // plan itself is approved.
            service.Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId", rm, new { TourPlanId = plan, IsApproved = "1", Reason = "Ok", TourPlanDetailId = "{" + lines[0] + "=1," + lines[1] + "=2}" });
            Assert.Equal(new[] { "1" }, Values(service.Call("TourPlan_Get_List_By_EmployeeId", bm, new { iMonth = M, iYear = Y }), "IsApproved"));
            JToken read = service.Call("TourPlan_Get_List_By_TourPlanId", bm, new { TourPlanId = plan });
            Assert.Equal(new[] { 1, 2 }, read["tourdetailData"].Select(l => (int)l["IsApproved"]).ToArray());

            // The RM joins only Bina Mart, so the RM's count at 126 is 1. RMEmployeeId at 127 is
            // "0" for the first line and the RM's id for the second.
            service.Call("TourPlan_Save_By_RM", rm, new { TourPlanId = plan, PlanDetails = new[] { new { BusinessPartnerId = bina } } });
            JToken rmPlans = service.Call("TourPlan_Search_By_RM_By_TourDate_4_Edit", rm, new { TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "1" }, Values(rmPlans, "BPCount"));
            Assert.Equal(new[] { "0", Id(rm) }, Values(service.Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId", rm, new { TourPlanId = plan }), "RMEmployeeId"));
            service.Call("TourPlan_Delete_By_RM", rm, new { TourPlanId = plan });
            Assert.Equal("No Records Found.", (string)service.Call("TourPlan_Search_By_RM_By_TourDate_4_Edit", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);

            // The RM makes a new plan for the BM.
            Assert.Equal("success", (string)service.Call("TourPlan_Approval_Save_By_RM", rm, new
            {
                TourPlanId = "0", TourPlanName = "Day 6", TourPlanDate = Day(6), Remark = "", CustomerTypeId = "1", StateId = "", CityId = "", CityAreaId = "", BMEmployeeId = Id(bm),
                PlanDetails = new[] { new { BusinessPartnerId = asha } }
            })["Status"]);
            // Week counts weeks from Sunday as (day + weekday of the 1st − 1) / 7 + 1. If the 1st
            // is a Wednesday (3), day 6 gives (6 + 3 − 1) / 7 + 1 = 2.
            Assert.Equal(Week(6), Convert.ToInt32(service.Sql("SELECT WeekOfMonth FROM TourPlan WHERE EmployeeId = @p0 AND TourPlanName = 'Day 6'", Id(bm))));
        }

        [Fact]
        public void An_RM_plans_joint_work_with_a_vacant_BM_whose_plan_is_made_approved()
        {
            // The BM named vacant is an ordinary signed-in BM under the RM; only the way its plan
            // is made differs.
            JObject rm = Employee("RM"), vacant = Employee("BM", rm);
            string chetan = Retailer(vacant, "Chetan Traders");
            // BMEmployeeIds is sent as a quoted id list, and each detail line names the BM it
            // belongs to. The BM's own list then shows this plan already approved ("1").
            JToken saved = service.Call("TourPlan_Save_By_RMZM", rm, new
            {
                TourPlanId = "0", TourPlanName = "Joint", TourPlanDate = Day(8), TourPlanType = "0", TerritoryMarketDetailId = "", OtherFieldWorkId = "", BMEmployeeIds = "'" + Id(vacant) + "'",
                PlanDetails = new[] { new { BusinessPartnerId = chetan, IsApproved = "1", CustomerTypeId = "1", TourPlanDetailId = "0", BMEmployeeId = Id(vacant) } }
            });
            Assert.Equal("success", (string)saved["Status"]);
            Assert.Equal(new[] { "Joint" }, Values(service.Call("TourPlan_Search_By_RM_From_BMId_N_TourDate_v2", rm, new { BMEmployeeId = Id(vacant), TourPlanMonth = M, TourPlanYear = Y }), "TourPlanName"));
            Assert.Equal(new[] { "1" }, Values(service.Call("TourPlan_Get_List_By_EmployeeId_v2", vacant, new { iMonth = M, iYear = Y }), "IsApproved"));

            // This is a type "2" plan with no BM. It has one placeholder line with
            // BusinessPartnerId "0", which the counts at 158 do not include.
            service.Call("TourPlan_Save_By_RMZM", rm, new { TourPlanId = "0", TourPlanName = "Beat", TourPlanDate = Day(9), TourPlanType = "2", TerritoryMarketDetailId = "", OtherFieldWorkId = "", BMEmployeeIds = "", PlanDetails = new[] { new { BusinessPartnerId = "0" } } });
            JToken rmPlans = service.Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "Joint", "Beat" }, Values(rmPlans, "TourPlanName"));
            // A plan without a BM reports an empty EmployeeId.
            Assert.Equal(new[] { Id(vacant), "" }, Values(rmPlans, "EmployeeId"));
            Assert.Equal(new[] { "1", "0" }, Values(rmPlans, "BPCount"));
            // GROUP_CONCAT collects day:week pairs over the plans linked to the RM or the BM.
            // DISTINCT keeps the Joint plan, linked to both, from appearing twice, and ordering by
            // day gives "8:w,9:w".
            Assert.Equal("8:" + Week(8) + ",9:" + Week(9), service.Sql("SELECT GROUP_CONCAT(DISTINCT DAY(TourPlanDate), ':', WeekOfMonth ORDER BY DAY(TourPlanDate)) FROM TourPlan " +
                "WHERE TourPlanId IN (SELECT TourPlanId FROM TourPlanEmployee WHERE EmployeeId IN (@p0, @p1))", Id(rm), Id(vacant)));
        }

        [Fact]
        public void A_missing_field_gets_the_operations_error()
        {
            JObject rm = Employee("RM");
            Assert.Equal("BMEmployeeId Missing", (string)service.Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);
            // The expected text has two spaces before "Missing" and is compared exactly.
            Assert.Equal("TourPlanType  Missing", (string)service.Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", rm,
                new { TourPlanId = "1", IsApproved = "1", Reason = "", TourPlanDetailId = "", BMEmployeeId = "1" })["StatusMsg"]);
            // The ZM variant requires RMEmployeeId and refuses without it even when called by an
            // RM.
            Assert.Equal("RMEmployeeId Missing", (string)service.Call("TourPlan_Search_By_RM_From_BMId_N_TourDate_v2_ZM", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);
        }
    }
}
