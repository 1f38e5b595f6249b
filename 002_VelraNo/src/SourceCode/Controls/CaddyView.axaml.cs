using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.ConfigHelper;
using VelraNo.ConfigTemplate;
using VelraNo.Helpers;
using VelraNo.ModelInterfaces;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Utils.Constants;
namespace VelraNo.ViewModels;

public partial class CaddyConfigViewModel : ViewModelBase, IEditConfigViewModel
{
    /// <summary>
    /// Set from the service registry in the constructor. The view can bind to it to tell whether
    /// Caddy is installed.
    /// </summary>
    [ObservableProperty]
    private bool _isInstalled;

    private readonly string settingKey = Keys.CaddyConfig;
    /// <summary>
    /// The path is resolved once, when the view model is built. It is shared by the config test and
    /// the reload.
    /// </summary>
    private readonly string
        proxyBinary = PathConvertor.GetFullPath([VelraNoPath.srvCaddyBinaryProxyPath]);

    [ObservableProperty]
    private string _serviceName = VelraNoService.Caddy;

    [ObservableProperty]
    private CaddyConfigModel _configModel = new();

    public CaddyConfigViewModel()
    {
        IsInstalled = DatabaseHelper.IsServiceInstalled(VelraNoService.Caddy, Prohibited.None);

        string? configJson = DatabaseHelper.GetSettingValueByName(settingKey);
        // With no stored setting, the default model from the field initializer is kept.
        if (!string.IsNullOrEmpty(configJson))
        {
            ConfigModel = JsonSerializer.Deserialize<CaddyConfigModel>(configJson)!;
        }
    }

    /// <summary>
    /// Caddy has a single config, so add and delete stay off while the other actions stay on.
    /// </summary>
    public bool CanDelete => false;
    public bool CanAdd => false;
    public bool CanStart => true;
    public bool CanStop => true;
    public bool CanRefresh => true;
    public bool CanReset => true;
    public bool CanSave => true;

    public bool ValidAndSaveConfFile()
    {
        // Generate new config file
        ConfigFile confFile;
        confFile = CaddyTemplate.CaddyConfTemplate(ConfigModel);
        string confPath = confFile.GetFullFilePath(true);  // the edited copy; CopyEditToWorkCopy applies it once valid
        // Blocks until the edited copy is on disk, so the test below never reads a half-written
        // file.
        Task.Run(() => ConfFileWriter.SaveConfFile(confFile, true)).Wait();

        // Test the edited config file
        if (TestCaddyConfig(confPath))
        {
            // The working copy is only replaced after the test passes. A rejected edit therefore
            // never reaches the running config or the database.
            ConfFileWriter.CopyEditToWorkCopy(confFile);
            // Save to db
            DatabaseHelper.UpsertSettingByKeyName(settingKey, JsonSerializer.Serialize(ConfigModel));

            // If Caddy is running, reload the service
            if (ServiceManager.GetServiceStatus(VelraNoService.Caddy) == ServiceStatus.Running)
            {
                // Output and error are not used here. A failed reload shows no message and still
                // returns true.
                var (success, output, error) = ReloadCaddy(confPath);
                if(success) {
                    _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("caddy_is_ready_with_new_config"));

                    // The weak sender reference stops listeners from keeping this view model
                    // alive.
                    WeakReferenceMessenger.Default.Send(new ServiceRefreshChangedMessage()
                    {
                        Sender = new System.WeakReference(this),
                        ServiceName = VelraNoService.Caddy
                    });
                }
            }
            // True means the config was saved, whether or not Caddy was running or reloaded.
            return true;
        }

        return false;
    }


    public bool TestCaddyConfig(string confFilePath)
    {
        // Any exception, such as a missing binary, counts as a failed test.
        try
        {
            // Create process start info
            ProcessStartInfo startInfo = new()
            {
                FileName = proxyBinary,  // Path to the caddy executable
                Arguments = VelraNoCrossPlatform.CaddyConfAdaptCommand + confFilePath + VelraNoCrossPlatform.CaddyConfValidCommand,  // The command to test config
                WorkingDirectory = AppSettings.basePath, // Set the working directory
                UseShellExecute = false,  // Don't use OS shell to start the process
                CreateNoWindow = true,    // Don't create a window for this process
                RedirectStandardOutput = true, // Redirect the standard output
                RedirectStandardError = true,  // Redirect the standard error
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8,
            };
            using var process = new Process
            {
                StartInfo = startInfo
            };

            // Start the process
            process.Start();

            // Capture standard output and error
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();

            // Wait for the process to exit
            process.WaitForExit();

            // Log output
            DebugLog.Log("Output: " + output);
            DebugLog.Log("Error: " + error);
            DebugLog.Log($"Exit code: {process.ExitCode}");
            if (!String.IsNullOrEmpty(error))
            {
                // Only stderr text containing "Error:" is shown to the user. Everything else is
                // only logged.
                if (error.Contains("Error:"))
                {
                    _ = GlobalMessageService.ShowAsync($"{error}");
                }
            }

            // Check the exit code
            return process.ExitCode == 0 && output.Contains(VelraNoCrossPlatform.CaddyNgxAdaptSuccess);
        }
        catch (Exception ex)
        {
            DebugLog.Log("Caddy config Test failed: " + ex.Message);
            return false;
        }
    }

    public (bool success, string output, string error) ReloadCaddy(string confFilePath)
    {
        try
        {
            // Every Caddy process is stopped first. The pause then blocks this thread for 3 s
            // before a new instance starts.
            ProcessManager.KillProcessesByName(VelraNoCrossPlatform.KillAllCaddy, false);
            Thread.Sleep(3000);
            // Create process start info
            ProcessStartInfo startInfo = new()
            {
                FileName = proxyBinary,  // Path to the caddy executable
                Arguments = VelraNoCrossPlatform.CaddyConfRunCommand + confFilePath,  // The command to reload config
                WorkingDirectory = AppSettings.basePath, // Set the working directory
                UseShellExecute = false,  // Don't use OS shell to start the process
                CreateNoWindow = true,    // Don't create a window for this process
                RedirectStandardOutput = true, // Redirect the standard output
                RedirectStandardError = true,  // Redirect the standard error
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8,
            };

            // Start the process
            using var process = new Process
            {
                StartInfo = startInfo
            };

            process.Start();
            // Wait for the process to exit
            process.WaitForExit();

            // The streams are redirected but never read, so only the exit code carries meaning.
            return (process.ExitCode == 0, Prohibited.None, Prohibited.None);
        }
        catch (Exception ex)
        {
            return (false, string.Empty, "Failed to reload Caddy: " + ex.Message);
        }
    }

    public void InitPage()
    {

    }

    /// <summary>
    /// This only resets the model in memory. Nothing is written until the next save.
    /// </summary>
    public void ConfigReseted()
    {
        // Restore default config
        ConfigModel = new CaddyConfigModel();
    }

    public void ConfigSaved()
    {
        if (ValidAndSaveConfFile())
        {
            _ = GlobalMessageService.ShowAsync("Config file successfully saved and applied.");
        }
    }
}
