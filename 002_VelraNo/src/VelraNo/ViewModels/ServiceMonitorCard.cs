/*
 * Builds the service monitor cards for an Avalonia view and starts or stops the services behind
 * them. InitData filters AppSettings.Instance.AllServices down to enabled services and builds a
 * fresh card collection: a first card named from a database setting that counts enabled websites,
 * then one card per web-server or PHP service present, then grouped cards that list versions. It
 * then swaps that collection into MonitorModelList on the UI thread. A
 * ServiceRefreshChangedMessage rebuilds the whole list, while a WebsiteChangedMessage only updates
 * the first card in place. The start and stop commands map the clicked card or version entry to a
 * service display name, check that row, then call ServiceManager on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Views;

namespace VelraNo.ViewModels;

public partial class ServiceMonitorCardViewModel : ViewModelBase
{
    /// <summary>
    /// The bound card list stays null until InitData's posted assignment runs. It is replaced as a
    /// whole, except for the first card, whose Description and IsStarted are set in place by
    /// RefreshWebsiteStatusData.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ServiceMonitorCardModel>? _monitorModelList;
    /// <summary>
    /// Services whose cards go to the service manager under the card name alone, with no version
    /// suffix. Start and stop compare these entries against the card name lowercased.
    /// </summary>
    private static readonly string[] PerServiceCommandServices = { ServiceConstants.ServicePhpName };

    /// <summary>
    /// WeakReferenceMessenger holds the recipient weakly, so these registrations alone do not keep
    /// the view model alive.
    /// </summary>
    public ServiceMonitorCardViewModel()
    {
        WeakReferenceMessenger.Default.Register<ServiceRefreshChangedMessage>(this, HandleServiceRefreshChangedMessage);
        WeakReferenceMessenger.Default.Register<WebsiteChangedMessage>(this, HandleWebsiteChangedMessage);
    }

    private void HandleServiceRefreshChangedMessage(object recipient, ServiceRefreshChangedMessage message)
    {
        // the refresh sends from a worker thread: read the database on the UI thread, as the page's other reads
        Dispatcher.UIThread.Post(InitData);
    }

    /// <summary>
    /// Runs on whatever thread sent the message. RefreshWebsiteStatusData does its reads here and
    /// posts only the card update to the UI thread.
    /// </summary>
    private void HandleWebsiteChangedMessage(object recipient, WebsiteChangedMessage message)
    {
        RefreshWebsiteStatusData();
    }


    /// <summary>
    /// Keeps a row only if it is a service and enabled, and is either installed or in the "Python
    /// Console" category. Every card below is built from this filtered list.
    /// </summary>
    public void InitData()
    {
        // 临时存储新的数据集合
        var newCollection = AppSettings.Instance.AllServices.Where(v => v.IsService && v.IsEnabled && (v.IsInstalled || v.Category == "Python Console")).ToList();
        if (newCollection is null)
        {
            Dispatcher.UIThread.Post(() =>
            {
                MonitorModelList?.Clear();
                MonitorModelList = new ObservableCollection<ServiceMonitorCardModel>();
            });
            return;
        }

        // Cards are added to a detached collection so that the view sees one complete list in a
        // single property change rather than one add at a time.
        var tmpMonitorModelList = new ObservableCollection<ServiceMonitorCardModel>();
        // The first card's name is the value stored under the ServiceRedisName setting, and
        // ServiceRedisVersion when that value is null or empty. RefreshWebsiteStatusData later
        // finds the card by this same value.
        var settingStatusRedis = DatabaseHelper.GetSettingValueByName(ServiceConstants.ServiceRedisName);
        if (string.IsNullOrEmpty(settingStatusRedis))
            settingStatusRedis = ServiceConstants.ServiceRedisVersion;
        // IsStarted is true only when a filtered row whose DisplayName equals the setting value is
        // started, so a disabled row shows as stopped here.
        tmpMonitorModelList.Add(new ServiceMonitorCardModel
        {
            Name = settingStatusRedis,
            Description = GetGatewayStatus(),
            IsStarted = newCollection.Where(v => v.DisplayName == settingStatusRedis && v.ServiceStatus == ServiceConstants.ServiceStarted).Any()
        });

        // Each presence check guards InitDataInternal, whose path without a setting name
        // dereferences the first matching row. The order of these blocks is the order of the
        // cards.
        if (newCollection.Where(v => v.ServiceName == ServiceConstants.ServiceNginxName).Any())
            InitDataInternal(tmpMonitorModelList, ServiceConstants.ServiceNginxName, ServiceConstants.ServiceNginxLabel, ServiceConstants.SettingNginx, newCollection);

        if (newCollection.Where(v => v.ServiceName == ServiceConstants.ServiceApacheName).Any())
            InitDataInternal(tmpMonitorModelList, ServiceConstants.ServiceApacheName, ServiceConstants.ServiceApacheLabel, ServiceConstants.SettingApache, newCollection);

        if (newCollection.Where(v => v.ServiceName == ServiceConstants.ServiceCaddyName).Any())
            InitDataInternal(tmpMonitorModelList, ServiceConstants.ServiceCaddyName, ServiceConstants.ServiceCaddyLabel, ServiceConstants.SettingCaddy, newCollection);

        if (newCollection.Where(v => v.ServiceName == ServiceConstants.ServiceCaddyPhpInternalName).Any())
            InitDataInternal(tmpMonitorModelList, ServiceConstants.ServiceCaddyPhpInternalName, ServiceConstants.ServiceCaddyPhpInternalLabel, ServiceConstants.SettingCaddyPHP, newCollection);

        // An empty setting name makes InitDataInternal take the version from the row's Version
        // rather than from a stored setting.
        if (newCollection.Where(v => v.ServiceName == ServiceConstants.ServicePhpName).Any())
            InitDataInternal(tmpMonitorModelList, ServiceConstants.ServicePhpName, "PHP", string.Empty, newCollection);

        if (newCollection.Where(v => v.ServiceName == ServiceConstants.ServicePhpFpmName).Any())
            InitDataInternal(tmpMonitorModelList, ServiceConstants.ServicePhpFpmName, ServiceConstants.ServicePhpFpmLabel, string.Empty, newCollection);

        // This card shows the row's status text instead of a version, and an empty description if
        // the row has none.
        if (newCollection.Where(v => v.ServiceName == ServiceConstants.ServiceFrankenphpName).Any())
        {
            var installedItem = newCollection.Where(v => v.ServiceName == ServiceConstants.ServiceFrankenphpName).FirstOrDefault();
            tmpMonitorModelList.Add(new ServiceMonitorCardModel
            {
                Name = ServiceConstants.ServiceFrankenphpName,
                Description = installedItem?.ServiceStatusString ?? string.Empty,
                IsStarted = installedItem?.ServiceStatus == ServiceConstants.ServiceStarted
            });
        }

        // Grouped entries are added after the fixed cards, so an entry can attach to an existing
        // card whose name matches ignoring case instead of creating a new one.
        InitDataInternalSubmenu(tmpMonitorModelList, newCollection);
        // InitData may already be running on the UI thread; the assignment is still posted so that
        // it happens after the whole build.
        Dispatcher.UIThread.Post(() =>
        {
            MonitorModelList = tmpMonitorModelList;
        });
    }

    /// <summary>
    /// Adds one card for serviceName, labelled displayName. With a setting name, the version is the
    /// stored setting value, falling back to the first row's MajorVersion, and the status is taken
    /// from the row with that exact MajorVersion. For example, a stored "8" picks the row whose
    /// MajorVersion is "8", and IsStarted is false if no such row exists. Without a setting name,
    /// the first row's Version is used and its status is read.
    /// </summary>
    private void InitDataInternal(ObservableCollection<ServiceMonitorCardModel> monitorModelList, string serviceName, string displayName, string databaseName, List<ServiceItemModel> newCollection)
    {
        var majorVersion = string.Empty;
        var relatedItem = newCollection.Where(v => v.ServiceName == serviceName && v.MajorVersion == majorVersion).FirstOrDefault();
        if (string.IsNullOrEmpty(databaseName))
        {
            relatedItem = newCollection.Where(v => v.ServiceName == serviceName).FirstOrDefault();
            majorVersion = relatedItem.Version;
        }
        else
        {
            majorVersion = DatabaseHelper.GetSettingItemByName(databaseName)?.Value ?? newCollection.First(v => v.ServiceName == serviceName).MajorVersion;
            relatedItem = newCollection.Where(v => v.ServiceName == serviceName && v.MajorVersion == majorVersion).FirstOrDefault();
        }

        monitorModelList.Add(new ServiceMonitorCardModel
        {
            Name = displayName,
            Description = $"{ServiceConstants.VersionMajor}{majorVersion}",
            MajorVersion = majorVersion,
            IsStarted = relatedItem?.ServiceStatus == ServiceConstants.ServiceStarted
        });
    }

    /// <summary>
    /// Adds directly to the bound MonitorModelList; InitData itself uses the overload that takes
    /// the temporary collection.
    /// </summary>
    private void InitDataInternal(string serviceName, string displayName, string databaseName, List<ServiceItemModel> newCollection)
    {
        InitDataInternal(MonitorModelList, serviceName, displayName, databaseName, newCollection);
    }

    /// <summary>
    /// Groups version rows under list cards. Nginx rows look for a card named as their service.
    /// MySQL and MariaDB rows look for the "Python Console" card. PHP, MongoDB, PostgreSQL and the
    /// Caddy PHP rows look for the card named by ServiceCaddyPhpInternalLabel.
    /// </summary>
    private void InitDataInternalSubmenu(ObservableCollection<ServiceMonitorCardModel>? monmonitorModelList, List<ServiceItemModel> newCollection)
    {
        foreach (var item in newCollection)
        {
            if (item.ServiceName == ServiceConstants.ServiceNginxName || item.ServiceName == ServiceConstants.ServiceMysqlName || item.ServiceName == ServiceConstants.ServiceMariaDBName || item.ServiceName == ServiceConstants.ServicePhpName || item.ServiceName == ServiceConstants.ServiceMongodbName || item.ServiceName == ServiceConstants.ServicePostgresqlName || item.ServiceName == ServiceConstants.ServiceCaddyPhpName)
            {
                var list = FindByLowerInvariantName(monmonitorModelList, item.ServiceName);
                if (item.ServiceName == ServiceConstants.ServiceMysqlName || item.ServiceName == ServiceConstants.ServiceMariaDBName)
                    list = FindByLowerInvariantName(monmonitorModelList, "Python Console");
                else if (item.ServiceName == ServiceConstants.ServicePhpName || item.ServiceName == ServiceConstants.ServiceMongodbName || item.ServiceName == ServiceConstants.ServicePostgresqlName || item.ServiceName == ServiceConstants.ServiceCaddyPhpName)
                    list = FindByLowerInvariantName(monmonitorModelList, ServiceConstants.ServiceCaddyPhpInternalLabel);

                // With no matching card, a new list card is named by the row's Category and gets
                // this row as its first entry. Later rows reach it only if their lookup name
                // matches that category ignoring case.
                if (list is null)
                {
                    var model = new ServiceMonitorCardModel()
                    {
                        Name = item.Category,
                        VersionInfos = new ObservableCollection<ServiceVersionInfo>(),
                        IsShowList = true
                    };
                    model.VersionInfos.Add(new ServiceVersionInfo { Name = item.DisplayName, IsStarted = item.ServiceStatus == ServiceConstants.ServiceStarted ? true : false });
                    monmonitorModelList.Add(model);
                }
                else
                {
                    // Appends to the matched card's VersionInfos, using the row's DisplayName and
                    // whether its status is started.
                    list.VersionInfos.Add(new ServiceVersionInfo { Name = item.DisplayName, IsStarted = item.ServiceStatus == ServiceConstants.ServiceStarted ? true : false });
                }
            }
        }
    }

    /// <summary>
    /// Works on the bound MonitorModelList rather than a detached collection.
    /// </summary>
    private void InitDataInternalSubmenu(List<ServiceItemModel> newCollection)
    {
        InitDataInternalSubmenu(MonitorModelList, newCollection);
    }

    /// <summary>
    /// Refreshes only the first card's website count and started state, reading data on the calling
    /// thread and touching the card on the UI thread.
    /// </summary>
    private void RefreshWebsiteStatusData()
    {
        var settingStatusRedis = DatabaseHelper.GetSettingValueByName(ServiceConstants.ServiceRedisName);
        if (string.IsNullOrEmpty(settingStatusRedis))
            settingStatusRedis = ServiceConstants.ServiceRedisVersion;

        // Matches installed rows by DisplayName without InitData's IsService and IsEnabled filter.
        // No match leaves isStarted false.
        var installedItem = AppSettings.Instance.AllServices.Where(v => v.IsInstalled && v.DisplayName == settingStatusRedis).FirstOrDefault();
        var description = GetGatewayStatus();
        var isStarted = installedItem is not null ? installedItem.ServiceStatus == ServiceConstants.ServiceStarted : false;

        Dispatcher.UIThread.Post(() =>
        {
            // The card is found by the same setting value that named it. If the list is still null
            // or holds no such card, nothing changes.
            var selectedGatewayModel = FindByLowerInvariantName(settingStatusRedis);
            if (selectedGatewayModel is not null)
            {
                selectedGatewayModel.Description = description;
                selectedGatewayModel.IsStarted = isStarted;
            }
        });
    }

    /// <summary>
    /// Both sides are lowercased before comparing, so "NGINX" matches a card named "Nginx". The
    /// first match wins.
    /// </summary>
    private ServiceMonitorCardModel? FindByLowerInvariantName(ObservableCollection<ServiceMonitorCardModel> monmonitorModelList, string lowerInvariantName)
    {
        return monmonitorModelList.Where(v => v.Name.ToLowerInvariant() == lowerInvariantName.ToLowerInvariant()).FirstOrDefault();
    }

    private ServiceMonitorCardModel? FindByLowerInvariantName(string lowerInvariantName)
    {
        return MonitorModelList?.Where(v => v.Name.ToLowerInvariant() == lowerInvariantName.ToLowerInvariant()).FirstOrDefault();
    }

    /// <summary>
    /// Counts every website and those that are enabled. For example, five websites with three
    /// enabled give "3/5 在线", and no websites give "0/0 在线".
    /// </summary>
    private string GetGatewayStatus()
    {
        var items = DatabaseHelper.GetAllWebsites();
        var enableCount = string.Empty;
        var total = string.Empty;
        var enableCount2 = 0;
        var total2 = 0;
        foreach (var item in items)
        {
            if (item.IsEnabled)
                enableCount2++;

            total2++;
        }
        enableCount = enableCount2.ToString();
        total = total2.ToString();
        return $"{enableCount}/{total} 在线";
    }

    [RelayCommand]
    private void Test()
    {
    }

    /// <summary>
    /// Accepts either a card or a version entry from a list card; any other parameter is ignored.
    /// </summary>
    [RelayCommand]
    private void StartService(object obj)
    {
        var serviceName = string.Empty;
        if (obj is ServiceMonitorCardModel monitorCardModel)
        {
            if (PerServiceCommandServices.Contains(monitorCardModel.Name.ToLowerInvariant()))
            {
                serviceName = monitorCardModel.Name;
            }
            else
            {
                // a card named as its services row (e.g. "Nginx") is that row; else name-version
                serviceName = string.IsNullOrEmpty(monitorCardModel.MajorVersion) || AppSettings.Instance.AllServices.Any(v => v.DisplayName == monitorCardModel.Name) ? monitorCardModel.Name : monitorCardModel.Name + "-" + monitorCardModel.MajorVersion;
            }
        }
        else if (obj is ServiceVersionInfo info)
        {
            serviceName = info.Name;
        }
        else
        {
            return;
        }

        // The resolved name must equal a row's DisplayName exactly. A missing or uninstalled row
        // and a disabled row each show a 10-second message and send no command.
        var relatedItem = AppSettings.Instance.AllServices.Where(v => v.DisplayName == serviceName).FirstOrDefault();
        if (relatedItem is null || relatedItem.IsInstalled is false)
        {
            GlobalMessageService.ShowAsync($"{serviceName}-{LanguageManager.GetTranslatedText("Service Not Installed")}", TimeSpan.FromSeconds(10));
            return;
        }

        if (relatedItem.IsEnabled is false)
        {
            GlobalMessageService.ShowAsync($"{serviceName}-{LanguageManager.GetTranslatedText("Service Disabled")}", TimeSpan.FromSeconds(10));
            return;
        }

        // The command returns at once while the start runs on the thread pool; the result is
        // reported from that task.
        Task.Run(async () =>
        {
            // 启动服务
            var result = await ServiceManager.ManageServiceAsync(serviceName, "start", true);
            if (result.Success)
            {
                VelraNo.Utils.DebugLog.Log($"{ServiceConstants.LogPrefixStartCommand}{serviceName}{ServiceConstants.StartCommandSucceeded}", ServiceConstants.LogModuleService);

                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText(ServiceConstants.LabelStart) + "-" + serviceName + "-" + LanguageManager.GetTranslatedText("Command sent to the service successfully.") + ".");
            }
            else
            {
                VelraNo.Utils.DebugLog.Log($"{ServiceConstants.LogPrefixStartCommand}{serviceName}{ServiceConstants.LogFailedPrefix}{result.ErrorMessage}", ServiceConstants.LogModuleService);
                // On failure, ServiceFailureReporter receives the whole result to display, rather
                // than an inline message.
                await ServiceFailureReporter.ShowStartFailureAsync(serviceName, result);
            }
        });
    }

    /// <summary>
    /// Resolves the name and checks the row exactly as StartService does, then sends "stop".
    /// </summary>
    [RelayCommand]
    private void StopService(object obj)
    {
        var serviceName = string.Empty;
        if (obj is ServiceMonitorCardModel monitorCardModel)
        {
            if (PerServiceCommandServices.Contains(monitorCardModel.Name.ToLowerInvariant()))
            {
                serviceName = monitorCardModel.Name;
            }
            else
            {
                // a card named as its services row (e.g. "Nginx") is that row; else name-version
                serviceName = string.IsNullOrEmpty(monitorCardModel.MajorVersion) || AppSettings.Instance.AllServices.Any(v => v.DisplayName == monitorCardModel.Name) ? monitorCardModel.Name : monitorCardModel.Name + "-" + monitorCardModel.MajorVersion;
            }
        }
        else if (obj is ServiceVersionInfo info)
        {
            serviceName = info.Name;
        }
        else
        {
            return;
        }

        var relatedItem = AppSettings.Instance.AllServices.Where(v => v.DisplayName == serviceName).FirstOrDefault();
        if (relatedItem is null || relatedItem.IsInstalled is false)
        {
            GlobalMessageService.ShowAsync($"{serviceName}-{LanguageManager.GetTranslatedText("Service Not Installed")}", TimeSpan.FromSeconds(10));
            return;
        }

        if (relatedItem.IsEnabled is false)
        {
            GlobalMessageService.ShowAsync($"{serviceName}-{LanguageManager.GetTranslatedText("Service Disabled")}", TimeSpan.FromSeconds(10));
            return;
        }

        Task.Run(async () =>
        {
            // 停止服务
            var result = await ServiceManager.ManageServiceAsync(serviceName, "stop", true);
            if (result.Success)
            {
                VelraNo.Utils.DebugLog.Log($"{ServiceConstants.LogPrefixStartCommand}{serviceName}{ServiceConstants.StopCommandSucceeded}", ServiceConstants.LogModuleUi);

                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText(ServiceConstants.LabelStart) + "-" + serviceName + "-" + LanguageManager.GetTranslatedText("Command sent to the service successfully.") + ".");
            }
            else
            {
                VelraNo.Utils.DebugLog.Log($"{ServiceConstants.LogPrefixStopCommand}{serviceName}{ServiceConstants.LogFailedPrefix}{result.ErrorMessage}", ServiceConstants.LogModuleUi);
                // On failure, the error text is shown in a 10-second message built here.
                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("Failed to execute service command") + "-" + serviceName + ", " + LanguageManager.GetTranslatedText(ResponseConstants.ErrorMsg) + ":" + result.ErrorMessage, TimeSpan.FromSeconds(10));
            }
        });
    }
}
