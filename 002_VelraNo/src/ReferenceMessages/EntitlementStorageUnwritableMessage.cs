namespace VelraNo.ReferenceMessages;

/// <summary>
/// Sent by <c>EntitlementStore</c> when the licence cache cannot be written on this computer.
/// </summary>
public class EntitlementStorageUnwritableMessage
{
}
