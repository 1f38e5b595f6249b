/*
 * Holds editable Caddy settings as observable strings with defaults, plus an AllowSave flag that
 * ValidationData derives from whether the required fields are filled and then reports through
 * OnValidationData.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public partial class CaddyConfigModel : ObservableObject
{
    public event EventHandler<bool>? OnValidationData;

    [ObservableProperty] private string _httpPort  = "80";
    [ObservableProperty] private string _httpsPort = "443";
    [ObservableProperty] private string _bindIp    = "127.0.0.1";
    [ObservableProperty] private string _email;
    [ObservableProperty] private string _adminPort = "2019";


    /// <summary>
    /// JsonIgnore keeps this flag out of System.Text.Json output, so only the settings are
    /// serialized.
    /// </summary>
    [JsonIgnore]
    public bool AllowSave
    {
        get => _allowSave;
        set
        {
            _allowSave = value;
            OnPropertyChanged("AllowSave");
        }
    }

    private void ValidationData()
    {
        // AdminPort is not checked, and Email starts null, which IsNullOrEmpty counts as empty, so
        // a fresh model fails validation.
        if (string.IsNullOrEmpty(HttpPort) || string.IsNullOrEmpty(HttpsPort) || string.IsNullOrEmpty(BindIp) ||
            string.IsNullOrEmpty(Email))
        {
            AllowSave = false;
        }
        else
        {
            AllowSave = true;
        }

        // The event sender is null; subscribers get only the new AllowSave value.
        OnValidationData?.Invoke(null, AllowSave);
    }

    partial void OnHttpPortChanged(string httpPort) { }

    partial void OnHttpsPortChanged(string httpsPort) { }

    partial void OnBindIpChanged(string bindIp) { }

    partial void OnEmailChanged(string email) { }

    /// <summary>
    /// Starts true, so saving is allowed before any validation has run.
    /// </summary>
    private bool _allowSave = true;
}
