/*
 * Holds the display data for one service card: its name, description, main version and a list of
 * version entries, each with its own started flag. Only the card's IsStarted and each entry's
 * IsStarted raise change notifications. The other properties are plain auto-properties, so a view
 * bound to them will not refresh if they change later. The card's flag and the entries' flags are
 * separate fields, and nothing here keeps them in step.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    public class ServiceMonitorCardModel:ObservableObject
    {
        private bool _isStarted;

        /// <summary>
        /// 服务名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 服务版本列表集合
        /// </summary>
        public ObservableCollection<ServiceVersionInfo> VersionInfos { get; set; } = new();
        /// <summary>
        /// 服务描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 服务主版本
        /// </summary>
        public string MajorVersion { get; set; }
        /// <summary>
        /// 是否显示版本列表
        /// </summary>
        public bool IsShowList 
        { 
            // Plain auto-property with no notification, so toggling it after binding does not show
            // or hide the list in the view.
            get;
            set;
        }
        /// <summary>
        /// 是否已经启动
        /// </summary>
        public bool IsStarted 
        {
            get => _isStarted;
            set
            {
                // The setter raises PropertyChanged on every assignment, even when the new value
                // equals the old one.
                _isStarted = value;
                OnPropertyChanged(nameof(IsStarted));
            }
        }
    }
    public class ServiceVersionInfo : ObservableObject
    {
        private bool _isStarted;

        public string Name { get; set; }

        /// <summary>
        /// 是否已经启动
        /// </summary>
        public bool IsStarted
        {
            get => _isStarted;
            set
            {
                // This flag belongs to this entry alone, and setting it leaves the owning card's
                // IsStarted untouched.
                _isStarted = value;
                OnPropertyChanged(nameof(IsStarted));
            }
        }
    }
}
