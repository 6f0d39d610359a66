/*
 * Tests the field-visit operations a BM uses on a planned day. They cover opening a visit, saving
 * visit details in a batch or step by step through the app calls, and recording whom the BM met.
 * They also cover joint field work with managers identified by QR code, plus visit photos,
 * showcased products and a retailer's wishlist. Each test signs in its own employees through
 * Employee and, where it needs them, writes today's tour plan, partners and lines with direct SQL.
 * Operation calls pass the signed-in employee; some pass "visit" as the service name. Visit_Of
 * reads back what the visit listing shows for one line.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Field visits to retailers on a planned day, joint field work, and what a visit records.</summary>
    [Collection("service")]
    public class FieldVisitTests
    {
        readonly ServiceFixture service;
        /// <summary>
        /// Two fixed points whose distance is what the reach test expects, about 120 km: 120.15 by
        /// one calculation and 120.26 by the v2 one.
        /// </summary>
        const string Pune = "18.5204", PuneLng = "73.8567", Mumbai = "19.0760", MumbaiLng = "72.8777";

        public FieldVisitTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>An employee who has signed in (with a headquarters, as sign-in needs).</summary>
        JObject Employee(string designation, long parentId = 0) =>
            service.Sign_In_Employee(designation, parentId, service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Visit HQ', 'VH')"));

        /// <summary>
        /// A retailer owned by the BM with a fresh code, the given name as both first and business
        /// name, and last name Shah, which is why the listings show "Apex Shah".
        /// </summary>
        long Retailer(JObject bm, string name)
        {
            return service.Insert("INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId) " +
                "VALUES (@p0, @p1, 'Shah', @p1, 1, @p2)", ServiceFixture.New_Code("BP"), name, bm.Id());
        }

        /// <summary>
        /// A tour plan dated by the database's CURDATE, which the tests compare with
        /// DateTime.Today.
        /// </summary>
        long Plan(JObject who)
        {
            return service.Insert("INSERT INTO TourPlan (EmployeeId, TourPlanName, TourPlanDate) VALUES (@p0, 'Day', CURDATE())", who.Id());
        }

        /// <summary>
        /// A bare detail line with no approval or meeting flags set.
        /// </summary>
        long Line(long tourPlanId, long businessPartnerId)
        {
            return service.Insert("INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId) VALUES (@p0, @p1)", tourPlanId, businessPartnerId);
        }

        /// <summary>
        /// One app step on a line. In these tests TourStatus 1 starts the visit and 2 stores the
        /// distance travelled; after 4 the listing shows IsMeetingFinished true, and after 3 false.
        /// ParentEmployeeId names a travelling parent.
        /// </summary>
        JToken Step(JObject bm, long line, int status, string lat, string lng, string option = "", string parentId = "")
        {
            return service.Call("VisitDetail_Save_4_APP", bm, new { TourPlanDetailId = line, TourStatus = status, BMMeetingOptionId = option, OtherRemark = "", ParentEmployeeId = parentId, Latitude = lat, Longitude = lng });
        }

        /// <summary>
        /// The v2 step takes PEmployeeId, which the joint-work test fills with a comma list of
        /// "id-x" entries, plus GPS, battery and track-mode fields fixed here.
        /// </summary>
        JToken Step_v2(JObject bm, long line, int status, string lat, string lng, string option = "", string pEmployeeId = "")
        {
            return service.Call("VisitDetail_Save_4_APP_v2", bm, new { TourPlanDetailId = line, TourStatus = status, BMMeetingOptionId = option, OtherRemark = "", PEmployeeId = pEmployeeId,
                Latitude = lat, Longitude = lng, IsGPSEnable = "true", IsBatteryStatus = "80", TrackMode = "true" });
        }

        /// <summary>
        /// Lists all the BM's visits and picks the row for the given line; Single fails the test if
        /// that line appears zero or several times.
        /// </summary>
        JToken Visit_Of(JObject bm, long line)
        {
            JToken list = service.Call("Visit_Get_By_EmployeeId", bm, new { });
            // The whole answer is the assertion message, so a failure shows what came back.
            Assert.True((string)list["Status"] == "success", list.ToString());
            return list["VisitData"].Single(v => (long)v["TourPlanDetailId"] == line);
        }

        [Fact]
        public void A_BM_records_the_days_visits_and_lists_them_with_meeting_status_and_place()
        {
            JObject rm = Employee("RM");
            JObject bm = Employee("BM", rm.Id());
            long tp = Plan(bm);
            // Four lines, one per way of recording: d1 and d2 in one VisitDetail_Save batch, d3 by
            // step calls, and d4 by v2 step calls.
            long d1 = Line(tp, Retailer(bm, "Apex")), d2 = Line(tp, Retailer(bm, "City")), d3 = Line(tp, Retailer(bm, "Moon")), d4 = Line(tp, Retailer(bm, "Star"));
            string met = ServiceFixture.New_Code("Met");
            // A fresh meeting option, used on d3's closing step; its name should come back as d3's
            // OptionName.
            string option = service.Insert("INSERT INTO BMMeetingOptions (OptionName) VALUES (@p0)", met).ToString();

            // VisitId "0" creates the visit, and the date is sent as dd/MM/yyyy and read back in
            // the same form.
            var outing = new { VisitId = "0", TourPlanId = tp, TravelMode = "Bike", VehicleRegistrationNo = "MH12AB1234", VisitDate = DateTime.Today.ToString("dd/MM/yyyy"), TravelledWithSenior = "false" };
            string visitId = (string)service.Call("Visit_Save", bm, outing)["VisitId"];
            JObject changed = JObject.FromObject(outing);
            changed["VisitId"] = visitId;
            changed["TravelMode"] = "Car";
            // Saving with the returned VisitId updates that visit: the same id comes back, and d1
            // later shows the new Car mode.
            Assert.Equal(visitId, (string)service.Call("Visit_Save", bm, changed)["VisitId"]);
            // Both lines are saved under the visit in one call: option 2 at Pune for d1, and
            // option 3 at Mumbai for d2.
            JToken details = service.Call("VisitDetail_Save", bm, new
            {
                VisitId = visitId,
                VisitDetails = new[]
                {
                    new { BMMeetingOptionsId = "2", OtherRemark = "met", TourPlanDetailId = d1.ToString(), Latitude = Pune, Longitude = PuneLng, KMTravelled = "5", FromTime = "10:00", ToTime = "10:30" },
                    new { BMMeetingOptionsId = "3", OtherRemark = "shut", TourPlanDetailId = d2.ToString(), Latitude = Mumbai, Longitude = MumbaiLng, KMTravelled = "2", FromTime = "11:00", ToTime = "11:15" }
                }
            });
            Assert.Equal("Visit Details successfully saved", (string)details["StatusMsg"]);

            // The start step on d3 names the RM as travelling parent.
            Assert.Equal("success", (string)Step(bm, d3, 1, Pune, PuneLng, "", rm.Id().ToString())["Status"]);
            Assert.Equal("success", (string)Step(bm, d3, 4, Mumbai, MumbaiLng, option)["Status"]);
            // The owner-meeting details go through the "visit" service and show in d3's listing
            // row.
            Assert.Equal("success", (string)service.Call("Visit_Detail_Meeting_With_Save", bm, new { TourPlanDetailId = d3, IsMeetingWithOwner = "true", VisitMeetingPersonName = "Mr Moon" }, "visit")["Status"]);
            Assert.Equal("success", (string)Step_v2(bm, d4, 1, Pune, PuneLng, "", rm.Id().ToString())["Status"]);
            // Closing d4 with status 3 rather than 4 leaves its meeting unfinished.
            Assert.Equal("success", (string)Step_v2(bm, d4, 3, Mumbai, MumbaiLng)["Status"]);

            JToken v1 = Visit_Of(bm, d1), v2 = Visit_Of(bm, d2), v3 = Visit_Of(bm, d3), v4 = Visit_Of(bm, d4);
            // d1 shows its visit's updated Car mode, option 2, the Pune point and today's date.
            Assert.Equal(new object[] { "Car", 2L, Pune, DateTime.Today.ToString("dd/MM/yyyy") }, new object[] { (string)v1["TravelMode"], (long)v1["BMMeetingOptionId"], (string)v1["Latitude"], (string)v1["VisitDate"] });
            Assert.Equal(new object[] { "shut", Mumbai, 2.0 }, new object[] { (string)v2["OtherRemark"], (string)v2["Latitude"], (double)v2["KMTravelled"] });
            // After status 4 the meeting is finished, and the stored point is the last step's,
            // Mumbai.
            Assert.Equal(new object[] { 4L, true, met, "Mr Moon", true, Mumbai, MumbaiLng }, new object[] { (long)v3["VisitStatus"], (bool)v3["IsMeetingFinished"], (string)v3["OptionName"],
                (string)v3["VisitMeetingPersonName"], (bool)v3["IsMeetingWithOwner"], (string)v3["Latitude"], (string)v3["Longitude"] });
            // Status 3 still moves the stored point to Mumbai, but the meeting stays unfinished.
            Assert.Equal(new object[] { 3L, false, Mumbai }, new object[] { (long)v4["VisitStatus"], (bool)v4["IsMeetingFinished"], (string)v4["Latitude"] });
        }

        [Fact]
        public void The_distance_from_the_start_is_stored_on_reaching()
        {
            JObject bm = Employee("BM");
            long tp = Plan(bm);
            long d1 = Line(tp, Retailer(bm, "Apex")), d2 = Line(tp, Retailer(bm, "City"));
            Step(bm, d1, 1, Pune, PuneLng);
            Step(bm, d1, 2, Mumbai, MumbaiLng);
            // Starting at Pune and reaching Mumbai stores the distance between them on reaching.
            // The two versions calculate it differently, so they are compared to two decimals as
            // 120.15 here and 120.26 for v2.
            Assert.Equal(120.15, (double)Visit_Of(bm, d1)["KMTravelled"], 2);   // Helper.distanceInKilometer
            Step_v2(bm, d2, 1, Pune, PuneLng);
            Assert.Equal("Visit Details successfully saved", (string)Step_v2(bm, d2, 2, Mumbai, MumbaiLng)["StatusMsg"]);
            Assert.Equal(120.26, (double)Visit_Of(bm, d2)["KMTravelled"], 2);   // Helper.CalculateDistanceInKms
        }

        [Fact]
        public void Joint_field_work_by_QR_scan_shows_in_the_parents_view_until_the_meeting_finishes()
        {
            // A ZM over an RM over a BM, plus an RM outside this chain whose QR code is used for
            // the refusal case.
            JObject zm = Employee("ZM");
            JObject rm = Employee("RM", zm.Id());
            JObject bm = Employee("BM", rm.Id());
            JObject other = Employee("RM");
            // The RM and ZM get plans for today; the outsider gets none, and its scan gets the
            // no-tour-plan answer.
            Plan(rm); Plan(zm);
            long line = Line(Plan(bm), Retailer(bm, "Apex"));
            // Each QR code is the employee id, a dash and a fresh suffix.
            string rmQR = rm.Id() + "-" + ServiceFixture.New_Code("Q"), zmQR = zm.Id() + "-" + ServiceFixture.New_Code("Q"), otherQR = other.Id() + "-" + ServiceFixture.New_Code("Q");
            service.Sql("INSERT INTO EmployeeQRCode (EmployeeId, QRCode) VALUES (@p0, @p1), (@p2, @p3), (@p4, @p5)", rm.Id(), rmQR, zm.Id(), zmQR, other.Id(), otherQR);

            // Scanning the direct parent RM returns that RM's code; the ZM, two levels up, is
            // refused.
            JToken scan = service.Call("BM_Scan_For_JointFieldWork", bm, new { ParentEmployeeId = rm.Id(), TourPlanDetailId = line });
            Assert.Equal(rm.Code(), (string)scan["responseData"][0]["EmployeeCode"]);
            Assert.Equal("Parent Employee is not valid.", (string)service.Call("BM_Scan_For_JointFieldWork", bm, new { ParentEmployeeId = zm.Id(), TourPlanDetailId = line })["StatusMsg"]);
            Assert.Equal("success", (string)service.Call("Employee_Travel_With_Parent", bm, new { })["Status"]);

            // Both codes in one comma-separated PEmployeeId join the visit. The answer names the
            // partner and the BM, RM and ZM by their fixture display names.
            JToken joined = service.Call("Visit_Tour_Save_Join_FieldWork", bm, new { TourPlanDetailId = line, PEmployeeId = rmQR + "," + zmQR });
            Assert.Equal(new[] { "success", "Apex Shah", "Name" + bm.Code() + " Test", "Name" + rm.Code() + " Test", "Name" + zm.Code() + " Test" },
                new[] { "Status", "BusinessPartnerName", "BusinessManagerName", "RegionManagerName", "ZoneManagerName" }.Select(k => (string)joined[k]));
            // A code already used is refused when scanned again.
            Assert.StartsWith("QR Code scanned does not matched or QR Code already scanned",
                (string)service.Call("Visit_Tour_Save_Join_FieldWork", bm, new { TourPlanDetailId = line, PEmployeeId = rmQR })["StatusMsg"]);
            Assert.Equal("No Tour Plan Exists for selected Scan.",
                (string)service.Call("Visit_Tour_Save_Join_FieldWork", bm, new { TourPlanDetailId = line, PEmployeeId = otherQR })["StatusMsg"]);

            // A second RM on the visit: the view still answers, with the names of the visit's managers.
            service.Sql("INSERT INTO TourPlanDetailEmployee (TourPlanDetailId, TourPlanId, EmployeeId, IsApproved) " +
                        "SELECT TourPlanDetailId, TourPlanId, @p0, 1 FROM TourPlanDetail WHERE TourPlanDetailId = @p1", other.Id(), line);
            // Formatted yyyy-MM-dd, unlike the dd/MM/yyyy that Visit_Save uses.
            var day = new { TourPlanDate = DateTime.Today.ToString("yyyy-MM-dd") };
            // Single: the parent's view has exactly one row for this line, even with a second RM
            // on it.
            JToken view = service.Call("Get_Visit_Information_By_Parent", rm, day)["responseData"].Single();
            Assert.Equal(new[] { "Apex Shah", "Name" + bm.Code() + " Test", "Name" + zm.Code() + " Test" },
                new[] { "BusinessPartnerName", "BusinessManagerName", "ZoneManagerName" }.Select(k => (string)view[k]));
            // Starting and then finishing the meeting with status 4 removes the line from the
            // parent's view.
            Step_v2(bm, line, 1, Pune, PuneLng, "", rm.Id() + "-x," + zm.Id() + "-x");
            Step_v2(bm, line, 4, Pune, PuneLng, "1", rm.Id() + "-x," + zm.Id() + "-x");
            Assert.Empty(service.Call("Get_Visit_Information_By_Parent", rm, day)["responseData"]);
            // A scan after the meeting finished still answers.
            string again = rm.Id() + "-" + ServiceFixture.New_Code("Q");
            // A new code for the RM, since the earlier one was already scanned.
            service.Sql("INSERT INTO EmployeeQRCode (EmployeeId, QRCode) VALUES (@p0, @p1)", rm.Id(), again);
            Assert.Equal("success", (string)service.Call("Visit_Tour_Save_Join_FieldWork", bm, new { TourPlanDetailId = line, PEmployeeId = again })["Status"]);
        }

        [Fact]
        public void A_visit_keeps_photos_showcased_products_and_the_retailers_wishlist()
        {
            JObject bm = Employee("BM");
            long bp = Retailer(bm, "Apex");
            long line = Line(Plan(bm), bp);
            string name = ServiceFixture.New_Code("pob");
            // The photo bytes go as base64 to the "visit" service, which writes them to disk.
            JToken photo = service.Call("Visit_Detail_POB_Photos_Save", bm, new { TourPlanDetailId = line, RetailerPhoto = Convert.ToBase64String(new byte[] { 1, 2, 3 }), RetailerPhotoName = name, PhotoType = "POB" }, "visit");
            Assert.Equal("success", (string)photo["Status"]);
            // The photo is stored as line_employee_name.jpg under src/pobPhotos, and the table
            // keeps that built name, not the name sent.
            string file = line + "_" + bm.Id() + "_" + name + ".jpg";
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(ServiceFixture.Root, "src/pobPhotos", file)));
            Assert.Equal("POB", (string)service.Sql("SELECT PhotoType FROM VisitPOBPhoto WHERE TourPlanDetailId = @p0 AND RetailerPhotoName = @p1", line, file));

            long category = service.Insert("INSERT INTO ProductCategory (CategoryName) VALUES ('Tablets')");
            // Two products in one category: both go on the wishlist, and the first is also
            // showcased.
            long[] products = new[] { "Cal D3", "Zinc+" }.Select(p => service.Insert("INSERT INTO ProductMaster (ProductName, CategoryId) VALUES (@p0, @p1)", p, category)).ToArray();
            JToken shown = service.Call("Visit_Detail_Product_Showcase_Save", bm, new { TourPlanDetailId = line, ProductId = products[0], COAName = "coa.pdf", VideoId = "v1", VideoStartTime = "00:00:05", VideoEndTime = "00:01:00", ImageName = "p.jpg" }, "visit");
            Assert.Equal("success", (string)shown["Status"]);
            // The showcase row keeps the video id sent with it.
            Assert.Equal("v1", (string)service.Sql("SELECT VideoId FROM VisitProductShowcase WHERE TourPlanDetailId = @p0 AND ProductId = @p1", line, products[0]));

            foreach (long product in products)
                Assert.Equal("success", (string)service.Call("Visit_Detail_Product_Wishlist_Save", bm, new { TourPlanDetailId = line, ProductId = product, BusinessPartnerId = bp }, "visit")["Status"]);
            // Each call reads the wishlist again, so the second read reflects the delete.
            Func<JToken> wishlist = () => service.Call("Visit_Detail_Product_Wishlist_Get_By_BusinessPartnerId", bm, new { BusinessPartnerId = bp }, "visit");
            // Sorted before comparing, since the test does not rely on the list order.
            Assert.Equal(new[] { "Cal D3", "Zinc+" }, wishlist()["responseData"].Select(p => (string)p["ProductName"]).OrderBy(p => p));
            // The delete is keyed by product and partner, with no line id.
            Assert.Equal("success", (string)service.Call("Visit_Detail_Product_Wishlist_Delete", bm, new { ProductId = products[0], BusinessPartnerId = bp }, "visit")["Status"]);
            Assert.Equal(products[1], (long)wishlist()["responseData"].Single()["ProductId"]);
        }

        [Fact]
        public void A_missing_field_gets_the_operations_error()
        {
            JObject bm = Employee("BM");
            // Sends the fields with the signed-in BM to the named service and returns StatusMsg;
            // each request leaves out the field its message names.
            Func<string, string, object, string> error = (svc, op, fields) => (string)service.Call(op, bm, fields, svc)["StatusMsg"];
            Assert.Equal("TravelMode Missing", error("Service1", "Visit_Save", new { VisitId = 0, TourPlanId = 1, VehicleRegistrationNo = "", VisitDate = "01/01/2024", TravelledWithSenior = "false" }));
            // A field missing inside a VisitDetails entry is reported as well; OtherRemark is the
            // one named, though other entry fields are absent too.
            Assert.Equal("OtherRemark Missing", error("Service1", "VisitDetail_Save", new { VisitId = 1, VisitDetails = new[] { new { BMMeetingOptionsId = "1", TourPlanDetailId = "1" } } }));
            Assert.Equal("TourStatus Missing", error("Service1", "VisitDetail_Save_4_APP", new { TourPlanDetailId = 1 }));
            Assert.Equal("TrackMode Missing", error("Service1", "VisitDetail_Save_4_APP_v2", new { TourPlanDetailId = 1, TourStatus = 1, BMMeetingOptionId = "", OtherRemark = "", PEmployeeId = "", IsBatteryStatus = "1" }));
            // This call form sends only the id and session, with no DeviceID, and reads the answer
            // at element [0].
            Assert.Equal("DeviceID Missing", (string)service.Call("Service1", "Visit_Get_By_EmployeeId", new { EmployeeId = bm.Id(), SessionID = (string)bm["SessionID"] })[0]["StatusMsg"]);
            Assert.Equal("PEmployeeId Missing", error("Service1", "Visit_Tour_Save_Join_FieldWork", new { TourPlanDetailId = 1 }));
            Assert.Equal("DeviceID Missing", (string)service.Call("Service1", "Employee_Travel_With_Parent", new { EmployeeId = bm.Id(), SessionID = (string)bm["SessionID"] })[0]["StatusMsg"]);
            Assert.Equal("ParentEmployeeId Missing", error("Service1", "BM_Scan_For_JointFieldWork", new { TourPlanDetailId = 1 }));
            Assert.Equal("TourPlanDate Missing", error("Service1", "Get_Visit_Information_By_Parent", new { }));
            // The "visit" service operations answer missing fields with the same "Missing" message
            // form.
            Assert.Equal("PhotoType Missing", error("visit", "Visit_Detail_POB_Photos_Save", new { TourPlanDetailId = 1, RetailerPhoto = "", RetailerPhotoName = "x" }));
            Assert.Equal("ImageName Missing", error("visit", "Visit_Detail_Product_Showcase_Save", new { TourPlanDetailId = 1, ProductId = 1, COAName = "", VideoId = "", VideoStartTime = "", VideoEndTime = "" }));
            Assert.Equal("BusinessPartnerId Missing", error("visit", "Visit_Detail_Product_Wishlist_Save", new { TourPlanDetailId = 1, ProductId = 1 }));
            Assert.Equal("BusinessPartnerId Missing", error("visit", "Visit_Detail_Product_Wishlist_Get_By_BusinessPartnerId", new { }));
            Assert.Equal("ProductId Missing", error("visit", "Visit_Detail_Product_Wishlist_Delete", new { BusinessPartnerId = 1 }));
            Assert.Equal("VisitMeetingPersonName Missing", error("visit", "Visit_Detail_Meeting_With_Save", new { TourPlanDetailId = 1, IsMeetingWithOwner = "true" }));
        }
    }
}
