namespace VelraNo.ReferenceMessages;

/// <summary>
/// Sent when the verified VIP entitlement may have changed (license stored or cleared, clock distrusted),
/// so that views bound to <c>SubscriptionModel.IsUserVIP</c> read it again.
/// </summary>
public class VipEntitlementChangedMessage
{
}
