using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>J04: a manager lists the team, by parent and headquarters-wise.</summary>
    [Collection("service")]
    public class TeamHierarchyTests
    {
        readonly ServiceFixture service;

        public TeamHierarchyTests(ServiceFixture service)
        {
            this.service = service;
        }

        class Employee { public long Id; public string Code, Session; }

        Employee Sign_In(string designation, long parentId, long hq)
        {
            string code = ServiceFixture.New_Code(designation);
            long id = service.Add_Employee(code, designation, parentId, hq);
            service.Call("Service1", "Create_Password_For_FirstTime", new { EmpCode = code, Password = "First@123" });
            JToken login = service.Call("Service1", "Validate_Employee_Login", new { EmpCode = code, Password = "First@123", DeviceID = "D1" })[0];
            return new Employee { Id = id, Code = code, Session = (string)login["SessionId"] };
        }

        JToken Call(string operation, Employee by, object fields = null)
        {
            JObject request = fields == null ? new JObject() : JObject.FromObject(fields);
            request["EmployeeId"] = by.Id.ToString();
            request["SessionID"] = by.Session;
            request["DeviceID"] = "D1";
            return service.Call("Service1", operation, request.ToString())[0];
        }

        static string[] Codes(JToken answer)
        {
            Assert.Equal("success", (string)answer["Status"]);
            return answer["responseData"].Select(e => (string)e["EmployeeCode"]).ToArray();
        }

        long Hq(string name) => Convert.ToInt64(service.Sql("INSERT INTO HQMaster (HQName, HQCode) VALUES (@p0, 'X'); SELECT LAST_INSERT_ID();", name));

        [Fact]
        public void Managers_list_their_team_by_parent_by_zm_by_nsm_and_headquarters_wise()
        {
            long nagpur = Hq("Nagpur"), akola = Hq("Akola");
            Employee nsm = Sign_In("NSM", 0, nagpur);
            Employee zm = Sign_In("ZM", nsm.Id, nagpur);
            Employee rm = Sign_In("RM", zm.Id, nagpur);
            Employee bm1 = Sign_In("BM", rm.Id, nagpur), bm2 = Sign_In("BM", rm.Id, akola);

            JToken team = Call("Employee_List_Get_By_ParentEmployeeId", rm);
            Assert.Equal(new[] { bm1.Code, bm2.Code }.OrderBy(c => "Name" + c), Codes(team));
            Assert.Equal("Business Manager", (string)team["responseData"][0]["DesignationName"]);
            Assert.Equal(new[] { rm.Code }, Codes(Call("Employee_List_Get_By_ParentEmployeeId", zm)));
            Assert.Equal(Codes(team), Codes(Call("Employee_List_Get_By_ParentEmployeeId_ZM", zm, new { RMEmployeeId = rm.Id.ToString() })));

            // Headquarters-wise: the BMs at any level under the manager, ordered by headquarters.
            JToken byHq = Call("TourPlan_Search_Employee_HeadQuater_Wise", zm);
            Assert.Equal(new[] { bm2.Code, bm1.Code }, Codes(byHq));
            Assert.StartsWith("Akola - ", (string)byHq["responseData"][0]["EmployeeDetail"]);
            Assert.Equal(new[] { bm2.Code, bm1.Code }, Codes(Call("TourPlan_Search_Employee_HeadQuater_Wise_4_NSM", nsm)));
            Assert.Equal(new[] { rm.Code }, Codes(Call("Employee_List_Get_By_ParentEmployeeId_4_NSM", nsm, new { EntityType = "RM" })));
            Assert.Equal(new[] { zm.Code }, Codes(Call("Employee_List_Get_By_ParentEmployeeId_4_NSM", nsm, new { EntityType = "ZM" })));
            Assert.Equal("No Records Found.", (string)Call("Employee_List_Get_By_ParentEmployeeId", bm1)["StatusMsg"]);
        }

        [Fact]
        public void A_wrong_session_or_a_missing_field_gets_the_operations_error()
        {
            Employee rm = Sign_In("RM", 0, Hq("Wardha"));
            Employee stranger = new Employee { Id = rm.Id, Session = "not-the-session" };
            foreach (string operation in new[] { "Employee_List_Get_By_ParentEmployeeId", "Master_State", "Get_HQ_Location", "Employee_Asset_Policy" })
                Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)Call(operation, stranger)["StatusMsg"]);
            Assert.Equal("RMEmployeeId Missing", (string)Call("Employee_List_Get_By_ParentEmployeeId_ZM", rm)["StatusMsg"]);
            Assert.Equal("EntityType Missing", (string)Call("Employee_List_Get_By_ParentEmployeeId_4_NSM", rm)["StatusMsg"]);
            Assert.Equal("StateId Missing", (string)Call("Master_City_By_StateId", rm)["StatusMsg"]);
            Assert.Equal("DeviceID Missing", (string)service.Call("Service1", "Set_HQ_Location", new { EmployeeId = rm.Id.ToString(), SessionID = rm.Session })[0]["StatusMsg"]);
        }
    }
}
