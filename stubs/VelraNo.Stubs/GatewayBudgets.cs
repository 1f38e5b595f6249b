// The AI gateway stand-in's budget hold (see Gateway.cs): while a budget's spend in its period (computed from the
// recorded requests, GatewayUsage.cs) has reached its limit, the proxy refuses requests with 429 budget_exceeded.
// Also the answer to a licensed feature (subscription accounts) under the stand-in's free licence.
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace VelraNo.Stubs;

public static partial class Gateway
{
    private static async Task<bool> BudgetRefusedAsync(HttpContext context, Store store, JsonObject record, Stopwatch started)
    {
        var spent = store.Read(_ => store.All("budgets").FirstOrDefault(b => SpentFor(store, b) >= Dbl(b, "budget_limit_usd")));
        if (spent is null)
        {
            return false;
        }
        Finish(store, record, started, 429, "failed", "budget_exceeded", null);
        context.Response.StatusCode = 429;
        await context.Response.WriteAsJsonAsync(new { error = new { message = $"budget '{Str(spent, "name")}' reached", type = "budget_exceeded" } });
        return true;
    }

    private static IResult UpgradeRequired()
        => Results.Json(new { error = "this feature needs a paid licence", reason = "feature_requires_upgrade" }, statusCode: 403);
}
