// Local stand-in of the marking system's servers (SUZ, True API, catalogue, EDO): host, routing, sign-in and tokens.
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CrptStandIn;

/// <summary>
/// One HttpListener on http://127.0.0.1:PORT/ serves every address the connector is given. The state
/// (cards, orders, codes, reports, documents, tokens) lives in memory and starts from a JSON file.
/// No signature is checked.
/// </summary>
public sealed partial class CrptServer : IDisposable
{
    internal const char GS = '\u001d';
    static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(10);

    readonly object _gate = new();
    HttpListener? _listener;
    readonly Dictionary<string, string> _challenges = new();   // uuid -> data to sign
    readonly Dictionary<string, DateTime> _tokens = new();     // token -> expiry (UTC)
    readonly HashSet<string> _connectionIds = new();
    JsonObject _participant = new();
    List<JsonObject> _participants = new();
    string _omsId = "";

    public int Port { get; private set; }

    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("usage: CrptServer PORT data.json");
            return 2;
        }
        using var server = new CrptServer();
        server.Start(port, args[1]);
        Console.WriteLine($"CrptServer: http://127.0.0.1:{port}/ (Ctrl+C stops it)");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.Wait();
        return 0;
    }

    public void Start(int port, string jsonPath)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Load(JsonNode.Parse(File.ReadAllText(jsonPath))!.AsObject());
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _listener = listener;
        Port = port;
        _ = Task.Run(() => AcceptLoop(listener));
    }

    public void Stop()
    {
        var listener = _listener;
        _listener = null;
        try { listener?.Close(); } catch (ObjectDisposedException) { }
    }

    public void Dispose() => Stop();

    void Load(JsonObject data)
    {
        _participants = Objects(data["participants"]).ToList();
        _participant = _participants.FirstOrDefault() ?? new JsonObject { ["inn"] = "0000000000" };
        var suz = data["suz"] as JsonObject ?? new JsonObject();
        _omsId = Str(suz["omsId"]) ?? "";
        foreach (var id in Strings(suz["connectionIds"])) _connectionIds.Add(id);
        // Tokens listed in the data file are stored with DateTime.MaxValue, so they never expire
        // here. The real order station's client tokens have a limited lifetime.
        foreach (var token in Strings(suz["clientTokens"])) _tokens[token] = DateTime.MaxValue;
        LoadCatalogue(data);
        LoadSuz(data);
        LoadEdo(data);
    }

    async Task AcceptLoop(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(ctx));
        }
    }

    void Serve(HttpListenerContext ctx)
    {
        Reply reply;
        try
        {
            var req = new Req(ctx.Request);
            lock (_gate) reply = Route(req);
        }
        catch (Exception ex)
        {
            reply = Error(500, 500, "Сбой заглушки: " + ex.GetType().Name);
        }
        try
        {
            var bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Text);
            ctx.Response.StatusCode = reply.Status;
            ctx.Response.ContentType = reply.ContentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes);
            ctx.Response.Close();
        }
        catch (Exception) { ctx.Response.Abort(); }
    }

    Reply Route(Req r)
    {
        const string signIn = "/api/v3/true-api/auth/simpleSignIn";
        var p = r.Path;
        if (p == "/api/v3/true-api/auth/key" && r.Method == "GET") return Challenge();
        if (p == signIn && r.Method == "POST") return SignIn(r, null);
        if (p.StartsWith(signIn + "/") && r.Method == "POST") return SignIn(r, p[(signIn.Length + 1)..]);
        if (p == "/api/v1/session") return r.Method == "GET" ? Challenge() : SignIn(r, null);
        if (p.StartsWith("/api/v2/")) return Suz(r);

        var refusal = CheckBearer(r);
        if (refusal != null) return refusal;
        return RouteTrueApi(r) ?? RouteEdo(r) ?? Error(404, 404, $"Нет метода {r.Method} {p}");
    }

    // ---- sign-in: challenge (uuid + data), then uuid + signed data -> token -------------------------------

    Reply Challenge()
    {
        var uuid = Guid.NewGuid().ToString();
        var data = RandomText(30, Alnum);
        _challenges[uuid] = data;
        return Json(new { uuid, data });
    }

    Reply SignIn(Req r, string? connectionId)
    {
        var body = r.Json();
        var uuid = Str(body?["uuid"]);
        if (uuid == null || !_challenges.Remove(uuid))
            return Error(400, 400, "Неизвестный или уже использованный uuid");
        if (connectionId != null && !_connectionIds.Contains(connectionId))
            return Error(400, 400, $"Неизвестный идентификатор подключения {connectionId}");
        var token = NewToken();
        _tokens[token] = DateTime.UtcNow + TokenLifetime;
        return Json(new { token });
    }

    /// <summary>JWT-shaped token (unsigned): the connector reads "inn" from its payload.</summary>
    string NewToken()
    {
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var payload = JsonSerializer.Serialize(new
        {
            inn = Str(_participant["inn"]),
            pid = Guid.NewGuid().ToString(),
            exp = DateTimeOffset.UtcNow.Add(TokenLifetime).ToUnixTimeSeconds(),
        });
        // The header names alg none and the signature part is fixed text, unlike the True API,
        // whose tokens are signed.
        return B64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + B64(payload) + "." + B64("stand-in");
    }

    /// <summary>null when the bearer token is one this stand-in issued and still valid.</summary>
    Reply? CheckBearer(Req r)
    {
        var header = r.Headers["Authorization"] ?? "";
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";
        if (token.Length == 0) return Error(401, 401, "Токен не передан");
        if (!_tokens.TryGetValue(token, out var expiry)) return Error(401, 401, "Токен недействителен");
        if (expiry < DateTime.UtcNow) return Error(401, 401, "Срок действия токена истёк");
        return null;
    }

    // ---- replies ------------------------------------------------------------------------------------

    internal sealed record Reply(int Status, string Text, string ContentType = "application/json; charset=utf-8", byte[]? Bytes = null);

    static Reply Json(object value, int status = 200) => new(status, JsonSerializer.Serialize(value, JsonOptions));

    /// <summary>The error shape the connector reads: globalErrors[0].error / errorCode.</summary>
    static Reply Error(int status, int code, string text) =>
        Json(new { success = false, globalErrors = new[] { new { error = text, errorCode = code } } }, status);

    /// <summary>A field validation error: fieldErrors[0].fieldName (the text before ':') / fieldError / errorCode.</summary>
    static Reply FieldError(string text) =>
        Json(new { success = false, fieldErrors = new[] { new { fieldName = text.Split(':')[0], fieldError = text, errorCode = 400 } } }, 400);

    // ---- request and JSON helpers ---------------------------------------------------------------------

    internal sealed class Req
    {
        public string Method { get; }
        public string Path { get; }
        public NameValueCollection Query { get; }
        public NameValueCollection Headers { get; }
        public byte[] Body { get; }
        public string? ContentType { get; }

        public Req(HttpListenerRequest request)
        {
            Method = request.HttpMethod.ToUpperInvariant();
            Path = Uri.UnescapeDataString(request.Url!.AbsolutePath).TrimEnd('/');
            Query = request.QueryString;
            Headers = request.Headers;
            ContentType = request.ContentType;
            using var ms = new MemoryStream();
            if (request.HasEntityBody) request.InputStream.CopyTo(ms);
            Body = ms.ToArray();
        }

        public string? Q(string name) => Query[name];

        public JsonNode? Json()
        {
            try { return Body.Length == 0 ? null : JsonNode.Parse(Encoding.UTF8.GetString(Body)); }
            catch (JsonException) { return null; }
        }
    }

    internal static string? Str(JsonNode? node) =>
        node is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;

    internal static int? Int(JsonNode? node) =>
        node is JsonValue v && (v.TryGetValue<int>(out var i) || (v.TryGetValue<string>(out var s) && int.TryParse(s, out i))) ? i : null;

    internal static long? Long(JsonNode? node) =>
        node is JsonValue v && (v.TryGetValue<long>(out var l) || (v.TryGetValue<string>(out var s) && long.TryParse(s, out l))) ? l : null;

    internal static IEnumerable<JsonObject> Objects(JsonNode? node) =>
        node is JsonArray a ? a.OfType<JsonObject>() : Enumerable.Empty<JsonObject>();

    internal static IEnumerable<string> Strings(JsonNode? node) =>
        node is JsonArray a ? a.Select(Str).Where(s => !string.IsNullOrEmpty(s)).Select(s => s!) : Enumerable.Empty<string>();

    internal const string Alnum = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    internal static string RandomText(int length, string alphabet) =>
        new(Enumerable.Range(0, length).Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]).ToArray());

    internal static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
}
