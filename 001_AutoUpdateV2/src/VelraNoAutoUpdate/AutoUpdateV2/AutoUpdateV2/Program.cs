/*
 * Entry point that records the updater's command-line arguments in UpdateParameters and then
 * starts the Avalonia desktop app.
 */
using System;
using System.IO;
using Avalonia;
using AutoUpdate;
using Common.AutoUpdate.Helpers;

namespace ChangeNotification;

sealed class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Expects three arguments in this order: current version, update info file path and main
        // app name. With fewer it exits without showing a window.
        if (args.Length < 3) return;
        var crashDir = AppDomain.CurrentDomain.BaseDirectory + "/Crash";
        if (!Directory.Exists(crashDir)) Directory.CreateDirectory(crashDir);
        LogHelper.Info($"{args[0]}, {args[1]}, {args[2]}");
        UpdateParameters.CurrentVersion = args[0];
        UpdateParameters.UpdateInfoPath = args[1];
        UpdateParameters.MainAppName = args[2];
        // Taken from the working directory rather than from an argument, so the launcher must
        // start the updater in that folder.
        UpdateParameters.MainAppPath = Directory.GetCurrentDirectory();

        LogHelper.Info("path:");
        // 初始化Avalonia程序
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
