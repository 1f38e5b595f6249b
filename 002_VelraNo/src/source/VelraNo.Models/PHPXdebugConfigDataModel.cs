using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    /// <summary>
    /// Xdebug 扩展的配置（Xdebug 3 的 xdebug.* 设置）。
    /// </summary>
    public partial class PHPXdebugConfigDataModel : ExtensionConfigInfo
    {
        /// <summary>xdebug.mode</summary>
        [ObservableProperty]
        private string _mode = "debug";

        /// <summary>xdebug.start_with_request</summary>
        [ObservableProperty]
        private string _startWithRequest = "trigger";

        /// <summary>xdebug.client_host</summary>
        [ObservableProperty]
        private string _clientHost = "127.0.0.1";

        /// <summary>xdebug.client_port (per PHP version, see PhpConfigurationService.InitPHPXDebugPort)</summary>
        [ObservableProperty]
        private string _clientPort = "9003";

        /// <summary>xdebug.log</summary>
        [ObservableProperty]
        private string _log = string.Empty;
    }
}
