/*
 * Drives OrdersService through the life of a SUZ order. An order is saved with one line per GTIN,
 * its lines are updated from buffer data and from used codes, and lines and orders are closed,
 * expired and cleared by category. Each test builds orders with fresh ids and GTINs from Db. Rows
 * that other tests leave in the shared database are therefore filtered out by OrderId rather than
 * counted. Results are read back through the service's own queries or straight from the context
 * with Db.LoadOrder.
 */
using System;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>Orders and their lines (OrdersService), as the SUZ and marking screens keep them.</summary>
    [Trait("Needs", "Sqlite")]
    public class OrdersServiceTests
    {
        public OrdersServiceTests() => Db.Start();

        [Fact]
        public void SaveOrder_StoresOrderWithItsLinesUnderTheCategory()
        {
            string g1 = Db.NewGtin(), g2 = Db.NewGtin();
            var created = new DateTime(2024, 3, 15, 9, 30, 0, DateTimeKind.Utc);
            var info = Db.NewOrder(created, g1, g2);
            // The second line gets 4 available codes out of 10, so the two lines can be told apart
            // in the read-back.
            info.Buffers[1].AvailableCodes = 4;

            Assert.True(OrdersService.SaveOrder(info, 4, out string error), error);

            var order = OrdersService.GetOrdersByProductCategory(4, out error).Single(o => o.OrderId == info.OrderId);
            // The UTC creation time is expected back in local time, formatted as "yyyy-MM-dd HH:mm
            // " with a trailing space.
            Assert.Equal(("READY", created.ToLocalTime().ToString("yyyy-MM-dd HH:mm ")), (order.OrderStatus, order.CreatedTimestamp));
            var lines = OrdersService.GetProductOrdersByOrder(4, info.OrderId, out error).OrderBy(l => l.Gtin).ToList();
            // GTINs from Db.NewGtin have the same length and increase, so ordering by Gtin puts g1
            // first. Both new lines start as CREATED.
            Assert.Equal(new[] { (g1, 10, 10, "CREATED"), (g2, 10, 4, "CREATED") },
                lines.Select(l => (l.Gtin, l.TotalCodes, l.AvailabeCodes, l.ProductOrderStatus)));
            Assert.DoesNotContain(OrdersService.GetOrdersByProductCategory(5, out error), o => o.OrderId == info.OrderId);
        }

        [Fact]
        public void UpdateLines_FromBufferAndPassedCodes_ActiveLineMakesOrderReady()
        {
            var gtin = Db.NewGtin();
            var info = Db.NewOrder(DateTime.UtcNow, gtin);
            info.OrderStatus = "PENDING";
            OrdersService.SaveOrder(info, 4, out _);

            var buffer = new BufferInfo { Gtin = gtin, BufferStatus = "ACTIVE", TotalCodes = 10, AvailableCodes = 8, TotalPassed = 2 };
            // Worked numbers: the buffer sets 10 total, 8 available and 2 passed. Marking 3 more
            // codes should leave 8 - 3 = 5 available and 2 + 3 = 5 passed.
            Assert.True(OrdersService.UpdateProductOrderByBufferInfo(buffer, info.OrderId, out string error), error);
            Assert.True(OrdersService.UpdateProductOrder(info.OrderId, gtin, 3, out error), error);
            // An ACTIVE line is what turns the PENDING order READY here.
            Assert.True(OrdersService.UpdateOrderStatuses(out error), error);

            var line = OrdersService.GetProductOrdersByOrder(4, info.OrderId, out error).Single();
            Assert.Equal(("ACTIVE", 10, 5, 5), (line.ProductOrderStatus, line.TotalCodes, line.AvailabeCodes, line.TotalPassed));
            Assert.Equal("READY", Db.LoadOrder(info.OrderId).OrderStatus);
            // Updating a GTIN that has no line on the order fails.
            Assert.False(OrdersService.UpdateProductOrder(info.OrderId, Db.NewGtin(), 1, out _));
        }

        [Fact]
        public void CloseProductOrder_ClosesTheOrderOnlyWithItsLastOpenLine()
        {
            string g1 = Db.NewGtin(), g2 = Db.NewGtin();
            var info = Db.NewOrder(DateTime.UtcNow, g1, g2);
            OrdersService.SaveOrder(info, 2, out _);

            Assert.True(OrdersService.CloseProductOrder(info.OrderId, g1, out string error), error);
            // With g2 still open the order stays READY; only closing its last open line closes the
            // order.
            Assert.Equal("READY", Db.LoadOrder(info.OrderId).OrderStatus);

            Assert.True(OrdersService.CloseProductOrder(info.OrderId, g2, out error), error);
            Assert.Equal("CLOSED", Db.LoadOrder(info.OrderId).OrderStatus);
            Assert.Equal(new[] { "CLOSED", "CLOSED" }, Db.LineStatuses(info.OrderId));
        }

        [Fact]
        public void CloseOrder_ClosesAllLines_AndCheckOrdersStatusClosesReadyOrderWithClosedLines()
        {
            var closed = Db.NewOrder(DateTime.UtcNow, Db.NewGtin(), Db.NewGtin());
            var exhausted = Db.NewOrder(DateTime.UtcNow, Db.NewGtin());
            OrdersService.SaveOrder(closed, 2, out _);
            OrdersService.SaveOrder(exhausted, 2, out _);

            Assert.True(OrdersService.CloseOrder(closed.OrderId, out string error), error);
            Assert.Equal("CLOSED", Db.LoadOrder(closed.OrderId).OrderStatus);
            Assert.Equal(new[] { "CLOSED", "CLOSED" }, Db.LineStatuses(closed.OrderId));

            exhausted.Buffers[0].BufferStatus = "CLOSED";
            // Marking the second order's only line CLOSED through buffer data leaves the order
            // READY until CheckOrdersStatus closes it.
            OrdersService.UpdateProductOrderByBufferInfo(exhausted.Buffers[0], exhausted.OrderId, out _);
            OrdersService.CheckOrdersStatus();
            Assert.Equal("CLOSED", Db.LoadOrder(exhausted.OrderId).OrderStatus);
        }

        [Fact]
        public void RemoveExpiredOrders_ExpiresMilkAndWaterOrdersAfter30Days_AndTheirOpenCodesGetStatus31()
        {
            var gtin = Db.NewGtin();
            var expired = Db.NewOrder(DateTime.UtcNow.AddDays(-40), gtin);
            var fresh = Db.NewOrder(DateTime.UtcNow.AddDays(-20), gtin);
            var oldShoes = Db.NewOrder(DateTime.UtcNow.AddDays(-40), gtin);
            OrdersService.SaveOrder(expired, 4, out _);
            OrdersService.SaveOrder(fresh, 5, out _);
            OrdersService.SaveOrder(oldShoes, 1, out _);
            // statuses 0..8 on the expired order's codes
            var codes = Db.Save(Enumerable.Range(0, 9).Select(s => Db.NewCode(gtin, s, orderId: expired.OrderId)).ToArray());
            var others = Db.Save(Db.NewCode(gtin, 0, orderId: fresh.OrderId), Db.NewCode(gtin, 0, orderId: oldShoes.OrderId));

            // Orders in categories 4 and 5 expire 30 days after creation. The 40-day-old category
            // 4 order expires, while the 20-day-old category 5 order and the 40-day-old category 1
            // order stay READY.
            Assert.True(OrdersService.RemoveExpiredOrders());

            // Codes with statuses 0 to 3, 6 and 7 on the expired order become 31, while those with
            // 4, 5 and 8 keep their status. Codes of the same GTIN on the other two orders are
            // untouched.
            Assert.Equal(new int?[] { 31, 31, 31, 31, 4, 5, 31, 31, 8 }, codes.Select(Db.Status));
            Assert.Equal(new int?[] { 0, 0 }, others.Select(Db.Status));
            Assert.Equal(new[] { "EXPIRED", "READY", "READY" },
                new[] { expired, fresh, oldShoes }.Select(o => Db.LoadOrder(o.OrderId).OrderStatus));
            Assert.Equal(new[] { "EXPIRED" }, Db.LineStatuses(expired.OrderId));
        }

        [Fact]
        public void ClearAllOrders_RemovesOnlyTheCategorysOrdersAndLines()
        {
            var tires = Db.NewOrder(DateTime.UtcNow, Db.NewGtin());
            var water = Db.NewOrder(DateTime.UtcNow, Db.NewGtin());
            OrdersService.SaveOrder(tires, 3, out _);
            OrdersService.SaveOrder(water, 5, out _);

            // Only category 3 is cleared; the category 5 order and its single line must survive.
            Assert.True(OrdersService.ClearAllOrders(3, out string error), error);

            Assert.Empty(OrdersService.GetOrdersByProductCategory(3, out error));
            Assert.Empty(Db.LineStatuses(tires.OrderId));
            Assert.Single(OrdersService.GetOrdersByProductCategory(5, out error), o => o.OrderId == water.OrderId);
            Assert.Single(Db.LineStatuses(water.OrderId));
        }
    }
}
