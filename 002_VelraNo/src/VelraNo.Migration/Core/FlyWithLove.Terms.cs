namespace FlyWithLove
{
    /// <summary>
    /// BackupManager 使用的路径片段、文件名与命令
    /// （备份目录为 &lt;BaseDir&gt;/app/backup/migration）
    /// </summary>
    internal static class Terms
    {
        // 备份目录 <BaseDir>/app/backup/migration
        public const string app = "app";
        public const string backup = "backup";
        public const string migration = "migration";

        // 备份ID前缀 / 备份内的名字
        public const string full = "full";
        public const string database = "database";
        public const string config = "config";
        public const string files = "files";
        public const string file = "file";
        public const string settings = "settings";

        // 备份信息文件扩展名
        public const string _json = ".json";
        // 由完整备份拆出的子备份的ID
        public const string _data = ".data";

        // 配置文件
        public const string appsettings__json = "appsettings.json";
        public const string appsettings__Development = "appsettings.Development";
        public const string appsettings__Production = "appsettings.Production";

        // 所有文件
        public const string Star_Dot_Star = "*.*";

        // SQLite WAL 模式的附属文件后缀
        public const string wal = "-wal";
        public const string shm = "-shm";

        // 外部 Hook 数据库：连接串中以此开头的片段
        public const string hook__db = "hook.db";
        // 复制数据库文件前，把 WAL 内容写回主文件
        public const string hook_db_prepare_command = "PRAGMA wal_checkpoint(TRUNCATE);";
    }
}
