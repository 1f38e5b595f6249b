/*
 * Message naming a selected menu item alongside a weakly held sender.
 */
namespace VelraNo.ReferenceMessages
{
    public class SslViewMenuSelectedMessage
    {
        public WeakReference Sender { get; set; }
        public string MenuItemName { get; set; }
    }
}
