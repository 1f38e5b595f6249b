using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Avalonia.Headless.XUnit;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Stubs;
using VelraNo.ViewModels;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The AI gateway admin client against the gateway stand-in (in-process), its write gate and its errors.</summary>
[Collection("App")]
public class AiGatewayTests
{
    /// <summary>
    /// Starts the stand-in on free ports with its admin token where the client reads it, and points the client
    /// (whose address is fixed at 127.0.0.1:11581) at it; an OpenAI-compatible upstream answers "echo: …".
    /// </summary>
    internal static async Task WithGateway(string version, Func<int, string, Task> job)
    {
        StartDatabase();
        // the app's own session start (keys, stored session, validation) is over before the test signs in
        await Until(() => !string.IsNullOrEmpty(AppSettings.Instance.PublicKey), 400);
        await ((App)Avalonia.Application.Current!).StartSessionAsync(null);
        int admin = FreePort(), proxy = FreePort(), up = FreePort();
        var upstream = WebApplication.CreateSlimBuilder();
        upstream.WebHost.UseUrls($"http://127.0.0.1:{up}");
        var echo = upstream.Build();
        echo.MapGet("/v1/models", () => Results.Json(new { data = new[] { new { id = "echo-1" } } }));
        echo.MapPost("/v1/chat/completions", async (HttpRequest r) =>
        {
            var body = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync())!;
            return Results.Json(new
            {
                model = (string?)body["model"],
                choices = new[] { new { message = new { role = "assistant", content = "echo: " + (string?)body["messages"]![0]!["content"] } } },
                usage = new { prompt_tokens = 3, completion_tokens = 4 },
            });
        });
        var gateway = Gateway.Build(new Gateway.Options(proxy, admin, AppSettings.basePath,
            Path.Combine(Directory.CreateTempSubdirectory("velrano-gw").FullName, "gateway.json"), version));
        PointClientAt(admin);
        AiGatewayWriteGate.ForgetRuntimeVersion();
        await echo.StartAsync();
        await gateway.StartAsync();
        try
        {
            await job(proxy, $"http://127.0.0.1:{up}/v1");
        }
        finally
        {
            AiGatewayAdminClient.TestSendOverride = null;
            AiGatewayWriteGate.ForgetRuntimeVersion();
            SignIn(false);
            await gateway.StopAsync();
            await echo.StopAsync();
        }
    }

    internal static void PointClientAt(int adminPort)
    {
        var client = new HttpClient();
        AiGatewayAdminClient.TestSendOverride = request =>
        {
            request.RequestUri = new UriBuilder(request.RequestUri!) { Port = adminPort }.Uri;
            return client.SendAsync(request);
        };
    }

    internal static void SignIn(bool signedIn)
    {
        UserDetailsModel.Instance.IsUserLogin = signedIn;
        AppSettings.Instance.ApiToken = signedIn ? "session-token" : "";
    }

    internal static CreateChannelRequest Channel(string baseUrl)
        => new() { Name = "local", ChannelType = "openai", ApiKey = "upstream-key", BaseUrl = baseUrl, Models = ["echo-1"] };

    [AvaloniaFact]
    public async Task A_channel_created_through_the_client_serves_a_proxied_request_that_shows_in_usage()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            SignIn(true);
            Assert.True(await AiGatewayAdminClient.HealthCheckAsync());
            Assert.Equal("1.5.0", (await AiGatewayAdminClient.GetDiagnosticsAsync()).Version);
            var channel = await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            var listed = Assert.Single(await AiGatewayAdminClient.GetChannelsAsync());
            Assert.Equal(channel.Id, listed.Id);
            Assert.True(listed.HasApiKey);
            var key = await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());

            var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{proxy}/v1/chat/completions")
            {
                Content = new StringContent("""{"model":"echo-1","messages":[{"role":"user","content":"hi"}]}""", Encoding.UTF8, "application/json"),
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key.Token);
            var answer = await new HttpClient().SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Contains("echo: hi", await answer.Content.ReadAsStringAsync());

            var usage = Assert.Single(await AiGatewayAdminClient.GetUsageAsync(new AiUsageQuery { ChannelId = channel.Id }));
            Assert.Equal("echo-1", usage.Group);
            Assert.Equal(1, usage.RequestCount);
            Assert.Equal(7, usage.TotalTokens);
        });
    }

    /// <summary>The AI Gateway page from its menu entry: Endpoints shows the proxy of the conf file's port, Requests
    /// lists the requests sent there with their totals, filters the failed one, opens one and saves the retention.</summary>
    [AvaloniaFact]
    public async Task The_gateway_page_shows_the_proxy_urls_and_the_requests_sent_there()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            Directory.CreateDirectory(AiGatewayConfHelper.EtcDirectory);
            File.WriteAllText(AiGatewayConfHelper.ConfigFilePath, $"proxy_port = {proxy}\n");
            SignIn(true);
            await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            var key = await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
            var page = new AiGatewayViewModel();
            File.Delete(AiGatewayConfHelper.ConfigFilePath);
            var chatUrl = page.EndpointsVM.EndpointRows.Single(r => r.Path == "/v1/chat/completions").FullUrl;
            Assert.Equal($"http://127.0.0.1:{proxy}/v1/chat/completions", chatUrl);
            // two answered, one that no channel serves
            foreach (var model in new[] { "echo-1", "echo-1", "nope" })
            {
                var request = new HttpRequestMessage(HttpMethod.Post, chatUrl)
                {
                    Content = new StringContent($$"""{"model":"{{model}}","messages":[{"role":"user","content":"hi"}]}""", Encoding.UTF8, "application/json"),
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key.Token);
                Assert.Equal(model == "nope", !(await new HttpClient().SendAsync(request)).IsSuccessStatusCode);
            }

            page.NavigateTo(AiGatewaySubPage.Requests);
            page.OnPageActivated();
            var requests = page.RequestsVM;
            await Until(() => requests.VisibleRequests.Count == 3 && !requests.IsLoading);
            Assert.Equal((3, 2, 1), (requests.TotalRequests, requests.SucceededRequests, requests.FailedRequests));
            requests.OutcomeFailed = true;
            await Until(() => requests.VisibleRequests.Count == 1 && !requests.IsLoading);
            Assert.Equal("nope", requests.VisibleRequests[0].ModelDisplay);
            requests.OutcomeAll = true;
            await Until(() => requests.VisibleRequests.Count == 3 && !requests.IsLoading);
            var answered = requests.VisibleRequests.First(r => r.ModelDisplay == "echo-1");
            await requests.OpenRequestCommand.ExecuteAsync(answered);
            Assert.True(requests.IsShowingDetail);
            Assert.Equal(answered.RequestId, requests.SelectedRequest!.RequestId);
            Assert.NotEmpty(requests.Attempts);

            requests.RetentionDays = 12;
            await requests.SaveRetentionCommand.ExecuteAsync(null);
            Assert.Equal(12, (await AiGatewayAdminClient.GetRequestRetentionAsync()).RetentionDays);
        });
    }

    [AvaloniaFact]
    public async Task The_write_gate_needs_a_signed_in_user_and_a_current_gateway()
    {
        await WithGateway("1.4.0", async (_, upstream) =>
        {
            SignIn(false);
            Assert.Equal(AiGatewayWriteBlockReason.LoginRequired, AiGatewayWriteGate.EvaluateExpansion());

            // signed in, but the gateway is older than 1.5.0: the client reads its version first and refuses the write
            SignIn(true);
            var blocked = await Assert.ThrowsAsync<AiGatewayAdminException>(
                () => AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease()));
            Assert.Equal(AiGatewayAdminErrorKind.WriteGateBlocked, blocked.Kind);
            Assert.Equal(AiGatewayWriteBlockReason.GatewayTooOld, blocked.WriteBlockReason);
            Assert.Equal(AiGatewayWriteBlockReason.GatewayTooOld, AiGatewayWriteGate.EvaluateExpansion());
            Assert.Empty(await AiGatewayAdminClient.GetChannelsAsync());

            AiGatewayWriteGate.ObserveRuntimeVersion("1.5.0");
            Assert.Equal(AiGatewayWriteBlockReason.None, AiGatewayWriteGate.EvaluateExpansion());
        });
    }

    [AvaloniaFact]
    public async Task Admin_errors_come_back_as_their_kind()
    {
        await WithGateway("1.5.0", async (_, _) =>
        {
            SignIn(true);
            var missing = await Assert.ThrowsAsync<AiGatewayAdminException>(
                () => AiGatewayAdminClient.TestSavedChannelAsync("ch_missing", AiGatewayWriteGate.CaptureLease()));
            Assert.Equal(AiGatewayAdminErrorKind.Http, missing.Kind);
            Assert.Equal(404, missing.StatusCode);
            Assert.Equal("channel not found", missing.Message);
        });

        // the gateway no longer answers
        AiGatewayAdminClient.TestSendOverride = _ => throw new HttpRequestException("refused", new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.ConnectionRefused));
        try
        {
            var down = await Assert.ThrowsAsync<AiGatewayAdminException>(AiGatewayAdminClient.GetRoutingRulesAsync);
            Assert.Equal(AiGatewayAdminErrorKind.GatewayNotRunning, down.Kind);
        }
        finally
        {
            AiGatewayAdminClient.TestSendOverride = null;
        }

        Assert.Equal(AiGatewayAdminErrorKind.Conflict, new AiGatewayAdminException(409, """{"error":"exists"}""").Kind);
        Assert.Equal(AiGatewayAdminErrorKind.ValidationFailed, new AiGatewayAdminException(422, "bad").Kind);
        Assert.Equal(AiGatewayAdminErrorKind.ChannelLimitReached, new AiGatewayAdminException(403, """{"reason":"channel_limit_reached"}""").Kind);
    }

    [AvaloniaFact]
    public async Task The_gateway_row_runs_the_package_binary_on_the_ports_of_its_conf_file()
    {
        StartDatabase();
        int proxy = FreePort(), admin = FreePort();
        var package = Path.Combine(new ServiceConfigData().VelraNoPackagePath, "aigateway", "1");
        Directory.CreateDirectory(package);
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "VelraNo.Stubs*").Append(Path.Combine(AppContext.BaseDirectory, "BouncyCastle.Cryptography.dll")))
        {
            File.Copy(file, Path.Combine(package, Path.GetFileName(file) == "VelraNo.Stubs" ? "velrano-ai-gateway" : Path.GetFileName(file)), true);
        }
        Directory.CreateDirectory(AiGatewayConfHelper.EtcDirectory);
        File.WriteAllText(AiGatewayConfHelper.ConfigFilePath, $"proxy_port = {proxy}\nadmin_port = {admin}\n");
        PointClientAt(admin);
        // the gateway's lifecycle handler (matched by the row's service type) prepares its folders before the start
        var credentials = Path.Combine(new ServiceConfigData().VelraNoRootPath, "ai-gateway", "credentials");
        if (Directory.Exists(credentials)) Directory.Delete(credentials, true);
        try
        {
            var start = await ServiceManager.ManageServiceAsync("AI Gateway", "start", autoRefresh: false);
            Assert.True(start.Success, start.ErrorMessage);
            Assert.True(Directory.Exists(credentials));
            Assert.Equal(ServiceStatus.Running, ServiceManager.GetServiceStatus("AI Gateway"));
            for (int i = 0; i < 100 && !await AiGatewayAdminClient.HealthCheckAsync(); i++) await Task.Delay(100);
            Assert.Equal("1.5.0", (await AiGatewayAdminClient.GetDiagnosticsAsync()).Version);

            var stop = await ServiceManager.ManageServiceAsync("AI Gateway", "stop", autoRefresh: false);
            Assert.True(stop.Success, stop.ErrorMessage);
            Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus("AI Gateway"));
            Assert.False(await AiGatewayAdminClient.HealthCheckAsync());
        }
        finally
        {
            await ServiceManager.ManageServiceAsync("AI Gateway", "fka", autoRefresh: false);
            AiGatewayAdminClient.TestSendOverride = null;
            File.Delete(AiGatewayConfHelper.ConfigFilePath);
        }
    }
}
