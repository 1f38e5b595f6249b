/*
 * Signal message with nothing but a weak reference back to its sender.
 */
namespace VelraNo.ReferenceMessages;

public class WebServerChangedMessage
{
    public WeakReference Sender { get; set; }
}
