using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.Models;

public partial class OllamaModelModel : ObservableObject
{
    //  模型名称.
    [ObservableProperty]
    public string _modelName;

    //  图标.
    [ObservableProperty]
    public string _iconName;

    //  选中状态。
    [ObservableProperty]
    private bool _isActive;

    //  模型版本列表。
    [ObservableProperty]
    private ObservableCollection<OllamaModelVersionModel> _modelVersionList;
}
