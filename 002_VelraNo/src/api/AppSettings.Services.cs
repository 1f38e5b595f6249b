using System.Runtime.InteropServices;

namespace VelraNo.Services
{
    // Folder layout under basePath used by the package installer and the config templates.
    public partial class AppSettings
    {
        // packages/<service>/<version>: extracted packages
        public const string PackagesPath = "packages";

        // etc/<service>/<version>: config files of a service version (etc/<service>/current links the default one)
        public const string BinsPath = "etc";
        public const string MainConfigPath = "etc";
        public const string etcPathName = "etc";

        // bin: command shims
        public const string BatchPath = "bin";

        // Name of the link that points at a service's default version
        public const string CurrentLinkName = "current";

        // Name of the link that points at the default MySQL-family server (packages/, etc/)
        public const string BinaryName = "mysql-server";

        // Home of the packages that keep their own directory structure (elasticsearch, opensearch)
        public static string HomePath => basePath;

        // Web server used while the setting service_web is not set
        public const string DefaultWebServer = VelraNo.Constants.kWebServerNginx;

        // CPU architecture of this machine: x64, arm64, …
        public static readonly string arch = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
    }
}
