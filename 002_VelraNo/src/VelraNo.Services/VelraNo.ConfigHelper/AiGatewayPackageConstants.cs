namespace VelraNo.ConfigHelper
{
    // Layout of the AI Gateway v1 compatibility manifest: <basePath>/etc/ai-gateway/ai-gateway-v1-compat.conf
    public static partial class AiGatewayPackageConstants
    {
        public const string DataDirectory = "etc";
        public const string ManifestDirectory = "ai-gateway";
        public const string ManifestFileName = "ai-gateway-v1-compat.conf";
        public const string V1ManifestRelativePath = "etc/ai-gateway/manifest.json";

        public const string ProxyPortKey = "proxy_port";
        public const string AdminPortKey = "admin_port";
    }
}
