/*
 * Carries the status, owner and license from one cache read. The three shared instances are fixed
 * results with a null owner and license, while LegacyWith keeps a license recovered from ownerless
 * content.
 */
using VelraNo.Models;

namespace VelraNo.Services.Entitlement;

/// <summary>The result of reading the persisted license cache.</summary>
public readonly record struct LicenseCacheLoadResult(LicenseCacheLoadStatus Status, string? Owner, EntitlementLicense? License)
{
    private static readonly LicenseCacheLoadResult s_Empty = new(LicenseCacheLoadStatus.Empty, null, null);
    private static readonly LicenseCacheLoadResult s_Failed = new(LicenseCacheLoadStatus.Failed, null, null);
    private static readonly LicenseCacheLoadResult s_Legacy = new(LicenseCacheLoadStatus.LegacyWithoutOwner, null, null);

    public static LicenseCacheLoadResult Empty => s_Empty;

    public static LicenseCacheLoadResult Failed => s_Failed;

    public static LicenseCacheLoadResult Legacy => s_Legacy;

    /// <summary>
    /// Owner is always null here, so a legacy license matches no account until EntitlementStore
    /// saves it again with an owner.
    /// </summary>
    public static LicenseCacheLoadResult LegacyWith(EntitlementLicense? license)
    {
        return new LicenseCacheLoadResult(LicenseCacheLoadStatus.LegacyWithoutOwner, null, license);
    }
}
