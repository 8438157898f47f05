/*
 * Replays the import screen's handling of each file kind against the database. Codes files are
 * turned into Code rows by ImportCodes and saved only when the duplicate check comes back empty.
 * Nomenclature and full-form files are written with CsvHelper in the export's semicolon form and
 * read back row by row. Each test calls Db.Start() first and uses fresh GTINs from ScreenData, so
 * rows stored by other tests don't collide. The codes test deletes its own rows in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using CsvHelper;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The import screen (ImportViewModel.OnOk) for each file kind, with the same service calls;
    /// the file forms are those the export screen writes (CommonModel's writers).
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class ImportTests
    {
        /// <summary>
        /// ImportMarkingCodes, ImportSSCCCodes, ImportTransportCodes: one Code per non-empty line,
        /// refused as a whole when the duplicate check finds one. Returns the duplicates.
        /// </summary>
        private static List<Code> ImportCodes(ImportType kind, string filePath, string productGtin, int statusId)
        {
            // Every code of one file gets this same new order id, while each code gets its own
            // code id.
            var orderId = Guid.NewGuid().ToString();
            var dataList = File.ReadAllLines(filePath).Where(l => !string.IsNullOrEmpty(l)).Select(line => new Code
            {
                MarkingCode = line,
                Gtin = kind == ImportType.MarkingCodes ? line.Substring(2, 14)
                    : kind == ImportType.SSCCCodes ? productGtin
                    : "0" + line.Substring(1, 12) + GS1.SignModulo("0" + line.Substring(1, 12)),
                OrderId = orderId,
                MarkingCodeId = Guid.NewGuid().ToString(),
                StatusId = statusId,
                TypeId = kind == ImportType.MarkingCodes ? 0 : kind == ImportType.SSCCCodes ? 1 : 2
            }).ToList();

            // Only marking codes go through CheckMarkingCodes; SSCC and box codes both use
            // CheckSSCCCodes.
            var duplicateCodes = kind == ImportType.MarkingCodes ? OrdersService.CheckMarkingCodes(dataList) : OrdersService.CheckSSCCCodes(dataList);
            if (duplicateCodes.Count == 0)
            {
                // Because saving waits for an empty duplicate list, a file with one known code
                // stores none of its new codes either.
                Assert.True(OrdersService.SaveMarkingCodes(dataList, out var error), error);
            }
            return duplicateCodes;
        }

        /// <summary>
        /// Takes the last count digits of a fresh GTIN, check digit included, so count must be 14
        /// or less or Substring throws. Two 9-digit parts after "00" make a 20-character SSCC line.
        /// </summary>
        private static string Digits(int count) => ScreenData.NewGtin().Substring(14 - count);

        [Theory]
        [InlineData(ImportType.MarkingCodes, 0)]
        [InlineData(ImportType.SSCCCodes, 1)]
        [InlineData(ImportType.TransportCodes, 2)]
        public void CodesFileIsImportedAndAFileRepeatingAStoredCodeIsRefused(ImportType kind, int typeId)
        {
            Db.Start();
            var gtin = ScreenData.NewGtin();
            // Raised before each box line, so the lines made in one test start with 1, 2, 3 and
            // stay distinct while all naming the same unit GTIN.
            var level = 0;
            Func<string> newLine =
                kind == ImportType.MarkingCodes ? () => ScreenData.MarkingCode(gtin)
                : kind == ImportType.SSCCCodes ? (Func<string>)(() => "00" + Digits(9) + Digits(9))
                // ITF-14 of a box: packing level, the 12 digits of the unit's GTIN, a check digit;
                // the import takes the unit's GTIN from it
                : () => (++level) + gtin.Substring(1, 12) + "0";
            // The empty middle entry checks that blank lines are skipped: only the first and third
            // lines end up stored.
            var first = new[] { newLine(), "", newLine() };

            try
            {
                // Every imported row gets status 1; an empty result means no duplicates were found
                // and the file was saved.
                Assert.Empty(ImportCodes(kind, ScreenData.TempFile(first), gtin, 1));

                var stored = ScreenData.CodesOfGtin(gtin);
                Assert.Equal(new[] { first[0], first[2] }.OrderBy(c => c), stored.Select(c => c.MarkingCode).OrderBy(c => c));
                Assert.All(stored, c => Assert.Equal((typeId, 1), (c.TypeId.Value, c.StatusId.Value)));

                // a marking code counts as stored by its GTIN and serial, whatever its check tail
                var repeated = kind == ImportType.MarkingCodes ? first[0].Replace("\u001d93ab12", "\u001d93zz99") : first[0];
                // A line never stored before. It must stay unsaved because its file also holds a
                // repeated code.
                var fresh = newLine();
                var duplicates = ImportCodes(kind, ScreenData.TempFile(new[] { fresh, repeated }), gtin, 1);

                // The duplicate list holds the repeated line as read from the file, so for marking
                // codes it is the variant with the changed tail, not the stored one.
                Assert.Equal(repeated, Assert.Single(duplicates).MarkingCode);
                Assert.DoesNotContain(fresh, ScreenData.CodesOfGtin(gtin).Select(c => c.MarkingCode));
            }
            finally
            {
                // a stored box code is no GS1 string: CheckMarkingCodes of later tests would fail on it
                ScreenData.RemoveCodesOfGtin(gtin);
            }
        }

        [Fact]
        public void NomenclatureFileWrittenByTheExportIsImportedIntoItsCategory()
        {
            Db.Start();
            const int perfumCategory = 6;
            // The second name contains the delimiter, so CsvHelper has to quote it on write and
            // unquote it on read for the names to compare equal. Its VolumeWeight is left null.
            var exported = new List<CrptNomenclaturePerfum>
            {
                new CrptNomenclaturePerfum { Gtin = ScreenData.NewGtin(), Name = "Духи", Brand = "Б1", Level = "trade-unit", Multiplier = 1, VolumeWeight = "50" },
                new CrptNomenclaturePerfum { Gtin = ScreenData.NewGtin(), Name = "Вода; туалетная", Brand = "Б2", Level = "trade-unit", Multiplier = 1 }
            };
            Assert.True(ProductsService.SaveProducts(exported, perfumCategory, out var error), error);

            // CommonModel.SaveNomenclatureToFile<CrptNomenclaturePerfum>(6, ...) after its dialog
            var path = Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N") + ".csv");
            using (var streamWriter = new StreamWriter(path))
            using (var csv = new CsvWriter(streamWriter))
            {
                csv.Configuration.Delimiter = ";";
                // Written from what the database holds, not from the list above, so the file
                // carries the stored form of each product.
                csv.WriteRecords(ProductsService.GetProductsByCategory<CrptNomenclaturePerfum>(perfumCategory).ToList());
            }
            // A product added after the export. The final check expects it gone, so the import
            // save has to leave the category holding only the file's rows.
            Assert.True(ProductsService.SaveProducts(new List<CrptNomenclaturePerfum> { new CrptNomenclaturePerfum { Gtin = ScreenData.NewGtin(), Name = "Другой" } },
                perfumCategory, out error), error);

            // ImportViewModel.ImportNomenclature<CrptNomenclaturePerfum> for category 6
            var dataList = new List<CrptNomenclaturePerfum>();
            using (var fs = new StreamReader(path, true))
            using (var reader = new CsvReader(fs))
            {
                reader.Configuration.Delimiter = ";";
                // CsvHelper needs the first row read and taken as the header before GetRecord can
                // map columns by name.
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    dataList.Add(reader.GetRecord<CrptNomenclaturePerfum>());
                }
            }
            Assert.True(ProductsService.SaveProducts(dataList, perfumCategory, out error), error);

            var products = ProductsService.GetProductsByCategory<CrptNomenclaturePerfum>(perfumCategory).OrderBy(p => p.Gtin).ToList();
            // The fields are compared as one concatenated string, so a null VolumeWeight and an
            // empty field read from the file both contribute nothing and compare equal.
            Assert.Equal(exported.OrderBy(p => p.Gtin).Select(p => p.Gtin + p.Name + p.Brand + p.VolumeWeight), products.Select(p => p.Gtin + p.Name + p.Brand + p.VolumeWeight));
        }

        [Fact]
        public void FullFormFileUpdatesEarlyCodesKeepsAdvancedOnesAndSkipsUnknownProducts()
        {
            Db.Start();
            var gtin = ScreenData.NewGtin();
            var unknownGtin = ScreenData.NewGtin();
            // Only gtin is stored as a product; unknownGtin never is, which is what makes its code
            // belong to an unknown product.
            ScreenData.SaveProduct(gtin);
            Code code(string g, int status, string shift) => new Code
            {
                MarkingCodeId = Guid.NewGuid().ToString(), MarkingCode = ScreenData.MarkingCode(g), Gtin = g, StatusId = status, TypeId = 0,
                ShiftNumber = shift, OrderId = "o", ParentMarkingCodeId = "p", PrintedTimestamp = "2023-03-15 10:30 "
            };
            // Stored with status 1 and status 5, both in shift 1; the file later sends them as
            // status 2 and status 5 in shift 2.
            var printed = code(gtin, 1, "1");
            var putInCirculation = code(gtin, 5, "1");
            Assert.True(OrdersService.SaveMarkingCodes(new List<Code> { printed, putInCirculation }, out var error), error);

            // the file another installation exported: the printed code validated there, the
            // advanced code with another shift, a new code and a code of a product not kept here
            var validatedThere = code(gtin, 2, "2");
            // Same id and code string as the stored status-1 row, so the file's status 2 and shift
            // 2 apply to it.
            validatedThere.MarkingCodeId = printed.MarkingCodeId;
            validatedThere.MarkingCode = printed.MarkingCode;
            var advancedThere = code(gtin, 5, "2");
            // Only the id is shared with the stored row; the code string is freshly generated.
            advancedThere.MarkingCodeId = putInCirculation.MarkingCodeId;
            var fresh = code(gtin, 0, "3");
            var ofUnknownProduct = code(unknownGtin, 0, "3");

            // CommonModel.SaveFullCodesToFile after its dialog
            var path = Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N") + ".csv");
            using (var streamWriter = new StreamWriter(path))
            using (var csv = new CsvWriter(streamWriter))
            {
                csv.Configuration.Delimiter = ";";
                // CodeDto.FromModelList gives the columns that are read back below as CodeDto
                // records.
                csv.WriteRecords(CodeDto.FromModelList(new List<Code> { validatedThere, advancedThere, fresh, ofUnknownProduct }));
            }

            // ImportViewModel.ImportFullMarkingCodes
            var dataList = new List<Code>();
            using (var fs = new StreamReader(path, true))
            using (var reader = new CsvReader(fs))
            {
                reader.Configuration.Delimiter = ";";
                reader.Read();
                reader.ReadHeader();
                while (reader.Read())
                {
                    var codeDto = reader.GetRecord<CodeDto>();
                    dataList.Add(new Code
                    {
                        Gtin = codeDto.Gtin, MarkingCode = codeDto.MarkingCode, MarkingCodeId = codeDto.MarkingCodeId,
                        ParentMarkingCodeId = codeDto.ParentMarkingCodeId, StatusId = codeDto.StatusId, TypeId = codeDto.TypeId,
                        DropoutReportId = codeDto.DropoutReportId, PutReportId = codeDto.PutReportId, UpdId = codeDto.UpdId,
                        AggregationReportId = codeDto.AggregationReportId, OrderId = codeDto.OrderId, ShiftNumber = codeDto.ShiftNumber,
                        CodeNumberInShift = codeDto.CodeNumberInShift, PrintedTimestamp = codeDto.PrintedTimestamp, PrintReportId = codeDto.PrintReportId
                    });
                }
            }
            // The assertions below pin what SaveCodesToTmp leaves stored. A status-1 code takes
            // the file's status and shift, while a status-5 code keeps its own. A new code of a
            // known product is added with its fields, and a code of an unstored product is
            // dropped.
            Assert.True(OrdersService.SaveCodesToTmp(dataList, out error), error);

            var stored = ScreenData.CodesOfGtin(gtin).ToDictionary(c => c.MarkingCodeId);
            // Exactly three rows exist for gtin: the two stored ones plus fresh, with no extra row
            // for the ids the file repeated.
            Assert.Equal(new[] { printed.MarkingCodeId, putInCirculation.MarkingCodeId, fresh.MarkingCodeId }.OrderBy(i => i), stored.Keys.OrderBy(i => i));
            Assert.Equal((2, "2"), (stored[printed.MarkingCodeId].StatusId.Value, stored[printed.MarkingCodeId].ShiftNumber));
            Assert.Equal((5, "1"), (stored[putInCirculation.MarkingCodeId].StatusId.Value, stored[putInCirculation.MarkingCodeId].ShiftNumber));
            var imported = stored[fresh.MarkingCodeId];
            Assert.Equal(new[] { fresh.MarkingCode, "o", "p", "3", "2023-03-15 10:30 " },
                new[] { imported.MarkingCode, imported.OrderId, imported.ParentMarkingCodeId, imported.ShiftNumber, imported.PrintedTimestamp });
            // ofUnknownProduct was in the file, but nothing is stored under its GTIN.
            Assert.Empty(ScreenData.CodesOfGtin(unknownGtin));
        }
    }
}
