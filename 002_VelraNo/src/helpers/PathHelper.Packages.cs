using VelraNo.Services;

namespace VelraNo.Helpers
{
    public static partial class PathHelper
    {
        /// <summary>Folder that package downloads go to (and resume from) before they are installed.</summary>
        public static string VelraNoCachePath() => Path.Combine(AppSettings.basePath, "cache");
    }
}
