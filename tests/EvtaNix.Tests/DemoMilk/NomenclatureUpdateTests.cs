using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using EvtaNix.Tests.Connector;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The screen's "update nomenclature" (OnUpdateNomenclature) for the milk category against the
    /// stand-in of True API: fetch the cards, clear the category's products, save the fetched ones.
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class NomenclatureUpdateTests : IClassFixture<CrptServerFixture>
    {
        private readonly CrptServerFixture _f;

        public NomenclatureUpdateTests(CrptServerFixture fixture) => _f = fixture;

        [Fact]
        public void UpdateNomenclature_ReplacesTheCategoryProductsWithTheCards()
        {
            Db.Start();
            string old = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(old);

            var crptNomenclatures = _f.Ismp().GetTrueCrptNomenclatures(CrptProductCategory.Milk).ToList();
            Assert.True(ProductsService.ClearProducts(CrptProductCategory.Milk, out string error), error);
            Assert.True(ProductsService.SaveProducts(crptNomenclatures, CrptProductCategory.Milk, out error), error);

            Assert.Null(ProductsService.GetProductByGtin(old, out error));
            var milk = ProductsService.GetProductByGtin(CrptServerFixture.MilkGtin, out error);
            Assert.Equal((4, "Молоко питьевое пастеризованное 3,2% 930 мл"), (milk.ProductCategoryId, milk.Name));
            // Карточки-черновики тоже загружаются
            Assert.NotNull(ProductsService.GetProductByGtin("04607022100112", out error));

            // Каталог, который печать берет для этикетки молока
            var card = ProductsService.GetProductsByCategory(4).OfType<CrptNomenclatureMilk>().Single(n => n.Gtin == CrptServerFixture.MilkGtin);
            Assert.Equal(("3.2", "930"), (card.Fat, card.VolumeWeight));

            // Карточки стенда с постоянными GTIN не остаются в общей базе тестов
            ProductsService.ClearProducts(CrptProductCategory.Milk, out error);
        }
    }
}
