namespace VelraNo.ReferenceMessages;

/// <summary>
/// Sent when the signed-in user's details change; EditConfigView refreshes its sign-in prompt.
/// </summary>
public class UserInfoChangedMessage
{
}
