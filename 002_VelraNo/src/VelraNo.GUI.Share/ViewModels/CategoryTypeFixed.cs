namespace VelraNo.ViewModels
{
    // Backup categories: the titles of the Backup page's category menu, and (lower case) the folder under the backup folder.
    // MySql is the MySQL-family server of this machine (MariaDB 10.11): its lower case is the service name the running
    // server is looked up by and the package folder of its dump tools.
    public static class CategoryTypeFixed
    {
        public const string sConfig = "Config";
        public const string sWebSite = "Website";
        public const string sExtraTools = "ExtraTools";
        public const string sMySql = "MariaDB";
        public const string sPostgreSql = "PostgreSQL";
        public const string sRedis = "Redis";

        // file-name prefixes of the two config zips: etc_<ticks>.zip (the config root) and config_<ticks>.zip (the app's config)
        public const string aPrefix = AppConstants.ConfigRootFolderName + DataFixed.MkStr;
        public const string dPrefix = AppConstants.ConfigFolderName + DataFixed.MkStr;
    }
}
