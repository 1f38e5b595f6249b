using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using VelraNo.ConfigHelper;
using VelraNo.Controls;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>Sites through HostManager (as the page and the Bridge call it): database row, hosts entry (a temp hosts file), nginx vhost, reload.</summary>
[Collection("App")]
public class WebsiteTests
{
    private static string Etc => Path.Combine(AppSettings.basePath, "etc", "nginx");

    internal static string Vhost(string domain) => Path.Combine(Etc, "vhosts", domain + ".conf");

    internal static (int Code, string Output) NginxT()
    {
        var nginx = new ServiceConfigData().ServiceConfigs.Single(c => c.Name == "nginx");
        return Run(nginx.ExecutablePath, "-t", "-p", Etc, "-c", nginx.ConfigFilePath!);
    }

    // a temp hosts file (VELRANO_HOSTS_FILE), the nginx main config, and a site root; everything removed after
    internal static async Task WithSetup(Func<string, string, Task> test)
    {
        var temp = Directory.CreateTempSubdirectory("velrano-web-").FullName;
        var hosts = Path.Combine(temp, "hosts");
        File.WriteAllText(hosts, "127.0.0.1 localhost\n");
        var runHosts = Environment.GetEnvironmentVariable("VELRANO_HOSTS_FILE");
        Environment.SetEnvironmentVariable("VELRANO_HOSTS_FILE", hosts);
        try
        {
            await ConfHelper.GenerateConfForService("nginx", null);
            await test(temp, hosts);
        }
        finally
        {
            foreach (var site in DatabaseHelper.GetAllWebsites().Where(w => w.Domains.EndsWith(".velrano.test")).ToList())
            {
                await HostManager.DeleteWebsiteByNameAsync(site.Name);
            }
            await ServiceManager.ManageServiceAsync("nginx", "stop", autoRefresh: false);
            Environment.SetEnvironmentVariable("VELRANO_HOSTS_FILE", runHosts);
            Directory.Delete(temp, true);
        }
    }

    private static CreateWebsiteRequest Request(string name, WebsiteType type, string root) => new()
    {
        Name = name,
        Domains = [name + ".velrano.test"],
        Type = type,
        Server = "nginx",
        RootPath = root,
        PhpVersion = "8.2",
        ProxyHost = "http://127.0.0.1",
        ProxyPort = 3000,
        RedirectUrl = "https://example.org",
        RedirectCode = 301,
    };

    // a page of the site's domain from nginx on 127.0.0.1
    private static async Task<string> Get(string domain)
    {
        using var http = new HttpClient();
        var page = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/") { Headers = { Host = domain } };
        return await (await http.SendAsync(page)).Content.ReadAsStringAsync();
    }

    [AvaloniaFact]
    public async Task A_php_site_answers_through_php_8_2_and_an_edit_adds_a_domain_and_keeps_its_version()
    {
        await WithSetup(async (temp, hosts) =>
        {
            File.WriteAllText(Path.Combine(temp, "index.php"), "<?php echo 'php ', PHP_MAJOR_VERSION, '.', PHP_MINOR_VERSION, ' at ', $_SERVER['HTTP_HOST'];");
            File.SetUnixFileMode(temp, (UnixFileMode)0b111_101_101);
            try
            {
                var php = await ServiceManager.ManageServiceAsync("PHP 8.2", "start", autoRefresh: false);
                Assert.True(php.Success, php.ErrorMessage);
                var page = new WebsiteViewModel();
                page.NewWebsiteCommand.Execute(null);
                page.Website.Name = "phpsite";
                page.Website.Domains = "phpsite.velrano.test";
                page.Website.PublicRootPath = temp;
                page.Website.PhpVersion = "PHP 8.2";
                await page.SaveWebsiteCommand.ExecuteAsync(null);
                Assert.Equal("php 8.2 at phpsite.velrano.test", await Get("phpsite.velrano.test"));

                page.Website.Domains += ",www.phpsite.velrano.test";
                await page.SaveWebsiteCommand.ExecuteAsync(null);
                Assert.Equal("PHP 8.2", DatabaseHelper.GetWebsiteById(page.Website.Id)!.PhpVersion);
                Assert.Equal("php 8.2 at www.phpsite.velrano.test", await Get("www.phpsite.velrano.test"));
            }
            finally
            {
                await ServiceManager.ManageServiceAsync("PHP 8.2", "stop", autoRefresh: false);
            }
        });
    }

    [AvaloniaFact]
    public async Task A_site_row_pauses_and_starts_its_site_and_the_list_shows_its_group()
    {
        await WithSetup(async (temp, hosts) =>
        {
            Assert.Equal(WebsiteSaveStatus.Ok, (await HostManager.CreateWebsiteAsync(Request("row", WebsiteType.Static, temp))).Status);
            var page = new WebsiteViewModel();
            var site = page.Websites.Single(w => w.Name == "row");
            using (var connection = DatabaseHelper.CreateConnection())
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = $"INSERT INTO website_groups(name) VALUES ('Row group'); UPDATE sites SET website_group_id = last_insert_rowid() WHERE ID = {site.Id};";
                cmd.ExecuteNonQuery();
            }
            page.RefreshCommand.Execute(null);
            Assert.Contains(page.WebsiteGroups.Single(g => g.Name == "Row group").Websites, w => w.Name == "row");
            Assert.DoesNotContain(page.WebsiteGroups.Single(g => g.Name == "Uncategorized").Websites, w => w.Name == "row");

            var row = new WebsiteNavButton { WebsiteId = site.Id!.Value, Domain = site.Domains, IndicatorColor = new SolidColorBrush(Color.Parse("#4CAF50")) };
            await ((IAsyncRelayCommand)row.WebsiteActionCommand).ExecuteAsync(null);
            await Until(() => !File.Exists(Vhost("row.velrano.test")) && !File.ReadAllText(hosts).Contains("row.velrano.test"));
            Assert.False(DatabaseHelper.GetWebsiteById(site.Id)!.IsEnabled);

            await ((IAsyncRelayCommand)row.WebsiteActionCommand).ExecuteAsync(null);
            await Until(() => File.Exists(Vhost("row.velrano.test")) && File.ReadAllText(hosts).Contains("row.velrano.test"));

            using (var connection = DatabaseHelper.CreateConnection())
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = "DELETE FROM website_groups WHERE name = 'Row group';";
                cmd.ExecuteNonQuery();
            }
        });
    }

    [AvaloniaFact]
    public async Task A_php_site_is_created_with_hosts_entry_and_vhost_passing_nginx_t_then_deleted()
    {
        await WithSetup(async (temp, hosts) =>
        {
            var result = await HostManager.CreateWebsiteAsync(Request("shop", WebsiteType.Php, temp));
            Assert.Equal(WebsiteSaveStatus.Ok, result.Status);

            Assert.Contains(DatabaseHelper.GetAllWebsites(), w => w.Name == "shop" && w.Domains == "shop.velrano.test");
            Assert.True(DatabaseHelper.IsNginxPHPInited());
            Assert.Contains("127.0.0.1 shop.velrano.test", File.ReadAllText(hosts));
            Assert.StartsWith("127.0.0.1 localhost", File.ReadAllText(hosts));
            Assert.Contains("server_name shop.velrano.test", File.ReadAllText(Vhost("shop.velrano.test")));
            var check = NginxT();
            Assert.True(check.Code == 0, check.Output);

            Assert.True(await HostManager.DeleteWebsiteByNameAsync("shop"));
            Assert.DoesNotContain(DatabaseHelper.GetAllWebsites(), w => w.Name == "shop");
            Assert.DoesNotContain("shop.velrano.test", File.ReadAllText(hosts));
            Assert.False(File.Exists(Vhost("shop.velrano.test")));
        });
    }

    [AvaloniaFact]
    public async Task Rules_duplicate_domain_disable_and_each_site_types_vhost()
    {
        await WithSetup(async (temp, hosts) =>
        {
            foreach (var type in new[] { WebsiteType.Php, WebsiteType.Static, WebsiteType.Rproxy, WebsiteType.Redirect })
            {
                var created = await HostManager.CreateWebsiteAsync(Request(type.ToString().ToLower(), type, temp));
                Assert.True(created.Status == WebsiteSaveStatus.Ok, $"{type}: {created.Status}");
            }
            // a PHP site with the Drupal rewrite rule: its vhost passes nginx's check, so the reload keeps it
            var drupal = await HostManager.CreateWebsiteAsync(new CreateWebsiteRequest { Name = "drupal", Domains = ["drupal.velrano.test"], Type = WebsiteType.Php, Server = "nginx", RootPath = temp, PhpVersion = "8.2", Rewrite = "Drupal" });
            Assert.Equal(WebsiteSaveStatus.Ok, drupal.Status);
            // HTTPS: a certificate from the app's CA, bound in the vhost
            var secure = await HostManager.CreateWebsiteAsync(new CreateWebsiteRequest { Name = "secure", Domains = ["secure.velrano.test"], Type = WebsiteType.Static, Server = "nginx", RootPath = temp, Scheme = HostProtocolType.HttpHttps, SslMode = SSLMode.VelraNo_CA });
            Assert.Equal(WebsiteSaveStatus.Ok, secure.Status);
            Assert.Contains("ssl_certificate \"", File.ReadAllText(Vhost("secure.velrano.test")));
            var acme = await HostManager.CreateWebsiteAsync(new CreateWebsiteRequest { Name = "acme", Domains = ["acme.velrano.test"], Type = WebsiteType.Static, Server = "nginx", RootPath = temp, Scheme = HostProtocolType.Https, SslMode = SSLMode.ACME });
            Assert.Equal(WebsiteSaveStatus.VipRequired, acme.Status);

            var check = NginxT();
            Assert.True(check.Code == 0, check.Output);
            Assert.Contains("php_fpm_pass", File.ReadAllText(Vhost("php.velrano.test")));
            Assert.Contains(temp, File.ReadAllText(Vhost("static.velrano.test")));
            Assert.DoesNotContain("php_fpm_pass", File.ReadAllText(Vhost("static.velrano.test")));
            // the reloaded nginx answers on the static site's domain
            File.WriteAllText(Path.Combine(temp, "index.html"), "static site");
            File.SetUnixFileMode(temp, (UnixFileMode)0b111_101_101); // nginx workers read it
            using var http = new HttpClient();
            var page = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/index.html") { Headers = { Host = "static.velrano.test" } };
            Assert.Equal("static site", await (await http.SendAsync(page)).Content.ReadAsStringAsync());
            Assert.Contains("proxy_pass http://127.0.0.1:3000", File.ReadAllText(Vhost("rproxy.velrano.test")));
            Assert.Contains("https://example.org", File.ReadAllText(Vhost("redirect.velrano.test")));
            Assert.Contains("permanent", File.ReadAllText(Vhost("redirect.velrano.test")));

            // duplicate domain
            var again = await HostManager.CreateWebsiteAsync(new CreateWebsiteRequest { Name = "other", Domains = ["static.velrano.test"], Type = WebsiteType.Static, Server = "nginx", RootPath = temp });
            Assert.Equal(WebsiteSaveStatus.AlreadyExists, again.Status);

            // disable removes the vhost and the hosts entry
            Assert.True(await HostManager.SetWebsiteEnabledByNameAsync("static", false));
            Assert.False(File.Exists(Vhost("static.velrano.test")));
            Assert.DoesNotContain("static.velrano.test", File.ReadAllText(hosts));
        });
    }

    [AvaloniaFact]
    public async Task The_projects_page_creates_toggles_and_deletes_a_site()
    {
        await WithSetup(async (temp, hosts) =>
        {
            var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
            var window = Assert.IsType<MainWindowView>(desktop.MainWindow);
            var main = Assert.IsType<MainWindowViewModel>(window.DataContext);
            window.Show();
            var menu = main.MainMenus.Single(m => m.ViewModel is WebsiteViewModel);
            main.SelectedMenu = menu;
            Dispatcher.UIThread.RunJobs();
            Assert.NotEmpty(window.GetVisualDescendants().OfType<WebsiteView>());

            var page = (WebsiteViewModel)menu.ViewModel;
            page.NewWebsiteCommand.Execute(null);
            page.Website.Name = "page";
            page.Website.Domains = "page.velrano.test";
            page.Website.WebsiteType = WebsiteType.Static;
            page.Website.PublicRootPath = temp;
            await page.SaveWebsiteCommand.ExecuteAsync(null);
            var site = Assert.Single(page.Websites, w => w.Name == "page");
            Assert.True(File.Exists(Vhost("page.velrano.test")));
            Assert.Contains("127.0.0.1 page.velrano.test", File.ReadAllText(hosts));

            // the same domain again is refused
            page.NewWebsiteCommand.Execute(null);
            page.Website.Name = "page2";
            page.Website.Domains = "page.velrano.test";
            await page.SaveWebsiteCommand.ExecuteAsync(null);
            Assert.Contains("page.velrano.test", page.StatusMessage);
            Assert.DoesNotContain(page.Websites, w => w.Name == "page2");

            await page.ToggleEnabledCommand.ExecuteAsync(site);
            Assert.False(File.Exists(Vhost("page.velrano.test")));
            Assert.False(page.Websites.Single(w => w.Name == "page").IsEnabled);

            // the website monitor lists it and starts it again; the page follows
            var monitor = new WebsiteMonitorViewModel();
            await monitor.StartWebSiteCommand.ExecuteAsync(monitor.WebsiteList.Single(w => w.Name == "page"));
            Assert.True(File.Exists(Vhost("page.velrano.test")));
            Assert.True(page.Websites.Single(w => w.Name == "page").IsEnabled);

            await page.DeleteWebsiteCommand.ExecuteAsync(page.Websites.Single(w => w.Name == "page"));
            Assert.DoesNotContain(page.Websites, w => w.Name == "page");
            Assert.DoesNotContain("page.velrano.test", File.ReadAllText(hosts));
        });
    }
}
