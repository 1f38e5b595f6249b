/*
 * Bindable DNS entry. Generated properties and hand-written setters raise change notifications,
 * and setting Domain also sets ConfigName.
 */
using CommunityToolkit.Mvvm.ComponentModel;


namespace VelraNo.Models
{
    public partial class DnsModel : ObservableObject
    {
        /// <summary>
        /// The source generator creates the ConfigName property with change notification.
        /// </summary>
        [ObservableProperty]
        private string _configName;

        private string _domain;
        public string Domain
        {
            get => _domain;
            set
            {
                if (_domain != value)
                {
                    _domain = value;
                    OnPropertyChanged(daa.eqy.z());
                    // ConfigName follows every actual Domain change, so an edited name is
                    // overwritten the next time Domain changes.
                    ConfigName = Domain;
                }
            }
        }

        [ObservableProperty]
        private string _ipAddress;

        private bool _isDnsServer;
        public bool IsDnsServer
        {
            get => _isDnsServer;
            set
            {
                if (_isDnsServer != value)
                {
                    _isDnsServer = value;
                    OnPropertyChanged(daa.eqy.bqC());
                }
            }
        }

        private string _comment;
        /// <summary>
        /// Raises no notification, so bound views do not refresh when this value changes.
        /// </summary>
        public string Comment
        {
            get => _comment;
            set => _comment = value;
        }
    }
}
