namespace VelraNo;

public static partial class Network
{
    // MainMenuSelectedMessage.MenuItemName that opens the Services page; ServiceViewModel then selects SubMenuItemName.
    // Same value as the senders' "Compilers|Packages" (EditConfigView) and Constants.Menu.CONF (DatabaseView).
    public const string kMenuItemService = "Compilers|Packages";
}
