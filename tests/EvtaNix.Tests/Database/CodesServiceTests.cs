/*
 * Runs OrdersService's marking-code operations on a SQLite database with the arguments the
 * marking, reports, import and export screens pass. It covers finding and validating scanned codes
 * in their stored form, duplicate checks, CSV import into existing rows, generating and storing
 * transport codes, writing statuses and report ids by report type, aggregation parent links,
 * printing data, filters and DTO round trips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>Marking codes in OrdersService, with the arguments the marking, reports, import and export screens pass.</summary>
    [Trait("Needs", "Sqlite")]
    public class CodesServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so Db.Start runs before every test.
        /// </summary>
        public CodesServiceTests() => Db.Start();

        /// <summary>
        /// The ids are sorted so that comparisons do not depend on the order in which a query
        /// returns rows.
        /// </summary>
        private static string[] Ids(IEnumerable<Code> codes) => codes.Select(c => c.MarkingCodeId).OrderBy(i => i).ToArray();

        /// <summary>
        /// This overload lets a test list codes directly.
        /// </summary>
        private static string[] Ids(params Code[] codes) => Ids(codes.AsEnumerable());

        // {0} = GTIN, {1} = serial, {2} = 18-digit SSCC
        [Theory]
        [InlineData("01{0}21{1}\u001d93dGVz", "01{0}21{1}\u001d93dGVz")] // as SUZ gave it
        [InlineData("01{0}21{1}", "01{0}21{1}\u001d93dGVz")]             // cut to AI 01+21 after a report
        [InlineData("{2}", "00{2}")]                                     // SSCC, scanned with AI 00
        public void ScannedCode_IsFoundAndValidatedInItsStoredForm(string stored, string scanned)
        {
            var gtin = Db.NewGtin();
            var code = Db.NewCode(gtin, 1);
            // Worked example: for a 14-digit GTIN the serial is "S" plus the GTIN, and the SSCC is
            // "1" + GTIN + "007", which is 18 digits.
            code.MarkingCode = string.Format(stored, gtin, "S" + gtin, "1" + gtin + "007");
            scanned = string.Format(scanned, gtin, "S" + gtin, "1" + gtin + "007");
            Db.Save(code);
            try
            {
                // Each stored form, including the cut 01+21 form, must lead back to the same row
                // from the scanned text.
                Assert.Equal(code.MarkingCodeId, OrdersService.GetMarkingCodeByMk(scanned, out string error)?.MarkingCodeId);
                // The marking screen validates the scan before it links the group (status 2);
                // it matches the stored text or the SSCC, not the cut form.
                Assert.Equal(stored != "01{0}21{1}", OrdersService.SetMarkingCodeStatus(scanned, 2, out error));
            }
            finally
            {
                // The finally block drops the code even if an assert fails, and the following
                // lookup confirms that it is gone.
                OrdersService.DropCodes(new List<Code> { code }, out _);
            }
            Assert.Null(OrdersService.GetMarkingCodeByMk(scanned, out _));
        }

        [Fact]
        public void DuplicateCheck_RefusesACodeAlreadyStoredInAnyGs1Form()
        {
            var gtin = Db.NewGtin();
            var stored = Db.Save(Db.NewCode(gtin, 0))[0];
            // again carries the same code as the stored row, but in the 01+21 text that
            // Parse2String gives, not the stored text.
            var again = new Code { MarkingCode = GS1.Parse2String(stored.MarkingCode) };
            var fresh = Db.NewCode(gtin, 0);

            // CheckMarkingCodes returns only the codes already stored in some GS1 form: again is
            // returned and fresh is not.
            Assert.Same(again, Assert.Single(OrdersService.CheckMarkingCodes(new List<Code> { again, fresh })));
            // SSCC and transport imports compare the raw text
            Assert.Empty(OrdersService.CheckSSCCCodes(new List<Code> { again, fresh }));
            // When the raw text is identical, the SSCC check does find the stored code.
            Assert.Single(OrdersService.CheckSSCCCodes(new List<Code> { new Code { MarkingCode = stored.MarkingCode } }));
        }

        [Fact]
        public void SaveCodesToTmp_ReplacesLocalRowsUpToStatus2_KeepsRowsPastIt_AndTakesOnlyKnownProducts()
        {
            var gtin = Db.NewGtin();
            // Only this GTIN is registered as a product, so the code of the other GTIN is skipped
            // on import.
            ProductsService.SaveProducts(new List<CrptNomenclatureBase> { new CrptNomenclatureMilk { Gtin = gtin, Name = "Молоко" } }, CrptProductCategory.Milk, out _);
            var printed = Db.NewCode(gtin, 1);
            var sent = Db.NewCode(gtin, 5);
            var otherSent = Db.NewCode(gtin, 4);
            Db.Save(printed, sent, otherSent);
            // Imported copies id, code, GTIN and order, and sets the imported status, UPD id,
            // shift and number in shift.
            Code Imported(Code c, int status) => new Code { MarkingCodeId = c.MarkingCodeId, MarkingCode = c.MarkingCode, Gtin = c.Gtin, OrderId = c.OrderId, TypeId = 0, StatusId = status, UpdId = "upd-" + gtin, ShiftNumber = "7", CodeNumberInShift = 3 };
            var fresh = Db.NewCode(gtin, 2);
            var unknown = Db.NewCode(Db.NewGtin(), 0);

            // the rows ImportFullMarkingCodes reads from an exported CSV
            var import = new List<Code> { Imported(printed, 4), Imported(sent, 0), Imported(otherSent, 6), Imported(fresh, 2), unknown };
            // SaveCodesToTmp gets a mix of rows: some at status 2 or lower, some past it, one new
            // row and one of an unknown product.
            Assert.True(OrdersService.SaveCodesToTmp(import, out string message), message);

            var rows = new[] { printed, sent, otherSent, fresh }.Select(c => Db.Load(c.MarkingCodeId)).ToList();
            // Worked trace: printed is stored at 1 and imported at 4, so it is replaced and
            // becomes 4; sent is stored at 5 and keeps 5; otherSent is stored at 4 and keeps 4;
            // fresh is imported at 2.
            Assert.Equal(new int?[] { 4, 5, 4, 2 }, rows.Select(r => r.StatusId));
            // Rows kept past status 2 get neither the UPD id nor the shift number from the import.
            Assert.Equal(new[] { "upd-" + gtin, null, null, "upd-" + gtin }, rows.Select(r => string.IsNullOrEmpty(r.UpdId) ? null : r.UpdId));
            Assert.Equal(new int?[] { 3, null, null, 3 }, rows.Select(r => r.CodeNumberInShift));
            // The code of the unregistered product was not stored.
            Assert.Null(OrdersService.GetMarkingCodeByMk(unknown.MarkingCode, out _));
        }

        [Fact]
        public void TransportCodes_CarryYyMMddDates_AndAreStoredWithTheGroupSeparator()
        {
            var gtin = Db.NewGtin();
            var order = new TransportCodesOrder { Gtin = gtin, ProductionDate = new DateTime(2024, 3, 15), ExpireDate = new DateTime(2024, 4, 1), BatchNumber = "42", Count = 2, StartSerial = 5 };

            // Worked example: Count 2 from StartSerial 5 gives serials 000005 and 000006; batch
            // "42" becomes 000042 after AI 10; both dates appear in yyMMdd form after AI 11 and AI
            // 17; '#' marks where the group separator goes.
            var codes = OrdersService.GetCodesByTransportCodesOrder(order);
            Assert.Equal(new[] { "01" + gtin + "11240315" + "17240401" + "10000042#21000005", "01" + gtin + "1124031517240401" + "10000042#21000006" },
                codes.Select(c => c.MarkingCode));
            Assert.True(OrdersService.SaveTransportMarkingCodes(codes, out string error), error);

            var stored = Db.Load(codes[1].MarkingCodeId);
            Assert.Equal(("01" + gtin + "112403151724040110000042\u001d21000006", 2, 0), (stored.MarkingCode, stored.TypeId ?? -1, stored.StatusId ?? -1));
            var gs1 = GS1.Parse(stored.MarkingCode);
            // GS1.Parse reads back each AI's value from the stored text.
            Assert.Equal(("240315", "240401", "000042", "000006"), (gs1["11"], gs1["17"], gs1["10"], gs1["21"]));
            // After saving, the SSCC check reports both generated codes as already present.
            Assert.Equal(2, OrdersService.CheckSSCCCodes(codes).Count);
        }

        [Theory]
        [InlineData(1, 3, 1)]   // utilisation (print) report, its codes get 3; document type 1
        [InlineData(2, 9, 3)]   // dropout report, 9; document type 3
        [InlineData(3, 12, 2)]  // aggregation report, 12; document type 2
        public void StatusAndReportId_GoToTheReportTypesColumn_AndFindTheCodesAgain(int reportTypeId, int status, int documentTypeId)
        {
            var gtin = Db.NewGtin();
            var codes = Db.Save(Db.NewCode(gtin, 2), Db.NewCode(gtin, 2), Db.NewCode(gtin, 2), Db.NewCode(gtin, 2));
            var report = Db.NewId();

            // The three setters address a code by its text, by a list of texts and by a list of
            // ids; the fourth code is left alone as a control.
            Assert.True(OrdersService.SetMarkingCodeStatusAndReportId(codes[0].MarkingCode, status, report, reportTypeId, out string error), error);
            Assert.True(OrdersService.SetMarkingCodeListStatusAndReportId(new[] { codes[1].MarkingCode }, status, report, reportTypeId, out error), error);
            Assert.True(OrdersService.SetMarkingCodeListStatusAndReportIdNew(new[] { codes[2].MarkingCodeId }, status, report, reportTypeId, out error), error);

            var rows = codes.Select(c => Db.Load(c.MarkingCodeId)).ToList();
            Assert.Equal(new int?[] { status, status, status, 2 }, rows.Select(r => r.StatusId));
            // reportTypeId picks the column by index reportTypeId - 1: print, dropout, then
            // aggregation.
            Assert.Equal(new[] { report, report, report, null }, rows.Select(r => new[] { r.PrintReportId, r.DropoutReportId, r.AggregationReportId }[reportTypeId - 1]));
            // The lookup takes a document type id, which is numbered differently from
            // reportTypeId, as the InlineData rows pair them.
            Assert.Equal(Ids(codes.Take(3)), Ids(OrdersService.GetMarkingCodesByReportAndReportType(report, documentTypeId, out error)));
            Assert.Contains(report, OrdersService.GetReportsListByGtin(gtin, reportTypeId, out error));
            Assert.DoesNotContain(report, OrdersService.GetReportsListByGtin(Db.NewGtin(), reportTypeId, out error));
            // For a code this test never saved, the setter returns false.
            Assert.False(OrdersService.SetMarkingCodeStatusAndReportId(Db.NewCode(gtin, 0).MarkingCode, status, report, reportTypeId, out _));
        }

        [Fact]
        public void ReportAnswers_SetStatusesByReportId_OverPackAndItsUnits()
        {
            var gtin = Db.NewGtin();
            var units = Db.Save(Db.NewCode(gtin, 2), Db.NewCode(gtin, 2));
            var pack = Db.Save(Db.NewCode(gtin, 2, type: 1))[0];
            string print = Db.NewId(), aggregation = Db.NewId(), put = Db.NewId();

            OrdersService.SetMarkingCodeListStatusAndReportIdNew(units.Select(u => u.MarkingCodeId).ToArray(), 3, print, 1, out _);
            // Updating by report id reaches every code carrying that print report id.
            Assert.True(OrdersService.UpdateMarkingCodesStatusByReportId(print, 6, out string error), error);
            // Truncating cuts the stored codes to the 01+21 text that Parse2String gives.
            Assert.True(OrdersService.TruncateMarkingCodesByReportId(print, 1, out error), error);
            Assert.Equal(GS1.Parse2String(units[0].MarkingCode), Db.Load(units[0].MarkingCodeId).MarkingCode);

            Assert.True(OrdersService.SaveAggregation(units, pack.MarkingCodeId, out error), error);
            // Only the pack gets the aggregation report id; the next update must also reach the
            // units linked under it.
            Assert.True(OrdersService.SetMarkingCodeListStatusAndAggregationReportIdNew(new List<Code> { pack }, 12, aggregation, out error), error);
            Assert.True(OrdersService.UpdateMarkingCodesStatusByAggregationReportIdNew(aggregation, 13, out error), error);
            // All three codes end at 13: the two units through their parent, and the pack itself.
            Assert.Equal(new int?[] { 13, 13, 13 }, units.Append(pack).Select(Db.Status));

            Assert.True(OrdersService.SetMarkingCodeListStatusAndPutReportIdNew(new List<Code> { pack }, 4, put, out error), error);
            Assert.Equal(new[] { put }, OrdersService.GetPutReportsListByGtin(gtin, out error));
            // The put report works the same way, moving the pack and its units to 5 together.
            Assert.True(OrdersService.UpdateMarkingCodesStatusByPutReportIdNew(put, 5, out error), error);
            Assert.Equal(new int?[] { 5, 5, 5 }, units.Append(pack).Select(Db.Status));
            // An empty report id matches nothing and returns false.
            Assert.False(OrdersService.UpdateMarkingCodesStatusByReportId("", 5, out error));
        }

        [Fact]
        public void Aggregation_RebindsChildren_AndGivesTheirGs1Forms()
        {
            var gtin = Db.NewGtin();
            var units = Db.Save(Db.NewCode(gtin, 2), Db.NewCode(gtin, 2), Db.NewCode(gtin, 2));
            var pack = Db.Save(Db.NewCode(gtin, 2, type: 1))[0];

            // marking screen: the scanned group code becomes the parent of the pending units
            var parent = OrdersService.GetMarkingCodeByMk(pack.MarkingCode, out string error);
            units[0].ParentMarkingCodeId = units[1].ParentMarkingCodeId = parent.MarkingCodeId;
            // UpdateMarkingCodes saves the parent links, here for the first two units only.
            Assert.True(OrdersService.UpdateMarkingCodes(units.Take(2).ToList(), out error), error);
            Assert.Equal(Ids(units[0], units[1]), Ids(OrdersService.GetMarkingCodesByParentId(pack.MarkingCodeId, out error)));

            // reports screen: the saved aggregation replaces the children
            Assert.True(OrdersService.SaveAggregation(units.Skip(1).ToList(), pack.MarkingCodeId, out error), error);
            Assert.Equal(Ids(units[1], units[2]), Ids(OrdersService.GetMarkingCodesByParentId(pack.MarkingCodeId, out error)));
            // GetSntinsByGroupCode returns the children in their Parse2String form.
            Assert.Equal(units.Skip(1).Select(u => GS1.Parse2String(u.MarkingCode)).OrderBy(s => s), OrdersService.GetSntinsByGroupCode(pack).OrderBy(s => s));
        }

        [Fact]
        public void EditedCodes_OneOfThemGone_ReportTheFailure_AndSaveTheRest()
        {
            var gtin = Db.NewGtin();
            var codes = Db.Save(Db.NewCode(gtin, 1), Db.NewCode(gtin, 1));
            // edit codes screen: its list was loaded before one of the codes was dropped
            OrdersService.DropCodes(codes.Take(1).ToList(), out _);
            codes.ForEach(c => c.StatusId = 2);

            // The update returns false, with an error other than "Success", because one row is
            // missing.
            Assert.False(OrdersService.UpdateMarkingCodes(codes, out string error));
            Assert.NotEqual("Success", error);
            // The remaining code is still saved with its new status.
            Assert.Equal(2, Db.Status(codes[1]));
        }

        [Fact]
        public void CodeDtos_ConvertBackToCodes_WithTheirOrderUpdAndPrintData()
        {
            var code = Db.NewCode(Db.NewGtin(), 1);
            code.UpdId = Db.NewId();
            // The timestamp, trailing space included, must survive the round trip unchanged.
            code.PrintedTimestamp = "2024-03-15 10:00 ";
            code.ShiftNumber = "S1";
            code.CodeNumberInShift = 4;

            var back = Assert.Single(CodeDto.ToModelList(CodeDto.FromModelList(new List<Code> { code })));
            Assert.Equal((code.OrderId, code.UpdId, code.PrintedTimestamp, code.ShiftNumber, code.CodeNumberInShift),
                (back.OrderId, back.UpdId, back.PrintedTimestamp, back.ShiftNumber, back.CodeNumberInShift));
        }

        [Fact]
        public void UpdatePrintedMarkingCodes_NumbersCodesInTheShift_AndTheExportDtoCarriesTheNumber()
        {
            var gtin = Db.NewGtin();
            var codes = Db.Save(Db.NewCode(gtin, 0), Db.NewCode(gtin, 0));

            // "12" is the shift number given to every code in the list.
            Assert.True(OrdersService.UpdatePrintedMarkingCodes(codes, "12", out string error), error);

            var rows = codes.Select(c => Db.Load(c.MarkingCodeId)).ToList();
            // Codes are numbered within the shift in list order, starting at 1, and set to status
            // 1.
            Assert.Equal(new[] { (1, "12", 1), (1, "12", 2) }, rows.Select(r => (r.StatusId ?? -1, r.ShiftNumber, r.CodeNumberInShift ?? -1)));
            // The print timestamp starts with the current date in yyyy-MM-dd form.
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), rows[0].PrintedTimestamp);
            // the full CSV export writes these DTOs (CommonModel.SaveFullCodesToFile)
            Assert.Equal(new int?[] { 1, 2 }, CodeDto.FromModelList(rows).Select(d => d.CodeNumberInShift));
        }

        [Fact]
        public void CodesFilter_SelectsByGtinStatusPrintDateAndShift()
        {
            var gtin = Db.NewGtin();
            // The fourth code has type 1; the others have type 0.
            var codes = new[] { Db.NewCode(gtin, 1), Db.NewCode(gtin, 1), Db.NewCode(gtin, 0), Db.NewCode(gtin, 1, type: 1) };
            string[] printed = { "2024-03-15 10:00 ", "2024-03-20 10:00 ", null, "2024-03-15 11:00 " };
            string[] shifts = { "S1", "S2", "S1", "S1" };
            for (var i = 0; i < codes.Length; i++) { codes[i].PrintedTimestamp = printed[i]; codes[i].ShiftNumber = shifts[i]; }
            Db.Save(codes);
            // as the export screen fills it
            var filter = new MarkingCodeFilter { Gtin = gtin, StatusId = 1, CheckDate = true, BeginPrintedDate = new DateTime(2024, 3, 14), EndPrintedDate = new DateTime(2024, 3, 15), TypeId = 0 };

            // Trace: only codes[0] matches status 1, type 0 and a print date in range. codes[1] is
            // printed later, codes[2] has status 0 and codes[3] has type 1. The end date includes
            // codes[0]'s 10:00 timestamp on that same day.
            Assert.Equal(Ids(codes[0]), Ids(OrdersService.GetMarkingCodesByFilter(filter, out string error)));
            filter.CheckDate = false;
            // With no date check and a status of -1, only GTIN and type filter, which leaves codes
            // 0 to 2.
            filter.StatusId = -1;
            Assert.Equal(Ids(codes.Take(3)), Ids(OrdersService.GetMarkingCodesByFilter(filter, out error)));
            // The shift list holds an empty entry alongside S1 and S2.
            Assert.Equal(new[] { "", "S1", "S2" }, OrdersService.GetAviableShiftNumbersByFilter(filter, out error).OrderBy(s => s));
            filter.ShiftNumber = "S2";
            // A shift number further narrows the filter to codes[1].
            Assert.Equal(Ids(codes[1]), Ids(OrdersService.GetMarkingCodesByFilter(filter, out error)));
        }

        [Fact]
        public void CodesByProduct_SelectByStatusesAndType()
        {
            var gtin = Db.NewGtin();
            var codes = Db.Save(Db.NewCode(gtin, 0), Db.NewCode(gtin, 2), Db.NewCode(gtin, 4), Db.NewCode(gtin, 2, type: 1), Db.NewCode(gtin, 1, type: 2));
            var product = new ProductDto { Gtin = gtin };

            // Here the result is codes 1 to 3 (statuses 2, 2 and 4; types 0 and 1); the status-0
            // code and the type-2 code are left out.
            Assert.Equal(Ids(codes[1], codes[2], codes[3]), Ids(OrdersService.GetMarkingCodesByProductDto(product, out string error)));
            // The status list {0, 4} with type 0 matches codes[0] and codes[2].
            Assert.Equal(Ids(codes[0], codes[2]), Ids(OrdersService.GetMarkingCodesByProductDtoAndStatusList(product, new List<int> { 0, 4 }, 0, out error)));
            // Status 2 with type 1 matches only the pack-type code.
            Assert.Equal(Ids(codes[3]), Ids(OrdersService.GetMarkingCodesByProductDtoAndStatus(product, 2, 1, out error)));
            // With type 0 this returns codes 0, 1 and 4, leaving out the status-4 code and the
            // type-1 code.
            Assert.Equal(Ids(codes[0], codes[1], codes[4]), Ids(OrdersService.GetMarkingCodesByProduct(new Product { Gtin = gtin }, 0, out error)));
        }
    }
}
