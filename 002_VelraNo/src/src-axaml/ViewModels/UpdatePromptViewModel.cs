/*
 * Runs an update once the user confirms the prompt. Install closes the window and awaits
 * QuitManager, then takes one of two paths. In the self-update path it copies the new file into
 * the data directory, relaunches the app and may restart the launchd service. Otherwise it hands
 * InstallerPath to the process executor as a shell command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media.Imaging;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Microsoft.Win32;
using VelraNo.Core.ViewModels;
using VelraNo.Core.Models;
using VelraNo.Core.FFI.Managers;
using VelraNo.Core.FFI.Managers.Runtime;
using VelraNo.Core.FFI.Native;
using VelraNo.Core.Utilities;
using VelraNo.EventBus;
using VelraNo.Core.EventBus;
using VelraNo.Core.Abstractions.Services;
using VelraNo.Core.Messaging;
using VelraNo.Core.Abstractions.Helpers;
using VelraNo.Core.Abstractions.Logging;
using Avalonia.Threading;

namespace VelraNo.ViewModels;

public partial class UpdatePromptViewModel : ViewModelBase
{
    [ObservableProperty] private string _installerPath;
    [ObservableProperty] private bool _hasInstallerPath;

    [RelayCommand]
    public async Task Install()
    {
        // HasInstallerPath is a separate flag and is not computed from InstallerPath here, so both
        // must be set together.
        if (!HasInstallerPath)
            return;

        // Close the VelraNo window if opened
        _windowManager.Destroy();

        // Awaited before either branch, so the replacement process or installer starts only after
        // Handle completes.
        QuitManager quitManager = new QuitManager();
        await quitManager.Handle(true, false, true);

        if (IsKeepUpdaterSelfUpdate)
        {
            // Runs in the background without being awaited, so Install returns at the return below
            // while the copy, relaunch and restart still run.
            _ = Task.Run(() =>
            {
                _loggerService.Info("IsKeepUpdaterSelfUpdate");
                
                // The final true overwrites an existing updater file; the one-second wait follows
                // the copy and precedes the relaunch.
                File.Copy(InstallerPath, Path.Combine(Utilities.GetDataDirectory(), "updates", "updater"), true);
                Task.Delay(1000).Wait();

                var processStartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = $"{Utilities.GetMainExecutableDirectory()}/VelraNoApp",
                };

                // The first command-line element is the running program's path, so Skip(1) passes
                // only the real arguments to the new VelraNoApp process.
                foreach (var arg in System.Environment.GetCommandLineArgs().Skip(1))
                {
                    processStartInfo.ArgumentList.Add(arg);
                }

                System.Diagnostics.Process.Start(processStartInfo);

                // Defaults to true when the settings have no "systemSettings" entry; when that
                // entry exists, its "alwaysRestartService" value decides.
                bool AlwaysRestartService = true;
                {
                    var velranoSetting = SystemInfoHelper.GetVelraNoSetting();
                    if (velranoSetting.ContainsKey("systemSettings"))
                    {
                        var systemSettings =
                            ((System.Text.Json.JsonElement)velranoSetting["systemSettings"])
                            .Deserialize<Dictionary<string, object>>();

                        AlwaysRestartService =
                            Convert.ToBoolean(systemSettings["alwaysRestartService"]);
                    }
                }

                if (AlwaysRestartService)
                {
                    // With kickstart, -k kills the running instance of the named launchd service
                    // before starting it again, and -p prints the new process ID.
                    ProcessExecutor.RunShellSync($"{Utilities.GetLaunchctlBinaryPath()} kickstart -kp system/homebrew.mxcl.velrano");
                }
            });

            return;
        }
        
        // Start the installer
        var processInfo = new System.Diagnostics.ProcessStartInfo
        {
            FileName = $"{Utilities.GetProcessExecutorPath()}",
            Arguments = $"shell '{InstallerPath.Replace("'", "'\\''")}'",
            UseShellExecute = false,
            CreateNoWindow = true
        };

        System.Diagnostics.Process.Start(processInfo);
    }
}
