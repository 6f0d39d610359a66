/*
 * Checks the retailer app's wishlist. Each test creates a category and two products under a fresh
 * name, signs in a retailer, saves the products as wishes through the service and reads the list
 * back. The first test checks the order of the list and the cream's image, price and category. The
 * second deletes the wishes one at a time until the list reports no records.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The retailer saves, lists and deletes wished products.</summary>
    [Collection("service")]
    public class WishlistTests
    {
        readonly ServiceFixture service;

        public WishlistTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Returns the cream's key first and the gel's second, and only the cream gets an image.
        /// </summary>
        long[] Add_Products(string name)
        {
            long category = service.Insert("INSERT INTO ProductCategory (CategoryName) VALUES (@p0)", name);
            // The category is named by the same fresh name, so each test's category matches only
            // its own products.
            long first = Retail.Product(service, name + " Cream", category, 0, 0, 0, offer: true);
            service.Sql("INSERT INTO ProductImage (ProductId, ProductImageName) VALUES (@p0, 'cream.jpg')", first);
            return new[] { first, Retail.Product(service, name + " Gel", category, 0, 0, 0) };
        }

        [Fact]
        public void A_retailer_saves_wished_products_and_lists_them_with_images()
        {
            string name = ServiceFixture.New_Code("W");
            long[] products = Add_Products(name);
            JObject bp = service.Sign_In_Retailer();
            // Each product is saved twice, and both saves are expected to succeed.
            foreach (long product in products.Concat(products))
                Assert.Equal("success", (string)service.Call("retailerapp", "Product_Wishlist_Save", bp.With(new { ProductId = product }))[0]["Status"]);

            // Even after two saves of each product, the list is expected to hold just those two
            // products.
            JToken list = service.Call("retailerapp", "Product_Wishlist_Get_By_BusinessPartnerId", bp)[0]["responseData"];
            // The gel is listed first, so the cream, the one with the image, is list[1].
            Assert.Equal(new[] { name + " Gel", name + " Cream" }, list.Names("ProductName"));
            // Only the end of the image URL is compared.
            Assert.EndsWith("admin/media/product/cream.jpg", (string)list[1]["Images"][0]);
            Assert.Equal(120.0, (double)list[1]["MRP"]);
            Assert.Equal(name, (string)list[1]["CategoryName"]);
            Assert.True((bool)list[0]["IsWishlist"]);
        }

        [Fact]
        public void A_deleted_wish_no_longer_lists()
        {
            long[] products = Add_Products(ServiceFixture.New_Code("W"));
            JObject bp = service.Sign_In_Retailer();
            foreach (long product in products)
                service.Call("retailerapp", "Product_Wishlist_Save", bp.With(new { ProductId = product }));

            // Deleting the first wish leaves only the second product in the list.
            Assert.Equal("success", (string)service.Call("retailerapp", "Product_Wishlist_Delete", bp.With(new { ProductId = products[0] }))[0]["Status"]);
            JToken list = service.Call("retailerapp", "Product_Wishlist_Get_By_BusinessPartnerId", bp)[0]["responseData"];
            Assert.Equal(new[] { products[1] }, list.Select(item => (long)item["ProductId"]));
            service.Call("retailerapp", "Product_Wishlist_Delete", bp.With(new { ProductId = products[1] }));
            // Once the last wish is gone, the list call answers with a status message instead of
            // an empty list.
            Assert.Equal("No Records Found.", (string)service.Call("retailerapp", "Product_Wishlist_Get_By_BusinessPartnerId", bp)[0]["StatusMsg"]);
        }
    }
}
