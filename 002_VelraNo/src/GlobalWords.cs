namespace VelraNo.ViewModels
{
    // Words of the Backup page's menu (BackupViewModel): icon names, titles (the backup categories) and menu categories.
    public static class GlobalWords
    {
        public const string BackupSettings = "setting";
        public const string GlobalSettings = "Settings";
        public const string Default = "default";

        public const string Mysql = "mariadb";
        public const string Postgresql = "postgresql";
        public const string Redis = "redis";

        public const string DefaultCategory = CategoryTypeFixed.sMySql;
        public const string PostgresqlCategory = CategoryTypeFixed.sPostgreSql;
        public const string RedisCategory = CategoryTypeFixed.sRedis;
        public const string ConfigCategory = CategoryTypeFixed.sConfig;

        public static string GetWord(WordKey key) => key switch
        {
            WordKey.Config => "config",
            _ => key.ToString().ToLowerInvariant(),
        };
    }

    public enum WordKey
    {
        Config,
    }
}
