/*
 * Checks the master-list operations of the employee app. Each test inserts rows whose names start
 * with its own tag, signs in employees and calls an operation. Names then keeps only the tagged
 * rows and strips the tag, so rows from other tests or existing data do not disturb the
 * comparisons. The expected arrays follow the order in which the service returns rows. The first
 * fact covers the simple masters, the product hierarchy with search and filter words, and
 * stockists. The second covers the chain from state to city to area to territory.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The master lists of the employee app.</summary>
    [Collection("service")]
    public class MasterListTests
    {
        readonly ServiceFixture service;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own tag.
        /// </summary>
        readonly string tag = ServiceFixture.New_Code("M");

        public MasterListTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>The values of one field of the listed rows that carry this test's tag.</summary>
        string[] Names(JToken answer, string field)
        {
            // Checking the status first makes a failed call fail here rather than show up as an
            // empty list.
            Assert.Equal("success", (string)answer["Status"]);
            // Rows without the field, or whose value lacks the tag, are dropped. For a tag T, the
            // value T + "Chemist" becomes "Chemist" and an untagged "Chemist" is ignored.
            return answer["responseData"].Select(r => (string)r[field]).Where(n => n != null && n.StartsWith(tag)).Select(n => n.Substring(tag.Length)).ToArray();
        }

        [Fact]
        public void The_employee_app_lists_the_active_masters_and_the_products_with_images_and_coa()
        {
            // The RM sits at one headquarters and the BM at another. Master_Stockist relies on
            // this split later.
            long hq = service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Surat', 'SU')");
            JObject rm = service.Sign_In_Employee("RM", 0, hq);
            JObject bm = service.Sign_In_Employee("BM", rm.Id(), service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Vapi', 'VP')"));
            string t = tag;
            // One batch reuses @p0 for every tag. Each master with a Status column gets a row with
            // Status 0, and the lists must leave it out. TravelType and OtherFieldWork rows carry
            // no status.
            service.Sql("INSERT INTO CustomerTypeMaster (CustomerTypeName, Status) VALUES (CONCAT(@p0, 'Chemist'), 1), (CONCAT(@p0, 'Doctor'), 1), (CONCAT(@p0, 'Gone'), 0);" +
                "INSERT INTO StateMaster (StateName, Status) VALUES (CONCAT(@p0, 'Gujarat'), 1), (CONCAT(@p0, 'Goa'), 1), (CONCAT(@p0, 'Old'), 0);" +
                "INSERT INTO BMMeetingOptions (OptionName, Status) VALUES (CONCAT(@p0, 'Met'), 1), (CONCAT(@p0, 'Absent'), 1), (CONCAT(@p0, 'Gone'), 0);" +
                "INSERT INTO TravelType (TravelTypeName) VALUES (CONCAT(@p0, 'Bus')), (CONCAT(@p0, 'Train'));" +
                "INSERT INTO OtherFieldWork (OtherFieldWorkName, NeedRemark) VALUES (CONCAT(@p0, 'Meeting'), 0), (CONCAT(@p0, 'Training'), 1);" +
                "INSERT INTO ExpenseTypeMaster (ExpenseTypeName, Status) VALUES (CONCAT(@p0, 'Food'), 1), (CONCAT(@p0, 'Hotel'), 1), (CONCAT(@p0, 'Gone'), 0)", t);
            Assert.Equal(new[] { "Chemist", "Doctor" }, Names(service.Call("Master_CustomerType", bm), "CustomerTypeName"));
            // Goa comes before Gujarat although it was inserted later, while BMMeetingOptions
            // keeps "Met" before "Absent". So not every list is sorted by name.
            Assert.Equal(new[] { "Goa", "Gujarat" }, Names(service.Call("Master_State", bm), "StateName"));
            Assert.Equal(new[] { "Met", "Absent" }, Names(service.Call("BMMeetingOptions", bm), "OptionName"));
            // A TravelTypeId of "0", like an empty OtherFieldWorkId, returns all rows rather than
            // one.
            Assert.Equal(new[] { "Bus", "Train" }, Names(service.Call("TravelType_Get", bm, new { TravelTypeId = "0" }), "TravelTypeName"));
            JToken work = service.Call("OtherFieldWork_Get", bm, new { OtherFieldWorkId = "" });
            Assert.Equal(new[] { "Meeting", "Training" }, Names(work, "OtherFieldWorkName"));
            // NeedRemark stored as 1 comes back as a JSON boolean true.
            Assert.True((bool)work["responseData"].Single(w => (string)w["OtherFieldWorkName"] == t + "Training")["NeedRemark"]);
            Assert.Equal(new[] { "Food", "Hotel" }, Names(service.Call("Employee_ExpenseType_Get", bm), "ExpenseTypeName"));

            // Products: categories, subcategories, brands, details, the search with images and COA, and the filter words.
            long cat = service.Insert("INSERT INTO ProductCategory (CategoryName) VALUES (CONCAT(@p0, 'Capsules'))", t);
            // Antibiotic is inserted without a Status value and still appears in the list at 149.
            long sub = service.Insert("INSERT INTO ProductSubcategory (CategoryId, SubCategoryName) VALUES (@p0, CONCAT(@p1, 'Antibiotic'))", cat, t);
            // Old has Status 0 and must not appear in the subcategory list or in the filter words.
            service.Sql("INSERT INTO ProductSubcategory (CategoryId, SubCategoryName, Status) VALUES (@p0, CONCAT(@p1, 'Vitamin'), 1), (@p0, CONCAT(@p1, 'Old'), 0)", cat, t);
            long brand = service.Insert("INSERT INTO ProductBrand (BrandName, CategoryId, SubCategoryId) VALUES (CONCAT(@p0, 'Amoxa'), @p1, @p2)", t, cat, sub);
            service.Sql("INSERT INTO ProductBrand (BrandName, CategoryId) VALUES (CONCAT(@p0, 'Vitaz'), @p1)", t, cat);
            // Only Amoxa 500 gets full pricing, a scheme and a valid date. Its id p500 receives
            // the images and the COA at 145.
            long p500 = service.Insert("INSERT INTO ProductMaster (ProductName, ProductCode, CategoryId, SubCategoryId, BrandId, Pack, MRP, PTR, GST, SchemeName, Quantity, FreeQuantity, ValidDate) " +
                "VALUES (CONCAT(@p0, 'Amoxa 500'), 'A500', @p1, @p2, @p3, '10x10', 120.50, 96.40, 12, 'Buy 10 get 1', 10, 1, '2099-12-31')", t, cat, sub, brand);
            // Amoxa 250 has no images. Amoxa 100 has Status 0 and stays out of every product list.
            // @p4 is p500, which owns both images and the COA file.
            service.Sql("INSERT INTO ProductMaster (ProductName, ProductCode, CategoryId, SubCategoryId, BrandId, MRP, PTR) VALUES (CONCAT(@p0, 'Amoxa 250'), 'A250', @p1, @p2, @p3, 80, 64);" +
                "INSERT INTO ProductMaster (ProductName, CategoryId, SubCategoryId, BrandId, Status) VALUES (CONCAT(@p0, 'Amoxa 100'), @p1, @p2, @p3, 0);" +
                "INSERT INTO ProductImage (ProductId, ProductImageName) VALUES (@p4, 'front.jpg'), (@p4, 'back.jpg'); INSERT INTO ProductCOA (ProductId, COAFileName) VALUES (@p4, 'coa.pdf')", t, cat, sub, brand, p500);
            Assert.Equal(new[] { "Capsules" }, Names(service.Call("Master_Category", bm), "CategoryName"));
            // The field comes back as subCategoryName, with a lowercase s.
            Assert.Equal(new[] { "Antibiotic", "Vitamin" }, Names(service.Call("Master_SubCategory_By_categoryId", bm, new { CategoryId = cat.ToString() }), "subCategoryName"));
            // An empty SubCategoryId returns every brand of the category. Amoxa's row then carries
            // the name of its subcategory.
            JToken brands = service.Call("Master_Brand", bm, new { CategoryId = cat.ToString(), SubCategoryId = "" });
            Assert.Equal(new[] { "Amoxa", "Vitaz" }, Names(brands, "BrandName"));
            Assert.Equal(t + "Antibiotic", (string)brands["responseData"][0]["SubCategoryName"]);
            Assert.Equal("A500", (string)service.Call("Master_ProductDetail_By_productId", bm, new { ProductId = p500.ToString() })["responseData"][0]["ProductCode"]);
            JToken products = service.Call("Master_ProductDetail_By_category_subcategory_and_brand_Id", bm,
                new { CategoryId = cat.ToString(), SubCategoryId = sub.ToString(), BrandId = brand.ToString(), SearchKeyword = "", BusinessPartnerId = "" });
            // Amoxa 250 is listed before Amoxa 500, so index 1 below is Amoxa 500.
            Assert.Equal(new[] { "Amoxa 250", "Amoxa 500" }, Names(products, "ProductName"));
            JToken amoxa = products["responseData"][1];
            // Images come back as paths, so only the last segment is compared. Their order follows
            // insertion: front, then back.
            Assert.Equal(new[] { "front.jpg", "back.jpg" }, amoxa["Images"].Select(i => ((string)i).Split('/').Last()));
            // COA is an array of strings, each ending in the media path plus the stored file name.
            Assert.EndsWith("admin/media/coa/coa.pdf", (string)amoxa["COA"][0]);
            // MRP stored as 120.50 comes back as the number 120.5.
            Assert.Equal(120.5, (double)amoxa["MRP"]);
            // ValidDate is formatted month/day/year: '2099-12-31' becomes "12/31/2099".
            Assert.Equal("12/31/2099", (string)amoxa["ValidDate"]);
            // A product without images has no Images key at all. An explicit JSON null would come
            // back as a JValue and fail Assert.Null.
            Assert.Null(products["responseData"][0]["Images"]);
            // With every id empty, the keyword "Amoxa 5" with the tag matches only Amoxa 500.
            Assert.Equal(new[] { "Amoxa 500" }, Names(service.Call("Master_ProductDetail_By_category_subcategory_and_brand_Id", bm,
                new { CategoryId = "", SubCategoryId = "", BrandId = "", SearchKeyword = t + "Amoxa 5", BusinessPartnerId = "" }), "ProductName"));
            string[] words = Names(service.Call("Product_Category_SubCategory_Brand_Filter", bm), "SearchField");
            // The filter words run in this order: active product names, the category, the active
            // subcategories, then the brands. Amoxa 100 and Old are absent.
            Assert.Equal(new[] { "Amoxa 250", "Amoxa 500", "Capsules", "Antibiotic", "Vitamin", "Amoxa", "Vitaz" }, words);

            // Stockists of the employee's headquarters (the BM's, asked by the parent; the RM's take in the team's).
            service.Sql("INSERT INTO StockistMaster (StockistCode, StockistName, HeadQuaterId, Address1) VALUES ('S1', CONCAT(@p0, 'Surat Pharma'), @p1, '1 Ring Rd')," +
                "('S2', CONCAT(@p0, 'Vapi Medicos'), (SELECT HeadQuaterId FROM EmployeeMaster WHERE EmployeeId = @p2), NULL)", t, hq, bm.Id());
            JToken bmStockists = service.Call("Master_Stockist_Of_BM_By_Parent", rm, new { BMEmployeeId = bm.Id().ToString() }, "visit");
            // Asked by the RM for the BM, the list holds only the stockist at the BM's
            // headquarters.
            Assert.Equal(new[] { "Vapi Medicos" }, Names(bmStockists, "StockistName"));
            // The NULL address comes back as an empty string.
            Assert.Equal("", (string)bmStockists["responseData"][0]["Address1"]);
            // The RM's own list holds both stockists: its own headquarters' one and the BM's.
            Assert.Equal(new[] { "Surat Pharma", "Vapi Medicos" }, Names(service.Call("Master_Stockist", rm), "StockistName"));
        }

        [Fact]
        public void A_place_list_holds_only_the_rows_of_its_parent()
        {
            // A parent of 0 gives a BM with no RM above it, at a new headquarters.
            JObject bm = service.Sign_In_Employee("BM", 0, service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Rajkot', 'RJ')"));
            long gujarat = service.Insert("INSERT INTO StateMaster (StateName) VALUES (CONCAT(@p0, 'Gujarat'))", tag);
            long goa = service.Insert("INSERT INTO StateMaster (StateName) VALUES (CONCAT(@p0, 'Goa'))", tag);
            long surat = service.Insert("INSERT INTO CityMaster (StateId, CityName) VALUES (@p0, CONCAT(@p1, 'Surat'))", gujarat, tag);
            // Closed has Status 0 and is excluded. Panaji belongs to Goa, so it must not show
            // under Gujarat.
            service.Sql("INSERT INTO CityMaster (StateId, CityName, Status) VALUES (@p0, CONCAT(@p2, 'Rajkot'), 1), (@p0, CONCAT(@p2, 'Closed'), 0), (@p1, CONCAT(@p2, 'Panaji'), 1)", gujarat, goa, tag);
            long adajan = service.Insert("INSERT INTO CityAreaMaster (CityId, CityAreaName, PinCode) VALUES (@p0, CONCAT(@p1, 'Adajan'), '395009')", surat, tag);
            long varachha = service.Insert("INSERT INTO CityAreaMaster (CityId, CityAreaName, PinCode) VALUES (@p0, CONCAT(@p1, 'Varachha'), '395006')", surat, tag);
            // Adajan gets two territories: one leading to Varachha and one staying within Adajan.
            // Varachha Road belongs to Varachha and must not show under Adajan.
            service.Sql("INSERT INTO AreaTerritoryMaster (CityAreaId, AreaTerritoryName, ToCityAreaId) VALUES (@p0, CONCAT(@p2, 'Adajan-Varachha'), @p1), " +
                "(@p0, CONCAT(@p2, 'Adajan Market'), @p0), (@p1, CONCAT(@p2, 'Varachha Road'), @p1)", adajan, varachha, tag);

            Assert.Equal(new[] { "Rajkot", "Surat" }, Names(service.Call("Master_City_By_StateId", bm, new { StateId = gujarat.ToString() }), "CityName"));
            Assert.Equal(new[] { "Panaji" }, Names(service.Call("Master_City_By_StateId", bm, new { StateId = goa.ToString() }), "CityName"));
            JToken areas = service.Call("Master_CityArea_By_CityId", bm, new { CityId = surat.ToString() });
            // The name comes back as AreaName, although the column is CityAreaName.
            Assert.Equal(new[] { "Adajan", "Varachha" }, Names(areas, "AreaName"));
            Assert.Equal("395009", (string)areas["responseData"][0]["PinCode"]);
            JToken territories = service.Call("Master_AreaTerritory_By_CityAreaId", bm, new { CityAreaId = adajan.ToString() });
            // The expected order is the reverse of insertion, so territories are not listed in id
            // order.
            Assert.Equal(new[] { "Adajan Market", "Adajan-Varachha" }, Names(territories, "AreaTerritoryName"));
            // Index 1 is Adajan-Varachha, whose ToCityAreaId points to Varachha.
            Assert.Equal(varachha, (long)territories["responseData"][1]["ToCityAreaId"]);
        }
    }
}
