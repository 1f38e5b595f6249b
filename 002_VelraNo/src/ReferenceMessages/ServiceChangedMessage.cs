/*
 * Message whose only content is a weakly referenced sender object.
 */
namespace VelraNo.ReferenceMessages;

public class ServiceChangedMessage
{
    public WeakReference Sender { get; set; }
}
