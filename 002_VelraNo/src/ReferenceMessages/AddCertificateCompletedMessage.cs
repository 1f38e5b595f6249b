/*
 * Message with no data beyond a weak reference to whoever sent it.
 */
namespace VelraNo.ReferenceMessages;

public class AddCertificateCompletedMessage
{
    public WeakReference Sender { get; set; }
}
