/*
 * Holds the editable Cloudflare tunnel settings as observable objects: one config with a tunnel
 * id, an authorization flag, a primary domain and a list of domain mappings. When a mapping's
 * local domain changes, it looks up that site's port and protocol in the database and overwrites
 * its own LocalPort and LocalProtocol with them.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;

namespace VelraNo.Models;
public partial class CloudflaredConfigModel : ObservableObject
{
    /// <summary>
    ///     Config Name
    /// </summary>
    public string ConfigName { get; set; } = VelraNoHelper.cloudflareConfigName;

    /// <summary>
    ///     Tunnel List
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<CloudflaredTunnelDomainInfo> _cloudflaredTunnelDomainList;

    /// <summary>
    ///     Tunnel Id
    /// </summary>
    [ObservableProperty]
    private string _tunnelId = VelraNoHelper.defaultCloudflareTunnelId;

    // 添加认证状态
    [ObservableProperty]
    private bool _isAuthorized = false;

    /// <summary>
    ///     Primary Domain
    /// </summary>
    [ObservableProperty]
    private string _primaryDomain = VelraNoHelper.DefaultPrimaryDomain;

    /// <summary>
    ///     构造方法
    /// </summary>
    public CloudflaredConfigModel()
    {
        CloudflaredTunnelDomainList = new ObservableCollection<CloudflaredTunnelDomainInfo>();

        // The list starts with one default mapping, so a new config already has one editable row.
        CloudflaredTunnelDomainList.Add(new CloudflaredTunnelDomainInfo());
    }
}



public partial class CloudflaredTunnelDomainInfo : ObservableObject
{
    [ObservableProperty] private string _localDomain = VelraNoHelper.DefaultLocalDomain;
    [ObservableProperty] private string _subDomain = VelraNoHelper.DefaultSubDomain;
    [ObservableProperty] private string _localProtocol = VelraNoHelper.DefaultLocalProtocol;
    [ObservableProperty] private string _localPort = VelraNoHelper.DefaultLocalPort;

    /// <summary>
    /// A blank value is replaced by the previous domain, or by string.Empty when that was blank
    /// too. The reassignment re-enters this handler, so one blank edit after "a" looks up "a"
    /// twice.
    /// </summary>
    partial void OnLocalDomainChanged(string? oldValue, string? newValue)
    {
        if (string.IsNullOrWhiteSpace(newValue))
        {
            LocalDomain = string.IsNullOrWhiteSpace(oldValue) ? string.Empty : oldValue;
        }
        var websitePort = DatabaseHelper.GetWebsitePortPtorocolByDomain(LocalDomain);
        LocalPort = websitePort.port;
        LocalProtocol = websitePort.protocol;
    }
}
