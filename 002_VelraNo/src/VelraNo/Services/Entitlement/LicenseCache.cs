/*
 * Declares a cache that saves a license under an owner string, loads it back with a status, clears
 * itself and exposes a marker path.
 */
using VelraNo.Models;

namespace VelraNo.Services.Entitlement
{
    public interface LicenseCache
    {
        LicenseCacheLoadResult LoadOwned();

        bool SaveOwned(string owner, EntitlementLicense license);

        bool TryClear();

        string DegradedMarkerPath { get; }
    }

    public enum LicenseCacheLoadStatus
    {
        Empty,

        Loaded,

        LegacyWithoutOwner,

        Failed,
    }
}
