/*
 * Holds the editable Apache settings as observable properties that CommunityToolkit generates from
 * the private fields, so each assignment raises PropertyChanged for bound views. Ports, timeouts
 * and on/off switches are all stored as raw strings, so text such as "80" or "On" is kept exactly
 * as entered and nothing here parses or range-checks it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class ApacheConfigModel : ObservableObject
{
    /// <summary>
    /// An empty or non-numeric port string is accepted as is.
    /// </summary>
    [ObservableProperty] private string _httpPort;
    [ObservableProperty] private string _httpsPort;
    [ObservableProperty] private string _serverName;
    [ObservableProperty] private string _serverRoot;
    [ObservableProperty] private string _timeout;
    [ObservableProperty] private string _maxKeepAliveRequests;
    [ObservableProperty] private string _keepAliveTimeout;
    [ObservableProperty] private string _accessFileName;
    [ObservableProperty] private string _useCanonicalName;
    [ObservableProperty] private string _serverSignature;
    [ObservableProperty] private string _keepAlive;
    [ObservableProperty] private string _hostnameLookups;
    [ObservableProperty] private string _serverTokens;
    [ObservableProperty] private string _serverAdmin;
    [ObservableProperty] private string _logLevel;
    [ObservableProperty] private string _mpmStartServers;
    /// <summary>
    /// Replacing the collection raises PropertyChanged for Modules, adding or removing entries
    /// raises only the collection's CollectionChanged, and toggling a module raises change on that
    /// ApacheModul alone.
    /// </summary>
    [ObservableProperty] private ObservableCollection<ApacheModul> _modules;
    [ObservableProperty] private string _threadsPerChild;
    [ObservableProperty] private string _maxRequestsPerChild;
    [ObservableProperty] private string _sslSessionCacheTimeout;
    [ObservableProperty] private string _directoryIndex;
    [ObservableProperty] private string _sslCipherSuite;
    [ObservableProperty] private string _sslProxyCipherSuite;
    [ObservableProperty] private string _sslHonorCipherOrder;
    [ObservableProperty] private string _sslStrictSNIVHostCheck;
    [ObservableProperty] private string _protocolsHonorOrder;
    [ObservableProperty] private string _sslProtocol;
    [ObservableProperty] private string _sslProxyProtocol;
    [ObservableProperty] private string _protocols;
}
