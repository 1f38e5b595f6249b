using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using Xunit;

namespace VelraNo.Tests;

/// <summary>The service manager on Linux: a real nginx (Debian's /usr/sbin/nginx) started, seen and stopped.</summary>
[Collection("App")]
public class ServiceTests
{
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static bool Answers(int port)
    {
        try { using var client = new TcpClient(); client.Connect(IPAddress.Loopback, port); return true; }
        catch (SocketException) { return false; }
    }

    // nginx.conf where the nginx entry of ServiceConfigData reads it, listening on a free port.
    private static int WriteNginxConf()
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
            for (var i = 0; i < 50 && !Answers(port); i++) await Task.Delay(100);
            var start = await ServiceManager.ManageServiceAsync("Nginx", "start", autoRefresh: false);
            Assert.False(start.Success);
            Assert.Contains(port.ToString(), start.ErrorMessage);
            Assert.Equal(ServiceStatus.Stopped, ServiceManager.GetServiceStatus("Nginx"));
        }
        finally
        {
            holder.Kill(true);
            holder.WaitForExit();
        }
    }
}
