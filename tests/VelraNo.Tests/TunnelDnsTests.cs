using System.Diagnostics;
using Avalonia.Headless.XUnit;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The NAT page's tunnels against the fakes in stubs/ (ngrok, frpc, cloudflared), and the DNS page on a temp hosts file.</summary>
[Collection("App")]
public class TunnelDnsTests
{
    private static readonly string Stubs = FindStubs();

    private static string FindStubs()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "ngrok"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "stubs");
    }

    private static string Etc(params string[] parts) => Path.Combine([AppSettings.basePath, "etc", .. parts]);

    // a site (and its certificate) for the tunnel rows; removed after
    private static async Task WithSite(string name, Func<SslModel, Task> test)
    {
        StartDatabase();
        var siteId = DatabaseHelper.InsertWebsite(new WebsiteNavItemModel { Name = name, Domains = name, HttpPort = "80", IsEnabled = true })!.Value;
        var cert = new SslModel { CommonName = name, CertFile = Path.Combine(Stubs, "frpc"), CertKeyFile = Path.Combine(Stubs, "frpc") };
        cert.Id = DatabaseHelper.AddCertificates(cert);
        try
        {
            await test(cert);
        }
        finally
        {
            DatabaseHelper.DeleteWebsite(siteId);
            using var connection = DatabaseHelper.CreateConnection();
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "DELETE FROM certificates WHERE ID = @id";
            cmd.Parameters.AddWithValue("@id", cert.Id);
            cmd.ExecuteNonQuery();
        }
    }

    [AvaloniaFact]
    public async Task Ngrok_save_starts_the_tunnels_and_shows_their_public_urls_until_stopped()
    {
        // the page starts `ngrok` from the PATH
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", Stubs + ":" + path);
        try
        {
            await NgrokTunnel();
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    private static async Task NgrokTunnel()
    {
        await WithSite("ngrok.velrano.test", async _ =>
        {
            var vm = new NgrokConfigViewModel();
            vm.ConfigModel.AuthToken = "tok";
            vm.ConfigModel.NgrokDomainInfoList[0].LocalDomain = "ngrok.velrano.test";
            try
            {
                await vm.ConfigSaved();

                Assert.Contains("    addr: \"http://ngrok.velrano.test:80\"", File.ReadAllLines(Etc("ngrok", "ngrok.yml")));
                var url = vm.ConfigModel.NgrokDomainInfoList[0].ExternalDomain;
                Assert.Matches("^https://[0-9a-f]+\\.ngrok-free\\.app$", url);
                Assert.Contains(url, DatabaseHelper.GetSettingValueByName(NgrokConfigViewModel.CONFIG_KEY));
            }
            finally
            {
                var pid = ProcessManager.GetProcessIdByPort(4040);
                if (pid != null) using (var ngrok = Process.GetProcessById(pid.Value)) { ngrok.Kill(true); ngrok.WaitForExit(); }
            }

            // stopped: the random URL is not kept for the next start
            vm.Stoped(true);
            Assert.Equal("", vm.ConfigModel.NgrokDomainInfoList[0].ExternalDomain);
            Assert.DoesNotContain("ngrok-free", DatabaseHelper.GetSettingValueByName(NgrokConfigViewModel.CONFIG_KEY));

            // without a token ngrok refuses to start: no URL
            vm.ConfigModel.AuthToken = "";
            await vm.ConfigSaved();
            Assert.Equal("", vm.ConfigModel.NgrokDomainInfoList[0].ExternalDomain);
            Assert.Null(ProcessManager.GetProcessIdByPort(4040));
        });
    }

    [AvaloniaFact]
    public async Task Frp_save_writes_frpc_ini_and_the_page_frame_starts_and_stops_frpc()
    {
        var frpc = Path.Combine(new ServiceConfigData().VelraNoPackagePath, "frp", "frpc");
        Directory.CreateDirectory(Path.GetDirectoryName(frpc)!);
        File.Copy(Path.Combine(Stubs, "frpc"), frpc, true);
        await WithSite("frp.velrano.test", async cert =>
        {
            var vm = new FrpConfigViewModel();
            Assert.Contains(vm.PublicCaCertList, c => c.Value == cert.CommonName);
            vm.ConfigModel.ServerAddress = "";
            vm.ConfigModel.ServerPort = "7000";
            vm.ConfigModel.AuthToken = "secret";
            vm.ConfigModel.FrpDomainInfoList[0].LocalDomain = "frp.velrano.test";
            vm.ConfigModel.FrpDomainInfoList[0].ExternalDomain = "frp.example.com";
            vm.ConfigModel.FrpDomainInfoList[0].CertFile = cert.CommonName;

            // no server address: frpc refuses the file and the start fails with its message
            if (File.Exists(Etc("frp", "frpc.ini"))) File.Delete(Etc("frp", "frpc.ini"));
            vm.ConfigSaved();
            await Until(() => File.Exists(Etc("frp", "frpc.ini")) && File.ReadAllText(Etc("frp", "frpc.ini")).Contains("frp.example.com"));
            try
            {
                var refused = await ServiceManager.ManageServiceAsync("Frp", "start", autoRefresh: false);
                Assert.False(refused.Success);
                Assert.Contains("serverAddr is required", refused.ErrorMessage + refused.ServiceStandardError);

                vm.ConfigModel.ServerAddress = "frps.example.com";
                vm.ConfigSaved();
                await Until(() => File.ReadAllText(Etc("frp", "frpc.ini")).Contains("serverAddr = \"frps.example.com\""));
                Assert.Contains("frps.example.com", DatabaseHelper.GetSettingValueByName(FrpConfigViewModel.CONFIG_KEY));
                var start = await ServiceManager.ManageServiceAsync("Frp", "start", autoRefresh: false);
                Assert.True(start.Success, start.ErrorMessage);
                Assert.Equal(ServiceStatus.Running, ServiceManager.GetServiceStatus("frp"));
            }
            finally
            {
                var stop = await ServiceManager.ManageServiceAsync("Frp", "stop", autoRefresh: false);
                Assert.True(stop.Success, stop.ErrorMessage);
            }
            Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus("frp"));
        });
    }

    [AvaloniaFact]
    public async Task Cloudflare_authorize_runs_the_login_and_keeps_the_account_certificate()
    {
        StartDatabase();
        var home = Directory.CreateTempSubdirectory("velrano-cf-home").FullName;
        var oldHome = Environment.GetEnvironmentVariable("HOME");
        var cloudflared = PathConvertor.CreateAndGetFullFilePath("system", "Cloudflared");
        File.Copy(Path.Combine(Stubs, "cloudflared"), cloudflared, true);
        Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            var vm = new CloudflareConfigViewModel();
            Assert.False(vm.ConfigModel.IsAuthorized);
            await vm.GetAuthorizationFromCloudflared();
            await Until(() => vm.ConfigModel.IsAuthorized);
            Assert.StartsWith("-----BEGIN ARGO TUNNEL TOKEN-----", File.ReadAllText(Path.Combine(home, ".cloudflared", "cert.pem")));

            // a new page sees the certificate
            Assert.True(new CloudflareConfigViewModel().ConfigModel.IsAuthorized);
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Directory.Delete(home, true);
        }
    }

    [AvaloniaFact]
    public async Task Pinggy_save_runs_the_client_in_its_folder_and_points_the_caddy_site_at_the_free_tunnel()
    {
        if (!(Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Any(d => File.Exists(Path.Combine(d, "npm"))))
            return; // the page runs the client with npm, which is not installed here

        var folder = PathConvertor.CreateAndGetFullPath("pinggy");
        foreach (var file in new[] { "package.json", "client.py" }) File.Copy(Path.Combine(Stubs, "pinggy", file), Path.Combine(folder, file), true);
        File.WriteAllText(Path.Combine(folder, "output.log"), "");
        await WithSite("pinggy.velrano.test", async _ =>
        {
            var site = DatabaseHelper.GetAllWebsites().Single(w => w.Name == "pinggy.velrano.test");
            site.WebServerType = WebServerType.CADDY;
            site.WebsiteType = WebsiteType.Static;
            site.PublicRootPath = folder;
            await HostManager.ProcessWebsiteConfigFileAsync(site);
            var vm = new PinggyConfigViewModel();
            vm.ConfigModel.PinggyDomainInfoList[0].LocalDomain = "pinggy.velrano.test";
            try
            {
                vm.ConfigSaved();
                await Until(() => vm.ConfigModel.PinggyDomainInfoList[0].ExternalDomain.EndsWith(".a.free.pinggy.link"), 400);
                var url = vm.ConfigModel.PinggyDomainInfoList[0].ExternalDomain;
                Assert.Contains("LOCAL_DOMAIN=pinggy.velrano.test", File.ReadAllLines(Path.Combine(folder, ".env")));
                Assert.Contains($"    reverse_proxy {url.Replace("https://", "")}", File.ReadAllLines(Etc("caddy", "vhosts", "pinggy.velrano.test.conf")));

                // a second save stops the first client before starting the next
                vm.ConfigSaved();
                await Until(() => vm.ConfigModel.PinggyDomainInfoList[0].ExternalDomain.EndsWith(".a.free.pinggy.link")
                                  && vm.ConfigModel.PinggyDomainInfoList[0].ExternalDomain != url, 400);
                Assert.Single(ClientPids(folder), p => File.ReadAllText($"/proc/{p}/cmdline").Contains("client.py") && !File.ReadAllText($"/proc/{p}/cmdline").StartsWith("sh"));
            }
            finally
            {
                foreach (var pid in ClientPids(folder)) try { Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { }
                await ServiceManager.ManageServiceAsync("nginx", "stop", autoRefresh: false);
                File.Delete(Etc("caddy", "vhosts", "pinggy.velrano.test.conf"));
                DatabaseHelper.UpsertSetting(PinggyConfigViewModel.CONFIG_KEY, ""); // its site goes: a page reading it would not load
            }
        });
    }

    private static List<int> ClientPids(string folder) =>
        new DirectoryInfo("/proc").GetDirectories().Where(d => d.Name.All(char.IsDigit))
            .Where(d => { try { return new DirectoryInfo(Path.Combine(d.FullName, "cwd")).LinkTarget == folder; } catch (Exception) { return false; } })
            .Select(d => int.Parse(d.Name)).ToList();

    [AvaloniaFact]
    public async Task Dns_page_lists_adds_edits_and_deletes_entries_of_the_hosts_file_block()
    {
        StartDatabase();
        var hosts = Path.Combine(Directory.CreateTempSubdirectory("velrano-dns-").FullName, "hosts");
        File.WriteAllText(hosts, "127.0.0.1 localhost\n# === BEGIN Custom VelraNo Hosts ===\n# shop\n127.0.0.1 shop.test\n# === END Custom VelraNo Hosts ===\n");
        var runHosts = Environment.GetEnvironmentVariable("VELRANO_HOSTS_FILE");
        Environment.SetEnvironmentVariable("VELRANO_HOSTS_FILE", hosts);
        try
        {
            var vm = new DnsViewModel();
            Assert.Equal(["shop.test"], vm.HostsfileMenus.Select(m => m.Title));

            vm.AddConfigCommand.Execute(null);
            vm.ConfigModel.Domain = "api.test";
            vm.ConfigModel.IpAddress = "127.0.0.2";
            vm.ConfigModel.Comment = "local api";
            await vm.ConfigSavedCommand.ExecuteAsync(null);
            Assert.Contains("127.0.0.2 api.test # local api", File.ReadAllLines(hosts));
            Assert.Equal(["shop.test", "api.test"], vm.HostsfileMenus.Select(m => m.Title));

            // edit: the selected entry's line is replaced, also when its domain changes
            vm.MenuItemSelectedCommand.Execute(vm.HostsfileMenus[1].PageView);
            vm.ConfigModel.Domain = "api2.test";
            vm.ConfigModel.IpAddress = "127.0.0.3";
            await vm.ConfigSavedCommand.ExecuteAsync(null);
            var block = File.ReadAllLines(hosts).SkipWhile(l => !l.StartsWith("# === BEGIN")).ToList();
            Assert.Contains("127.0.0.3 api2.test # local api", block);
            Assert.DoesNotContain(block, l => l.Contains("api.test"));

            // reset brings back what the file holds
            vm.ConfigModel.IpAddress = "10.0.0.1";
            vm.ConfigResetedCommand.Execute(null);
            Assert.Equal("127.0.0.3", vm.ConfigModel.IpAddress);

            await vm.DeleteConfigCommand.ExecuteAsync(null);
            Assert.Equal(["127.0.0.1 localhost", "# === BEGIN Custom VelraNo Hosts ===", "# shop", "127.0.0.1 shop.test", "# === END Custom VelraNo Hosts ==="],
                File.ReadAllLines(hosts).Where(l => l.Length > 0));
            Assert.Equal(["shop.test"], vm.HostsfileMenus.Select(m => m.Title));

            // a domain that shares its line: Delete leaves the line's other domain
            File.WriteAllText(hosts, "# === BEGIN Custom VelraNo Hosts ===\n127.0.0.1 a.test b.test\n# === END Custom VelraNo Hosts ===\n");
            vm = new DnsViewModel();
            vm.MenuItemSelectedCommand.Execute(vm.HostsfileMenus.Single(m => m.Title == "b.test").PageView);
            await vm.DeleteConfigCommand.ExecuteAsync(null);
            Assert.Contains("127.0.0.1 a.test", File.ReadAllLines(hosts));
        }
        finally
        {
            Environment.SetEnvironmentVariable("VELRANO_HOSTS_FILE", runHosts);
            Directory.Delete(Path.GetDirectoryName(hosts)!, true);
        }
    }
}
