/*
 * Holds one service version for display, pairing a raw display name with an install flag; the
 * DisplayName getter composes a suffix from that flag on every read.
 */
using Avalonia.Media;
using VelraNo;
using Avalonia;
using VelraNo.Services;
using Avalonia.Threading;
using VelraNo.Controls;
using System.Net.Sockets;

using VelraNo.Helpers;

namespace VelraNo.ViewModels
{
    /// <summary>
    /// 表示服务版本的视图模型
    /// </summary>
    public class VersionItem
    {
        /// <summary>
        /// Seed value, replaced by the constructor's DisplayName assignment.
        /// </summary>
        private string _displayName = Keys.NotInstalled.Get();

        /// <summary>
        /// 服务名
        /// </summary>
        public string ServiceName { get; set; }
        
        /// <summary>
        /// 版本显示名
        /// </summary>
        public string VersionDisplayName { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The translation is looked up on every read, even when IsInstalled is true and
                // the text goes unused.
                string notInstalledText = LanguageManager.GetTranslatedText(Keys.NotInstalledKey.Get());
                // Installed appends Keys.NotInstalled's value; otherwise the translated text is
                // wrapped between the open and close suffix keys.
                return _displayName + (IsInstalled ? Keys.NotInstalled.Get() : Keys.SuffixOpen.Get() + notInstalledText + Keys.SuffixClose.Get());
            }
            set
            {
                // Stores the raw name; the suffix is added only when read.
                _displayName = value;
            }
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public string VersionNumber { get; set; }

        /// <summary>
        /// 是否已安装
        /// </summary>
        public bool IsInstalled { get; set; }

        /// <summary>
        /// 状态图标
        /// </summary>
        public string StatusIcon { get; set; } = Keys.StopIcon.Get();

        /// <summary>
        /// 初始化服务版本的新实例
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <param name="displayName">版本显示名</param>
        /// <param name="majorVersion">版本号</param>
        /// <param name="isInstalled">是否已安装</param>
        /// <param name="statusIcon">状态图标</param>
        public VersionItem(string serviceName, string displayName, string majorVersion, bool isInstalled, string statusIcon = "stop")
        {
            ServiceName = serviceName;
            // IsInstalled is set later, but the getter reads it lazily, so this order is harmless.
            DisplayName = displayName;
            VersionDisplayName = displayName;
            VersionNumber = majorVersion;
            IsInstalled = isInstalled;
            // Overwrites the Keys.StopIcon initializer with the parameter, "stop" when omitted.
            StatusIcon = statusIcon;
        }
    }
}
