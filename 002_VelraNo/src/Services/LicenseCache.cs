namespace VelraNo.Services.Entitlement;

/// <summary>
/// Outcome of reading the persisted license cache.
/// </summary>
public enum LicenseCacheLoadStatus
{
    /// <summary>A container with an owner and a parseable license of the current schema.</summary>
    Loaded,
    /// <summary>A container without an owner (or of an older shape). Never replayed at startup; only adopted by
    /// the authenticated path.</summary>
    LegacyWithoutOwner,
    /// <summary>The cache could not be read.</summary>
    Failed,
    /// <summary>No cache content -- the unentitled/free baseline.</summary>
    Empty,
}
