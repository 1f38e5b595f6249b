/*
 * Lets the user edit the ngrok tunnel settings, which are stored as JSON in a database setting,
 * and runs ngrok to match them. Saving blanks placeholder domains, writes the ngrok config file,
 * restarts the process, waits, then reads ngrok's local tunnels API to fill in each entry's public
 * URL. It then stores the model and sends a refresh message. Error lines from the process can
 * trigger more restarts, limited by a retry counter shared by both error cases. The Started and
 * Stoped hooks refresh or clean the domains and store the model again.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;
using VelraNo.Views;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.ViewModels;

public partial class NgrokConfigViewModel : ViewModelBase
{
    public static readonly string CONFIG_KEY = $"NGROK_CONFIG";

    /// <summary>
    /// Local ngrok inspection endpoint that GetNgrokTunnelDomainAsync queries for the running
    /// tunnels and their public URLs.
    /// </summary>
    private const string NGROK_LOCAL_TUNNELS_API = "http://localhost:4040/api/tunnels";

    /// <summary>
    /// Raised by every RestartNgrokAsync call and reset to zero only by ConfigSaved. After a save,
    /// the first restart makes it 1, so "Address already in use" allows restarts at 1, 2 and 3 and
    /// stops at 4. ERR_NGROK_302 allows restarts at 1 and 2 and stops at 3.
    /// </summary>
    private int _tunnelCreationRetryCount;

    /// <summary>
    /// One combo entry per website, with the website's Domains string used as both text and value.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ComboItemModel<string>> _localDomainList = [];

    [ObservableProperty]
    private NgrokConfigModel _configModel = new();

    public NgrokConfigViewModel()
    {
        // Runs in the constructor so the combo list and the stored model are ready before the view
        // binds.
        Init();
    }

    private void Init()
    {
        var websites = DatabaseHelper.GetAllWebsites();
        foreach (var website in websites)
        {
            LocalDomainList.Add(new ComboItemModel<string>(website.Domains, website.Domains));
        }

        var ngrokConfig = DatabaseHelper.GetSettingValueByName(CONFIG_KEY);
        if (!string.IsNullOrEmpty(ngrokConfig))
        {
            // When no setting is stored, the default empty model from the field initializer is
            // kept.
            ConfigModel = JsonSerializer.Deserialize<NgrokConfigModel>(ngrokConfig)!;
        }
    }

    public void WebSiteChanged()
    {
        // Clears the list first so that rebuilding it after website changes does not duplicate
        // entries.
        LocalDomainList.Clear();

        var websites = DatabaseHelper.GetAllWebsites();
        foreach (var website in websites)
        {
            LocalDomainList.Add(new ComboItemModel<string>(website.Domains, website.Domains));
        }
    }

    [RelayCommand]
    private void OpenUrl(NgrokDomainInfo? d)
    {
        // Entries that have no public URL yet have nothing to open.
        if (string.IsNullOrEmpty(d.ExternalDomain))
        {
            return;
        }

        ProcessManager.OpenUrlInBrowser(d.ExternalDomain);
    }

    [RelayCommand]
    private void AddFrpDomainInfo()
    {
        // Caps the list at three tunnel entries.
        if (ConfigModel.NgrokDomainInfoList.Count < 3)
        {
            ConfigModel.NgrokDomainInfoList.Add(new());
        }
    }

    [RelayCommand]
    private void DeleteFrpDomainInfo(NgrokDomainInfo? d)
    {
        // Keeps at least one entry, so the last remaining entry cannot be deleted.
        if (ConfigModel.NgrokDomainInfoList.Count > 1)
        {
            ConfigModel.NgrokDomainInfoList.Remove(d);
        }
    }

    public void ConfigReseted()
    {
        // Reloads the stored JSON, which discards unsaved edits. With nothing stored, the model
        // falls back to a fresh default.
        string serviceConfig = DatabaseHelper.GetSettingByKeyName(CONFIG_KEY);
        if (!string.IsNullOrEmpty(serviceConfig))
        {
            ConfigModel = JsonSerializer.Deserialize<NgrokConfigModel>(serviceConfig)!;
        }
        else
        {
            ConfigModel = new();
        }

        GlobalMessageService.ShowAsync("Service configuration has been reset");
    }

    public async Task ConfigSaved()
    {
        foreach (var frp in ConfigModel.NgrokDomainInfoList)
        {
            // Clears any external domain that contains the placeholder value, so the generated
            // config and the stored JSON do not carry it.
            if (!string.IsNullOrEmpty(frp.ExternalDomain) && frp.ExternalDomain.Contains(NgrokDefaultValue.EmptyDomain))
            {
                frp.ExternalDomain = string.Empty;
            }
        }

        ConfHelper.NgrokConfGenerate(CommonFolderManager.GetInstalledConfigurationFolderPath(), CommonFolderManager.GetInstalledLogFolderPath(), ConfigModel);

        // Resets the counter so the retry limits in OnProcessErrorDataReceived count from this
        // save.
        _tunnelCreationRetryCount = 0;
        await RestartNgrokAsync();
        // Gives ngrok two seconds to bring up its local API. If it is not ready, the request
        // fails, the failure is logged and the domains keep their old values.
        await Task.Delay(2000);
        await GetNgrokTunnelDomainAsync();

        // Save config
        DatabaseHelper.UpsertSetting(CONFIG_KEY, JsonSerializer.Serialize(ConfigModel));
        // Tells other listeners that the ngrok service changed, with this view model as a
        // weak-referenced sender.
        WeakReferenceMessenger.Default.Send(new ServiceRefreshChangedMessage() { Sender = new WeakReference(this), ServiceName = ServiceManager.SERVICE_NAME_NGROK });
        GlobalMessageService.ShowAsync("Service configuration has been saved");
    }

    private async Task RestartNgrokAsync()
    {
        // Also delays restarts started from the error handler, because that handler calls this
        // method without awaiting it.
        await Task.Delay(500);

        _tunnelCreationRetryCount += 1;

        // Paths are quoted so folders with spaces still pass as single arguments.
        string arguments = $"start --all --config=\"{ConfHelper.GetNgrokConfigPath(CommonFolderManager.GetInstalledConfigurationFolderPath())}\" --log=\"{ConfHelper.GetNgrokLogPath(CommonFolderManager.GetInstalledLogFolderPath())}\"";

        var process = ProcessManager.GetProcess(ServiceManager.SERVICE_NAME_NGROK, arguments);

        try
        {
            process.Start();

            // Standard output is read asynchronously once BeginOutputReadLine runs, and each
            // non-empty line is logged.
            process.OutputDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    DebugLog.Log($"[Ngrok Setup] {e.Data}", ServiceManager.SERVICE_NAME_NGROK, DebugLogLevelDefaultValue.Warning);
                }
            };
            process.ErrorDataReceived += OnProcessErrorDataReceived;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }
        catch (Exception e)
        {
            DebugLog.Log($"Failed when starting Ngrok service: {e.Message}", ServiceManager.SERVICE_NAME_NGROK, DebugLogLevelDefaultValue.Warning);
        }
    }

    /// <summary>
    /// Runs on a background reader thread, so changes to the bound model are marshalled to the UI
    /// thread.
    /// </summary>
    private void OnProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Data))
        {
            return;
        }

        // Address already in use
        if (e.Data.Contains("Address already in use"))
        {
            if (_tunnelCreationRetryCount > 3)
            {
                return;
            }

            // Kill all running Ngrok processes
            ProcessManager.KillProcessesByName(ServiceManager.SERVICE_NAME_NGROK, false);

            _ = RestartNgrokAsync();

            return;
        }

        if (e.Data.Contains("ERR_NGROK_302"))
        {
            if (_tunnelCreationRetryCount > 2)
            {
                return;
            }

            // Invoke blocks until the domains are cleared, so the config regenerated next no
            // longer contains them.
            Dispatcher.UIThread.Invoke(() =>
            {
                foreach (var frp in ConfigModel.NgrokDomainInfoList)
                {
                    frp.ExternalDomain = string.Empty;
                }
            });

            ConfHelper.NgrokConfGenerate(CommonFolderManager.GetInstalledConfigurationFolderPath(), CommonFolderManager.GetInstalledLogFolderPath(), ConfigModel);

            _ = RestartNgrokAsync();

            return;
        }

        DebugLog.Log($"Ngrok Output: {e.Data}", ServiceManager.SERVICE_NAME_NGROK, DebugLogLevelDefaultValue.Warning);
    }

    public void Started(bool isOk)
    {
        if (!isOk)
        {
            return;
        }

        // The tunnel query runs on the thread pool so it does not block the caller.
        Task.Run(RefreshNgrokTunnelDomainAsync);
    }

    public void Stoped(bool isOk)
    {
        if (!isOk)
        {
            return;
        }

        // Applies the same placeholder cleanup as ConfigSaved before storing the model.
        foreach (var frp in ConfigModel.NgrokDomainInfoList)
        {
            if (!string.IsNullOrEmpty(frp.ExternalDomain) && frp.ExternalDomain.Contains(NgrokDefaultValue.EmptyDomain))
            {
                frp.ExternalDomain = string.Empty;
            }
        }

        DatabaseHelper.UpsertSetting(CONFIG_KEY, JsonSerializer.Serialize(ConfigModel));
    }

    private async Task RefreshNgrokTunnelDomainAsync()
    {
        await GetNgrokTunnelDomainAsync();

        DatabaseHelper.UpsertSetting(CONFIG_KEY, JsonSerializer.Serialize(ConfigModel));
    }

    private async Task GetNgrokTunnelDomainAsync()
    {
        // A fresh client is created per query and disposed when the method returns.
        using var httpClient = new HttpClient();

        try
        {
            try
            {
                SystemInfo systemInformation = new();
                string appVerionString = $"{systemInformation.AppVersion} ({systemInformation.AppBuildVersion}; {systemInformation.OsVersion}; {systemInformation.CpuArchitecture})";
                httpClient.DefaultRequestHeaders.Add("X-VelraNo-Composed-Version", appVerionString);
            }
            catch (Exception e)
            {
                DebugLog.Log($"Client info error: {e.Message}", ServiceManager.SERVICE_NAME_NGROK, DebugLogLevelDefaultValue.Warning);

                httpClient.DefaultRequestHeaders.Add("X-VelraNo-Composed-Version", "Unknown");
            }

            var response = await httpClient.GetAsync(NGROK_LOCAL_TUNNELS_API);
            response.EnsureSuccessStatusCode();

            var result = JsonNode.Parse(await response.Content.ReadAsStringAsync());
            // Expects a "tunnels" array in which each item has "public_url" and "config.addr".
            // Items without a public URL are skipped.
            if (result?["tunnels"] is JsonArray tunnels)
            {
                foreach (var tunnel in tunnels)
                {
                    var item = tunnel;
                    var localAddr = item?["config"]?["addr"]?.GetValue<string>();
                    var publicUrl = item?["public_url"]?.GetValue<string>();

                    if (string.IsNullOrEmpty(publicUrl))
                    {
                        continue;
                    }

                    // ngrok reports the address as a URL (http://<first domain>:80, as ngrok.yml names it)
                    var localHost = Uri.TryCreate(localAddr, UriKind.Absolute, out var addrUri) ? addrUri.Host : localAddr;
                    var website = ConfigModel.NgrokDomainInfoList.Where(x => x.LocalDomain.Split(',')[0].Trim() == localHost).FirstOrDefault();
                    if (website is not null)
                    {
                        // The external domain is bound to the view, so it is set on the UI thread.
                        await Dispatcher.UIThread.InvokeAsync(() => website.ExternalDomain = publicUrl);
                    }
                }
            }
        }
        catch (HttpRequestException)
        {
            // HTTP failures, such as ngrok not listening yet, are logged and leave the model
            // unchanged.
            DebugLog.Log("Failed when checking ngrok http request", ServiceManager.SERVICE_NAME_NGROK, DebugLogLevelDefaultValue.Warning);
        }
        catch (Exception)
        {
            DebugLog.Log("Failed when checking ngrok process status", ServiceManager.SERVICE_NAME_NGROK, DebugLogLevelDefaultValue.Warning);
        }
    }
}
