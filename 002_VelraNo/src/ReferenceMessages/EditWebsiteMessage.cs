/*
 * Message pairing a weakly held sender with the website item it concerns.
 */
using VelraNo.Models;

namespace VelraNo.ReferenceMessages;

public class EditWebsiteMessage
{
    public WeakReference Sender { get; set; }
    public WebsiteNavItemModel Website { get; set; }
}
