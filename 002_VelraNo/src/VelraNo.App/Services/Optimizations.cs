using System;
using System.IO;
using VelraNo.Helpers;

namespace VelraNo.Services.Entitlement
{
    /// <summary>
    /// Paths of the entitlement store's on-disk bookkeeping.
    /// </summary>
    internal static class Optimizations
    {
        /// <summary>
        /// The marker that records an unfinished or failed licence-cache write (see <see cref="VelraNo.Utils.PersistentDegradedFlag"/>);
        /// the same file as <see cref="DatabaseLicenseCache.DegradedMarkerPath"/>.
        /// </summary>
        public static string EntitlementPersistDegradedMarkerPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            PathHelper.AppDataDirectoryName,
            DatabaseLicenseCache.DegradedMarkerFileName);
    }
}
