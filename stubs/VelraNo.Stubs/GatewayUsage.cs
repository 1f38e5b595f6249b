// The AI gateway stand-in's records (see Gateway.cs): usage, summaries, timeseries, requests, events, budgets and
// allowances, all computed from the requests the proxy recorded; the licence it refuses and the subscription/OAuth
// accounts of outside providers, of which this machine has none (and which the free licence refuses).
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace VelraNo.Stubs;

public static partial class Gateway
{
    /// <summary>The recorded requests that pass the filters every usage endpoint takes.</summary>
    private static List<JsonObject> Requests(Store store, HttpRequest r)
    {
        string? Q(string key) => r.Query[key] is { Count: > 0 } v && v.ToString().Length > 0 ? v.ToString() : null;
        var start = Q("start") is { } s ? DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : DateTime.MinValue;
        var end = Q("end") is { } e ? DateTime.Parse(e, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : DateTime.MaxValue;
        return store.All("requests").Where(q =>
        {
            var at = DateTime.Parse(Str(q, "started_at"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return at >= start && at <= end
                && (Q("token_id") is not { } t || Str(q, "token_id") == t) && (Q("client_kind") is not { } k || Str(q, "client_kind") == k)
                && (Q("channel_id") is not { } c || Str(q, "final_channel_id") == c) && (Q("model") is not { } m || Str(q, "resolved_model") == m)
                && (Q("status") is not { } st || Str(q, "status") == st) && (Q("error_category") is not { } ec || Str(q, "error_category") == ec);
        }).ToList();
    }

    private static string GroupKey(JsonObject q, string groupBy) => groupBy switch
    {
        "channel" => Str(q, "final_channel_name") is "" ? "(none)" : Str(q, "final_channel_name"),
        "token" or "key" => Str(q, "token_name"),
        "platform" or "client" or "client_kind" => Str(q, "client_kind") is "" ? "(none)" : Str(q, "client_kind"),
        _ => Str(q, "resolved_model"),
    };

    private static JsonArray UsageBy(List<JsonObject> records, string groupBy) => new(records.GroupBy(q => GroupKey(q, groupBy))
        .Select(g => (JsonNode?)new JsonObject
        {
            ["group"] = g.Key, ["request_count"] = g.Count(), ["total_tokens"] = g.Sum(q => Num(q, "total_tokens")),
            ["total_cost"] = g.Sum(q => Dbl(q, "cost_usd")), ["input_tokens"] = g.Sum(q => Num(q, "input_tokens")),
            ["output_tokens"] = g.Sum(q => Num(q, "output_tokens")), ["avg_latency_ms"] = g.Average(q => (double)Num(q, "latency_ms")),
        }).ToArray());

    private static JsonObject Timeseries(List<JsonObject> requests, string range, int tzOffsetMinutes, string groupBy, string? channelId)
    {
        var (span, bucket) = range switch { "7d" => (TimeSpan.FromDays(7), TimeSpan.FromDays(1)), "30d" => (TimeSpan.FromDays(30), TimeSpan.FromDays(1)), _ => (TimeSpan.FromHours(24), TimeSpan.FromHours(1)) };
        var offset = TimeSpan.FromMinutes(tzOffsetMinutes);
        var local = DateTime.UtcNow + offset;
        var first = bucket.TotalDays >= 1 ? local.Date.AddDays(1) - span : local.Date.AddHours(local.Hour + 1) - span;
        var records = requests
            .Select(q => (q, at: DateTime.Parse(Str(q, "started_at"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime() + offset))
            .Where(x => x.at >= first).ToList();
        var keys = records.Select(x => GroupKey(x.q, groupBy)).Distinct().ToList();
        var buckets = new JsonArray();
        for (var b = first; b < first + span; b += bucket)
        {
            var inside = records.Where(x => x.at >= b && x.at < b + bucket).ToList();
            buckets.Add(new JsonObject
            {
                ["start"] = (b - offset).ToString("O"), ["request_count"] = inside.Count,
                ["total_tokens"] = inside.Sum(x => Num(x.q, "total_tokens")), ["total_cost"] = inside.Sum(x => Dbl(x.q, "cost_usd")),
                ["segments"] = new JsonArray(inside.GroupBy(x => GroupKey(x.q, groupBy)).Select(g => (JsonNode?)new JsonObject
                {
                    ["model"] = g.Key, ["request_count"] = g.Count(), ["tokens"] = g.Sum(x => Num(x.q, "total_tokens")), ["cost"] = g.Sum(x => Dbl(x.q, "cost_usd")),
                }).ToArray()),
            });
        }
        return new JsonObject
        {
            ["channel_id"] = channelId, ["range"] = range, ["bucket"] = bucket.TotalDays >= 1 ? "day" : "hour", ["tz_offset_minutes"] = tzOffsetMinutes,
            ["window_start"] = (first - offset).ToString("O"), ["window_end"] = (first + span - offset).ToString("O"),
            ["series"] = new JsonArray(keys.Select((k, i) => (JsonNode?)new JsonObject { ["model"] = k, ["name"] = k, ["slot"] = i }).ToArray()),
            ["buckets"] = buckets,
        };
    }

    private static double SpentFor(Store store, JsonObject budget)
    {
        var now = DateTime.UtcNow;
        var since = Str(budget, "period") switch { "daily" => now.Date, "weekly" => now.Date.AddDays(-(int)now.DayOfWeek), _ => new DateTime(now.Year, now.Month, 1) };
        if (Str(budget, "reset_at") is { Length: > 0 } reset && DateTime.Parse(reset, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime() > since)
        {
            since = DateTime.Parse(reset, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
        }
        return store.All("requests").Where(q => DateTime.Parse(Str(q, "started_at"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime() >= since)
            .Sum(q => Dbl(q, "cost_usd"));
    }

    private static JsonObject BudgetView(Store store, JsonObject b)
    {
        var view = b.DeepClone().AsObject();
        double spent = SpentFor(store, b), limit = Dbl(b, "budget_limit_usd");
        view["spent_usd"] = spent;
        var levels = new[] { "alert_threshold_1", "alert_threshold_2", "alert_threshold_3" }.Count(t => limit > 0 && b[t] is not null && spent >= Dbl(b, t) * limit);
        view["triggered_alert_level"] = levels;
        return view;
    }

    private static void MapUsage(WebApplication app, Store store)
    {
        app.MapGet("/admin/usage", (HttpRequest r, string? group_by) => store.Read(_ => Results.Json(UsageBy(Requests(store, r), group_by ?? "model"))));
        app.MapGet("/admin/usage/export", (HttpRequest r, string? group_by) => store.Read(_ =>
        {
            var csv = new StringBuilder("group,request_count,input_tokens,output_tokens,total_tokens,total_cost\n");
            foreach (var row in UsageBy(Requests(store, r), group_by ?? "model").Select(n => n!.AsObject()))
            {
                csv.AppendLine(string.Join(",", Str(row, "group"), Num(row, "request_count"), Num(row, "input_tokens"), Num(row, "output_tokens"),
                    Num(row, "total_tokens"), Dbl(row, "total_cost").ToString(CultureInfo.InvariantCulture)));
            }
            return Results.Text(csv.ToString(), "text/csv");
        }));
        app.MapGet("/admin/usage/summary", (HttpRequest r) => store.Read(_ =>
        {
            var all = Requests(store, r);
            long input = all.Sum(q => Num(q, "input_tokens")), output = all.Sum(q => Num(q, "output_tokens"));
            int failed = all.Count(q => Str(q, "status") != "succeeded");
            return Results.Json(new
            {
                total_requests = all.Count, success_requests = all.Count - failed, failed_requests = failed, input_tokens = input, output_tokens = output,
                total_tokens = input + output, avg_tokens_per_request = all.Count == 0 ? 0 : (input + output) / (double)all.Count,
                total_cost_usd = all.Sum(q => Dbl(q, "cost_usd")),
                by_event_type = new { routed = all.Count - failed, failed, failover = 0, no_channel = all.Count(q => Str(q, "error_category") == "no_channel") },
            });
        }));
        app.MapGet("/admin/usage/timeseries", (HttpRequest r, string? range, int? tz_offset_minutes, string? group_by, string? channel_id) =>
            store.Read(_ => Results.Json(Timeseries(Requests(store, r), range ?? "24h", tz_offset_minutes ?? 0, group_by ?? "model", channel_id))));

        app.MapGet("/admin/requests", (HttpRequest r, string? cursor, int? limit) => store.Read(_ =>
        {
            var all = Requests(store, r).AsEnumerable().Reverse().ToList();
            int from = int.TryParse(cursor, out var c) ? c : 0, take = Math.Clamp(limit ?? 50, 1, 200);
            return Results.Json(new { items = all.Skip(from).Take(take), next_cursor = from + take < all.Count ? (from + take).ToString() : null });
        }));
        app.MapGet("/admin/requests/stats", (HttpRequest r) => store.Read(_ =>
        {
            var all = Requests(store, r);
            return Results.Json(new
            {
                total_requests = all.Count, succeeded_requests = all.Count(q => Str(q, "status") == "succeeded"),
                failed_requests = all.Count(q => Str(q, "status") == "failed"), cancelled_requests = 0, stale_requests = 0,
                fallback_requests = 0, rescued_by_fallback = 0, avg_latency_ms = all.Count == 0 ? 0 : all.Average(q => (double)Num(q, "latency_ms")),
                by_error_category = all.Where(q => Str(q, "error_category").Length > 0).GroupBy(q => Str(q, "error_category"))
                    .Select(g => new { error_category = g.Key, count = g.Count() }),
            });
        }));
        app.MapGet("/admin/requests/retention", () => store.Read(_ => Results.Json(new { retention_days = (int?)store.Settings["retention_days"] ?? 30 })));
        app.MapPut("/admin/requests/retention", async (HttpRequest r) =>
        {
            var days = (int?)(await BodyAsync(r))["retention_days"] ?? 0;
            return days < 1 ? BadRequest("retention_days must be at least 1")
                : store.Write(_ => { store.Settings["retention_days"] = days; return Results.Json(new { retention_days = days }); });
        });
        app.MapPost("/admin/requests/cleanup", () => store.Write(_ =>
        {
            var cutoff = DateTime.UtcNow.AddDays(-((int?)store.Settings["retention_days"] ?? 30));
            var old = store.All("requests").Where(q => DateTime.Parse(Str(q, "started_at"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime() < cutoff).ToList();
            old.ForEach(q => store.Coll("requests").Remove(q));
            return Results.Json(new { deleted_requests = old.Count, deleted_attempts = old.Count });
        }));
        app.MapGet("/admin/requests/{id}", (string id) => store.Read(_ =>
            store.All("requests").FirstOrDefault(q => Str(q, "request_id") == id) is { } q
                ? Results.Json(new
                {
                    request = q,
                    attempts = Str(q, "final_channel_id").Length == 0 ? Array.Empty<object>() : new object[]
                    {
                        new
                        {
                            attempt_index = 0, channel_id = Str(q, "final_channel_id"), channel_name = Str(q, "final_channel_name"), model = Str(q, "resolved_model"),
                            outcome = Str(q, "status"), error_category = Str(q, "error_category"), upstream_status = Num(q, "upstream_status"),
                            reached_upstream = Str(q, "error_category") != "upstream_unreachable", latency_ms = Num(q, "latency_ms"),
                            started_at = Str(q, "started_at"), completed_at = Str(q, "completed_at"),
                        },
                    },
                })
                : NotFound("request")));
        app.MapGet("/admin/events", (string? request_id, string? channel_id, int? limit) => store.Read(_ => Results.Json(store.All("requests")
            .Where(q => Str(q, "status") != "succeeded" && (request_id is null || Str(q, "request_id") == request_id)
                && (channel_id is null || Str(q, "final_channel_id") == channel_id))
            .Reverse().Take(limit ?? 100).Select(q => new
            {
                id = "ev_" + Str(q, "request_id"), request_id = Str(q, "request_id"), token_id = Str(q, "token_id"), token_name = Str(q, "token_name"),
                channel_id = Str(q, "final_channel_id"), channel_name = Str(q, "final_channel_name"), model = Str(q, "requested_model"),
                event_type = Str(q, "error_category") == "no_channel" ? "no_channel" : "terminal_error",
                detail = $"upstream status {Num(q, "upstream_status")}", latency_ms = Num(q, "latency_ms"), created_at = Str(q, "started_at"),
            }))));

        app.MapGet("/admin/budgets", () => store.Read(_ => Results.Json(store.All("budgets").Select(b => BudgetView(store, b)))));
        app.MapPost("/admin/budgets", async (HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return Dbl(body, "budget_limit_usd") <= 0 ? BadRequest("budget_limit_usd must be positive")
                : Results.Json(store.Read(_ => BudgetView(store, Create(store, "budgets", "bud", body))));
        });
        app.MapMethods("/admin/budgets/{id}", new[] { "PATCH" }, async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("budgets", id) is { } b ? Results.Json(BudgetView(store, Merge(b, body))) : NotFound("budget"));
        });
        app.MapDelete("/admin/budgets/{id}", (string id) => store.Write(_ =>
            store.Find("budgets", id) is { } b && store.Coll("budgets").Remove(b) ? Results.NoContent() : NotFound("budget")));
        app.MapPost("/admin/budgets/{id}/reset", (string id) => store.Write(_ =>
            store.Find("budgets", id) is { } b ? Results.Json(BudgetView(store, Merge(b, new JsonObject { ["reset_at"] = Now() }))) : NotFound("budget")));

        // a channel's request quota is its allowance
        app.MapGet("/admin/allowances", () => store.Read(_ => Results.Json(store.All("channels").Where(c => c["quota_limit"] is not null).Select(c => new
        {
            resource_type = "channel", resource_id = Str(c, "id"), resource_name = Str(c, "name"), source = "local",
            remaining = Math.Max(0, Num(c, "quota_limit") - Num(c, "quota_used")).ToString(CultureInfo.InvariantCulture),
            used = Num(c, "quota_used").ToString(CultureInfo.InvariantCulture), total = Num(c, "quota_limit").ToString(CultureInfo.InvariantCulture),
            unit = "requests", confidence = "exact", observed_at = Now(), freshness = "fresh", automation_eligible = true, hard_limit = true,
            window = new { kind = Str(c, "quota_period") is "" ? "total" : Str(c, "quota_period") },
        }))));
    }

    private static void MapLicenceAndAccounts(WebApplication app, Store store)
    {
        // no licence is ever accepted: this gateway knows no signing key, so it stays on the free plan
        app.MapGet("/admin/license", () => Results.Json(new { tier = "free", features = Array.Empty<string>(), is_vip = false, status = "none", supported_license_versions = new[] { 3, 4 } }));
        app.MapPost("/admin/license", () => Results.Json(new { error = "licence signature invalid", reason = "signature_invalid" }, statusCode: 401));
        app.MapGet("/admin/license/session", () => store.Read(_ => Results.Json(new
        {
            state = store.Settings["fence_id"] is null ? "none" : "active", fence_id = (string?)store.Settings["fence_id"],
            rotated_at = (string?)store.Settings["fence_rotated_at"], previous_fence_id = (string?)store.Settings["previous_fence_id"],
        })));
        app.MapPost("/admin/license/session", async (HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ =>
            {
                store.Settings["previous_fence_id"] = store.Settings["fence_id"]?.DeepClone();
                store.Settings["fence_id"] = Str(body, "fence_id");
                store.Settings["fence_rotated_at"] = Now();
                return Results.Json(new { fence_id = Str(body, "fence_id"), rotated_at = (string?)store.Settings["fence_rotated_at"] });
            });
        });

        app.MapPost("/admin/onboarding/verify", async (HttpRequest r) =>
        {
            var b = await BodyAsync(r);
            return store.Read(_ =>
            {
                var route = Resolve(store, Str(b, "token_id"), "", Str(b, "protocol") is "" ? "openai" : Str(b, "protocol"), Str(b, "model"));
                // a channel's own check (the Channels page) names no key
                bool tokenOk = Str(b, "token_id") is "" ? Str(b, "channel_id") is not "" : store.Find("tokens", Str(b, "token_id")) is { } t && Str(t, "status") == "active";
                bool channelOk = Str(b, "channel_id") is "" || store.Find("channels", Str(b, "channel_id")) is { } c && Usable(c);
                string? error = !tokenOk ? "token_not_usable" : !channelOk ? "channel_not_usable" : route.Channel is null ? "no_channel" : null;
                return Results.Json(new
                {
                    request_id = NewId("verify"), verification_mode = "route_only",
                    stages = new
                    {
                        reachable = new { status = channelOk ? "ok" : "failed" }, authenticated = new { status = tokenOk ? "ok" : "failed" },
                        models = new { status = route.Channel is not null ? "ok" : "failed" }, generation = new { status = "skipped" },
                    },
                    resolved_channel_id = route.Channel is null ? null : Str(route.Channel, "id"), resolved_model = route.Model, error_code = error,
                });
            });
        });

        // outside subscription/OAuth providers: none can be reached from here
        app.MapGet("/admin/oauth/providers", () => Results.Json(Array.Empty<object>()));
        app.MapPost("/admin/oauth/start", () => BadRequest("unknown OAuth provider"));
        app.MapPost("/admin/oauth/callback", () => BadRequest("unknown OAuth state"));
        app.MapGet("/admin/subscription/providers", () => Results.Json(Array.Empty<object>()));
        app.MapGet("/admin/features/subscription", () => store.Read(_ => Results.Json(new { enabled = (bool?)store.Settings["subscription_enabled"] ?? false })));
        app.MapPost("/admin/features/subscription", async (HttpRequest r) =>
        {
            bool enabled = (bool?)(await BodyAsync(r))["enabled"] ?? false;
            return store.Write(_ => { store.Settings["subscription_enabled"] = enabled; return Results.Json(new { enabled }); });
        });
        // subscription accounts are a licensed feature and the licence here is always free
        app.MapGet("/admin/subscription-accounts", () => UpgradeRequired());
        app.MapPost("/admin/subscription-accounts/authorize", () => UpgradeRequired());
        app.MapDelete("/admin/subscription-accounts/authorize/{session}", (string session) => Results.NoContent());
    }
}
