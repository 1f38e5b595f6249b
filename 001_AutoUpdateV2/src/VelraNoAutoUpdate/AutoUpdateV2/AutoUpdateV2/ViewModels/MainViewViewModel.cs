/*
 * Runs the update sequence: the constructor reads the update info JSON, collects the versions
 * newer than the installed one and starts downloading the oldest. The shared download service
 * reports progress, status and completion through events. The handlers copy progress and status
 * into bindable properties and, on each completion, start the next version through DoUpdate.
 * indexForInstall and versionInfos carry that chain. After the last package the app may launch a
 * follow-up target and then shuts down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using AutoUpdate.Helpers;
using Common.AutoUpdate.Helpers;
using Common.AutoUpdate.Models;
using Common.AutoUpdate.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;

namespace AutoUpdate.ViewModels;

public partial class MainViewViewModel : ViewModelBase
{
    private readonly IDownloadService _downloadService;

    private readonly WindowNotificationManager _notificationManager;

    [ObservableProperty] private DownloadStatistics? _statistics;

    /// <summary>
    /// Each change of Status re-evaluates whether the Start and Stop commands can run.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(StartCommand), nameof(StopCommand))]
    private DownloadStatus _status;

    private string _workingDir = "UpdateTemp";

    public MainViewViewModel(IDownloadService downloadService)
    {
        // The English defaults declared below are replaced by their translated text before any
        // notification uses them.
        _updateSuccessMsg = LanguageManager.GetTranslatedText(_updateSuccessMsg);
        _updateSuccessStr = LanguageManager.GetTranslatedText(_updateSuccessStr);
        _downloadService = downloadService;
        _notificationManager = new WindowNotificationManager(GetHost())
        {
        };
        _downloadService.ProgressChanged += _downloadService_ProgressChanged;
        _downloadService.StatusChanged += _downloadService_StatusChanged;
        _downloadService.DownloadCompleted += _downloadService_DownloadCompleted;
        Statistics = _downloadService.CurrentStatistics;
        Status = _downloadService.Status;
        var obfuscatedHex = new byte[] { 0x00, 0x00, 0x00 };
        var obfuscator = new VelraNo.Helpers.StringObfuscator();
        var obfuscated = "goez";
        _downloadService.DbKey = obfuscator.XORDeobfuscate(obfuscated, obfuscatedHex);
        if (!File.Exists(UpdateParameters.UpdateInfoPath))
        {
            LogHelper.Error("Info.json does not exist，address is：" + UpdateParameters.UpdateInfoPath);
            return;
        }

        var json = File.ReadAllText(UpdateParameters.UpdateInfoPath);
        LogHelper.Info(json);
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
        var updateInfo = JsonSerializer.Deserialize<UpdateInfo>(json, options);
        if (updateInfo is null) return;
        // Walks versions from the highest SortNum down, collecting each one until it meets the
        // installed version marked available. With SortNum 1 to 4 and the installed version at 2,
        // it collects 4 and 3. If the installed version is missing or not available, every version
        // is collected.
        foreach (var item in updateInfo.VersionInfos.OrderByDescending(f => f.SortNum))
        {
            if (UpdateParameters.CurrentVersion.Equals(item.Version) && item.IsAvailable) break;
            versionInfos.Add(item);
        }
        // 排除已经安装的
        versionInfos = versionInfos.OrderBy(f => f.SortNum).ToList();
        // After the ascending re-sort the example list becomes 3 then 4, so the oldest pending
        // package is applied first. An empty list means there is nothing to install.
        if (versionInfos.Count == 0)
        {
            LogHelper.Info("Update is not required");
            return;
        }
        if (!Directory.Exists(_workingDir)) Directory.CreateDirectory(_workingDir);
        // Only the first package starts here; the rest follow one at a time from
        // _downloadService_DownloadCompleted.
        DoUpdate(versionInfos.First());
    }

    private bool CanStart()
    {
        // Relies on the DownloadStatus ordering: every status up to and including Paused allows
        // starting.
        return Status <= DownloadStatus.Paused;
    }

    [RelayCommand(CanExecute = nameof(CanStart))]
    private void Start()
    {
        _downloadService.Start();
    }

    private bool CanStop()
    {
        return Status is DownloadStatus.Running or DownloadStatus.Paused;
    }

    [RelayCommand(CanExecute = nameof(CanStop))]
    private void Stop()
    {
        _downloadService.Stop();
    }

    [RelayCommand]
    private void Restart()
    {
        _downloadService.Restart();
    }
    int indexForInstall = 0;
    List<VersionInfo> versionInfos = new List<VersionInfo>();
    private void DoUpdate(VersionInfo versionInfo)
    {
        var applyDir = UpdateParameters.MainAppPath;
        // A full update is applied to the parent of the current directory instead of the main app
        // path.
        if (versionInfo.IsFullUpdate)
        {
            // 全量更新的时候，目录有变化
            var current = Environment.CurrentDirectory;
            applyDir = Directory.GetParent(current).FullName;
        }
        try
        {
            Task.Run(() =>

            {
                // The restart runs on the UI thread, where Statistics.Version is set. The service
                // is stopped first, then started with the package URL, a zip named after the
                // version in the working directory, the target folder, the expected hash and the
                // database list.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    Statistics.Version = versionInfo.Version;
                    _downloadService.Stop();
                    _downloadService.Start(versionInfo.DownloadUrl, Path.Combine(_workingDir, $"{Statistics.Version}.zip"),
                        applyDir, versionInfo.FileHash, versionInfo.UpdateDbs);
                });
            });
              
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex.ToString());
        }
    }

    private void _downloadService_DownloadCompleted()
    {
        // The notification is queued on the UI thread and reads Statistics.Version when it runs,
        // not at this point.
        Dispatcher.UIThread.InvokeAsync(ShowNotification);
        LogHelper.Info($"The {Statistics.Version} packet has been updated！");
        indexForInstall++;
        // For two pending versions the index goes from 0 to 1 and installs the second. The next
        // completion makes it 2 and falls through to the final steps.
        if(indexForInstall < versionInfos.Count)
        {
            DoUpdate(versionInfos[indexForInstall]);
            return;
        }
        try
        {
            var path = string.Empty;
            // On Windows the path stays empty, so nothing is launched. On Linux and macOS a fixed
            // local target is opened through the shell.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ||
                     RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                path="http://127.0.0.1:8080";
            }
            else
            {
                // 不支持的平台 
                throw new NotSupportedException("Unsupported platform");
            }

            if (!string.IsNullOrEmpty(path))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                });
            }
        }
        catch
        {
        }
        finally
        {
            // 关闭自己
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime
                lifetime)
                lifetime.Shutdown();
        }
    }
    /// <summary>
    /// 获取主程序
    /// </summary>
    private static TopLevel? GetHost() => Application.Current?.ApplicationLifetime switch
    {
        IClassicDesktopStyleApplicationLifetime window => window.MainWindow,
        ISingleViewApplicationLifetime single => TopLevel.GetTopLevel(single.MainView),
        _ => null
    };
    private void _downloadService_ProgressChanged(DownloadStatistics obj)
    {
        Statistics = obj;
    }

    private void _downloadService_StatusChanged(DownloadStatus obj)
    {
        Status = obj;
    }
    private readonly string _updateSuccessMsg = "Update Success";
    private readonly string _updateSuccessStr = "VelraNo version";
    public void ShowNotification()
    {
        _notificationManager.Show(new Notification(_updateSuccessMsg, $"{_updateSuccessStr} {Statistics.Version} {_updateSuccessMsg}",type:NotificationType.Success));
    }
}
