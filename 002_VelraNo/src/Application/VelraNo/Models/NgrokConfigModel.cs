/*
 * Holds ngrok settings: an auth token and a list of local-to-external domain mappings, starting
 * with one empty mapping.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;
public partial class NgrokConfigModel : ObservableObject
{
    [ObservableProperty]
    private string _authToken = string.Empty;

    /// <summary>
    ///     Custom Domain List
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<NgrokDomainInfo> _ngrokDomainInfoList = [new NgrokDomainInfo()];
}

public partial class NgrokDomainInfo : ObservableObject
{
    /// <summary>
    /// Local Domain
    /// </summary>
    [ObservableProperty]
    private string _localDomain = string.Empty;

    /// <summary>
    /// External Domain
    /// </summary>
    [ObservableProperty]
    private string _externalDomain = string.Empty;

    // ========== Domain ==========
    partial void OnLocalDomainChanged(string? oldValue, string? newValue)
    {
        // A blank input is replaced by the previous domain, or by string.Empty when that was blank
        // too; for example, clearing "a" restores "a".
        if (string.IsNullOrWhiteSpace(newValue))
        {
            LocalDomain = string.IsNullOrWhiteSpace(oldValue) ? string.Empty : oldValue;
        }
    }
}
