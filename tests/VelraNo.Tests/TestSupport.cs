using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Threading;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using Xunit;

namespace VelraNo.Tests;

/// <summary>What several test classes share: a free loopback port, running a program, waiting for the UI, the app database, a MariaDB.</summary>
internal static class TestSupport
{
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Runs a program (with a temp HOME) to its end, 60 s at most: its exit code and its stdout + stderr.</summary>
    public static (int Code, string Output) Run(string file, params string[] args)
    {
        var psi = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) psi.ArgumentList.Add(a);
        psi.Environment["HOME"] = Directory.CreateTempSubdirectory("velrano-home").FullName;
        using var p = Process.Start(psi)!;
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEnd();
        if (!p.WaitForExit(60000)) p.Kill(true);
        return (p.ExitCode, output.Result + error);
    }

    /// <summary>Runs the UI jobs until the condition holds (25 ms a try), then asserts it.</summary>
    public static async Task Until(Func<bool> condition, int tries = 200)
    {
        for (var i = 0; i < tries && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(condition());
    }

    public static void StartDatabase()
    {
        if (!File.Exists(DatabaseHelper.DbPath)) Assert.True(((App)Application.Current!).StartAppDatabase());
    }

    /// <summary>
    /// MariaDB 10.11 (Debian's mariadbd) on a free port with an empty data folder, so that its first start initialises it
    /// (root/CHANGE_ME); runs the job with the port and the data folder, then stops it and removes the data.
    /// </summary>
    public static async Task WithMariaDb(Func<int, string, Task> job)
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
            await job(port, data);
        }
        finally
        {
            await ServiceManager.ManageServiceAsync(name, "stop", autoRefresh: false);
            // (no pid when the start failed: GetProcessById(-1) would stand for every process on Linux)
            if (pid is int started) try { using var left = Process.GetProcessById(started); left.Kill(); left.WaitForExit(); } catch (ArgumentException) { }
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }
}
