namespace VelraNo.Messages;

/// <summary>
/// Sent by <c>UserDetailsModel</c> when the signed-in user's avatar image has been downloaded.
/// </summary>
public class UserDetailsModelAvatarUpdatedMessage
{
    public bool IsUserLogin { get; set; }
}
