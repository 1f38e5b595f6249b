namespace VelraNo.ViewModels
{
    /// <summary>Texts of a <see cref="VersionItem"/>'s display name and status.</summary>
    public static class Keys
    {
        public static readonly TextKey NotInstalled = new(string.Empty);
        public static readonly TextKey NotInstalledKey = new("Not installed");
        public static readonly TextKey SuffixOpen = new(" (");
        public static readonly TextKey SuffixClose = new(")");
        public static readonly TextKey StopIcon = new("stop");

        // settings keys of the Nginx and Caddy pages (the config frame saves under <PageTitle>_default_config_json)
        public const string NginxConfig = "Nginx_default_config_json";
        public const string CaddyConfig = "Caddy_default_config_json";
    }

    public sealed record TextKey(string Value)
    {
        public string Get() => Value;
    }
}
