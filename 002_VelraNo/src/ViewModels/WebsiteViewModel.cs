namespace VelraNo.ViewModels;

/// <summary>
/// View model of the Projects (websites) page.
/// For now it only holds what the built files need: MainNavMenuData creates it for the menu, and
/// DatabaseHelper hands it to the WebsiteNavItemModel rows it reads for the page (the rows keep it as
/// their owner). The page itself (list, editor, commands, messages, Website, UpdateHosts,
/// ProcessWebsiteConfigFile, OpenUrlInBrowser) comes with the websites issue.
/// </summary>
public partial class WebsiteViewModel : ViewModelBase
{
}
