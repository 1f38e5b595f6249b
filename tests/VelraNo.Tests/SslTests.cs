using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Avalonia;
using Avalonia.Platform.Storage;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The SSL page through SslViewModel: a certificate made with New certificate is listed with its details, exported, re-issued
/// and deleted; certificate health re-issues a site's deleted key; an expired certificate reads as such.</summary>
[Collection("App")]
public class SslTests
{
    [AvaloniaFact]
    public async Task A_created_certificate_is_listed_exported_reissued_and_deleted()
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
        // a wildcard first domain is refused by the form
        vm.AddCertificateVm.ConfigModel.Domains = "*." + domain;
        Assert.False(vm.AddCertificateVm.ConfigModel.CanRequest);
        Assert.NotEmpty(vm.AddCertificateVm.ConfigModel.DomainValidationError);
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

        // Export: the zip (in the folder picked) holds the CA, the certificate and its key
        var folder = Directory.CreateTempSubdirectory("velrano-export").FullName;
        var main = desktop.MainWindow;
        FolderPick.Folder = folder;
        desktop.MainWindow = new Window();
        typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(desktop.MainWindow, DispatchProxy.Create<IStorageProvider, FolderPick>());
        await vm.ExportCertificateCommand.ExecuteAsync(row);
        desktop.MainWindow = main;
        using (var zip = ZipFile.OpenRead(Path.Combine(folder, domain + ".zip")))
        {
            Assert.Equal(new[] { HelperClass.Server_Ca_Cert, Path.GetFileName(row.CertFile), Path.GetFileName(row.CertKeyFile) }, zip.Entries.Select(e => e.Name));
            using var key = new StreamReader(zip.GetEntry(Path.GetFileName(row.CertKeyFile))!.Open());
            Assert.Equal(File.ReadAllText(row.CertKeyFile), key.ReadToEnd());
        }
        Directory.Delete(folder, true);

        // Re-issue (confirmed): new files and the row's serial and dates follow them
        var serial = row.SerialNumber;
        var reissue = vm.UpdateCertificateCommand.ExecuteAsync(row);
        await Confirm(desktop);
        await reissue;
        var renewed = Assert.Single(vm.SslModelList, c => c.San == domain);
        Assert.NotEqual(serial, renewed.SerialNumber);
        Assert.Equal(new PkiHelper(string.Empty).GetCertificateInfo(renewed.CertFile)!.SerialNumber, renewed.SerialNumber);
        Assert.Equal("secp384r1", renewed.KeyLength);

        // Delete asks first; confirm the dialog
        var delete = vm.DeleteCertificateCommand.ExecuteAsync(renewed);
        await Confirm(desktop);
        await delete;

        Assert.DoesNotContain(vm.SslModelList, c => c.San == domain);
        Assert.DoesNotContain(DatabaseHelper.GetAllCertificates(), c => c.San == domain);
        Assert.False(Directory.Exists(Path.GetDirectoryName(row.CertFile)));
        window.Close();
    }

    private static async Task Confirm(IClassicDesktopStyleApplicationLifetime desktop)
    {
        CommonDialog? dialog = null;
        await Until(() => (dialog = desktop.MainWindow!.OwnedWindows.OfType<CommonDialog>().FirstOrDefault()) != null);
        dialog!.Close(true);
    }

    /// <summary>The user's choice in the folder dialog: a storage provider whose folder picker answers <see cref="Folder"/>.</summary>
    public class FolderPick : DispatchProxy
    {
        public static string Folder = string.Empty;

        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_CanPickFolder" => true,
            "OpenFolderPickerAsync" => Task.FromResult<IReadOnlyList<IStorageFolder>>([Create<IStorageFolder, FolderPick>()]),
            "get_Path" => new Uri(Folder + "/"),
            _ => null,
        };
    }

    [AvaloniaFact]
    public async Task Health_check_reissues_a_sites_deleted_key()
    {
        StartDatabase();
        var temp = Directory.CreateTempSubdirectory("velrano-heal-").FullName;
        var hosts = Path.Combine(temp, "hosts");
        File.WriteAllText(hosts, "127.0.0.1 localhost\n");
        var runHosts = Environment.GetEnvironmentVariable("VELRANO_HOSTS_FILE");
        Environment.SetEnvironmentVariable("VELRANO_HOSTS_FILE", hosts);
        try
        {
            await HostManager.CreateWebsiteAsync(new CreateWebsiteRequest { Name = "heal", Domains = ["heal.velrano.test"], Type = WebsiteType.Static, Server = "nginx", RootPath = temp, Scheme = HostProtocolType.Https, SslMode = SSLMode.VelraNo_CA });
            var site = Assert.Single(DatabaseHelper.GetAllWebsites(), w => w.Name == "heal");
            File.Delete(site.SslKeyPath);

            Assert.True(await CertificateHealthService.HealAsync(verbose: true));

            var healed = Assert.Single(DatabaseHelper.GetAllWebsites(), w => w.Name == "heal");
            Assert.NotEqual(site.SslId, healed.SslId);
            using var pair = X509Certificate2.CreateFromPemFile(healed.SslCertPath, healed.SslKeyPath); // throws unless the key is the certificate's
            Assert.Contains(": OK", Run("openssl", "verify", "-CAfile", PkiHelper.CaCertFile, healed.SslCertPath).Output);
            var row = DatabaseHelper.GetCertificateById(long.Parse(healed.SslId))!;
            Assert.Equal(new PkiHelper(string.Empty).GetCertificateInfo(healed.SslCertPath)!.SerialNumber, row.SerialNumber);
            Assert.Equal(healed.Id.ToString(), row.HostIDs);
            Assert.Null(DatabaseHelper.GetCertificateById(long.Parse(site.SslId)));
        }
        finally
        {
            await HostManager.DeleteWebsiteByNameAsync("heal");
            await ServiceManager.ManageServiceAsync("nginx", "stop", autoRefresh: false);
            Environment.SetEnvironmentVariable("VELRANO_HOSTS_FILE", runHosts);
            Directory.Delete(temp, true);
        }
    }

    [AvaloniaFact]
    public void An_expired_certificate_reads_as_expired()
    {
        using var key = ECDsa.Create();
        var request = new CertificateRequest("CN=old.velrano.test", key, HashAlgorithmName.SHA256);
        using var old = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-30), DateTimeOffset.UtcNow.AddDays(-1));
        var file = Path.GetTempFileName();
        File.WriteAllText(file, old.ExportCertificatePem());

        var details = new PkiHelper(string.Empty).GetCertificateInfo(file)!;
        File.Delete(file);
        Assert.Equal(VelraNo.Utils.CertificationStatus.Expired, details.CertStatus);
        Assert.True(details.ExpiresAt < DateTime.Now);
    }

    /// <summary>The bridge's re-issue of one certificate (by serial) renews that one only, with its own key.</summary>
    [AvaloniaFact]
    public async Task Bridge_reissue_of_one_certificate_renews_it_alone()
    {
        StartDatabase();
        var one = await BridgeCertService.IssueAsync("reissue-one.velrano.test", ["reissue-one.velrano.test"], "ECDSA", "ECC384", null);
        var other = await BridgeCertService.IssueAsync("reissue-other.velrano.test", ["reissue-other.velrano.test"], "ECDSA", "ECC384", null);
        var rows = DatabaseHelper.GetAllCertificates().Where(c => c.SerialNumber == one.Serial || c.SerialNumber == other.Serial).ToList();
        try
        {
            var renewed = Assert.Single((await BridgeCertService.ReissueAsync("single", one.Serial, force: true)).Reissued!);
            var pki = new PkiHelper(AppSettings.basePath);
            var file = pki.GetCertificateInfo(rows.Single(c => c.SerialNumber == one.Serial).CertFile)!;
            Assert.Equal((renewed, "ECDSA", "secp384r1"), (file.SerialNumber, file.AlgorithmType, file.KeyLength));
            Assert.Equal(other.Serial, pki.GetCertificateInfo(rows.Single(c => c.SerialNumber == other.Serial).CertFile)!.SerialNumber);
            // the store knows the new serial and its dates
            var stored = DatabaseHelper.GetCertificateById(rows.Single(c => c.SerialNumber == one.Serial).Id)!;
            Assert.Equal((renewed, file.ExpiresAt), (stored.SerialNumber, stored.ExpiresAt));
        }
        finally
        {
            foreach (var row in rows) await BridgeCertService.DeleteBySerialAsync(DatabaseHelper.GetCertificateById(row.Id)!.SerialNumber);
        }
    }
}
