/*
 * Declares the observable state of the model picker: the current model, the expansion and download
 * flags, and the filtered model list. The toolkit generates public properties with change
 * notification from these fields.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using Avalonia.Platform;
using Avalonia;
using Avalonia.Media.Imaging;
using VelraNo.Components;
using VelraNo.Extensions;

namespace VelraNo.ViewModels;

public partial class AiViewModel : ViewModelBase
{
    [ObservableProperty]
    public bool _aiModelActive;

    [ObservableProperty]
    private OllamaModelModel? _currentAIModel;

    [ObservableProperty]
    public bool _isAiModelGroupExpanded;

    [ObservableProperty]
    public bool _ollamaModelDownloading;

    [ObservableProperty]
    public ObservableCollection<OllamaModelModel> _filteredModelList;
}
