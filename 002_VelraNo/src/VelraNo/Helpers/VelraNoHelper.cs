namespace VelraNo.Helpers
{
    /// <summary>
    /// Default values of the tunnel config models (Frp, Cloudflare Tunnel, Pinggy).
    /// </summary>
    public static class VelraNoHelper
    {
        /// <summary>Config names, the same as the tunnel tool names.</summary>
        public const string cloudflareConfigName = "cloudflared";
        public const string pinggyConfigName = "pinggy";

        /// <summary>
        /// Tunnel id before cloudflared created one; must equal BridgeTunnelMerge.CloudflaredPlaceholderTunnelId,
        /// which the bridge treats as "not set".
        /// </summary>
        public const string defaultCloudflareTunnelId = "your tunneleId from Cloudflare";

        /// <summary>Free (serverless) Pinggy tunnels need no token.</summary>
        public const string defaultServerlessPinggyAuthToken = "";

        /// <summary>Filled in from the Cloudflare zone once the domains are routed.</summary>
        public const string DefaultPrimaryDomain = "";

        /// <summary>A tunnel row starts without a chosen site; choosing one fills protocol and port from the site.</summary>
        public const string DefaultLocalDomain = "";
        public const string DefaultSubDomain = "";
        public const string DefaultLocalProtocol = "http";
        public const string DefaultLocalPort = "80";

        /// <summary>Example server-side config shown on the Frp page (frps.toml on the user's server).</summary>
        public const string DefaultExampleConfigContent = """
            # frps.toml (on your server)
            bindPort = 7000
            vhostHTTPPort = 80
            vhostHTTPSPort = 443
            auth.method = "token"
            auth.token = "your_token"
            """;
    }
}
