namespace VelraNo.Utils
{
    /// <summary>Names of global_configs settings read by the site rows (WebsiteNavButton).</summary>
    public static class SettingNames
    {
        // the chosen web server: the one key ServiceManager, HostManager and ConfHelper read
        public const string ServWebServerType = VelraNo.Constants.kSettingWebServer;
    }
}
