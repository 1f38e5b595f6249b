/*
 * Message naming a menu item and sub-item, with a weakly held sender.
 */
namespace VelraNo.ReferenceMessages;

public class MainMenuSelectedMessage
{
    public WeakReference Sender { get; set; }
    public string MenuItemName { get; set; }

    public string SubMenuItemName { get; set; }
}
