using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.ViewModels
{
    // The Settings page beside the runtime lists of SettingViewModel.cs: databases, web server, theme, start-up, paths
    // and updates; LoadData fills it from global_configs, each change is saved there at once (language and theme applied).
    public partial class SettingViewModel
    {
        public ObservableCollection<VersionItem> MySQLVersions { get; } = [];
        [ObservableProperty] private VersionItem? _selectedMySQLVersion;
        public ObservableCollection<VersionItem> MariaDBVersions { get; } = [];
        [ObservableProperty] private VersionItem? _selectedMariaDBVersion;
        public ObservableCollection<VersionItem> PostgreSQLVersions { get; } = [];
        [ObservableProperty] private VersionItem? _selectedPostgreSQLVersion;
        public ObservableCollection<VersionItem> MongoDBVersions { get; } = [];
        [ObservableProperty] private VersionItem? _selectedMongoDBVersion;
        public ObservableCollection<VersionItem> SQLServerVersions { get; } = [];
        [ObservableProperty] private VersionItem? _selectedDefaultSQLServerVersion;
        public ObservableCollection<VersionItem> WebServers { get; } = [];
        [ObservableProperty] private VersionItem? _selectedWebServer;

        public string[] Themes { get; } = [GlobalConfig.LightValue, "dark"];
        [ObservableProperty] private string? _selectedTheme;
        [ObservableProperty] private bool _autoRunServicesAfterStart;
        [ObservableProperty] private bool _autoSaveShutdownServicesStatus;
        [ObservableProperty] private bool _autoBackupServicesConfiguration;
        [ObservableProperty] private bool _softwareUpdate;
        [ObservableProperty] private bool _allowBetaUpgrade;
        [ObservableProperty] private string? _developmentPath;
        [ObservableProperty] private string? _projectPath;

        private bool _loading;

        // property -> the global_configs setting that holds it
        private static readonly Dictionary<string, string> SettingOf = new()
        {
            [nameof(SelectedTheme)] = GlobalConfig.CurrentAppTheme,
            [nameof(AutoRunServicesAfterStart)] = GlobalConfig.GlobalAutoRunServicesAfterStart,
            [nameof(AutoSaveShutdownServicesStatus)] = GlobalConfig.GlobalAutoSaveShutdownServicesStatus,
            [nameof(AutoBackupServicesConfiguration)] = GlobalConfig.GlobalAutoBackupServicesConfiguration,
            [nameof(SoftwareUpdate)] = GlobalConfig.GlobalSoftwareUpdate,
            [nameof(AllowBetaUpgrade)] = GlobalConfig.GlobalAllowBetaUpgrade,
            [nameof(DevelopmentPath)] = GlobalConfig.CurrentGeneralDesktopRestartPathForDevelopment,
            [nameof(ProjectPath)] = GlobalConfig.CurrentGeneralDesktopRestartPathForProject,
        };

        public void LoadData()
        {
            _loading = true;
            try
            {
                var resources = typeof(LanguageManager).Assembly.GetManifestResourceNames();
                LanguageList.Clear();
                foreach (var language in LanguageManager.SupportedLanguages.Where(l => resources.Contains($"VelraNo.Assets/Strings/{l.VersionNumber}.json")))
                    LanguageList.Add(language);
                SelectedLanguage = LanguageList.FirstOrDefault(l => l.VersionNumber == LanguageManager.CurrentLanguageCode);

                SelectedPHPVersion = Fill(PhpVersions, "php");
                SelectedNodeJsVersion = Fill(NodeJsVersions, "nodejs");
                SelectedPythonVersion = Fill(PythonVersions, "python");
                SelectedGoVersion = Fill(GoVersions, "go");
                SelectedOpenJDKVersion = Fill(OpenJDKVersions, "java");
                SelectedNetSDKVersion = Fill(NetSDKVersions, "netsdk");
                SelectedRubyVersion = Fill(RubyVersions, "ruby");
                SelectedRustVersion = Fill(RustVersions, "rust");
                SelectedMySQLVersion = Fill(MySQLVersions, "mysql");
                SelectedMariaDBVersion = Fill(MariaDBVersions, "mariadb");
                SelectedPostgreSQLVersion = Fill(PostgreSQLVersions, "postgresql");
                SelectedMongoDBVersion = Fill(MongoDBVersions, "mongodb");
                SQLServerVersions.Clear();
                foreach (var item in DatabaseHelper.GetSQLServerVersionList()) SQLServerVersions.Add(item);
                SelectedDefaultSQLServerVersion = SQLServerVersions.FirstOrDefault(v => v.VersionNumber == DatabaseHelper.GetSettingValueByName(GetDefaultVersionNameByServiceName("sqlserver")));

                WebServers.Clear();
                foreach (var server in new[] { Constants.NGINX, Constants.APACHE, Constants.CADDY })
                    foreach (var item in DatabaseHelper.GetServiceVersionList(server).Take(1)) WebServers.Add(item);
                SelectedWebServer = WebServers.FirstOrDefault(w => string.Equals(w.ServiceName, DatabaseHelper.GetSettingValueByName(Constants.kSettingWebServer), StringComparison.OrdinalIgnoreCase));

                SelectedTheme = DatabaseHelper.GetSettingValueByName(GlobalConfig.CurrentAppTheme);
                AutoRunServicesAfterStart = IsOn(GlobalConfig.GlobalAutoRunServicesAfterStart);
                AutoSaveShutdownServicesStatus = IsOn(GlobalConfig.GlobalAutoSaveShutdownServicesStatus);
                AutoBackupServicesConfiguration = IsOn(GlobalConfig.GlobalAutoBackupServicesConfiguration);
                SoftwareUpdate = IsOn(GlobalConfig.GlobalSoftwareUpdate);
                AllowBetaUpgrade = IsOn(GlobalConfig.GlobalAllowBetaUpgrade);
                DevelopmentPath = DatabaseHelper.GetSettingValueByName(GlobalConfig.CurrentGeneralDesktopRestartPathForDevelopment);
                ProjectPath = DatabaseHelper.GetSettingValueByName(GlobalConfig.CurrentGeneralDesktopRestartPathForProject);
            }
            finally
            {
                _loading = false;
            }
        }

        private static bool IsOn(string name) => DatabaseHelper.GetSettingValueByName(name) == "1";

        // the installed versions of a service; the selected one is its stored default version
        private static VersionItem? Fill(ObservableCollection<VersionItem> list, string serviceName)
        {
            list.Clear();
            foreach (var item in DatabaseHelper.GetServiceVersionList(serviceName)) list.Add(item);
            var current = DatabaseHelper.GetSettingValueByName(GetDefaultVersionNameByServiceName(serviceName));
            return list.FirstOrDefault(v => v.VersionNumber == current);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_loading || e.PropertyName is null) return;

            if (e.PropertyName == nameof(SelectedLanguage) && SelectedLanguage is { } language)
            {
                DatabaseHelper.UpsertSettingByKeyName(GlobalConfig.CurrentLanguageKey, language.VersionNumber);
                LanguageManager.LoadLanguage(language.VersionNumber);
                PageTitle = LanguageManager.GetTranslatedText("SettingsPageTitle");
                PleaseSelectText = LanguageManager.GetTranslatedText("PleaseSelect");
            }
            else if (e.PropertyName == nameof(SelectedWebServer) && SelectedWebServer is { } webServer)
            {
                DatabaseHelper.UpsertSettingByKeyName(Constants.kSettingWebServer, webServer.ServiceName);
            }
            else if (SettingOf.TryGetValue(e.PropertyName, out var setting))
            {
                var value = GetType().GetProperty(e.PropertyName)!.GetValue(this);
                DatabaseHelper.UpsertSettingByKeyName(setting, value is bool on ? (on ? "1" : GlobalConfig.TurnOff) : value?.ToString() ?? string.Empty);
                if (e.PropertyName == nameof(SelectedTheme)) ApplyTheme(SelectedTheme);
            }
            else if (e.PropertyName.StartsWith("Selected") && GetType().GetProperty(e.PropertyName)!.GetValue(this) is VersionItem version)
            {
                _ = SaveDefaultVersionAsync(version);
            }
        }

        /// <summary>Applies a stored theme (current_app_theme): dark, else light; at each change and at start.</summary>
        public static void ApplyTheme(string? theme)
        {
            if (Application.Current is { } app)
                app.RequestedThemeVariant = theme == "dark" ? ThemeVariant.Dark : ThemeVariant.Light;
        }

        private static async Task SaveDefaultVersionAsync(VersionItem version)
        {
            try
            {
                await UpdateDefaultVersionForService(version.ServiceName, version.VersionNumber);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Settings] default version of {version.ServiceName} -> {version.VersionNumber}: {ex.Message}", "SaveDefaultVersionAsync", "SettingViewModel");
            }
        }
    }
}
