/*
 * Tests an employee's profile, headquarters location, asset policy and patches through the shared
 * ServiceFixture, signing employees in under a headquarters that Hq inserts. Profile builds the
 * full update body the profile tests send. The checks go past the JSON answers, to the photo
 * fetched from its address and to the mail files under run/mail.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Employee profile, headquarters location and asset policy.</summary>
    [Collection("service")]
    public class EmployeeProfileTests
    {
        readonly ServiceFixture service;

        public EmployeeProfileTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// The name Indore and code IND come back joined as "Indore-IND" from Get_HQ_Location and
        /// as "Indore - IND" from the asset policy.
        /// </summary>
        long Hq() => service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Indore', 'IND')");

        static JObject Profile(string middleName, string photo, string email = "")
        {
            // Every field is sent, empty by default, because a missing key is refused with its
            // name, as the second test shows. ProfilePhoto is either base64 image bytes or empty.
            JObject profile = new JObject();
            foreach (string field in ("FirstName MiddleName LastName Gender DateOfBirth MaritalStatus BloodGroup SpouseName Qualification AadharCardNo " +
                "DateOfJoining DateOfResignation LastDateOfWork OfficialEmailId PrimaryVehicleDetail ContactNo Address1 Address2 StateId CityId PinCode " +
                "CityAreaId OtherEmailId PanCardNo BankName BankBranch BankAccountNo IFSCCode EmergencyContactNo UANPFNo Remark TotalExperience " +
                "LastCompany LastDesignation ProfilePhoto").Split(' '))
                profile[field] = "";
            profile["FirstName"] = "Asha";
            profile["MiddleName"] = middleName;
            profile["LastName"] = "Patil";
            profile["DateOfBirth"] = "05/03/1990";
            profile["BankName"] = "SBI";
            profile["OfficialEmailId"] = email;
            profile["ProfilePhoto"] = photo;
            return profile;
        }

        [Fact]
        public void An_employee_keeps_the_profile_and_headquarters_and_accepts_the_asset_policy()
        {
            long hq = Hq();
            JObject rm = service.Sign_In_Employee("RM", 0, hq);
            JObject bm = service.Sign_In_Employee("BM", rm.Id(), hq);

            // Profile with photo: the file lands under profile-photo, the read gives its address, which serves it.
            Assert.Equal("success", (string)service.Call("Employee_Update_Profile_Via_App", bm, Profile("K", Convert.ToBase64String(new byte[] { 1, 2, 3 }), "asha." + bm.Code() + "@mail.example"))["Status"]);
            // The stored file is named from first name, last name and employee id.
            string photo = "Asha_Patil_" + bm.Id() + ".jpg";
            JToken profile = service.Call("Employee_Profile_Get_By_Id", bm)["responseData"][0];
            // The photo address is fetched over HTTP and must give back the three bytes that were
            // sent.
            Assert.Equal(new byte[] { 1, 2, 3 }, new WebClient().DownloadData((string)profile["ProfilePhoto"]));
            Assert.Equal("K", (string)profile["MiddleName"]);
            Assert.Equal("05/03/1990", (string)profile["DateOfBirth"]);
            Assert.Equal("SBI", (string)profile["BankName"]);
            Assert.EndsWith("/profile-photo/" + photo, (string)profile["ProfilePhoto"]);

            // Before a location is set, the headquarters comes from the employee master; then from the location.
            Assert.Equal("Indore-IND", (string)service.Call("Get_HQ_Location", bm)["responseData"][0]["HeadQuaterName"]);
            // HQLocationId "0" adds a new location. After that, Get_HQ_Location returns the
            // location's name, area and latitude instead of the master's name.
            Assert.Equal("success", (string)service.Call("Set_HQ_Location", bm, new
            {
                HQLocationId = "0", HeadQuaterName = "Indore HQ", Address1 = "1 MG Road", StateName = "Madhya Pradesh", CityName = "Indore",
                PinCode = "452001", CityAreaName = "Palasia", Latitude = "22.72", Longitude = "75.86"
            })["Status"]);
            JToken location = service.Call("Get_HQ_Location", bm)["responseData"][0];
            Assert.Equal("Indore HQ", (string)location["HeadQuaterName"]);
            Assert.Equal("Palasia", (string)location["CityAreaName"]);
            Assert.Equal("22.72", (string)location["Latitude"]);

            // Asset policy: the devices, then the agreement is recorded and mailed to the employee and the parent.
            service.Sql("INSERT INTO AssetDeviceMaster (EmployeeId, DeviceName, SerialNo) VALUES (@p0, 'Tablet', 'S1'), (@p0, 'Phone', 'S2')", bm.Id());
            // The first row of responseData is the headquarters and the rest are the employee's
            // devices, in the order they were inserted. PolicyAgreement turns from "0" to "1"
            // after the commit.
            JToken policy = service.Call("Employee_Asset_Policy", bm);
            Assert.Equal("0", (string)policy["PolicyAgreement"]);
            Assert.Equal("Indore - IND", (string)policy["responseData"][0]["HQLocation"]);
            Assert.Equal(new[] { "Tablet", "Phone" }, policy["responseData"].Skip(1).Select(d => (string)d["DeviceName"]));
            Assert.Equal("success", (string)service.Call("Employee_Asset_Policy_Agreement_Commit", bm)["Status"]);
            Assert.Equal("1", (string)service.Call("Employee_Asset_Policy", bm)["PolicyAgreement"]);
            // Single requires exactly one stored message addressed to this employee's official
            // email. Its Cc is the RM's address, built from the RM's code.
            string mail = Directory.GetFiles(Path.Combine(ServiceFixture.Root, "run/mail")).Select(File.ReadAllText)
                .Single(m => m.Contains("To: asha." + bm.Code() + "@mail.example"));
            Assert.Contains("Cc: " + rm.Code() + "@mail.example", mail);
            Assert.Contains("Asset Policy Agreement", mail);

            // Patches: the live markets of the employee, or of the BM asked for.
            service.Sql("INSERT INTO TerritoryMarketDetail (EmployeeId, TerritoryMarketName, Status) VALUES (@p0, 'Rajwada', 1), (@p0, 'Sarafa', 1), (@p0, 'Closed', 0)", bm.Id());
            // When the RM asks for the BM's patches, only the two markets with Status 1 are
            // expected, in the order they were inserted.
            Assert.Equal(new[] { "Rajwada", "Sarafa" }, service.Call("Get_Patch_By_EmployeeId", rm, new { BMEmployeeId = bm.Id().ToString() })["responseData"]
                .Select(p => (string)p["TerritoryMarketName"]));
        }

        [Fact]
        public void A_profile_update_without_a_photo_keeps_the_photo_and_a_missing_field_is_named()
        {
            JObject bm = service.Sign_In_Employee("BM", 0, Hq());
            // The first update stores a photo. The second, with an empty ProfilePhoto, changes the
            // middle name but keeps the photo's file name.
            service.Call("Employee_Update_Profile_Via_App", bm, Profile("K", Convert.ToBase64String(new byte[] { 9 })));
            Assert.Equal("success", (string)service.Call("Employee_Update_Profile_Via_App", bm, Profile("M", ""))["Status"]);
            JToken profile = service.Call("Employee_Profile_Get_By_Id", bm)["responseData"][0];
            Assert.Equal("M", (string)profile["MiddleName"]);
            Assert.EndsWith("/Asha_Patil_" + bm.Id() + ".jpg", (string)profile["ProfilePhoto"]);

            // Unlike the business-partner operation's "CaptureLocation Missing", a missing key
            // here comes back as the bare field name.
            JObject withoutBank = Profile("M", "");
            withoutBank.Remove("BankName");
            Assert.Equal("BankName", (string)service.Call("Employee_Update_Profile_Via_App", bm, withoutBank)["StatusMsg"]);
        }
    }
}
