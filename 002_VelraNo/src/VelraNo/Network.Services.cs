namespace VelraNo;

public static partial class Network
{
    // ServiceViewModel: third argument of its DebugLog lines, and empty defaults.
    public const string kHorizontalDivider = "----------------------------------------";
    public const string kEmpty = "";

    // Service categories (ServiceData's category column): the first sub-nav item, and the web servers
    // that follow the web-server setting.
    public const string kCategoryCommon = "Common";
    public const string kCategoryOthers = "Webserver";

    // Account/package API paths (relative to AppSettings.ApiBaseUrl): the package catalogue, the user.
    public const string kPathPackages = "package/available";
    public const string kPathMyAccount = "user/info";
}
