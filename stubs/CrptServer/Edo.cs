// Local stand-in of the marking system's servers (SUZ, True API, catalogue, EDO): the EDO document exchange.
using System.Security;
using System.Text;
using System.Text.Json.Nodes;

namespace CrptStandIn;

public sealed partial class CrptServer
{
    sealed class EdoDocument
    {
        public string Id = "";
        public string Number = "";
        public DateTime Date;
        public JsonObject? Partner;
        public int Status;
        public long TotalPrice;
        public long TotalVat;
        public byte[]? Content;       // Windows-1251 XML; built from the fields when not uploaded
        public string? Signature;
    }

    static readonly Encoding Cp1251 = CodePagesEncodingProvider.Instance.GetEncoding(1251)!;
    readonly List<EdoDocument> _incoming = new();
    readonly List<EdoDocument> _outgoing = new();

    void LoadEdo(JsonObject data)
    {
        var edo = data["edo"] as JsonObject ?? new JsonObject();
        _incoming.AddRange(Objects(edo["incoming"]).Select(d => EdoFrom(d, "sender")));
        _outgoing.AddRange(Objects(edo["outgoing"]).Select(d => EdoFrom(d, "recipient")));
    }

    static EdoDocument EdoFrom(JsonObject d, string partner) => new()
    {
        Id = Str(d["id"]) ?? Guid.NewGuid().ToString(),
        Number = Str(d["number"]) ?? "",
        Date = DateTime.TryParse(Str(d["date"]), out var date) ? date : DateTime.Now,
        Partner = d[partner]?.DeepClone().AsObject(),
        Status = Int(d["status"]) ?? 0,
        TotalPrice = Long(d["total_price"]) ?? 0,
        TotalVat = Long(d["total_vat_amount"]) ?? 0,
    };

    Reply? RouteEdo(Req r)
    {
        const string incoming = "/api/v1/incoming-documents", outgoing = "/api/v1/outgoing-documents";
        var p = r.Path;
        if (r.Method == "GET" && p == incoming) return EdoList(_incoming, "sender");
        if (r.Method == "GET" && p == outgoing) return EdoList(_outgoing, "recipient");
        if (r.Method == "POST" && p == outgoing) return Upload(r);
        foreach (var (prefix, list) in new[] { (incoming, _incoming), (outgoing, _outgoing) })
        {
            if (!p.StartsWith(prefix + "/")) continue;
            var rest = p[(prefix.Length + 1)..].Split('/');
            if (rest.Length != 2) return null;
            var doc = list.Find(d => d.Id == rest[0]);
            if (doc == null) return Error(404, 404, $"Документ {rest[0]} не найден");
            if (r.Method == "GET" && rest[1] == "content")
                return new Reply(200, "", "application/xml; charset=windows-1251", doc.Content ?? BuildContent(doc));
            if (r.Method == "POST" && rest[1] == "signature" && list == _outgoing) return Sign(r, doc);
        }
        return null;
    }

    /// <summary>Dates go out as epoch milliseconds, as the EDO server sends them.</summary>
    static Reply EdoList(List<EdoDocument> docs, string partner) => Json(new
    {
        items = docs.Select(d => new JsonObject
        {
            ["id"] = d.Id,
            ["date"] = new DateTimeOffset(d.Date).ToUnixTimeMilliseconds(),
            ["number"] = d.Number,
            [partner] = d.Partner?.DeepClone(),
            ["status"] = d.Status,
            ["total_price"] = d.TotalPrice,
            ["total_vat_amount"] = d.TotalVat,
        }).ToArray(),
        count = docs.Count,
    });

    /// <summary>
    /// Yields one element with a few attributes, far less than a real UPD file from an EDO server.
    /// It is used only for documents loaded from the data file, since uploads keep their own bytes.
    /// </summary>
    static byte[] BuildContent(EdoDocument d)
    {
        static string A(object? v) => SecurityElement.Escape(v?.ToString() ?? "");
        var partner = d.Partner ?? new JsonObject();
        var xml = "<?xml version=\"1.0\" encoding=\"windows-1251\"?>\n" +
                  $"<Файл ИдФайл=\"ON_NSCHFDOPPR_{A(d.Id)}\" ВерсФорм=\"5.01\">" +
                  $"<Документ НомерДок=\"{A(d.Number)}\" ДатаДок=\"{d.Date:dd.MM.yyyy}\" " +
                  $"Контрагент=\"{A(Str(partner["name"]))}\" ИННКонтрагента=\"{A(Str(partner["inn"]))}\" " +
                  $"СтТовУчНал=\"{d.TotalPrice / 100m:0.00}\" СумНал=\"{d.TotalVat / 100m:0.00}\"/></Файл>";
        return Cp1251.GetBytes(xml);
    }

    /// <summary>multipart/form-data with the file in the part named "content"; the reply holds the new id.</summary>
    Reply Upload(Req r)
    {
        // Any non-empty file is accepted and stored as it is; a real EDO operator checks the
        // document's format before taking it.
        var (fileName, content) = ContentPart(r.Body);
        if (content == null || content.Length == 0) return FieldError("content: файл не передан");
        var doc = new EdoDocument
        {
            Id = Guid.NewGuid().ToString(),
            Number = Path.GetFileNameWithoutExtension(fileName ?? "document"),
            Date = DateTime.Now,
            Content = content,
        };
        _outgoing.Add(doc);
        return Json(new { id = doc.Id });
    }

    Reply Sign(Req r, EdoDocument doc)
    {
        var signature = Encoding.ASCII.GetString(r.Body).Trim();
        if (signature.Length == 0) return FieldError("signature: подпись не передана");
        doc.Signature = signature;
        doc.Status = 61;   // signed, sent
        return Json(new { id = doc.Id, status = doc.Status });
    }

    /// <summary>The boundary is taken from the body's first line, so a mismatched header does not matter.</summary>
    static (string? fileName, byte[]? content) ContentPart(byte[] body)
    {
        var latin = Encoding.Latin1.GetString(body);     // one char per byte, so indexes match
        var firstLine = latin.IndexOf("\r\n", StringComparison.Ordinal);
        if (!latin.StartsWith("--") || firstLine < 0) return (null, null);
        var boundary = latin[..firstLine];
        foreach (var part in latin.Split(boundary))
        {
            var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd < 0) continue;
            var headers = part[..headerEnd];
            if (!headers.Contains("name=\"content\"")) continue;
            var data = part[(headerEnd + 4)..];
            if (data.EndsWith("\r\n")) data = data[..^2];
            var fileAt = headers.IndexOf("filename=\"", StringComparison.Ordinal);
            var fileName = fileAt < 0 ? null : headers[(fileAt + 10)..].Split('"')[0];
            return (fileName == null ? null : Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(fileName)), Encoding.Latin1.GetBytes(data));
        }
        return (null, null);
    }
}
