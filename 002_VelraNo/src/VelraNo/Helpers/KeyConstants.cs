namespace VelraNo.Helpers
{
    /// <summary>
    /// Keys of the Pinggy tunnel page.
    /// </summary>
    public static class KeyConstants
    {
        /// <summary>global_configs key of the Pinggy config (JSON of PinggyConfigModel).</summary>
        public const string SettingKeyPinggyConfig = "PINGGY_CONFIG";

        /// <summary>Tool name of Pinggy (ConfHelper service name, command parameter, messages).</summary>
        public const string StorageTypePinggy = "pinggy";

        /// <summary>Config generation option passed to ConfHelper.PinggyConfGenerate.</summary>
        public const string OptionTypeConfig = "config";

        /// <summary>
        /// Action passed to ServiceManager.ManageWebServer after the Caddy vhost of a Pinggy tunnel was
        /// rewritten: the web server in use is restarted.
        /// </summary>
        public const string ServiceCaddy = "restart";
    }
}
