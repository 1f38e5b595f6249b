/*
 * Empty signal message whose sender is referenced weakly rather than held.
 */
namespace VelraNo.ReferenceMessages;

public class RequestRefreshWebsiteMessage
{
    public WeakReference Sender { get; set; }
}
