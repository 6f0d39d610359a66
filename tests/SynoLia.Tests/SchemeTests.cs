/*
 * Exercises the scheme operations of the retailerapp and Service1 services against the running
 * program from ServiceFixture, which every class in the "service" collection shares. Each test
 * first writes its own schemes straight into the database through Add_Schemes, under a fresh code,
 * so that rows from other tests in the same database do not match its lookups. It then signs in a
 * retailer or an employee and checks the answers by scheme name. Short_Of picks an amount just
 * under the slab price for the operations that tell how much more must be ordered. The last test
 * derives its amount from the lowest slab in the whole database.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Schemes for the retailer and for employees.</summary>
    [Collection("service")]
    public class SchemeTests
    {
        readonly ServiceFixture service;
        /// <summary>
        /// Static, so every test instance draws from one generator; it only varies the slab price.
        /// </summary>
        static readonly Random random = new Random();

        public SchemeTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// A customer type; a slab scheme for it at a price of its own that gives two products with a
        /// voucher each; a slab scheme for another type; a special scheme of 1000 on the second product.
        /// </summary>
        class Schemes
        {
            public string Name;
            /// <summary>
            /// Ids from the inserts in Add_Schemes; Product1 is the watch and Product2 the phone.
            /// </summary>
            public long CustomerType, Product1, Product2;
            /// <summary>
            /// The slab scheme's EligibilityCriteriaPrice, from 1,000,000 up to 1,999,999, since
            /// Random.Next excludes its upper bound.
            /// </summary>
            public int Price;
        }

        Schemes Add_Schemes()
        {
            // New_Code makes the name unique, and the other names below append to it, so tests can
            // pick their own rows out of lists that hold every test's schemes.
            Schemes s = new Schemes { Name = ServiceFixture.New_Code("SC"), Price = random.Next(1000000, 2000000) };
            s.CustomerType = service.Insert("INSERT INTO CustomerTypeMaster (CustomerTypeName) VALUES (@p0)", s.Name);
            long category = service.Insert("INSERT INTO ProductCategory (CategoryName) VALUES (@p0)", s.Name);
            long division = service.Insert("INSERT INTO ProductDivision (Product_DivisionName) VALUES (@p0)", s.Name + " Div");
            // Only the watch is added with offer set; the first test expects it, and not the
            // phone, among the retailer's scheme products.
            s.Product1 = Retail.Product(service, s.Name + " Watch", category, 0, 0, division, offer: true);
            s.Product2 = Retail.Product(service, s.Name + " Phone", category, 0, 0, division);
            long type = service.Insert("INSERT INTO SchemeTypeMaster (SchemeTypeName) VALUES (@p0)", s.Name + " Type");
            const string scheme = "INSERT INTO SchemeMaster (SchemeName, SchemeDescription, SchemePhoto, SchemeTypeId, CustomerTypeId, DivisionId, EligibilityCriteriaPrice, SpecialProductId, ValidFrom, ValidTo) " +
                "VALUES (@p0, 'Order more', 'scheme.png', @p1, @p2, @p3, @p4, @p5, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 30 DAY)";
            // The final null leaves SpecialProductId empty, which is how the last test's query
            // tells slab schemes from special ones.
            long slab = service.Insert(scheme, s.Name + " Slab", type, s.CustomerType, division, s.Price, null);
            // Same division but a customer type id a million past the test's own and a price 10
            // higher, so the retailer of s.CustomerType must not list it while the employees' full
            // list does.
            service.Insert(scheme, s.Name + " Other", type, s.CustomerType + 1000000, division, s.Price + 10, null);
            // No customer type, eligibility 1000 and the phone as special product: the scheme that
            // a value of that product unlocks.
            long special = service.Insert(scheme, s.Name + " Special", type, null, division, 1000, s.Product2);
            // One command with two statements: @p0 is the slab, @p1 and @p2 the watch and phone,
            // @p3 the special scheme and @p4 the name, so the slab gives 2 watches and 1 phone
            // with vouchers named from the code plus V1 and V2, and the special scheme gives 1
            // watch.
            service.Sql("INSERT INTO SchemeProduct (SchemeId, ProductId, Quantity) VALUES (@p0, @p1, 2), (@p0, @p2, 1), (@p3, @p1, 1); " +
                "INSERT INTO SchemeVouchers (SchemeId, VoucherCode) VALUES (@p0, CONCAT(@p4, 'V1')), (@p0, CONCAT(@p4, 'V2'))", slab, s.Product1, s.Product2, special, s.Name);
            return s;
        }

        /// <summary>A signed-in BM with a headquarters.</summary>
        JObject Employee() => service.Sign_In_Employee("BM", 0, service.Insert("INSERT INTO HQMaster (HQName) VALUES (@p0)", ServiceFixture.New_Code("HQ")));

        /// <summary>An amount that reaches the price with 30 percent more, and whose 30 percent is a whole number.</summary>
        static int Short_Of(int price)
        {
            // Integer division makes the result a multiple of 10, so its 30 percent is whole, and
            // 13 × (price/13 + 1) exceeds the price: for 1,300,000 the amount is 1,000,010, its 30
            // percent 300,003, and the sum 1,300,013 reaches the slab while the amount alone does
            // not.
            return (price / 13 + 1) * 10;
        }

        [Fact]
        public void A_retailer_lists_the_schemes_of_its_type_and_those_an_order_value_qualifies_for()
        {
            Schemes s = Add_Schemes();
            JObject bp = service.Sign_In_Retailer(s.CustomerType);
            // Both services answer the same operation names, and each must pass every check.
            foreach (string app in new[] { "retailerapp", "Service1" })
            {
                JToken list = service.Call(app, "BP_Scheme_List", bp)[0]["responseData"];
                JToken slab = list.Single(item => (string)item["SchemeName"] == s.Name + " Slab");
                Assert.Equal(s.Name + " Type", (string)slab["SchemeTypeName"]);
                // ValidTo was written as today plus 30 days and comes back as day/month/year text.
                Assert.Equal(DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"), (string)slab["ValidTo"]);
                Assert.DoesNotContain(s.Name + " Other", list.Names("SchemeName"));

                // An amount exactly equal to the eligibility price qualifies for the slab.
                JToken value = service.Call(app, "BP_Scheme_Get_Details_By_Value", bp.With(new { Amount = s.Price }))[0];
                Assert.Equal("Select below available scratch cards.", (string)value["StatusMsg"]);
                JToken vouchers = value["Schemes"].Single(item => (string)item["SchemeName"] == s.Name + " Slab")["Voucher"];
                Assert.Equal(new[] { s.Name + "V1", s.Name + "V2" }, vouchers.Names("VoucherCode"));
                Assert.Equal(new[] { s.Name + " Watch", s.Name + " Phone" }, vouchers.Names("ProductName"));
                // The watch row comes first and carries the Quantity 2 from SchemeProduct.
                Assert.Equal(2, (int)vouchers[0]["ProductQty"]);

                int amount = Short_Of(s.Price);
                JToken probability = service.Call(app, "BP_Scheme_Get_Details_By_Value_Probability", bp.With(new { Amount = amount }))[0];
                // The message names the 30 percent of the amount that is still missing, for
                // example ₹300003 for an amount of 1,000,010.
                Assert.Equal("Add more ₹" + (amount * 3 / 10) + " valued Product and you will get scratch card free.", (string)probability["StatusMsg"]);

                JToken products = service.Call(app, "BP_Scheme_Product_Details_Via_App", bp)[0]["ProductDetails"];
                JToken watch = products.Single(item => (long)item["ProductId"] == s.Product1);
                Assert.Equal(10, (int)watch["Quantity"]);
                Assert.DoesNotContain(products, item => (long)item["ProductId"] == s.Product2);
            }
        }

        [Fact]
        public void An_employee_finds_the_schemes_of_an_order_value_special_schemes_types_and_scheme_products()
        {
            Schemes s = Add_Schemes();
            JObject bm = Employee();
            // Price + 5 is over the slab's price, so the slab comes back with its two vouchers.
            JToken options = service.Call("Service1", "Scheme_Get_Details_By_Value", bm.With(new { Amount = s.Price + 5 }))[0]["Schemes"];
            Assert.Equal(2, options.Single(item => (string)item["SchemeName"] == s.Name + " Slab")["Voucher"].Count());
            // 2000 is twice the special scheme's eligibility of 1000 for the phone.
            Assert.Contains(s.Name + " Special", service.Call("Service1", "Special_Scheme_Get_Details_By_Value", bm.With(new { Amount = 2000, ProductId = s.Product2 }))[0]["Schemes"].Names("SchemeName"));

            // 2000 of the special product gives its scheme twice; the rest (the code wants more than the lowest slab) reaches the slab.
            JToken both = service.Call("Service1", "Scheme_Get_Details_By_Amount_N_SpecialProduct", bm.With(new { Amount = s.Price + 2001, Products = new[] { new { ProductId = s.Product2, Amount = 2000 } } }))[0]["Schemes"];
            // Only this test's names are kept, since the database holds schemes of other tests;
            // the expected order puts the two special entries before the slab.
            Assert.Equal(new[] { s.Name + " Special", s.Name + " Special", s.Name + " Slab" }, both.Names("SchemeName").Where(name => name.StartsWith(s.Name)));

            int amount = Short_Of(s.Price);
            Assert.Equal("success", (string)service.Call("Service1", "Scheme_Get_Details_By_Value_Probability", bm.With(new { Amount = amount }))[0]["Status"]);

            JToken types = service.Call("Service1", "BM_Scheme_Type_GetList", bm)[0]["responseData"];
            // The scheme type list carries the division name written in Add_Schemes.
            Assert.Equal(s.Name + " Div", (string)types.Single(item => (string)item["SchemeName"] == s.Name + " Slab")["DivisionName"]);
            JObject bp = service.Sign_In_Retailer(s.CustomerType);
            // The special scheme, written with no customer type, is expected in the list this
            // Service1 operation gives for a retailer session.
            Assert.Contains(s.Name + " Special", service.Call("Service1", "BM_Scheme_Type_GetList_4_Retailer_App", bp)[0]["responseData"].Names("SchemeName"));
            JToken list = service.Call("Service1", "BP_Scheme_List_4_BMRMZM", bm)[0]["responseData"];
            // Assert.Subset takes the superset first: all three names, the other customer type's
            // scheme included, must be in the employee's list.
            Assert.Subset(list.Names("SchemeName").ToHashSet(), new[] { s.Name + " Slab", s.Name + " Other", s.Name + " Special" }.ToHashSet());
            Assert.Contains(service.Call("Service1", "BP_Scheme_Product_Details_4_BMRMZM", bm)[0]["ProductDetails"], item => (long)item["ProductId"] == s.Product1);
        }

        [Fact]
        public void A_value_below_every_slab_gets_no_scheme()
        {
            Add_Schemes();
            // The lowest active, current slab price over every scheme in the database, minus one,
            // so no slab of any test qualifies; SpecialProductId IS NULL keeps special schemes out
            // of the minimum.
            int below = Convert.ToInt32(service.Sql("SELECT MIN(EligibilityCriteriaPrice) FROM SchemeMaster WHERE Status = 1 AND SpecialProductId IS NULL AND CURDATE() BETWEEN ValidFrom AND ValidTo")) - 1;
            // A retailer of the default customer type 1.
            JObject bp = service.Sign_In_Retailer();
            JObject bm = Employee();
            foreach (string app in new[] { "retailerapp", "Service1" })
            {
                Assert.Equal("No Records Found.", (string)service.Call(app, "BP_Scheme_Get_Details_By_Value", bp.With(new { Amount = below }))[0]["StatusMsg"]);
                // below * 10 / 13 rounds down, so even with 30 percent added the amount stays
                // under every slab: for below = 999,999 it gives 769,230, and 769,230 × 1.3 =
                // 999,999.
                Assert.Equal("No Records Found.", (string)service.Call(app, "BP_Scheme_Get_Details_By_Value_Probability", bp.With(new { Amount = below * 10 / 13 }))[0]["StatusMsg"]);
            }
            Assert.Equal("No Records Found.", (string)service.Call("Service1", "Scheme_Get_Details_By_Value", bm.With(new { Amount = below }))[0]["StatusMsg"]);
            Assert.Equal("No Records Found.", (string)service.Call("Service1", "Scheme_Get_Details_By_Value_Probability", bm.With(new { Amount = below * 10 / 13 }))[0]["StatusMsg"]);
        }
    }
}
