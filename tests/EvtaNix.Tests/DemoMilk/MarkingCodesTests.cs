using System;
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The codes of the marking screen, through the calls its view model makes: LoadGtins,
    /// LoadMarkingCodesByProduct and UpdateMcCounters (mode and pack type as arguments), printing
    /// (OnPrepareToPrint), the weight tail of weighed goods, reset (OnResetMarkingCodes) and
    /// transport codes (mode 3).
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class MarkingCodesTests
    {
        [Fact]
        public void Print_MarksTheCodesPrintedWithTheirNumbersInTheShift()
        {
            DemoMilkData.OpenDatabase();
            string gtin = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(gtin);
            DemoMilkData.SaveFreeCodes(gtin, 3);
            var packType = DemoMilkData.GroupPackType(4);

            Product product = ProductsService.GetAviableProductsByCategoryAndPackType(4, 0, packType, out string error).Single(p => p.Gtin == gtin);
            var toPrint = OrdersService.GetMarkingCodesByProductAndMarkingTypeAndPackType(product, 0, packType, out error)
                .Where(mk => mk.StatusId == 0).Take(2).ToList();
            Assert.True(OrdersService.UpdatePrintedMarkingCodes(toPrint, "150320240805", out error), error);

            var printed = OrdersService.GetMarkingCodesByGtinAndStatus(gtin, 1, out error).OrderBy(mk => mk.CodeNumberInShift).ToList();
            Assert.Equal(toPrint.Select(mk => mk.MarkingCodeId), printed.Select(mk => mk.MarkingCodeId));
            Assert.Equal(new int?[] { 1, 2 }, printed.Select(mk => mk.CodeNumberInShift));
            Assert.All(printed, mk => Assert.Equal("150320240805", mk.ShiftNumber));
            Assert.All(printed, mk => Assert.False(string.IsNullOrEmpty(mk.PrintedTimestamp)));
            Assert.Single(OrdersService.GetMarkingCodesByGtinAndStatus(gtin, 0, out error));
            // Напечатанные коды остаются в списке экрана (статус ниже 3)
            Assert.Equal(3, OrdersService.GetMarkingCodesByProductAndMarkingTypeAndPackType(product, 0, packType, out error).Count());
        }

        [Fact]
        public void AvailableProducts_FollowModeAndFreeCodes()
        {
            DemoMilkData.OpenDatabase();
            string unit = DemoMilkData.NewGtin(), group = DemoMilkData.NewGtin(), spent = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(unit);
            DemoMilkData.SaveMilkProduct(group, 6);
            DemoMilkData.SaveMilkProduct(spent);
            DemoMilkData.SaveFreeCodes(unit, 1);
            DemoMilkData.SaveFreeCodes(group, 1);
            var sent = DemoMilkData.SaveFreeCodes(spent, 1);
            Assert.True(OrdersService.UpdateMarkingCodesStatuses(sent, 3, out string error), error);
            var packType = DemoMilkData.GroupPackType(4);

            var single = ProductsService.GetAviableProductsByCategoryAndPackType(4, 0, packType, out error).Select(p => p.Gtin).ToList();
            var groups = ProductsService.GetAviableProductsByCategoryAndPackType(4, 2, packType, out error).Select(p => p.Gtin).ToList();
            var any = ProductsService.GetAviableProductsByCategoryAndPackType(4, 1, packType, out error).Select(p => p.Gtin).ToList();

            Assert.Contains(unit, single);
            Assert.Contains(group, single);
            Assert.DoesNotContain(spent, single);
            Assert.Equal(new[] { group }, groups.Intersect(new[] { unit, group, spent }));
            Assert.Empty(new[] { unit, group, spent }.Except(any));
        }

        [Fact]
        public void WeighedCode_CarriesItsWeight_AndResetFreesIt()
        {
            DemoMilkData.OpenDatabase();
            string gtin = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(gtin);
            Code code = DemoMilkData.SaveFreeCodes(gtin, 1).Single();
            string original = code.MarkingCode;

            // Как OnPrepareToPrint для весового товара: 2,5 кг с весов (ScaleWeight = 2500)
            code.MarkingCode = code.MarkingCode + DemoMilkData.Gs + "3103" + ((int)2500d).ToString().PadLeft(6, '0');
            code.Weight = 2500d;
            Assert.True(OrdersService.UpdateMarkingCode(code, out string error), error);
            Assert.True(OrdersService.UpdatePrintedMarkingCodes(new[] { code }.ToList(), "1", out error), error);

            Code stored = OrdersService.GetMarkingCodeByMk(code.MarkingCode, out error);
            Assert.Equal(1, stored.StatusId);
            Assert.Equal(2500d, GS1.Parse2Weight(stored.MarkingCode));
            Assert.Equal(GS1.Parse2String(original), GS1.Parse2String(stored.MarkingCode));

            Assert.True(OrdersService.ClearKM(out error), error);

            Code reset = OrdersService.GetMarkingCodesByGtinAndStatus(gtin, 0, out error).Single();
            Assert.Equal(0d, GS1.Parse2Weight(reset.MarkingCode));
            Assert.Equal(GS1.Parse2String(original), GS1.Parse2String(reset.MarkingCode));
        }

        [Fact]
        public void TransportCodes_AreNumberedFromStartSerial_SavedWithGs_AndListedInMode3()
        {
            DemoMilkData.OpenDatabase();
            string gtin = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(gtin);
            var order = new TransportCodesOrder
            {
                Gtin = gtin,
                ProductionDate = new DateTime(2024, 3, 15),
                ExpireDate = new DateTime(2024, 3, 25),
                BatchNumber = "42",
                StartSerial = 5,
                Count = 3
            };

            var codes = OrdersService.GetCodesByTransportCodesOrder(order);
            Assert.True(OrdersService.SaveTransportMarkingCodes(codes, out string error), error);

            Product product = ProductsService.GetProductByGtin(gtin, out error);
            var listed = OrdersService.GetMarkingCodesByProductAndMarkingTypeAndPackType(product, 3, DemoMilkData.GroupPackType(4), out error)
                .OrderBy(mk => mk.MarkingCode).ToList();
            Assert.Equal(3, listed.Count);
            Assert.All(listed, mk => Assert.Equal(2, mk.TypeId));
            Assert.All(listed, mk => Assert.Equal(0, mk.StatusId));
            Assert.All(listed, mk => Assert.DoesNotContain("#", mk.MarkingCode));
            for (int i = 0; i < 3; i++)
            {
                GS1 gs1 = GS1.Parse(listed[i].MarkingCode);
                Assert.Equal(gtin, gs1["01"]);
                Assert.Equal("000042", gs1["10"]);
                Assert.Equal((5 + i).ToString("000000"), gs1["21"]);
            }
        }
    }
}
