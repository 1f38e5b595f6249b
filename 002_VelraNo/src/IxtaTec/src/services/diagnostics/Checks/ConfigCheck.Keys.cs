namespace VelraNo.Services.Diagnostics.Checks
{
    // Setting names and values, connection-string parts and folders that ConfigCheck reads.
    internal static class SettingsConfigKeys
    {
        // The command-line PHP version setting and its values
        public const string CommandLinePHPVersion = "CommandLinePHPVersion";
        public const string Undefined = "undefined";
        public const string Recommended = "recommended";
        public const string SystemDefault = "system_default";
        public const string System = "system";

        // <service>_<version>_config_json: a settings page's saved model
        public const string configJson = "_config_json";
        public const string CaddyfileKey = "Caddyfile";

        // MySqlConnector
        public const string BSrv = "Pooling=false;";
        public const string BHost = "Server=";
        public const string BPort = "Port=";
        public const string BUid = "User ID=";
        public const string BPwd = "Password=";
        public const string BLast = ";";

        // Npgsql
        public const string NHost = "Host=";
        public const string NPort = "Port=";
        public const string NUser = "Username=";
        public const string NPass = "Password=";
        public const string NSelect = "SELECT 1";
    }

    internal static class LanguageDynamicKeys
    {
        public const string postgresql = "postgresql_";
    }

    // Data folders under AppSettings.basePath: data/<service>/<version>[/data]
    internal static class BaseConfigManager
    {
        public const string sites = "data";
    }

    internal static class BaseDirectoryManager
    {
        public const string data = "data";
    }
}
