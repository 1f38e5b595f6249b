using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.ViewModels.AiGatewayItems;
using Xunit;
using static VelraNo.Tests.AiGatewayTests;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The AI Gateway Statistics page with its budgets, and the Subscription accounts page, against the gateway stand-in.</summary>
[Collection("App")]
public class AiGatewayStatisticsTests
{
    internal static async Task<HttpStatusCode> SendAsync(int proxy, string token, string model)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{proxy}/v1/chat/completions")
        {
            Content = new StringContent($$"""{"model":"{{model}}","messages":[{"role":"user","content":"hi"}]}""", Encoding.UTF8, "application/json"),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return (await new HttpClient().SendAsync(request)).StatusCode;
    }

    private static async Task<(AiGatewayStatisticsViewModel Page, string Token, string ChannelId, AiGatewayViewModel Hub)> StatisticsPageAsync(string upstream)
    {
        SignIn(true);
        var channel = await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
        var key = await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
        var hub = new AiGatewayViewModel();
        hub.NavigateTo(AiGatewaySubPage.Statistics);
        return (hub.StatisticsVM, key.Token!, channel.Id!, hub);
    }

    [AvaloniaFact]
    public async Task The_statistics_page_totals_and_charts_the_requests_sent_through_the_proxy()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            var (page, token, _, _) = await StatisticsPageAsync(upstream);
            foreach (var model in new[] { "echo-1", "echo-1", "nope" })
            {
                await SendAsync(proxy, token, model);
            }

            page.OnPageActivated();
            await Until(() => page.SummaryTotalRequests == 3 && !page.IsLoading && page.UsageStats.Count == 2);
            Assert.Equal((3L, 2L, 1L, 14L), (page.SummaryTotalRequests, page.SummarySuccessRequests, page.SummaryFailedRequests, page.SummaryTotalTokens));
            Assert.Equal(3, page.UsageStats.Sum(u => u.RequestCount));
            Assert.Equal(2, page.UsageStats.Single(u => u.Stat.Group == "echo-1").RequestCount);
            Assert.Equal(3, page.TrendSeries.Sum(s => ((double[])s.Values!).Sum()));

            // grouped by key, then only the requests of one channel (the failed one had none)
            page.GroupBy = "token";
            await Until(() => page.UsageStats.Count == 1 && page.UsageStats[0].Stat.Group == "cli");
            page.SelectedChannel = page.ChannelOptions.Single(o => o.Value.StartsWith("channel:"));
            await Until(() => page.SummaryTotalRequests == 2);
        });
    }

    [AvaloniaFact]
    public async Task A_budget_set_on_the_page_holds_the_proxy_once_spent_and_clearing_it_lets_requests_through()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            var (page, token, channelId, _) = await StatisticsPageAsync(upstream);
            // a price that makes one request cost $7 (3 input + 4 output tokens at $1 each)
            var pricing = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:11581/admin/pricing")
            {
                Content = new StringContent($$"""{"provider":"openai","model":"echo-1","input_cost_per_1m":1000000,"output_cost_per_1m":1000000}""", Encoding.UTF8, "application/json"),
            };
            pricing.Headers.Authorization = new AuthenticationHeaderValue("Bearer", File.ReadAllText(Path.Combine(AppSettings.basePath, "Server", "AIGateway", "admin.token")).Trim());
            Assert.True((await AiGatewayAdminClient.TestSendOverride!(pricing)).IsSuccessStatusCode);

            page.OnPageActivated();
            await Until(() => !page.IsLoading && page.BudgetLoaded);
            page.BudgetLimitInput = "0";
            await page.SaveBudgetCommand.ExecuteAsync(null);
            Assert.Empty(page.Budgets);
            page.BudgetLimitInput = "5";
            await page.SaveBudgetCommand.ExecuteAsync(null);
            var budget = Assert.Single(page.Budgets);
            Assert.Equal(5, budget.BudgetLimitUsd);

            // under the limit the first passes; its $7 reaches the $5 budget and the next is held
            Assert.Equal(HttpStatusCode.OK, await SendAsync(proxy, token, "echo-1"));
            Assert.Equal(HttpStatusCode.TooManyRequests, await SendAsync(proxy, token, "echo-1"));
            await page.RefreshCommand.ExecuteAsync(null);
            Assert.Equal(7, page.Budgets.Single().SpentUsd);
            Assert.True(page.Budgets.Single().ShowAlertLevel);

            await page.DeleteBudgetCommand.ExecuteAsync(page.Budgets.Single());
            Assert.Empty(page.Budgets);
            Assert.Equal(HttpStatusCode.OK, await SendAsync(proxy, token, "echo-1"));
        });
    }

    /// <summary>Usage records: the requests listed, the cost trend's day opens its top models and channels.</summary>
    [AvaloniaFact]
    public async Task The_usage_records_page_lists_the_requests_and_drills_into_a_day_of_the_cost_trend()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            var (_, token, _, hub) = await StatisticsPageAsync(upstream);
            await SendAsync(proxy, token, "echo-1");
            hub.OnPageActivated();
            hub.NavigateTo(AiGatewaySubPage.UsageRecords);
            var records = hub.UsageRecordsVM;
            await Until(() => records.RequestsVM.VisibleRequests.Count == 1 && records.StatisticsVM.CostTrendBucketCount > 0 && !records.StatisticsVM.IsLoading);
            var last = records.StatisticsVM.CostTrendBucketCount - 1;
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), records.StatisticsVM.CostTrendDayAt(last));
            Assert.True(records.StatisticsVM.SetCostTrendPointerHover(last, 0, 1, 1, 10, 10));
            records.StatisticsVM.SelectCostTrendDay(records.StatisticsVM.CostTrendDayAt(last)!);
            await Until(() => records.StatisticsVM.TrendDrilldownModelRows.Count == 1 && !records.StatisticsVM.IsTrendDrilldownLoading);
            Assert.Equal("echo-1", records.StatisticsVM.TrendDrilldownModelRows[0].Title);
            Assert.Equal("local", Assert.Single(records.StatisticsVM.TrendDrilldownChannelRows).Title);
            hub.OnPageDeactivated();
        });
    }

    /// <summary>On the free plan the subscription page loads into its licence gate: the upgrade prompt opens, and a
    /// connect is stopped by the write gate before any authorization starts.</summary>
    [AvaloniaFact]
    public async Task The_subscription_accounts_page_stops_at_the_licence_gate_on_the_free_plan()
    {
        await WithGateway("1.5.0", async (_, _) =>
        {
            SignIn(true);
            Assert.False(SubscriptionModel.Instance.IsUserVIP);
            var hub = new AiGatewayViewModel();
            hub.NavigateTo(AiGatewaySubPage.SubscriptionAccounts);
            var page = hub.SubscriptionAccountsVM;
            page.OnPageActivated();
            await Until(() => page.IsVipGated && !page.IsLoading);
            Assert.Empty(page.Accounts);

            object? shown = null;
            var recipient = new object();
            WeakReferenceMessenger.Default.Register<AiGatewayLoginNavigationRequest>(recipient, (_, m) => shown = m.Page);
            WeakReferenceMessenger.Default.Register<AiGatewayWriteGateMessage>(recipient, (_, m) => shown = m.View);
            try
            {
                page.OpenUpgradePromptCommand.Execute(null);
                Assert.IsType<VelraNo.Views.UpgradePromptView>(shown);
                shown = null;
                page.IsRiskAcknowledged = true;
                await page.ConnectProviderCommand.ExecuteAsync(new SubscriptionProviderInfo { Id = "openai", Available = true, Enabled = true });
                Assert.IsType<VelraNo.Views.UpgradePromptView>(shown);
                Assert.Null(page.LatestAuthorizationUrl);
            }
            finally
            {
                WeakReferenceMessenger.Default.UnregisterAll(recipient);
                page.OnPageDeactivated();
            }
        });
    }
}
