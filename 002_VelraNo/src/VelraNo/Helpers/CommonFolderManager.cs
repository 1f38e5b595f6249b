using VelraNo.Utils;

namespace VelraNo.Helpers
{
    // Folders of the installed app's data (under AppSettings.basePath): the config root that ConfHelper
    // writes (etc/<service>/…) and the log folder.
    public static class CommonFolderManager
    {
        public static string GetInstalledConfigurationFolderPath() => PathConvertor.CreateAndGetFullPath("etc");

        public static string GetInstalledLogFolderPath() => PathConvertor.CreateAndGetFullPath("logs");
    }
}
