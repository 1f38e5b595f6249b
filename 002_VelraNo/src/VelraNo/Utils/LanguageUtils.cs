using System.Collections.Generic;
using VelraNo.Helpers;

namespace VelraNo.Utils
{
    // Values that the language resources provide for keys; the Apache settings defaults are kept here so that
    // the Apache model works without the UI's resource dictionaries.
    public static class LanguageUtils
    {
        private static readonly Dictionary<string, string> Defaults = new()
        {
            ["VELRANO_APACHE_CONFIG_HTTP_PORT_DEFAULT_VALUE"] = "80",
            ["VELRANO_APACHE_CONFIG_HTTPS_PORT_DEFAULT_VALUE"] = "443",
            ["VELRANO_APACHE_CONFIG_SERVER_NAME_DEFAULT_VALUE"] = "localhost",
            ["VELRANO_APACHE_CONFIG_SERVER_ROOT_DEFAULT_VALUE"] = "packages/apache/current",
            ["VELRANO_APACHE_CONFIG_TIMEOUT_DEFAULT_VALUE"] = "60",
            ["VELRANO_APACHE_CONFIG_MAX_KEEPALIVE_REQUEST_DEFAULT_VALUE"] = "100",
            ["VELRANO_APACHE_CONFIG_KEEPALIVE_TIMEOUT_DEFAULT_VALUE"] = "5",
            ["VELRANO_APACHE_CONFIG_ACCEESS_FILE_NAME_DEFAULT_VALUE"] = ".htaccess",
            ["VELRANO_APACHE_CONFIG_USE_CANONICAL_NAME_DEFAULT_VALUE"] = "Off",
            ["VELRANO_APACHE_CONFIG_SERVER_SIGNATURE_DEFAULT_VALUE"] = "Off",
            ["VELRANO_APACHE_CONFIG_KEEPALIVE_DEFAULT_VALUE"] = "On",
            ["VELRANO_APACHE_CONFIG_HOSTNAME_LOOKUPS_DEFAULT_VALUE"] = "Off",
            ["VELRANO_APACHE_CONFIG_SERVER_TOKENS_DEFAULT_VALUE"] = "Prod",
            ["VELRANO_APACHE_CONFIG_SERVER_ADMIN_DEFAULT_VALUE"] = "admin@localhost",
            ["VELRANO_APACHE_CONFIG_LOG_LEVEL_DEFAULT_VALUE"] = "warn",
            ["VELRANO_APACHE_CONFIG_MPM_START_SERVERS_DEFAULT_VALUE"] = "2",
            ["VELRANO_APACHE_CONFIG_THREADS_PER_CHILD_DEFAULT_VALUE"] = "150",
            ["VELRANO_APACHE_CONFIG_MAX_REQUESTS_PER_CHILD_DEFAULT_VALUE"] = "0",
            ["VELRANO_APACHE_CONFIG_MPM_MIN_SPARE_THREADS_DEFAULT_VALUE"] = "25",
            ["VELRANO_APACHE_CONFIG_MPM_MAX_SPARE_THREADS_DEFAULT_VALUE"] = "75",
            ["VELRANO_APACHE_CONFIG_MPM_THREADS_PER_CHILD_DEFAULT_VALUE"] = "25",
            ["VELRANO_APACHE_CONFIG_MPM_MAX_REQUEST_WORKERS_DEFAULT_VALUE"] = "150",
            ["VELRANO_APACHE_CONFIG_MPM_MAX_CONNECTIONS_PER_CHILD_DEFAULT_VALUE"] = "0",
            ["VELRANO_APACHE_CONFIG_SSL_SESSION_CACHE_TIMEOUT_DEFAULT_VALUE"] = "300",
            ["VELRANO_APACHE_CONFIG_DIRECTORY_INDEX_DEFAULT_VALUE"] = "index.html index.htm index.php",
            ["VELRANO_APACHE_CONFIG_SSL_CIPHER_SUITE_DEFAULT_VALUE"] = "HIGH:MEDIUM:!MD5:!RC4:!3DES",
            ["VELRANO_APACHE_CONFIG_SSL_PROXY_CIPHER_SUITE_DEFAULT_VALUE"] = "HIGH:MEDIUM:!MD5:!RC4:!3DES",
            ["VELRANO_APACHE_CONFIG_SSL_HONOR_CIPHER_ORDER_DEFAULT_VALUE"] = "on",
            ["VELRANO_APACHE_CONFIG_SSL_STRICT_SNI_VHOST_CHECK_DEFAULT_VALUE"] = "Off",
            ["VELRANO_APACHE_CONFIG_PROTOCOLS_HONOR_ORDER_DEFAULT_VALUE"] = "On",
            ["VELRANO_APACHE_CONFIG_SSL_PROTOCOL_DEFAULT_VALUE"] = "all -SSLv3 -TLSv1 -TLSv1.1",
            ["VELRANO_APACHE_CONFIG_SSL_PROXY_PROTOCOL_DEFAULT_VALUE"] = "all -SSLv3 -TLSv1 -TLSv1.1",
            ["VELRANO_APACHE_CONFIG_PROTOCOLS_DEFAULT_VALUE"] = "h2 http/1.1",
            ["VELRANO_APACHE_CONFIG_PID_FILE_DEFAULT_VALUE"] = "tmp/httpd.pid",
            ["VELRANO_APACHE_CONFIG_ERROR_LOG_DEFAULT_VALUE"] = "logs/apache/error.log",
        };

        // The value for the key: the built-in default when there is one, else the language resources' text.
        public static string GetValue(string key)
        {
            return Defaults.TryGetValue(key, out var value) ? value : LanguageManager.GetTranslatedText(key);
        }
    }
}
