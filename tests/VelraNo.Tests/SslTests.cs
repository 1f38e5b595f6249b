using System.Diagnostics;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The SSL page through SslViewModel: a certificate made with New certificate is listed with its details; deleted, it is gone.</summary>
[Collection("App")]
public class SslTests
{
    [AvaloniaFact]
    public async Task A_created_certificate_is_listed_with_its_details_and_deleted_is_gone()
    {
        const string domain = "ssl-page.velrano.test";
        var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
        desktop.MainWindow!.Show();
        // the account stand-in's plan: signed in, unpaid (local certificates within the free quota)
        VelraNo.Models.SubscriptionModel.Instance.Plan = "free";
        var vm = new SslViewModel();

        var window = new Window { Content = new SslView { DataContext = vm } };
        window.Show();
        vm.CreateCertificate();
        Dispatcher.UIThread.RunJobs();
        Assert.NotNull(window.GetVisualDescendants().OfType<AddCertificateView>().FirstOrDefault());
        vm.AddCertificateVm.ConfigModel.CommonName = domain;
        vm.AddCertificateVm.ConfigModel.Domains = domain;
        Assert.True(vm.AddCertificateVm.ConfigModel.CanRequest);
        await vm.AddCertificateVm.RequestCommand.ExecuteAsync(null);
        Assert.False(vm.AddCertificateVm.IsShowAdd);

        var row = Assert.Single(vm.SslModelList, c => c.San == domain);
        Assert.Equal(domain, row.CommonName);
        Assert.Equal("ECDSA", row.AlgorithmType);
        Assert.True(row.ExpiresAt > DateTime.Now && row.IssuedAt <= DateTime.Now);
        Assert.True(row.CanDelete);
        Assert.True(File.Exists(row.CertFile) && File.Exists(row.CertKeyFile));
        using (var verify = Process.Start(new ProcessStartInfo("openssl", $"verify -CAfile \"{PkiHelper.CaCertFile}\" \"{row.CertFile}\"") { RedirectStandardOutput = true })!)
        {
            Assert.Contains(": OK", verify.StandardOutput.ReadToEnd());
        }

        // Delete asks first; confirm the dialog
        var delete = vm.DeleteCertificateCommand.ExecuteAsync(row);
        CommonDialog? dialog = null;
        await Until(() => (dialog = desktop.MainWindow.OwnedWindows.OfType<CommonDialog>().FirstOrDefault()) != null);
        dialog!.Close(true);
        await delete;

        Assert.DoesNotContain(vm.SslModelList, c => c.San == domain);
        Assert.DoesNotContain(DatabaseHelper.GetAllCertificates(), c => c.San == domain);
        Assert.False(Directory.Exists(Path.GetDirectoryName(row.CertFile)));
        window.Close();
    }
}
