// Local stand-in of the marking system's servers (SUZ, True API, catalogue, EDO): the SUZ order station.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace CrptStandIn;

public sealed partial class CrptServer
{
    sealed class Buffer
    {
        public string Gtin = "";
        public int Total;
        public int Passed;
        public bool Closed;
        public Queue<string> Serials = new();   // serial numbers given with the order (SELF_MADE)
        public int Left => Total - Passed;
        public string Status => Closed ? "CLOSED" : Left == 0 ? "EXHAUSTED" : "ACTIVE";
    }

    sealed class Order
    {
        public string Id = "";
        public string Group = "";
        public long Created;
        public List<Buffer> Buffers = new();
        public string Status => Buffers.All(b => b.Closed) ? "CLOSED" : "READY";
    }

    sealed class Report
    {
        public string Id = "";
        public string Kind = "";          // UTILISATION, AGGREGATION, DROPOUT
        public string Status = "";        // SENT or REJECTED
        public string? Reason;
        public long Date;
    }

    sealed class Unit
    {
        public JsonObject Data = new();
        public string ParticipantId = "";
        public string[] Kis = Array.Empty<string>();
    }

    readonly Dictionary<string, Order> _orders = new();
    readonly Dictionary<string, Report> _reports = new();
    readonly Dictionary<string, Unit> _units = new();                     // unitSerialNumber -> unit
    readonly Dictionary<string, string> _codes = new();                   // KI (01 gtin 21 serial) -> EMITTED, APPLIED, DROPPED, INTRODUCED
    const int MaxQuantity = 150_000;

    /// <summary>One name for each product group, whichever alias a path or card uses.</summary>
    internal static string Group(string? name) => (name ?? "").ToLowerInvariant() switch
    {
        "clothes" => "lp",
        "perfumery" => "perfum",
        var other => other,
    };

    void LoadSuz(JsonObject data)
    {
        foreach (var o in Objects(data["orders"]))
        {
            var order = new Order { Id = Str(o["orderId"]) ?? Guid.NewGuid().ToString(), Group = Group(Str(o["productGroup"])), Created = NowMs() };
            foreach (var p in Objects(o["products"]))
                order.Buffers.Add(new Buffer { Gtin = Str(p["gtin"]) ?? "", Total = Int(p["quantity"]) ?? 0 });
            _orders[order.Id] = order;
        }
    }

    Reply Suz(Req r)
    {
        var parts = r.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);   // api v2 {pg} action...
        if (parts.Length < 4) return Error(404, 404, "Неизвестный метод СУЗ");
        var group = Group(parts[2]);
        var action = string.Join('/', parts[3..]);

        // Token errors carry the codes the connector renews the dynamic token on.
        var token = r.Headers["clientToken"];
        if (string.IsNullOrEmpty(token)) return Error(401, 1090, "Токен не передан");
        if (!_tokens.TryGetValue(token, out var expiry)) return Error(401, 1100, "Токен не найден");
        if (expiry < DateTime.UtcNow) return Error(401, 1160, "Срок действия токена истёк");
        if (r.Q("omsId") != _omsId) return Error(400, 400, $"Неизвестный omsId {r.Q("omsId")}");

        return (r.Method, action) switch
        {
            ("GET", "ping") => Json(new { omsId = _omsId, apiVersion = "2.0.0", omsVersion = "stand-in" }),
            ("POST", "orders") => PostOrder(r, group),
            ("GET", "orders") => Json(new { omsId = _omsId, orderInfos = _orders.Values.Where(o => o.Group == group).Select(OrderInfo).ToArray() }),
            ("GET", "buffer/status") => BufferStatus(r),
            ("GET", "codes") => EmitCodes(r),
            ("POST", "buffer/close") => CloseBuffer(r),
            ("POST", "utilisation") => PostReport(r, "UTILISATION"),
            ("POST", "aggregation") => PostReport(r, "AGGREGATION"),
            ("POST", "dropout") => PostReport(r, "DROPOUT"),
            ("GET", "report/info") => ReportInfo(r),
            ("GET", "receipts/receipt") => Receipts(r),
            ("GET", "aggregation/info") => AggregationInfo(r),
            _ => Error(404, 404, $"Неизвестный метод СУЗ {r.Method} {action}"),
        };
    }

    Reply PostOrder(Req r, string group)
    {
        var body = r.Json();
        if (body?["products"] is not JsonArray products || products.Count == 0) return FieldError("products: список товаров пуст");
        var order = new Order { Id = Guid.NewGuid().ToString(), Group = group, Created = NowMs() };
        foreach (var p in products.OfType<JsonObject>())
        {
            var gtin = Str(p["gtin"]) ?? "";
            var quantity = Int(p["quantity"]) ?? 0;
            if (gtin.Length != 14 || !gtin.All(char.IsAsciiDigit)) return FieldError($"gtin: неверный GTIN '{gtin}'");
            if (quantity < 1 || quantity > MaxQuantity) return FieldError($"quantity: количество {quantity} вне 1..{MaxQuantity}");
            if (order.Buffers.Any(b => b.Gtin == gtin)) return FieldError($"gtin: GTIN {gtin} повторяется в заказе");
            var card = Card(gtin);
            if (card == null) return Error(400, 400, $"GTIN {gtin} не найден в каталоге");
            if (Group(Str(card["productGroup"])) != group) return Error(400, 400, $"GTIN {gtin} не относится к товарной группе {group}");
            var serials = Strings(p["serialNumbers"]).ToList();
            if (serials.Count > 0 && serials.Count != quantity) return FieldError("serialNumbers: число серийных номеров не равно quantity");
            order.Buffers.Add(new Buffer { Gtin = gtin, Total = quantity, Serials = new Queue<string>(serials) });
        }
        _orders[order.Id] = order;
        // The order is READY at once and its codes can be fetched right away; the real order
        // station takes time to prepare buffers before codes can be fetched.
        return Json(new { omsId = _omsId, orderId = order.Id, expectedCompleteTimestamp = 0 });
    }

    object OrderInfo(Order o) => new
    {
        orderId = o.Id,
        orderStatus = o.Status,
        createdTimestamp = o.Created,
        buffers = o.Buffers.Select(b => BufferInfo(o, b)).ToArray(),
    };

    object BufferInfo(Order o, Buffer b) => new
    {
        orderId = o.Id,
        gtin = b.Gtin,
        bufferStatus = b.Status,
        totalCodes = b.Total,
        totalPassed = b.Passed,
        leftInBuffer = b.Left,
        availableCodes = b.Closed ? 0 : b.Left,
        unavailableCodes = b.Closed ? b.Left : 0,
        expiredDate = o.Created + (long)TimeSpan.FromDays(30).TotalMilliseconds,
        poolInfos = new[] { new { status = "READY", quantity = b.Total, leftInRgistrar = b.Left, registrarId = "stand-in", isRegistrarReady = true, registrarErrorCount = 0, lastRegistrarErrorTimestamp = 0 } },
    };

    bool FindBuffer(Req r, out Order order, out Buffer? buffer, out Reply? error)
    {
        buffer = null;
        error = null;
        if (!_orders.TryGetValue(r.Q("orderId") ?? "", out order!))
        {
            error = Error(404, 404, $"Заказ {r.Q("orderId")} не найден");
            return false;
        }
        var gtin = r.Q("gtin");
        if (gtin == null) return true;
        buffer = order.Buffers.Find(b => b.Gtin == gtin);
        if (buffer == null) error = Error(404, 404, $"В заказе {order.Id} нет GTIN {gtin}");
        return buffer != null;
    }

    Reply BufferStatus(Req r) =>
        FindBuffer(r, out var order, out var buffer, out var error) && buffer != null ? Json(BufferInfo(order, buffer)) : error ?? FieldError("gtin: не указан");

    Reply EmitCodes(Req r)
    {
        if (!FindBuffer(r, out var order, out var buffer, out var error) || buffer == null) return error ?? FieldError("gtin: не указан");
        if (!int.TryParse(r.Q("quantity"), out var quantity) || quantity < 1) return FieldError("quantity: должно быть больше нуля");
        if (buffer.Closed) return Error(400, 400, $"Буфер {buffer.Gtin} заказа {order.Id} закрыт");
        if (quantity > buffer.Left) return Error(400, 400, $"В буфере осталось {buffer.Left} кодов, запрошено {quantity}");
        var codes = Enumerable.Range(0, quantity).Select(_ => NewCode(order.Group, buffer)).ToArray();
        buffer.Passed += quantity;
        return Json(new { omsId = _omsId, codes, blockId = Guid.NewGuid().ToString() });
    }

    /// <summary>
    /// 01 GTIN 21 serial, then the tails after GS: 91 key + GS + 92 crypto code, or 93 crypto tail for
    /// milk, water and beer. A code is never issued twice.
    /// </summary>
    string NewCode(string group, Buffer buffer)
    {
        var (serialLength, shortTail) = group switch
        {
            "milk" => (6, true),
            "beer" => (7, true),
            "water" => (13, true),
            _ => (13, false),
        };
        string ki;
        do
        {
            var serial = buffer.Serials.Count > 0 ? buffer.Serials.Dequeue() : RandomText(serialLength, Alnum);
            ki = "01" + buffer.Gtin + "21" + serial;
        } while (_codes.ContainsKey(ki));
        _codes[ki] = "EMITTED";
        // The 91, 92 and 93 tails are random characters, whereas the real order station issues
        // crypto codes, so codes from here would not pass a real check.
        return shortTail
            ? ki + GS + "93" + RandomText(4, Alnum)
            : ki + GS + "91" + RandomText(4, Alnum) + GS + "92" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(33));
    }

    Reply CloseBuffer(Req r)
    {
        if (!FindBuffer(r, out var order, out var buffer, out var error)) return error!;
        foreach (var b in buffer != null ? new List<Buffer> { buffer } : order.Buffers) b.Closed = true;
        return Json(new { omsId = _omsId });
    }

    /// <summary>"01" + GTIN + "21" + serial of a full code (tails cut at GS) or of a bare KI.</summary>
    internal static string Ki(string code)
    {
        var gs = code.IndexOf(GS);
        return gs < 0 ? code : code[..gs];
    }

    Reply PostReport(Req r, string kind)
    {
        var body = r.Json() as JsonObject;
        if (body == null) return FieldError("Тело отчёта не является JSON-объектом");
        var units = new List<Unit>();
        List<string> kis;
        if (kind == "AGGREGATION")
        {
            var participant = Str(body["participantId"]) ?? "";
            foreach (var u in Objects(body["aggregationUnits"]))
            {
                var unit = new Unit { Data = u, ParticipantId = participant, Kis = Strings(u["sntins"]).Select(Ki).ToArray() };
                var serial = Str(u["unitSerialNumber"]);
                var capacity = Int(u["aggregationUnitCapacity"]) ?? 0;
                if (string.IsNullOrEmpty(serial)) return FieldError("unitSerialNumber: не указан");
                if (unit.Kis.Length == 0) return FieldError($"sntins: упаковка {serial} пуста");
                if (unit.Kis.Length != (Int(u["aggregatedItemsCount"]) ?? -1)) return FieldError($"aggregatedItemsCount: не равно числу кодов упаковки {serial}");
                if (capacity > 0 && unit.Kis.Length > capacity) return FieldError($"aggregationUnitCapacity: в упаковке {serial} кодов больше ёмкости");
                units.Add(unit);
            }
            if (units.Count == 0) return FieldError("aggregationUnits: список упаковок пуст");
            kis = units.SelectMany(u => u.Kis).ToList();
        }
        else
        {
            kis = Strings(body["sntins"]).Select(Ki).ToList();
            if (kis.Count == 0) return FieldError("sntins: список кодов пуст");
            if (kind == "UTILISATION" && string.IsNullOrEmpty(Str(body["usageType"]))) return FieldError("usageType: не указан");
            if (kind == "DROPOUT" && string.IsNullOrEmpty(Str(body["dropoutReason"]))) return FieldError("dropoutReason: не указан");
        }

        // Utilisation takes emitted codes; aggregation and dropout take any code not dropped.
        bool Allowed(string ki) => _codes.TryGetValue(ki, out var state) && (kind == "UTILISATION" ? state == "EMITTED" : state != "DROPPED");
        var report = new Report { Id = Guid.NewGuid().ToString(), Kind = kind, Date = NowMs(), Status = "SENT" };
        var bad = kis.FirstOrDefault(ki => !Allowed(ki)) ?? kis.GroupBy(k => k).FirstOrDefault(g => g.Count() > 1)?.Key;
        if (bad != null)
        {
            report.Status = "REJECTED";
            report.Reason = _codes.TryGetValue(bad, out var state) ? $"Код {bad} в состоянии {state}" : $"Код {bad} не выпускался";
        }
        else
        {
            var next = kind == "UTILISATION" ? "APPLIED" : kind == "DROPOUT" ? "DROPPED" : null;
            if (next != null) foreach (var ki in kis) _codes[ki] = next;
            foreach (var unit in units) _units[Str(unit.Data["unitSerialNumber"])!] = unit;
        }
        _reports[report.Id] = report;
        return Json(new { omsId = _omsId, reportId = report.Id });
    }

    Reply ReportInfo(Req r) =>
        _reports.TryGetValue(r.Q("reportId") ?? "", out var report)
            ? Json(new { omsId = _omsId, reportId = report.Id, reportStatus = report.Status, errorReason = report.Reason })
            : Error(404, 404, $"Отчёт {r.Q("reportId")} не найден");

    /// <summary>One receipt per posted report or order: SUCCESS for an accepted one, FAILED otherwise.</summary>
    Reply Receipts(Req r)
    {
        var id = r.Q("resultDocId") ?? "";
        (string workflow, long date, bool ok, string? reason) source;
        if (_reports.TryGetValue(id, out var report)) source = (report.Kind, report.Date, report.Status == "SENT", report.Reason);
        else if (_orders.TryGetValue(id, out var order)) source = ("ORDER", order.Created, true, null);
        else return Error(404, 404, $"Документ {id} не найден");
        return Json(new
        {
            results = new[]
            {
                new
                {
                    resultDocId = id, resultDocDate = source.date, sourceDocId = id, sourceDocDate = source.date,
                    state = source.ok ? "SUCCESS" : "FAILED", code = source.ok ? 0 : 1,
                    description = source.ok ? "Документ обработан" : source.reason,
                    workflow = source.workflow, workflowVersion = 1,
                },
            },
        });
    }

    Reply AggregationInfo(Req r)
    {
        var serial = r.Q("unitSerialNumber") ?? "";
        var unit = _units.TryGetValue(serial, out var u) ? u : _units.Values.FirstOrDefault(x => x.Kis.Contains(Ki(serial)));
        if (unit == null) return Error(404, 404, $"Агрегат {serial} не найден");
        var gtin = unit.Kis[0].Length >= 16 ? unit.Kis[0][2..16] : "";
        return Json(new
        {
            omsId = _omsId,
            participantId = unit.ParticipantId,
            aggregationUnit = new
            {
                aggregatedItemsCount = unit.Kis.Length,
                aggregationType = Str(unit.Data["aggregationType"]),
                aggregationUnitCapacity = Int(unit.Data["aggregationUnitCapacity"]) ?? unit.Kis.Length,
                unitSerialNumber = Str(unit.Data["unitSerialNumber"]),
                sntins = unit.Kis,
            },
            productsInfo = new { gtin, name = Str(Card(gtin)?["name"]) },
        });
    }
}
