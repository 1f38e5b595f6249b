using System.IO;
using VelraNo.Services;

namespace VelraNo.Utils
{
    // Pieces of the paths that the package command scripts (ServiceCMDInfo) are built from.
    public static class SettingService
    {
        // The VelraNo folder, ending with a separator: DIR + "set.bat"
        public static string GetDIR() => AppSettings.basePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        // Separator between a package folder and its script: "caddy" + DIR2 + "stop.bat"
        public static string GetDIR2() => Path.DirectorySeparatorChar.ToString();
    }

    // Relative folders used in the package command scripts.
    public static class RC
    {
        // Folder of the packages, relative to the VelraNo folder, ending with a separator.
        public static string VelraNoWWWRootPkgPath() => AppSettings.PackagesPath + Path.DirectorySeparatorChar;
    }
}
