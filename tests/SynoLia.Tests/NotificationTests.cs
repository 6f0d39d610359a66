/*
 * Tests notifications, pop-up messages and feedback. Notifications are created by calling a stored
 * procedure, then read and marked by the BM. The pop-up is inserted directly and checked through
 * the login answer. Feedback is saved with a base64 image, then checked both in the database and
 * on disk. The second fact covers the empty list and the errors for missing fields.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Notifications, pop-up messages and feedback.</summary>
    [Collection("service")]
    public class NotificationTests
    {
        readonly ServiceFixture service;

        public NotificationTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Calls the sign-in operation straight through "Service1" and takes the first element of
        /// the answer array. The tests use it only to read PopMessageDetails.
        /// </summary>
        JToken Login(string code) => service.Call("Service1", "Validate_Employee_Login", new { EmpCode = code, Password = ServiceFixture.Password, DeviceID = "D1" })[0];

        /// <summary>The name that Add_Employee gives.</summary>
        static string Name(JObject employee) => "Name" + employee.Code() + " Test";

        [Fact]
        public void An_employee_reads_and_marks_notifications_and_pop_ups_and_sends_feedback()
        {
            JObject rm = service.Sign_In_Employee("RM"), bm = service.Sign_In_Employee("BM", rm.Id());
            // The RM is the sender and the BM the receiver, as the names checked at 238 show.
            service.Sql("CALL Notification_Details_Save(0, @p0, 'Plan approved', 'approved your plan', @p1)", rm.Id(), bm.Id());
            service.Sql("CALL Notification_Details_Save(0, @p0, 'Joint visit', 'joins your visit', @p1)", rm.Id(), bm.Id());

            JToken list = service.Call("Get_Notification_Details", bm);
            Assert.Equal("success", (string)list["Status"]);
            JToken[] notes = list["responseData"].ToArray();
            // The newest notification comes first: "Joint visit" was saved second.
            Assert.Equal(new[] { "Joint visit", "Plan approved" }, notes.Select(n => (string)n["MessageText"]));
            // EventName joins the sender's name and the event text with a space.
            Assert.Equal(Name(rm) + " joins your visit", (string)notes[0]["EventName"]);
            // Three fields are joined into one string so a single assertion checks them. A new
            // notification has Status "False".
            Assert.Equal(Name(rm) + "|" + Name(bm) + "|False", notes[0]["SenderEmployeeName"] + "|" + notes[0]["ReceiverEmployeeName"] + "|" + notes[0]["Status"]);
            // Compares against the test machine's date, so the service must be on the same day.
            Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), (string)notes[0]["CreatedDateTime"]);

            // Marks the older notification (index 1). The list order stays the same, so only the
            // second entry turns "True".
            JToken marked = service.Call("Notification_Status_Update", bm, new { NotificationDetails = new[] { new { MessageId = (string)notes[1]["MessageId"], Status = "true" } } });
            Assert.Equal("Notification Status Updated Successfully.", (string)marked["StatusMsg"]);
            Assert.Equal(new[] { "False", "True" }, service.Call("Get_Notification_Details", bm)["responseData"].Select(n => (string)n["Status"]));

            // A pop-up message shows at sign-in until the employee marks it (Status true).
            long message = service.Insert("INSERT INTO PopUpMessage (Description) VALUES ('Note pop-up')");
            // The pop-up row is shared by all employees. The finally block sets its Status to 0
            // even when an assertion fails, so later sign-ins stop showing it.
            try
            {
                Assert.Contains(message.ToString(), Login(bm.Code())["PopMessageDetails"].Select(m => (string)m["MessageId"]));
                var unmarked = new { Popups = new[] { new { MessageId = message.ToString(), Status = false } } };
                // Sending Status false is accepted but leaves the message showing at the next
                // sign-in.
                Assert.Equal("success", (string)service.Call("Employee_Pop_Message_Status", bm, unmarked)["Status"]);
                Assert.Contains(message.ToString(), Login(bm.Code())["PopMessageDetails"].Select(m => (string)m["MessageId"]));
                var seen = new { Popups = new[] { new { MessageId = message.ToString(), Status = true } } };
                Assert.Equal("success", (string)service.Call("Employee_Pop_Message_Status", bm, seen)["Status"]);
                Assert.DoesNotContain(message.ToString(), Login(bm.Code())["PopMessageDetails"].Select(m => (string)m["MessageId"]));
                // Marking is per employee: the RM, who marked nothing, still gets the message.
                Assert.Contains(message.ToString(), Login(rm.Code())["PopMessageDetails"].Select(m => (string)m["MessageId"]));
            }
            finally
            {
                service.Sql("UPDATE PopUpMessage SET Status = 0 WHERE MessageId = @p0", message);
            }

            // Arbitrary bytes that must come back unchanged from the saved file.
            byte[] image = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
            JToken feedback = service.Call("FeedBack_Details_Save", bm, new { Subject = "App", Description = "Works well", FeedBackImage = Convert.ToBase64String(image) });
            Assert.Equal("Feedback successfully submitted", (string)feedback["StatusMsg"]);
            string saved = (string)service.Sql("SELECT CONCAT(Subject, '|', Description, '|', ImageName) FROM FeedBackDetails WHERE EmployeeId = @p0", bm.Id());
            Assert.StartsWith("App|Works well|http://127.0.0.1:8090/feedback-image/", saved);
            // The saved file name is the part after the last '/' of ImageName. The file is read
            // from src/feedback-image under the fixture's Root and compared byte for byte.
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(ServiceFixture.Root, "src/feedback-image", saved.Substring(saved.LastIndexOf('/') + 1))));
            Assert.Equal("success", (string)service.Call("FeedBack_Details_Save", rm, new { Subject = "App", Description = "No image", FeedBackImage = "" })["Status"]);
            // CONCAT returns NULL if any argument is NULL. Getting "App|No image|" back therefore
            // shows that an empty image is stored as an empty ImageName.
            Assert.Equal("App|No image|", (string)service.Sql("SELECT CONCAT(Subject, '|', Description, '|', ImageName) FROM FeedBackDetails WHERE EmployeeId = @p0", rm.Id()));
        }

        [Fact]
        public void A_missing_field_or_no_notification_gets_the_operations_error()
        {
            JObject bm = service.Sign_In_Employee("BM");
            // A freshly signed-in BM has no notifications.
            Assert.Equal("No Records Found.", (string)service.Call("Get_Notification_Details", bm)["StatusMsg"]);
            // Calls through "Service1" without DeviceID, so the answer is an array and its first
            // element holds the message.
            Assert.Equal("DeviceID Missing", (string)service.Call("Service1", "Get_Notification_Details", new { EmployeeId = bm.Id(), SessionID = (string)bm["SessionID"] })[0]["StatusMsg"]);
            Assert.Equal("Status Missing", (string)service.Call("Notification_Status_Update", bm, new { NotificationDetails = new[] { new { MessageId = "1" } } })["StatusMsg"]);
            Assert.Equal("MessageId Missing", (string)service.Call("Employee_Pop_Message_Status", bm, new { Popups = new[] { new { Status = true } } })["StatusMsg"]);
            // The call uses SessionId with a lowercase d and omits FeedBackImage, which is the
            // field the error names.
            Assert.Equal("FeedBackImage Missing", (string)service.Call("Service1", "FeedBack_Details_Save", new { EmployeeId = bm.Id(), SessionId = (string)bm["SessionID"], Subject = "S", Description = "D" })[0]["StatusMsg"]);
        }
    }
}
