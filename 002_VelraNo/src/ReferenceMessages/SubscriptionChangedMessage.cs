namespace VelraNo.ReferenceMessages;

/// <summary>
/// Sent by <c>SubscriptionModel</c> when the plan name changes.
/// </summary>
public class SubscriptionChangedMessage
{
    public string Plan { get; set; } = string.Empty;
}
