/*
 * Holds Pinggy tunnel settings: a Pro flag, an auth token and a list of domain mappings seeded
 * with one default entry. Each mapping reacts to a change of its local domain in the same way as
 * the Cloudflare one: it logs the value, then fills LocalPort and LocalProtocol from the website
 * record the database returns for that domain.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;

namespace VelraNo.Models;
public partial class PinggyConfigModel : ObservableObject
{
    /// <summary>
    ///     Config Name
    /// </summary>
    public string ConfigName { get; set; } = VelraNoHelper.pinggyConfigName;

    /// <summary>
    /// Pinggy Pro
    /// </summary>     
    [ObservableProperty]
    private bool _isPinggyPro = false;

    /// <summary>
    /// Serverless Pinggy Auth Token
    /// </summary>
    [ObservableProperty]
    private string _authToken = VelraNoHelper.defaultServerlessPinggyAuthToken;

    [ObservableProperty]
    private ObservableCollection<PinggyDomainInfo> _pinggyDomainInfoList;

    /// <summary>
    /// Constructor
    /// </summary>
    public PinggyConfigModel()
    {
        PinggyDomainInfoList = new ObservableCollection<PinggyDomainInfo>();
        PinggyDomainInfoList.Add(new PinggyDomainInfo());
    }
}



public partial class PinggyDomainInfo : ObservableObject
{
    /// <summary>
    /// Local Domain
    /// </summary>
    [ObservableProperty]
    private string _localDomain = VelraNoHelper.DefaultLocalDomain;

    /// <summary>
    /// External Domain (Only for Tunnel Pinggy Pro)
    /// </summary>
    [ObservableProperty]
    private string _externalDomain = VelraNoHelper.DefaultSubDomain;


    /// <summary>
    /// Local Port
    /// </summary>
    [ObservableProperty]
    private string _localPort = VelraNoHelper.DefaultLocalPort;

    /// <summary>
    /// Local Protocol
    /// </summary>
    [ObservableProperty]
    private string _localProtocol = VelraNoHelper.DefaultLocalProtocol;
    partial void OnLocalDomainChanged(string? oldValue, string? newValue)
    {
        // Restoring the old value re-enters this handler. A blank edit therefore gives two log
        // lines and two lookups, the inner one using the restored domain.
        if (string.IsNullOrWhiteSpace(newValue))
        {
            LocalDomain = string.IsNullOrWhiteSpace(oldValue) ? string.Empty : oldValue;
        }
        VelraNo.Utils.DebugLog.Log("[PinggyVC.OnLocalDomainChanged]: LocalDomain is : " + LocalDomain);
        // Any port and protocol entered earlier are overwritten on every domain change, including
        // when the domain falls back to string.Empty.
        var websitePort = DatabaseHelper.GetWebsitePortPtorocolByDomain(LocalDomain);
        LocalPort = websitePort.port;
        LocalProtocol = websitePort.protocol;
    }
}
