/*
 * Holds the bindable download state of one model layer: its name, a status text, a numeric
 * progress value and a flag for progress changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class OllamaModelLayerDownloadModel : ObservableObject
{
    [ObservableProperty]
    public string _layerName;
 
    [ObservableProperty]
    public string _statusText;

    [ObservableProperty]
    public bool _isDownloadProgressChanged;

    [ObservableProperty]
    public double _progressNum;

    public OllamaModelLayerDownloadModel()
    {
    }
}
