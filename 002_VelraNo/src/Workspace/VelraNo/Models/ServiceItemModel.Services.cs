using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    // One row of the `services` table: a package version and, when it is a service, its run state.
    public partial class ServiceItemModel
    {
        [ObservableProperty] private string _serviceName = string.Empty;
        [ObservableProperty] private string _displayName = string.Empty;
        [ObservableProperty] private string _category = string.Empty;
        [ObservableProperty] private string _majorVersion = string.Empty;
        [ObservableProperty] private bool _isInstalled;
        [ObservableProperty] private bool _isShowOnList;
        [ObservableProperty] private bool _isService;
        [ObservableProperty] private int _sortId;
        // VIP-only package row (the bridge lists it; the catalogue sets none here)
        [ObservableProperty] private bool _isVip;
        [ObservableProperty] private string _state = string.Empty;
        [ObservableProperty] private bool _canUninstall;
        // the Services page shows a Settings button (ServiceViewModel.OpenSettingsPage)
        [ObservableProperty] private bool _hasSettingsPage;

        // Download information filled from the package catalogue.
        [ObservableProperty] private string _downloadUrl = string.Empty;
        [ObservableProperty] private string _fileName = string.Empty;
        [ObservableProperty] private string _downloadHash = string.Empty;

        public ServiceItemModel()
        {
        }

        // The Dashboard's cards read the run state as ServiceStatus; the config frame offers Start on a row that doesn't run.
        partial void OnStateChanged(string value) { ServiceStatus = value; IsStartServiceButtonVisible = value != VelraNo.Services.ServiceConstants.ServiceStarted; }

        // Argument order follows the columns of the services INSERT (… is_enabled, is_installed,
        // is_show_on_list, is_service, pid, sort_id, state, can_uninstall).
        public ServiceItemModel(string serviceName, string displayName, string category, string version,
            string latestVersion, string majorVersion, bool isEnabled, bool isInstalled, bool isShowOnList,
            bool isService, string pid, int sortId, string state, bool canUninstall)
        {
            _serviceName = serviceName;
            _displayName = displayName;
            _category = category;
            Version = version;
            LatestVersion = latestVersion;
            _majorVersion = majorVersion;
            IsEnabled = isEnabled;
            _isInstalled = isInstalled;
            _isShowOnList = isShowOnList;
            _isService = isService;
            Pid = pid;
            _sortId = sortId;
            State = state;
            _canUninstall = canUninstall;
        }
    }
}
