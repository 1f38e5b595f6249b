/*
 * Message naming one service, with its sender tracked through a weak reference.
 */
namespace VelraNo.ReferenceMessages;

public class ServiceRefreshChangedMessage
{
    public WeakReference Sender { get; set; }
    public string ServiceName { get; set; }
}
