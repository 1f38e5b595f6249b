using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using VelraNo.Helpers;
using VelraNo.Utils;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(VelraNo.Tests.TestAppBuilder))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace VelraNo.Tests;

public class TestAppBuilder
{
    /// <summary>The run writes no file of the machine: the hosts file that site, certificate and DNS jobs update is a temp
    /// file for the whole run (a test that points it at a file of its own puts this one back).</summary>
    [ModuleInitializer]
    internal static void PointTheHostsFileAtATempFile()
    {
        var folder = Directory.CreateTempSubdirectory("velrano-hosts-").FullName;
        File.WriteAllText(Path.Combine(folder, "hosts"), "127.0.0.1 localhost\n");
        Environment.SetEnvironmentVariable("VELRANO_HOSTS_FILE", Path.Combine(folder, "hosts"));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        // drawn with Skia, as on the desktop (the Dashboard's chart draws through Skia)
        AppBuilder.Configure<DesktopApp>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>The real App, started as on the desktop: its start runs with a desktop lifetime.</summary>
    public class DesktopApp : App
    {
        public override void RegisterServices()
        {
            ApplicationLifetime ??= new ClassicDesktopStyleApplicationLifetime();
            base.RegisterServices();
        }

        /// <summary>The tests start on an initialised app, whose start opens the main window (WizardTests runs the first start).</summary>
        public override void OnFrameworkInitializationCompleted()
        {
            if (StartAppDatabase()) DatabaseHelper.MarkVelraNoInitialized();
            base.OnFrameworkInitializationCompleted();
        }
    }
}

/// <summary>The app's start: database, main window, menu, pages and global messages.</summary>
[Collection("App")]
public class StartTests
{
    private static long Count(string sql)
    {
        using var connection = DatabaseHelper.CreateConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    [AvaloniaFact]
    public void A_fresh_folder_gets_schema_and_seed_and_the_next_start_reuses_it()
    {
        SqliteConnection.ClearAllPools();
        if (File.Exists(DatabaseHelper.DbPath)) File.Delete(DatabaseHelper.DbPath);
        var app = (App)Application.Current!;

        Assert.True(app.StartAppDatabase());
        var services = Count("SELECT COUNT(*) FROM services");
        Assert.True(services > 100);
        Assert.True(Count("SELECT COUNT(*) FROM global_configs") > 10);
        Assert.True(Count("SELECT COUNT(*) FROM Templates") > 0);
        Assert.True(DatabaseHelper.IsVelraNoDataUpdated());

        Assert.True(app.StartAppDatabase());
        Assert.Equal(services, Count("SELECT COUNT(*) FROM services"));

        // the seed reads back as it was written: flags, sort number and pid in their own columns
        var php = DatabaseHelper.GetAllServices().Single(s => s.ServiceName == "php" && s.MajorVersion == "8.2");
        Assert.Equal(2080270, php.SortId);
        Assert.Equal("0", php.Pid);
        Assert.True(php.IsService);
        Assert.True(php.IsShowOnList);
        Assert.False(php.IsInstalled);
    }

    [AvaloniaFact]
    public void A_database_of_the_times_before_schema_versions_is_migrated_at_start_and_the_next_start_too()
    {
        SqliteConnection.ClearAllPools();
        if (File.Exists(DatabaseHelper.DbPath)) File.Delete(DatabaseHelper.DbPath);
        var app = (App)Application.Current!;
        Assert.True(app.StartAppDatabase());
        // initialised, schema version 0, with the Mailpit site that a legacy step moves to its port
        DatabaseHelper.MarkVelraNoInitialized();
        DatabaseHelper.ExecuteSql("DELETE FROM app_metadata WHERE Key = 'DatabaseSchemaVersion'");
        DatabaseHelper.ExecuteSql("INSERT INTO sites(name, domain, web_protocol, website_type, web_server_type, php_rewrite_rule, is_custom_port, ssl_mode, is_fully_custom_mode, is_cors_enabled, is_enabled, is_deletable, is_editable) VALUES ('Mailpit', 'mailpit.test', 0, 2, 0, 0, 0, 0, 0, 0, 1, 1, 1)");
        try
        {
            AppInitializer.InitializeApplication();
            Assert.Equal(8025, Count("SELECT bind_port FROM sites WHERE name = 'Mailpit'"));
            AppInitializer.InitializeApplication();

            // a start after a run that ended before its last step runs the steps again over the rows they added
            DatabaseHelper.ExecuteSql("DELETE FROM app_metadata WHERE Key = 'VelraNoDatabasePackVersion'");
            AppInitializer.InitializeApplication();
            Assert.Contains(DatabaseHelper.GetAllServices(), s => s.ServiceName == "MinIO" && s.MajorVersion == "2024.10.29");
        }
        finally
        {
            // the other tests go on with a fresh folder's database
            SqliteConnection.ClearAllPools();
            File.Delete(DatabaseHelper.DbPath);
            Assert.True(app.StartAppDatabase());
        }
    }

    [AvaloniaFact]
    public async Task The_window_opens_with_its_menu_shows_a_page_and_a_global_message()
    {
        var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
        var window = Assert.IsType<MainWindowView>(desktop.MainWindow);
        var vm = Assert.IsType<MainWindowViewModel>(window.DataContext);
        window.Show();

        var about = vm.MainMenus.Single(m => m.ViewModel is AboutViewModel);
        vm.SelectedMenu = about;
        Dispatcher.UIThread.RunJobs();
        Assert.True(about.IsActive);
        Assert.NotEmpty(window.GetVisualDescendants().OfType<AboutView>());

        await GlobalMessageService.ShowAsync("Hello from the test");
        Assert.Contains(vm.GlobalMessages, m => m.Text == "Hello from the test");
    }
}
