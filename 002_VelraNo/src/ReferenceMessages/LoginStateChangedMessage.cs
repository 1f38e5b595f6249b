namespace VelraNo.ReferenceMessages;

/// <summary>
/// Sent by <c>LoginController</c> when the session was signed out or cleared (IsLoggedIn = false).
/// </summary>
public class LoginStateChangedMessage
{
    public bool IsLoggedIn { get; set; }
}
