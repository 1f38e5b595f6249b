using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using VelraNo.Configuration.Template;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>Settings pages of the language runtimes (PHP, Node.js) and the databases: a changed setting lands in the file.</summary>
[Collection("App")]
public class SettingsRuntimeDatabaseTests
{
    private static string Etc(params string[] parts) => Path.Combine([AppSettings.basePath, "etc", .. parts]);

    [AvaloniaFact]
    public async Task Language_runtime_page_opens_php_settings_saves_php_ini_and_rejects_a_bad_memory_limit()
    {
        var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
        var window = Assert.IsType<MainWindowView>(desktop.MainWindow);
        var main = Assert.IsType<MainWindowViewModel>(window.DataContext);
        window.Show();

        var menu = main.MainMenus.Single(m => m.ViewModel is LanguageViewModel);
        main.SelectedMenu = menu;
        var language = (LanguageViewModel)menu.ViewModel;
        var item = language.PhpVersionMenus.Single(m => m.Title == "PHP 8.2");
        Assert.Contains(language.NodejsVersionMenus, m => m.Title == "Node.js 22");
        language.MenuItemSelectedCommand.Execute(item);
        Dispatcher.UIThread.RunJobs();
        var page = Assert.IsType<PhpPageViewModel>(language.CurrentPage);
        Assert.NotEmpty(window.GetVisualDescendants().OfType<PhpPageView>());
        Assert.NotEmpty(window.GetVisualDescendants().OfType<PhpExtensionView>());

        var ini = Etc("php", "8.2", "php.ini");
        // PHP 8.2 running: the save restarts it (another php-cgi on 127.0.0.1:9082, reading the saved php.ini)
        Assert.True((await ServiceManager.ManageServiceAsync("PHP 8.2", "start", autoRefresh: false)).Success);
        var running = ProcessManager.GetProcessIdByPort(9082);
        page.PhpConfigVm.PhpConfigData.MemoryLimit = "384M";
        page.ConfigSaved();
        await Until(() => File.Exists(ini) && File.ReadAllText(ini).Contains("384M"));
        Assert.Matches(@"memory_limit\s*=\s*384M", File.ReadAllText(ini));
        await Until(() => ProcessManager.GetProcessIdByPort(9082) is int pid && pid != running, 400);
        await ServiceManager.ManageServiceAsync("PHP 8.2", "fka", autoRefresh: false);

        page.PhpConfigVm.PhpConfigData.MemoryLimit = "lots";
        page.ConfigSaved();
        await Until(() => main.GlobalMessages.Any(m => m.Text.Contains("Invalid memory_limit format: lots")));
        Assert.DoesNotContain("lots", File.ReadAllText(ini));
    }

    [AvaloniaFact]
    public async Task Nodejs_settings_save_the_registry_into_npmrc()
    {
        var page = new NodejsConfigViewModel("Node.js 22");
        page.InitPage();
        await Until(() => page.ConfigModel != null);
        page.ConfigModel.NpmRegistryUrl = "https://registry.npmmirror.com/";
        page.ConfigSaved();
        var npmrc = (await NodejsTemplateEngine.RenderNpmrcAsync("dev", "22", new NodejsConfigModel())).GetFullFilePath();
        await Until(() => File.Exists(npmrc) && File.ReadAllText(npmrc).Contains("registry=https://registry.npmmirror.com/"));
    }

    [AvaloniaFact]
    public async Task Database_settings_save_memcached_postgresql_and_mongodb_config_files()
    {
        var memcached = new MemcachedConfigViewModel();
        memcached.ConfigModel.Port = "11311";
        Assert.True(await memcached.ValidAndSaveConfFile());
        Assert.Contains("-p 11311", File.ReadAllLines(Etc("memcached", "memcached.conf")));
        Assert.Equal("11311", new MemcachedConfigViewModel().ConfigModel.Port);
        memcached.ConfigModel.Port = "11211";
        Assert.True(await memcached.ValidAndSaveConfFile());

        var postgres = new PostgreSQLConfigViewModel("PostgreSQL", "15");
        postgres.ConfigModel.MaxConnections = "77";
        Assert.True(await postgres.ValidAndSaveConfFile());
        Assert.Matches(@"max_connections\s*=\s*77", File.ReadAllText(Etc("postgresql", "15", "postgresql.conf")));
        Assert.Equal("77", new PostgreSQLConfigViewModel("PostgreSQL", "15").ConfigModel.MaxConnections);
        postgres.ConfigModel.MaxConnections = "100";
        Assert.True(await postgres.ValidAndSaveConfFile());

        var mongo = new MongoDBConfigViewModel("MongoDB", "8.0");
        mongo.ConfigModel.Port = "27999";
        Assert.True(await mongo.ValidAndSaveConfFile());
        Assert.Contains("  port: 27999", File.ReadAllLines(Etc("mongodb", "8.0", "mongodb.conf")));
        mongo.ConfigModel.Port = "27017";
        Assert.True(await mongo.ValidAndSaveConfFile());
    }

    [AvaloniaFact]
    public async Task Memcached_row_opens_its_settings_and_a_save_restarts_the_running_server_with_them()
    {
        StartDatabase();
        var row = AppSettings.Instance.AllServices!.First(s => s.ServiceName == "memcached");
        var services = new ServiceViewModel();
        services.OpenSettingsPageCommand.Execute(row);
        var page = Assert.IsType<MemcachedConfigViewModel>(services.CurrentSubPage);
        Assert.True(services.IsSettingsPageVisible);
        string? Memory()
        {
            try { return File.ReadAllText($"/proc/{ServiceManager.GetProcessIdForService("Memcached")}/cmdline").Split('\0').SkipWhile(a => a != "-m").ElementAtOrDefault(1); }
            catch (IOException) { return null; }
        }
        try
        {
            page.ConfigModel.Port = FreePort().ToString();
            Assert.True(await page.ValidAndSaveConfFile());
            Assert.True((await ServiceManager.ManageServiceAsync("Memcached", "start", false)).Success);

            page.ConfigModel.Memory = "96";
            Assert.True(await page.ValidAndSaveConfFile());
            await Until(() => Memory() == "96");
        }
        finally
        {
            await ServiceManager.ManageServiceAsync("Memcached", "stop", false);
            var defaults = new MemcachedConfigViewModel("Memcached", "", isReset: true);
            Assert.True(await defaults.ValidAndSaveConfFile());
        }
    }
}
