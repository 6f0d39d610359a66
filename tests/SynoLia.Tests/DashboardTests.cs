/*
 * Checks the retailer app's dashboard operations for a signed-in retailer. The test inserts orders
 * with set amounts and dates, puts one product on the wishlist, and also reads the fixed banner
 * list.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The retailer's dashboard figures, banners and monthly order amounts.</summary>
    [Collection("service")]
    public class DashboardTests
    {
        readonly ServiceFixture service;

        public DashboardTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void A_retailer_reads_its_figures_banners_and_monthly_order_amounts()
        {
            JObject bp = service.Sign_In_Retailer();
            long id = (long)bp["BusinessPartnerId"];
            // Orders are inserted straight into the table so that their dates fall in chosen
            // months and years.
            const string order = "INSERT INTO Orders (OrderNo, BusinessPartnerId, TotalAmount, CreatedDateTime) VALUES (@p0, @p1, @p2, @p3)";
            service.Sql(order, ServiceFixture.New_Code("O"), id, 1500.50m, new DateTime(2024, 3, 5));
            service.Sql(order, ServiceFixture.New_Code("O"), id, 499.50m, new DateTime(2024, 3, 28));
            service.Sql(order, ServiceFixture.New_Code("O"), id, 800m, new DateTime(2024, 11, 2));
            service.Sql(order, ServiceFixture.New_Code("O"), id, 300m, new DateTime(2023, 11, 2));
            long product = Retail.Product(service, ServiceFixture.New_Code("D"), 0, 0, 0, 0);
            service.Call("retailerapp", "Product_Wishlist_Save", bp.With(new { ProductId = product }));

            // All four orders count, across both years: 1500.50 + 499.50 + 800 + 300 = 3100.00.
            JToken figures = service.Call("retailerapp", "Dashboard_Statistics", bp)[0]["responseData"][0];
            Assert.Equal("1", (string)figures["WishlistCount"]);
            Assert.Equal("3100.00", (string)figures["OrderAmount"]);
            Assert.Equal("4", (string)figures["OrderCount"]);

            JToken banners = service.Call("retailerapp", "Dashboard_Banner", bp)[0]["responseData"];
            Assert.Equal(8, banners.Count());
            Assert.Equal("banner/banner1.jpg", (string)banners[0]["Banner"]);

            // The months of 2024 come back as twelve rows, with January at index 0. March sums
            // 1500.50 + 499.50 = 2000.00, and November has 800.00 because the 2023 order is left
            // out. A month without orders reads "0", with no decimals.
            JToken months = service.Call("retailerapp", "Get_BP_Statictics", bp.With(new { iYear = 2024, iMonth = 3 }))[0]["responseData"];
            Assert.Equal(12, months.Count());
            Assert.Equal("March", (string)months[2]["MonthName"]);
            Assert.Equal("2000.00", (string)months[2]["OrderAmount"]);
            Assert.Equal("800.00", (string)months[10]["OrderAmount"]);
            Assert.Equal("0", (string)months[0]["OrderAmount"]);
        }
    }
}
