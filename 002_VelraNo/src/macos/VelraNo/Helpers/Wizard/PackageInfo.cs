/*
 * Plain data holder for one package's name, version strings, display name and install path, where
 * every property starts as an empty string rather than null.
 */
namespace VelraNo.Helpers.Wizard
{
    public class PackageInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string MajorVersion { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string InstallPath { get; set; } = string.Empty;
    }
}
