/*
 * Holds the settings for one Meilisearch instance so that UI bindings can show and edit them. Each
 * underscored field marked ObservableProperty becomes a generated public property that raises
 * change notifications, which is why the class is partial and derives from ObservableObject. The
 * constructor gives DataPath a default path built by PathConvertor. The TLS certificate and key
 * paths are not stored; they are rebuilt from Domain on each call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Utils;

namespace VelraNo.Models
{
    /// <summary>Configuration of the Meilisearch service.</summary>
    public partial class MeilisearchConfigModel : ObservableObject
    {
        public MeilisearchConfigModel() : base()
        {
            // Initialize some default values.
            DataPath = PathConvertor.CreateAndGetFullPathForConfig("meilisearch/data");
        }

        /// <summary>
        /// When cond is true, returns the PathConvertor result for a file named after Domain inside
        /// a folder of the same name; Domain "abc" gives "abc/abc.pem". When cond is false, it
        /// returns an empty string.
        /// </summary>
        public string TlsCertPath(bool cond)
        {
            if (cond)
            {
                return PathConvertor.CreateAndGetFullFilePathForConfig($"{Domain}/{Domain}.pem");
            }

            return "";
        }

        /// <summary>
        /// Follows the same rule as TlsCertPath but adds a "-key.pem" suffix, so Domain "abc" gives
        /// "abc/abc-key.pem".
        /// </summary>
        public string TlsKeyPath(bool cond)
        {
            if (cond)
            {
                return PathConvertor.CreateAndGetFullFilePathForConfig($"{Domain}/{Domain}-key.pem");
            }

            return "";
        }

        /// <summary>
        /// A plain auto-property rather than an observable field, so changes to it raise no change
        /// notification.
        /// </summary>
        public string ConfigName { get; set; } = "";

        [ObservableProperty]
        string _title = "";

        [ObservableProperty]
        string _domain = "";

        [ObservableProperty]
        string _listenAddress = "127.0.0.1";

        [ObservableProperty]
        string _port = "";

        [ObservableProperty]
        string _dataPath = "";

        [ObservableProperty]
        string _environment = "";

        [ObservableProperty]
        string _masterKey = "";

        [ObservableProperty]
        string _logLevel = "";

        [ObservableProperty]
        string _httpPayloadSizeLimit = "";

        [ObservableProperty]
        string _maxIndexingMemory = "";

        [ObservableProperty]
        string _maxIndexingThreads = "";

        [ObservableProperty]
        bool _noAnalytics;

        [ObservableProperty]
        string _dumpDir = "";

        [ObservableProperty]
        string _importDump = "";

        [ObservableProperty]
        bool _ignoreMissingDump = false;

        [ObservableProperty]
        bool _ignoreDumpIfDbExists = false;

        [ObservableProperty]
        string _snapshotDir = "";

        [ObservableProperty]
        string _scheduleSnapshot = "";

        [ObservableProperty]
        string _importSnapshot = "";

        [ObservableProperty]
        bool _ignoreMissingSnapshot = false;

        [ObservableProperty]
        bool _ignoreSnapshotIfDbExists = false;

        [ObservableProperty]
        bool _enableTls = false;

        [ObservableProperty]
        string _sslAuthPath = "";

        [ObservableProperty]
        string _sslOcspPath = "";

        [ObservableProperty]
        bool _sslRequireAuth = false;

        [ObservableProperty]
        bool _sslResumption = false;

        [ObservableProperty]
        bool _sslTickets = false;

        [ObservableProperty]
        bool _experimentalEnableMetrics = false;

        [ObservableProperty]
        bool _experimentalReduceIndexingMemoryUsage = false;

        [ObservableProperty]
        string _experimentalMaxNumberOfBatchedTasks = "";
    }
}
