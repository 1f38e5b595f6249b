/*
 * Drives the services page: it keeps four groups of side-menu items, filters the shared service
 * list in AppSettings by the selected category and posts the result to ServiceLists on the UI
 * thread. Messenger handlers and row commands (install, uninstall, enable, start, stop, restart)
 * all end by rebuilding that list, and changing SelectedCategories rebuilds it too. Package
 * versions and download data fetched from the API are merged into the shared service items and
 * saved to the database when they differ. Group expanded states are read from UISettingsService at
 * construction and written back on each toggle.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using VelraNo.ApiClient;
using VelraNo.ApiClient.Models;
using VelraNo.Data;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Pipes;
using System.Linq;
using System.Reflection.Metadata;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VelraNo.ViewModels;

public partial class ServiceViewModel : ViewModelBase
{
  /// <summary>
  /// Rebuilt as a new collection on every refresh rather than edited in place, so bindings see a
  /// new instance.
  /// </summary>
  [ObservableProperty]
  private ObservableCollection<ServiceItemModel> _serviceLists;

  /// <summary>
  /// Starts on the common category, so the first list build shows only common services before any
  /// menu item is chosen.
  /// </summary>
  [ObservableProperty]
  private List<string> _selectedCategories = [Network.kCategoryCommon];

  [ObservableProperty]
  private string _pageTitle = String.Empty;

  [ObservableProperty]
  private bool _isLoading;

  [ObservableProperty]
  private string? _errorMessage;

  [ObservableProperty]
  private UserDetailsModel? _currentUser;

  [ObservableProperty]
  private ObservableCollection<SubNavItemModel> _serviceCommonMenus = [];

  [ObservableProperty]
  private ObservableCollection<SubNavItemModel> _serviceLanguageMenus = [];

  [ObservableProperty]
  private ObservableCollection<SubNavItemModel> _serviceDatabaseMenus = [];

  [ObservableProperty]
  private ObservableCollection<SubNavItemModel> _serviceAiMenus = [];

  /// <summary>
  /// Holds a plain ViewModelBase until OpenSettingsPage puts a service's config page here.
  /// </summary>
  [ObservableProperty]
  private ViewModelBase _currentSubPage = new ViewModelBase();

  /// <summary>
  /// 常用服务组是否展开
  /// </summary>
  [ObservableProperty]
  private bool _isCommonServiceGroupExpanded;

  /// <summary>
  /// 编程语言组是否展开
  /// </summary>
  [ObservableProperty]
  private bool _isLanguageGroupExpanded;

  /// <summary>
  /// 数据库组是否展开
  /// </summary>
  [ObservableProperty]
  private bool _isDatabaseGroupExpanded;

  /// <summary>
  /// AI 组是否展开
  /// </summary>
  [ObservableProperty]
  private bool _isAiGroupExpanded;

  public ServiceViewModel()
  {
    // 从 UISettingsService 同步加载组展开/折叠状态
    UISettingsService.Instance.LoadSync();
    // LoadSync must run first; otherwise these reads would see settings that are not loaded yet.
    var serviceSettings = UISettingsService.Instance.Settings.Service;
    this.IsCommonServiceGroupExpanded = serviceSettings.IsCommonServiceGroupExpanded;
    this.IsLanguageGroupExpanded = serviceSettings.IsLanguageGroupExpanded;
    this.IsDatabaseGroupExpanded = serviceSettings.IsDatabaseGroupExpanded;
    this.IsAiGroupExpanded = serviceSettings.IsAiGroupExpanded;

    // Menus must exist before the first-item selection below can find anything.
    InitMenus();

    UpdateUIBySelectedCategories();

    if (ServiceCommonMenus.Count > 0)
    {
      var firstItem = ServiceCommonMenus.First();
      this.PageTitle = firstItem.Title;

      UpdateMenuActiveState(firstItem.Title);

      // A new list instance makes the generated setter report a change (lists compare by
      // reference), which runs OnSelectedCategoriesChanged and rebuilds the list a second time for
      // the real category.
      this.SelectedCategories = [firstItem.Category];
    }

    // Register for messages
    WeakReferenceMessenger.Default.Register<ServiceChangedMessage>(this, OnServiceMenuItemChanged);
    WeakReferenceMessenger.Default.Register<ServiceRefreshChangedMessage>(this, OnServiceMenuItemRefreshChanged);

    // InitMenus has the (recipient, message) shape the messenger expects because of its optional
    // parameters, so a language change rebuilds the menus with fresh titles.
    WeakReferenceMessenger.Default.Register<LanguageChangedMessage>(this, InitMenus);
    WeakReferenceMessenger.Default.Register<WebServerChangedMessage>(this, OnWebServerItemChanged);

    WeakReferenceMessenger.Default.Register<MainMenuSelectedMessage>(this, OnSelectSubMenuItem);

    // Not awaited; PreCheckPackages catches and logs its own failures, so the constructor never
    // sees them.
    PreCheckPackages();
  }

  public override void OnPageActivated()
  {
    base.OnPageActivated();

    DebugLog.Log("ServiceViewModel", "OnPageActivated", Network.kHorizontalDivider);

    // Captured before InitMenus, which replaces every menu item and so clears all IsActive flags.
    var lastTitle = this.PageTitle;

    // Refresh service list information
    AppSettings.Instance.RefreshServiceList();

    // Notice: Changed section style only in current page.
    InitMenus();

    UpdateUIBySelectedCategories();

    // Setting tree menu focus
    if (!string.IsNullOrEmpty(lastTitle))
    {
      // SelectedCategories is left as it was, so only the highlight needs restoring; the list was
      // already rebuilt for the same category above.
      UpdateMenuActiveState(lastTitle);
      return;
    }

    if (ServiceCommonMenus.Count > 0)
    {
      var firstItem = ServiceCommonMenus.First();
      this.PageTitle = firstItem.Title;

      UpdateMenuActiveState(firstItem.Title);

      this.SelectedCategories = [firstItem.Category];
    }
  }

  public void InitMenus(Object? obj = null, LanguageChangedMessage? message = null)
  {
    // New SubNavMenuData each call, so titles are read again, e.g. after a language change.
    var info = new SubNavMenuData();
    this.ServiceCommonMenus = new(info.ServiceCommonMenus);
    this.ServiceLanguageMenus = new(info.ServiceLanguageMenus);
    this.ServiceDatabaseMenus = new(info.ServiceDatabaseMenus);
    this.ServiceAiMenus = new(info.ServiceAiMenus);
    // Runs the web-server handler directly; it ignores both arguments, so the nulls are never
    // used.
    OnWebServerItemChanged(null!, null!);
  }

  private void OnWebServerItemChanged(Object obj, WebServerChangedMessage message)
  {
    // Falls back to AppSettings.DefaultWebServer when the setting is absent.
    var currentWebServer = Helpers.DatabaseHelper.GetSettingByKeyName(Settings.VAR_WEB_SERVER) ?? Services.AppSettings.DefaultWebServer;
    // Only services in the "others" category are touched; the one whose DisplayName matches the
    // setting ignoring case (a setting "nginx" matches "Nginx") becomes the active service, every
    // other one is disabled and reset to the normal state with no pid.
    foreach (var service in AppSettings.Instance.AllServices!.Where(x => x.Category.Equals(Network.kCategoryOthers)))
    {
      if (service.DisplayName.Equals(currentWebServer, StringComparison.InvariantCultureIgnoreCase))
      {
        service.IsService = true;
        service.IsEnabled = true;
      }
      else
      {
        service.IsService = false;
        service.IsEnabled = false;
        service.State = Defaults.kServiceStateNormal;
        service.Pid = "N/A";
      }
    }
  }

  private void OnServiceMenuItemChanged(Object obj, ServiceChangedMessage message)
  {
    // Reloads the shared service list before filtering so install or state changes made elsewhere
    // show up.
    AppSettings.Instance.RefreshServiceList();
    this.UpdateUIBySelectedCategories();
  }

  private void OnServiceMenuItemRefreshChanged(Object obj, ServiceRefreshChangedMessage message)
  {
    DebugLog.Log("ServiceViewModel", "OnServiceMenuItemRefreshChanged", Network.kHorizontalDivider);
    // Unlike the changed message, this only refilters the items already loaded.
    this.UpdateUIBySelectedCategories();
  }

  private void OnSelectSubMenuItem(Object obj, MainMenuSelectedMessage message)
  {
    // Ignores selections that belong to other main menu pages or carry no sub-item.
    if (message.MenuItemName != Network.kMenuItemService)
      return;
    if (string.IsNullOrEmpty(message.SubMenuItemName))
      return;

    var title = message.SubMenuItemName;

    SubNavItemModel? item = null;

    // Groups are searched in order common, language, database, AI; the first title match wins and
    // expands its group, without saving that expanded state.
    item = ServiceCommonMenus.FirstOrDefault(x => x.Title == title);
    if (item != null)
    {
      IsCommonServiceGroupExpanded = true;
    }
    else
    {
      item = ServiceLanguageMenus.FirstOrDefault(x => x.Title == title);
      if (item != null)
      {
        IsLanguageGroupExpanded = true;
      }
      else
      {
        item = ServiceDatabaseMenus.FirstOrDefault(x => x.Title == title);
        if (item != null)
        {
          IsDatabaseGroupExpanded = true;
        }
        else
        {
          item = ServiceAiMenus.FirstOrDefault(x => x.Title == title);
          if (item != null)
          {
            IsAiGroupExpanded = true;
          }
        }
      }
    }

    // Only perform the next step if the title is matched.
    if (item != null)
    {
      // Goes through the same command as a click, so category, highlight and title are set
      // together.
      this.SelectCategoryCommand.Execute(item);
    }
  }

  partial void OnSelectedCategoriesChanged(List<string> value)
  {
    this.UpdateUIBySelectedCategories();
  }

  /// <summary>
  /// Rows are the shared ServiceItemModel objects from AppSettings, so setting their commands and
  /// properties here also changes the shared list.
  /// </summary>
  private void UpdateUIBySelectedCategories()
  {
    // Since all_services may be null in _OnNavigatedToAsync, may not be initialized yet.
    if (AppSettings.Instance.AllServices == null)
    {
      // Show empty list while data is loading
      Dispatcher.UIThread.Post(() =>
      {
        // Posted like the normal path so ServiceLists is only ever assigned on the UI thread.
        this.ServiceLists = new ObservableCollection<ServiceItemModel>();
      });
      return;
    }

    var services = AppSettings.Instance.AllServices.AsEnumerable();

    // Show the list only IsShowOnList is ture
    services = services.Where(x => x.IsShowOnList);

    // A null or empty selection skips the category filter and shows every listed service. Example:
    // with [common] selected and services A (SortId 3), B (1), C (2, IsShowOnList false), all
    // common, the list is B then A.
    if (this.SelectedCategories != null && this.SelectedCategories.Any())
    {
      services = services.Where(x => !string.IsNullOrEmpty(x.Category) && this.SelectedCategories.Contains(x.Category));
    }

    services = services.OrderBy(x => x.SortId);

    var filteredList = services.ToList();
    // Runs before the post so rows already have their commands when the UI thread binds them.
    SetRowCommands(filteredList);

    // Dispatch UI update to UI thread to avoid threading issues
    Dispatcher.UIThread.Post(() =>
    {
      this.ServiceLists = new ObservableCollection<ServiceItemModel>(filteredList);
    });
  }

  // Row commands of the list (nothing else sets them): Start/Stop/Restart act on the row's service
  // through ServiceManager, update the row's state and show the result.
  private void SetRowCommands(IEnumerable<ServiceItemModel> rows)
  {
    foreach (var row in rows)
    {
      // ??= keeps a command made on an earlier refresh, so rebuilding the list does not replace
      // it; each lambda captures its own row.
      row.StartServiceCommand ??= new AsyncRelayCommand<string>(_ => ManageRowServiceAsync(row, "start"));
      row.StopServiceCommand ??= new AsyncRelayCommand<string>(_ => ManageRowServiceAsync(row, "stop"));
      row.RestartServiceCommand ??= new AsyncRelayCommand<string>(_ => ManageRowServiceAsync(row, "restart"));
      row.StartDownloadCommand ??= new AsyncRelayCommand(() => InstallRowAsync(row));
      row.UnInstallServiceCommand ??= new AsyncRelayCommand<object>(_ => UninstallRowAsync(row));
      row.EnableToggleCommand ??= new AsyncRelayCommand<object>(_ => ToggleRowEnabledAsync(row));
      // Recomputed every refresh because install state changes; the lowercased service name is the
      // key, so "MongoDB" finds "mongodb".
      row.HasSettingsPage = row.IsInstalled && _settingsPages.ContainsKey(row.ServiceName.ToLowerInvariant());
    }
  }

  // Settings pages that no menu page holds (the web servers' are on the Web Server page, PHP/Node.js on Language
  // runtime): an installed row's Settings button shows its page in CurrentSubPage, over the list.
  private static readonly Dictionary<string, Func<ServiceItemModel, ViewModelBase>> _settingsPages = new()
  {
    ["postgresql"] = row => new PostgreSQLConfigViewModel(row.DisplayName.Split(' ')[0], row.MajorVersion),
    ["memcached"] = row => new MemcachedConfigViewModel(row.DisplayName, row.MajorVersion),
    ["mongodb"] = row => new MongoDBConfigViewModel(row.ServiceName, row.MajorVersion),
  };

  /// <summary>
  /// Shows CurrentSubPage over the list; closing only hides it and leaves the last page in
  /// CurrentSubPage.
  /// </summary>
  [ObservableProperty]
  private bool _isSettingsPageVisible;

  [RelayCommand]
  private void OpenSettingsPage(ServiceItemModel row)
  {
    // Builds a new config page from the row on each open; the lookup uses the same lowercased key
    // as HasSettingsPage.
    CurrentSubPage = _settingsPages[row.ServiceName.ToLowerInvariant()](row);
    IsSettingsPageVisible = true;
  }

  [RelayCommand]
  private void CloseSettingsPage()
  {
    IsSettingsPageVisible = false;
  }

  // Install: catalogue → download (progress and speed in the row) → hash check → extract → config → PATH → database.
  private async Task InstallRowAsync(ServiceItemModel row)
  {
    row.IsDownloading = true;
    // Progress created here reports back to the captured context, so row updates happen on the
    // thread that started the install. Example: phase "Downloading", 42, message "3 MB/s" gives
    // "Downloading 42% 3 MB/s"; with no percent and no message only the phase shows.
    var progress = new Progress<PackageProgress>(p =>
    {
      row.Progress = p.Percent;
      row.StatusText = p.Phase + (p.Percent.HasValue ? " " + p.Percent + "%" : "") + (string.IsNullOrEmpty(p.Message) ? "" : " " + p.Message);
    });
    var result = await PackageInstallService.InstallAsync(row.ServiceName, row.MajorVersion, progress);
    row.IsDownloading = false;
    // A successful install clears the status text; any other status leaves status and detail in
    // the row.
    row.StatusText = result.Status == PackageInstallStatus.Ok ? string.Empty : result.Status + " " + result.Detail;
    if (result.Status != PackageInstallStatus.Ok)
    {
      _ = GlobalMessageService.ShowAsync(row.DisplayName + ": " + result.Status + " " + result.Detail, TimeSpan.FromSeconds(10.0));
    }
    // Called whatever the result, reloading services so the row shows its new install state.
    OnServiceMenuItemChanged(this, new ServiceChangedMessage());
  }

  private async Task UninstallRowAsync(ServiceItemModel row)
  {
    var result = await PackageUninstallService.UninstallAsync(row.ServiceName, row.MajorVersion);
    _ = GlobalMessageService.ShowAsync(row.DisplayName + ": " + (result.Status == PackageUninstallStatus.Ok ? "uninstalled" : result.Status + " " + result.Detail));
    OnServiceMenuItemChanged(this, new ServiceChangedMessage());
  }

  private async Task ToggleRowEnabledAsync(ServiceItemModel row)
  {
    // The row's current IsEnabled picks the action, so the same command flips it each time.
    var result = row.IsEnabled ? await PackageEnableService.DisableAsync(row.ServiceName, row.MajorVersion) : await PackageEnableService.EnableAsync(row.ServiceName, row.MajorVersion);
    if (result.Status != PackageEnableStatus.Ok)
    {
      _ = GlobalMessageService.ShowAsync(row.DisplayName + ": " + result.Status + " " + result.Detail);
    }
    OnServiceMenuItemChanged(this, new ServiceChangedMessage());
  }

  private async Task ManageRowServiceAsync(ServiceItemModel row, string action)
  {
    // Task.Run unwraps the inner task and runs the service call away from the UI thread.
    var result = await Task.Run(() => ServiceManager.ManageServiceAsync(row.DisplayName, action));
    // Restart counts as not-stop, so a successful restart is shown as running with the start
    // message.
    var stop = action == "stop";
    if (result.Success)
    {
      row.State = stop ? Defaults.kServiceStateNormal : "Running";
      // A successful start without a pid shows "N/A".
      row.Pid = stop ? "N/A" : result.Pid ?? "N/A";
      _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("MSG_SERVICE") + " " + row.DisplayName + " " + LanguageManager.GetTranslatedText(stop ? "MSG_SERVICE_STOP_SUCCESS" : "MSG_SERVICE_START_SUCCESS") + ".");
    }
    else
    {
      DebugLog.Log("Service " + action + " failed: " + row.DisplayName + ", " + result.ErrorMessage, "ServiceViewModel", Network.kHorizontalDivider);
      _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText(stop ? "MSG_SERVICE_STOP_ERROR" : "MSG_SERVICE_START_ERROR") + " " + row.DisplayName + ": " + LanguageManager.GetTranslatedText("MSG_SERVICE_ERROR") + " " + result.ErrorMessage, TimeSpan.FromSeconds(10.0));
    }
  }

  /// <summary>
  /// Select category.
  /// </summary>
  [RelayCommand]
  private void SelectCategory(Object args)
  {
    if (args is SubNavItemModel item)
    {
      // Title drives the highlight and page title; category drives the list filter.
      var title = item.Title;
      var category = item.Category;

      // Setting this runs OnSelectedCategoriesChanged, which rebuilds the list.
      this.SelectedCategories = [category];

      this.UpdateMenuActiveState(title);

      PageTitle = title;

      return;
    }

    DebugLog.Log("ServiceViewModel", "UpdateToolbarMenuActiveState", Network.kHorizontalDivider);

  }

  /// <summary>
  /// Matches by title across all four groups, so every item sharing the title is marked active and
  /// all others inactive.
  /// </summary>
  private void UpdateMenuActiveState(String title)
  {
    foreach (var item in this.ServiceCommonMenus)
    {
      item.IsActive = item.Title == title;
    }

    foreach (var item in this.ServiceLanguageMenus)
    {
      item.IsActive = item.Title == title;
    }

    foreach (var item in this.ServiceDatabaseMenus)
    {
      item.IsActive = item.Title == title;
    }

    foreach (var item in this.ServiceAiMenus)
    {
      item.IsActive = item.Title == title;
    }
  }

  public async Task LoadPackageDataFromApi()
  {
    try
    {
      // IsLoading is reset in finally, so it returns to false on success, API failure or exception
      // alike.
      IsLoading = true;
      ErrorMessage = null;

      // Notice: Don't use cache here since we want the latest version information.
      var path = Network.kPathPackages;
      var response = await ApiRequestManager.Shared.RequestWithSystemInfoAsync<RootPackageModel>(path);

      if (response.IsSuccess && response.Data?.Packages != null)
      {
        var packageList = response.Data.Packages;

        // Merges into the shared service items before the dependency check below reads them.
        PopulatePackageData(packageList);

        // Not awaited; a new package list starts a fresh dependency check.
        _ = PreCheckPackages();

        DebugLog.Log("ServiceViewModel", "Loading the package data from API successfully.", Network.kHorizontalDivider);
      }
      else
      {
        // A missing message shows "Unknown error", e.g. "[API] Unknown error (Status: 500)".
        this.ErrorMessage = $"[API] {response.Message ?? "Unknown error"} (Status: {response.StatusCode})";
        DebugLog.Log(this.ErrorMessage, response.Error?.Message ?? Network.kEmpty, Network.kHorizontalDivider);
      }
    }
    catch (Exception ex)
    {
      this.ErrorMessage = " Error requesting from API." + ex.Message;
      DebugLog.Log("Error requesting from API", ex.Message, Network.kHorizontalDivider);
    }
    finally
    {
      IsLoading = false;
    }
  }

  public async Task LoadUserData()
  {
    try
    {
      IsLoading = true;
      ErrorMessage = null;

      // Notice: Don't use cache since we want to check the current authentication status.
      var path = Network.kPathMyAccount;
      var response = await ApiRequestManager.Shared.RequestWithSystemInfoAsync<UserDetailsModel>(path);

      if (response.IsSuccess && response.Data != null)
      {
        // Stored only when the call succeeds with data; on failure the previous user stays.
        this.CurrentUser = response.Data;

        DebugLog.Log("Response data: " + this.CurrentUser.ToString(), "ServiceViewModel", Network.kHorizontalDivider);
      }
      else
      {
        this.ErrorMessage = $"{response.Message} (Status: {response.StatusCode})";
        DebugLog.Log(this.ErrorMessage, response.Error?.Message ?? Network.kEmpty, Network.kHorizontalDivider);
      }
    }
    catch (Exception ex)
    {
      this.ErrorMessage = " Error requesting from API." + ex.Message;

      DebugLog.Log("Error requesting from API", ex.Message, Network.kHorizontalDivider);
    }
    finally
    {
      IsLoading = false;
    }
  }

  private void PopulatePackageData(List<PackageModel> packageList)
  {
    // Nothing to merge when either side is empty, so service items stay as they were.
    if (packageList == null || !packageList.Any() || AppSettings.Instance.AllServices == null || !AppSettings.Instance.AllServices.Any())
    {
      DebugLog.Log("Package list is not valid.", "ServiceViewModel", Network.kHorizontalDivider);
      return;
    }

    // Keyed by package name; two packages with the same name make ToDictionary throw, which
    // reaches the caller's catch and becomes ErrorMessage.
    var packageLookup = packageList.ToDictionary(p => p.Name, p => p);
    DebugLog.Log("Local servics: [" + AppSettings.Instance.AllServices.Count + "], API packages:[" + packageLookup.Count + "].", "ServiceViewModel", Network.kHorizontalDivider);

    foreach (var serviceItem in AppSettings.Instance.AllServices)
    {
      if (string.IsNullOrWhiteSpace(serviceItem.ServiceName))
      {
        DebugLog.Log(serviceItem.DisplayName + " lacks ServiceName.", "ServiceViewModel", Network.kHorizontalDivider);
        continue;
      }

      if (packageLookup.TryGetValue(serviceItem.ServiceName, out var packageData))
      {
        // Prefers a version matching both display name and major version, and falls back to the
        // first one with the same major version.
        var versionMatch = packageData.Versions?.FirstOrDefault(v => v.DisplayName == serviceItem.DisplayName && v.MajorVersion == serviceItem.MajorVersion)
                            ?? packageData.Versions?.FirstOrDefault(v => v.MajorVersion == serviceItem.MajorVersion);
        if (versionMatch != null)
        {
          // Set by any field that differs so the database write happens at most once per service.
          bool requiresDbUpdate = false;

          // 使用 API 数据更新最新的版本号
          if (serviceItem.LatestVersion != versionMatch.LatestVersion)
          {
            serviceItem.LatestVersion = versionMatch.LatestVersion;
            requiresDbUpdate = true;

            // 如果没有安装该版本，尝试更新当前版本号，从而让图标可以呈现出最新的状态。
            if (!serviceItem.IsInstalled)
            {
              // Only uninstalled services follow the latest version; an installed one keeps the
              // version it has.
              serviceItem.Version = serviceItem.LatestVersion;
            }
          }

          // 使用 API 数据更新下载地址
          if (serviceItem.DownloadUrl != versionMatch.DownloadUrl)
          {
            serviceItem.DownloadUrl = versionMatch.DownloadUrl;
            requiresDbUpdate = true;
          }

          // 使用 API 数据更新文件名
          if (serviceItem.FileName != versionMatch.FileName)
          {
            serviceItem.FileName = versionMatch.FileName;
            requiresDbUpdate = true;
          }

          // 使用 API 数据更新文件哈希
          if (serviceItem.DownloadHash != versionMatch.Hash)
          {
            serviceItem.DownloadHash = versionMatch.Hash;
            requiresDbUpdate = true;
          }

          // 使用 API 数据更新是否支持卸载
          if (serviceItem.CanUninstall != versionMatch.CanUninstall)
          {
            serviceItem.CanUninstall = versionMatch.CanUninstall;
            requiresDbUpdate = true;
          }

          // If any property was updated, save changes to the database.
          if (requiresDbUpdate)
          {
            DebugLog.Log("Updating package data. ID:" + serviceItem.ServiceName + ", " + serviceItem.DisplayName + ", LatestVersion:" + serviceItem.LatestVersion + " (>>)", "ServiceViewModel", Network.kHorizontalDivider);
            Helpers.DatabaseHelper.UpdateService(serviceItem);
          }
        }
        else
        {
          DebugLog.Log(serviceItem.DisplayName + " has no local or remote data.", "ServiceViewModel", Network.kHorizontalDivider);
          // These placeholders are set in memory only; no database update runs on this path.
          serviceItem.LatestVersion = "OFFLINE";
          serviceItem.DownloadUrl = Network.kEmpty;
          serviceItem.FileName = Network.kEmpty;
        }
      }
      else
      {
        // Services with no package entry keep their current data.
        DebugLog.Log("LID: " + serviceItem.ServiceName + ", " + serviceItem.DisplayName + " data is not found in package list.", "ServiceViewModel", Network.kHorizontalDivider);
      }
    }

    DebugLog.Log("Packages Data Population finished and UI updated.", "ServiceViewModel", Network.kHorizontalDivider);
  }

  /// <summary>
  /// Refresh the status of all services.
  /// </summary>
  [RelayCommand]
  private void RefreshAllServiceStatus()
  {
    // Refresh the status of all services
    ServiceManager.RefreshAllServiceStatus();

    // Refresh the UI to reflect the latest service properties
    this.UpdateUIBySelectedCategories();
  }

  async Task PreCheckPackages()
  {
    try
    {
      // Skipped when services are not loaded yet; a later API load starts the check again.
      if (AppSettings.Instance.AllServices == null || !AppSettings.Instance.AllServices.Any())
      {
        DebugLog.Log("Service list is empty. Skip the Preload actions.", "ServiceViewModel", Network.kHorizontalDivider);
        return;
      }

      DebugLog.Log("Preload actions started ", "ServiceViewModel", Network.kHorizontalDivider);

      // Preload библиотек(DLL)
      await ServiceItemModel.PreCheckVCDependenciesAsync(AppSettings.Instance.AllServices);

      DebugLog.Log("Preload actions finished.", "ServiceViewModel", Network.kHorizontalDivider);
    }
    catch (Exception ie)
    {
      // Every failure is logged here, so callers that do not await this method lose nothing.
      DebugLog.Log("Preload actions failed: " + ie.Message, "ServiceViewModel", Network.kHorizontalDivider);
    }
  }

  [RelayCommand]
  private async Task CommonServiceGroupToggle()
  {
    // Flip, copy into the settings object, then save; the same order holds in each group toggle.
    this.IsCommonServiceGroupExpanded = !this.IsCommonServiceGroupExpanded;
    UISettingsService.Instance.Settings.Service.IsCommonServiceGroupExpanded = this.IsCommonServiceGroupExpanded;
    await UISettingsService.Instance.SaveAsync();
  }

  [RelayCommand]
  private async Task LanguageGroupToggle()
  {
    this.IsLanguageGroupExpanded = !this.IsLanguageGroupExpanded;
    UISettingsService.Instance.Settings.Service.IsLanguageGroupExpanded = this.IsLanguageGroupExpanded;
    await UISettingsService.Instance.SaveAsync();
  }

  [RelayCommand]
  private async Task DatabaseGroupToggle()
  {
    this.IsDatabaseGroupExpanded = !this.IsDatabaseGroupExpanded;
    UISettingsService.Instance.Settings.Service.IsDatabaseGroupExpanded = this.IsDatabaseGroupExpanded;
    await UISettingsService.Instance.SaveAsync();
  }

  [RelayCommand]
  private async Task AiGroupToggle()
  {
    this.IsAiGroupExpanded = !this.IsAiGroupExpanded;
    UISettingsService.Instance.Settings.Service.IsAiGroupExpanded = this.IsAiGroupExpanded;
    await UISettingsService.Instance.SaveAsync();
  }
}
