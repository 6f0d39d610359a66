/*
 * Drives the retailer catalogue operations of retailerapp and Service1 against rows the tests
 * insert themselves. Retail.Product writes a product row with fixed pack and prices, and with a
 * 10+1 scheme when asked. The browse test seeds a category with two subcategories, a division, two
 * brands and two products. It signs a retailer in and checks the category, subcategory, brand,
 * division and filter lists, then the product list with its images, COA link, prices and scheme.
 * The error test sends requests that leave a field out and checks the message each operation
 * returns.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The products that the tests of the retailer catalogue, schemes, wishlist and dashboard share.</summary>
    static class Retail
    {
        /// <summary>An active product with the prices, and its own scheme (buy 10 get 1) running for a month when offered.</summary>
        public static long Product(ServiceFixture service, string name, long categoryId, long subCategoryId, long brandId, long divisionId, string tag = null, bool offer = false)
        {
            // ProductCode is set to the name as well, since @p0 is used twice, and Pack, MRP 120
            // and PTR 100 are fixed. The @p6 flag sets every scheme column at once. With offer
            // true the row gets SchemeName '10+1', Quantity 10, FreeQuantity 1 and a ValidDate 30
            // days after the database's current date. With false it gets NULL, 0, 0 and NULL. The
            // id from Insert is what callers use as the ProductId.
            return service.Insert("INSERT INTO ProductMaster (ProductName, ProductCode, CategoryId, SubCategoryId, BrandId, DivisionId, Pack, MRP, PTR, ProductTag, SchemeName, Quantity, FreeQuantity, ValidDate) " +
                "VALUES (@p0, @p0, @p1, @p2, @p3, @p4, '10x10', 120, 100, @p5, IF(@p6, '10+1', NULL), IF(@p6, 10, 0), IF(@p6, 1, 0), IF(@p6, CURDATE() + INTERVAL 30 DAY, NULL))",
                name, categoryId, subCategoryId, brandId, divisionId, tag, offer);
        }
    }

    /// <summary>The retailer browses categories, subcategories, brands, divisions and products, and filters them.</summary>
    [Collection("service")]
    public class RetailerCatalogueTests
    {
        readonly ServiceFixture service;

        /// <summary>
        /// The ServiceFixture comes in through the constructor, and every call in these tests goes
        /// through it.
        /// </summary>
        public RetailerCatalogueTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void A_retailer_browses_the_catalogue_down_to_products_with_images_COA_and_prices()
        {
            // Every name below starts with the code c, so the assertions can pick this test's rows
            // out of lists that also hold other data.
            string c = ServiceFixture.New_Code("C");
            long category = service.Insert("INSERT INTO ProductCategory (CategoryName) VALUES (@p0)", c);
            long pain = service.Insert("INSERT INTO ProductSubcategory (CategoryId, SubCategoryName) VALUES (@p0, @p1)", category, c + " Pain");
            long fever = service.Insert("INSERT INTO ProductSubcategory (CategoryId, SubCategoryName) VALUES (@p0, @p1)", category, c + " Fever");
            long division = service.Insert("INSERT INTO ProductDivision (Product_DivisionName) VALUES (@p0)", c + " Cardio");
            long brandA = service.Insert("INSERT INTO ProductBrand (BrandName, CategoryId, SubCategoryId) VALUES (@p0, @p1, @p2)", c + " A", category, pain);
            long brandB = service.Insert("INSERT INTO ProductBrand (BrandName, CategoryId, SubCategoryId) VALUES (@p0, @p1, @p2)", c + " B", category, fever);
            // Only Paracip gets the tag and the offer. It alone should come back for the tag
            // filter and carry the 10+1 scheme.
            long p1 = Retail.Product(service, c + " Paracip", category, pain, brandA, division, c + " Tag", offer: true);
            long p2 = Retail.Product(service, c + " Feverex", category, fever, brandB, division);
            // Two images and one COA file are attached to Paracip. They show later as an Images
            // count of 2 and a COA link.
            service.Sql("INSERT INTO ProductImage (ProductId, ProductImageName) VALUES (@p0, 'a.jpg'), (@p0, 'b.jpg'); INSERT INTO ProductCOA (ProductId, COAFileName) VALUES (@p0, 'a.pdf')", p1);
            // Each call below sends bp, with the operation's own fields added through With.
            JObject bp = service.Sign_In_Retailer();

            // The shared operations must give the same answers in both services.
            foreach (string app in new[] { "retailerapp", "Service1" })
            {
                Assert.Contains(c, service.Call(app, "BP_Master_Category", bp)[0]["responseData"].Names("CategoryName"));
                // The expected order puts Fever before Pain, the reverse of the insert order, so
                // this assert depends on the order the operation returns.
                Assert.Equal(new[] { c + " Fever", c + " Pain" }, service.Call(app, "BP_Master_SubCategory_By_categoryId", bp.With(new { CategoryId = category }))[0]["responseData"].Names("subCategoryName"));
                JToken filter = service.Call(app, "BP_Product_Category_SubCategory_Brand_Filter", bp)[0]["responseData"];
                Assert.Subset(filter.Names("SearchField").ToHashSet(), new[] { c, c + " Pain", c + " A", c + " Paracip" }.ToHashSet());
                // Tag entries, marked with IsTag "True", are checked in retailerapp only.
                if (app == "retailerapp") Assert.Contains(filter, item => (string)item["SearchField"] == c + " Tag" && (string)item["IsTag"] == "True");
            }
            Assert.Contains(c + " Cardio", service.Call("retailerapp", "getProductDivision", bp)[0]["responseData"].Names("Product_DivisionName"));
            // Brands are filtered by division in retailerapp but by category and subcategory in
            // Service1. So the division gives both brands, while the Pain subcategory gives only
            // A.
            Assert.Equal(new[] { c + " A", c + " B" }, service.Call("retailerapp", "BP_Master_Brand", bp.With(new { DivisionId = division }))[0]["responseData"].Names("BrandName"));
            Assert.Equal(new[] { c + " A" }, service.Call("Service1", "BP_Master_Brand", bp.With(new { CategoryId = category, SubCategoryId = pain }))[0]["responseData"].Names("BrandName"));
            Assert.Equal(new[] { c + " Paracip" }, service.Call("retailerapp", "ProductDetailGetByBrand", bp.With(new { BrandId = brandA }))[0]["responseData"].Names("ProductName"));
            Assert.Equal("10x10", (string)service.Call("Service1", "BP_Master_ProductDetail_By_ProductId", bp.With(new { ProductId = p2 }))[0]["responseData"][0]["Pack"]);

            // Empty strings leave a filter unset. This request asks for the whole category, so
            // both products come back.
            var all = new { SearchKeyword = "", CategoryId = category, SubCategoryId = "", BrandId = "", DivisionId = "", ProductId = "", TagName = "" };
            JToken products = service.Call("retailerapp", "BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id", bp.With(all))[0]["responseData"];
            Assert.Equal(new[] { c + " Feverex", c + " Paracip" }, products.Names("ProductName"));
            // Index 1 is Paracip, given the order asserted just above.
            JToken paracip = products[1];
            Assert.Equal(2, paracip["Images"].Count());
            Assert.EndsWith("admin/media/coa/a.pdf", (string)paracip["COA"][0]);
            Assert.Equal(120.0, (double)paracip["MRP"]);
            Assert.Equal(100.0, (double)paracip["PTR"]);
            Assert.Equal("10+1", (string)paracip["SchemeName"]);
            // ValidDate comes back as MM/dd/yyyy and matches the 30 days that Retail.Product adds
            // for an offer.
            Assert.Equal(DateTime.Today.AddDays(30).ToString("MM/dd/yyyy"), (string)paracip["ValidDate"]);
            JToken tagged = service.Call("retailerapp", "BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id", bp.With(new { SearchKeyword = "", CategoryId = "", SubCategoryId = "", BrandId = "", DivisionId = "", ProductId = "", TagName = c + " Tag" }))[0]["responseData"];
            Assert.Equal(new[] { c + " Paracip" }, tagged.Names("ProductName"));
            // The Service1 request carries only four filters. The partial keyword c + " Fev"
            // matches Feverex and not Paracip.
            JToken searched = service.Call("Service1", "BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id", bp.With(new { SearchKeyword = c + " Fev", CategoryId = "", SubCategoryId = "", BrandId = "" }))[0]["responseData"];
            Assert.Equal(new[] { c + " Feverex" }, searched.Names("ProductName"));
        }

        [Fact]
        public void A_missing_field_gets_the_operations_error()
        {
            // A made-up partner and session. The expected messages show that each missing field is
            // reported before the session is looked at.
            JObject bp = new JObject { ["BusinessPartnerId"] = "1", ["SessionID"] = "x", ["DeviceID"] = "D1" };
            Assert.Equal("DivisionId Missing", (string)service.Call("retailerapp", "BP_Master_Brand", bp)[0]["StatusMsg"]);
            // With CategoryId sent, even as an empty string, the message names SubCategoryId
            // instead.
            Assert.Equal("SubCategoryId Missing", (string)service.Call("Service1", "BP_Master_Brand", bp.With(new { CategoryId = "" }))[0]["StatusMsg"]);
            Assert.Equal("Amount Missing", (string)service.Call("retailerapp", "BP_Scheme_Get_Details_By_Value", bp)[0]["StatusMsg"]);
            Assert.Equal("ProductId Missing", (string)service.Call("retailerapp", "Product_Wishlist_Delete", bp)[0]["StatusMsg"]);
            // iYear is given, so the message names only the month.
            Assert.Equal("Month Missing", (string)service.Call("retailerapp", "Get_BP_Statictics", bp.With(new { iYear = 2026 }))[0]["StatusMsg"]);
            // This request signs in as an employee, with EmployeeId in place of BusinessPartnerId.
            // It gives the Amount but no ProductId.
            Assert.Equal("ProductId Missing", (string)service.Call("Service1", "Special_Scheme_Get_Details_By_Value", new { EmployeeId = "1", SessionID = "x", DeviceID = "D1", Amount = 1 })[0]["StatusMsg"]);
        }
    }
}
