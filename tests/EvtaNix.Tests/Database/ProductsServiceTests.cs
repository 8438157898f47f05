/*
 * Covers the ProductsService catalogue. TrueAPI cards are saved per category and read back as
 * entities, DTOs and typed cards. A card is enriched from catalogue attributes, an import replaces
 * a category, and products are picked by whether they have usable codes. Cards are stored with
 * their category id and a JSON ProductInfo that deserializes back into the card type. GTINs come
 * fresh from Db, and because the database is shared across the run, list checks keep only this
 * test's GTINs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using Newtonsoft.Json;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>The product catalogue (ProductsService) as the catalogue, import, export and reports screens use it.</summary>
    [Trait("Needs", "Sqlite")]
    public class ProductsServiceTests
    {
        public ProductsServiceTests() => Db.Start();

        [Fact]
        public void SaveProducts_FromTrueApiCards_GivesProductListsAndDtosByCategoryAndPackType()
        {
            string unit = Db.NewGtin(), pack = Db.NewGtin();
            // The group card of 6 points back to the unit through TradeGtin; only the unit carries
            // the veterinary-control flag.
            var cards = new List<CrptNomenclatureBase>
            {
                new CrptNomenclatureMilk { Gtin = unit, Name = "Молоко 1 л", Level = "trade-unit", Multiplier = 1, VeterinaryControl = "ДА" },
                new CrptNomenclatureMilk { Gtin = pack, Name = "Молоко 1 л x 6", Level = "group", Multiplier = 6, TradeGtin = unit }
            };

            Assert.True(ProductsService.SaveProducts(cards, CrptProductCategory.Milk, out string error), error);

            var stored = ProductsService.GetProductByGtin(pack, out error);
            // Saving under CrptProductCategory.Milk stores category id 4, with the level and
            // multiplier taken from the card.
            Assert.Equal(("Молоко 1 л x 6", 4, "group", 6), (stored.Name, stored.ProductCategoryId, stored.Level, stored.Multiplier));
            var dtos = ProductsService.GetProductsDtoByCategory(4).Where(d => d.Gtin == unit || d.Gtin == pack).OrderBy(d => d.Multiplier);
            // IsVetis is true only for the card whose VeterinaryControl was "ДА"; ordering by
            // Multiplier puts the unit first.
            Assert.Equal(new[] { (unit, 1, true), (pack, 6, false) }, dtos.Select(d => (d.Gtin, d.Multiplier, d.IsVetis)));
            // The packs list holds the group card but not the unit.
            Assert.Equal(new[] { pack }, ProductsService.GetProductPacksDtoByCategory(4).Select(d => d.Gtin).Where(g => g == unit || g == pack));
            var card = ProductsService.GetProductsByCategory(4).OfType<CrptNomenclatureMilk>().Single(m => m.Gtin == unit);
            Assert.Equal(("ДА", "trade-unit"), (card.IsVetis, card.Level));
        }

        [Fact]
        public void ClearProducts_RemovesOnlyTheCategory()
        {
            string beer = Db.NewGtin(), water = Db.NewGtin();
            ProductsService.SaveProducts(new List<CrptNomenclatureBase> { new CrptNomenclatureBeer { Gtin = beer, Name = "Пиво" } }, CrptProductCategory.Beer, out _);
            ProductsService.SaveProducts(new List<CrptNomenclatureBase> { new CrptNomenclatureWater { Gtin = water, Name = "Вода" } }, CrptProductCategory.Water, out _);

            // Clearing beer removes the beer product, while the water product stays in category 5.
            Assert.True(ProductsService.ClearProducts(CrptProductCategory.Beer, out string error), error);

            Assert.Null(ProductsService.GetProductByGtin(beer, out error));
            Assert.Equal(5, ProductsService.GetProductByGtin(water, out error).ProductCategoryId);
        }

        [Fact]
        public void UpdateProductByKmtAttrs_WritesCatalogueAttributesIntoTheMilkCard()
        {
            var gtin = Db.NewGtin();
            ProductsService.SaveProducts(new List<CrptNomenclatureBase> { new CrptNomenclatureMilk { Gtin = gtin, Name = "Кефир", Multiplier = 1 } }, CrptProductCategory.Milk, out _);
            // The KMT result carries two identifiers, with multipliers 1 and 6, and four
            // attributes looked up by id.
            var kmt = new ProductResult
            {
                IdentifiedBy = new[] { new GoodIdentified { Value = "4601234567890", Multiplier = 1 }, new GoodIdentified { Value = "14601234567897", Multiplier = 6 } },
                GoodAttrs = new[]
                {
                    new ProductProperty { Id = "15653", Value = "ДА" },
                    new ProductProperty { Id = "4404", Value = "ГОСТ 31454-2012" },
                    new ProductProperty { Id = "2487", Value = "5" },
                    new ProductProperty { Id = "23557", Value = "ЕАЭС N RU Д-RU.001:::2023-05-17" }
                }
            };

            Assert.True(ProductsService.UpdateProductByKmtAttrs(gtin, kmt));

            var product = ProductsService.GetProductByGtin(gtin, out _);
            var card = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(product.ProductInfo);
            // Attribute 15653 fills IsVetis and 4404 the GOST. Attribute 2487 with value 5 becomes
            // a storage sentence counted in days, and 23557 is split at ":::" into the declaration
            // number and date.
            Assert.Equal(("ДА", "ГОСТ 31454-2012", "Срок годности после вскрытия упаковки: 5 дней", "ЕАЭС N RU Д-RU.001", new DateTime(2023, 5, 17)),
                (card.IsVetis, card.Gost, card.AlterStorageConditions, card.DeclarationNumber, card.DeclarationDate));
            // The trade GTIN comes from the multiplier-1 identifier, whose 13 digits are padded
            // with a leading zero to 14, both on the row and in the card.
            Assert.Equal(("04601234567890", "04601234567890"), (product.TradeGtin, card.TradeGtin));
            // GetAttributeValueByAttributeId reads the stored attribute back, and the DTO built
            // from the row sees the "ДА" flag as true.
            Assert.Equal("ГОСТ 31454-2012", product.GetAttributeValueByAttributeId(4404));
            Assert.True(ProductDto.FromModel(product).IsVetis);
            // A GTIN that is not in the catalogue makes the update fail.
            Assert.False(ProductsService.UpdateProductByKmtAttrs(Db.NewGtin(), kmt));
        }

        [Fact]
        public void ImportedCatalogue_ReplacesTheCategory_AndIsReadBackForExportUpToCategory10()
        {
            AssertImportAndExport<CrptNomenclatureMilk>(4);
            AssertImportAndExport<CrptNomenclatureWheelchairs>(8);
            AssertImportAndExport<CrptNomenclatureBio>(9);
            AssertImportAndExport<CrptNomenclatureAntiseptic>(10);
        }

        /// <summary>
        /// Each SaveProducts call with an int category replaces that whole category. After the two
        /// saves only the second card is read back, even though other tests also store cards in
        /// these categories.
        /// </summary>
        private static void AssertImportAndExport<T>(int categoryId) where T : CrptNomenclatureBase, new()
        {
            T first = new T { Gtin = Db.NewGtin(), Name = "Старый" }, second = new T { Gtin = Db.NewGtin(), Name = "Новый" };
            // import screen: the rows of the CSV
            Assert.True(ProductsService.SaveProducts(new List<T> { first }, categoryId, out string error), error);
            Assert.True(ProductsService.SaveProducts(new List<T> { second }, categoryId, out error), error);
            // export screen: CommonModel.SaveNomenclatureToFile<T> writes these rows
            var exported = ProductsService.GetProductsByCategory<T>(categoryId).ToList();
            Assert.Equal(new[] { (second.Gtin, "Новый") }, exported.Select(p => (p.Gtin, p.Name)));
        }

        [Fact]
        public void ImportedCatalogue_ThatFailsToSave_KeepsTheCategoryRows()
        {
            string kept = Db.NewGtin(), milk = Db.NewGtin();
            ProductsService.SaveProducts(new List<CrptNomenclatureBase> { new CrptNomenclatureMilk { Gtin = milk, Name = "Молоко" } }, CrptProductCategory.Milk, out _);
            Assert.True(ProductsService.SaveProducts(new List<CrptNomenclaturePerfum> { new CrptNomenclaturePerfum { Gtin = kept, Name = "Старый" } }, 6, out string error), error);

            // import screen: a perfume file that repeats a GTIN kept under milk
            var file = new List<CrptNomenclaturePerfum> { new CrptNomenclaturePerfum { Gtin = kept, Name = "Новый" }, new CrptNomenclaturePerfum { Gtin = milk, Name = "Духи" } };
            // The second row's GTIN already belongs to a milk product, so saving the file into
            // category 6 fails.
            Assert.False(ProductsService.SaveProducts(file, 6, out error));

            // The failed import leaves the earlier perfume row as it was. The null-conditional
            // reads turn a missing row into a failed comparison rather than an exception.
            Assert.Equal(("Старый", 6), (ProductsService.GetProductByGtin(kept, out error)?.Name, ProductsService.GetProductByGtin(kept, out error)?.ProductCategoryId ?? 0));
            // Saving only the first row succeeds and replaces the old name.
            Assert.True(ProductsService.SaveProducts(file.Take(1).ToList(), 6, out error), error);
            Assert.Equal("Новый", ProductsService.GetProductByGtin(kept, out error).Name);
        }

        [Fact]
        public void AvailableProducts_AreThoseWithOpenCodesOfTheMarkingModeAndPackType()
        {
            string unit = Db.NewGtin(), pack = Db.NewGtin(), idle = Db.NewGtin(), done = Db.NewGtin();
            var cards = new[] { (unit, 1), (pack, 6), (idle, 1), (done, 1) }
                .Select(p => (CrptNomenclatureBase)new CrptNomenclatureBeer { Gtin = p.Item1, Name = "Пиво", Multiplier = p.Item2 }).ToList();
            ProductsService.SaveProducts(cards, CrptProductCategory.Beer, out _);
            // Codes: unit has one code with status 0; pack has one with status 1 and a type-1 code
            // with status 2; done has only status 5; idle has none.
            Db.Save(Db.NewCode(unit, 0), Db.NewCode(pack, 1), Db.NewCode(pack, 2, type: 1), Db.NewCode(done, 5));
            // This local helper keeps only this test's four GTINs, sorted, from lists that also
            // hold other tests' products.
            string[] Mine(IEnumerable<BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.Product> list) =>
                list.Select(p => p.Gtin).Where(g => g == unit || g == pack || g == idle || g == done).OrderBy(g => g).ToArray();
            var sscc = new MarkingParameterDto("SSCC", "SSCC");
            var group = new MarkingParameterDto("Групповая", "GROUP");

            // With marking mode 0 in category 7, unit and pack are listed. Done, whose only code
            // has status 5, and idle, which has no codes, are not.
            Assert.Equal(new[] { unit, pack }.OrderBy(g => g), Mine(ProductsService.GetAviableProductsByCategory(7, 0, out string error)));
            // Mode 2 lists only pack, the only GTIN holding a type-1 code.
            Assert.Equal(new[] { pack }, Mine(ProductsService.GetAviableProductsByCategory(7, 2, out error)));
            // Mode 1 lists all four products, including idle, which has no codes.
            Assert.Equal(new[] { unit, pack, idle, done }.OrderBy(g => g), Mine(ProductsService.GetAviableProductsByCategory(7, 1, out error)));
            // For mode 2, both the SSCC and the group pack type give pack.
            Assert.Equal(new[] { pack }, Mine(ProductsService.GetAviableProductsByCategoryAndPackType(7, 2, sscc, out error)));
            Assert.Equal(new[] { pack }, Mine(ProductsService.GetAviableProductsByCategoryAndPackType(7, 2, group, out error)));
        }

        [Theory]
        [InlineData(true, 6, "SET")]
        [InlineData(false, 1, "UNIT")]
        [InlineData(false, 6, "GROUP")]
        public void CisType_FollowsSetFlagThenMultiplier(bool isSet, int multiplier, string cisType)
        {
            // The set flag decides first, so a set with multiplier 6 is SET. Otherwise multiplier
            // 1 gives UNIT and 6 gives GROUP.
            Assert.Equal(cisType, ProductsService.GetCisTypeByProduct(new ProductDto { IsSet = isSet, Multiplier = multiplier }));
        }
    }
}
