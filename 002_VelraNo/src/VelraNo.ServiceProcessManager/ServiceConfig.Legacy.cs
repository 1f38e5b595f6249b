namespace VelraNo.ServiceProcessManager
{
    // Service names, ports and actions of the default-site data fixes (UpdatePackHelper)
    public partial class ServiceConfig
    {
        public const string SERVICE_APACHE = "apache";
        public const string SERVICE_MEMCACHED = "memcached";
        public const string SERVICE_NGINX = "nginx";
        public const string SERVICE_MYSQL = "mysql";
        public const string SERVICE_POSTGRESQL = "postgresql";
        public const string SERVICE_REDIS = "redis";
        public const string SERVICE_GROUP_BASE = "base";
        public const string SERVICE_STOP = "stop";
        public const string SERVICE_RESTART = "restart";

        public const string APACHE_PORT = "8080";
        public const string APACHE_DEFAULT_SSL_PORT = "8443";
        public const string MEMCACHED_PORT = "11211";
        public const string MEMCACHED_DEFAULT_SSL_PORT = "11211";
        public const string NGINX_PORT = "80";
        public const string NGINX_DEFAULT_SSL_PORT = "443";
        public const string MYSQL_PORT = "3306";
        public const string MYSQL_DEFAULT_SSL_PORT = "3306";
        public const string POSTGRESQL_PORT = "5432";
        public const string POSTGRESQL_DEFAULT_SSL_PORT = "5432";
    }

    // Package defaults of the data fixes (UpdatePackHelper)
    public static class VelraNoConfig
    {
        public const string DEFAULT_MYSQL_VERSION = "8.0";
    }
}
