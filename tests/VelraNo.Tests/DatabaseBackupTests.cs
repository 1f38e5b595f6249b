using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.ViewModels;
using Xunit;

namespace VelraNo.Tests;

/// <summary>Databases page and Backup page against a MariaDB 10.11 (Debian's mariadbd) started on a free port.</summary>
[Collection("App")]
public class DatabaseBackupTests
{
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // starts MariaDB 10.11 on a free port (first start initialises it, root/CHANGE_ME), runs the job, stops it
    private static async Task WithMariaDb(Func<Task> job)
    {
        const string name = "MariaDB 10.11";
        var port = FreePort();
        await ConfHelper.GenerateConfForService("mariadb", "10.11");
        var myIni = Path.Combine(AppSettings.basePath, "etc", "mariadb", "10.11", "my.ini");
        File.WriteAllText(myIni, File.ReadAllText(myIni).Replace("[mysqld]", $"[mysqld]\nport = {port}"));
        var data = Path.Combine(AppSettings.basePath, "data", "mariadb", "10.11");
        if (Directory.Exists(data)) Directory.Delete(data, true);
        int? pid = null;
        try
        {
            var start = await ServiceManager.ManageServiceAsync(name, "start", autoRefresh: false);
            Assert.True(start.Success, start.ErrorMessage);
            pid = ServiceManager.GetProcessIdForService(name);
            await job();
        }
        finally
        {
            await ServiceManager.ManageServiceAsync(name, "stop", autoRefresh: false);
            try { using var left = Process.GetProcessById(pid ?? -1); left.Kill(); left.WaitForExit(); } catch (ArgumentException) { }
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }

    [AvaloniaFact]
    public async Task Databases_page_creates_lists_and_drops_a_database_on_running_MariaDB()
    {
        if (!File.Exists("/usr/sbin/mariadbd")) return;
        await WithMariaDb(async () =>
        {
            var vm = new DatabaseViewModel();
            for (var i = 0; i < 50 && !vm.Databases.Contains("mysql"); i++) { await Task.Delay(200); vm.Refresh(); }
            Assert.Equal("MariaDB 10.11", vm.SelectedServer!.DisplayName);
            Assert.Equal("MariaDB", vm.ServiceName, ignoreCase: true);
            Assert.Contains("mysql", vm.Databases);

            vm.NewDatabaseName = "velrano_test_db";
            vm.CreateDatabaseCommand.Execute(null);
            Assert.Contains("velrano_test_db", vm.Databases);

            vm.SelectedDatabase = "velrano_test_db";
            vm.DropDatabaseCommand.Execute(null);
            Assert.DoesNotContain("velrano_test_db", vm.Databases);
        });
    }
}
