// The AI gateway stand-in's admin endpoints (see Gateway.cs): channels, keys, routing, usage, licence and accounts.
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace VelraNo.Stubs;

public static partial class Gateway
{
    // ---------------------------------------------------------------- channels

    /// <summary>A channel as the admin API shows it: its key is never sent back.</summary>
    private static JsonObject ChannelView(JsonObject c)
    {
        var view = c.DeepClone().AsObject();
        view.Remove("api_key");
        view["has_api_key"] = Str(c, "api_key").Length > 0;
        view["health_status"] ??= "unknown";
        view["quota_used"] = Num(c, "quota_used");
        return view;
    }

    private static bool Usable(JsonObject c)
        => Bool(c, "enabled") && Str(c, "health_status") != "unhealthy"
           && (c["quota_limit"] is null || Num(c, "quota_used") < Num(c, "quota_limit"));

    private static void MapChannels(WebApplication app, Store store, HttpClient upstream)
    {
        app.MapGet("/admin/channels", () => store.Read(_ => Results.Json(store.All("channels").Select(ChannelView))));
        app.MapGet("/admin/channels/usable", () => store.Read(_ =>
        {
            var all = store.All("channels");
            return Results.Json(new { has_usable_channel = all.Any(Usable), usable_count = all.Count(Usable), total_count = all.Count });
        }));
        app.MapPost("/admin/channels", async (HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            if (Str(body, "name").Trim().Length == 0 || Str(body, "base_url").Trim().Length == 0)
            {
                return BadRequest("a channel needs a name and a base URL");
            }
            if (!Uri.TryCreate(Str(body, "base_url").Trim(), UriKind.Absolute, out var url) || url.Scheme is not ("http" or "https"))
            {
                return Results.Json(new { error = "the endpoint could not be verified", reason = "endpoint_unverified" }, statusCode: 400);
            }
            body["enabled"] ??= true;
            return Results.Json(ChannelView(Create(store, "channels", "ch", body)));
        });
        app.MapMethods("/admin/channels/{id}", new[] { "PATCH" }, async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("channels", id) is { } c ? Results.Json(ChannelView(Merge(c, body))) : NotFound("channel"));
        });
        app.MapDelete("/admin/channels/{id}", (string id) => store.Write(_ =>
            store.Find("channels", id) is { } c && store.Coll("channels").Remove(c) ? Results.NoContent() : NotFound("channel")));
        app.MapPost("/admin/channels/{id}/quota", async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("channels", id) is { } c ? Results.Json(ChannelView(Merge(c, body))) : NotFound("channel"));
        });
        app.MapPost("/admin/channels/{id}/reset-quota", (string id) => store.Write(_ =>
            store.Find("channels", id) is { } c ? Results.Json(ChannelView(Merge(c, new JsonObject { ["quota_used"] = 0 }))) : NotFound("channel")));
        app.MapPost("/admin/channels/{id}/refresh-balance", (string id) => store.Write(_ =>
            store.Find("channels", id) is { } c ? Results.Json(ChannelView(Merge(c, new JsonObject { ["balance_updated_at"] = Now() }))) : NotFound("channel")));

        // tests, model discovery and probes ask the upstream's /v1/models
        app.MapPost("/admin/test", async (HttpRequest r) => Results.Json(await TestAsync(upstream, await BodyAsync(r))));
        app.MapPost("/admin/channels/{id}/test", async (string id) =>
        {
            if (store.Read(_ => store.Find("channels", id)?.DeepClone().AsObject()) is not { } c) return NotFound("channel");
            var result = await TestAsync(upstream, c);
            store.Write(_ =>
            {
                if (store.Find("channels", id) is { } saved)
                {
                    saved["health_status"] = Bool(result, "success") ? "healthy" : "unhealthy";
                    saved["last_health_check_at"] = Now();
                    saved["last_health_check_error"] = result["error"]?.DeepClone();
                    store.Coll("health").Add(new JsonObject { ["channel_id"] = id, ["checked_at"] = Now(), ["status"] = saved["health_status"]!.DeepClone(), ["latency_ms"] = result["latency_ms"]!.DeepClone(), ["error"] = result["error"]?.DeepClone() });
                }
                return 0;
            });
            return Results.Json(result);
        });
        app.MapPost("/admin/models/discover", async (HttpRequest r) => Results.Json(await DiscoverAsync(upstream, await BodyAsync(r))));
        app.MapGet("/admin/channels/{id}/models", async (string id) =>
        {
            if (store.Read(_ => store.Find("channels", id)?.DeepClone().AsObject()) is not { } c) return NotFound("channel");
            var result = await DiscoverAsync(upstream, c);
            store.Write(_ => store.Find("channels", id) is { } saved
                ? Merge(saved, new JsonObject { ["discovered_models"] = new JsonArray(result["models"]!.AsArray().Select(m => (JsonNode?)m!["id"]!.DeepClone()).ToArray()), ["discovered_models_at"] = Now() })
                : null);
            return Results.Json(result);
        });
        app.MapPost("/admin/channels/probe", async (HttpRequest r) => Results.Json(await ProbeAsync(upstream, await BodyAsync(r))));
        app.MapPost("/admin/channels/{id}/probe", async (string id) =>
            store.Read(_ => store.Find("channels", id)?.DeepClone().AsObject()) is { } c ? Results.Json(await ProbeAsync(upstream, c)) : NotFound("channel"));
        app.MapGet("/admin/channels/{id}/health-history", (string id, int? limit) => store.Read(_ => Results.Json(
            store.All("health").Where(h => Str(h, "channel_id") == id).Reverse().Take(limit ?? 5))));
        // one row per model of the channel, priced by the channel's provider (its type) and the model
        app.MapGet("/admin/channels/{id}/model-pricing", (string id) => store.Read(_ => store.Find("channels", id) is not { } c ? NotFound("channel") : Results.Json(new
        {
            channel_id = id,
            provider = Str(c, "channel_type"),
            models = (c["models"] as JsonArray ?? new JsonArray()).Select(m => m!.GetValue<string>()).Select(m => new
            {
                model = m, in_allowlist = true, in_inventory = true,
                pricing = store.All("pricing").FirstOrDefault(p => Str(p, "provider") == Str(c, "channel_type") && Str(p, "model") == m) is { } p
                    ? new { id = Str(p, "id"), provider = Str(p, "provider"), input_cost_per_1m = Dbl(p, "input_cost_per_1m"),
                            output_cost_per_1m = Dbl(p, "output_cost_per_1m"), enabled = true, price_source = "manual" }
                    : null,
            }),
        })));
        app.MapPost("/admin/pricing", async (HttpRequest r) => Results.Json(Create(store, "pricing", "price", await BodyAsync(r))));
        app.MapMethods("/admin/pricing/{id}", new[] { "PATCH" }, async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("pricing", id) is { } p ? Results.Json(Merge(p, body)) : NotFound("pricing"));
        });
        app.MapGet("/admin/channels/timeseries", (HttpRequest r, string? channel_id, string? range, int? tz_offset_minutes) =>
            store.Read(_ => Results.Json(Timeseries(Requests(store, r), range ?? "24h", tz_offset_minutes ?? 0, "model", channel_id))));
    }

    private static async Task<(int Status, string Text, long Ms)?> GetModelsAsync(HttpClient upstream, JsonObject channel)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, ChannelUrl(channel, "models"));
        if (Str(channel, "api_key").Length > 0) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Str(channel, "api_key"));
        var watch = Stopwatch.StartNew();
        try
        {
            using var response = await upstream.SendAsync(request);
            return ((int)response.StatusCode, await response.Content.ReadAsStringAsync(), watch.ElapsedMilliseconds);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static List<string> ModelIds(string text)
    {
        try
        {
            return (JsonNode.Parse(text)?["data"] as JsonArray)?.Select(m => (string?)m?["id"] ?? "").Where(s => s.Length > 0).ToList() ?? new();
        }
        catch (Exception)
        {
            return new();
        }
    }

    private static async Task<JsonObject> TestAsync(HttpClient upstream, JsonObject channel)
    {
        var answer = await GetModelsAsync(upstream, channel);
        var models = answer is { Status: 200 } ? ModelIds(answer.Value.Text) : new();
        bool ok = answer is { Status: 200 };
        return new JsonObject
        {
            ["success"] = ok, ["status"] = answer?.Status, ["latency_ms"] = answer?.Ms, ["reachable"] = answer is not null,
            ["endpoint_reachable"] = answer is not null, ["authenticated"] = answer is not null && answer.Value.Status != 401,
            ["key_valid"] = answer is not null && answer.Value.Status is not (401 or 403), ["models_count"] = models.Count,
            ["models_preview"] = new JsonArray(models.Take(10).Select(m => (JsonNode?)m).ToArray()),
            ["normalized_base_url"] = ChannelUrl(channel, "").TrimEnd('/'),
            ["error"] = ok ? null : answer is null ? "upstream unreachable" : $"upstream answered {answer.Value.Status}",
        };
    }

    private static async Task<JsonObject> DiscoverAsync(HttpClient upstream, JsonObject channel)
    {
        var answer = await GetModelsAsync(upstream, channel);
        bool ok = answer is { Status: 200 };
        return new JsonObject
        {
            ["success"] = ok,
            ["models"] = new JsonArray((ok ? ModelIds(answer!.Value.Text) : new()).Select(m => (JsonNode?)new JsonObject { ["id"] = m, ["name"] = m, ["available"] = true }).ToArray()),
            ["error_message"] = ok ? null : "the upstream lists no models",
        };
    }

    private static async Task<JsonObject> ProbeAsync(HttpClient upstream, JsonObject channel)
    {
        var answer = await GetModelsAsync(upstream, channel);
        bool ok = answer is { Status: 200 };
        return new JsonObject
        {
            ["success"] = ok,
            ["detected_protocols"] = ok ? new JsonArray("openai") : new JsonArray(),
            ["protocol_endpoints"] = ok ? new JsonObject { ["openai"] = ChannelUrl(channel, "").TrimEnd('/') } : new JsonObject(),
            ["error"] = ok ? null : "no OpenAI-compatible endpoint answered",
        };
    }

    // ---------------------------------------------------------------- keys

    private static JsonObject TokenView(JsonObject t)
    {
        var view = t.DeepClone().AsObject();
        view.Remove("plaintext");
        return view;
    }

    private static JsonObject Receipt(JsonObject t)
        => new() { ["id"] = Str(t, "id"), ["name"] = Str(t, "name"), ["key_prefix"] = Str(t, "key_prefix"), ["token"] = Str(t, "plaintext") };

    private static void NewKey(JsonObject t)
    {
        string key = "sk-vn-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
        t["plaintext"] = key;
        t["key_prefix"] = key[..10];
    }

    private static void MapTokens(WebApplication app, Store store)
    {
        app.MapGet("/admin/tokens", (string? clientKind) => store.Read(_ => Results.Json(store.All("tokens")
            .Where(t => string.IsNullOrEmpty(clientKind) || Str(t, "client_kind") == clientKind).Select(TokenView))));
        app.MapPost("/admin/tokens", async (HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            if (Str(body, "name").Trim().Length == 0) return BadRequest("a key needs a name");
            body["status"] = "active";
            body["enabled"] = true;
            NewKey(body);
            return Results.Json(Receipt(Create(store, "tokens", "tok", body)));
        });
        app.MapGet("/admin/tokens/{id}/plaintext", (string id) => store.Read(_ =>
            store.Find("tokens", id) is { } t ? Results.Json(Receipt(t)) : Results.NoContent()));
        app.MapDelete("/admin/tokens/{id}", (string id) => store.Write(_ =>
            store.Find("tokens", id) is { } t && store.Coll("tokens").Remove(t) ? Results.NoContent() : NotFound("key")));
        app.MapPost("/admin/tokens/{id}/revoke", (string id) => store.Write(_ =>
            store.Find("tokens", id) is { } t ? Results.Json(TokenView(Merge(t, new JsonObject { ["status"] = "revoked", ["enabled"] = false, ["revoked_at"] = DateTime.UtcNow.ToString("o") }))) : NotFound("key")));
        app.MapPost("/admin/tokens/{id}/rotate", (string id) => store.Write(_ =>
        {
            if (store.Find("tokens", id) is not { } t) return NotFound("key");
            NewKey(t);
            return Results.Json(Receipt(Merge(t, new JsonObject())));
        }));
        app.MapMethods("/admin/tokens/{id}", new[] { "PATCH" }, async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("tokens", id) is { } t ? Results.Json(TokenView(Merge(t, body))) : NotFound("key"));
        });
        app.MapMethods("/admin/tokens/{id}/routing-policy", new[] { "PATCH" }, async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("tokens", id) is { } t
                ? Results.Json(TokenView(Merge(t, new JsonObject { ["routing_policy"] = body["routingPolicy"]?.DeepClone() ?? JsonValue.Create("") })))
                : NotFound("key"));
        });
        app.MapGet("/admin/tokens/{id}/key-model-reachability", (string id) => store.Read(_ =>
        {
            if (store.Find("tokens", id) is not { } t) return Results.NoContent();
            var allowedModels = Strs(t, "allowed_models");
            var allowedChannels = Strs(t, "allowed_channels");
            bool restricted = allowedModels.Count > 0 || allowedChannels.Count > 0;
            var models = store.All("channels").SelectMany(c => Strs(c, "models")).Concat(allowedModels).Distinct().ToList();
            return Results.Json(new
            {
                restricted,
                truncated = false,
                models = models.Select(m =>
                {
                    var reasons = new List<string>();
                    if (allowedModels.Count > 0 && !allowedModels.Contains(m)) reasons.Add("model_not_allowed");
                    if (Resolve(store, id, Str(t, "client_kind"), "openai", m).Channel is null) reasons.Add("no_channel");
                    return new { model = m, evaluated = true, reachable = reasons.Count == 0, reasons = new { configuration = reasons } };
                }),
            });
        }));
    }
}
