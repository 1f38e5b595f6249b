using System.Net;
using Avalonia.Headless.XUnit;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.ViewModels.AiGatewayItems;
using Xunit;
using static VelraNo.Tests.AiGatewayTests;
using static VelraNo.Tests.AiGatewayStatisticsTests;

namespace VelraNo.Tests;

/// <summary>The AI Gateway Overview and Monitoring pages, as the hub builds them, against the gateway stand-in.</summary>
[Collection("App")]
public class AiGatewayOverviewTests
{
    [AvaloniaFact]
    public async Task The_overview_shows_the_channel_the_key_and_the_recorded_requests()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            SignIn(true);
            await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            var key = await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
            Assert.Equal(HttpStatusCode.OK, await SendAsync(proxy, key.Token!, "echo-1"));
            Assert.Equal(HttpStatusCode.OK, await SendAsync(proxy, key.Token!, "echo-1"));

            var overview = new AiGatewayViewModel().OverviewVM;
            await overview.RefreshCommand.ExecuteAsync(null);
            Assert.Null(overview.ErrorMessage);
            Assert.True(overview.IsHealthy);
            Assert.Single(overview.ChannelHealthList);
            var consumer = Assert.Single(overview.ProjectConsumers);
            Assert.Equal("cli", consumer.DisplayName);
            Assert.StartsWith("$", consumer.TodayCostDisplay);
            Assert.Equal(2, overview.UsageSummary.TotalRequests);
        });
    }

    [AvaloniaFact]
    public async Task Monitoring_lists_the_event_of_a_request_no_channel_serves_and_its_sheet_loads_the_request()
    {
        await WithGateway("1.5.0", async (proxy, _) =>
        {
            SignIn(true);
            var key = await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
            Assert.NotEqual(HttpStatusCode.OK, await SendAsync(proxy, key.Token!, "echo-1"));

            var monitoring = new AiGatewayViewModel().MonitoringVM;
            await monitoring.RefreshCommand.ExecuteAsync(null);
            Assert.Null(monitoring.ErrorMessage);
            var ev = Assert.Single(monitoring.Events);
            Assert.Equal("no_channel", ev.EventType);
            Assert.Contains(monitoring.DiagnosticChecks, c => c.IsChannelCheck && c.State == "Error");

            var sheet = new AiGatewayEventSheetViewModel(new AiGatewayEventItem { EventType = ev.EventType, Model = ev.Model ?? "", RequestId = ev.RequestId, CreatedAt = ev.CreatedAt ?? "" });
            await sheet.LoadDetailAsync();
            Assert.Null(sheet.RelatedRequestError);
            Assert.Equal(ev.RequestId, sheet.RequestIdDisplay);
        });
    }
}
