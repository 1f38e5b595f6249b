using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Avalonia.Headless.XUnit;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Models.Diagnostics;
using VelraNo.Services;
using VelraNo.Services.Diagnostics;
using VelraNo.Utils;
using VelraNo.ViewModels;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The Diagnostics page: a whole run of the 14 checks through its view model, the saved log, cancel; the checks' rules.</summary>
[Collection("App")]
public class DiagnosticsTests
{
    private static void SetInstalled(string displayName, bool installed)
    {
        using var connection = DatabaseHelper.CreateConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "UPDATE services SET is_installed=@on, is_enabled=@on WHERE display_name=@name";
        cmd.Parameters.AddWithValue("@on", installed ? 1 : 0);
        cmd.Parameters.AddWithValue("@name", displayName);
        cmd.ExecuteNonQuery();
        AppSettings.Instance.RefreshServiceList();
    }

    [AvaloniaFact]
    public async Task A_run_reports_every_check_finds_a_foreign_process_on_a_service_port_and_cancel_stops()
    {
        StartDatabase();
        // Redis (installed, enabled) listens on the port of its redis.conf, which another program holds
        var port = FreePort();
        var conf = Path.Combine(AppSettings.basePath, "etc", "redis", "redis.conf");
        Directory.CreateDirectory(Path.GetDirectoryName(conf)!);
        var saved = File.Exists(conf) ? File.ReadAllText(conf) : null;
        File.WriteAllText(conf, $"port {port}\n");
        SetInstalled("Redis", true);
        using var foreign = Process.Start(new ProcessStartInfo("python3", ["-m", "http.server", port.ToString(), "--bind", "127.0.0.1"])
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        try
        {
            await WebsiteTests.WithSetup(async (temp, _) =>
            {
                File.WriteAllText(Path.Combine(temp, "index.html"), "hello");
                // (the web server's reload may fail when another program holds port 80: the site is saved all the same)
                await HostManager.CreateWebsiteAsync(new CreateWebsiteRequest
                    { Name = "diag", Domains = ["diag.velrano.test"], Type = WebsiteType.Static, Server = "nginx", RootPath = temp });
                Assert.Contains(DatabaseHelper.GetAllWebsites(), w => w.Name == "diag" && w.IsEnabled);
                await Until(() => ProcessManager.GetProcessIdByPort(port) == foreign.Id);

                var page = new DiagnosticsViewModel();
                await page.StartCommand.ExecuteAsync(null);

                Assert.True(page.IsDone);
                Assert.Equal(14, page.Steps.Count);
                Assert.All(page.Steps, step => Assert.NotNull(step.Name));
                // port check: Redis's port held by the foreign program, named with its pid and executable
                var held = Assert.Single(page.Steps[3].Details, d => d.Key.EndsWith(port.ToString()));
                Assert.True(held.IsWarning);
                Assert.Contains(foreign.Id.ToString(), held.Value);
                Assert.Contains("python", held.Value);
                Assert.Equal(DiagnosticLevel.Warning, page.Steps[3].Level);
                // Redis is installed but not running: a warning, not a failure of the run
                Assert.Equal(DiagnosticLevel.Warning, page.Steps[8].Level);
                // no AI gateway, no MCP binary here
                Assert.Equal(DiagnosticLevel.Fail, page.Steps[9].Level);
                Assert.Equal(McpInstallState.NotInstalled.ToString(), page.Steps[10].Details[0].Value);
                // the site's document root and its demo page exist
                var site = Assert.Single(page.Steps[11].Details, d => d.Key == "diag.velrano.test");
                Assert.False(site.IsWarning);

                // the saved log holds each check under its title
                var log = DiagnosticsLogExporter.Export(page.Steps);
                Assert.Equal(14, log.Split('\n').Count(line => line.StartsWith("=====")));
                Assert.Contains(held.Value, log);

                var cancelled = new DiagnosticsViewModel();
                var run = cancelled.StartCommand.ExecuteAsync(null);
                cancelled.Cancel();
                await run;
                Assert.False(cancelled.IsDone);
                Assert.False(cancelled.IsRunning);
                Assert.True(cancelled.Steps.Count < 14);
            });
        }
        finally
        {
            foreign.Kill();
            SetInstalled("Redis", false);
            if (saved == null) File.Delete(conf); else File.WriteAllText(conf, saved);
        }
    }

    [Fact]
    public void The_certificate_probe_reads_the_system_trust_store_on_linux()
    {
        var bundle = "/etc/ssl/certs/ca-certificates.crt";
        if (!File.Exists(bundle)) return;
        var trusted = new X509Certificate2Collection();
        trusted.ImportFromPemFile(bundle);
        var probe = new CertificateStoreProbe();

        Assert.True(probe.IsInstalled(trusted[0].Thumbprint));
        using var key = System.Security.Cryptography.ECDsa.Create();
        using var own = new CertificateRequest("CN=not trusted", key, System.Security.Cryptography.HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        Assert.False(probe.IsInstalled(own.Thumbprint));
        Assert.False(probe.IsInstalled(string.Empty));
    }

    [Fact]
    public void The_mcp_check_finds_the_binary_but_no_bridge_and_asks_for_an_upgrade_of_an_old_one()
    {
        var dir = Directory.CreateTempSubdirectory("velrano-mcp").FullName;
        var binary = Path.Combine(dir, "velrano-mcp");
        McpInstallStatus Detect(string version)
        {
            File.WriteAllText(binary, $"#!/bin/sh\n[ \"$1\" = --version ] && echo 'velrano-mcp {version}' && exit 0\nexit 1\n");
            File.SetUnixFileMode(binary, (UnixFileMode)0x1ED);
            return new McpBinaryStatusService(binary, Path.Combine(dir, "token"), "velrano-test-" + Guid.NewGuid().ToString("N"), "1.34.4",
                new ProcessVersionProbe(), new NamedPipeBridgeProbe(), new ProcessSelfStatusProbe()).Detect();
        }
        try
        {
            var notRunning = Detect("1.34.4");
            Assert.Equal(McpInstallState.VelranoNotRunning, notRunning.State);
            Assert.Equal("1.34.4", notRunning.CurrentVersion);
            Assert.False(notRunning.BridgeReachable);
            Assert.Equal(McpInstallState.UpgradeAvailable, Detect("1.20.0").State);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
