using System.Linq;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Model.Print;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// What CreateStickersByCrpt's building blocks give for a milk code: the catalogue that
    /// OnPrepareToPrint loads for the category (its first entry picks the milk branch, the join
    /// is on GTIN), the code parsed by MarkingCode and the sticker's EAN-13, and the product
    /// properties OnChangeProduct shows for the label's main text.
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class MilkLabelTests
    {
        [Theory]
        [InlineData("Sx0001", DemoMilkData.Gs + "93dGVz")]
        [InlineData("5UtfQkUJxD3Xq", DemoMilkData.Gs + "91EE06" + DemoMilkData.Gs + "92xrwsTQ7Vn2rPdYKnK7GLWmXRJZWaqqD7DtVprsnBdZbD")]
        public void MilkCode_GivesTheLabelDataOfItsProduct(string serial, string tail)
        {
            Db.Start();
            string gtin = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(gtin);

            var catalogue = ProductsService.GetProductsByCategory(4).ToList();
            Assert.IsType<CrptNomenclatureMilk>(catalogue.First());

            var code = new MarkingCode(DemoMilkData.SuzCode(gtin, serial, tail));
            Assert.Equal(gtin, code.Gtin);
            Assert.Equal(serial, code.SerialNumber);
            Assert.Equal(gtin.TrimStart('0'), code.Barcode);

            var match = catalogue.Cast<CrptNomenclatureMilk>().Single(n => n.Gtin == code.Gtin);
            Assert.Equal("Молоко питьевое пастеризованное " + gtin, match.FullName);
            Assert.Equal("3,2", match.Fat);
            Assert.Equal("ГОСТ 31450-2013", match.Gost);
            Assert.Equal(1, match.Multiplier);

            // Штрихкод EAN-13 этикетки: GTIN без ведущего нуля
            Assert.Equal(gtin.Substring(1), new MarkingStickerMilk { Gtin = code.Gtin }.Barcode);

            var properties = ProductPropertyDto.GetPropertyDtoListByProduct(ProductsService.GetProductByGtin(gtin, out _));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, properties.Select(p => p.Id));
            Assert.All(properties, p => Assert.True(p.IsEnabled));
        }
    }
}
