/*
 * Backs the Apache settings page by loading an ApacheConfigModel from a JSON database setting, or
 * using defaults when none is stored. On save it renders httpd.conf from the model, writes it and
 * regenerates the vhost configs, then runs the Apache executable against the written file to check
 * it. Only when that check passes is the edited copy promoted, the init files regenerated, the
 * JSON stored and a running service restarted through the control tool. A failed check shows the
 * process output through the global message service and leaves the stored setting untouched.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Utils;

using VelraNo.ModelInterfaces;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ConfigTemplate;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.ServiceProcessManager;

namespace VelraNo.ViewModels;

/// <summary>
/// Apache 配置页面的视图模型
/// </summary>
public partial class ApacheConfigViewModel : ViewModelBase, IEditConfigViewModel
{
    /// <summary>
    /// Every save path reads this one model; load and reset swap in a new instance rather than
    /// editing fields, so bindings see a property change.
    /// </summary>
    [ObservableProperty]
    private ApacheConfigModel _configModel;

    [ObservableProperty]
    private bool _isInstalled;
    
    /// <summary>
    /// 日志级别下拉框的数据源
    /// </summary>
    public string[] LogLevels => LogLevel;
    private readonly string[] LogLevel = new[] { "debug", "info", "notice", "warn", "error" };

    /// <summary>
    /// Fixed answers to the IEditConfigViewModel capability queries: this page edits a single
    /// config, so add, delete and refresh are off.
    /// </summary>
    public bool CanDelete => false;
    public bool CanAdd => false;
    public bool CanStart => true;
    public bool CanStop => true;
    public bool CanRefresh => false;
    public bool CanReset => true;
    public bool CanSave => true;
    /// <summary>
    /// Key of the database setting holding the serialized model; LoadConfig reads it and
    /// ValidAndSaveConfFile writes it.
    /// </summary>
    private readonly string ConfigKeyName = "Apache.DetailConfigJsonContent";

    [ObservableProperty]
    private string _serviceName = Constants.ApcheServiceName;

    public ApacheConfigViewModel()
    {
        // Checked once at construction; the value is not refreshed afterwards.
        IsInstalled = DatabaseHelper.IsServiceInstalled(Constants.ApcheServiceName);
        LoadConfig();
    }

    public void LoadConfig()
    { 
        // A missing or empty setting falls back to the model's own constructor defaults.
        var jsonString = DatabaseHelper.GetSettingByKeyName(ConfigKeyName);
        if (!string.IsNullOrEmpty(jsonString))
        {
            ConfigModel = JsonSerializer.Deserialize<ApacheConfigModel>(jsonString);
        }
        else
        {
            ConfigModel = new ApacheConfigModel(); // 默认配置
        }
    }

    public void InitPage()
    {        
        
    }

    public void ConfigSaved()
    {
        DebugLog.Log("auto valid and save Apache config.", "ConfigSaved", "Apache");
        // The success toast appears only when validation passes, because TestApacheConfig already
        // shows the output on failure.
        var isValid = ValidAndSaveConfFile();
        if(isValid)
            _ = GlobalMessageService.ShowAsync("SaveProfileSuccessTip");
    }

    public void ConfigReseted()
    {
        // Only the in-memory model is replaced; nothing is written until the next save.
        ConfigModel = new ApacheConfigModel();
    }
    
    /// <summary>
    /// 保存配置到数据库高速数据库中，保存并应用配置文件
    /// </summary>
    /// <returns></returns>
    public bool ValidAndSaveConfFile()
    {
        DebugLog.Log("Applying Apache config and reload service.", "ConfigValidAndSave", "Apache");
        var configFile = ApacheTemplate.HttpdConfTemplate(ConfigModel);
        // This path from GetFullFilePath(true) is the file handed to the Apache test below.
        var wokConfPath = configFile.GetFullFilePath(true);
        // Wait() blocks until the write finishes, so the test never runs against a half-written
        // file.
        Task.Run(() => ConfFileWriter.SaveConfFile(configFile, true)).Wait();
        Task.Run(() => ConfHelper.RegenerateAllVhostsConfig(Constants.ApcheServiceName)).Wait();
        
        var result = TestApacheConfig(wokConfPath);
        if (result == true)
        {
            // The edit copy is promoted to the work copy only after the test passes.
            ConfFileWriter.CopyEditToWorkCopy(configFile);
            Task.Run(() => ConfHelper.ApacheConfInitGenerate(ConfigModel)).Wait(); // httpd.conf with its magic and mime.types
            var jsonString = JsonSerializer.Serialize(ConfigModel);
            // The JSON is stored only after a passing test, so the next LoadConfig returns the
            // last validated settings.
            DatabaseHelper.UpsertSettingByKeyName(ConfigKeyName, jsonString);
            // The restart is skipped when the service is not running.
            if (ServiceManager.GetServiceStatus(Constants.ApacheServiceName) == VelraNo.Models.ServiceStatus.Running)
                ReloadApache();
            DebugLog.Log("Valid configuration success and saved.", "ConfigValidAndSave", "Apache");
            return true;
        }
        DebugLog.Log("Valid failed, nothing has been changed.", "ConfigValidAndSave", "Apache");
        return false;
    }

    [RelayCommand]
    public async Task SelectFolderAsync(string parameter)
    {
        var picker = VelraNo.Services.ServiceLocator.GetService<VelraNo.Services.AvaloniaFolderPickerService>();
        var folderPath = await picker.PickFolderAsync("选择 Apache 根目录");
        if (!string.IsNullOrEmpty(folderPath))
        {
            DebugLog.Log("选择文件夹完成，"+folderPath, "SelectFolder", "Apache");
            // A cancelled picker returns an empty path, which leaves ServerRoot unchanged.
            ConfigModel.ServerRoot = folderPath;
        }
    }

    public bool TestApacheConfig(string configPath)
    {
        try
        {
            // -f loads the given config file and -M lists the loaded modules, which requires the
            // config to parse.
            var processInfo = new ProcessStartInfo
            {
                FileName = PathConvertor.GetFullPath(Constants.ApacheEXEPath),
                Arguments = "-f \"" + configPath + "\" -M",
                WorkingDirectory = AppSettings.basePath,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8
            };

            using var process = new Process { StartInfo = processInfo };
            process.Start();
        
            // Both streams are read to the end before WaitForExit.
            var output = process.StandardOutput.ReadToEnd();
            var error = process.StandardError.ReadToEnd();
        
            // Stderr is appended so the message shown on failure includes Apache's error text.
            output += "\n" + error;

            process.WaitForExit();

            DebugLog.Log("Starting test apache configuration file.", "TestConfig", "Apache");
            DebugLog.Log("apache output: " + output, "TestConfig", "Apache");
            DebugLog.Log($"apache output code: {process.ExitCode}", "TestConfig", "Apache");

            // Both conditions must hold: an exit code of 0 without the "Loaded Modules" header
            // still counts as failure.
            var success = process.ExitCode == 0 && output.Contains("Loaded Modules");
            
            if (!success)
            {
                _ = GlobalMessageService.ShowAsync(output ?? "UnknownError");
            }
        
            return success;
        }
        catch (Exception ex)
        {
            // Any exception, such as a missing executable, returns false with only a log entry and
            // no user message.
            DebugLog.Log("Test apache configuration file failure, " + ex.Message, "TestConfig", "Apache");
            return false;
        }
    }

    /// <summary>
    /// Returns the exit status and both streams; the call in this file discards the tuple.
    /// </summary>
    public static (bool success, string output, string error) ReloadApache()
    {
        try
        {
            var processInfo = new ProcessStartInfo
            {
                FileName = PathConvertor.GetFullPath(Constants.ApacheCTLPath),
                Arguments = "-f \"" + Path.Combine(AppSettings.basePath, "etc", "apache", "httpd.conf") + "\" -k restart",
                WorkingDirectory = AppSettings.basePath,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8
            };

            using var process = new Process { StartInfo = processInfo };
            process.Start();
            var output = process.StandardOutput.ReadToEnd();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();

            DebugLog.Log("Reload Apache...", "ReloadApache", "Apache");
            DebugLog.Log("apache output: " + output, "ReloadApache", "Apache");
            DebugLog.Log("apache error: " + error, "ReloadApache", "Apache");
            DebugLog.Log($"apache output code: {process.ExitCode}", "ReloadApache", "Apache");

            // Success depends only on the exit code; the output text is not inspected.
            return (process.ExitCode == 0, output, error);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Reload Apache failure, " + ex.Message, "ReloadApache", "Apache");
            // The exception message goes into the error field instead of propagating.
            return (false, string.Empty, $"Reload exception: {ex.Message}");
        }
    }
}
