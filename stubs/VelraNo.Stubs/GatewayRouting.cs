// The AI gateway stand-in's routing (see Gateway.cs): model mappings, routing rules and settings, route plans, and the
// resolution that the proxy, route previews and key reachability share.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace VelraNo.Stubs;

public static partial class Gateway
{
    private sealed record Candidate(JsonObject Channel, bool Eligible, List<string> Reasons, int Rank);

    private sealed record Route(JsonObject? Channel, string Model, JsonObject? Mapping, List<Candidate> Candidates);

    private static bool Matches(string pattern, string model)
        => Regex.IsMatch(model, "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Where a request of this key/client for this model goes: the first enabled mapping that matches (key scope before
    /// client scope before global, then priority) names the target model and maybe a channel; the candidates are the
    /// enabled channels serving that model within the key's allowed channels and their quotas, ordered by the mapping's
    /// channel, the key's routing policy, then priority and weight.
    /// </summary>
    private static Route Resolve(Store store, string tokenId, string clientKind, string protocol, string model,
        List<string>? allowedOverride = null, JsonObject? policyOverride = null)
    {
        var token = store.Find("tokens", tokenId);
        int Scope(JsonObject m) => Str(m, "scope_type") switch { "token" => 0, "client" or "client_kind" => 1, _ => 2 };
        var mapping = store.All("mappings")
            .Where(m => Bool(m, "enabled") && (Str(m, "source_protocol") is "" || Str(m, "source_protocol") == protocol)
                && Matches(Str(m, "source_model_pattern"), model)
                && Scope(m) switch { 0 => Str(m, "token_id") == tokenId, 1 => Str(m, "client_kind") == clientKind, _ => true })
            .OrderBy(Scope).ThenByDescending(m => Num(m, "priority")).FirstOrDefault();
        string target = mapping is null || Str(mapping, "target_model").Length == 0 ? model : Str(mapping, "target_model");
        var allowed = allowedOverride ?? (token is null ? new() : Strs(token, "allowed_channels"));
        var policy = policyOverride ?? token?["routing_policy"] as JsonObject;
        var order = policy is null ? new() : Strs(policy, "channelIds");

        var candidates = store.All("channels").Select(c =>
        {
            var reasons = new List<string>();
            if (!Bool(c, "enabled")) reasons.Add("disabled");
            if (Strs(c, "models") is { Count: > 0 } models && !models.Contains(target, StringComparer.OrdinalIgnoreCase)) reasons.Add("model_not_served");
            if (allowed.Count > 0 && !allowed.Contains("__all__") && !allowed.Contains(Str(c, "id"))) reasons.Add("not_allowed_for_key");
            if (c["quota_limit"] is not null && Num(c, "quota_used") >= Num(c, "quota_limit")) reasons.Add("quota_exhausted");
            int rank = mapping is not null && Str(mapping, "channel_id") == Str(c, "id") ? -1
                : order.IndexOf(Str(c, "id")) is >= 0 and var i ? i : int.MaxValue;
            return new Candidate(c, reasons.Count == 0, reasons, rank);
        }).OrderBy(x => x.Rank).ThenByDescending(x => Num(x.Channel, "priority")).ThenByDescending(x => Num(x.Channel, "weight")).ToList();
        return ApplyRules(store, new Route(candidates.FirstOrDefault(x => x.Eligible)?.Channel, target, mapping, candidates));
    }

    private static JsonObject Simulation(Store store, JsonObject body)
    {
        string tokenId = Str(body, "token_id");
        var token = store.Find("tokens", tokenId);
        string model = Str(body, "source_model");
        var route = Resolve(store, tokenId, Str(body, "client_kind"), Str(body, "source_protocol") is "" ? "openai" : Str(body, "source_protocol"),
            model, body["allowedChannels"] is JsonArray ? Strs(body, "allowedChannels") : null, body["routing_policy"] as JsonObject);
        var allowedModels = token is null ? new() : Strs(token, "allowed_models");
        return new JsonObject
        {
            ["matched_mapping"] = route.Mapping?.DeepClone(),
            ["effective_protocol"] = "openai",
            ["effective_model"] = route.Model,
            ["token_model_allowed"] = allowedModels.Count == 0 || allowedModels.Contains(model),
            ["token_usable"] = token is null || Str(token, "status") == "active",
            ["token_quota_available"] = true,
            ["routing_settings"] = RoutingSettings(store),
            ["selection_mode"] = (string?)store.Settings["load_balance_strategy"] ?? "priority",
            ["candidates"] = new JsonArray(route.Candidates.Select((x, i) => (JsonNode?)new JsonObject
            {
                ["id"] = Str(x.Channel, "id"), ["name"] = Str(x.Channel, "name"), ["priority"] = Num(x.Channel, "priority"),
                ["weight"] = Num(x.Channel, "weight"), ["eligible"] = x.Eligible,
                ["filter_reasons"] = new JsonArray(x.Reasons.Select(r => (JsonNode?)r).ToArray()), ["policy_rank"] = i,
                ["selected_by_policy"] = x.Channel == route.Channel,
            }).ToArray()),
            ["final_action"] = new JsonObject
            {
                ["action"] = route.Channel is null ? "reject" : "route",
                ["reason"] = route.Channel is null ? "no_channel" : route.Mapping is null ? "direct" : "mapped",
                ["channel_id"] = route.Channel is null ? null : Str(route.Channel, "id"),
                ["channel_name"] = route.Channel is null ? null : Str(route.Channel, "name"),
                ["model"] = route.Model,
                ["protocol"] = "openai",
            },
            ["read_only"] = true,
        };
    }

    private static JsonObject RoutingSettings(Store store)
    {
        string strategy = (string?)store.Settings["load_balance_strategy"] ?? "priority";
        return new JsonObject
        {
            ["load_balance_strategy"] = strategy, ["priority_effective"] = true,
            ["weight_effective"] = strategy == "weighted", ["weight_scope"] = "same_priority",
        };
    }

    private static void MapRouting(WebApplication app, Store store)
    {
        app.MapGet("/admin/routing", () => store.Read(_ => Results.Json(RoutingSettings(store))));
        app.MapPut("/admin/routing", async (HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ =>
            {
                store.Settings["load_balance_strategy"] = Str(body, "load_balance_strategy") is "" ? "priority" : Str(body, "load_balance_strategy");
                return Results.Json(RoutingSettings(store));
            });
        });
        app.MapPost("/routing/simulate", async (HttpRequest r) => { var b = await BodyAsync(r); return store.Read(_ => Results.Json(Simulation(store, b))); });
        app.MapPost("/admin/routing/preview", async (HttpRequest r) => { var b = await BodyAsync(r); return store.Read(_ => Results.Json(Simulation(store, b))); });

        // model mappings
        app.MapGet("/admin/model-mappings", (string? tokenId, string? clientKind, string? scopeType) => store.Read(_ => Results.Json(
            store.All("mappings").Where(m => (tokenId is null || Str(m, "token_id") == tokenId)
                && (clientKind is null || Str(m, "client_kind") == clientKind) && (scopeType is null || Str(m, "scope_type") == scopeType)))));
        app.MapGet("/admin/model-mappings/{id}", (string id) => store.Read(_ =>
            store.Find("mappings", id) is { } m ? Results.Json(m) : Results.NoContent()));
        app.MapPost("/admin/model-mappings", async (HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return Str(body, "source_model_pattern").Length == 0 || Str(body, "target_model").Length == 0
                ? BadRequest("a mapping needs a source pattern and a target model")
                : Results.Json(Create(store, "mappings", "map", body));
        });
        app.MapPut("/admin/model-mappings/{id}", async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("mappings", id) is { } m ? Results.Json(Merge(m, body)) : NotFound("mapping"));
        });
        app.MapDelete("/admin/model-mappings/{id}", (string id) => store.Write(_ =>
            store.Find("mappings", id) is { } m && store.Coll("mappings").Remove(m) ? Results.NoContent() : NotFound("mapping")));
        app.MapPost("/admin/model-mappings/preview", async (HttpRequest r) =>
        {
            var b = await BodyAsync(r);
            return store.Read(_ =>
            {
                var route = Resolve(store, Str(b, "token_id"), Str(b, "client_kind"), Str(b, "source_protocol") is "" ? "openai" : Str(b, "source_protocol"), Str(b, "source_model"));
                return Results.Json(new JsonObject { ["mapping"] = route.Mapping?.DeepClone(), ["resolved_target_model"] = route.Model });
            });
        });
        app.MapPost("/admin/model-mappings/batch", async (HttpRequest r) =>
        {
            var b = await BodyAsync(r);
            return store.Write(_ =>
            {
                var results = (b["items"] as JsonArray ?? new()).Select(i => i!.AsObject()).Select(i =>
                    store.Find("mappings", Str(i, "id")) is { } m
                        ? new { id = Str(i, "id"), status = "Applied", error = (string?)null, changed = Merge(m, i["patch"] as JsonObject ?? new()) is not null }
                        : new { id = Str(i, "id"), status = "Failed", error = (string?)"not found", changed = false }).ToList();
                return Results.Json(new { config_changed = results.Any(x => x.changed), results });
            });
        });
        app.MapPost("/admin/model-mappings/reconcile", async (HttpRequest r) =>
        {
            var b = await BodyAsync(r);
            return store.Write(_ => Results.Json(Reconcile(store, b)));
        });

        // routing rules, strategies, route plans
        app.MapGet("/admin/routing-rules", () => store.Read(_ => Results.Json(store.All("rules").OrderBy(x => Num(x, "rule_order")))));
        app.MapPost("/admin/routing-rules", async (HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            body["rule_order"] = store.Read(_ => store.All("rules").Count);
            return Results.Json(Create(store, "rules", "rule", body));
        });
        app.MapPut("/admin/routing-rules/{id}", async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("rules", id) is { } x ? Results.Json(Merge(x, body)) : NotFound("rule"));
        });
        app.MapDelete("/admin/routing-rules/{id}", (string id) => store.Write(_ =>
            store.Find("rules", id) is { } x && store.Coll("rules").Remove(x) ? Results.NoContent() : NotFound("rule")));
        app.MapGet("/admin/routing-strategies", () => store.Read(_ => Results.Json(new JsonObject
        {
            ["routing_settings"] = RoutingSettings(store),
            ["rows"] = new JsonArray(store.All("rules").Select(x => WithSummary(Merge(x.DeepClone().AsObject(), new JsonObject { ["kind"] = "routing_rule" })))
                .Concat(store.All("mappings").Select(m => WithSummary(Merge(m.DeepClone().AsObject(), new JsonObject { ["kind"] = "model_mapping" })))).ToArray()),
        })));
        app.MapGet("/admin/routing-strategies/{kind}/{id}/events", (string kind, string id, int? limit) => store.Read(_ => Results.Json(
            store.All("requests").Where(q => kind == "model_mapping" && store.Find("mappings", id) is { } m && Matches(Str(m, "source_model_pattern"), Str(q, "requested_model")))
                .Reverse().Take(limit ?? 20).Select(q => new
                {
                    id = Str(q, "request_id"), request_id = Str(q, "request_id"), token_id = Str(q, "token_id"), client_kind = Str(q, "client_kind"),
                    requested_model = Str(q, "requested_model"), effective_model = Str(q, "resolved_model"),
                    selected_channel_id = Str(q, "final_channel_id"), matched_at = Str(q, "started_at"),
                }))));

        app.MapGet("/admin/route-plans", () => store.Read(_ => Results.Json(store.All("plans"))));
        app.MapPost("/admin/route-plans", async (HttpRequest r) => Results.Json(Create(store, "plans", "plan", await BodyAsync(r))));
        app.MapPut("/admin/route-plans/{id}", async (string id, HttpRequest r) =>
        {
            var body = await BodyAsync(r);
            return store.Write(_ => store.Find("plans", id) is { } p ? Results.Json(Merge(p, body)) : NotFound("route plan"));
        });
        app.MapPost("/admin/route-plans/{id}/apply", async (string id, HttpRequest r) =>
        {
            var targets = Strs(await BodyAsync(r), "targetIds");
            return store.Write(_ =>
            {
                if (store.Find("plans", id) is not { } p) return NotFound("route plan");
                foreach (var t in targets.Select(t => store.Find("tokens", t)).OfType<JsonObject>())
                {
                    t["routing_policy"] = new JsonObject { ["mode"] = p["mode"]?.DeepClone(), ["channelIds"] = p["channelIds"]?.DeepClone(), ["lowAllowanceThreshold"] = p["lowAllowanceThreshold"]?.DeepClone() };
                }
                p["targetIds"] = new JsonArray(Strs(p, "targetIds").Union(targets).Select(x => (JsonNode?)x).ToArray());
                return Results.Json(p);
            });
        });
        app.MapDelete("/admin/route-plans/{id}/targets/{tokenId}", (string id, string tokenId) => store.Write(_ =>
        {
            if (store.Find("plans", id) is not { } p) return NotFound("route plan");
            p["targetIds"] = new JsonArray(Strs(p, "targetIds").Where(x => x != tokenId).Select(x => (JsonNode?)x).ToArray());
            return Results.Json(p);
        }));
        app.MapDelete("/admin/route-plans/{id}", (string id) => store.Write(_ =>
            store.Find("plans", id) is { } p && store.Coll("plans").Remove(p) ? Results.NoContent() : NotFound("route plan")));
    }

    /// <summary>Makes the key/client's mappings exactly the selections: creates, updates and deletes.</summary>
    private static JsonObject Reconcile(Store store, JsonObject b)
    {
        string tokenId = Str(b, "token_id"), clientKind = Str(b, "client_kind");
        var mine = store.All("mappings").Where(m => Str(m, "token_id") == tokenId && Str(m, "client_kind") == clientKind).ToList();
        var selections = (b["selections"] as JsonArray ?? new()).Select(s => s!.AsObject()).ToList();
        var created = new JsonArray();
        var updated = new JsonArray();
        foreach (var s in selections)
        {
            if (mine.FirstOrDefault(m => Str(m, "source_model_pattern") == Str(s, "source_model_pattern")) is { } m)
            {
                updated.Add(Merge(m, s.DeepClone().AsObject()).DeepClone());
                continue;
            }
            var fresh = s.DeepClone().AsObject();
            fresh.Remove("id");
            fresh["token_id"] = tokenId is "" ? null : tokenId;
            fresh["client_kind"] = clientKind is "" ? null : clientKind;
            fresh["scope_type"] = tokenId is "" ? "client" : "token";
            fresh["source_protocol"] = Str(b, "source_protocol") is "" ? "openai" : Str(b, "source_protocol");
            fresh["id"] = NewId("map");
            fresh["created_at"] = Now();
            fresh["updated_at"] = Now();
            store.Coll("mappings").Add(fresh);
            created.Add(fresh.DeepClone());
        }
        var deleted = new JsonArray();
        foreach (var m in mine.Where(m => selections.All(s => Str(s, "source_model_pattern") != Str(m, "source_model_pattern"))))
        {
            store.Coll("mappings").Remove(m);
            deleted.Add(Str(m, "id"));
        }
        return new JsonObject { ["created"] = created, ["updated"] = updated, ["deleted"] = deleted, ["skipped"] = new JsonArray() };
    }
}
