namespace VelraNo.ApiClient;

/// <summary>
/// Result of <see cref="LoginController.CheckToken"/>.
/// </summary>
public enum TokenCheckOutcome
{
    /// <summary>No user is signed in; nothing was checked.</summary>
    NotSignedIn,

    /// <summary>The authority rejected the session and it was cleared.</summary>
    Invalidated,

    /// <summary>The authority confirmed the session.</summary>
    Valid,

    /// <summary>The authority could not be asked (offline, server error); the session is unchanged.</summary>
    Indeterminate,
}
