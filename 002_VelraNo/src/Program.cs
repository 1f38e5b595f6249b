/*
 * Chooses between two startup modes. When the process is not interactive and no "--desktop"
 * argument is given, it runs a generic host registered as a Windows service that hosts the
 * BackgroundWorker. Otherwise it starts the Avalonia desktop UI with the classic desktop lifetime.
 */
using System;
using Avalonia;
using Avalonia.LogicalTree;
using VelraNo.Helpers;
using VelraNo.Utils;
using Microsoft.Win32;
using System.Security.Principal;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.WindowsServices;

namespace VelraNo;

class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Passing --desktop forces the UI path even when Environment.UserInteractive is false.
        bool isService = !args.AsSpan().Contains("--desktop") && !Environment.UserInteractive;
        DebugLog.Log($"Is running as service: {isService}");
        if (isService)
        {
            CreateHostBuilder(args).Build().Run();
        }
        else
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
    }


    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<VelraNo.App>()
                    .UsePlatformDetect()
                    .WithInterFont()
                    .LogToTrace()
                    .UseSkia()
                    .With(new Avalonia.SkiaOptions() { UseOpacitySaveLayer = true });
    }

    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
                    .UseWindowsService(options =>
                    {
                        // This is the name the host reports to the Windows service control
                        // manager.
                        options.ServiceName = "VelraNo";
                    })
                    .ConfigureServices(services =>
                    {
                        services.AddHostedService<VelraNo.Helpers.BackgroundWorker>();
                    });
    }
}
