using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using MySqlConnector;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.ViewModels.BackupItems;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The service manager on Linux: a real nginx (Debian's /usr/sbin/nginx) started, seen and stopped.</summary>
[Collection("App")]
public class ServiceTests
{
    private static bool Answers(int port)
    {
        try { using var client = new TcpClient(); client.Connect(IPAddress.Loopback, port); return true; }
        catch (SocketException) { return false; }
    }

    // nginx.conf where the nginx entry of ServiceConfigData reads it, listening on a free port.
    internal static int WriteNginxConf()
    {
        var port = FreePort();
        var dir = Path.Combine(AppSettings.basePath, "etc", "nginx");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "nginx.conf"), $$"""
            worker_processes 1;
            pid {{dir}}/nginx.pid;
            error_log {{dir}}/error.log;
            events { worker_connections 64; }
            http { access_log off; server { listen 127.0.0.1:{{port}}; return 200 "ok"; } }
            """);
        return port;
    }

    [AvaloniaFact]
    public async Task Nginx_starts_runs_and_stops_through_the_service_manager()
    {
        // no nginx that an earlier test left running (a start would find it running on its old config)
        await ServiceManager.ManageServiceAsync("Nginx", "fka", autoRefresh: false);
        var port = WriteNginxConf();
        try
        {
            var start = await ServiceManager.ManageServiceAsync("Nginx", "start", autoRefresh: false);
            Assert.True(start.Success, start.ErrorMessage);
            Assert.Equal(ServiceStatus.Running, ServiceManager.GetServiceStatus("Nginx"));
            Assert.NotNull(ServiceManager.GetProcessIdForService("Nginx"));
            Assert.True(Answers(port));

            var stop = await ServiceManager.ManageServiceAsync("Nginx", "stop", autoRefresh: false);
            Assert.True(stop.Success, stop.ErrorMessage);
            Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus("Nginx"));
            Assert.False(Answers(port));
        }
        finally
        {
            await ServiceManager.ManageServiceAsync("Nginx", "fka", autoRefresh: false);
        }
    }

    // a server that goes on writing to its output after the start returned keeps running: its writes keep succeeding
    [AvaloniaFact]
    public async Task A_started_server_that_keeps_writing_its_output_runs_on()
    {
        var dir = Directory.CreateTempSubdirectory("velrano-talker").FullName;
        var manager = new ServiceProcessManager.ServiceProcessManager(
            [new ServiceConfig { Name = "Talker", ExecutablePath = "/bin/sh", Arguments = "-c \"sleep 2; while echo tick; do sleep 0.1; done\"", WorkingDirectory = dir }],
            dir, dir, []);
        var start = await manager.StartServiceAsync("Talker");
        Assert.True(start.Success, start.ErrorMessage);
        using var server = Process.GetProcessById(int.Parse(start.Pid!));
        try
        {
            await Task.Delay(3000);
            Assert.False(server.HasExited);
        }
        finally
        {
            server.Kill();
        }
    }

    // the default-site data fix restarts a running Redis on the corrected config (it stopped it)
    [AvaloniaFact]
    public async Task The_default_site_data_fix_restarts_a_running_Redis()
    {
        StartDatabase();
        await ConfHelper.GenerateConfForService("redis", null);
        var conf = Path.Combine(AppSettings.basePath, "etc", "redis", "redis.conf");
        var port = FreePort();
        File.WriteAllText(conf, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(conf), @"(?m)^port .*$", $"port {port}"));
        try
        {
            var start = await ServiceManager.ManageServiceAsync("Redis", "start", autoRefresh: false);
            Assert.True(start.Success, start.ErrorMessage);
            var before = ServiceManager.GetProcessIdForService("Redis");
            await VelraNo.Helpers.UpdatePackHelper.FixDataForDefaultSites();
            Assert.Equal(ServiceStatus.Running, ServiceManager.GetServiceStatus("Redis"));
            Assert.NotEqual(before, ServiceManager.GetProcessIdForService("Redis"));
            Assert.True(Answers(port));
        }
        finally
        {
            await ServiceManager.ManageServiceAsync("Redis", "stop", autoRefresh: false);
        }
    }

    [AvaloniaFact]
    public void A_stopped_service_has_status_stopped_and_no_pid()
    {
        Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus("Redis"));
        Assert.Null(ServiceManager.GetProcessIdForService("Redis"));
    }

    [AvaloniaFact]
    public async Task A_port_taken_by_another_program_fails_the_start_with_the_port()
    {
        WriteNginxConf();
        var port = ServiceManager.GetDefaultPort("Nginx")!.Value;
        using var holder = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1")
        {
            RedirectStandardOutput = true, RedirectStandardError = true,
        })!;
        try
        {
            for (var i = 0; i < 300 && !Answers(port); i++) await Task.Delay(100);
            Assert.True(Answers(port));
            var start = await ServiceManager.ManageServiceAsync("Nginx", "start", autoRefresh: false);
            Assert.False(start.Success);
            Assert.Contains(port.ToString(), start.ErrorMessage);
            Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus("Nginx"));
        }
        finally
        {
            holder.Kill(true);
            holder.WaitForExit();
            await ServiceManager.ManageServiceAsync("Nginx", "fka", autoRefresh: false);
        }
    }

    // A postgres of another program that has exited but is not yet reaped (a zombie, as a finished backend of any
    // PostgreSQL on the machine): no PostgreSQL row counts as running for it, and the backup finds no running server.
    [AvaloniaFact]
    public async Task An_exited_postgres_of_another_program_runs_no_PostgreSQL_row()
    {
        if (!File.Exists("/usr/lib/postgresql/15/bin/postgres")) return;
        using var parent = Process.Start("sh", ["-c", "/usr/lib/postgresql/15/bin/postgres --version >/dev/null & exec sleep 30"]);
        try
        {
            await Task.Delay(1000);
            Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus("PostgreSQL 11"));
            Assert.Null(PostgreSqlBackupHelper.GetRunningDb());
        }
        finally
        {
            parent.Kill();
            parent.WaitForExit();
        }
    }

    // MariaDB 10.11 (Debian's mariadbd) on a free port: the first start initialises the data dir
    // (MariaDbLifecycleHandler: mariadb-install-db, root's password), then the server answers and stops.
    [AvaloniaFact]
    public async Task MariaDb_first_start_initialises_it_runs_answers_and_stops()
    {
        if (!File.Exists("/usr/sbin/mariadbd")) return;
        const string name = "MariaDB 10.11";
        await WithMariaDb(async (port, data) =>
        {
            Assert.Equal(ServiceStatus.Running, ServiceManager.GetServiceStatus(name));
            Assert.True(File.Exists(Path.Combine(data, "ibdata1")));

            await using var db = new MySqlConnection($"Server=127.0.0.1;Port={port};User ID=root;Password=CHANGE_ME");
            for (var i = 0; db.State != System.Data.ConnectionState.Open; i++)
            {
                try { await db.OpenAsync(); }
                catch (MySqlException) when (i < 50) { await Task.Delay(200); }
            }
            Assert.Equal(1, Convert.ToInt32(await new MySqlCommand("SELECT 1", db).ExecuteScalarAsync()));
            await db.CloseAsync();

            var stop = await ServiceManager.ManageServiceAsync(name, "stop", autoRefresh: false);
            Assert.True(stop.Success, stop.ErrorMessage);
            Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus(name));
            Assert.False(Answers(port));
        });
    }
}
