using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using BraroLin.DraleRa.EvtaNix.DataBase;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using log4net;

namespace EvtaNix.Tests
{
    /// <summary>
    /// Shared set-up of the database tests: the start-up services as the program runs them, and
    /// data that no other test of the run uses (the database file is one for the whole run).
    /// </summary>
    internal static class Db
    {
        private static long _next = new Random().Next(1, 900000) * 10000L;

        internal static void Start()
        {
            Assert(SystemTablesService.CheckProductCategories(out string error), error);
            Assert(UpdateService.CheckUpdates(LogManager.GetLogger(typeof(Db))), null);
        }

        internal static string NewGtin() => "029" + (++_next).ToString("D11");

        internal static string NewId() => Guid.NewGuid().ToString();

        /// <summary>A code as SUZ gives it: AI 01 and 21, then GS and the crypto tail (AI 93).</summary>
        internal static Code NewCode(string gtin, int status, int type = 0, string orderId = null) => new Code
        {
            MarkingCodeId = NewId(),
            MarkingCode = "01" + gtin + "21" + Guid.NewGuid().ToString("N").Substring(0, 13) + "\u001d93dGVz",
            Gtin = gtin,
            OrderId = orderId ?? NewId(),
            StatusId = status,
            TypeId = type
        };

        internal static List<Code> Save(params Code[] codes)
        {
            Assert(OrdersService.SaveMarkingCodes(codes.ToList(), out string error), error);
            return codes.ToList();
        }

        internal static Code Load(string markingCodeId)
        {
            using (var db = new CsmDatabaseContext())
                return db.Codes.AsNoTracking().Single(c => c.MarkingCodeId == markingCodeId);
        }

        internal static int? Status(Code code) => Load(code.MarkingCodeId).StatusId;

        /// <summary>An order as SUZ lists it, created at the given UTC time, one line per GTIN.</summary>
        internal static OrderSummaryInfo NewOrder(DateTime createdUtc, params string[] gtins) => new OrderSummaryInfo
        {
            OrderId = NewId(),
            OrderStatus = "READY",
            CreatedTimestamp = new DateTimeOffset(createdUtc).ToUnixTimeMilliseconds(),
            Buffers = gtins.Select(g => new BufferInfo { Gtin = g, TotalCodes = 10, AvailableCodes = 10 }).ToArray()
        };

        internal static Order LoadOrder(string orderId)
        {
            using (var db = new CsmDatabaseContext())
                return db.Orders.AsNoTracking().Single(o => o.OrderId == orderId);
        }

        internal static string[] LineStatuses(string orderId) =>
            OrdersService.GetProductOrdersByOrder(0, orderId, out _).OrderBy(l => l.Gtin).Select(l => l.ProductOrderStatus).ToArray();

        private static void Assert(bool ok, string error) => Xunit.Assert.True(ok, error);
    }
}
