/*
 * Checks the retailer order flow in retailerapp and Service1 with an OrderSeed, which supplies the
 * partner, session, stockists, products and gift that every request refers to. The Call helper
 * adds the seed's partner id, session and a fixed device id to each request. The main test places
 * one order through each service. It then reads back the order mail, the voucher row, the order
 * list and the order lines. The claim test moves an invoice claim through approval in the database
 * and watches the status both apps report. The theory sends requests that each lack one field.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>A retailer picks a stockist, places orders (order mail) and lists them with their products.</summary>
    [Collection("service")]
    public class RetailerOrderTests
    {
        readonly ServiceFixture service;

        public RetailerOrderTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// In this overload of service.Call the service name goes last, and its answer is indexed
        /// directly without [0].
        /// </summary>
        JToken Call(string serviceName, string operation, OrderSeed s, object fields = null) =>
            service.Call(operation, new { BusinessPartnerId = s.Bp, SessionID = s.BpSession, DeviceID = "D1" }, fields, serviceName);

        [Fact]
        public void A_retailer_picks_a_stockist_orders_and_lists_the_orders_and_their_products()
        {
            OrderSeed s = new OrderSeed(service);
            // Both stockists of this seed must be listed, A before B, by either service.
            foreach (string app in new[] { "retailerapp", "Service1" })
                Assert.Equal(new[] { "Stockist A " + s.Tag, "Stockist B " + s.Tag }, Call(app, "BP_Stockist_Get", s)["responseData"].Select(x => (string)x["StockistName"]));

            // Product1 is ordered with its scheme and Product2 without it. SchemeDetails opts in
            // to the gift as a voucher. TotalAmount is sent as "0", and the stored total is
            // checked further down.
            long viaApp = s.Order_Id(Call("retailerapp", "BP_Order_Placed_Via_APP", s, new
            {
                StockistId = s.Stockist1, TotalAmount = "0", Remark = "shop",
                ProductDetails = new[] { new { ProductId = s.Product1, Qty = 20, SchemeFlag = "true" }, new { ProductId = s.Product2, Qty = 1, SchemeFlag = "false" } },
                SchemeDetails = new[] { new { SchemeId = 1, ProductId = s.Gift, SchemeOpted = "true", VoucherId = 1 } }
            }));
            string orderNo = (string)service.Sql("SELECT OrderNo FROM Orders WHERE OrderId = @p0", viaApp);
            // The order mail, to the BM with the retailer in copy.
            Assert.Single(Directory.GetFiles(Path.Combine(ServiceFixture.Root, "run/mail"), "*.eml").Select(File.ReadAllText), m => m.Contains("Order No: " + orderNo + "\r\n") && m.Contains(s.BpEmail));
            // The opted gift is stored as an OrderVouchers row pointing at the gift product.
            Assert.Contains("Gift " + s.Tag, (string)service.Sql("SELECT p.ProductName FROM OrderVouchers v JOIN ProductMaster p ON p.ProductId = v.ProductId WHERE v.OrderId = @p0", viaApp));
            // The second order goes through Service1 to the other stockist, with an empty
            // TotalAmount and no scheme details.
            long viaService = s.Order_Id(Call("Service1", "BP_Order_Placed_Via_APP", s, new
            {
                StockistId = s.Stockist2, TotalAmount = "", Remark = "", ProductDetails = new[] { new { ProductId = s.Product2, Qty = 2, SchemeFlag = "false" } }
            }));

            foreach (string app in new[] { "retailerapp", "Service1" })
            {
                // Orders are filtered by the seed's current month and year.
                JToken orders = Call(app, "BP_Order_Get_Via_APP", s, new { s.Now.Month, s.Now.Year })["Order"];
                // The Service1 order, placed second, is listed first.
                Assert.Equal(new[] { viaService, viaApp }, orders.Select(o => (long)o["OrderId"]));
                // The totals come from the lines, whatever TotalAmount was sent. The second order
                // is 2 × 50.5 = 101, and the first is 2000 + 50.5 = 2050.5.
                Assert.Equal(new[] { 101m, 2050.5m }, orders.Select(o => (decimal)o["TotalAmount"]));
                Assert.Equal("Stockist B " + s.Tag, (string)orders[0]["StockistName"]);
                // Both orders were placed by the retailer, so neither is marked as placed through
                // an employee.
                Assert.False((bool)orders[0]["OrderViaEmployee"]);
            }
            JToken products = Call("retailerapp", "BP_Order_Product_Get_Via_APP", s, new { OrderId = viaApp })["OrderProduct"];
            Assert.Equal(new[] { 20, 1 }, products.Select(p => (int)p["Qty"]));
            // Only the line ordered with SchemeFlag true gets free goods: 2 on its 20 units, and
            // none on the other line.
            Assert.Equal(new[] { 2, 0 }, products.Select(p => (int)p["FreeQuantity"]));
            // Line amounts are quantity times unit price: 20 units make 2000, so Product1 is 100 a
            // unit, and 1 unit of Product2 makes 50.5.
            Assert.Equal(new[] { 2000m, 50.5m }, products.Select(p => (decimal)p["Amount"]));
            Assert.Equal(s.Product2, (long)Call("Service1", "BP_Order_Product_Get_Via_APP", s, new { OrderId = viaService })["OrderProduct"].Single()["ProductId"]);
        }

        [Fact]
        public void The_retailer_sees_a_claim_pending_until_the_RM_and_the_ZM_approve_it()
        {
            OrderSeed s = new OrderSeed(service);
            long order = s.Order_Id(Call("retailerapp", "BP_Order_Placed_Via_APP", s, new
            {
                StockistId = s.Stockist1, TotalAmount = "0", Remark = "", ProductDetails = new[] { new { ProductId = s.Product2, Qty = 1, SchemeFlag = "false" } }
            }));
            // Reads the InvoiceStatus of the first listed order, the one just placed, from both
            // services, so each assert covers both.
            string[] Status() => new[] { "retailerapp", "Service1" }.Select(app => (string)Call(app, "BP_Order_Get_Via_APP", s, new { s.Now.Month, s.Now.Year })["Order"][0]["InvoiceStatus"]).ToArray();
            // A claim row with only the RM approval set is still pending.
            service.Sql("INSERT INTO OrderInvoiceClaim (OrderId, InvoiceNo, ClaimApproveByRM) VALUES (@p0, 'INV1', NOW())", order);
            Assert.Equal(new[] { "Pending", "Pending" }, Status());
            // Adding the ZM approval is what turns the status to Success.
            service.Sql("UPDATE OrderInvoiceClaim SET ClaimApproveByZM = NOW() WHERE OrderId = @p0", order);
            Assert.Equal(new[] { "Success", "Success" }, Status());
        }

        /// <summary>
        /// Each case leaves out exactly one required field. The last case shows that the message
        /// spells SessionId, though the field is sent as SessionID.
        /// </summary>
        [Theory]
        [InlineData("retailerapp", "BP_Stockist_Get", "{'BusinessPartnerId':'1','SessionID':'s'}", "DeviceID Missing")]
        [InlineData("Service1", "BP_Stockist_Get", "{'SessionID':'s','DeviceID':'D1'}", "BusinessPartnerId Missing")]
        [InlineData("retailerapp", "BP_Order_Placed_Via_APP", "{'BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1','TotalAmount':'0','Remark':'','ProductDetails':[{'ProductId':'1'}]}", "StockistId Missing")]
        [InlineData("Service1", "BP_Order_Placed_Via_APP", "{'BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1','StockistId':'1','Remark':'','ProductDetails':[{'ProductId':'1'}]}", "TotalAmount Missing")]
        [InlineData("retailerapp", "BP_Order_Get_Via_APP", "{'BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1','Year':'2024'}", "Month Missing")]
        [InlineData("Service1", "BP_Order_Get_Via_APP", "{'BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1','Month':'1'}", "Year Missing")]
        [InlineData("retailerapp", "BP_Order_Product_Get_Via_APP", "{'BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1'}", "OrderId Missing")]
        [InlineData("Service1", "BP_Order_Product_Get_Via_APP", "{'BusinessPartnerId':'1','DeviceID':'D1','OrderId':'1'}", "SessionId Missing")]
        public void A_missing_field_gets_the_operations_error(string serviceName, string operation, string request, string error)
        {
            // Single quotes in the InlineData strings become the double quotes that JSON needs.
            JToken answer = service.Call(serviceName, operation, request.Replace('\'', '"'))[0];
            Assert.Equal("error", (string)answer["Status"]);
            Assert.Equal(error, (string)answer["StatusMsg"]);
        }
    }
}
