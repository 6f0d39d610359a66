/*
 * Tests the employee sign-in operations of Service1 through the shared fixture. They cover
 * creating a first password, signing in, changing the password with the session the sign-in
 * returned, requesting a forgotten password, and the refusal messages for bad input. Each test
 * builds its own employees with fresh codes from New_Code, so tests in the shared "service"
 * collection do not run into each other's rows. Within a test the order matters: the first
 * password must exist before sign-in succeeds, and the password change needs the SessionId that
 * sign-in returns.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Employee sign-in and password.</summary>
    [Collection("service")]
    public class EmployeeSignInTests
    {
        /// <summary>
        /// Collection fixture passed in by xUnit for the "service" collection; every call and
        /// database write in this class goes through it.
        /// </summary>
        readonly ServiceFixture service;

        public EmployeeSignInTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Signs in with the fixed DeviceID "D1" and returns element [0] of the answer, where this
        /// Service1 call form puts Status, StatusMsg and the employee fields.
        /// </summary>
        JToken Sign_In(string code, string password)
        {
            return service.Call("Service1", "Validate_Employee_Login", new { EmpCode = code, Password = password, DeviceID = "D1" })[0];
        }

        [Fact]
        public void A_missing_field_gets_the_operations_error()
        {
            // DeviceID is left out on purpose, so the operation answers with an error that names
            // that field instead of checking the code and password.
            JToken answer = service.Call("Service1", "Validate_Employee_Login", new { EmpCode = "E1", Password = "x" });
            Assert.Equal("error", (string)answer[0]["Status"]);
            Assert.Equal("DeviceID Missing", (string)answer[0]["StatusMsg"]);
        }

        [Fact]
        public void An_employee_creates_the_first_password_signs_in_and_changes_it()
        {
            // Builds a ZM, RM, BM chain: the RM sits under the ZM, and the BM sits under the RM
            // and is tied to the Pune headquarters. Sign-in can then report the whole hierarchy
            // and the HQ name.
            long hq = service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Pune', 'PN')");
            long zm = service.Add_Employee(ServiceFixture.New_Code("ZM"), "ZM");
            long rm = service.Add_Employee(ServiceFixture.New_Code("RM"), "RM", zm);
            string code = ServiceFixture.New_Code("BM");
            long bm = service.Add_Employee(code, "BM", rm, hq);

            // Before any password exists, the check reports FirstTimeLogin true; a second creation
            // for the same code is refused, as the last test shows.
            JToken first = service.Call("Service1", "ValidateLogin_Check_Employee_FirstTime_Login", new { EmpCode = code, DeviceID = "D1" })[0];
            Assert.True((bool)first["FirstTimeLogin"]);
            JToken created = service.Call("Service1", "Create_Password_For_FirstTime", new { EmpCode = code, Password = "First@123" })[0];
            Assert.Equal("success", (string)created["Status"]);

            JToken login = Sign_In(code, "First@123");
            Assert.Equal("success", (string)login["Status"]);
            // Ids come back as strings, so the long ids are compared through ToString.
            Assert.Equal(bm.ToString(), (string)login["EmployeeId"]);
            Assert.Equal(rm.ToString(), (string)login["RMEmployeeId"]);
            Assert.Equal(zm.ToString(), (string)login["ZMEmployeeId"]);
            Assert.Equal("Pune", (string)login["HqName"]);
            // The short designation code "BM" given to Add_Employee is expected to read back as
            // the full title.
            Assert.Equal("Business Manager", (string)login["Designation"]);

            // Needs the SessionId from the sign-in above and the same DeviceID; a made-up session
            // gets the invalid-session message, as A_wrong_session_is_refused shows.
            JToken changed = service.Call("Service1", "Employee_Change_Password", new
            {
                EmployeeId = bm.ToString(), SessionID = (string)login["SessionId"], DeviceID = "D1",
                OldPassword = "First@123", NewPassword = "Second@123", EmpCode = code
            })[0];
            Assert.Equal("success", (string)changed["Status"]);
            Assert.Equal("success", (string)Sign_In(code, "Second@123")["Status"]);
            // After the change the old password no longer signs in, and the refusal text does not
            // say whether the code or the password was wrong.
            Assert.Equal("Invalid Employee Code or Password.", (string)Sign_In(code, "First@123")["StatusMsg"]);

            JToken forgot = service.Call("Service1", "ForgotPassword_By_Employee_Send_Email", new { EmpCode = code, DeviceID = "D1" })[0];
            Assert.Equal("success", (string)forgot["Status"]);
            Assert.Contains("9000000000\tGALDEMEX\tName" + code + " Test\tSecond@123\t", File.ReadAllText(Path.Combine(ServiceFixture.Root, "run/sms/messages.txt")));
        }

        [Fact]
        public void A_wrong_session_is_refused()
        {
            string code = ServiceFixture.New_Code("BM");
            long bm = service.Add_Employee(code, "BM");
            // The password exists but the employee never signs in, so there is no real session and
            // the made-up SessionID below has nothing to match.
            service.Call("Service1", "Create_Password_For_FirstTime", new { EmpCode = code, Password = "First@123" });
            JToken answer = service.Call("Service1", "Employee_Change_Password", new
            {
                EmployeeId = bm.ToString(), SessionID = "not-the-session", DeviceID = "D1",
                OldPassword = "First@123", NewPassword = "Second@123", EmpCode = code
            })[0];
            Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)answer["StatusMsg"]);
        }

        [Fact]
        public void Sign_in_refuses_an_unknown_code_an_inactive_employee_and_a_second_first_password()
        {
            // A freshly generated code that was never added gets the not-exists message, not the
            // wrong-password one.
            Assert.Equal("Employee Code does not exists", (string)Sign_In(ServiceFixture.New_Code("NO"), "x")["StatusMsg"]);

            string code = ServiceFixture.New_Code("BM");
            long bm = service.Add_Employee(code, "BM");
            service.Call("Service1", "Create_Password_For_FirstTime", new { EmpCode = code, Password = "First@123" });
            JToken again = service.Call("Service1", "Create_Password_For_FirstTime", new { EmpCode = code, Password = "Other@123" })[0];
            Assert.Equal("Password has already been created for this Employee Code", (string)again["StatusMsg"]);

            // Status 0 makes the employee inactive: the correct password then gets the inactive
            // message instead of success.
            service.Sql("UPDATE EmployeeMaster SET Status = 0 WHERE EmployeeId = @p0", bm);
            Assert.Equal("Employee Status is inactive. Kindly coordinate with Administrator.", (string)Sign_In(code, "First@123")["StatusMsg"]);
        }
    }
}
