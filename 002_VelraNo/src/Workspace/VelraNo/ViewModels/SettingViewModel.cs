/*
 * Backs the settings page with a translated title and "please select" prompt, a language list, and
 * a version list with a selected item for each of eight runtimes. Both texts are fetched once by
 * their field initializers when the view model is built. Each selection is a generated observable
 * property, so assigning it notifies bound controls.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Services;
using VelraNo.Helpers;
using VelraNo.Views;

namespace VelraNo.ViewModels
{
    public partial class SettingViewModel : ViewModelBase
    {
        // 界面属性
        [ObservableProperty] private string _pageTitle = LanguageManager.GetTranslatedText("SettingsPageTitle");

        /// <summary>
        /// Get-only, so items must be added or cleared in place.
        /// </summary>
        public ObservableCollection<VersionItem> LanguageList { get; } = [];

        [ObservableProperty] private VersionItem? _selectedLanguage;

        /// <summary>
        /// The collection raises change events on add and remove, but assigning a new collection
        /// through this setter raises none.
        /// </summary>
        public ObservableCollection<VersionItem> PhpVersions { get; set; } = [];

        [ObservableProperty] private string? _pleaseSelectText = LanguageManager.GetTranslatedText("PleaseSelect");

        /// <summary>
        /// Null means no version is chosen yet.
        /// </summary>
        [ObservableProperty] private VersionItem? _selectedPHPVersion;

        public ObservableCollection<VersionItem> NodeJsVersions { get; set; } = [];

        [ObservableProperty] private VersionItem? _selectedNodeJsVersion;

        public ObservableCollection<VersionItem> PythonVersions { get; set; } = [];

        [ObservableProperty] private VersionItem? _selectedPythonVersion;

        public ObservableCollection<VersionItem> GoVersions { get; set; } = [];

        [ObservableProperty] private VersionItem? _selectedGoVersion;

        public ObservableCollection<VersionItem> OpenJDKVersions { get; set; } = [];

        [ObservableProperty] private VersionItem? _selectedOpenJDKVersion;

        public ObservableCollection<VersionItem> NetSDKVersions { get; set; } = [];

        [ObservableProperty] private VersionItem? _selectedNetSDKVersion;

        public ObservableCollection<VersionItem> RubyVersions { get; set; } = [];

        [ObservableProperty] private VersionItem? _selectedRubyVersion;

        public ObservableCollection<VersionItem> RustVersions { get; set; } = [];

        /// <summary>
        /// Rust follows the same list-plus-selection pairing as the runtimes above.
        /// </summary>
        [ObservableProperty] private VersionItem? _selectedRustVersion;
    }
}
