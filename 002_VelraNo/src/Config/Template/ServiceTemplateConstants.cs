namespace VelraNo.Configuration.Template
{
    // Folders (relative to AppSettings.basePath) that the config templates write to or point at.
    public static class VelraNoConstants
    {
        public const string DIR_ETC = "etc";
        public const string DIR_LOG = "logs";
        public const string DIR_RUN = "tmp";
        public const string DIR_DB = "data";

        public const string DIR_ETC_REDIS = "redis";
        public const string DIR_RUN_REDIS = "tmp/redis";
        public const string DIR_DB_REDIS = "data/redis";

        public const string DIR_POSTGRESQL = "postgresql";

        public const string SUFFIX_LOG = ".log";
    }

    // Names used by RedisTemplateEngine: the embedded template, the output files and the Scriban keys.
    public static class RedisConstants
    {
        public const string REDIS_I_READ_THE_TEMPLATE_FILE = "Engines.Redis.redis.conf.scriban";

        public const string REDIS_FILE_NAME_FULL_REDIS_CONFIG = "redis.conf";
        public const string REDIS_FILE_NAME_REDIS_LOG = "redis.log";
        public const string REDIS_FILE_NAME_REDIS_PID = "redis.pid";

        public const string REDIS_PARENT_OBJ_KEY_ITEM = "item";
        public const string REDIS_PARENT_OBJ_KEY_PATHS = "paths";

        public const string REDIS_BIND_KEY_IN_ITEM_GROUP = "bind";
        public const string REDIS_PROTECTED_MODE_KEY_IN_ITEM_GROUP = "protected_mode";
        public const string REDIS_PORT_KEY_IN_ITEM_GROUP = "port";
        public const string REDIS_REQUIRE_PASS_KEY_IN_ITEM_GROUP = "requirepass";
        public const string REDIS_PASSWORD_KEY_IN_ITEM_GROUP = "password";
        public const string REDIS_LOG_LEVEL_KEY_IN_ITEM_GROUP = "loglevel";

        public const string REDIS_LOG_KEY_IN_PATH_GROUP = "logfile";
        public const string REDIS_PID_KEY_IN_PATH_GROUP = "pidfile";
        public const string REDIS_DIR_KEY_IN_PATH_GROUP = "dir";
    }

    // Names used by PostgreSqlTemplateEngine: the embedded template, the output file and the Scriban keys.
    public static class PostgreSQLConstants
    {
        public const string I_READ_THE_TEMPLATE_FILE = "Engines.PostgreSQL.postgresql.conf.scriban";

        public const string FILE_NAME_FULL_POSTGRESQL_CONF = "postgresql.conf";
        public const string PREFIX_POSTGRESQL = "postgresql-";

        public const string OBJ_KEY_MAJOR_VERSION = "major_version";
        public const string OBJ_KEY_IS_WINDOWS = "is_windows";
        public const string OBJ_KEY_IS_UNIX = "is_unix";
        public const string PARENT_OBJ_KEY_ITEM = "item";
        public const string PARENT_OBJ_KEY_PATHS = "paths";

        public const string ROOT_USER_KEY_IN_ITEM_GROUP = "root_user";
        public const string ROOT_PASSWORD_KEY_IN_ITEM_GROUP = "root_password";
        public const string LISTEN_ADDRESSES_KEY_IN_ITEM_GROUP = "listen_addresses";
        public const string PORT_KEY_IN_ITEM_GROUP = "port";
        public const string UNIX_SOCKET_DIRECTORIES_KEY_IN_ITEM_GROUP = "unix_socket_directories";
        public const string MAX_CONNECTIONS_KEY_IN_ITEM_GROUP = "max_connections";
        public const string SHARED_BUFFERS_KEY_IN_ITEM_GROUP = "shared_buffers";
        public const string WORK_MEM_KEY_IN_ITEM_GROUP = "work_mem";
        public const string WAL_BUFFERS_KEY_IN_ITEM_GROUP = "wal_buffers";
        public const string MAX_WAL_SIZE_KEY_IN_ITEM_GROUP = "max_wal_size";
        public const string MIN_WAL_SIZE_KEY_IN_ITEM_GROUP = "min_wal_size";
        public const string ADDITIONAL_PARAMETERS_KEY_IN_ITEM_GROUP = "additional_parameters";

        public const string DATA_DIR_KEY_IN_PATH_GROUP = "data_dir";
        public const string POSTGRESQL_LOG_KEY_IN_PATH_GROUP = "log_file";
        public const string PID_FILE_KEY_IN_PATH_GROUP = "pid_dir";
    }
}
