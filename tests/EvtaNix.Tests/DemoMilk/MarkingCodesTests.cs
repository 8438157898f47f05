/*
 * Each test starts the database, saves a milk product under a fresh GTIN with free codes through
 * DemoMilkData, and then calls OrdersService and ProductsService in the order the marking screen
 * does. It reads the rows back to check statuses, shift numbers, weights and which codes the
 * screen would list. Lookups go by the test's own GTIN, so rows that other tests leave in the
 * database do not enter the counts.
 */
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Util;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The codes of the marking screen, through the calls its view model makes: LoadGtins,
    /// LoadMarkingCodesByProduct and UpdateMcCounters (mode and pack type as arguments), printing
    /// (OnPrepareToPrint), the weight tail of weighed goods and reset (OnResetMarkingCodes).
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class MarkingCodesTests
    {
        [Fact]
        public void Print_MarksTheCodesPrintedWithTheirNumbersInTheShift()
        {
            // Started first, since every later step goes through the database services.
            Db.Start();
            string gtin = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(gtin);
            // Three free codes, so that after two are printed the test can check that exactly one
            // is still at status 0.
            DemoMilkData.SaveFreeCodes(gtin, 3);
            var packType = DemoMilkData.GroupPackType(4);

            // Category 4 and marking mode 0, with the GROUP pack type. Single on the fresh GTIN
            // fails the test if the product is missing from the offer or appears twice.
            Product product = ProductsService.GetAviableProductsByCategoryAndPackType(4, 0, packType, out string error).Single(p => p.Gtin == gtin);
            // Only status-0 codes are taken, and Take(2) leaves the third one free for the checks
            // below.
            var toPrint = OrdersService.GetMarkingCodesByProductAndMarkingTypeAndPackType(product, 0, packType, out error)
                .Where(mk => mk.StatusId == 0).Take(2).ToList();
            // The shift string is written as given onto each printed code, as the asserts below
            // check.
            Assert.True(OrdersService.UpdatePrintedMarkingCodes(toPrint, "150320240805", out error), error);

            // Ordering by CodeNumberInShift gives the print order back. The ids must then match
            // toPrint in list order, numbered 1 and 2.
            var printed = OrdersService.GetMarkingCodesByGtinAndStatus(gtin, 1, out error).OrderBy(mk => mk.CodeNumberInShift).ToList();
            Assert.Equal(toPrint.Select(mk => mk.MarkingCodeId), printed.Select(mk => mk.MarkingCodeId));
            Assert.Equal(new int?[] { 1, 2 }, printed.Select(mk => mk.CodeNumberInShift));
            Assert.All(printed, mk => Assert.Equal("150320240805", mk.ShiftNumber));
            Assert.All(printed, mk => Assert.False(string.IsNullOrEmpty(mk.PrintedTimestamp)));
            // Two codes at status 1 plus one still at status 0 account for all three saved codes.
            Assert.Single(OrdersService.GetMarkingCodesByGtinAndStatus(gtin, 0, out error));
            // Напечатанные коды остаются в списке экрана (статус ниже 3)
            Assert.Equal(3, OrdersService.GetMarkingCodesByProductAndMarkingTypeAndPackType(product, 0, packType, out error).Count());
        }

        [Fact]
        public void WeighedCode_CarriesItsWeight_AndResetFreesIt()
        {
            Db.Start();
            string gtin = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(gtin);
            Code code = DemoMilkData.SaveFreeCodes(gtin, 1).Single();
            string original = code.MarkingCode;

            // Как OnPrepareToPrint для весового товара: 2,5 кг с весов (ScaleWeight = 2500)
            code.MarkingCode = code.MarkingCode + DemoMilkData.Gs + "3103" + ((int)2500d).ToString().PadLeft(6, '0');
            // The tail added above is GS, AI 3103 and the grams padded to six digits: 2500 becomes
            // "3103002500", which Parse2Weight reads back as 2500.
            code.Weight = 2500d;
            // The new text is saved before printing, so the printed row already carries the
            // weight.
            Assert.True(OrdersService.UpdateMarkingCode(code, out string error), error);
            Assert.True(OrdersService.UpdatePrintedMarkingCodes(new[] { code }.ToList(), "1", out error), error);

            // Looked up by the full new text, weight element included.
            Code stored = OrdersService.GetMarkingCodeByMk(code.MarkingCode, out error);
            Assert.Equal(1, stored.StatusId);
            Assert.Equal(2500d, GS1.Parse2Weight(stored.MarkingCode));
            // Parse2String keeps only GTIN and serial, so the weight element does not change them.
            Assert.Equal(GS1.Parse2String(original), GS1.Parse2String(stored.MarkingCode));

            // After the reset the code is expected back at status 0 with its weight element gone,
            // as the asserts below check.
            Assert.True(OrdersService.ClearKM(out error), error);

            Code reset = OrdersService.GetMarkingCodesByGtinAndStatus(gtin, 0, out error).Single();
            Assert.Equal(0d, GS1.Parse2Weight(reset.MarkingCode));
            Assert.Equal(GS1.Parse2String(original), GS1.Parse2String(reset.MarkingCode));
        }

        [Fact]
        public void CodesList_FollowsMarkingModeAndPackType()
        {
            Db.Start();
            string gtin = DemoMilkData.NewGtin();
            DemoMilkData.SaveMilkProduct(gtin);
            // One code each of type 0, 1 and 2, plus a second type-0 code that is moved to status
            // 3.
            Code unit = DemoMilkData.SaveFreeCodes(gtin, 1).Single();
            Code sscc = DemoMilkData.SaveFreeCodes(gtin, 1, 1).Single();
            Code transport = DemoMilkData.SaveFreeCodes(gtin, 1, 2).Single();
            var sent = DemoMilkData.SaveFreeCodes(gtin, 1);
            // The code at status 3 must appear in no list below.
            Assert.True(OrdersService.UpdateMarkingCodesStatuses(sent, 3, out string error), error);
            Product product = ProductsService.GetProductByGtin(gtin, out error);
            var packTypes = MarkingParameterDto.GetAggregationPackTypes(4);
            var group = packTypes.Single(p => p.RequestName == "GROUP");
            var ssccPack = packTypes.Single(p => p.RequestName == "SSCC");

            // Ids of the listed codes that belong to this test's GTIN.
            string[] Listed(int markingMode, MarkingParameterDto packType) =>
                OrdersService.GetMarkingCodesByProductAndMarkingTypeAndPackType(product, markingMode, packType, out error)
                    .Where(mk => mk.Gtin == gtin).Select(mk => mk.MarkingCodeId).ToArray();

            // Mode 0 and mode 2 with GROUP list the type-0 code. Mode 1 and mode 2 with SSCC list
            // the type-1 code, and mode 3 lists the type-2 code.
            Assert.Equal(new[] { unit.MarkingCodeId }, Listed(0, group));
            Assert.Equal(new[] { sscc.MarkingCodeId }, Listed(1, group));
            Assert.Equal(new[] { unit.MarkingCodeId }, Listed(2, group));
            Assert.Equal(new[] { sscc.MarkingCodeId }, Listed(2, ssccPack));
            Assert.Equal(new[] { transport.MarkingCodeId }, Listed(3, group));
        }
    }
}
