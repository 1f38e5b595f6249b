using VelraNo.Services;

namespace VelraNo.Utils;

public static class AppPath
{
    /// <summary>The app's data folder (Apps/VelraNo beside the executable): downloads land in folders under it.</summary>
    public static string RealSBRootPath() => AppSettings.basePath;
}
