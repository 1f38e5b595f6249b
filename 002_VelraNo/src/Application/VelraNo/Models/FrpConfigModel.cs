/*
 * Holds frp client settings as observable objects: server address, port, auth token, example
 * config text, and a list of local-to-external domain mappings, each with a certificate file path.
 * A mapping rejects a blank local domain or certificate file by restoring the previous value.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;

namespace VelraNo.Models;
public partial class FrpConfigModel : ObservableObject
{
    /// <summary>
    /// Frp Server Address
    /// </summary>
    [ObservableProperty]
    private string _serverAddress;

    /// <summary>
    /// Frp Server Port
    /// </summary>
    [ObservableProperty]
    private string _serverPort;

    /// <summary>
    /// Frp Auth Token
    /// </summary>
    [ObservableProperty]
    private string _authToken;

    /// <summary>
    /// Frp Example Config Content
    /// </summary>
    [ObservableProperty]
    private string _exampleConfigContent = VelraNoHelper.DefaultExampleConfigContent;
    /// <summary>
    /// Seeded with one empty mapping, so a new config shows one row to fill in.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<FrpDomainInfo> _frpDomainInfoList = new() { new FrpDomainInfo() };
}

public partial class FrpDomainInfo : ObservableObject
{
    [ObservableProperty]
    private string _localDomain = string.Empty;
    [ObservableProperty]
    private string _externalDomain = string.Empty;

    [ObservableProperty]
    private string _certFile = string.Empty;
    // ========== Domain ==========
    partial void OnLocalDomainChanged(string? oldValue, string? newValue)
    {
        // Reverts only when the old value was non-blank. If the old value was already blank, the
        // blank input is kept exactly as typed rather than turned into string.Empty. The
        // reassignment re-runs this handler, which then leaves the restored value alone.
        if (string.IsNullOrWhiteSpace(newValue) && !string.IsNullOrWhiteSpace(oldValue))
        {
            LocalDomain = oldValue ?? string.Empty;
        }

    }
    partial void OnCertFileChanged(string? oldValue, string? newValue)
    {
        if (string.IsNullOrWhiteSpace(newValue) && !string.IsNullOrWhiteSpace(oldValue))
        {
            CertFile = oldValue ?? string.Empty;
        }
    }
}
