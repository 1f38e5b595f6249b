using VelraNo.Helpers;
using VelraNo.Services;

namespace VelraNo.Utils
{
    // Literals of the application bootstrap (AppInitializer): folders, the demo website and its certificate, service keys.
    public static partial class Constant
    {
        public const string LOG_TAG_APPINIT = "AppInitializer";
        public const string STRING_EMPTY = "";
        public const string STRING_ZERO = "0";
        public const string COMMON_SEPARATOR_COMMA = ",";
        public const string STATUS_TRUE = "True";

        // Folders. The app's data root (AppSettings.basePath) is rooted, so it is the same folder whether it is
        // combined with AppSettings.basePath or with AppContext.BaseDirectory.
        public static readonly string VELRANO_OPT_PATH = AppSettings.basePath;
        public static readonly string VELRANO_PKI_PATH = Path.Combine("ssl", "private");
        public const string VELRANO_CLIENT_DATA_PATH = WWW_DATA_DBS_DIR;
        public const string VELRANO_CLIENT_BIN_PATH = "bin";
        public const string VELRANO_PACKAGE_PATH = "packages";
        public const string VELRANO_RUNTIME_PATH = VELRANO_DIRECTORY_SOFTWARE;
        public const string DATABASES_PATH = WWW_DATA_DBS_DIR;
        public const string REDIS_PATH = "redis";
        // the tooling certificate goes where the site certificates of the app's CA are (AppLayout.VelranoSysSslCaPath)
        public const string VELRANO_OPT_ETC_PATH = "";
        public static readonly string CERT_PATH = Path.Combine("ssl", "private");
        public static readonly string NGINX_PATH = Path.Combine("etc", "nginx");
        public const string WWW_PATH = "www";
        public const string DEFAULT_ROOT_PATH = "default";

        // The demo website and the tooling certificate that PkiHelper issues for it (<dir>/tls-certs/<name>/<name>.crt|.key)
        public const string TLD_DOMAIN = "velrano.test";
        public const string VELRANO_WEBSITE_NAME = "velrano.test";
        public const string VELRANO_CERT_SAN = "*.velrano.test";
        public const string TLD_DOMAIN_WITH_LEADING_DOT = ".velrano.test";
        public const string VELRANO_CERT_NAME = HelperClass.Tls_Certs_Dir;
        public const string CERT_FILE_SUFFIX = HelperClass.Server_Pem;
        public const string CERT_KEY_FILE_SUFFIX = HelperClass.Server_Key;
        public const string VELRANO_CA_NAME = Lang.Server_SslCertIssuer;
        public const string CERT_USAGE_PURPOSE_TOOLING = "tooling";
        public const string SERVERBAY_CA_REQUEST_METHOD_NORMAL = Lang.GeneralLoading_StatusReady;
        public const string SSL_PROVIDER_VELRANO_CA = Lang.Server_VelraNoManaged;
        public const string DEFAULT_CERT_GENERATION_COMPLETED = "default certificate generated";
        public const string DEFAULT_HTTP_PORT = "80";
        public const string DEFAULT_HTTPS_PORT = "443";
        public const string DEFAULT_PHP_VERSION = "8.2";

        // Service names (services.service_name)
        public const string SERVICE_KEY_NGINX = "nginx";
        public const string SERVICE_KEY_APACHE = "apache";
        public const string SERVICE_KEY_HTTPD2 = "httpd";
        public const string SERVICE_KEY_CADDY = "caddy";
        public const string SERVICE_KEY_PGSQL = "postgresql";
        public const string SERVICE_KEY_REDIS = "redis";
        public const string SERVICE_KEY_MEMCACHED = "memcached";
        public const string SERVICE_KEY_VALKEY = "valkey";
        public const string SERVICE_KEY_VALKEY8 = "valkey8";
        public const string SERVICE_KEY_VALKEY9 = "valkey9";
        // the default SQL server that the "mysql-server" links point at (PackageInstaller.CreateDefaultSQLServerSymbolicLink)
        public const string SERVICE_KEY_MSSQL = "mysql";

        // Legacy database update: UpdateDbWithUpdateApp.UpdateTo<version with '_' for '.'>()
        public const string DB_VERSION_UPGRADE_HELPER_CLASS_NAME = "VelraNo.Helpers.UpdateDbWithUpdateApp";
        public const string DB_MIGRATION_METHOD_PREFIX = "UpdateTo";
        public const string DOT_REPLACEMENT = ".";
        public const string UNDERSCORE_REPLACEMENT = "_";
    }
}
