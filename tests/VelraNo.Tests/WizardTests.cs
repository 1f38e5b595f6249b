using System.Formats.Tar;
using System.IO.Compression;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Microsoft.Data.Sqlite;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.Stubs;
using VelraNo.ViewModels.Wizard;
using VelraNo.ViewModels.Wizard.Steps;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The first start: the setup wizard on a fresh folder, through its view model, against the package stand-in.</summary>
[Collection("App")]
public class WizardTests
{
    [AvaloniaFact]
    public async Task A_fresh_folder_runs_the_steps_reports_a_failed_download_and_finishing_opens_the_main_window()
    {
        // the catalogue has Adminer only: Bun (also selected) has no download
        var folder = Directory.CreateTempSubdirectory("velrano-wizard").FullName;
        using (var gz = new GZipStream(File.Create(Path.Combine(folder, "adminer-latest-5.4.1.tar.gz")), CompressionLevel.Fastest))
        using (var tar = new TarWriter(gz))
        {
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "adminer.php") { DataStream = new MemoryStream("<?php echo 1;"u8.ToArray()) });
        }
        var url = new Uri(Environment.GetEnvironmentVariable("VELRANO_API_URL")!);
        var api = AccountApi.Build(new AccountApi.Options(url.Port, AppContext.BaseDirectory, "Ada", "ada@example.test", "1.0.0", folder),
            $"http://127.0.0.1:{url.Port}");
        await api.StartAsync();

        var app = (App)Application.Current!;
        var desktop = (IClassicDesktopStyleApplicationLifetime)app.ApplicationLifetime!;
        var oldMain = desktop.MainWindow;
        try
        {
            SqliteConnection.ClearAllPools();
            File.Delete(DatabaseHelper.DbPath);
            Assert.True(app.StartAppDatabase());
            Assert.False(DatabaseHelper.IsVelraNoInitialized());
            AppSettings.Instance.RefreshServiceList();

            var wizard = app.StartWizard(desktop);
            var vm = Assert.IsType<InitializationWizardViewModel>(wizard.DataContext);
            wizard.Show();
            var welcome = Assert.IsType<WelcomeStepViewModel>(vm.CurrentStep);
            await Until(() => vm.WizardState.CachedPackageData != null);

            welcome.StartCommand.Execute(null);
            await Until(() => vm.CurrentStep is PackageSelectionStepViewModel && !vm.IsNavigating);
            var selection = (PackageSelectionStepViewModel)vm.CurrentStep!;
            foreach (var p in selection.Packages) p.IsSelected = p.Name is "adminer" or "bun";

            selection.StartInstallationCommand.Execute(null);
            await Until(() => vm.CurrentStep is InstallationStepViewModel { IsInstalling: false } s && (s.HasError || s.IsCompleted), 800);
            var install = (InstallationStepViewModel)vm.CurrentStep!;
            Assert.True(install.HasError);
            Assert.NotEmpty(install.ErrorMessage);
            await Until(() => install.Progress.InstallTasks.All(t => t.Status is Models.Wizard.PackageTaskStatus.Completed or Models.Wizard.PackageTaskStatus.Failed));
            Assert.Equal(Models.Wizard.PackageTaskStatus.Failed, install.Progress.InstallTasks.Single(t => t.Package.Name == "bun").Status);
            Assert.Equal(Models.Wizard.PackageTaskStatus.Completed, install.Progress.InstallTasks.Single(t => t.Package.Name == "adminer").Status);
            Assert.False(install.NextCommand.CanExecute(null));

            // back, leave the failing package out, install again, then on to the end
            install.PreviousCommand.Execute(null);
            await Until(() => vm.CurrentStep == selection && !vm.IsNavigating);
            selection.Packages.Single(p => p.Name == "bun").IsSelected = false;
            selection.StartInstallationCommand.Execute(null);
            await Until(() => install is { IsInstalling: false, IsCompleted: true } && !vm.IsNavigating, 800);
            Assert.False(install.HasError);
            Assert.Contains(DatabaseHelper.GetServiceVersionList("adminer"), v => v.VersionNumber == "latest");

            install.NextCommand.Execute(null);
            await Until(() => vm.CurrentStep is ServiceInitializationStepViewModel { IsInitializing: false } && !vm.IsNavigating, 800);
            var services = (ServiceInitializationStepViewModel)vm.CurrentStep!;
            Assert.True(services.IsCompleted, services.ErrorMessage);
            Assert.True(DatabaseHelper.IsWebsiteExistBySingleDomain("velrano.test"));

            services.NextCommand.Execute(null);
            await Until(() => vm.CurrentStep is CompletionStepViewModel && !vm.IsNavigating);
            await ((CompletionStepViewModel)vm.CurrentStep!).FinishCommand.ExecuteAsync(null);
            await Until(() => desktop.MainWindow != wizard && !wizard.IsVisible);

            Assert.True(DatabaseHelper.IsVelraNoInitialized());
            Assert.IsType<MainWindowView>(desktop.MainWindow);
        }
        finally
        {
            await PackageUninstallService.UninstallAsync("adminer");
            await api.StopAsync();
            Directory.Delete(folder, true);
            if (desktop.MainWindow != oldMain)
            {
                desktop.MainWindow!.Hide();
                desktop.MainWindow = ServiceLocator.MainWindowView = (MainWindowView)oldMain!;
            }
        }
    }
}
