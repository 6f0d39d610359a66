/*
 * OrderSeed builds a fresh set of rows for each test, all named with its Tag. It signs in a ZM, RM
 * and BM chain, then adds products, stockists, a retailer with a login and a tour plan detail, and
 * computes the retailer's session. Order_Id turns the answer of an order operation into the row
 * id, and Products builds the ProductDetails array from id and quantity pairs. The facts place
 * orders through three operations and read them back through the history and product operations.
 * They also check that totals come from the product price at the time of placing, and that refused
 * and incomplete requests give their messages.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>
    /// Rows of the order tests: a BM under an RM and a ZM, three products (the third a
    /// gift), two stockists of the BM's headquarters and a retailer of the BM with a tour plan detail.
    /// </summary>
    class OrderSeed
    {
        const string Welcome = "g+P1f9gARw+oBfQ2UI4TEw=="; // Welcome@123 as CryptorEngine stores it
        readonly ServiceFixture service;
        /// <summary>
        /// Ids of the seeded rows. Gift is only ever sent as a scheme product, never ordered.
        /// </summary>
        public readonly long Zm, Rm, Bm, Bp, Tpd, Product1, Product2, Gift, Stockist1, Stockist2;
        /// <summary>
        /// Every name and code below includes Tag, so lookups by name cannot match another seed's
        /// rows.
        /// </summary>
        public readonly string Tag = ServiceFixture.New_Code("O"), BpEmail, ZmSession, RmSession, BmSession, BpSession;
        /// <summary>
        /// Read from the database clock, so the month and year sent to the history operations match
        /// the server's CURDATE orders.
        /// </summary>
        public readonly DateTime Now;

        public OrderSeed(ServiceFixture service)
        {
            this.service = service;
            // Employees and stockists share this one headquarters.
            long hq = service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES (@p0, 'OT')", Tag);
            // The parent chain is ZM at the top (parent 0), RM under the ZM and BM under the RM.
            Zm = Employee("ZM", 0, hq, out ZmSession);
            Rm = Employee("RM", Zm, hq, out RmSession);
            Bm = Employee("BM", Rm, hq, out BmSession);
            // Product1 has PTR 100, MRP 120 and a free quantity of 1. Product2 has PTR 50.5, which
            // makes the order totals below non-whole.
            Product1 = Product("Shampoo", 100, 120, 1);
            Product2 = Product("Soap", 50.5m, 60, 0);
            Gift = Product("Gift", 20, 30, 0);
            Stockist1 = service.Insert("INSERT INTO StockistMaster (StockistCode, StockistName, HeadQuaterId, ContactNo, Email) VALUES (@p0, @p1, @p2, '9111111111', 'stockist@mail.example')", Tag + "S1", "Stockist A " + Tag, hq);
            Stockist2 = service.Insert("INSERT INTO StockistMaster (StockistCode, StockistName, HeadQuaterId) VALUES (@p0, @p1, @p2)", Tag + "S2", "Stockist B " + Tag, hq);
            BpEmail = Tag.ToLower() + "@shop.example";
            long type = service.Insert("INSERT INTO CustomerTypeMaster (CustomerTypeName) VALUES (@p0)", "Chemist " + Tag);
            long area = service.Insert("INSERT INTO CityAreaMaster (CityId, CityAreaName) VALUES (0, @p0)", "Area " + Tag);
            // The retailer is approved, belongs to the BM and sits in the seeded area. Its type
            // and area names appear in the order history.
            Bp = service.Insert("INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId, CityAreaId, Phone1, EmailId, IsApproved) " +
                "VALUES (@p0, 'Ret', 'Ailer', @p1, @p2, @p3, @p4, '9333333333', @p5, 1)", Tag, "Shop " + Tag, type, Bm, area, BpEmail);
            // IsFirstTimeLogin is 0, so the login row counts as already used.
            long login = service.Insert("INSERT INTO Login (BusinessPartnerId, Password, IsFirstTimeLogin) VALUES (@p0, @p1, 0)", Bp, Welcome);
            // The session that the retailer's sign-in hands out: Helper.Generate_N_Validate_Session(id, loginId).
            using (SHA256 sha = SHA256.Create())
                BpSession = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Bp + "|" + login)).Select(b => b.ToString("x2")));
            long plan = service.Insert("INSERT INTO TourPlan (EmployeeId, TourPlanName, TourPlanDate) VALUES (@p0, @p1, CURDATE())", Bm, "Plan " + Tag);
            // Tpd links today's plan of the BM to the retailer. Order_Placed_Via_APP takes it as
            // TourPlanDetailId.
            Tpd = service.Insert("INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId) VALUES (@p0, @p1)", plan, Bp);
            Now = Convert.ToDateTime(service.Sql("SELECT NOW()"));
        }

        long Employee(string designation, long parent, long hq, out string session)
        {
            JObject employee = service.Sign_In_Employee(designation, parent, hq);
            session = (string)employee["SessionID"];
            return employee.Id();
        }

        long Product(string name, decimal ptr, decimal mrp, int freeQuantity)
        {
            // The derived prices follow PTR: for Product1, PTR 100 gives PTS 90, NetPTS 88 and
            // NetPrice 95. The PTS value comes back as "90.00" at 439. The code is the first two
            // letters of the name plus the tag.
            return service.Insert("INSERT INTO ProductMaster (ProductName, CategoryId, ProductCode, MRP, PTR, PTS, NetPTS, NetPrice, GST, Quantity, FreeQuantity) " +
                "VALUES (@p0, 0, @p1, @p2, @p3, @p3 - 10, @p3 - 12, @p3 - 5, 18, 10, @p4)", name + " " + Tag, name.Substring(0, 2) + Tag, mrp, ptr, freeQuantity);
        }

        /// <summary>The id of the order whose number the answer of an order placed gives.</summary>
        public long Order_Id(JToken placed)
        {
            Assert.Equal("success", (string)placed["Status"]);
            // The text after "Order No:" is taken verbatim, without trimming, as the order number.
            // A message without the marker throws here, and a space after the colon would make the
            // lookup miss.
            string orderNo = ((string)placed["StatusMsg"]).Split(new[] { "Order No:" }, StringSplitOptions.None)[1];
            return Convert.ToInt64(service.Sql("SELECT OrderId FROM Orders WHERE OrderNo = @p0", orderNo));
        }

        public object Products(params object[] idAndQty)
        {
            // Consecutive arguments form pairs: (a, 3, b, 2) gives [{a, 3}, {b, 2}]. Integer
            // division drops an odd last argument. Every line is sent with SchemeFlag "false".
            return Enumerable.Range(0, idAndQty.Length / 2).Select(i => new { ProductId = idAndQty[2 * i], Qty = idAndQty[2 * i + 1], SchemeFlag = "false" }).ToArray();
        }
    }

    /// <summary>Orders taken by employees, their history and products.</summary>
    [Collection("service")]
    public class OrderTests
    {
        readonly ServiceFixture service;

        public OrderTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void Employees_take_orders_and_read_their_history_and_products()
        {
            OrderSeed s = new OrderSeed(service);
            // A visit order to both stockists, comma-joined, with the Gift sent as an opted scheme
            // product. Phone1 replaces the retailer's phone, as the next line checks.
            long visit = s.Order_Id(service.Call("Order_Placed_Via_APP", new
            {
                EmployeeId = s.Bm, SessionID = s.BmSession, DeviceID = "D1", StockistId = s.Stockist1 + "," + s.Stockist2, TourPlanDetailId = s.Tpd,
                TotalAmount = "0", Remark = "visit", Phone1 = "9444444444", ProductDetails = s.Products(s.Product1, 3, s.Product2, 2),
                SchemeDetails = new[] { new { SchemeId = 1, ProductId = s.Gift, SchemeOpted = "true", VoucherId = 1 } }
            }));
            Assert.Equal("9444444444", service.Sql("SELECT Phone1 FROM BusinessPartnerMaster WHERE BusinessPartnerId = @p0", s.Bp));
            // TotalAmount is left empty here and set to "100" at 387; 396 shows what the stored
            // totals become.
            long direct = s.Order_Id(service.Call("Employee_Direct_Order_Placed_Via_APP_4_BPartner", new
            {
                EmployeeId = s.Bm, BusinessPartnerId = s.Bp, SessionID = s.BmSession, DeviceID = "D1", StockistId = s.Stockist2,
                TotalAmount = "", Remark = "direct", ProductDetails = s.Products(s.Product2, 4)
            }));
            // The RM places the order on behalf of the BM, who is named in BMEmployeeId.
            long byRm = s.Order_Id(service.Call("RM_Employee_Direct_Order_Placed_Via_APP_4_BPartner", new
            {
                EmployeeId = s.Rm, BMEmployeeId = s.Bm, BusinessPartnerId = s.Bp, SessionID = s.RmSession, DeviceID = "D1", StockistId = s.Stockist1,
                TotalAmount = "100", Remark = "by RM", ProductDetails = s.Products(s.Product1, 1)
            }));

            var history = new { EmployeeId = s.Bm, BusinessPartnerId = s.Bp, SessionID = s.BmSession, DeviceID = "D1", ByMonth = s.Now.Month, ByYear = s.Now.Year };
            JToken orders = service.Call("Order_History_By_BusinessPartnerId", history)["Order"];
            // The history lists the newest order first.
            Assert.Equal(new[] { byRm, direct, visit }, orders.Select(o => (long)o["OrderId"]));
            // The totals are computed from the lines, not from the TotalAmount sent. The visit is
            // 3 × 100 + 2 × 50.5 = 401, the direct order 4 × 50.5 = 202, and the RM's order 1 ×
            // 100 = 100.
            Assert.Equal(new[] { 100m, 202m, 401m }, orders.Select(o => (decimal)o["TotalAmount"]));
            JToken visitOrder = orders[2];
            Assert.Equal("Plan " + s.Tag, (string)visitOrder["TourPlanName"]);
            // With two stockists sent, the history shows the first one.
            Assert.Equal("Stockist A " + s.Tag, (string)visitOrder["StockistName"]);
            Assert.Equal("Chemist " + s.Tag, (string)visitOrder["CustomerTypeName"]);
            Assert.Equal("Area " + s.Tag, (string)visitOrder["AreaName"]);
            Assert.Equal("Order Placed", (string)visitOrder["OrderStatusName"]);

            JToken rmHistory = service.Call("RM_BM_Order_History", new { EmployeeId = s.Rm, BMEmployeeId = s.Bm, BusinessPartnerId = s.Bp, SessionID = s.RmSession, DeviceID = "D1", ByMonth = s.Now.Month, ByYear = s.Now.Year });
            // The RM asking for the BM sees the same three orders in the same order.
            Assert.Equal(new[] { byRm, direct, visit }, rmHistory["Order"].Select(o => (long)o["OrderId"]));

            JToken products = service.Call("Order_History_Product_By_OrderId", new { EmployeeId = s.Bm, SessionID = s.BmSession, DeviceID = "D1", OrderId = visit });
            Assert.Equal(new[] { s.Product1, s.Product2 }, products["OrderProduct"].Select(p => (long)p["ProductId"]));
            // The line amounts are quantity times PTR: 3 × 100 = 300 and 2 × 50.5 = 101. The gift
            // appears only under FreeGoods.
            Assert.Equal(new[] { 300m, 101m }, products["OrderProduct"].Select(p => (decimal)p["Amount"]));
            Assert.Equal("Gift " + s.Tag, (string)products["FreeGoods"].Single()["ProductName"]);

            JToken detail = service.Call("Get_Order_Product_Detail_By_OrderId", new { EmployeeId = s.Bm, SessionId = s.BmSession, DeviceID = "D1", OrderId = visit });
            // Quantities come back as strings, in order of the lines.
            Assert.Equal(new[] { "3", "2" }, detail["responseData"].Select(p => (string)p["OrderQuantity"]));
            Assert.Equal(50.5, (double)detail["responseData"][1]["PTR"]);
            Assert.False((bool)detail["PlacedByNetPrice"]);
        }

        [Fact]
        public void The_total_is_the_sum_of_the_products_at_the_prices_the_order_was_placed_at()
        {
            OrderSeed s = new OrderSeed(service);
            // The same request is sent twice. Its third pair, product 0 with quantity 5, adds
            // nothing to the total: 2 × 100 + 1 × 50.5 = 250.5.
            var request = new
            {
                EmployeeId = s.Bm, BusinessPartnerId = s.Bp, SessionID = s.BmSession, DeviceID = "D1", StockistId = s.Stockist1,
                TotalAmount = "1", Remark = "", ProductDetails = s.Products(s.Product1, 2, s.Product2, 1, 0, 5)
            };
            long first = s.Order_Id(service.Call("Employee_Direct_Order_Placed_Via_APP_4_BPartner", request));
            // Changing Product1's prices between the two orders shows which price each order uses.
            service.Sql("UPDATE ProductMaster SET PTR = 80, MRP = 99 WHERE ProductId = @p0", s.Product1);
            long second = s.Order_Id(service.Call("Employee_Direct_Order_Placed_Via_APP_4_BPartner", request));

            Assert.Equal(250.5m, Convert.ToDecimal(service.Sql("SELECT TotalAmount FROM Orders WHERE OrderId = @p0", first)));
            // The second order uses the new PTR: 2 × 80 + 50.5 = 210.5.
            Assert.Equal(210.5m, Convert.ToDecimal(service.Sql("SELECT TotalAmount FROM Orders WHERE OrderId = @p0", second)));
            foreach (long order in new[] { first, second })
                Assert.Equal(service.Sql("SELECT SUM(Amount) FROM OrderProducts WHERE OrderId = @p0", order), service.Sql("SELECT TotalAmount FROM Orders WHERE OrderId = @p0", order));

            // The first order's line keeps PTR 100, MRP 120 and PTS "90.00" after the master
            // change, so the prices are copied onto the order line.
            JToken kept = service.Call("Order_History_Product_By_OrderId", new { EmployeeId = s.Bm, SessionID = s.BmSession, DeviceID = "D1", OrderId = first })["OrderProduct"][0];
            Assert.Equal(100.0, (double)kept["PTR"]);
            Assert.Equal(120m, (decimal)kept["MRP"]);
            Assert.Equal("90.00", (string)kept["PTS"]);
            JToken now = service.Call("Get_Order_Product_Detail_By_OrderId", new { EmployeeId = s.Bm, SessionId = s.BmSession, DeviceID = "D1", OrderId = second })["responseData"][0];
            Assert.Equal(80.0, (double)now["PTR"]);
        }

        [Fact]
        public void An_order_of_a_visit_needs_its_tour_plan_detail_and_a_month_without_orders_has_none()
        {
            OrderSeed s = new OrderSeed(service);
            // TourPlanDetailId 0 matches no tour plan detail, so the order is refused.
            JToken refused = service.Call("Order_Placed_Via_APP", new
            {
                EmployeeId = s.Bm, SessionID = s.BmSession, DeviceID = "D1", StockistId = s.Stockist1, TourPlanDetailId = 0,
                TotalAmount = "0", Remark = "", ProductDetails = s.Products(s.Product1, 1)
            });
            Assert.Equal("Something went wrong. We cannot find Tour Plan Detail Info.", (string)refused["StatusMsg"]);
            // The refused order leaves no row behind for the BM.
            Assert.Equal(0L, service.Sql("SELECT COUNT(*) FROM Orders WHERE EmployeeId = @p0", s.Bm));
            JToken none = service.Call("Order_History_By_BusinessPartnerId", new { EmployeeId = s.Bm, BusinessPartnerId = s.Bp, SessionID = s.BmSession, DeviceID = "D1", ByMonth = s.Now.Month, ByYear = s.Now.Year });
            // The seed placed no orders, so the month's history is empty.
            Assert.Equal("No Records Found.", (string)none["StatusMsg"]);
            // A wrong session gives the session message, whatever OrderId is sent.
            JToken wrong = service.Call("Order_History_Product_By_OrderId", new { EmployeeId = s.Bm, SessionID = "wrong", DeviceID = "D1", OrderId = 1 });
            Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)wrong["StatusMsg"]);
        }

        [Theory]
        [InlineData("Order_Placed_Via_APP", "{'EmployeeId':'1','SessionID':'s','DeviceID':'D1','TourPlanDetailId':'1','TotalAmount':'0','Remark':'','ProductDetails':[{'ProductId':'1'}]}", "StockistId Missing")]
        [InlineData("Employee_Direct_Order_Placed_Via_APP_4_BPartner", "{'EmployeeId':'1','SessionID':'s','DeviceID':'D1','StockistId':'1','TotalAmount':'0','Remark':'','ProductDetails':[{'ProductId':'1'}]}", "BusinessPartnerId Missing")]
        [InlineData("RM_Employee_Direct_Order_Placed_Via_APP_4_BPartner", "{'EmployeeId':'1','BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1','StockistId':'1','TotalAmount':'0','Remark':'','ProductDetails':[{'ProductId':'1'}]}", "BMEmployeeId Missing")]
        [InlineData("Order_History_By_BusinessPartnerId", "{'EmployeeId':'1','BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1','ByYear':'2024'}", "ByMonth Missing")]
        [InlineData("Order_History_Product_By_OrderId", "{'EmployeeId':'1','SessionID':'s','DeviceID':'D1'}", "OrderId Missing")]
        [InlineData("RM_BM_Order_History", "{'EmployeeId':'1','BusinessPartnerId':'1','SessionID':'s','DeviceID':'D1','ByMonth':'1','ByYear':'2024'}", "BMEmployeeId Missing")]
        [InlineData("Get_Order_Product_Detail_By_OrderId", "{'EmployeeId':'1','SessionId':'s'}", "OrderId Missing")]
        public void A_missing_field_gets_the_operations_error(string operation, string request, string error)
        {
            JToken answer = service.Call(operation, request.Replace('\'', '"'));
            Assert.Equal("error", (string)answer["Status"]);
            Assert.Equal(error, (string)answer["StatusMsg"]);
        }
    }
}
