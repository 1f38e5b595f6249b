using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Models.Hardware;
using VelraNo.ReferenceMessages;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The shell pages through their view models: Dashboard (the Linux readers), Settings, Search, COS, Email.</summary>
[Collection("App")]
public class ShellPagesTests
{
    [AvaloniaFact]
    public async Task Dashboard_shows_this_machines_memory_disk_and_network()
    {
        StartDatabase();
        var vm = new DashboardViewModel();
        await Until(() => vm.EquipmentMonitor.MemoryUsageInfo.TotalMemory > 0 && vm.EquipmentMonitor.HardDiskInfo.TotalSize > 0
                          && !string.IsNullOrEmpty(vm.EquipmentMonitor.NetworkInfo.InterfaceName), 400);
        var memTotalKb = double.Parse(File.ReadLines("/proc/meminfo").First().Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
        Assert.Equal(memTotalKb / 1024 / 1024, vm.EquipmentMonitor.MemoryUsageInfo.TotalMemory, 3);
        var route = Run("ip", "route", "show", "default").Output;
        Assert.Contains("dev " + vm.EquipmentMonitor.NetworkInfo.InterfaceName, route);
        Assert.NotNull(vm.ServiceMonitor.MonitorModelList);
    }

    [AvaloniaFact]
    public async Task A_dashboard_card_starts_and_stops_its_service_and_shows_its_state()
    {
        StartDatabase();
        ServiceTests.WriteNginxConf();
        var row = AppSettings.Instance.AllServices.First(s => s.DisplayName == "Nginx");
        var (installed, enabled) = (row.IsInstalled, row.IsEnabled);
        (row.IsInstalled, row.IsEnabled) = (true, true);
        try
        {
            var cards = new ServiceMonitorCardViewModel();
            cards.InitData();
            await Until(() => cards.MonitorModelList?.Any(c => c.Name == "Nginx") == true);
            ServiceMonitorCardModel Card() => cards.MonitorModelList!.Single(c => c.Name == "Nginx");
            // the state follows the service manager's refreshes (each command starts one; they run unordered): refresh now and then
            var tries = 0;
            bool Shows(ServiceStatus status)
            {
                if (tries++ % 40 == 39) ServiceManager.RefreshAllServiceStatus();
                return ServiceManager.GetServiceStatus("Nginx") == status && Card().IsStarted == (status == ServiceStatus.Running);
            }
            cards.StartServiceCommand.Execute(Card());
            await Until(() => Shows(ServiceStatus.Running), 600);
            await Task.Delay(500);   // the start command's tail
            cards.StopServiceCommand.Execute(Card());
            await Until(() => Shows(ServiceStatus.Stopped), 600);
        }
        finally
        {
            await ServiceManager.ManageServiceAsync("Nginx", "stop", autoRefresh: false);
            (row.IsInstalled, row.IsEnabled) = (installed, enabled);
        }
    }

    [Fact]
    public async Task Linux_memory_is_in_GB_and_used_is_total_minus_available()
    {
        var meminfo = Path.Combine(Directory.CreateTempSubdirectory("velrano-meminfo").FullName, "meminfo");
        // cache and buffers larger than total - available: the old sum wrapped around
        File.WriteAllText(meminfo, "MemTotal:        8388608 kB\nMemFree:          524288 kB\nMemAvailable:    6291456 kB\n" +
                                   "Buffers:          1048576 kB\nCached:          2097152 kB\nSReclaimable:     524288 kB\n" +
                                   "SwapTotal:       2097152 kB\nSwapFree:        1048576 kB\n");
        var memory = await new LinuxMemoryInfoProvider { MemInfoPath = meminfo }.GetMemoryInfoAsync();
        Assert.Equal(8, memory.TotalMemory);
        Assert.Equal(2, memory.UsedMemory);
        Assert.Equal(6, memory.AvailableMemory);
        Assert.Equal(25, memory.MemoryPressure);
        Assert.Equal(0, memory.ApplicationMemory);
        Assert.Equal(1, memory.SwapUsed);
    }

    [Fact]
    public void Linux_disks_are_read_from_df_columns_without_pseudo_filesystems()
    {
        var disks = LinuxHardDiskProvider.ParseDf(
            "Filesystem     Type     1G-blocks  Used Available Use% Mounted on\n" +
            "/dev/sda1      ext4          251G   18G      221G   8% /\n" +
            "tmpfs          tmpfs           4G    0G        4G   0% /dev/shm\n" +
            "/dev/sdb1      xfs           100G   40G       60G  40% /srv\n");
        Assert.Equal(new[] { "/dev/sda1", "/dev/sdb1" }, disks.Select(d => d.Name));
        Assert.Equal(("ext4", 251d, 18d, 221d, 8d), (disks[0].FileSystem, disks[0].TotalSize, disks[0].UsedSize, disks[0].FreeSize, disks[0].UsagePercentage));
    }

    [AvaloniaFact]
    public void Settings_are_saved_in_global_configs_and_read_back_and_the_language_switch_applies()
    {
        StartDatabase();
        var vm = new SettingViewModel();
        vm.LoadData();
        var beta = vm.AllowBetaUpgrade;
        vm.AllowBetaUpgrade = !beta;
        vm.DevelopmentPath = "/srv/velrano-dev";
        var again = new SettingViewModel();
        again.LoadData();
        Assert.Equal(!beta, again.AllowBetaUpgrade);
        Assert.Equal("/srv/velrano-dev", again.DevelopmentPath);
        Assert.Equal(beta ? GlobalConfig.TurnOff : "1", DatabaseHelper.GetSettingValueByName(GlobalConfig.GlobalAllowBetaUpgrade));
        vm.AllowBetaUpgrade = beta;

        // no language applied: the label has no text; choosing English applies it and stores it
        var window = new Window { Content = new SettingView { DataContext = again } };
        window.Show();
        var dictionary = Application.Current!.Resources.MergedDictionaries.First(d => d.TryGetResource("Settings.Language", null, out _));
        Application.Current.Resources.MergedDictionaries.Remove(dictionary);
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Language");
        again.SelectedLanguage = null;
        again.SelectedLanguage = again.LanguageList.Single(l => l.VersionNumber == "en");
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Language");
        Assert.Equal("en", DatabaseHelper.GetSettingValueByName(GlobalConfig.CurrentLanguageKey));
        window.Close();

        // the chosen theme is applied again at the next start
        again.SelectedTheme = "dark";
        Application.Current.RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Light;
        Assert.True(((App)Application.Current).StartAppDatabase());
        Assert.Equal(Avalonia.Styling.ThemeVariant.Dark, Application.Current.RequestedThemeVariant);
        again.SelectedTheme = GlobalConfig.LightValue;
    }

    [AvaloniaFact]
    public void Cos_lists_its_buckets_and_Cos_Search_Email_act_on_their_service()
    {
        StartDatabase();
        var cos = new CosViewModel();
        var bucket = Path.Combine(cos.Config.DataPath, "velrano-test-bucket");
        Directory.CreateDirectory(bucket);
        Directory.CreateDirectory(Path.Combine(cos.Config.DataPath, ".minio.sys"));
        cos.RefreshCommand.Execute(null);
        Assert.Contains("velrano-test-bucket", cos.Buckets);
        Assert.DoesNotContain(".minio.sys", cos.Buckets);
        Directory.Delete(bucket);
        // each page acts on its row of the services
        Assert.Equal("MinIO", cos.Service!.DisplayName);
        Assert.Equal("Meilisearch", new SearchViewModel().Service!.DisplayName);
        Assert.Equal("Mailpit", new MailViewModel().Service!.DisplayName);
    }

    [AvaloniaFact]
    public void A_site_change_before_any_service_change_leaves_the_Email_COS_and_Search_pages_as_they_are()
    {
        StartDatabase();
        var pages = (new MailViewModel(), new CosViewModel(), new SearchViewModel());
        // as a site's save, pause/start or delete sends it; each page's service commands hear it
        WeakReferenceMessenger.Default.Send(new WebsiteChangedMessage { Sender = new WeakReference(this) });
        Dispatcher.UIThread.RunJobs();
        Assert.Null(pages.Item1.ServiceCommands.MonitorModelList);
        GC.KeepAlive(pages);
    }
}
