/*
 * Builds a chain of signed-in employees, an NSM over a ZM over an RM over two BMs at two
 * headquarters, and checks the team lists that each manager level gets from Service1. Codes checks
 * that an answer succeeded before reading its employee codes, and Hq adds a headquarters row
 * straight into the database. The second test checks the error messages for a bad session and for
 * missing fields.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>A manager lists the team, by parent and headquarters-wise.</summary>
    [Collection("service")]
    public class TeamHierarchyTests
    {
        readonly ServiceFixture service;

        public TeamHierarchyTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Fails the test on any answer whose Status is not success, so list comparisons never run
        /// on an error answer.
        /// </summary>
        static string[] Codes(JToken answer)
        {
            Assert.Equal("success", (string)answer["Status"]);
            return answer["responseData"].Select(e => (string)e["EmployeeCode"]).ToArray();
        }

        /// <summary>
        /// HQCode is the same 'X' for every row; only the name tells headquarters apart in these
        /// tests.
        /// </summary>
        long Hq(string name) => service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES (@p0, 'X')", name);

        [Fact]
        public void Managers_list_their_team_by_parent_by_zm_by_nsm_and_headquarters_wise()
        {
            long nagpur = Hq("Nagpur"), akola = Hq("Akola");
            JObject nsm = service.Sign_In_Employee("NSM", 0, nagpur);
            JObject zm = service.Sign_In_Employee("ZM", nsm.Id(), nagpur);
            JObject rm = service.Sign_In_Employee("RM", zm.Id(), nagpur);
            // bm1 is at Nagpur like the managers, bm2 at Akola.
            JObject bm1 = service.Sign_In_Employee("BM", rm.Id(), nagpur), bm2 = service.Sign_In_Employee("BM", rm.Id(), akola);

            JToken team = service.Call("Employee_List_Get_By_ParentEmployeeId", rm);
            // Add_Employee sets each FirstName to "Name" plus the code, so this is the list
            // ordered by first name.
            Assert.Equal(new[] { bm1.Code(), bm2.Code() }.OrderBy(c => "Name" + c), Codes(team));
            Assert.Equal("Business Manager", (string)team["responseData"][0]["DesignationName"]);
            Assert.Equal(new[] { rm.Code() }, Codes(service.Call("Employee_List_Get_By_ParentEmployeeId", zm)));
            // Given the RM's id, the ZM gets the same BMs as the RM's own list.
            Assert.Equal(Codes(team), Codes(service.Call("Employee_List_Get_By_ParentEmployeeId_ZM", zm, new { RMEmployeeId = rm.Id().ToString() })));

            // Headquarters-wise: the BMs at any level under the manager, ordered by headquarters.
            JToken byHq = service.Call("TourPlan_Search_Employee_HeadQuater_Wise", zm);
            // Akola sorts before Nagpur, so bm2 comes first.
            Assert.Equal(new[] { bm2.Code(), bm1.Code() }, Codes(byHq));
            Assert.StartsWith("Akola - ", (string)byHq["responseData"][0]["EmployeeDetail"]);
            Assert.Equal(new[] { bm2.Code(), bm1.Code() }, Codes(service.Call("TourPlan_Search_Employee_HeadQuater_Wise_4_NSM", nsm)));
            // EntityType chooses which level under the NSM is listed.
            Assert.Equal(new[] { rm.Code() }, Codes(service.Call("Employee_List_Get_By_ParentEmployeeId_4_NSM", nsm, new { EntityType = "RM" })));
            Assert.Equal(new[] { zm.Code() }, Codes(service.Call("Employee_List_Get_By_ParentEmployeeId_4_NSM", nsm, new { EntityType = "ZM" })));
            // A BM has nobody under him.
            Assert.Equal("No Records Found.", (string)service.Call("Employee_List_Get_By_ParentEmployeeId", bm1)["StatusMsg"]);
        }

        [Fact]
        public void A_wrong_session_or_a_missing_field_gets_the_operations_error()
        {
            JObject rm = service.Sign_In_Employee("RM", 0, Hq("Wardha"));
            // With replaces SessionID and keeps EmployeeId and DeviceID, so only the session is
            // wrong.
            JObject stranger = rm.With(new { SessionID = "not-the-session" });
            foreach (string operation in new[] { "Employee_List_Get_By_ParentEmployeeId", "Master_State", "Get_HQ_Location", "Employee_Asset_Policy" })
                Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)service.Call(operation, stranger)["StatusMsg"]);
            Assert.Equal("RMEmployeeId Missing", (string)service.Call("Employee_List_Get_By_ParentEmployeeId_ZM", rm)["StatusMsg"]);
            Assert.Equal("EntityType Missing", (string)service.Call("Employee_List_Get_By_ParentEmployeeId_4_NSM", rm)["StatusMsg"]);
            Assert.Equal("StateId Missing", (string)service.Call("Master_City_By_StateId", rm)["StatusMsg"]);
            // The request is built by hand because the signed-in JObject always carries DeviceID.
            Assert.Equal("DeviceID Missing", (string)service.Call("Service1", "Set_HQ_Location", new { EmployeeId = rm.Id().ToString(), SessionID = (string)rm["SessionID"] })[0]["StatusMsg"]);
        }
    }
}
