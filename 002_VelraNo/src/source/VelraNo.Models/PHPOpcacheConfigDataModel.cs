using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    /// <summary>
    /// OPcache 扩展的配置（[opcache] 段）。
    /// </summary>
    public partial class PHPOpcacheConfigDataModel : ExtensionConfigInfo
    {
        /// <summary>opcache.enable_cli</summary>
        [ObservableProperty]
        private bool _enableCli;

        /// <summary>opcache.memory_consumption (MB)</summary>
        [ObservableProperty]
        private string _memoryConsumption = "128";

        /// <summary>opcache.interned_strings_buffer (MB)</summary>
        [ObservableProperty]
        private string _internedStringsBuffer = "8";

        /// <summary>opcache.max_accelerated_files</summary>
        [ObservableProperty]
        private string _maxAcceleratedFiles = "10000";

        /// <summary>opcache.revalidate_freq (seconds)</summary>
        [ObservableProperty]
        private string _revalidateFreq = "2";
    }
}
