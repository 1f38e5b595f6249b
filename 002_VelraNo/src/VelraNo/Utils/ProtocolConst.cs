namespace VelraNo.Utils
{
    /// <summary>
    /// Protocol of the site a tunnel forwards to (frp plugin https2http / https2https).
    /// </summary>
    public static class ProtocolConst
    {
        public const string HTTP = "http";
        public const string HTTPS = "https";
    }
}
