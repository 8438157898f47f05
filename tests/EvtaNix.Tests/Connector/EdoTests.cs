/*
 * Reads EDO incoming and outgoing document lists and their XML bodies through EdoProcessor from
 * the shared server. It checks the mapping into EdoCrptDocumentDto, dates read from epoch
 * milliseconds, VAT in a UPD line amount and windows-1251 decoding of document content.
 */
using System;
using System.Linq;
using System.Text;
using BraroLin.DraleRa.CrptConnector.Edo.Model;
using Xunit;

namespace EvtaNix.Tests.Connector
{
    public class EdoTests : IClassFixture<CrptServerFixture>
    {
        private readonly CrptServerFixture _f;

        public EdoTests(CrptServerFixture fixture)
        {
            _f = fixture;
            // On .NET Core, windows-1251 is available only after CodePagesEncodingProvider is
            // registered; without it, decoding document bodies would fail.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        [Fact]
        public void IncomingAndOutgoingLists()
        {
            var edo = _f.Edo();

            var incoming = edo.GetIncomingDocuments();
            var outgoing = edo.GetOutgoingDocuments();

            Assert.Equal(2, incoming.Count);
            // fromModel turns a list item into the DTO whose number, partner name, total and date
            // are checked.
            var first = EdoCrptDocumentDto.fromModel(incoming.Items[0]);
            Assert.Equal(("УПД-0417", "АО «Торговый дом»", 12500f, new DateTime(2024, 3, 15, 10, 30, 0)),
                (first.Number, first.Partner.Name, first.Total_price, first.DocumentDate));
            Assert.Equal("5003000025", outgoing.Items.Single(d => d.Number == "УПД-1001").Partner.Inn);
        }

        [Fact]
        public void OutgoingDocumentDate_IsReadFromEpochMilliseconds()
        {
            var outgoing = _f.Edo().GetOutgoingDocuments().Items.Single(d => d.Number == "УПД-1001");

            // The DTO and the raw list item must give the same local time for the millisecond
            // timestamp.
            Assert.Equal((new DateTime(2024, 3, 18, 14, 0, 0), new DateTime(2024, 3, 18, 14, 0, 0)),
                (EdoCrptDocumentDto.fromModel(outgoing).DocumentDate, outgoing.DocumentDate));
        }

        [Fact]
        public void UpdLineAmount_AddsTheVat()
        {
            // Worked example: 2 × 50 = 100, and adding the 20% VAT rate taken from Vat.GetVats
            // gives 120.
            var item = new UpdItem { Quantity = 2, UnitPrice = 50, ItemVat = Vat.GetVats().Single(v => v.Value == 20) };

            Assert.Equal(120f, item.GetAmount());
        }

        [Fact]
        public void Content_IsDecodedFromWindows1251()
        {
            var edo = _f.Edo();
            var doc = edo.GetIncomingDocuments().Items[0];

            var response = edo.GetXmlIncomingDocumentByDocId(doc.Id);
            var outgoing = edo.GetXmlOutgoingDocumentByDocId(edo.GetOutgoingDocuments().Items[0].Id);

            // An ErrorCode of 0 in GlobalError marks a successful fetch.
            Assert.Equal(0, response.GlobalError.ErrorCode);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"windows-1251\"?>", response.Body);
            Assert.Contains($"<Документ НомерДок=\"{doc.Number}\"", response.Body);
            // The outgoing body is checked for Cyrillic text, which reads correctly only if the
            // windows-1251 decoding works.
            Assert.Contains("Контрагент=\"АО «Торговый дом»\"", outgoing.Body);
        }
    }
}
