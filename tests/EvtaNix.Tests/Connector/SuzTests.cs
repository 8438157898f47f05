/*
 * Runs the SUZ order cycle through SuzProcessor against the shared server. It covers posting
 * orders, listing active orders with their per-GTIN buffers, drawing codes until a buffer is
 * empty, closing buffers and orders, and posting utilisation, aggregation and dropout reports with
 * their statuses and receipts. The fixture's PostOrder and NewCodes supply orders and issued
 * codes.
 */
using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents.Utilisation;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders;
using Newtonsoft.Json;
using Xunit;
using static EvtaNix.Tests.Connector.CrptServerFixture;

namespace EvtaNix.Tests.Connector
{
    public class SuzTests : IClassFixture<CrptServerFixture>
    {
        private readonly CrptServerFixture _f;

        public SuzTests(CrptServerFixture fixture) => _f = fixture;

        [Fact]
        public void Ping_AnswersWithTheOmsId()
        {
            // error is passed as the assert message, so a failure shows the server's reply.
            Assert.True(_f.Suz().CheckConnection(out string error), error);
        }

        [Fact]
        public void PostedOrder_IsListedAmongActiveOrdersWithItsBuffers()
        {
            var suz = _f.Suz();
            // Two GTINs at 10 each give one buffer per GTIN, each holding 10 codes.
            var orderId = PostOrder(suz, 10, ShoesGtin, ShoesGtin2);

            var orders = suz.GetActiveOrders(out string error);

            var order = orders.Single(o => o.OrderId == orderId);
            Assert.Equal("READY", order.OrderStatus);
            Assert.Equal(new[] { ShoesGtin, ShoesGtin2 }, order.Buffers.Select(b => b.Gtin));
            // TotalCodes is a number while LeftInBuffer comes back as a string, hence "10".
            Assert.All(order.Buffers, b => Assert.Equal(("ACTIVE", 10, "10"), (b.BufferStatus, b.TotalCodes, b.LeftInBuffer)));
            // The order loaded from sample.json appears alongside the newly posted ones.
            Assert.Contains(orders, o => o.OrderId == SampleShoesOrder && o.Buffers.Length == 2);
        }

        [Fact]
        public void Codes_AreNewGs1CodesOfTheGtin_AndLowerTheBuffer()
        {
            var suz = _f.Suz();
            var orderId = PostOrder(suz, 5, ShoesGtin);

            // Drawing 3 and then 2 uses up exactly the 5 codes the order holds.
            var first = suz.GetMarkingCodes(out string error, orderId, ShoesGtin, 3).Codes;
            var second = suz.GetMarkingCodes(out error, orderId, ShoesGtin, 2).Codes;

            var all = first.Concat(second).ToList();
            Assert.Equal(5, all.Distinct().Count());
            Assert.All(all, code =>
            {
                var parts = code.Split('\u001d');
                Assert.StartsWith("01" + ShoesGtin + "21", parts[0]);
                // Worked lengths: "01" + 14-digit GTIN + "21" + 13-character serial = 31; the 91
                // part is 2 + 4 = 6 characters; the 92 part is 2 + 44 = 46.
                Assert.Equal((18 + 13, 6, 46), (parts[0].Length, parts[1].Length, parts[2].Length));
                Assert.Equal(("91", "92"), (parts[1].Substring(0, 2), parts[2].Substring(0, 2)));
            });
            Assert.Equal("0", suz.GetBufferInfoByOrderAndGtin(orderId, ShoesGtin).LeftInBuffer);
            // Once the buffer is empty, asking for even one more code returns null, and the error
            // reports 0 left.
            Assert.Null(suz.GetMarkingCodes(out error, orderId, ShoesGtin, 1));
            Assert.Contains("осталось 0", error);

            // Milk: 6-character serial and one 93 tail.
            var milk = _f.Suz(CrptProductCategory.Milk);
            // The milk order has its own DTO, with a Products list and product items of the milk
            // type.
            var milkOrder = new OrderDtoMilk();
            milkOrder.Products.Add(new OrderProductMilk { gtin = MilkGtin, quantity = 2 });
            var milkCodes = milk.GetMarkingCodes(out error, milk.PostOrder(out error, milkOrder).OrderId, MilkGtin, 2).Codes;
            // The pattern allows only the 01+21 part with a 6-character serial and one 93 element
            // with 4 characters.
            Assert.All(milkCodes, code => Assert.Matches("^01" + MilkGtin + "21[0-9A-Za-z]{6}\u001d93[0-9A-Za-z]{4}$", code));
        }

        [Fact]
        public void ClosingABufferThenTheOrder_TakesThemOutOfService()
        {
            var suz = _f.Suz();
            var orderId = PostOrder(suz, 3, ShoesGtin, ShoesGtin2);

            // Closing one GTIN's buffer blocks code requests for that GTIN only.
            Assert.True(suz.CloseProductOrder(out string error, orderId, ShoesGtin), error);
            Assert.Null(suz.GetMarkingCodes(out error, orderId, ShoesGtin, 1));
            Assert.Contains("закрыт", error);
            var order = suz.GetActiveOrders(out error).Single(o => o.OrderId == orderId);
            // The buffers keep the order in which their GTINs were posted, so only the first one
            // shows CLOSED.
            Assert.Equal(new[] { "CLOSED", "ACTIVE" }, order.Buffers.Select(b => b.BufferStatus));

            // Closing the whole order removes it from the active list, not just its buffers.
            Assert.True(suz.CloseOrder(out error, orderId), error);
            Assert.DoesNotContain(suz.GetActiveOrders(out error), o => o.OrderId == orderId);
        }

        [Fact]
        public void Utilisation_GetsAnId_StatusAndReceipt_AndTheSameCodesTwiceAreRejected()
        {
            var suz = _f.Suz();
            var codes = _f.NewCodes(3);
            // The report carries the full codes as SUZ issued them, serialized with AppJson.
            var report = JsonConvert.SerializeObject(new UtilisationReportDtoMilk { UsageType = "VERIFIED", Sntins = codes, ParticipantId = Inn }, AppJson);

            // On success the out message holds the confirmation text and reportId holds the id the
            // server assigned.
            Assert.True(suz.PostUtilization(out string message, out string reportId, report), message);
            Assert.Equal($"Отчет о нанесении {reportId} успешно отправлен в СУЗ", message);
            Assert.Equal("SENT", suz.GetReportStatus(out string error, reportId));
            var receipt = suz.GetReceipts(out error, reportId).Receipts.Single();
            Assert.Equal((reportId, "SUCCESS", "UTILISATION"), (receipt.SourceDocId, receipt.State, receipt.Workflow));

            // Posting the same codes again is still accepted; the rejection shows only in the new
            // report's status and in its FAILED receipt.
            Assert.True(suz.PostUtilization(out message, out string againId, report), message);
            Assert.Equal("REJECTED", suz.GetReportStatus(out error, againId));
            Assert.Equal("FAILED", suz.GetReceipts(out error, againId).Receipts.Single().State);
        }

        [Fact]
        public void Aggregation_InfoReturnsThePostedUnit()
        {
            var suz = _f.Suz();
            // Ki cuts each issued code to its 01+21 part before it goes into the aggregation unit.
            var kis = _f.NewCodes(2).Select(Ki).ToArray();
            // Two items are aggregated into a unit with a capacity of 6, under the given unit
            // serial number.
            var unit = new AggregationUnit { AggregatedItemsCount = 2, AggrigationUnitCapacity = 6, AggregationType = "AGGREGATION", Sntins = kis, UnitSerialNumber = "00046070120000000017" };
            var report = JsonConvert.SerializeObject(new AggregationReportDocument { ParticipantId = Inn, AggregationUnits = new[] { unit } }, AppJson);

            Assert.True(suz.PostAggregation(out string message, out string reportId, report), message);
            Assert.Equal("SENT", suz.GetReportStatus(out string error, reportId));

            // Aggregation info is looked up by the unit serial number, not by the report id.
            var info = suz.GetAggregationInfo(out error, unit.UnitSerialNumber);
            Assert.Equal(kis, info.aggregationUnit.sntins);
            // The GTIN comes from the aggregated codes, and the capacity comes back as the string
            // "6".
            Assert.Equal((Inn, ShoesGtin, "6"), (info.participantId, info.productsInfo.gtin, info.aggregationUnit.aggregationUnitCapacity));
        }

        [Fact]
        public void Dropout_GetsAnIdAndStatus_AndOrderReceiptsComeFromThePostedOrder()
        {
            var suz = _f.Suz();
            var report = JsonConvert.SerializeObject(new DropoutDocument { DropoutReason = "DEFECT", Sntins = _f.NewCodes(2) }, AppJson);

            // The method name PostDropuot is used as the processor declares it.
            Assert.True(suz.PostDropuot(out string message, out string reportId, report), message);
            Assert.Equal("SENT", suz.GetReportStatus(out string error, reportId));

            // Receipts are also kept for orders: the order id is used as the source document, with
            // workflow ORDER.
            var orderId = PostOrder(suz, 1, ShoesGtin2);
            var receipt = suz.GetReceipts(out error, orderId).Receipts.Single();
            Assert.Equal((orderId, "SUCCESS", "ORDER"), (receipt.SourceDocId, receipt.State, receipt.Workflow));
        }
    }
}
