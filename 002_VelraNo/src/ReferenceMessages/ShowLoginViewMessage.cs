/*
 * Message carrying a show-or-hide flag and a weakly held sender.
 */
namespace VelraNo.ReferenceMessages;

public class ShowLoginViewMessage
{
    public WeakReference Sender { get; set; }
    public bool IsShow { get; set; }
}
