/*
 * Backs the Pinggy tunnel settings screen: it loads a PinggyConfigModel from the settings database
 * and keeps a combo list of local website domains in sync through WebsiteChangedMessage. It also
 * edits a list of one to three domain entries. Saving stores the model as JSON, regenerates the
 * Pinggy config, stops any running client, clears its log and relaunches it with "npm run start".
 * A background task then reads that log, and if it reports missing authentication, the http and
 * https URLs found there are used to rewrite the Caddy site block for the first entry's local
 * domain. ConfigModel is shared by every step, which is why InitConfig runs before anything else.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Template;
using VelraNo.ServiceProcessManager;

namespace VelraNo.ViewModels;

public partial class PinggyConfigViewModel : ViewModelBase
{
    /// <summary>
    /// Setting key under which ConfigSaved stores the JSON-serialized model and from which
    /// InitConfig reads it back.
    /// </summary>
    public static readonly string CONFIG_KEY = KeyConstants.SettingKeyPinggyConfig;

    [ObservableProperty] private ObservableCollection<ComboItemModel<string>> _localDomainList = new();
    [ObservableProperty] private PinggyConfigModel _configModel;
    [ObservableProperty] private bool _isPasswordVisible = false;

    public PinggyConfigViewModel()
    {
        // ConfigModel is assigned here so that commands bound later never see it unset.
        InitConfig();
        InitData();
        // The weak registration does not keep this view model alive. Each website change rebuilds
        // the domain list.
        WeakReferenceMessenger.Default.Register<WebsiteChangedMessage>(this, InitDomainList);
    }

    public void InitDomainList(object obj, WebsiteChangedMessage message)
    {
        InitData();
    }

    public void InitData()
    {
        LocalDomainList.Clear();
        // Each website's Domains string becomes both the display text and the value of a combo
        // item.
        var websites = new ObservableCollection<WebsiteNavItemModel>(DatabaseHelper.GetAllWebsites());
        LocalDomainList.Clear();
        foreach (var x in websites)
        {
            LocalDomainList.Add(new ComboItemModel<string>(x.Domains, x.Domains));
        }
    }

    [RelayCommand]
    private void OpenUrl(object parameter)
    {
        // Other parameter types are ignored, and so is an empty ExternalDomain. The button
        // therefore does nothing until a tunnel URL has been filled in.
        if (parameter is PinggyDomainInfo domainInfo)
        {
            var url = domainInfo.ExternalDomain;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            ProcessManager.OpenUrlInBrowser(url);
        }
    }

    [RelayCommand]
    private void AddPinggyDomainInfo()
    {
        // Caps the list at three entries. A fourth add is silently ignored.
        if (ConfigModel.PinggyDomainInfoList.Count < 3)
        {
            ConfigModel.PinggyDomainInfoList.Add(new PinggyDomainInfo());
        }
    }

    [RelayCommand]
    private void DeletePinggyDomainInfo(PinggyDomainInfo item)
    {
        // The last remaining entry is never removed, since ConfigSaved and ChangeProxy read entry
        // [0].
        if (ConfigModel.PinggyDomainInfoList.Count > 1)
        {
            ConfigModel.PinggyDomainInfoList.Remove(item);
        }
    }

    [RelayCommand]
    public void SwitchPasswordVisible(string parameter)
    {
        // The toggle only reacts when the parameter names the Pinggy storage type.
        if (parameter == KeyConstants.StorageTypePinggy)
        {
            IsPasswordVisible = !IsPasswordVisible;
        }
    }


    [RelayCommand]
    public async Task CopyText(string? parameter)
    {
        await ServiceLocator.GetService<ClipboardService>().SetText(parameter);
        // The {command} placeholder in the translated text is filled with "run start" whatever
        // text was copied.
        GlobalMessageService.ShowAsync(
            LanguageManager.GetTranslatedText("Command has been copied to clipboard").Replace("{command}",
                @"run start"));
    }

    public void ConfigSaved()
    {
        try
        {
            // The success message is shown before the saving work begins. Later failures only
            // reach the debug log.
            GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("Save successfully, Restarted Pinggy"));
            DatabaseHelper.UpsertSetting(CONFIG_KEY, JsonSerializer.Serialize(ConfigModel));
            // The config files are generated from the same model that was just persisted.
            ConfHelper.PinggyConfGenerate(KeyConstants.StorageTypePinggy, KeyConstants.OptionTypeConfig, ConfigModel);

            var logFilePath = PathConvertor.CreateAndGetFullFilePath(PinggyConstants.BIN_PINGGY, "output.log");
            // Stopping the old client and clearing its log happen only when the log file already
            // exists.
            if (File.Exists(logFilePath))
            {
                try
                {
                    if (OperatingSystem.IsWindows())
                    {
                        // taskkill /F /T force-ends every node.exe on the machine along with its
                        // child processes. The code waits at most 2 seconds for taskkill to
                        // finish.
                        var process = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = "taskkill",
                                Arguments = "/F /IM node.exe /T",
                                CreateNoWindow = true,
                                UseShellExecute = false
                            }
                        };
                        process.Start();
                        process.WaitForExit(2000);
                    }
                    else
                    {
                        // the processes running in the client's folder (not every node process of the machine)
                        var folder = PathConvertor.GetFullPath(PinggyConstants.BIN_PINGGY);
                        // Numeric directory names under /proc are process IDs. A process is killed
                        // only when its cwd symlink resolves to the client folder. Errors for a
                        // single process, such as one that has already exited, are swallowed.
                        foreach (var proc in new DirectoryInfo("/proc").GetDirectories().Where(d => d.Name.All(char.IsDigit)))
                        {
                            try { if (new DirectoryInfo(Path.Combine(proc.FullName, "cwd")).LinkTarget == folder) Process.GetProcessById(int.Parse(proc.Name)).Kill(); }
                            catch (Exception) { }
                        }
                    }
                    // Clear the log file
                    File.WriteAllText(logFilePath, string.Empty);
                    // Blanking the old URL keeps OpenUrl inert until ChangeProxy sets a new one.
                    ConfigModel.PinggyDomainInfoList[0].ExternalDomain = string.Empty;
                }
                catch (Exception ex)
                {
                    DebugLog.Log(@"ConfigSaved && ERROR: " + ex.Message, LogSourceTypes.Pinggy, LogLevelTypes.Error);
                }
            }
            
            // On Windows the bundled npm.cmd is launched with an empty working directory, which
            // falls back to this process's current directory.
            var processStartInfo = new ProcessStartInfo
            {
                // The name of the application to run
                FileName = OperatingSystem.IsWindows() ? PathConvertor.GetFullPath(@"_internal\node\npm.cmd") : "npm",
                // Linux: npm runs the client's package.json in its folder, beside .env and pinggy.conf
                WorkingDirectory = OperatingSystem.IsWindows() ? "" : PathConvertor.GetFullPath(PinggyConstants.BIN_PINGGY),
                Arguments = @"run start",

                // Redirect standard output to capture the logs
                RedirectStandardOutput = true,

                // Redirect standard error to capture any error logs
                RedirectStandardError = true,

                // Don't create a window for the process
                UseShellExecute = false,

                // Set to true to run the command without a window
                CreateNoWindow = true
            };
            var process2 = new Process() { StartInfo = processStartInfo };
            var process2Struct = process2;
            {
                // Both streams are redirected, so reading them asynchronously stops the child from
                // blocking on a full pipe.
                process2Struct.Start();
                // Read the output and error streams asynchronously
                process2Struct.BeginOutputReadLine();
                process2Struct.BeginErrorReadLine();
            }
            // The task runs on the thread pool, and ConfigSaved returns without awaiting it.
            _ = Task.Run(FindExternalDomain);

            async Task FindExternalDomain()
            {
                // Find External Domain
                await System.Threading.Tasks.Task.Delay(2000);
                // If no log exists after the 2-second wait, there is nothing to inspect.
                if (!File.Exists(logFilePath))
                {
                    return;
                }

                // FileShare.ReadWrite allows reading while the npm process still holds the log
                // open for writing.
                await using var fs = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var sr = new StreamReader(fs, Encoding.UTF8);
                var logContent = sr.ReadToEnd();
                // The log is polled every 300 ms until it holds at least 200 characters or npm
                // exits. For example, a first read of 150 characters keeps the loop waiting.
                while (logContent.Length < 200 && !process2.HasExited)
                {
                    await System.Threading.Tasks.Task.Delay(300);
                    fs.Seek(0, SeekOrigin.Begin);
                    logContent = sr.ReadToEnd();
                }

                // The proxy change and the refresh-token warning happen only when the log reports
                // missing authentication.
                if (logContent.Contains(@"You are not authenticated"))
                {
                    await ChangeProxy(logContent);
                    GlobalMessageService.ShowAsync(
                        string.Format(LanguageManager.GetTranslatedText("{0} is not authenticated\nPlease refresh token"),
                            KeyConstants.StorageTypePinggy));
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log(@"ConfigSaved && ERROR: " + ex.Message, LogSourceTypes.Pinggy, LogLevelTypes.Error);
        }
    }

    /// <summary>
    /// Change proxy in caddy
    /// </summary>
    private async Task ChangeProxy(string logContent)
    {
        var pattern = @"(\w+):\s+(https?://[^\s]+)";
        var regex = new Regex(pattern);
        var matches = regex.Matches(logContent);

        string? urlHttp = null;
        string? urlHttps = null;

        // Later matches overwrite earlier ones, so the last http URL and the last https URL in the
        // log win.
        foreach (Match match in matches)
        {
            if (match.Groups[1].Value == @"http")
            {
                urlHttp = match.Groups[2].Value;
            }
            else if (match.Groups[1].Value == @"https")
            {
                urlHttps = match.Groups[2].Value;
            }
        }

        // Only the first entry's local domain is rewritten.
        var localDomain = ConfigModel.PinggyDomainInfoList[0].LocalDomain;
        var filePath = PathConvertor.GetFullPath("etc", "caddy", "vhosts", $"{localDomain}.conf"); // where CaddyTemplate writes the site

        var replacementString =
            $"{localDomain} {{\n    reverse_proxy {urlHttp!.Replace(@"http://", string.Empty)}\n}}";

        if (File.Exists(filePath))
        {
            var content = File.ReadAllText(filePath);
            // Once the doubled braces are unescaped, the pattern is the escaped domain, optional
            // whitespace, "{", any characters except "}", then "}". The whole existing block is
            // replaced.
            var oldText = $@"{Regex.Escape(localDomain)}\s*\{{([^}}]*)}}";
            var newContent = Regex.Replace(content, oldText, replacementString,
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // The file is written, Caddy restarted and ExternalDomain set only when the
            // replacement actually changed the text.
            if (newContent != content)
            {
                File.WriteAllText(filePath, newContent);
                await ServiceManager.ManageWebServer(KeyConstants.ServiceCaddy);
                ConfigModel.PinggyDomainInfoList[0].ExternalDomain = urlHttps;
            }
        }
        else
        {
            DebugLog.Log(@"ChangeProxy && ERROR: File not found." + filePath, LogSourceTypes.Pinggy, LogLevelTypes.Error);
        }
    }

    public void InitConfig()
    {
        var configValue = DatabaseHelper.GetSettingByKeyName(CONFIG_KEY);
        // A missing or empty setting falls back to a default model. Otherwise the stored JSON is
        // deserialized.
        if (!string.IsNullOrEmpty(configValue))
        {
            ConfigModel = JsonSerializer.Deserialize<PinggyConfigModel>(configValue)!;
        }
        else
        {
            ConfigModel = new PinggyConfigModel();
        }
    }

    public void ConfigReseted()
    {
        // Reset reloads the last saved settings and discards unsaved edits in ConfigModel.
        InitConfig();
        GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("Reset successfully"));
    }
}
