using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CommunityToolkit.Mvvm.ComponentModel;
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

public partial class NginxConfigViewModel : ViewModelBase, IEditConfigViewModel
{
    /// <summary>
    /// Assigned on both constructor branches, so it is never left unset.
    /// </summary>
    [ObservableProperty]
    private NginxConfigModel _configModel;

    [ObservableProperty]
    private string _serviceName = VelraNoService.Nginx;

    [ObservableProperty]
    private bool _isInstalled;

    /// <summary>
    /// The same key is used for the constructor load, for save, and for reset.
    /// </summary>
    private readonly string settingKey = Keys.NginxConfig;

    public NginxConfigViewModel()
    {
        IsInstalled = DatabaseHelper.IsServiceInstalled(VelraNoService.Nginx, Prohibited.None);

        // Try to get the config from the database first
        string? configJson = DatabaseHelper.GetSettingByKeyName(settingKey);
        // A missing or empty setting falls back to the model defaults.
        if (!string.IsNullOrEmpty(configJson))
        {
            ConfigModel = JsonSerializer.Deserialize<NginxConfigModel>(configJson)!;
        }
        else
        {
            // Otherwise fall back to the default config
            ConfigModel = new();
        }
    }

    public bool CanDelete => false;
    public bool CanAdd => false;
    public bool CanStart => true;
    public bool CanStop => true;
    /// <summary>
    /// Unlike Caddy, refresh is disabled for Nginx.
    /// </summary>
    public bool CanRefresh => false;
    public bool CanReset => true;
    public bool CanSave => true;

    public bool ValidAndSaveConfFile()
    {
        // Generate new config file
        ConfigFile confFile;
        confFile = ConfigTemplate.NginxTemplate.NginxConfTemplate(ConfigModel);
        string confPath = confFile.GetFullFilePath(true);
        // Waits for the edited copy to be written before nginx -t reads it.
        Task.Run(() => ConfFileWriter.SaveConfFile(confFile, true)).Wait();

        // Test the edited config file
        if (TestNginxConfig(confPath))
        {
            // The edit is promoted to the working copy only after nginx accepts it.
            ConfFileWriter.CopyEditToWorkCopy(confFile);
            // Save to db
            DatabaseHelper.UpsertSettingByKeyName(settingKey, JsonSerializer.Serialize(ConfigModel));

            // If Nginx is running, reload the service
            if (ServiceManager.GetServiceStatus(VelraNoService.Nginx) == ServiceStatus.Running)
            {
                // The reload result is ignored. The save still counts as applied if the reload
                // fails.
                ReloadNginx();
            }
            return true;
        }

        return false;
    }

    public bool TestNginxConfig(string configPath)
    {
        // Any exception while launching nginx makes the test fail rather than throw.
        try
        {
            // Create process start info
            ProcessStartInfo startInfo = new()
            {
                FileName = PathConvertor.GetFullPath([VelraNoPath.srvNginxBinaryPath]),  // Path to the Nginx executable
                Arguments = $"-t -p \"{Path.GetDirectoryName(configPath)}\" -c \"{configPath}\"",  // the edited copy, includes and pid beside it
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

            // Capture standard output
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();

            // Wait for the process to exit
            process.WaitForExit();

            // Log output
            DebugLog.Log("Output: " + output);
            DebugLog.Log("Error: " + error);
            DebugLog.Log($"Exit code: {process.ExitCode}");
            // nginx -t writes its report to stderr even on success, so this message also appears
            // for a valid config. For the same reason the success check looks at both streams.
            if (!String.IsNullOrEmpty(error))
            {
                _ = GlobalMessageService.ShowAsync(error ?? Prohibited.None);
            }

            // Check the exit code and output for success message
            return process.ExitCode == 0 && (output.Contains("successful") || error.Contains("successful"));
        }
        catch (Exception ex)
        {
            DebugLog.Log("Nginx config Test failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// This reloads the working file, not the edited copy, by signalling an already running master.
    /// The path is built by plain concatenation, so basePath must end with a separator. For
    /// example, "/opt/app/" plus "srv/nginx.conf" gives the prefix "/opt/app/srv".
    /// </summary>
    public static (bool success, string output, string error) ReloadNginx()
    {
        try
        {
            // Create process start info
            ProcessStartInfo startInfo = new()
            {
                FileName = PathConvertor.GetFullPath([VelraNoPath.srvNginxBinaryPath]),  // Path to the Nginx executable
                Arguments = $"-c \"{AppSettings.basePath}{VelraNoPath.srvNginxConfWorkerFile}\" -p \"{Path.GetDirectoryName(AppSettings.basePath + VelraNoPath.srvNginxConfWorkerFile)}\" -s reload",  // Nginx reload command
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

            // Capture standard output
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();

            // Wait for the process to exit
            process.WaitForExit();
            // A non-zero exit, such as no running master to signal, is reported as failure.
            return (process.ExitCode == 0, output, error);
        }
        catch (Exception ex)
        {
            return (false, string.Empty, "Failed to reload Nginx: " + ex.Message);
        }
    }

    public void InitPage()
    {

    }

    public void ConfigSaved()
    {
        if (ValidAndSaveConfFile())
        {
            _ = GlobalMessageService.ShowAsync("Config file successfully saved and applied.");
        }
    }

    /// <summary>
    /// Unlike Caddy, reset restores the last saved config rather than the defaults. JSON that
    /// deserializes to null also falls back to the defaults.
    /// </summary>
    public void ConfigReseted()
    {
        // Try to get the config from the database first
        string? configJson = DatabaseHelper.GetSettingByKeyName(settingKey);
        if (!string.IsNullOrEmpty(configJson))
        {
            ConfigModel = JsonSerializer.Deserialize<NginxConfigModel>(configJson) ?? new();
        }
        else
        {
            // Otherwise fall back to the default config
            ConfigModel = new();
        }

        _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("config_restored_to_last_saved"));
    }
}
