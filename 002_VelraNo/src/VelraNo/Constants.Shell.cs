namespace VelraNo;

public static partial class Constants
{
    public static partial class Menu
    {
        // Main-menu entry of the Services page (service configuration). Sent in MainMenuSelectedMessage.MenuItemName;
        // equal to Network.kMenuItemService so that ServiceViewModel selects the sub-item.
        public const string CONF = "Compilers|Packages";
    }

    public static partial class Application
    {
        // Services-page sub-menu title that DatabaseView opens for MySQL (the MySQL settings page).
        public const string MySQL = "MySQL";
    }
}
