namespace VelraNo;

public static partial class Constants
{
    /// <summary><c>state</c> of a <c>velrano://</c> callback whose token is an encrypted session token.</summary>
    public const string PROTOCOL_STATE_NEW_TOKEN = "new_token";

    /// <summary><c>state</c> of a <c>velrano://</c> callback whose token is an encrypted one-time exchange code.</summary>
    public const string PROTOCOL_STATE_EXCHANGE_TOKEN = "exchange_token";

    /// <summary>Folder of the app's per-user files under the user's application-data folder.</summary>
    public const string VelraNoDir = "VelraNo";

    /// <summary>Settings keys of the stored session: token, user snapshot, subscription snapshot.</summary>
    public const string SessionTokenKey = "session_token";
    public const string SessionKeyUser = "session_user";
    public const string SessionKeySubscribe = "session_subscribe";
}
