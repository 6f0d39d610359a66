using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Rows and sign-ins that the tests of the retailer catalogue, schemes, wishlist and dashboard share.</summary>
    static class Retail
    {
        const string Welcome = "g+P1f9gARw+oBfQ2UI4TEw=="; // Welcome@123 as the sign-in stores it

        public static long Insert(ServiceFixture service, string sql, params object[] values)
        {
            return Convert.ToInt64(service.Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        /// <summary>A retailer of the customer type, signed in: the fields that each of its calls carries.</summary>
        public static JObject Retailer(ServiceFixture service, long customerTypeId)
        {
            string code = ServiceFixture.New_Code("BP");
            long id = Insert(service, "INSERT INTO BusinessPartnerMaster (Code, FirstName, BusinessName, CustomerTypeId, EmployeeId) VALUES (@p0, 'Ravi', @p0, @p1, 0)", code, customerTypeId);
            service.Sql("INSERT INTO Login (BusinessPartnerId, Password, IsFirstTimeLogin) VALUES (@p0, @p1, 0)", id, Welcome);
            JToken login = service.Call("retailerapp", "Validate_BusinessPartner_Login", new { BPCode = code, Password = "Welcome@123", DeviceID = "D1" })[0];
            return new JObject { ["BusinessPartnerId"] = id.ToString(), ["SessionID"] = (string)login["SessionId"], ["DeviceID"] = "D1" };
        }

        /// <summary>A BM with a headquarters, signed in: the fields that each of its calls carries.</summary>
        public static JObject Employee(ServiceFixture service)
        {
            string code = ServiceFixture.New_Code("BM");
            long id = service.Add_Employee(code, "BM", 0, Insert(service, "INSERT INTO HQMaster (HQName) VALUES (@p0)", code));
            service.Sql("UPDATE Login SET Password = @p1, IsFirstTimeLogin = 0 WHERE EmployeeId = @p0", id, Welcome);
            JToken login = service.Call("Service1", "Validate_Employee_Login", new { EmpCode = code, Password = "Welcome@123", DeviceID = "D1" })[0];
            return new JObject { ["EmployeeId"] = id.ToString(), ["SessionID"] = (string)login["SessionId"], ["DeviceID"] = "D1" };
        }

        /// <summary>The signed-in fields with the operation's own.</summary>
        public static JObject With(this JObject who, object fields)
        {
            JObject request = (JObject)who.DeepClone();
            request.Merge(JObject.FromObject(fields));
            return request;
        }

        /// <summary>An active product with the prices, and its own scheme (buy 10 get 1) running for a month when offered.</summary>
        public static long Product(ServiceFixture service, string name, long categoryId, long subCategoryId, long brandId, long divisionId, string tag = null, bool offer = false)
        {
            return Insert(service, "INSERT INTO ProductMaster (ProductName, ProductCode, CategoryId, SubCategoryId, BrandId, DivisionId, Pack, MRP, PTR, ProductTag, SchemeName, Quantity, FreeQuantity, ValidDate) " +
                "VALUES (@p0, @p0, @p1, @p2, @p3, @p4, '10x10', 120, 100, @p5, IF(@p6, '10+1', NULL), IF(@p6, 10, 0), IF(@p6, 1, 0), IF(@p6, CURDATE() + INTERVAL 30 DAY, NULL))",
                name, categoryId, subCategoryId, brandId, divisionId, tag, offer);
        }

        public static string[] Names(JToken list, string field)
        {
            return list.Select(item => (string)item[field]).ToArray();
        }
    }

    /// <summary>J19: the retailer browses categories, subcategories, brands, divisions and products, and filters them.</summary>
    [Collection("service")]
    public class RetailerCatalogueTests
    {
        readonly ServiceFixture service;

        public RetailerCatalogueTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void A_retailer_browses_the_catalogue_down_to_products_with_images_COA_and_prices()
        {
            string c = ServiceFixture.New_Code("C");
            long category = Retail.Insert(service, "INSERT INTO ProductCategory (CategoryName) VALUES (@p0)", c);
            long pain = Retail.Insert(service, "INSERT INTO ProductSubcategory (CategoryId, SubCategoryName) VALUES (@p0, @p1)", category, c + " Pain");
            long fever = Retail.Insert(service, "INSERT INTO ProductSubcategory (CategoryId, SubCategoryName) VALUES (@p0, @p1)", category, c + " Fever");
            long division = Retail.Insert(service, "INSERT INTO ProductDivision (Product_DivisionName) VALUES (@p0)", c + " Cardio");
            long brandA = Retail.Insert(service, "INSERT INTO ProductBrand (BrandName, CategoryId, SubCategoryId) VALUES (@p0, @p1, @p2)", c + " A", category, pain);
            long brandB = Retail.Insert(service, "INSERT INTO ProductBrand (BrandName, CategoryId, SubCategoryId) VALUES (@p0, @p1, @p2)", c + " B", category, fever);
            long p1 = Retail.Product(service, c + " Paracip", category, pain, brandA, division, c + " Tag", offer: true);
            long p2 = Retail.Product(service, c + " Feverex", category, fever, brandB, division);
            service.Sql("INSERT INTO ProductImage (ProductId, ProductImageName) VALUES (@p0, 'a.jpg'), (@p0, 'b.jpg'); INSERT INTO ProductCOA (ProductId, COAFileName) VALUES (@p0, 'a.pdf')", p1);
            JObject bp = Retail.Retailer(service, 1);

            foreach (string app in new[] { "retailerapp", "Service1" })
            {
                Assert.Contains(c, Retail.Names(service.Call(app, "BP_Master_Category", bp)[0]["responseData"], "CategoryName"));
                Assert.Equal(new[] { c + " Fever", c + " Pain" }, Retail.Names(service.Call(app, "BP_Master_SubCategory_By_categoryId", bp.With(new { CategoryId = category }))[0]["responseData"], "subCategoryName"));
                JToken filter = service.Call(app, "BP_Product_Category_SubCategory_Brand_Filter", bp)[0]["responseData"];
                Assert.Subset(Retail.Names(filter, "SearchField").ToHashSet(), new[] { c, c + " Pain", c + " A", c + " Paracip" }.ToHashSet());
                if (app == "retailerapp") Assert.Contains(filter, item => (string)item["SearchField"] == c + " Tag" && (string)item["IsTag"] == "True");
            }
            Assert.Contains(c + " Cardio", Retail.Names(service.Call("retailerapp", "getProductDivision", bp)[0]["responseData"], "Product_DivisionName"));
            Assert.Equal(new[] { c + " A", c + " B" }, Retail.Names(service.Call("retailerapp", "BP_Master_Brand", bp.With(new { DivisionId = division }))[0]["responseData"], "BrandName"));
            Assert.Equal(new[] { c + " A" }, Retail.Names(service.Call("Service1", "BP_Master_Brand", bp.With(new { CategoryId = category, SubCategoryId = pain }))[0]["responseData"], "BrandName"));
            Assert.Equal(new[] { c + " Paracip" }, Retail.Names(service.Call("retailerapp", "ProductDetailGetByBrand", bp.With(new { BrandId = brandA }))[0]["responseData"], "ProductName"));
            Assert.Equal("10x10", (string)service.Call("Service1", "BP_Master_ProductDetail_By_ProductId", bp.With(new { ProductId = p2 }))[0]["responseData"][0]["Pack"]);

            var all = new { SearchKeyword = "", CategoryId = category, SubCategoryId = "", BrandId = "", DivisionId = "", ProductId = "", TagName = "" };
            JToken products = service.Call("retailerapp", "BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id", bp.With(all))[0]["responseData"];
            Assert.Equal(new[] { c + " Feverex", c + " Paracip" }, Retail.Names(products, "ProductName"));
            JToken paracip = products[1];
            Assert.Equal(2, paracip["Images"].Count());
            Assert.EndsWith("admin/media/coa/a.pdf", (string)paracip["COA"][0]);
            Assert.Equal(120.0, (double)paracip["MRP"]);
            Assert.Equal(100.0, (double)paracip["PTR"]);
            Assert.Equal("10+1", (string)paracip["SchemeName"]);
            Assert.Equal(DateTime.Today.AddDays(30).ToString("MM/dd/yyyy"), (string)paracip["ValidDate"]);
            JToken tagged = service.Call("retailerapp", "BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id", bp.With(new { SearchKeyword = "", CategoryId = "", SubCategoryId = "", BrandId = "", DivisionId = "", ProductId = "", TagName = c + " Tag" }))[0]["responseData"];
            Assert.Equal(new[] { c + " Paracip" }, Retail.Names(tagged, "ProductName"));
            JToken searched = service.Call("Service1", "BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id", bp.With(new { SearchKeyword = c + " Fev", CategoryId = "", SubCategoryId = "", BrandId = "" }))[0]["responseData"];
            Assert.Equal(new[] { c + " Feverex" }, Retail.Names(searched, "ProductName"));
        }

        [Fact]
        public void A_missing_field_gets_the_operations_error()
        {
            JObject bp = new JObject { ["BusinessPartnerId"] = "1", ["SessionID"] = "x", ["DeviceID"] = "D1" };
            Assert.Equal("DivisionId Missing", (string)service.Call("retailerapp", "BP_Master_Brand", bp)[0]["StatusMsg"]);
            Assert.Equal("SubCategoryId Missing", (string)service.Call("Service1", "BP_Master_Brand", bp.With(new { CategoryId = "" }))[0]["StatusMsg"]);
            Assert.Equal("Amount Missing", (string)service.Call("retailerapp", "BP_Scheme_Get_Details_By_Value", bp)[0]["StatusMsg"]);
            Assert.Equal("ProductId Missing", (string)service.Call("retailerapp", "Product_Wishlist_Delete", bp)[0]["StatusMsg"]);
            Assert.Equal("Month Missing", (string)service.Call("retailerapp", "Get_BP_Statictics", bp.With(new { iYear = 2026 }))[0]["StatusMsg"]);
            Assert.Equal("ProductId Missing", (string)service.Call("Service1", "Special_Scheme_Get_Details_By_Value", new { EmployeeId = "1", SessionID = "x", DeviceID = "D1", Amount = 1 })[0]["StatusMsg"]);
        }
    }
}
