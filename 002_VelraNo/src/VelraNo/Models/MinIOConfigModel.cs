/*
 * Holds the settings for one Minio service as bindable properties: each [ObservableProperty] field
 * becomes a generated public property that raises change notification when set. Ports, counts and
 * durations are kept as strings, and most optional settings default to an empty string. The
 * constructor fills DataPath from PathConvertor, and TlsCertPath and TlsKeyPath build file paths
 * from the current Domain each time they are called.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using VelraNo.Utils;

namespace VelraNo.Models {
    public partial class MinioConfigModel : ObservableObject {
        [ObservableProperty]
        private string _title = "Minio";

        /// <summary>
        /// Plain auto-property, unlike the rest, so setting it raises no change notification.
        /// </summary>
        public string ConfigName { get; set; } = "minio";

        [ObservableProperty]
        private string _domain = "minio.local";

        /// <summary>
        /// Ports are strings, not numbers, so nothing in this model checks their range or format.
        /// </summary>
        [ObservableProperty]
        private string _listen = "22100";

        [ObservableProperty]
        private string _apiPort = "22101";

        [ObservableProperty]
        private string _consolePort = "22102";

        public MinioConfigModel() {
            // Field initializers run before this body, so the empty default on _dataPath is
            // replaced by the path returned here. The assignment goes through the generated
            // DataPath property.
            DataPath = PathConvertor.CreateAndGetFullPathForConfig("minio", "data");
        }

        [ObservableProperty]
        private string _dataPath = "";

        [ObservableProperty]
        private string _rootUser = "admin";

        [ObservableProperty]
        private string _rootPassword = "minioadmin";

        /// <summary>
        /// An empty string is the default for this and the other free-form settings below, and the
        /// model itself gives it no special meaning.
        /// </summary>
        [ObservableProperty]
        private string _startupOpts = "";

        [ObservableProperty]
        private string _configEnvFile = "";

        [ObservableProperty]
        private string _ilmExpiryWorkers = "";

        [ObservableProperty]
        private string _scannerSpeed = "";

        [ObservableProperty]
        private string _erasureSetDriveCount = "";

        [ObservableProperty]
        private string _apiObjectMaxVersions = "";

        [ObservableProperty]
        private bool _enableCompression = false;

        [ObservableProperty]
        private bool _allowEncryptionAfterCompression = false;

        [ObservableProperty]
        private string _compressionExtensions = "";

        [ObservableProperty]
        private string _compressionMimeTypes = "";

        [ObservableProperty]
        private string _compressionComment = "";

        [ObservableProperty]
        private bool _enableBrowser = true;

        [ObservableProperty]
        private bool _enableLoginAnimation = true;

        [ObservableProperty]
        private bool _enableBrowserRedirect = true;

        [ObservableProperty]
        private string _browserRedirectUrl = "";

        [ObservableProperty]
        private string _browserSessionDuration = "";

        [ObservableProperty]
        private string _logQueryUrl = "";

        [ObservableProperty]
        private string _browserContentSecurityPolicy = "";

        [ObservableProperty]
        private string _hstsSeconds = "";

        [ObservableProperty]
        private bool _hstsIncludeSubDomains = false;

        [ObservableProperty]
        private bool _hstsPreload = false;

        [ObservableProperty]
        private string _browserReferrerPolicy = "";

        [ObservableProperty]
        private string _prometheusAuthType = "";

        [ObservableProperty]
        private string _prometheusUrl = "";

        [ObservableProperty]
        private string _prometheusJobId = "";

        [ObservableProperty]
        private string _prometheusAuthToken = "";

        /// <summary>
        /// The logger webhook, audit webhook and audit Kafka groups each have their own bool
        /// switch. The model does not tie a switch to its related fields, so those fields keep
        /// their values while the switch is false.
        /// </summary>
        [ObservableProperty]
        private bool _loggerWebhookEnable = false;

        [ObservableProperty]
        private string _loggerWebhookEndpoint = "";

        [ObservableProperty]
        private string _loggerWebhookAuthToken = "";

        [ObservableProperty]
        private string _loggerWebhookBatchSize = "";

        [ObservableProperty]
        private string _loggerWebhookClientCert = "";

        [ObservableProperty]
        private string _loggerWebhookClientKey = "";

        [ObservableProperty]
        private string _loggerWebhookProxy = "";

        [ObservableProperty]
        private string _loggerWebhookQueueDir = "";

        [ObservableProperty]
        private string _loggerWebhookQueueSize = "";

        [ObservableProperty]
        private bool _auditWebhookEnable = false;

        [ObservableProperty]
        private string _auditWebhookEndpoint = "";

        [ObservableProperty]
        private string _auditWebhookAuthToken = "";

        [ObservableProperty]
        private string _auditWebhookBatchSize = "";

        [ObservableProperty]
        private string _auditWebhookClientCert = "";

        [ObservableProperty]
        private string _auditWebhookClientKey = "";

        [ObservableProperty]
        private string _auditWebhookQueueDir = "";

        [ObservableProperty]
        private string _auditWebhookQueueSize = "";

        [ObservableProperty]
        private bool _auditKafkaEnable = false;

        [ObservableProperty]
        private string _auditKafkaBrokers = "";

        [ObservableProperty]
        private string _auditKafkaTopic = "";

        [ObservableProperty]
        private bool _auditKafkaTls = false;

        [ObservableProperty]
        private bool _auditKafkaTlsSkipVerify = false;

        [ObservableProperty]
        private bool _auditKafkaSasl = false;

        [ObservableProperty]
        private string _auditKafkaSaslUsername = "";

        [ObservableProperty]
        private string _auditKafkaSaslPassword = "";

        [ObservableProperty]
        private string _auditKafkaSaslMechanism = "";

        [ObservableProperty]
        private bool _auditKafkaTlsClientAuth = false;

        [ObservableProperty]
        private string _auditKafkaClientTlsCert = "";

        [ObservableProperty]
        private string _auditKafkaClientTlsKey = "";

        [ObservableProperty]
        private string _auditKafkaVersion = "";

        [ObservableProperty]
        private string _auditKafkaComment = "";

        [ObservableProperty]
        private string _auditKafkaQueueDir = "";

        [ObservableProperty]
        private string _auditKafkaQueueSize = "";

        /// <summary>
        /// Neither TlsCertPath nor TlsKeyPath reads EnableTls, so callers must pass the condition
        /// in themselves.
        /// </summary>
        [ObservableProperty]
        private bool _enableTls = false;

        /// <summary>
        /// Returns the certificate path when cond is true, or an empty string otherwise. The path
        /// is rebuilt from Domain on every call, so it follows later changes to Domain. With the
        /// default Domain minio.local, the relative path passed on is
        /// minio.local.pem/minio.local.cert.
        /// </summary>
        public string TlsCertPath(bool cond) {
            if (cond) {
                return PathConvertor.CreateAndGetFullFilePathForConfig(
                    $"{Domain}.pem/{Domain}.cert");
            } else {
                // An empty string, not null, signals that there is no certificate path.
                return "";
            }
        }

        /// <summary>
        /// Follows the same rule as TlsCertPath, but with a .key file under the same {Domain}.pem
        /// segment. For example, the default Domain gives minio.local.pem/minio.local.key, and a
        /// false cond gives an empty string.
        /// </summary>
        public string TlsKeyPath(bool cond) {
            if (cond) {
                return PathConvertor.CreateAndGetFullFilePathForConfig(
                    $"{Domain}.pem/{Domain}.key");
            } else {
                return "";
            }
        }
    }
}
