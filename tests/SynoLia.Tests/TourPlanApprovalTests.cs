using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>J07: the parent approves or rejects the team's tour plans; RM and ZM plans and joint field work.</summary>
    [Collection("service")]
    public class TourPlanApprovalTests
    {
        readonly ServiceFixture service;
        static readonly DateTime Month = DateTime.Today.AddMonths(1);
        static readonly string M = Month.Month.ToString(), Y = Month.Year.ToString();

        public TourPlanApprovalTests(ServiceFixture service)
        {
            this.service = service;
        }

        class Person
        {
            public string Id, Session;
        }

        /// <summary>An employee who has signed in (with a headquarters, as sign-in needs).</summary>
        Person Employee(string designation, Person parent = null)
        {
            long hq = Convert.ToInt64(service.Sql("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Plan HQ', 'PH'); SELECT LAST_INSERT_ID();"));
            string code = ServiceFixture.New_Code(designation);
            long id = service.Add_Employee(code, designation, parent == null ? 0 : long.Parse(parent.Id), hq);
            service.Call("Service1", "Create_Password_For_FirstTime", new { EmpCode = code, Password = "Plan@123" });
            string session = (string)service.Call("Service1", "Validate_Employee_Login", new { EmpCode = code, Password = "Plan@123", DeviceID = "D1" })[0]["SessionId"];
            return new Person { Id = id.ToString(), Session = session };
        }

        /// <summary>The operation's first answer, asked as the employee.</summary>
        JToken Call(string op, Person who, object fields)
        {
            JObject request = JObject.FromObject(fields);
            request["EmployeeId"] = who.Id;
            request["SessionID"] = who.Session;
            request["DeviceID"] = "D1";
            return service.Call("Service1", op, request.ToString())[0];
        }

        string Retailer(Person bm, string name)
        {
            return service.Sql("INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId, IsApproved) " +
                "VALUES (@p0, @p1, 'Shah', @p1, 1, @p2, 1); SELECT LAST_INSERT_ID();", ServiceFixture.New_Code("BP"), name, bm.Id).ToString();
        }

        static string Day(int day)
        {
            return new DateTime(Month.Year, Month.Month, day).ToString("dd/MM/yyyy");
        }

        static string[] Values(JToken answer, string field)
        {
            Assert.Equal("success", (string)answer["Status"]);
            return answer["responseData"].Select(r => (string)r[field]).ToArray();
        }

        [Fact]
        public void The_RM_approves_rejects_and_edits_a_BMs_plans_joins_one_and_the_ZM_approves_the_RMs_part()
        {
            Person zm = Employee("ZM"), rm = Employee("RM", zm), bm = Employee("BM", rm);
            string asha = Retailer(bm, "Asha Stores"), bina = Retailer(bm, "Bina Mart");
            foreach (int day in new[] { 3, 4 })
                Assert.Equal("success", (string)Call("TourPlan_Save_v2", bm, new
                {
                    TourPlanId = "0", TourPlanName = "Day " + day, TourPlanDate = Day(day), TourPlanType = "0", TerritoryMarketDetailId = "", OtherFieldWorkId = "",
                    PlanDetails = new[] { new { BusinessPartnerId = asha, IsApproved = "0", CustomerTypeId = "1" }, new { BusinessPartnerId = bina, IsApproved = "0", CustomerTypeId = "1" } }
                })["Status"]);

            JToken month = Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2", rm, new { BMEmployeeId = bm.Id, TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "Day 3", "Day 4" }, Values(month, "TourPlanName"));
            Assert.Equal(new[] { "2", "2" }, Values(month, "BusinessPartnerCount"));
            string approved = (string)month["responseData"][0]["TourPlanId"], rejected = (string)month["responseData"][1]["TourPlanId"];
            JToken lines = Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2", rm, new { TourPlanId = approved });
            Assert.Equal(new[] { "Asha Stores", "Bina Mart" }, Values(lines, "BusinessName"));
            Assert.Equal(new[] { "0", "0" }, Values(lines, "TPDEIsApproved"));

            Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", rm, new { TourPlanId = approved, IsApproved = "1", Reason = "Fine", TourPlanDetailId = "", BMEmployeeId = bm.Id, TourPlanType = "0" });
            Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", rm, new { TourPlanId = rejected, IsApproved = "2", Reason = "Too far", TourPlanDetailId = "", BMEmployeeId = bm.Id, TourPlanType = "0" });
            JToken own = Call("TourPlan_Get_List_By_EmployeeId_v2", bm, new { iMonth = M, iYear = Y });
            Assert.Equal(new[] { "1", "2" }, Values(own, "IsApproved"));
            Assert.Equal(new[] { "Fine", "Too far" }, Values(own, "Remark"));
            Assert.Equal(new[] { "1", "1" }, Values(Call("View_TourPlan_By_RM_v2", rm, new { TourPlanId = approved, BMEmployeeId = bm.Id }), "TPDEIsApproved"));
            Call("TourPlan_Approval_Save_By_RM_v2", rm, new
            {
                TourPlanId = rejected, TourPlanName = "Day 4", TourPlanDate = Day(4), Remark = "", CustomerTypeId = "1", BMEmployeeId = bm.Id,
                PlanDetails = new[] { new { BusinessPartnerId = bina, IsApproved = "1" } }
            });

            // The RM joins the approved day at one retailer; the ZM sees and approves the RM's part.
            Call("TourPlan_Save_By_RM_v2", rm, new { TourPlanId = approved, PlanDetails = new[] { new { BusinessPartnerId = asha, IsApproved = "1" } } });
            JToken joint = Call("RM_TourPlan_Update_v2", rm, new { TourPlanId = approved, BMEmployeeId = bm.Id });
            Assert.Equal(new[] { "Asha Stores", "Bina Mart" }, Values(joint, "BusinessName"));
            Assert.Equal(new[] { "1", "0" }, Values(joint, "TPDEIsApproved"));
            JToken rmPlans = Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { bm.Id }, Values(rmPlans, "EmployeeId"));
            Assert.Equal(new[] { "0" }, Values(rmPlans, "IsApproved"));
            Assert.Equal(new[] { "Day 3" }, Values(Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2_ZM", zm, new { BMEmployeeId = rm.Id, TourPlanMonth = M, TourPlanYear = Y }), "TourPlanName"));
            Assert.Equal(new[] { "Asha Stores" }, Values(Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId_v2_ZM_GET", zm, new { TourPlanId = approved, RMEmployeeId = rm.Id }), "BusinessName"));
            Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", zm, new { TourPlanId = approved, IsApproved = "1", Reason = "Go", TourPlanDetailId = "", BMEmployeeId = rm.Id, TourPlanType = "0" });
            Assert.Equal(new[] { "1" }, Values(Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y }), "IsApproved"));

            // The RM leaves the day: the BM keeps it (and the day the RM cut to one retailer).
            Call("TourPlan_Delete_By_RM_v2", rm, new { TourPlanId = approved });
            Assert.Equal("No Records Found.", (string)Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);
            Assert.Equal(new[] { "2", "1" }, Values(Call("TourPlan_Search_By_RM_From_BMId_N_TourDate_v2", rm, new { BMEmployeeId = bm.Id, TourPlanMonth = M, TourPlanYear = Y }), "BusinessPartnerCount"));
        }

        [Fact]
        public void A_first_app_plan_is_approved_with_a_rejected_line_and_the_RM_joins_and_leaves_it()
        {
            Person rm = Employee("RM"), bm = Employee("BM", rm);
            string asha = Retailer(bm, "Asha Stores"), bina = Retailer(bm, "Bina Mart");
            Call("TourPlan_Save", bm, new
            {
                TourPlanId = "0", TourPlanName = "Day 5", TourPlanDate = Day(5), Remark = "", CustomerTypeId = "1", StateId = "", CityId = "", CityAreaId = "",
                PlanDetails = new[] { new { BusinessPartnerId = asha }, new { BusinessPartnerId = bina } }
            });
            JToken month = Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId", rm, new { BMEmployeeId = bm.Id, TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "2" }, Values(month, "BPCount"));
            string plan = (string)month["responseData"][0]["TourPlanId"];
            string[] lines = Values(Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId", rm, new { TourPlanId = plan }), "TourPlanDetailId");

            Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId", rm, new { TourPlanId = plan, IsApproved = "1", Reason = "Ok", TourPlanDetailId = "{" + lines[0] + "=1," + lines[1] + "=2}" });
            Assert.Equal(new[] { "1" }, Values(Call("TourPlan_Get_List_By_EmployeeId", bm, new { iMonth = M, iYear = Y }), "IsApproved"));
            JToken read = Call("TourPlan_Get_List_By_TourPlanId", bm, new { TourPlanId = plan });
            Assert.Equal(new[] { 1, 2 }, read["tourdetailData"].Select(l => (int)l["IsApproved"]).ToArray());

            Call("TourPlan_Save_By_RM", rm, new { TourPlanId = plan, PlanDetails = new[] { new { BusinessPartnerId = bina } } });
            JToken rmPlans = Call("TourPlan_Search_By_RM_By_TourDate_4_Edit", rm, new { TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "1" }, Values(rmPlans, "BPCount"));
            Assert.Equal(new[] { "0", rm.Id }, Values(Call("Employee_TourPlan_Detail_Get_For_Approval_Rejection_By_ParentEmployeeId_N_TourPlanId", rm, new { TourPlanId = plan }), "RMEmployeeId"));
            Call("TourPlan_Delete_By_RM", rm, new { TourPlanId = plan });
            Assert.Equal("No Records Found.", (string)Call("TourPlan_Search_By_RM_By_TourDate_4_Edit", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);
        }

        [Fact]
        public void An_RM_plans_joint_work_with_a_vacant_BM_whose_plan_is_made_approved()
        {
            Person rm = Employee("RM"), vacant = Employee("BM", rm);
            string chetan = Retailer(vacant, "Chetan Traders");
            JToken saved = Call("TourPlan_Save_By_RMZM", rm, new
            {
                TourPlanId = "0", TourPlanName = "Joint", TourPlanDate = Day(8), TourPlanType = "0", TerritoryMarketDetailId = "", OtherFieldWorkId = "", BMEmployeeIds = "'" + vacant.Id + "'",
                PlanDetails = new[] { new { BusinessPartnerId = chetan, IsApproved = "1", CustomerTypeId = "1", TourPlanDetailId = "0", BMEmployeeId = vacant.Id } }
            });
            Assert.Equal("success", (string)saved["Status"]);
            Assert.Equal(new[] { "Joint" }, Values(Call("TourPlan_Search_By_RM_From_BMId_N_TourDate_v2", rm, new { BMEmployeeId = vacant.Id, TourPlanMonth = M, TourPlanYear = Y }), "TourPlanName"));
            Assert.Equal(new[] { "1" }, Values(Call("TourPlan_Get_List_By_EmployeeId_v2", vacant, new { iMonth = M, iYear = Y }), "IsApproved"));

            Call("TourPlan_Save_By_RMZM", rm, new { TourPlanId = "0", TourPlanName = "Beat", TourPlanDate = Day(9), TourPlanType = "2", TerritoryMarketDetailId = "", OtherFieldWorkId = "", BMEmployeeIds = "", PlanDetails = new[] { new { BusinessPartnerId = "0" } } });
            JToken rmPlans = Call("TourPlan_Search_By_RM_By_TourDate_4_Edit_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y });
            Assert.Equal(new[] { "Joint", "Beat" }, Values(rmPlans, "TourPlanName"));
            Assert.Equal(new[] { vacant.Id, "" }, Values(rmPlans, "EmployeeId"));
            Assert.Equal(new[] { "1", "0" }, Values(rmPlans, "BPCount"));
        }

        [Fact]
        public void A_missing_field_gets_the_operations_error()
        {
            Person rm = Employee("RM");
            Assert.Equal("BMEmployeeId Missing", (string)Call("Employee_TourPlan_Monthly_Approval_Rejection_By_ParentEmployeeId_v2", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);
            Assert.Equal("TourPlanType  Missing", (string)Call("Employee_TourPlan_Monthly_Approval_Rejection_Commit_By_ParentEmployeeId_v2", rm,
                new { TourPlanId = "1", IsApproved = "1", Reason = "", TourPlanDetailId = "", BMEmployeeId = "1" })["StatusMsg"]);
            Assert.Equal("RMEmployeeId Missing", (string)Call("TourPlan_Search_By_RM_From_BMId_N_TourDate_v2_ZM", rm, new { TourPlanMonth = M, TourPlanYear = Y })["StatusMsg"]);
        }
    }
}
