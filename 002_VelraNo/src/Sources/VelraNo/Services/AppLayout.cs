using System.IO;

namespace VelraNo.Services
{
    /// <summary>Folders of the app's data layout that HostManager names.</summary>
    public static class AppLayout
    {
        /// <summary>Folder of the site certificates issued by the app's CA (basePath/ssl/private, as PostInstall uses).</summary>
        public static string VelranoSysSslCaPath => Path.Combine(AppSettings.basePath, "ssl", "private");
    }
}
