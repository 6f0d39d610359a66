/*
 * Exercises retailer sign-in through retailerapp and Service1. It covers the first-time password,
 * sign-in with its session and OTP, and the forgotten-password SMS. It also covers refusal of a
 * missing password, a wrong password, an inactive partner, an unknown code and missing fields.
 * Retailers are added through the fixture, and answers are checked against database tables and the
 * SMS file under run/sms. The Call and Sign_In helpers send one request and keep the first element
 * of the answer.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Retailer sign-in and password, in retailerapp and in Service1.</summary>
    [Collection("service")]
    public class RetailerSignInTests
    {
        readonly ServiceFixture service;

        public RetailerSignInTests(ServiceFixture service)
        {
            this.service = service;
        }

        JToken Call(string svc, string operation, object request)
        {
            return service.Call(svc, operation, request)[0];
        }

        JToken Sign_In(string svc, string code, string password)
        {
            return Call(svc, "Validate_BusinessPartner_Login", new { BPCode = code, Password = password, DeviceID = "D1" });
        }

        [Fact]
        public void A_retailer_creates_the_first_password_signs_in_and_gets_a_forgotten_password_by_SMS()
        {
            string code = ServiceFixture.New_Code("BP"), other = ServiceFixture.New_Code("BP");
            // Builds a 10-digit number that starts with 9 from a GUID hash. For example, a hash of
            // 123 gives 9000000123. The number lets the SMS for this retailer be found further
            // down.
            string phone = "9" + (Math.Abs(Guid.NewGuid().GetHashCode()) % 1000000000).ToString("D9");
            long id = service.Add_Retailer(code, 0, 1, phone);
            service.Add_Retailer(other, 0);

            // Before a password exists, FirstTimeLogin is false. Once one is created, it reads
            // true.
            Assert.False((bool)Call("retailerapp", "ValidateLogin_Check_BusinessPartner_FirstTime_Login", new { BPCode = code, DeviceID = "D1" })["FirstTimeLogin"]);
            Assert.Equal("Password has been successfully created", (string)Call("retailerapp", "Create_BusinessPartner_Password_For_FirstTime", new { BPCode = code, Password = "Shop@123" })["StatusMsg"]);
            // The second retailer gets its password through Service1, so both services' create
            // paths are used.
            Assert.Equal("success", (string)Call("Service1", "Create_BusinessPartner_Password_For_FirstTime", new { BPCode = other, Password = "Other@123" })["Status"]);
            Assert.True((bool)Call("Service1", "ValidateLogin_Check_BusinessPartner_FirstTime_Login", new { BPCode = code, DeviceID = "D1" })["FirstTimeLogin"]);

            JToken app = Sign_In("retailerapp", code, "Shop@123");
            // Sign-in returns the partner's id, code, name and business name.
            Assert.Equal(new[] { id.ToString(), code, "Asha Kale", "Shop " + code }, new[] { "BusinessPartnerId", "Code", "Name", "BusinessName" }.Select(f => (string)app[f]));
            Assert.True((bool)app["OTPVerified"]);
            JToken web = Sign_In("Service1", code, "Shop@123");
            // Both services hand out the same session for the same partner.
            Assert.Equal((string)app["SessionId"], (string)web["SessionId"]);
            // retailerapp reports the OTP as verified; Service1 does not.
            Assert.False((bool)web["OTPVerified"]);
            string otp = (string)service.Sql("SELECT OTP FROM RetailerApp_OTPSession WHERE BusinessPartnerId = @p0", id);
            // A second Service1 sign-in must leave the stored OTP unchanged.
            Sign_In("Service1", code, "Shop@123");
            Assert.Equal(otp, service.Sql("SELECT OTP FROM RetailerApp_OTPSession WHERE BusinessPartnerId = @p0", id));
            Assert.Equal("success", (string)Sign_In("Service1", other, "Other@123")["Status"]);

            Assert.Equal("success", (string)Call("retailerapp", "ForgotPassword_By_Retailer_Send_Email", new { Code = code })["Status"]);
            // Takes the last line in the SMS file that starts with this retailer's phone number,
            // which carries the current password.
            string sms = File.ReadAllLines(Path.Combine(ServiceFixture.Root, "run/sms/messages.txt")).Last(line => line.StartsWith(phone));
            Assert.Contains("Shop@123", sms);
            // The stored request URL masks the password as ****.
            Assert.EndsWith("var2=****", (string)service.Sql("SELECT RequestURL FROM ForgotPassword_Request_Response WHERE BusinessPartnerId = @p0", id));
            Assert.Equal("success", (string)Call("Service1", "ForgotPassword_By_Retailer_Send_Email", new { Code = other })["Status"]);
            // The SMS for the other retailer holds its business name and password between tabs.
            Assert.Contains("\tShop " + other + "\tOther@123\t", File.ReadAllText(Path.Combine(ServiceFixture.Root, "run/sms/messages.txt")));
        }

        [Fact]
        public void Sign_in_tells_a_retailer_without_password_to_create_one_and_refuses_an_inactive_one()
        {
            string code = ServiceFixture.New_Code("BP");
            long id = service.Add_Retailer(code, 0);
            // With no password yet, both services ask for one to be created.
            foreach (string svc in new[] { "retailerapp", "Service1" })
                Assert.Equal("Your Password does not exist. Kindly create your password in order to Login.", (string)Sign_In(svc, code, "")["StatusMsg"]);

            Call("retailerapp", "Create_BusinessPartner_Password_For_FirstTime", new { BPCode = code, Password = "Shop@123" });
            // A second create is refused and the first password stays, so the new one fails at
            // sign-in.
            Assert.Equal("Password already exists. Kindly login with your password.",
                (string)Call("retailerapp", "Create_BusinessPartner_Password_For_FirstTime", new { BPCode = code, Password = "Other@123" })["StatusMsg"]);
            Assert.Equal("Invalid Username or Password.", (string)Sign_In("retailerapp", code, "Other@123")["StatusMsg"]);

            // With Status 0, even the right password is refused, and so is the first-time check.
            service.Sql("UPDATE BusinessPartnerMaster SET Status = 0 WHERE BusinessPartnerId = @p0", id);
            const string inactive = "Business Partner Status is inactive. Kindly coordinate with Administrator.";
            Assert.Equal(inactive, (string)Sign_In("Service1", code, "Shop@123")["StatusMsg"]);
            Assert.Equal(inactive, (string)Call("retailerapp", "ValidateLogin_Check_BusinessPartner_FirstTime_Login", new { BPCode = code, DeviceID = "D1" })["StatusMsg"]);
        }

        [Fact]
        public void An_unknown_code_or_a_missing_field_gets_the_operations_error()
        {
            string unknown = ServiceFixture.New_Code("NO");
            // Each operation words an unknown code in its own way.
            Assert.Equal("Username does not exists", (string)Sign_In("retailerapp", unknown, "x")["StatusMsg"]);
            Assert.Equal("Invalid Username or Username does not exists", (string)Call("Service1", "Create_BusinessPartner_Password_For_FirstTime", new { BPCode = unknown, Password = "x" })["StatusMsg"]);
            Assert.Equal("Retailer Code does not exists", (string)Call("Service1", "ForgotPassword_By_Retailer_Send_Email", new { Code = unknown })["StatusMsg"]);
            // The code is unknown too, yet the missing DeviceID is what gets reported.
            Assert.Equal("DeviceID Missing", (string)Call("Service1", "Validate_BusinessPartner_Login", new { BPCode = unknown, Password = "x" })["StatusMsg"]);
            // retailerapp's forgot-password reads Code, so sending BPCode counts as leaving it
            // out.
            Assert.Equal("Retailer Code Missing", (string)Call("retailerapp", "ForgotPassword_By_Retailer_Send_Email", new { BPCode = unknown })["StatusMsg"]);
        }
    }
}
