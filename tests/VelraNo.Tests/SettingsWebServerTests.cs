using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>Web Server page (config frame, Nginx / Apache / Caddy settings): a changed setting is saved into the
/// file under etc/&lt;server&gt; once the server's own test accepts it; a value the server rejects leaves the file as it was.</summary>
[Collection("App")]
public class SettingsWebServerTests
{
    private static string Etc(params string[] parts) => File.ReadAllText(Path.Combine([AppSettings.basePath, "etc", .. parts]));

    [AvaloniaFact]
    public void Web_server_page_shows_nginx_apache_caddy_in_the_config_frame()
    {
        StartDatabase();
        AppSettings.Instance.AllServices.First(s => s.DisplayName == "Nginx").State = "Stopped";
        var vm = new WebServiceViewModel();
        Assert.Equal(["Nginx", "Apache", "Caddy"], vm.WebMenus.Select(m => m.Title));
        var window = new Window { Content = new WebServiceView { DataContext = vm } };
        window.Show();
        var frame = window.GetVisualDescendants().OfType<EditConfigView>().Single();
        Assert.Equal("Nginx", frame.PageTitle);
        Assert.True(frame.SaveBtnIsVisible);
        Assert.True(frame.IsStartServiceButtonVisible);   // nginx doesn't run: the frame offers Start
        Assert.Single(window.GetVisualDescendants().OfType<NginxConfigView>());

        vm.MenuItemSelectedCommand.Execute(vm.WebMenus[2]);
        window.UpdateLayout();
        Assert.IsType<CaddyConfigViewModel>(vm.CurrentPage);
        Assert.Single(window.GetVisualDescendants().OfType<CaddyConfigView>());
        window.Close();
    }

    [AvaloniaFact]
    public async Task Nginx_setting_saved_after_nginx_t_invalid_value_rejected()
    {
        StartDatabase();
        await ConfHelper.GenerateConfForService("nginx", null);
        var vm = new NginxConfigViewModel();
        vm.ConfigModel.ClientMaxBodySize = "64m";
        Assert.True(vm.ValidAndSaveConfFile());
        Assert.Contains("client_max_body_size 64m;", Etc("nginx", "nginx.conf"));

        vm.ConfigModel.WorkerConnections = "many";
        Assert.False(vm.ValidAndSaveConfFile());
        Assert.DoesNotContain("worker_connections many", Etc("nginx", "nginx.conf"));

        vm.ConfigReseted();
        Assert.Equal("512", vm.ConfigModel.WorkerConnections);
        vm.ConfigModel.ClientMaxBodySize = "20m";
        Assert.True(vm.ValidAndSaveConfFile());
    }

    [AvaloniaFact]
    public async Task Apache_setting_saved_after_apache2_M_invalid_value_rejected()
    {
        if (!File.Exists("/usr/sbin/apache2")) return;
        StartDatabase();
        await ConfHelper.GenerateConfForService("apache", "2.4");
        var vm = new ApacheConfigViewModel();
        vm.ConfigModel.Timeout = "77";
        Assert.True(vm.ValidAndSaveConfFile());
        Assert.Contains("Timeout 77", Etc("apache", "httpd.conf"));

        vm.ConfigModel.KeepAlive = "Maybe";
        Assert.False(vm.ValidAndSaveConfFile());
        Assert.DoesNotContain("KeepAlive Maybe", Etc("apache", "httpd.conf"));

        vm.ConfigReseted();
        Assert.True(vm.ValidAndSaveConfFile());
    }

    // The first Save, with no Apache files yet: Apache starts on the saved httpd.conf (its mime.types and magic written too).
    [AvaloniaFact]
    public async Task Apache_starts_on_the_first_saved_setting()
    {
        if (!File.Exists("/usr/sbin/apache2")) return;
        StartDatabase();
        var dir = Path.Combine(AppSettings.basePath, "etc", "apache");
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        var vm = new ApacheConfigViewModel();
        vm.ConfigModel.HttpPort = FreePort().ToString();
        vm.ConfigModel.HttpsPort = FreePort().ToString();
        vm.ConfigModel.Timeout = "77";
        Assert.True(vm.ValidAndSaveConfFile());
        try
        {
            // Apache's start needs 443 (its fixed extra port): an earlier test's web server may still hold it
            foreach (var other in new[] { "Nginx", "Caddy" })
                await ServiceManager.Instance.StopServiceAsync(other, forceKill: true);
            var start = await ServiceManager.ManageServiceAsync("Apache", "start", autoRefresh: false);
            Assert.True(start.Success, start.ErrorMessage);
            Assert.Contains("Timeout 77", Etc("apache", "httpd.conf"));
        }
        finally
        {
            await ServiceManager.ManageServiceAsync("Apache", "fka", autoRefresh: false);
            vm.ConfigReseted();
            Assert.True(vm.ValidAndSaveConfFile());
        }
    }

    [AvaloniaFact]
    public async Task Caddy_setting_saved_after_caddy_validate_invalid_value_rejected()
    {
        if (!File.Exists("/usr/bin/caddy")) return;
        StartDatabase();
        await ConfHelper.GenerateConfForService("caddy", "2");
        var vm = new CaddyConfigViewModel();
        vm.ConfigModel.HttpPort = "8089";
        Assert.True(vm.ValidAndSaveConfFile());
        Assert.Contains("http_port 8089", Etc("caddy", "Caddyfile"));

        vm.ConfigModel.HttpsPort = "many";
        Assert.False(vm.ValidAndSaveConfFile());
        Assert.DoesNotContain("https_port many", Etc("caddy", "Caddyfile"));

        vm.ConfigReseted();
        Assert.True(vm.ValidAndSaveConfFile());
    }
}
