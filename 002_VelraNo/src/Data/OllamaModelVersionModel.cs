using System.Collections.ObjectModel;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Extensions;

namespace VelraNo.Models;

public partial class OllamaModelVersionModel : ObservableObject
{
    //  模型地址.
    [ObservableProperty]
    public string _url;

    //  模型前缀.
    [ObservableProperty]
    public string _Prefix;

    //  图标.
    [ObservableProperty]
    public string _iconName;

    //  模型名称.
    [ObservableProperty]
    public string _modelName;

    //  模型参数大小。
    [ObservableProperty]
    public string _modelParameter;

    //  模型大小。
    [ObservableProperty]
    public string _modelSizeStr;

    //  是否正在下载。
    [ObservableProperty] 
    private bool _isDownloading;

    //  下载中的分层。
    [ObservableProperty]
    private ObservableCollection<OllamaModelLayerDownloadModel> _downloadLayers;
}
