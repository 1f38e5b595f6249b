namespace VelraNo.ApiClient;

/// <summary>
/// How <see cref="LoginController.ApplyAuthenticatedSessionAsync"/> ended.
/// </summary>
public enum SessionApplyOutcome
{
    /// <summary>The new session token is current (and stored when asked to).</summary>
    Applied,

    /// <summary>The token could not be stored; the previous session was restored or the session was cleared.</summary>
    StorageFailure,

    /// <summary>Another sign-in or sign-out overtook this one; its result was ignored.</summary>
    Stale,
}
