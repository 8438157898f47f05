/*
 * Each test follows one screen's flow against the clients the fixture hands out and the database
 * services. The SUZ test draws codes from a freshly posted order and writes them to the
 * received-codes CSV. The reload test copies the active SUZ orders into the database twice. The
 * edit test saves one changed code status, and the EDO test lists documents and reads one
 * document's XML. The two database tests call Db.Start before any service call, and each test
 * posts or saves its own order id, so tests do not see each other's rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BraroLin.DraleRa.CrptConnector.Edo.Model;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using BraroLin.DraleRa.EvtaNix.DataBase;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Util;
using EvtaNix.Tests.Connector;
using Xunit;
using static EvtaNix.Tests.Connector.CrptServerFixture;

namespace EvtaNix.Tests
{
    /// <summary>
    /// Jobs of the SUZ, emergency reload, edit-codes and EDO screens, with the calls their view models make.
    /// </summary>
    public class SuzScreensTests : IClassFixture<CrptServerFixture>
    {
        // EnterPasswordViewModel gets the category of the main screen; the stand-in's SUZ serves shoes
        private const int ShoesCategory = 1;

        /// <summary>
        /// One fixture instance is shared by every test of this class through IClassFixture; it
        /// supplies the Suz() and Edo() clients and NewCodes.
        /// </summary>
        private readonly CrptServerFixture _f;

        public SuzScreensTests(CrptServerFixture fixture) => _f = fixture;

        [Fact]
        public void SuzScreen_CodesOfTheOrdersGtinsReachTheReceivedCodesFile()
        {
            var suz = _f.Suz();
            // PostOrder, imported with using static, orders 3 codes for each of the two GTINs and
            // returns the new order's id, which picks this order out of all active ones below.
            var orderId = PostOrder(suz, 3, ShoesGtin, ShoesGtin2);

            // OnGetOrders, then OnGetMarkingCodes: two of three codes asked for each line of the order
            var order = suz.GetActiveOrders(out string error).Single(o => o.OrderId == orderId);
            // Nothing has been drawn yet, so every line of the order still offers all 3 codes it
            // was ordered with.
            Assert.All(order.Buffers, b => Assert.Equal(3, b.AvailableCodes));
            var received = new List<MarkingCode>();
            foreach (var line in order.Buffers)
            {
                // Two codes per line across two lines gives received 4 codes, the first two of
                // ShoesGtin and the next two of ShoesGtin2, matching the expected GTIN sequence
                // below.
                var package = suz.GetMarkingCodes(out error, order.OrderId, line.Gtin, 2);
                // A null package means the call failed, and error then holds the text shown when
                // the assertion fails.
                Assert.True(package != null, error);
                received.AddRange(from mc in package.Codes select new MarkingCode(mc));
            }

            // The folder sits under the temporary HOME set at module start; listing it first lets
            // the new file be found as the difference afterwards.
            var directory = CommonModel.LocalPaths.Instance.ReceivedMarkingCodesDirectory;
            var before = Directory.GetFiles(directory);
            new CommonModel().SaveMarkingCodesToFile(received.ToArray(), directory, Consts.ReceivedMarkingCodesDescription);

            // Single fails if the save wrote no file or more than one.
            var file = Directory.GetFiles(directory).Except(before).Single();
            Assert.StartsWith(Consts.ReceivedMarkingCodesDescription + " ", Path.GetFileName(file));
            Assert.EndsWith(".csv", file);
            // The file holds one code per line, in the order the codes were received.
            Assert.Equal(received.Select(m => m.Code), File.ReadAllLines(file));
            // Each code parses as GS1 of its line's GTIN
            Assert.Equal(new[] { ShoesGtin, ShoesGtin, ShoesGtin2, ShoesGtin2 }, received.Select(m => m.Gtin));
            // Four distinct serial numbers show that no code was handed out twice, within a line
            // or across the two lines.
            Assert.Equal(4, received.Select(m => m.SerialNumber).Distinct().Count());
        }

        [Fact]
        [Trait("Needs", "Sqlite")]
        public void EmergencyReload_LeavesTheSuzOrdersAndTheirLinesInTheDatabase()
        {
            // The trait marks the SQLite dependency, and Db.Start must run before OrdersService or
            // the context are used.
            Db.Start();
            var suz = _f.Suz();
            var orderId = PostOrder(suz, 4, ShoesGtin, ShoesGtin2);

            // EnterPasswordViewModel.ReceiveOrders, twice: the second run replaces the rows of the first
            List<OrderSummaryInfo> active = null;
            // Two runs check that clear-then-save replaces rows; after the loop, active holds the
            // orders of the second run.
            for (int run = 0; run < 2; run++)
            {
                active = suz.GetActiveOrders(out string msg);
                Assert.True(active != null, msg);
                // Clearing the category first means the second run saves into an empty category,
                // so the exact-match check below would fail if rows of the first run survived.
                Assert.True(OrdersService.ClearAllOrders(ShoesCategory, out string errorCode), errorCode);
                foreach (var o in active)
                {
                    Assert.True(OrdersService.SaveOrder(o, ShoesCategory, out errorCode), errorCode);
                }
            }

            using (var db = new CsmDatabaseContext())
            {
                var ids = active.Select(o => o.OrderId).OrderBy(i => i).ToList();
                // SampleShoesOrder, from the fixture, must be among the active orders next to the
                // one posted here.
                Assert.Contains(SampleShoesOrder, ids);
                // The category holds exactly the active order ids: none missing and none
                // duplicated.
                Assert.Equal(ids, db.Orders.Where(o => o.CategoryId == ShoesCategory).Select(o => o.OrderId).OrderBy(i => i).ToList());
                var lines = db.ProductOrders.Where(p => p.OrderId == orderId).OrderBy(p => p.Gtin).ToList();
                // Each line stores (GTIN, total, available); with 4 ordered and none drawn this
                // gives (ShoesGtin, 4, 4) and (ShoesGtin2, 4, 4).
                Assert.Equal(new[] { (ShoesGtin, 4, 4), (ShoesGtin2, 4, 4) }, lines.Select(p => (p.Gtin, p.TotalCodes, p.AvailabeCodes)));
                // Every buffer of every saved order becomes exactly one ProductOrders row.
                Assert.Equal(active.Sum(o => o.Buffers.Length), db.ProductOrders.Count(p => ids.Contains(p.OrderId)));
            }
        }

        [Fact]
        [Trait("Needs", "Sqlite")]
        public void EditCodes_ChangedStatusIsSaved()
        {
            Db.Start();
            // Category 9 is used only by this test, so the category query returns just the order
            // saved here.
            const int category = 9;
            var orderId = Guid.NewGuid().ToString();
            // The order has no buffers and exists only so that GetOrdersByProductCategory finds it
            // and leads to its codes.
            Assert.True(OrdersService.SaveOrder(new OrderSummaryInfo { OrderId = orderId, OrderStatus = "READY", Buffers = new BufferInfo[0] }, category, out string error), error);
            var codes = _f.NewCodes(2).Select(c => new Code { MarkingCodeId = Guid.NewGuid().ToString(), MarkingCode = c, OrderId = orderId, Gtin = ShoesGtin, StatusId = 0, TypeId = 0 }).ToList();
            Assert.True(OrdersService.SaveMarkingCodes(codes, out error), error);

            // EditCodesViewModel: the codes of the category's orders; one status edited in the grid, then saved
            var loaded = OrdersService.GetOrdersByProductCategory(category, out error)
                .SelectMany(o => OrdersService.GetMarkingCodesByReportAndReportType(o.OrderId, 0, out error)).ToList();
            // The code is edited inside loaded, and UpdateMarkingCodes is given the whole list, so
            // the unedited code is written back too and must keep status 0.
            var edited = loaded.Single(c => c.MarkingCodeId == codes[0].MarkingCodeId);
            edited.StatusId = 5;
            Assert.True(OrdersService.UpdateMarkingCodes(loaded, out error), error);

            var stored = OrdersService.GetMarkingCodesByReportAndReportType(orderId, 0, out error).ToDictionary(c => c.MarkingCodeId, c => c.StatusId);
            Assert.Equal(5, stored[codes[0].MarkingCodeId]);
            Assert.Equal(0, stored[codes[1].MarkingCodeId]);
        }

        [Fact]
        public void EdoDocuments_ListsHoldTheStandInsDocuments_AndContentDecodesFromWindows1251()
        {
            var edo = _f.Edo();

            // OnUpdateDocuments: incoming, then outgoing
            var documents = edo.GetIncomingDocuments().Items.Select(EdoCrptDocumentDto.fromModel)
                .Concat(edo.GetOutgoingDocuments().Items.Select(EdoCrptDocumentDto.fromModel)).ToList();
            // Concat keeps incoming documents first, so the expected order is the two incoming,
            // then the one outgoing.
            Assert.Equal(new[] { ("УПД-0417", "Входящий УПД"), ("УПД-0422", "Входящий УПД"), ("УПД-1001", "Исходящий УПД") },
                documents.Select(d => (d.Number, d.DocumentType)));
            var selected = documents[0];
            // fromModel maps price, VAT, partner name and date; float literals are compared
            // exactly.
            Assert.Equal((12500f, 2083.33f, "АО «Торговый дом»", new DateTime(2024, 3, 15, 10, 30, 0)),
                (selected.Total_price, selected.Total_vat_amount, selected.Partner.Name, selected.DocumentDate));

            // OnRecieveDocument: the body without its declaration is read as XML; the file is named after the root's first attribute
            var body = edo.GetXmlIncomingDocumentByDocId(selected.Id).Body;
            // Only this exact declaration followed by a newline is removed; a body whose
            // declaration differs is parsed as it stands.
            var rootNode = XElement.Parse(body.Replace("<?xml version=\"1.0\" encoding=\"windows-1251\"?>\n", ""));
            // The name depends on which attribute comes first on the root element.
            var outputFileName = rootNode.FirstAttribute.Value + ".xml";
            Assert.Equal("ON_NSCHFDOPPR_" + selected.Id + ".xml", outputFileName);
            // The name holds no directory part, since Path.GetFileName returns it unchanged.
            Assert.Equal(outputFileName, Path.GetFileName(outputFileName));
            // Reading the Cyrillic attribute intact shows the content was decoded from
            // Windows-1251.
            Assert.Equal("АО «Торговый дом»", (string)rootNode.Element("Документ").Attribute("Контрагент"));
        }
    }
}
