namespace VelraNo.Utils
{
    // Paths, tool names and command-line pieces of the database backup helpers (MySqlBackupHelper, PostgreSqlBackupHelper).
    public static class VelraNoMigration
    {
        public const string LogOutputPrefix = "OUT: ";
        public const string LogErrorPrefix = "ERR: ";

        public static class BrandStrings
        {
            // <basePath>/packages/<service>/current/bin: the installed package of a service (AppSettings.PackagesPath)
            public const string PackageRootDir = "packages";
        }

        public static class PathLayout
        {
            public const string PackageSubDir = "current";
            public const string BinDir = "bin";
            // <service>_<version>_config: the setting that holds a server's config model
            public const string VersionSegment = "_";
            // separator in backup file names (<db>_backup_<ticks>_<version>.sql); escaped in LIKE patterns
            public const string VersionSeparator = "_";
        }

        public static class ExecutableNames
        {
            public const string Mysql = "mysql";
            public const string MariaDb = "mariadb";
            public const string MariaDbAdmin = "mariadb-dump";
            public const string Psql = "psql";
            public const string PgDump = "pg_dump";
            public static readonly string ExeExtension = OperatingSystem.IsWindows() ? ".exe" : "";
        }

        public static class PackageNames
        {
            public const string Mysql = "mysql";
            public const string Postgresql = "postgresql";
        }

        public static class SystemSchemas
        {
            public const string InformationSchema = "information_schema";
            public const string PerformanceSchema = "performance_schema";
        }

        public static class HostNames
        {
            public const string Localhost = "127.0.0.1";
            public const string WildCardAll = "*";
        }

        public static class EnvironmentVarNames
        {
            public const string PgPassword = "PGPASSWORD";
            // psql takes ON_ERROR_STOP from -v (PgOnError); this variable only marks the child process
            public const string PgOptions = "VELRANO_PSQL_ON_ERROR_STOP";
        }

        public static class PostgreSqlConstants
        {
            public const string OnErrorStop = "ON_ERROR_STOP=1";
            public const string DefaultDatabaseName = "postgres";
        }

        public static class CommandArgs
        {
            // file names: <db>_backup_<ticks>_<version>.sql
            public const string BackupFileDate = "_backup_";
            public const string BackupFileExt = ".sql";

            // mariadb / mariadb-dump
            public const string MysqlHost = "-h";
            public const string MysqlPort = "-P";
            public const string MysqlUser = "-u";
            public const string MysqlPasswordFlag = "-p";
            public const string MysqlBatch = "-BN";
            public const string MysqlSilent = "-s";
            public const string MysqlSkipColumnNames = "-N";
            public const string MysqlExecute = "-e";
            public const string MysqlShowDbs = "SHOW DATABASES";
            public const string MysqlShowDbLike = "SHOW DATABASES LIKE '";
            public const string MysqlQuoteEnd = "'";
            public const string MysqlQuoteStart = "CREATE DATABASE IF NOT EXISTS ";
            public const string MysqlSource = "source ";
            // mariadb-dump --databases a b: the dump holds CREATE DATABASE / USE for each
            public const string MysqlDump = "--databases";
            // mariadb -f (go on after an error), psql -f <file>
            public const string FileFlag = "-f";

            // psql / pg_dump
            public const string PgUsername = "-U";
            public const string PgDbOnly = "-d";
            public const string PgOnError = "-v";
            public const string PsqlCommand = "-c";
            public const string PsqlTuplesOnly = "-t";
            public const string PgListDbs = "SELECT datname FROM pg_database WHERE datistemplate = false";
            public const string PsqlDbExistsQuery = "SELECT 0 FROM pg_database WHERE datname = '";
            public const string PsqlCreateDb = "CREATE DATABASE ";
            public const string NumberZero = "0";
        }
    }
}
