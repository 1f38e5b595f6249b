// The AI gateway stand-in's routing rules (see Gateway.cs), as the routing page saves them: a rule on a channel,
// enabled, whose cost threshold (if any) the channel's recorded cost has reached, sends the request to its target
// channel and/or target model. Rules are tried by priority, then in the order they were added.
using System.Text.Json.Nodes;

namespace VelraNo.Stubs;

public static partial class Gateway
{
    private static Route ApplyRules(Store store, Route route)
    {
        if (route.Channel is not { } channel) return route;
        string channelId = Str(channel, "id");
        double spent = store.All("requests").Where(q => Str(q, "final_channel_id") == channelId).Sum(q => Dbl(q, "cost_usd"));
        var rule = store.All("rules")
            .Where(r => Bool(r, "enabled") && Str(r, "channel_id") == channelId
                && (r["cost_threshold_usd"] is null || spent >= Dbl(r, "cost_threshold_usd")))
            .OrderByDescending(r => Num(r, "priority")).ThenBy(r => Num(r, "rule_order")).FirstOrDefault();
        if (rule is null) return route;
        var target = route.Candidates.FirstOrDefault(x => x.Eligible && Str(x.Channel, "id") == Str(rule, "target_channel_id"))?.Channel ?? channel;
        string model = Str(rule, "target_model") is { Length: > 0 } m ? m : route.Model;
        return route with { Channel = target, Model = model };
    }

    private static JsonNode WithSummary(JsonObject row)
    {
        row["summary"] = row["kind"]?.ToString() == "routing_rule"
            ? Str(row, "channel_id") + " → " + (Str(row, "target_channel_id") is { Length: > 0 } t ? t : Str(row, "channel_id")) + (Str(row, "target_model") is { Length: > 0 } m ? " / " + m : "")
            : Str(row, "source_model_pattern") + " → " + Str(row, "target_model");
        return row;
    }
}
