using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using EvtaNix.Tests.Connector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The catalogue screen (ProductCatalogViewModel) against the stand-in, with the processor
    /// CommonModel builds (CrptServerFixture.Ismp: CommonModel itself finds no crypto provider here).
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class CatalogueTests : IClassFixture<CrptServerFixture>
    {
        private readonly IsmpProcessor _ismp;

        public CatalogueTests(CrptServerFixture fixture) => _ismp = fixture.Ismp();

        /// <summary>OnUpdateNomenclature for one category id, then UpdateNomenclatureFromKmt.</summary>
        private List<string> UpdateNomenclature(int categoryId, CrptProductCategory category)
        {
            Db.Start();
            var crptNomenclatures = _ismp.GetTrueCrptNomenclatures(category).ToList();
            if (categoryId == 4)
            {
                foreach (var product in ProductsService.GetProductsByCategory(4))
                {
                    crptNomenclatures.RemoveAll(n => n.Gtin == product.Gtin);
                }
            }
            else
            {
                ProductsService.ClearProducts(category, out _);
            }
            Assert.True(ProductsService.SaveProducts(crptNomenclatures, category, out var error), error);

            var nomenclatureProducts = ProductsService.GetProductsDtoByCategory(categoryId).Select(p => p.Gtin).ToList();
            // the first case takes no catalogue attributes
            foreach (var gtin in categoryId == 1 ? new List<string>() : nomenclatureProducts)
            {
                // a card the catalogue doesn't know (other tests' products) is skipped, as the screen does
                try
                {
                    var response = _ismp.GetProductFromKmt(gtin, out var result);
                    if (result)
                    {
                        ProductsService.UpdateProductByKmtAttrs(gtin, JsonConvert.DeserializeObject<ProductKmtResponse>(response).Result[0]);
                    }
                }
                catch
                {
                }
            }
            return nomenclatureProducts;
        }

        /// <summary>OnGetProductInfoFromKmt: the attributes stored with the product.</summary>
        private static List<ProductProperty> StoredAttributes(string gtin) =>
            JsonConvert.DeserializeObject<ProductResult>(ProductsService.GetProductByGtin(gtin, out _).ProductKmtResult).GoodAttrs.ToList();

        [Fact]
        public void MilkUpdateKeepsTheCardsWithTheirCatalogueAttributes()
        {
            // the published and the draft card of the sample join the stored milk; a second update adds nothing
            var products = UpdateNomenclature(4, CrptProductCategory.Milk);
            Assert.Contains(CrptServerFixture.MilkGtin, products);
            Assert.Contains("04607022100112", products);
            Assert.Equal(products.OrderBy(g => g), UpdateNomenclature(4, CrptProductCategory.Milk).OrderBy(g => g));

            var attributes = StoredAttributes(CrptServerFixture.MilkGtin);
            Assert.Equal(6, attributes.Count);
            Assert.Equal(("Энергетическая ценность, ккал", "58"), (attributes[0].Name, attributes[0].Value));
            Assert.Equal("50", StoredAttributes("04607022100112").Single().Value);

            // the milk fields the catalogue fills in the stored card
            var card = JObject.Parse(ProductsService.GetProductByGtin(CrptServerFixture.MilkGtin, out _).ProductInfo);
            Assert.Equal(("58", "3.2", "ГОСТ 31450-2013", "10", "3.2"),
                ((string)card["calories"], (string)card["fats"], (string)card["gost"], (string)card["storagePeriod"], (string)card["fat"]));
        }

        /// <summary>Each case fetches and stores the group of the category id it switches on.</summary>
        [Theory]
        [InlineData(2, CrptProductCategory.Clothes, "04607033000203")]
        [InlineData(5, CrptProductCategory.Water, "04607044000308")]
        [InlineData(1, CrptProductCategory.Shoes, CrptServerFixture.ShoesGtin)]
        public void UpdateStoresTheGroupUnderItsCategory(int categoryId, CrptProductCategory category, string gtin)
        {
            Assert.Contains(gtin, UpdateNomenclature(categoryId, category));
            Assert.Equal(categoryId, ProductsService.GetProductByGtin(gtin, out _).ProductCategoryId);
        }
    }
}
