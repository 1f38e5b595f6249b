using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using Avalonia.Headless.XUnit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.ServiceProcessManager;
using VelraNo.Stubs;
using Xunit;

namespace VelraNo.Tests;

/// <summary>Package install chain against the package stand-in: install, hash mismatch, a cut-off range resumed, uninstall.</summary>
[Collection("App")]
public class PackageTests
{
    // the PATH block that an install writes puts VelraNo's folders on the PATH of a shell that sources it
    [AvaloniaFact]
    public void The_PATH_block_puts_VelraNos_folders_on_the_PATH_of_a_shell_that_sources_it()
    {
        var savedHome = Environment.GetEnvironmentVariable("HOME");
        var home = Directory.CreateTempSubdirectory("velrano-home").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            Assert.True(SystemPathManager.UpdateSystemEnvironment(VelraNo.Models.PathPriorityMode.VelraNoFirst).success);
            var shell = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/bin/sh", ["-c", ". \"$HOME/VelraNo/VelraNo.PathPriority.plist\"; echo \"$PATH\""])
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
            var path = shell.StandardOutput.ReadToEnd().Trim();
            shell.WaitForExit();
            Assert.Contains(Path.Combine(home, "VelraNo", "bin") + ":", path);
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", savedHome);
        }
    }

    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "velrano-packages-" + Environment.ProcessId);
    private static readonly string Installed = Path.Combine(new ServiceConfigData().VelraNoPackagePath, "mailpit", "1");

    // mailpit 1 (the seed's row) unless named: a wrapper script under bin/, plus `size` random bytes (Cleanup removes the folder)
    private static byte[] WriteArchive(int size = 0, string file = "mailpit-1-1.27.10.tar.gz")
    {
        Directory.CreateDirectory(Folder);
        var data = RandomNumberGenerator.GetBytes(size);
        using (var gz = new GZipStream(File.Create(Path.Combine(Folder, file)), CompressionLevel.Fastest))
        using (var tar = new TarWriter(gz))
        {
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "bin/mailpit")
            {
                Mode = (UnixFileMode)0b111_101_101,
                DataStream = new MemoryStream("#!/bin/sh\nexec /bin/sleep 3600 \"$@\"\n"u8.ToArray()),
            });
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "share/data.bin") { DataStream = new MemoryStream(data) });
        }
        return data;
    }

    private static async Task<WebApplication> StartStandIn(Action<WebApplication>? before = null)
    {
        var url = new Uri(Environment.GetEnvironmentVariable("VELRANO_API_URL")!);
        var api = AccountApi.Build(new AccountApi.Options(url.Port, AppContext.BaseDirectory, "Ada", "ada@example.test", "1.0.0", Folder),
            $"http://127.0.0.1:{url.Port}");
        before?.Invoke(api);
        await api.StartAsync();
        Assert.True(await PackageCatalogService.RefreshAsync() > 0);
        return api;
    }

    private static bool IsInstalled() => DatabaseHelper.GetServiceVersionList("mailpit").Any(v => v.VersionNumber == "1");

    private static async Task Cleanup(WebApplication api)
    {
        await PackageUninstallService.UninstallAsync("mailpit");
        await api.StopAsync();
        Directory.Delete(Folder, true);
        Directory.Delete(PathHelper.VelraNoCachePath(), true);
    }

    private static Task<PackageInstallResult> Install() => PackageInstallService.InstallAsync("mailpit", "1", new Progress<PackageProgress>());

    [AvaloniaFact]
    public async Task Install_downloads_checks_extracts_and_marks_the_row_installed_and_uninstall_removes_it()
    {
        var data = WriteArchive(1000);
        var api = await StartStandIn();
        try
        {
            var result = await Install();

            Assert.True(result.Status == PackageInstallStatus.Ok, result.Detail);
            Assert.True(File.GetUnixFileMode(Path.Combine(Installed, "bin", "mailpit")).HasFlag(UnixFileMode.UserExecute));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Installed, "share", "data.bin")));
            Assert.True(IsInstalled());

            // the row's enable switch off, then on again: the row is stored enabled again (a temp HOME for the PATH profile)
            var home = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("velrano-home").FullName);
            Assert.Equal(PackageEnableStatus.Ok, (await PackageEnableService.DisableAsync("mailpit", "1")).Status);
            Assert.Equal(PackageEnableStatus.Ok, (await PackageEnableService.EnableAsync("mailpit", "1")).Status);
            Environment.SetEnvironmentVariable("HOME", home);
            Assert.True(DatabaseHelper.GetAllServices().Single(s => s.ServiceName == "mailpit" && s.MajorVersion == "1").IsEnabled);

            var uninstall = await PackageUninstallService.UninstallAsync("mailpit");
            Assert.Equal(PackageUninstallStatus.Ok, uninstall.Status);
            Assert.False(Directory.Exists(Installed));
            Assert.False(IsInstalled());
        }
        finally
        {
            await Cleanup(api);
        }
    }

    [AvaloniaFact]
    public async Task A_hash_mismatch_fails_and_leaves_nothing_installed()
    {
        WriteArchive(1000);
        var api = await StartStandIn();
        try
        {
            AppSettings.Instance.AllServices!.First(s => s.ServiceName == "mailpit" && s.MajorVersion == "1").DownloadHash = new string('0', 64);

            var result = await Install();

            Assert.Equal(PackageInstallStatus.Failed, result.Status);
            Assert.False(IsInstalled());
            Assert.False(Directory.Exists(Installed));
        }
        finally
        {
            await Cleanup(api);
        }
    }

    [AvaloniaFact]
    public async Task A_range_cut_off_fails_the_download_and_the_next_install_fetches_only_that_range()
    {
        var data = WriteArchive(5 * 1024 * 1024); // three 2 MB work units
        var ranges = new List<string>();
        bool cut = true;
        var api = await StartStandIn(app => app.Use(async (context, next) =>
        {
            string range = context.Request.Headers.Range.ToString();
            if (range.Length > 0) lock (ranges) ranges.Add(range);
            if (cut && range.StartsWith("bytes=2097152-"))
            {
                // the second unit: a part of it, then the connection drops (on every try: 1 + 3 retries)
                context.Response.StatusCode = 206;
                context.Response.ContentLength = 2097152;
                await context.Response.Body.WriteAsync(new byte[4096]);
                await context.Response.Body.FlushAsync();
                context.Abort();
                return;
            }
            await next();
        }));
        try
        {
            var first = await Install();
            Assert.Equal(PackageInstallStatus.Failed, first.Status);
            Assert.False(IsInstalled());
            Assert.Equal(4, ranges.Count(r => r == "bytes=2097152-4194303"));

            cut = false;
            ranges.Clear();
            var second = await Install();

            Assert.True(second.Status == PackageInstallStatus.Ok, second.Detail);
            Assert.Equal(["bytes=2097152-4194303"], ranges);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Installed, "share", "data.bin")));
            Assert.True(IsInstalled());
        }
        finally
        {
            await Cleanup(api);
        }
    }

    [AvaloniaFact]
    public async Task Version_switch_points_current_at_the_chosen_installed_version_and_refuses_one_not_installed()
    {
        WriteArchive(0, "mariadb-10.11-10.11.6.tar.gz");
        WriteArchive(0, "mariadb-11.4-11.4.5.tar.gz");
        WriteArchive(0, "java-8-8.0.0.tar.gz");
        var api = await StartStandIn();
        var packages = new ServiceConfigData().VelraNoPackagePath;
        try
        {
            foreach (var version in new[] { "10.11", "11.4" })
                Assert.Equal(PackageInstallStatus.Ok, (await PackageInstallService.InstallAsync("mariadb", version, new Progress<PackageProgress>())).Status);
            AppSettings.Instance.RefreshServiceList();

            foreach (var version in new[] { "10.11", "11.4" })
            {
                Assert.Equal(VersionSwitchStatus.Ok, (await VersionSwitchService.SwitchVersionAsync("mariadb", version)).Status);
                Assert.Equal(Path.Combine(packages, "mariadb", version), new DirectoryInfo(Path.Combine(packages, "mariadb", "current")).LinkTarget);
                Assert.True(File.Exists(Path.Combine(AppSettings.basePath, "etc", "mariadb", version, "my.ini")));
            }
            Assert.Equal(VersionSwitchStatus.NotInstalled, (await VersionSwitchService.SwitchVersionAsync("mariadb", "12.0")).Status);

            // a runtime's switch stores the default version that the Settings page shows for it (Java: the "java" rows)
            Assert.Equal(PackageInstallStatus.Ok, (await PackageInstallService.InstallAsync("java", "8", new Progress<PackageProgress>())).Status);
            AppSettings.Instance.RefreshServiceList();
            Assert.Equal(VersionSwitchStatus.Ok, (await VersionSwitchService.SwitchVersionAsync("java", "8")).Status);
            var settings = new VelraNo.ViewModels.SettingViewModel();
            settings.LoadData();
            Assert.Equal("8", settings.SelectedOpenJDKVersion?.VersionNumber);
        }
        finally
        {
            await PackageUninstallService.UninstallAsync("java", "8");
            await PackageUninstallService.UninstallAsync("mariadb", "10.11");
            await PackageUninstallService.UninstallAsync("mariadb", "11.4");
            await Cleanup(api);
        }
    }
}
