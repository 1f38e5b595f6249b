using System.IO.Pipes;
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Services.Bridge;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The bridge: JSON-RPC lines over its socket, the token handshake, the app's sites.</summary>
[Collection("App")]
public class BridgeTests
{
    private static async Task<JsonObject> Call(StreamReader reader, StreamWriter writer, int id, string method, JsonObject? args = null)
    {
        await writer.WriteLineAsync(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = args?.DeepClone() }.ToJsonString());
        var line = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20));
        var reply = JsonNode.Parse(line!)!.AsObject();
        Assert.Equal(id, reply["id"]!.GetValue<int>());
        return reply;
    }

    [AvaloniaFact]
    public async Task A_client_with_the_token_lists_the_sites_others_are_refused()
    {
        StartDatabase();
        await WebsiteTests.WithSetup(async (temp, hostsFile) =>
        {
            await HostManager.CreateWebsiteAsync(new CreateWebsiteRequest
                { Name = "bridged", Domains = ["bridged.velrano.test"], Type = WebsiteType.Static, Server = "nginx", RootPath = temp });
            var pipe = "velrano-test-" + Guid.NewGuid().ToString("N")[..8];
            var tokenFile = Path.Combine(temp, "bridge.token");
            using var server = new BridgeServer(pipe, tokenFile, new BridgeDataGateway());
            server.Start();

            await using var client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut, PipeOptions.Asynchronous);
            await client.ConnectAsync(10000);
            using var reader = new StreamReader(client);
            await using var writer = new StreamWriter(client) { AutoFlush = true };

            // before the handshake, and with a wrong token: refused
            Assert.Equal(-32001, (await Call(reader, writer, 1, BridgeMethods.SiteList))["error"]!["code"]!.GetValue<int>());
            Assert.Equal(-32001, (await Call(reader, writer, 2, BridgeMethods.Handshake, new JsonObject { ["token"] = "00" }))["error"]!["code"]!.GetValue<int>());

            var token = File.ReadAllText(tokenFile);
            Assert.Equal(server.Token, token);
            Assert.True((await Call(reader, writer, 3, BridgeMethods.Handshake, new JsonObject { ["token"] = token }))["result"]!["ok"]!.GetValue<bool>());

            // one entry per site of the app (the entries' keys are hidden strings: the placeholder here)
            var sites = (await Call(reader, writer, 4, BridgeMethods.SiteList))["result"]!.AsObject().Single().Value!.AsArray();
            Assert.Equal(DatabaseHelper.GetAllWebsites().Count(), sites.Count);
            Assert.Contains(DatabaseHelper.GetAllWebsites(), w => w.Name == "bridged");
            await Until(() => File.ReadAllText(hostsFile).Contains("bridged.velrano.test"));
            var hosts = (await Call(reader, writer, 7, BridgeMethods.HostList))["result"]!["hosts"]!.AsArray();
            Assert.Contains(hosts, h => h!["domain"]!.GetValue<string>() == "bridged.velrano.test");

            // a write first gets a confirmation token, then runs when the same call comes back with it
            var args = new JsonObject { ["ip"] = "127.0.0.1", ["domain"] = "api.velrano.test" };
            var asked = (await Call(reader, writer, 8, BridgeMethods.HostUpsert, args))["result"]!;
            Assert.True(asked["confirmationRequired"]!.GetValue<bool>());
            Assert.DoesNotContain("api.velrano.test", File.ReadAllText(hostsFile));
            args["confirmToken"] = asked["confirmToken"]!.GetValue<string>();
            Assert.Equal("api.velrano.test", (await Call(reader, writer, 9, BridgeMethods.HostUpsert, args))["result"]!["domain"]!.GetValue<string>());
            Assert.Contains("127.0.0.1 api.velrano.test", File.ReadAllText(hostsFile));

            // this machine's figures
            var metrics = (await Call(reader, writer, 10, BridgeMethods.SystemMetrics))["result"]!;
            Assert.True(metrics["memory"]!["total"]!.GetValue<long>() > 0);
            Assert.True(metrics["disk"]!["total"]!.GetValue<long>() >= metrics["disk"]!["used"]!.GetValue<long>());
            Assert.True(metrics["disk"]!["used"]!.GetValue<long>() > 0);

            var unknown = await Call(reader, writer, 5, "no.such.method");
            Assert.Equal(-32601, unknown["error"]!["code"]!.GetValue<int>());

            // a line that is no JSON: a parse error, and the connection goes on
            await writer.WriteLineAsync("{not json");
            Assert.Equal(-32700, JsonNode.Parse((await reader.ReadLineAsync())!)!["error"]!["code"]!.GetValue<int>());
            Assert.Equal(-32601, (await Call(reader, writer, 6, "no.such.method"))["error"]!["code"]!.GetValue<int>());

            server.Dispose();
            Assert.False(File.Exists(tokenFile));
        });
    }

    [AvaloniaFact]
    public async Task Database_calls_create_a_MariaDB_database_with_its_owner_and_list_it()
    {
        if (!File.Exists("/usr/sbin/mariadbd")) return;
        StartDatabase();
        await WithMariaDb(async (port, _) =>
        {
            var pipe = "velrano-test-" + Guid.NewGuid().ToString("N")[..8];
            using var server = new BridgeServer(pipe, Path.Combine(Path.GetTempPath(), pipe + ".token"), new BridgeDataGateway());
            server.Start();
            await using var client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut, PipeOptions.Asynchronous);
            await client.ConnectAsync(10000);
            using var reader = new StreamReader(client);
            await using var writer = new StreamWriter(client) { AutoFlush = true };
            await Call(reader, writer, 1, BridgeMethods.Handshake, new JsonObject { ["token"] = server.Token });

            var list = new JsonObject { ["engine"] = "MariaDB" };
            // the server takes a moment to accept connections after its start
            JsonObject reply;
            for (var i = 2; (reply = await Call(reader, writer, i, BridgeMethods.DatabaseList, list))["result"] == null; i++)
            {
                Assert.True(i < 40, reply.ToJsonString());
                await Task.Delay(250);
            }
            var bad = await Call(reader, writer, 50, BridgeMethods.DatabaseCreate, new JsonObject { ["engine"] = "mariadb", ["database"] = "x;drop" });
            Assert.Equal(-32004, bad["error"]!["code"]!.GetValue<int>());
            var made = await Call(reader, writer, 51, BridgeMethods.DatabaseCreate, new JsonObject
                { ["engine"] = "mariadb", ["database"] = "bridged_db", ["owner"] = "bridged_user", ["password"] = "s3cret" });
            Assert.True(made["result"]!["ok"]!.GetValue<bool>());
            var names = (await Call(reader, writer, 52, BridgeMethods.DatabaseList, list))["result"]!["databases"]!.AsArray();
            Assert.Contains(names, n => n!["name"]!.GetValue<string>() == "bridged_db");
            await using var asOwner = new MySqlConnector.MySqlConnection(
                $"Server=127.0.0.1;Port={port};User ID=bridged_user;Password=s3cret;Database=bridged_db");
            await asOwner.OpenAsync();
        });
    }
}
