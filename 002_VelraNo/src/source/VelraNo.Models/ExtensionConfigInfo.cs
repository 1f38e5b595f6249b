using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    /// <summary>
    /// 单个 PHP 扩展的配置（是否启用、当前版本是否可用）。
    /// Saved per version as JSON in the setting <c>php_&lt;ext&gt;_&lt;version&gt;_config_json</c>.
    /// </summary>
    public partial class ExtensionConfigInfo : ObservableObject
    {
        /// <summary>
        /// Whether the extension is loaded by the generated php.ini.
        /// </summary>
        [ObservableProperty]
        private bool _extensionEnabled;

        /// <summary>
        /// Whether the extension exists for the current PHP version (see PhpExtensions.IsSupported).
        /// </summary>
        [ObservableProperty]
        private bool _isAvailable = true;
    }
}
