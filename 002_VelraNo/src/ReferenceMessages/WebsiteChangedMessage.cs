/*
 * Data-free message whose weak sender reference reads null once the sender is collected.
 */
namespace VelraNo.ReferenceMessages;

public class WebsiteChangedMessage
{
    public WeakReference Sender { get; set; }
}
