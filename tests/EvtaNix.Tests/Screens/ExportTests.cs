using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The export screen (ExportViewModel.ExportMarkingCodes): the filter it fills and the codes
    /// OrdersService.GetMarkingCodesByFilter selects for it. The three code forms are all written
    /// from that list by CommonModel's writers, which open a WinForms save dialog first and so
    /// can't run here; the full form (CodeDto rows) is written and read back in ImportTests.
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class ExportTests
    {
        private static readonly DateTime Day = new DateTime(2023, 3, 15, 10, 30, 0);

        private static Code NewCode(string gtin, int status, int type, string shift, DateTime printed) => new Code
        {
            MarkingCodeId = Guid.NewGuid().ToString(),
            MarkingCode = ScreenData.MarkingCode(gtin),
            Gtin = gtin,
            StatusId = status,
            TypeId = type,
            ShiftNumber = shift,
            // the form UpdatePrintedMarkingCodes writes
            PrintedTimestamp = printed.ToString("yyyy-MM-dd HH:mm ")
        };

        /// <summary>
        /// Ids of the status list as the screen's CodeStatusWrapper gives them: -1 for "all", else
        /// the status number. The shift is ExportModel.ShiftNumber, "" when none is chosen.
        /// </summary>
        [Theory]
        [InlineData(-1, false, "", "a,b,c,d")]
        [InlineData(1, false, "", "a,c")]
        [InlineData(-1, true, "", "a,b")]
        [InlineData(-1, false, "2", "c,d")]
        [InlineData(1, true, "1", "a")]
        public void FilterSelectsTheCodesOfTheChosenProduct(int statusId, bool checkDate, string shift, string expected)
        {
            Db.Start();
            var gtin = ScreenData.NewGtin();
            var codes = new Dictionary<string, Code>
            {
                ["a"] = NewCode(gtin, 1, 0, "1", Day),
                ["b"] = NewCode(gtin, 5, 0, "1", Day.AddDays(1)),
                ["c"] = NewCode(gtin, 1, 0, "2", Day.AddDays(5)),
                ["d"] = NewCode(gtin, 0, 0, "2", Day.AddDays(-3)),
                // SSCC codes of the product are never exported: the screen sets TypeId 0
                ["sscc"] = NewCode(gtin, 1, 1, "1", Day)
            };
            Assert.True(OrdersService.SaveMarkingCodes(codes.Values.ToList(), out var error), error);

            var filter = new MarkingCodeFilter
            {
                BeginPrintedDate = Day.Date,
                EndPrintedDate = Day.Date.AddDays(1),
                Gtin = gtin,
                StatusId = statusId,
                CheckDate = checkDate,
                ShiftNumber = shift,
                TypeId = 0
            };
            var selected = OrdersService.GetMarkingCodesByFilter(filter, out error);

            Assert.Equal("Success", error);
            Assert.Equal(expected.Split(',').Select(k => codes[k].MarkingCodeId).OrderBy(id => id),
                selected.Select(c => c.MarkingCodeId).OrderBy(id => id));
        }

        [Fact]
        public void ShiftListAndAllProductsEntryFollowTheFilter()
        {
            Db.Start();
            var gtin = ScreenData.NewGtin();
            var other = ScreenData.NewGtin();
            Assert.True(OrdersService.SaveMarkingCodes(new List<Code>
            {
                NewCode(gtin, 1, 0, "7", Day), NewCode(gtin, 1, 0, "8", Day), NewCode(other, 1, 0, "9", Day)
            }, out var error), error);

            // LoadAviableShiftNumbers after OnChangeExportProduct: the product's shifts and the empty entry
            var filter = new MarkingCodeFilter { Gtin = gtin, StatusId = -1, ShiftNumber = "", TypeId = 0 };
            Assert.Equal(new[] { "", "7", "8" }, OrdersService.GetAviableShiftNumbersByFilter(filter, out error).OrderBy(s => s));

            // "Все продукты" has an empty Gtin: codes of every product are exported
            filter.Gtin = "";
            var all = OrdersService.GetMarkingCodesByFilter(filter, out error).Select(c => c.Gtin).ToList();
            Assert.Contains(gtin, all);
            Assert.Contains(other, all);
        }
    }
}
