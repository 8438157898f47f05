/*
 * Each test replays one report handler for milk. Codes are ordered from the fixture's SUZ server
 * through NewCodes and stored by SaveCodes at a chosen status. They are sent in a report whose id
 * is stamped onto the rows and recorded as a document. RefreshStatuses then polls the servers and
 * moves the rows to the status the outcome calls for. Db reads each row back to check its status,
 * report id and stored text. RefreshStatuses walks every report of MilkGtin in the shared
 * database, so reports of other tests are polled too, and errors on single reports are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Suz;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents.Utilisation;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders;
using BraroLin.DraleRa.EvtaNix.DataBase;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Util;
using EvtaNix.Tests.Connector;
using Newtonsoft.Json;
using Xunit;
using static EvtaNix.Tests.Connector.CrptServerFixture;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The report screen's jobs (ReportsViewModel, category 4 milk) below the WPF layer: the same service
    /// and connector calls with the same arguments as its handlers, against the stand-in and the database.
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class ReportsTests : IClassFixture<CrptServerFixture>
    {
        /// <summary>
        /// Category id of milk, as the services and the ISMP document calls take it.
        /// </summary>
        private const int Milk = 4;
        /// <summary>
        /// A second GTIN that the fixture's server also issues codes for; here it supplies the
        /// group pack's code.
        /// </summary>
        private const string KefirGtin = "04607022100112";
        /// <summary>
        /// The product that the listing queries use: the fixture's milk GTIN with multiplier 1.
        /// </summary>
        private static readonly ProductDto Product = new ProductDto { Gtin = MilkGtin, Multiplier = 1 };
        private readonly CrptServerFixture _f;
        private readonly SuzProcessor _suz;
        private readonly IsmpProcessor _ismp;

        /// <summary>
        /// Each test gets a milk SUZ processor and an ISMP processor from the shared fixture, and
        /// the database is started before the test body runs.
        /// </summary>
        public ReportsTests(CrptServerFixture fixture)
        {
            _f = fixture;
            _suz = fixture.Suz(CrptProductCategory.Milk);
            _ismp = fixture.Ismp();
            // Fully qualified, because Db is also the name of this class's row reader.
            EvtaNix.Tests.Db.Start();
        }

        [Theory]
        [InlineData(false, 6)]   // accepted: "принят отчет о нанесении", codes cut to 01+GTIN+21+serial
        [InlineData(true, 7)]    // codes already applied elsewhere: report REJECTED, "ошибка отчета о нанесении"
        public void ApplicationReport_StampsPrintedCodes_AndTheRefreshGivesTheReportsOutcome(bool appliedBefore, int expected)
        {
            // When appliedBefore is set, the same codes are reported once directly, so the report
            // below meets codes that were already applied.
            var codes = SaveCodes(1, NewCodes(MilkGtin, 3));
            if (appliedBefore)
                _suz.PostUtilization(out _, out _, JsonConvert.SerializeObject(new UtilisationReportDtoMilk { UsageType = "PRINTED", Sntins = Texts(codes), ParticipantId = Inn }, AppJson));
            // Index 0 with usage type PRINTED offers statuses 1, 3 and 7
            Assert.Subset(Offered(1, 3, 7), Ids(codes).ToHashSet());

            // OnPutPrintReport, fewer than 1000 codes: one chunk
            var report = new UtilisationReportDtoMilk
            {
                Capacity = "", CisType = ProductsService.GetCisTypeByProduct(Product), ExpDate = DateTime.Now.ToString("yyMMdd"),
                UsageType = "PRINTED", UsedInProduction = 0, ParticipantId = Inn, Sntins = Texts(codes),
            };
            // The returned reportId is what stamps the rows and names the document.
            Assert.True(_suz.PostUtilization(out string error, out string reportId, JsonConvert.SerializeObject(report, AppJson)), error);
            // Rows move to status 3 with reportId in PrintReportId, as the next assert reads.
            Assert.True(OrdersService.SetMarkingCodeListStatusAndReportIdNew(Ids(codes), 3, reportId, 1, out error), error);
            // Document type 1 stands for the application report here.
            Assert.True(DocumentsService.CreateDocument(Document(reportId, 1), out error), error);
            Assert.All(codes, c => Assert.Equal((3, reportId), (Db(c).StatusId, Db(c).PrintReportId)));

            RefreshStatuses();

            // Accepted gives status 6 with the text cut to GTIN and serial by
            // TruncateMarkingCodesByReportId. Rejected gives status 7 and keeps the full text.
            Assert.All(codes, c => Assert.Equal((expected, appliedBefore ? c.MarkingCode : GS1.Parse2String(c.MarkingCode)), (Db(c).StatusId, Db(c).MarkingCode)));
            // Only rejected codes are offered again under statuses 1, 3 and 7; accepted codes at 6
            // drop out of that list.
            Assert.Equal(appliedBefore, Offered(1, 3, 7).Overlaps(Ids(codes)));
        }

        [Fact]
        public void GroupAggregation_StoresThePackWithItsItems_SendsIt_AndTheRefreshMarksItAccepted()
        {
            // Two milk codes become the pack's items; a single code of the second GTIN is the pack
            // itself.
            var items = SaveCodes(1, NewCodes(MilkGtin, 2));
            var pack = SaveCodes(1, NewCodes(KefirGtin, 1)).Single();

            // OnSaveAggregation, then the pack's items as OnChangeReportPackCode loads them
            Assert.True(OrdersService.SaveAggregation(items, pack.MarkingCodeId, out string error), error);
            // Both sides are sorted, so the check does not depend on the order the rows come back
            // in.
            Assert.Equal(Ids(items).OrderBy(i => i), OrdersService.GetMarkingCodesByParentId(pack.MarkingCodeId, out error).Select(c => c.MarkingCodeId).OrderBy(i => i));

            // OnPutGroupAggregationReport, pack type GROUP
            var sntins = OrdersService.GetSntinsByGroupCode(pack);
            // The unit serial is the pack's GTIN and serial with any GS character taken out.
            var serial = GS1.Parse2String(pack.MarkingCode).Replace("\u001d", "");
            var document = new AggregationReportDocument
            {
                ParticipantId = Inn,
                AggregationUnits = new[] { new AggregationUnit { AggregationType = "AGGREGATION", Sntins = sntins, AggrigationUnitCapacity = sntins.Length, AggregatedItemsCount = sntins.Length, UnitSerialNumber = serial } },
            };
            // The aggregation document carries one unit with its capacity and item count equal to
            // the number of sntins.
            Assert.True(_suz.PostAggregation(out error, out string reportId, JsonConvert.SerializeObject(document, AppJson)), error);
            Assert.True(DocumentsService.CreateDocument(Document(reportId, 2), out error), error);
            // Only the pack is passed, yet the assert below expects its items to get status 12 and
            // the report id as well.
            Assert.True(OrdersService.SetMarkingCodeListStatusAndAggregationReportIdNew(new List<Code> { pack }, 12, reportId, out error), error);
            Assert.All(items.Append(pack), c => Assert.Equal((12, reportId), (Db(c).StatusId, Db(c).AggregationReportId)));
            // OnGetAggregationInfo on an item
            Assert.Equal(items.Select(c => GS1.Parse2String(c.MarkingCode)).OrderBy(k => k),
                _suz.GetAggregationInfo(out error, GS1.Parse2String(items[0].MarkingCode)).aggregationUnit.sntins.OrderBy(k => k));

            // Report type 3 is polled here, and its success path sets status 13.
            RefreshStatuses();

            // Pack and items all move together to 13.
            Assert.All(items.Append(pack), c => Assert.Equal(13, Db(c).StatusId));
        }

        [Fact]
        public void DropoutReport_StampsItsCodes_AndTheRefreshTakesThemOut()
        {
            var codes = SaveCodes(1, NewCodes(MilkGtin, 2));

            // OnPutDropoutReport
            var document = new DropoutDocument { DropoutReason = "DEFECT", Sntins = Texts(codes) };
            // Method name as the processor spells it; it returns the dropout report's id.
            Assert.True(_suz.PostDropuot(out string error, out string reportId, JsonConvert.SerializeObject(document, AppJson)), error);
            Assert.True(DocumentsService.CreateDocument(Document(reportId, 3), out error), error);
            // This variant takes code texts rather than ids. It sets status 9 and files the id
            // under report type 2, the type that RefreshStatuses polls for dropouts.
            Assert.True(OrdersService.SetMarkingCodeListStatusAndReportId(Texts(codes), 9, reportId, 2, out error), error);
            Assert.All(codes, c => Assert.Equal((9, reportId), (Db(c).StatusId, Db(c).DropoutReportId)));

            RefreshStatuses();

            // Status 10 is what the dropout pass sets on a successful receipt.
            Assert.All(codes, c => Assert.Equal(10, Db(c).StatusId));
        }

        [Theory]
        [InlineData("LP_INTRODUCE_GOODS", true, 5)]
        [InlineData("LP_INTRODUCE_OST", true, 5)]
        [InlineData("LK_CONTRACT_COMMISSIONING", true, 5)]
        [InlineData("LP_INTRODUCE_GOODS", false, 8)]   // a code never issued: CHECKED_NOT_OK
        public void PutIntoCirculation_ReturnsTheDocument_AndTheRefreshFindsIt(string docType, bool issued, int expected)
        {
            // Issued codes come from an order. Otherwise the text has the milk GTIN and a
            // six-character random serial that the server never issued, which is expected to come
            // back CHECKED_NOT_OK.
            var texts = issued ? NewCodes(MilkGtin, 2) : new[] { "01" + MilkGtin + "21" + Guid.NewGuid().ToString("N").Substring(0, 6) + "\u001d93abcd" };
            // Saved at status 6, the state that an accepted application report leaves.
            var codes = SaveCodes(6, texts);
            Assert.Subset(Offered(6, 4, 8, 13), Ids(codes).ToHashSet());

            // OnPutToRecilculation: the document of the release method's type, codes without tails
            var cert = new[] { new CertificateInfo { CertificateDate = "2024-01-10", CertificateType = "CONFORMITY_CERTIFICATE", CertificateNumber = "РОСС RU.0001" } };
            // Both PutToRecilculationDocument branches share these items and differ only in the
            // code field: Uit for contract commissioning, UitCode for own production.
            var items = codes.Select(c => new PutToRecilculationProductItem { VsdNumber = "", ProductionDate = "2024-03-15", TnvedCode = "0401209900", Certificates = cert }).ToArray();
            object document;
            // The stock document type has its own item class, with the cut code in Ki.
            if (docType == "LP_INTRODUCE_OST")
                document = new PutToRecilculationStockDocument { TradeParticipantInn = Inn, ProductList = codes.Select(c => new PutToRecilculationStockProductItem
                {
                    CertificateType = cert[0].CertificateType, CertificateNumber = cert[0].CertificateNumber, CertificateDate = cert[0].CertificateDate, Ki = GS1.Parse2String(c.MarkingCode),
                }).ToArray() };
            else if (docType == "LK_CONTRACT_COMMISSIONING")
            {
                for (int i = 0; i < codes.Count; i++) items[i].Uit = GS1.Parse2String(codes[i].MarkingCode);
                document = new PutToRecilculationDocument { ParticipantInn = Inn, ProducerInn = Inn, OwnerInn = Inn, ProductionOrder = "CONTRACT_PRODUCTION", ProductList = items };
            }
            else
            {
                for (int i = 0; i < codes.Count; i++) items[i].UitCode = GS1.Parse2String(codes[i].MarkingCode);
                document = new PutToRecilculationDocument { ParticipantInn = Inn, ProducerInn = Inn, OwnerInn = Inn, TradeParticipantInn = Inn, ProductionType = "OWN_PRODUCTION", Products = items };
            }
            // The response body is the document id, which is used as the put report id.
            var result = _ismp.PutDocument(JsonConvert.SerializeObject(document, AppJson), Milk, docType).Body;
            Assert.True(DocumentsService.CreateDocument(Document(result, 4), out string error), error);
            // Status 4 with the id in PutReportId.
            Assert.True(OrdersService.SetMarkingCodeListStatusAndPutReportIdNew(codes, 4, result, out error), error);
            Assert.All(codes, c => Assert.Equal((4, result), (Db(c).StatusId, Db(c).PutReportId)));
            // Listing by GTIN is how RefreshStatuses finds this document.
            Assert.Contains(result, OrdersService.GetPutReportsListByGtin(MilkGtin, out error));

            RefreshStatuses();

            // CHECKED_OK gives status 5 and the cut text; CHECKED_NOT_OK gives status 8 and leaves
            // the text unchanged.
            Assert.All(codes, c => Assert.Equal((expected, issued ? GS1.Parse2String(c.MarkingCode) : c.MarkingCode), (Db(c).StatusId, Db(c).MarkingCode)));
        }

        [Fact]
        public void Withdrawal_SendsAGtinReceiptOfTheProduct()
        {
            // OnRemoveFromRecilculation
            var document = new RemoveDocument
            {
                Inn = Inn, BuyerInn = "", DocumentDate = "2024-03-15", RemoveDate = "2024-03-15", RemoveReason = "DESTRUCTION",
                DocumentName = "", DocumentNumber = "", WithdrawalTypeOther = "", DocumentType = "DESTRUCTION_ACT",
                Products = new[] { new RemoveFromRecilculationProductItem { Gtin = MilkGtin, GtinQuantity = 2, ProductCost = 150 } },
            };
            // The body is the document number, which GetDocument reads back below.
            var number = _ismp.PutDocument(JsonConvert.SerializeObject(document, AppJson), Milk, "LK_GTIN_RECEIPT").Body;

            Assert.Equal("CHECKED_OK", JsonConvert.DeserializeObject<PutRecilculationResponse>(_ismp.GetDocument(Milk, number).Body).Result.Single().Status);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]   // stored cut to 01+GTIN+21+serial after an accepted application report
        public void Scanner_FindsTheStoredCodeOfAScannedFullCode(bool storedCut)
        {
            var scanned = NewCodes(MilkGtin, 1).Single();
            // The row is stored either as the full text or cut to GTIN and serial. The lookup by
            // the full scanned text must find it in both cases.
            var code = SaveCodes(1, new[] { storedCut ? GS1.Parse2String(scanned) : scanned }).Single();

            // ScanerThreadProc's lookup before AddMarkingCodeByCode
            Assert.Equal(code.MarkingCodeId, OrdersService.GetMarkingCodeByMk(scanned, out string error)?.MarkingCodeId);
        }

        /// <summary>OnUpdateCodeStatuses for category 4: the same calls in the same order.</summary>
        private void RefreshStatuses()
        {
            // Application reports (type 1): success sets 6 and cuts the text, a failed receipt
            // sets 7, and a rejected report also sets 7.
            SuzPass(1, r => { OrdersService.UpdateMarkingCodesStatusByReportId(r, 6, out _); OrdersService.TruncateMarkingCodesByReportId(r, 1, out _); },
                r => OrdersService.UpdateMarkingCodesStatusByReportId(r, 7, out _), 7);
            // Dropout reports (type 2): success sets 10, and failure or rejection sets 11.
            SuzPass(2, r => OrdersService.UpdateMarkingCodesStatusByReportId(r, 10, out _), r => OrdersService.UpdateMarkingCodesStatusByReportId(r, 11, out _), 11);
            // Aggregation reports (type 3): success sets 13 by aggregation report id, and failure
            // or rejection sets 14.
            SuzPass(3, r => OrdersService.UpdateMarkingCodesStatusByAggregationReportIdNew(r, 13, out _),
                r => OrdersService.UpdateMarkingCodesStatusByAggregationReportIdNew(r, 14, out _), 14);
            // Put reports are checked at ISMP, not SUZ, by the first entry of the document's
            // result.
            foreach (string putReport in OrdersService.GetPutReportsListByGtin(MilkGtin, out _))
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<PutRecilculationResponse>(_ismp.GetDocument(Milk, putReport).Body).Result.FirstOrDefault().Status;
                    if (result == "CHECKED_OK")
                    {
                        // Success sets 5 and then cuts the codes, with report type 2 passed to the
                        // truncation.
                        OrdersService.UpdateMarkingCodesStatusByPutReportIdNew(putReport, 5, out _);
                        OrdersService.TruncateMarkingCodesByReportId(putReport, 2, out _);
                    }
                    if (result == "CHECKED_NOT_OK") OrdersService.UpdateMarkingCodesStatusByPutReportIdNew(putReport, 8, out _);
                }
                catch { }   // a document this stand-in does not know (another test class's)
            }
        }

        /// <summary>
        /// Polls each report of one type for MilkGtin. A report in PROCESSED, SENT or SUCCESS is
        /// judged by its first receipt: SUCCESS calls success and FAILED calls failed. A report in
        /// FAILED, PARTIALLY, CHECKED_NOT_OK or REJECTED sets its rows to rejected. Any exception
        /// skips only that report.
        /// </summary>
        private void SuzPass(int reportType, Action<string> success, Action<string> failed, int rejected)
        {
            foreach (string report in OrdersService.GetReportsListByGtin(MilkGtin, reportType, out _))
            {
                try
                {
                    // Both conditions are checked on the same status string, and at most one of
                    // them can hold.
                    var result = _suz.GetReportStatus(out _, report);
                    if (result == "PROCESSED" || result == "SENT" || result == "SUCCESS")
                    {
                        var status = _suz.GetReceipts(out _, report).Receipts.FirstOrDefault();
                        if (status.State == "SUCCESS") success(report);
                        if (status.State == "FAILED") failed(report);
                    }
                    if (result == "FAILED" || result == "PARTIALLY" || result == "CHECKED_NOT_OK" || result == "REJECTED")
                        OrdersService.UpdateMarkingCodesStatusByReportId(report, rejected, out _);
                }
                catch { }
            }
        }

        /// <summary>New codes of the GTIN from a new order of the stand-in.</summary>
        private string[] NewCodes(string gtin, int quantity)
        {
            // Posts a one-product order and reads back quantity codes of it. A null order id fails
            // the test with the server's error text.
            var order = new OrderDtoMilk();
            order.Products.Add(new OrderProductMilk { gtin = gtin, quantity = quantity });
            var orderId = _suz.PostOrder(out string error, order)?.OrderId;
            Assert.True(orderId != null, error);
            return _suz.GetMarkingCodes(out error, orderId, gtin, quantity).Codes;
        }

        private static List<Code> SaveCodes(int status, string[] texts)
        {
            // Gtin is the 14 characters after the leading "01": "0104601234567890…" gives
            // "04601234567890". Every text saved here starts that way.
            var codes = texts.Select(t => new Code { MarkingCodeId = Guid.NewGuid().ToString(), MarkingCode = t, Gtin = t.Substring(2, 14), TypeId = 0, StatusId = status }).ToList();
            Assert.True(OrdersService.SaveMarkingCodes(codes, out string error), error);
            return codes;
        }

        /// <summary>
        /// Ids of the product's codes in any of the given statuses, in marking mode 0: the set the
        /// screen offers for a report.
        /// </summary>
        private static HashSet<string> Offered(params int[] statuses) =>
            OrdersService.GetMarkingCodesByProductDtoAndStatusList(Product, statuses.ToList(), 0, out _).Select(c => c.MarkingCodeId).ToHashSet();

        /// <summary>
        /// The tests use type 1 for application, 2 for aggregation, 3 for dropout and 4 for put
        /// documents. The timestamp is kept to the minute.
        /// </summary>
        private static DocumentDto Document(string id, int type) =>
            new DocumentDto { DocumentId = id, DocumentStatus = 1, CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "), DocumentTypeId = type, CategoryId = Milk };

        private static string[] Ids(List<Code> codes) => codes.Select(c => c.MarkingCodeId).ToArray();

        private static string[] Texts(List<Code> codes) => codes.Select(c => c.MarkingCode).ToArray();

        private static Code Db(Code code)
        {
            // A fresh context for each read, so the check sees what the services wrote rather than
            // the Code object the test holds.
            using (var db = new CsmDatabaseContext()) return db.Codes.Find(code.MarkingCodeId);
        }
    }
}
