using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels;

/// <summary>
/// View model of the Projects (websites) page.
/// For now it only holds what the built files need: MainNavMenuData creates it for the menu, DatabaseHelper
/// hands it to the WebsiteNavItemModel rows it reads for the page (the rows keep it as their owner), and
/// PackageManager's Post calls <see cref="UpdateHosts"/>. The page itself (list, editor, commands, messages,
/// Website, ProcessWebsiteConfigFile, OpenUrlInBrowser) comes with the websites issue.
/// </summary>
public partial class WebsiteViewModel : ViewModelBase
{
    /// <summary>
    /// Writes the hosts entries of the enabled sites ("127.0.0.1 domain" under a "# name" line per site)
    /// into VelraNo's block of the system hosts file, replacing the block's previous content.
    /// </summary>
    public static Task UpdateHosts(IEnumerable<WebsiteNavItemModel> websites)
    {
        var hosts = new StringBuilder();

        foreach (var website in websites)
        {
            if (!website.IsEnabled || string.IsNullOrWhiteSpace(website.Domains))
            {
                continue;
            }

            hosts.AppendLine($"# {website.Name}");
            foreach (var domain in website.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                hosts.AppendLine($"127.0.0.1 {domain}");
            }

            hosts.AppendLine();
        }

        return HostsFileService.UpdateAsync(hosts);
    }
}
