/*
 * Holds the npm and yarn registry choices and cache paths as observable properties for UI binding.
 * The Temp properties pass each new value on to the matching registry property, so a write through
 * either one raises change notifications for both. RegistryList supplies combo entries whose
 * values match the registry defaults.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;

namespace VelraNo.Models;

public partial class NodejsConfigModel : ObservableObject
{
    /// <summary>
    /// The toolkit generates a public NpmRegistryUrl property with change notification from this
    /// field. Its default equals the value of the first RegistryList entry, and the yarn default
    /// below equals the second.
    /// </summary>
    [ObservableProperty] private string _npmRegistryUrl = "default";
    [ObservableProperty] private string _yarnRegistryUrl = "yarn";
    [ObservableProperty] private string? _npmCachesPath;
    [ObservableProperty] private string? _yarnCachesPath;
    private string _tempNpmRegistryUrl = "default";
    private string _tempYarnRegistryUrl = "yarn";

    /// <summary>
    /// Get temporary NPM registry URL
    /// </summary>
    public string TempNpmRegistryUrl
    {
        get => _tempNpmRegistryUrl;
        set
        {
            // Assigning the current value does nothing, so neither property raises a notification.
            if (_tempNpmRegistryUrl != value)
            {
                _tempNpmRegistryUrl = value;
                OnPropertyChanged(nameof(TempNpmRegistryUrl));
                // Setting NpmRegistryUrl directly does not update the Temp value, so the two can
                // differ afterwards.
                NpmRegistryUrl = value; 
            }
        }
    }
    
    /// <summary>
    /// Get temporary YARN registry URL
    /// </summary>
    public string TempYarnRegistryUrl
    {
        get => _tempYarnRegistryUrl;
        set
        {
            if (_tempYarnRegistryUrl != value)
            {
                _tempYarnRegistryUrl = value;
                OnPropertyChanged(nameof(TempYarnRegistryUrl));
                YarnRegistryUrl = value; 
            }
        }
    }

    [JsonIgnore]
    public ObservableCollection<ComboItemModel<string>> RegistryList
    {
        get => _registryList;
        set
        {
            _registryList = value;
            OnPropertyChanged(nameof(RegistryList));
        }
    }


    /// <summary>
    /// The labels are translated once, when the model is created, so a later language change only
    /// shows up in a new list.
    /// </summary>
    private ObservableCollection<ComboItemModel<string>> _registryList = new()
    {
        new ComboItemModel<string>($"NPM {LanguageManager.GetTranslatedText("Default")}", "default"),
        new ComboItemModel<string>($"YARN {LanguageManager.GetTranslatedText("Default")}", "yarn"),
        new ComboItemModel<string>("Taobao", "taobao"),
        new ComboItemModel<string>("Tencent Cloud", "tenncent"),
        new ComboItemModel<string>(LanguageManager.GetTranslatedText("Custom"), "custom")
    };
}
