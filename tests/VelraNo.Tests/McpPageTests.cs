using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The MCP page: detection of the MCP binary and the AI clients, configuring and removing a client under a temp HOME.</summary>
[Collection("App")]
public class McpPageTests
{
    [AvaloniaFact]
    public async Task The_page_configures_a_found_client_repairs_a_stale_one_and_removes_it()
    {
        var home = Directory.CreateTempSubdirectory("velrano-home").FullName;
        var savedHome = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            var ours = Path.Combine(AppContext.BaseDirectory, "mcp");
            Directory.CreateDirectory(Path.Combine(home, ".cursor"));
            Directory.CreateDirectory(Path.Combine(home, ".codex"));
            var toml = Path.Combine(home, ".codex", "config.toml");
            File.WriteAllText(toml, "model = \"o3\"\n\n[mcp_servers.velrano]\ncommand = \"/old/velrano-mcp\"\n");

            var page = new McpViewModel();
            page.OnPageActivated();
            await Until(() => page.AiClientRows.All(r => r.Detected) && !page.IsMcpBinaryDetecting);
            Assert.Equal(McpInstallState.NotInstalled, page.McpState);
            var row = (AiClientKind kind) => page.AiClientRows.Single(r => r.Kind == kind);
            Assert.Equal(AiClientIntegrationStatus.ClientNotFound, row(AiClientKind.ClaudeDesktop).IntegrationStatus);
            Assert.True(row(AiClientKind.Cursor).ShowIntegrate);
            Assert.True(row(AiClientKind.Codex).ShowRepair);

            // Cursor: its mcp.json gets the velrano server
            await page.ConfigureAiClientCommand.ExecuteAsync(row(AiClientKind.Cursor));
            var json = JsonNode.Parse(File.ReadAllText(Path.Combine(home, ".cursor", "mcp.json")))!;
            Assert.Equal(ours, json["mcpServers"]!["velrano"]!["command"]!.GetValue<string>());
            Assert.Equal(AiClientIntegrationStatus.IntegratedOurs, row(AiClientKind.Cursor).IntegrationStatus);
            Assert.True(row(AiClientKind.Cursor).ShowRemove);

            // Codex: the stale table is repaired in place, the user's other keys stay
            await page.RepairAiClientCommand.ExecuteAsync(row(AiClientKind.Codex));
            Assert.Contains($"command = \"{ours}\"", File.ReadAllText(toml));
            Assert.StartsWith("model = \"o3\"", File.ReadAllText(toml));
            Assert.Equal(AiClientIntegrationStatus.IntegratedOurs, row(AiClientKind.Codex).IntegrationStatus);

            await page.RemoveAiClientCommand.ExecuteAsync(row(AiClientKind.Codex));
            Assert.DoesNotContain("mcp_servers", File.ReadAllText(toml));
            Assert.Equal(AiClientIntegrationStatus.NotConfigured, row(AiClientKind.Codex).IntegrationStatus);
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", savedHome);
            Directory.Delete(home, true);
        }
    }
}
