/*
 * Signal-only message whose sender is held weakly, so it can still be collected.
 */
namespace VelraNo.ReferenceMessages;

public class OllamaMailpitChangedMessage
{
    public WeakReference Sender { get; set; }
}
