namespace VelraNo.ApiClient;

/// <summary>
///     What an API failure says about the session (see <see cref="AuthFailureClassifier"/>).
/// </summary>
public enum AuthFailureKind
{
    /// <summary>No authentication failure.</summary>
    None,

    /// <summary>401 or a known "not logged in" message: the session is dead.</summary>
    Unauthenticated,

    /// <summary>403: the session is alive but not allowed; it is kept.</summary>
    Forbidden,

    /// <summary>The local environment (e.g. the system clock) cannot be trusted.</summary>
    EnvironmentUntrusted,

    /// <summary>The stored session was not restored at startup.</summary>
    SessionRestoreDeclined,
}
