namespace VelraNo.Utils
{
    // Shared literals of the service configuration models (MySQLConfigModel).
    public static partial class Constant
    {
        public const string EMPTY = "";

        // Folders under AppSettings.basePath.
        public const string LOGS_DIR = "logs";
        public const string WWW_DATA_DBS_DIR = "data";
        public const string VELRANO_DIRECTORY_SOFTWARE = "tmp";

        public const string MYSQL = "mysql";
        public const string SOCK_EXT = ".sock";
        public const string SLOW_LOG_EXT = "-slow.log";
    }
}
