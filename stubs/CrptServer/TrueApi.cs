// Local stand-in of the marking system's servers (SUZ, True API, catalogue, EDO): True API and the product catalogue (KMT).
using System.Text;
using System.Text.Json.Nodes;

namespace CrptStandIn;

public sealed partial class CrptServer
{
    sealed class TrueDocument
    {
        public string Number = "";
        public string Type = "";
        public string Group = "";
        public string Status = "";
        public string? Reason;
        public string? SenderInn;
        public DateTime Date;
    }

    readonly List<JsonObject> _cards = new();
    readonly Dictionary<string, long> _balances = new();
    readonly List<TrueDocument> _documents = new();

    /// <summary>Code fields of the document kinds the app sends (products / products_list items).</summary>
    static readonly string[] CodeFields = { "ki", "kitu", "uit", "uitu", "uit_code", "uitu_code" };

    void LoadCatalogue(JsonObject data)
    {
        _cards.AddRange(Objects(data["products"]));
        if (data["balances"] is JsonObject balances)
            foreach (var (key, value) in balances) _balances[key] = Long(value) ?? 0;
    }

    JsonObject? Card(string? gtin) => _cards.FirstOrDefault(c => Str(c["gtin"]) == gtin);

    IEnumerable<JsonObject> CardsOf(string? pg) => _cards.Where(c => pg == null || Group(Str(c["productGroup"])) == Group(pg));

    /// <summary>The card as the product endpoints return it (the catalogue attributes stay for KMT).</summary>
    static JsonObject Public(JsonObject card)
    {
        var copy = card.DeepClone().AsObject();
        copy.Remove("goodAttrs");
        return copy;
    }

    Reply? RouteTrueApi(Req r) => (r.Method, r.Path) switch
    {
        ("GET", "/api/v3/product/search") => Json(new
        {
            results = CardsOf(r.Q("pg")).Take(int.TryParse(r.Q("limit"), out var l) ? l : 1000).Select(Public).ToArray(),
            total = CardsOf(r.Q("pg")).Count(),
        }),
        ("GET", "/api/v4/true-api/product/gtin") => GtinPage(r),
        ("POST", "/api/v4/true-api/product/info") => Json(new
        {
            results = Strings(r.Json()?["gtins"]).Select(Card).OfType<JsonObject>().Select(Public).ToArray(),
        }),
        ("POST", "/api/v3/true-api/lk/documents/create") => CreateDocument(r),
        ("GET", "/api/v4/true-api/doc/list") => Json(new
        {
            results = _documents
                .Where(d => r.Q("pg") == null || d.Group == Group(r.Q("pg")))
                .Where(d => string.IsNullOrEmpty(r.Q("number")) || d.Number == r.Q("number"))
                .Select(d => new { number = d.Number, docDate = d.Date.ToString("O"), type = d.Type, status = d.Status, senderInn = d.SenderInn, productGroup = d.Group, errorReason = d.Reason })
                .ToArray(),
            nextPage = false,
        }),
        ("GET", "/api/v3/true-api/elk/product-groups/balance") => _balances.TryGetValue(r.Q("productGroupId") ?? "", out var balance)
            ? Json(new { balance, organisationId = Long(_participant["organisationId"]) ?? 1, productGroupId = int.Parse(r.Q("productGroupId")!) })
            : Error(404, 404, $"Нет лицевого счёта для товарной группы {r.Q("productGroupId")}"),
        ("GET", var p) when p.StartsWith("/api/v3/facade/participants/") => Participant(p["/api/v3/facade/participants/".Length..]),
        ("GET", "/v3/product") => Kmt(r.Q("gtin")),
        _ => null,
    };

    Reply GtinPage(Req r)
    {
        var limit = int.TryParse(r.Q("limit"), out var l) ? l : 20;
        var page = int.TryParse(r.Q("page"), out var p) ? p : 0;
        var cards = CardsOf(r.Q("pg")).ToList();
        return Json(new
        {
            results = cards.Skip(page * limit).Take(limit).Select(c => new
            {
                gtin = Str(c["gtin"]),
                goodStatus = Str(c["goodStatus"]) ?? "published",
                isKit = c["isKit"]?.GetValue<bool>() ?? false,
                isSet = c["isSet"]?.GetValue<bool>() ?? false,
                isGtinSubbaccount = false,
            }).ToArray(),
            total = cards.Count,
        });
    }

    /// <summary>
    /// Stores the document; it is CHECKED_OK when every code in it was issued here and not dropped,
    /// and its participant is the one the token belongs to. The reply is the document number as text.
    /// </summary>
    Reply CreateDocument(Req r)
    {
        // This stub reads only type and product_document. Unlike the real True API, which rejects
        // a document sent without its signature, it neither requires nor checks that signature.
        var body = r.Json();
        var type = Str(body?["type"]);
        var content = Str(body?["product_document"]);
        if (string.IsNullOrEmpty(r.Q("pg"))) return Error(400, 400, "Не указана товарная группа (pg)");
        if (string.IsNullOrEmpty(type)) return FieldError("type: не указан тип документа");
        JsonObject? document;
        try { document = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(content ?? ""))) as JsonObject; }
        catch (Exception) { document = null; }
        if (document == null) return FieldError("product_document: не JSON в Base64");

        var doc = new TrueDocument
        {
            Number = Guid.NewGuid().ToString(),
            Type = type,
            Group = Group(r.Q("pg")),
            Date = DateTime.UtcNow,
            SenderInn = Str(document["participant_inn"]) ?? Str(document["trade_participant_inn"]) ?? Str(document["inn"]),
            Status = "CHECKED_OK",
        };
        var kis = Objects(document["products"]).Concat(Objects(document["products_list"]))
            .SelectMany(item => CodeFields.Select(f => Str(item[f]))).Where(s => !string.IsNullOrEmpty(s)).Select(s => Ki(s!)).ToList();
        var bad = kis.FirstOrDefault(ki => !_codes.TryGetValue(ki, out var state) || state == "DROPPED");
        if (doc.SenderInn != null && doc.SenderInn != Str(_participant["inn"])) doc.Reason = $"ИНН {doc.SenderInn} не совпадает с ИНН владельца токена";
        else if (bad != null) doc.Reason = $"Код {bad} не выпускался или выбыл";
        if (doc.Reason != null) doc.Status = "CHECKED_NOT_OK";
        else foreach (var ki in kis) _codes[ki] = "INTRODUCED";
        _documents.Add(doc);
        return new Reply(200, doc.Number, "text/plain; charset=utf-8");
    }

    Reply Participant(string inn)
    {
        var participant = _participants.FirstOrDefault(p => Str(p["inn"]) == inn);
        return participant == null ? Error(404, 404, $"Участник с ИНН {inn} не найден") : Json(participant);
    }

    /// <summary>Catalogue answer: the card's name, its GTIN as identifier and its attributes.</summary>
    Reply Kmt(string? gtin)
    {
        var card = Card(gtin);
        if (card == null) return Error(404, 404, $"Товар {gtin} не найден в каталоге");
        return Json(new
        {
            apiversion = 3,
            result = new[]
            {
                new
                {
                    good_id = Int(card["goodId"]) ?? _cards.IndexOf(card) + 1,
                    good_name = Str(card["name"]),
                    identified_by = new[] { new { value = gtin, type = "gtin", multiplier = 1, level = "trade-unit" } },
                    good_attrs = card["goodAttrs"]?.DeepClone() ?? new JsonArray(),
                },
            },
        });
    }
}
