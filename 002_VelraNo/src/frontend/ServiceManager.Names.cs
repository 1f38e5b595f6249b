namespace VelraNo.ServiceProcessManager
{
    // Service names (services table service_name / process names) that other modules refer to through ServiceManager.
    public static partial class ServiceManager
    {
        public const string MySQL = "mysql";
        public const string PgSQL = "postgresql";
        public const string ProFTPD = "proftpd";
        public const string PureFTPD = "pureftpd";

        // ngrok's executable / process name
        public const string SERVICE_NAME_NGROK = "ngrok";
    }
}
