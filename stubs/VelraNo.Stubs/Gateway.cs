// Stand-in for VelraNo's AI gateway ("velrano-ai-gateway", a separate local server whose binary is not in the tree).
// Admin API on 127.0.0.1:11581 (snake_case JSON under /admin, Bearer token from {base}/Server/AIGateway/admin.token,
// which it writes at start) and the proxy on 127.0.0.1:11580, which forwards /v1 requests with a gateway key to the
// channel that the routing picks (model mappings, the key's allowed channels, channel models, priority) and records
// each request; usage, summaries, timeseries, request stats, allowances, reachability and route previews are computed
// from those records. Everything is kept in one JSON file. Ports come from the conf file VelraNo writes
// (etc/ai-gateway/ai-gateway-v1-compat.conf) or the command line.
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Stubs;

public static partial class Gateway
{
    public sealed record Options(int ProxyPort, int AdminPort, string BaseDir, string DataFile, string Version)
    {
        public static Options Parse(string[] args)
        {
            string? Arg(string name)
            {
                int i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            }

            string baseDir = Arg("--base") ?? AppContext.BaseDirectory;
            string conf = Arg("--config") ?? Path.Combine(baseDir, "etc", "ai-gateway", "ai-gateway-v1-compat.conf");
            string? Conf(string key) => File.Exists(conf)
                ? File.ReadAllLines(conf).Select(l => l.Split('=', 2)).Where(p => p.Length == 2 && p[0].Trim() == key)
                    .Select(p => p[1].Trim()).FirstOrDefault()
                : null;
            return new Options(int.Parse(Arg("--proxy-port") ?? Conf("proxy_port") ?? "11580"),
                int.Parse(Arg("--admin-port") ?? Conf("admin_port") ?? "11581"), baseDir,
                Arg("--data") ?? Path.Combine(baseDir, "ai-gateway", "data", "gateway.json"), Arg("--version") ?? "1.5.0");
        }
    }

    public static async Task<int> RunAsync(string[] args)
    {
        var options = Options.Parse(args);
        var app = Build(options);
        Console.WriteLine($"AI gateway stand-in: proxy http://127.0.0.1:{options.ProxyPort}/v1, admin http://127.0.0.1:{options.AdminPort}/admin, data {options.DataFile}");
        await app.RunAsync();
        return 0;
    }

    public static WebApplication Build(Options o)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{o.ProxyPort}", $"http://127.0.0.1:{o.AdminPort}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var store = new Store(o.DataFile);
        string adminToken = WriteAdminToken(o.BaseDir);
        var upstream = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        // the admin API answers on the admin port with the admin token; the proxy on the proxy port
        app.Use(async (context, next) =>
        {
            bool admin = context.Connection.LocalPort == o.AdminPort;
            if (admin && context.Request.Headers.Authorization.ToString() != "Bearer " + adminToken)
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsJsonAsync(new { error = "invalid admin token" });
                return;
            }
            if (admin == context.Request.Path.StartsWithSegments("/v1"))
            {
                context.Response.StatusCode = 404;
                return;
            }
            await next();
        });

        MapStatus(app, store, o);
        MapChannels(app, store, upstream);
        MapTokens(app, store);
        MapRouting(app, store);
        MapUsage(app, store);
        MapLicenceAndAccounts(app, store);
        app.Map("/v1/{**rest}", (HttpContext context, string rest) => ProxyAsync(context, rest, store, upstream));
        return app;
    }

    /// <summary>Writes a fresh admin token where the program reads it ({base}/Server/AIGateway/admin.token).</summary>
    private static string WriteAdminToken(string baseDir)
    {
        string dir = Path.Combine(baseDir, "Server", "AIGateway");
        Directory.CreateDirectory(dir);
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        File.WriteAllText(Path.Combine(dir, "admin.token"), token);
        return token;
    }

    private static void MapStatus(WebApplication app, Store store, Options o)
    {
        app.MapGet("/admin/status", () => Results.Json(new { status = "ok", version = o.Version }));
        app.MapGet("/admin/diagnostics", () => store.Read(root => Results.Json(new
        {
            version = o.Version,
            db_path = o.DataFile,
            channels = new
            {
                total = store.All("channels").Count,
                enabled = store.All("channels").Count(c => Bool(c, "enabled")),
            },
        })));
        app.MapGet("/admin/capabilities", () => Results.Json(new
        {
            version = o.Version,
            capabilities = new[] { "client_openai_chat_completions", "upstream_openai_chat" }.Select(id => new { id, status = "supported" }),
        }));
    }

    // ---------------------------------------------------------------- the proxy

    private static async Task ProxyAsync(HttpContext context, string rest, Store store, HttpClient upstream)
    {
        var started = Stopwatch.StartNew();
        string auth = context.Request.Headers.Authorization.ToString();
        string key = auth.StartsWith("Bearer ") ? auth[7..] : context.Request.Headers["x-api-key"].ToString();
        var token = store.Read(_ => store.All("tokens").FirstOrDefault(t => Str(t, "plaintext") == key && Str(t, "status") == "active"));
        if (token is null)
        {
            context.Response.StatusCode = 401;
            await context.Response.WriteAsJsonAsync(new { error = new { message = "invalid gateway key", type = "authentication_error" } });
            return;
        }

        using var reader = new StreamReader(context.Request.Body);
        string body = await reader.ReadToEndAsync();
        JsonObject? json = body.Length > 0 ? JsonNode.Parse(body) as JsonObject : null;
        string model = json?["model"]?.GetValue<string>() ?? "";
        string protocol = rest.StartsWith("messages") ? "anthropic" : "openai";
        var route = store.Read(_ => Resolve(store, Str(token, "id"), Str(token, "client_kind"), protocol, model));
        var record = new JsonObject
        {
            ["request_id"] = NewId("req"), ["token_id"] = Str(token, "id"), ["token_name"] = Str(token, "name"),
            ["client_kind"] = Str(token, "client_kind"), ["ingress_protocol"] = protocol, ["request_type"] = rest,
            ["requested_model"] = model, ["resolved_model"] = route.Model, ["streaming"] = json?["stream"]?.GetValue<bool>() == true,
            ["started_at"] = Now(),
        };

        if (route.Channel is null)
        {
            Finish(store, record, started, 503, "failed", "no_channel", null);
            context.Response.StatusCode = 503;
            await context.Response.WriteAsJsonAsync(new { error = new { message = $"no channel serves model '{model}'", type = "no_channel" } });
            return;
        }

        var channel = route.Channel;
        record["final_channel_id"] = Str(channel, "id");
        record["final_channel_name"] = Str(channel, "name");
        if (await BudgetRefusedAsync(context, store, record, started))
        {
            return;
        }
        if (json is not null && route.Model != model)
        {
            json["model"] = route.Model;
        }

        var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), ChannelUrl(channel, rest) + context.Request.QueryString);
        if (body.Length > 0)
        {
            request.Content = new StringContent(json?.ToJsonString() ?? body, Encoding.UTF8, "application/json");
        }
        if (Str(channel, "channel_type") == "anthropic")
        {
            // Anthropic's API takes its key as x-api-key and names its version
            request.Headers.Add("x-api-key", Str(channel, "api_key"));
            request.Headers.Add("anthropic-version", context.Request.Headers["anthropic-version"].ToString() is { Length: > 0 } v ? v : "2023-06-01");
        }
        else if (!string.IsNullOrEmpty(Str(channel, "api_key")))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Str(channel, "api_key"));
        }

        try
        {
            using var response = await upstream.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            context.Response.StatusCode = (int)response.StatusCode;
            context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
            var copy = new MemoryStream();
            await using (var stream = await response.Content.ReadAsStreamAsync())
            {
                var buffer = new byte[8192];
                int n;
                while ((n = await stream.ReadAsync(buffer)) > 0)
                {
                    copy.Write(buffer, 0, n);
                    await context.Response.Body.WriteAsync(buffer.AsMemory(0, n));
                    await context.Response.Body.FlushAsync();
                }
            }
            bool ok = response.IsSuccessStatusCode;
            Finish(store, record, started, (int)response.StatusCode, ok ? "succeeded" : "failed", ok ? null : "upstream_error",
                UsageOf(Encoding.UTF8.GetString(copy.ToArray())));
            if (ok)
            {
                store.Write(_ => channel["quota_used"] = Num(channel, "quota_used") + 1);
            }
        }
        catch (HttpRequestException ex)
        {
            Finish(store, record, started, 502, "failed", "upstream_unreachable", null);
            context.Response.StatusCode = 502;
            await context.Response.WriteAsJsonAsync(new { error = new { message = ex.Message, type = "upstream_unreachable" } });
        }
    }

    /// <summary>The URL of a channel's endpoint: its base URL (with or without /v1) and the path after /v1.</summary>
    private static string ChannelUrl(JsonObject channel, string rest)
    {
        string baseUrl = Str(channel, "base_url").TrimEnd('/');
        return (baseUrl.EndsWith("/v1") ? baseUrl : baseUrl + "/v1") + "/" + rest;
    }

    /// <summary>Token counts of an OpenAI or Anthropic answer (a JSON body, or the last usage of an SSE stream).</summary>
    private static (long Input, long Output)? UsageOf(string text)
    {
        foreach (string part in text.Split('\n').Select(l => l.StartsWith("data:") ? l[5..].Trim() : l).Reverse().Prepend(text))
        {
            try
            {
                if (JsonNode.Parse(part)?["usage"] is JsonObject usage)
                {
                    return ((long?)usage["prompt_tokens"] ?? (long?)usage["input_tokens"] ?? 0,
                        (long?)usage["completion_tokens"] ?? (long?)usage["output_tokens"] ?? 0);
                }
            }
            catch (JsonException)
            {
                // not a JSON line
            }
        }
        return null;
    }

    private static void Finish(Store store, JsonObject record, Stopwatch started, int status, string outcome,
        string? errorCategory, (long Input, long Output)? usage)
    {
        record["status"] = outcome;
        record["upstream_status"] = status;
        record["error_category"] = errorCategory;
        record["latency_ms"] = started.ElapsedMilliseconds;
        record["input_tokens"] = usage?.Input ?? 0;
        record["output_tokens"] = usage?.Output ?? 0;
        record["total_tokens"] = (usage?.Input ?? 0) + (usage?.Output ?? 0);
        record["cost_usd"] = store.Read(_ => CostOf(store, Str(record, "final_channel_id"), Str(record, "resolved_model"), usage));
        record["completed_at"] = Now();
        store.Write(_ => { store.Coll("requests").Add(record); return 0; });
    }

    /// <summary>Cost from the pricing of the channel's provider for the model (USD per million tokens); 0 without pricing.</summary>
    private static double CostOf(Store store, string channelId, string model, (long Input, long Output)? usage)
    {
        var provider = store.Find("channels", channelId) is { } channel ? Str(channel, "channel_type") : "";
        var price = store.All("pricing").FirstOrDefault(p => Str(p, "provider") == provider && Str(p, "model") == model);
        return price is null || usage is null ? 0
            : (usage.Value.Input * Dbl(price, "input_cost_per_1m") + usage.Value.Output * Dbl(price, "output_cost_per_1m")) / 1_000_000;
    }

    // ---------------------------------------------------------------- shared helpers

    /// <summary>The gateway's data: collections of JSON objects in one file, saved after every change.</summary>
    private sealed class Store
    {
        private readonly string _file;
        private readonly JsonObject _root;
        private readonly object _lock = new();

        public Store(string file)
        {
            _file = file;
            _root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsObject() : new JsonObject();
        }

        public List<JsonObject> All(string name) => Coll(name).Select(n => n!.AsObject()).ToList();

        public JsonArray Coll(string name) => _root[name] as JsonArray ?? (JsonArray)(_root[name] = new JsonArray());

        public JsonObject Settings => _root["settings"] as JsonObject ?? (JsonObject)(_root["settings"] = new JsonObject());

        public JsonObject? Find(string name, string id) => All(name).FirstOrDefault(x => Str(x, "id") == id);

        public T Read<T>(Func<JsonObject, T> read)
        {
            lock (_lock) return read(_root);
        }

        public T Write<T>(Func<JsonObject, T> write)
        {
            lock (_lock)
            {
                var result = write(_root);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file))!);
                File.WriteAllText(_file, _root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                return result;
            }
        }
    }

    private static string NewId(string prefix) => prefix + "_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

    private static string Now() => DateTime.UtcNow.ToString("O");

    private static string Str(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue(out string? s) ? s : "";

    private static bool Bool(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue(out bool b) && b;

    private static long Num(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue(out long n) ? n : 0;

    private static double Dbl(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue(out double d) ? d : 0;

    private static List<string> Strs(JsonObject o, string key)
        => o[key] is JsonArray a ? a.Select(n => n?.GetValue<string>() ?? "").Where(s => s.Length > 0).ToList() : new();

    private static async Task<JsonObject> BodyAsync(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        string text = await reader.ReadToEndAsync();
        return text.Length == 0 ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }

    /// <summary>Sets every non-null field of <paramref name="patch"/> on <paramref name="target"/>.</summary>
    private static JsonObject Merge(JsonObject target, JsonObject patch)
    {
        foreach (var (name, value) in patch.ToList())
        {
            if (value is not null)
            {
                target[name] = value.DeepClone();
            }
        }
        target["updated_at"] = Now();
        return target;
    }

    private static JsonObject Create(Store store, string collection, string prefix, JsonObject body)
    {
        foreach (var (name, _) in body.Where(p => p.Value is null).ToList())
        {
            body.Remove(name); // unset: the record keeps its defaults
        }
        body["id"] = NewId(prefix);
        body["created_at"] = Now();
        body["updated_at"] = Now();
        store.Write(_ => { store.Coll(collection).Add(body); return body; });
        return body;
    }

    private static IResult NotFound(string what) => Results.Json(new { error = what + " not found", reason = "not_found" }, statusCode: 404);

    private static IResult BadRequest(string error) => Results.Json(new { error, reason = "invalid_input" }, statusCode: 400);
}
