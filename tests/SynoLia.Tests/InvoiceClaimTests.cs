/*
 * Tests two invoice-claim operations of the service through the shared ServiceFixture.
 * Claimed_Order writes an order, its claim and its images straight into the database and returns
 * the new ids packed as "orderId|imageIds". The fact splits those ids to build approval requests.
 * It lists the claims as the RM, approves one and rejects the other, checks the dates and the BM's
 * order history, then approves as the ZM and asks for a BM without claims. The theory sends
 * hand-written JSON that lacks one field and checks the error message.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Invoice claims of orders, listed for and approved or rejected by the RM and the ZM.</summary>
    [Collection("service")]
    public class InvoiceClaimTests
    {
        /// <summary>
        /// Shared by every test class in the "service" collection, so the tests see the same
        /// database and must tell their own rows apart by the seed's tag.
        /// </summary>
        readonly ServiceFixture service;

        public InvoiceClaimTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>An order of the BM with a claim of its invoice and the images; gives "orderId|imageIds".</summary>
        string Claimed_Order(OrderSeed s, string suffix, long divisionId, params string[] images)
        {
            // The order belongs to the seed's retailer and BM with the first stockist, and its
            // number is the tag plus the suffix. That makes orders "A" and "B" recognisable in the
            // listings.
            long order = service.Insert("INSERT INTO Orders (OrderNo, BusinessPartnerId, EmployeeId, StockistId, TotalAmount, OrderViaEmployee) " +
                "VALUES (@p0, @p1, @p2, @p3, 500, 1)", s.Tag + suffix, s.Bp, s.Bm, s.Stockist1);
            // CURDATE puts the claim in the current month, which is what the listing asks for
            // through s.Now. The division id lets the listing show the division name.
            long claim = service.Insert("INSERT INTO OrderInvoiceClaim (OrderId, InvoiceNo, InvoiceDate, InvoiceValue, KoyeInvoiceValue, DivisionId) " +
                "VALUES (@p0, @p1, CURDATE(), 480.5, 450, @p2)", order, "INV" + suffix, divisionId);
            // Each image insert returns its id, and the ids are joined with commas: ids 7 and 8
            // give "7,8". With no images the part after "|" is empty.
            string ids = string.Join(",", images.Select(image => service.Insert(
                "INSERT INTO OrderInvoiceImage (OrderInvoiceClaimId, InvoiceImage) VALUES (@p0, @p1)", claim, image)));
            // The caller splits on "|": index 0 is the order id and index 1 is the comma list of
            // image ids.
            return order + "|" + ids;
        }

        [Fact]
        public void The_RM_and_the_ZM_list_the_claims_of_a_BM_and_approve_or_reject_them()
        {
            OrderSeed s = new OrderSeed(service);
            long division = service.Insert("INSERT INTO ProductDivision (Product_DivisionName) VALUES (@p0)", "Division " + s.Tag);
            // Order A gets two images and B gets one, so the test can check how several images are
            // reported.
            string[] first = Claimed_Order(s, "A", division, "a1.jpg", "a2.jpg").Split('|'), second = Claimed_Order(s, "B", division, "b1.jpg").Split('|');
            // The request is reused before and after the approvals. Month and year come from the
            // database clock so the CURDATE claims fall inside the period.
            var list = new { EmployeeId = s.Rm, BMEmployeeId = s.Bm, SessionID = s.RmSession, DeviceID = "D1", ByMonth = s.Now.Month, ByYear = s.Now.Year, ParentType = "RM" };

            JToken claims = service.Call("Order_Invoice_Claim_Get_4_RMZM", list)["Order"];
            Assert.Equal(new[] { s.Tag + "A", s.Tag + "B" }, claims.Select(c => (string)c["OrderNo"]));
            // The listing reports all image ids of a claim as one comma-joined string, equal to
            // what Claimed_Order built, such as "7,8".
            Assert.Equal(first[1], (string)claims[0]["OrderInvoiceImageId"]);
            // The image names are joined in the same way and in insertion order.
            Assert.Equal("a1.jpg,a2.jpg", (string)claims[0]["InvoiceImage"]);
            Assert.Equal("INVA", (string)claims[0]["InvoiceNo"]);
            Assert.Equal(480.5m, (decimal)claims[0]["InvoiceValue"]);
            Assert.Equal("Division " + s.Tag, (string)claims[0]["Product_DivisionName"]);
            // An undecided claim shows an empty string, not a missing value.
            Assert.Equal("", (string)claims[0]["ClaimApproveByRM"]);

            // One batch decides both orders: IsApproved "1" approves A and "2" rejects B. Each
            // entry carries the image ids as the listing gave them.
            JToken done = service.Call("Order_Invoice_Claim_Approval_Update_By_RMZM", new
            {
                EmployeeId = s.Rm, SessionID = s.RmSession, DeviceID = "D1", ParentType = "RM",
                OrderDetails = new[] { new { OrderId = first[0], IsApproved = "1", OrderInvoiceImageId = first[1] }, new { OrderId = second[0], IsApproved = "2", OrderInvoiceImageId = second[1] } }
            });
            Assert.Equal("Invoice Claim successfully processed.", (string)done["StatusMsg"]);
            claims = service.Call("Order_Invoice_Claim_Get_4_RMZM", list)["Order"];
            // The expected day comes from the database clock shifted by 330 minutes, not from the
            // test machine. For example, 20:00 UTC plus 330 minutes is 01:30, so the date already
            // reads as the next day.
            string today = Convert.ToDateTime(service.Sql("SELECT UTC_TIMESTAMP() + INTERVAL 330 MINUTE")).ToString("dd/MM/yyyy");
            // Only the approve date of A and the reject date of B are set; the other column of
            // each stays empty.
            Assert.Equal(new[] { today, "" }, claims.Select(c => (string)c["ClaimApproveByRM"]));
            Assert.Equal(new[] { "", today }, claims.Select(c => (string)c["ClaimRejectByRM"]));

            JToken orders = service.Call("Order_History_By_BusinessPartnerId", new { EmployeeId = s.Bm, BusinessPartnerId = s.Bp, SessionID = s.BmSession, DeviceID = "D1", ByMonth = s.Now.Month, ByYear = s.Now.Year })["Order"];
            // The history lists B before A: B, the rejected one, shows "Reject" and A shows
            // "Success".
            Assert.Equal(new[] { "Reject", "Success" }, orders.Select(o => (string)o["InvoiceStatus"]));

            // The ZM approves only A, so B stays without a ZM date.
            service.Call("Order_Invoice_Claim_Approval_Update_By_RMZM", new
            {
                EmployeeId = s.Zm, SessionID = s.ZmSession, DeviceID = "D1", ParentType = "ZM",
                OrderDetails = new[] { new { OrderId = first[0], IsApproved = "1", OrderInvoiceImageId = first[1] } }
            });
            JToken zm = service.Call("Order_Invoice_Claim_Get_4_RMZM", new { EmployeeId = s.Zm, BMEmployeeId = s.Bm, SessionID = s.ZmSession, DeviceID = "D1", ByMonth = s.Now.Month, ByYear = s.Now.Year, ParentType = "ZM" })["Order"];
            Assert.Equal(new[] { today, "" }, zm.Select(c => (string)c["ClaimApproveByZM"]));
            // The ZM's approval does not clear the RM's approval date on the same claim.
            Assert.Equal(today, (string)zm[0]["ClaimApproveByRM"]);

            // The RM's own id as BMEmployeeId matches no claimed orders, which gives the
            // empty-list message.
            JToken none = service.Call("Order_Invoice_Claim_Get_4_RMZM", new { EmployeeId = s.Rm, BMEmployeeId = s.Rm, SessionID = s.RmSession, DeviceID = "D1", ByMonth = s.Now.Month, ByYear = s.Now.Year, ParentType = "RM" });
            Assert.Equal("No Records Found.", (string)none["StatusMsg"]);
        }

        [Theory]
        [InlineData("Order_Invoice_Claim_Get_4_RMZM", "{'EmployeeId':'1','BMEmployeeId':'2','SessionID':'s','DeviceID':'D1','ByMonth':'1','ByYear':'2024'}", "ParentType Missing")]
        [InlineData("Order_Invoice_Claim_Get_4_RMZM", "{'EmployeeId':'1','SessionID':'s','DeviceID':'D1','ByMonth':'1','ByYear':'2024','ParentType':'RM'}", "BMEmployeeId Missing")]
        [InlineData("Order_Invoice_Claim_Approval_Update_By_RMZM", "{'EmployeeId':'1','SessionID':'s','DeviceID':'D1','OrderDetails':[{'OrderId':'1','IsApproved':'1','OrderInvoiceImageId':'1'}]}", "ParentType Missing")]
        [InlineData("Order_Invoice_Claim_Approval_Update_By_RMZM", "{'EmployeeId':'1','SessionID':'s','DeviceID':'D1','ParentType':'RM','OrderDetails':[{'OrderId':'1','OrderInvoiceImageId':'1'}]}", "IsApproved Missing in Order Details")]
        public void A_missing_field_gets_the_operations_error(string operation, string request, string error)
        {
            // The single quotes keep the InlineData readable. After replacing them the raw JSON is
            // sent as is, so the tested field is simply absent from the request.
            JToken answer = service.Call(operation, request.Replace('\'', '"'));
            Assert.Equal("error", (string)answer["Status"]);
            Assert.Equal(error, (string)answer["StatusMsg"]);
        }
    }
}
