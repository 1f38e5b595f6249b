/*
 * Carries nothing but a weak reference that does not keep its sender alive.
 */
namespace VelraNo.ReferenceMessages;

public class PackageChangedMessage
{
    public WeakReference Sender { get; set; }
}
