namespace VelraNo.Utils
{
    /// <summary>
    /// Type names as the config files and settings write them: the scheme of a local site
    /// (frp proxy) and the web-server names stored in the settings.
    /// </summary>
    public static class TypeConst
    {
        public const string HTTP = "http";
        public const string HTTPS = "https";

        public const string CADDY = "caddy";
        public const string FRANKENPHP = "frankenphp";
    }
}
