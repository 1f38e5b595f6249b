namespace VelraNo;

public static partial class Constants
{
    // Service keys: ConfHelper.GenerateConfForService switches on the lower-cased service name.
    public const string PHP = "php";
    public const string NGINX = "nginx";
    public const string APACHE = "apache";
    public const string CADDY = "caddy";
    public const string MARIADB = "mariadb";
    public const string MYSQL = "mysql";
    public const string PGSQL = "postgresql";
    public const string MONGODB = "mongodb";
    public const string MEMCACHED = "memcached";
    public const string REDIS = "redis";
    public const string DNSMASQ = "dnsmasq";
    public const string MAILPIT = "mailpit";
    public const string MINIO = "minio";
    public const string MEILISEARCH = "meilisearch";
    public const string OLLAMA = "ollama";
    public const string AIGATEWAY = "ai-gateway";

    // Values of the web-server setting (service_web), as ConfHelper.RegenerateWebServerConfig compares them.
    public const string NGINX_NAME = "nginx";
    public const string APACHE_NAME = "apache";
    public const string CADDY_NAME = "caddy";

    // Setting that stores the Memcached page's model (JSON).
    public const string MEMCACHED_SETTING_INDEXER = "memcached_config_json";

    // Config folders under AppSettings.basePath: etc/<server>/vhosts/<domain>.conf
    public const string DIR_CONF = "etc";
    public const string CONF_DIRNAME_VHOSTS = "vhosts";
    public const string DIR_NGINX_CONF_VHOSTS = "etc/nginx/vhosts";
    public const string NGINX_CONF_FILE_PATTERN = "*.conf";
    public const string NGINX_VHOST_CONF_FILENAME_SUFFIX = ".conf";
    public const string CURRENT_FOLDER_NAME = "current";

    // PHP version that nginx's own enable-php*.conf snippets point at.
    public const string NGINX_DEFAULT_PHP_VERSION = "8.2";

    // Folder (under AppSettings.basePath) that holds the command shims.
    public const string SHIMS_PATH = "bin";

    // Service actions (ServiceManager.ManageServiceAsync / ManageWebServer).
    public const string Restart = "restart";

    // Request method recorded for certificates that VelraNo issues itself.
    public const string Default = "default";

    // Certificates: AppSettings.basePath/ssl/private holds the site certificates.
    public const string kCaBaseDir = "ssl";
    public const string kPemDir = "private";

    // Setting that names the chosen web server, and its default.
    public const string kSettingWebServer = "service_web";
    public const string kWebServerNginx = "nginx";

    // Separator of a website's domain list.
    public const string kSeparator = ",";
}
