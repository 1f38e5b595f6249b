using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Dialog;

/// <summary>
/// Content of a <see cref="CommonDialog"/>: icon, title, message, buttons and optional custom content.
/// </summary>
public partial class BaseDialogViewModel : ObservableObject
{
    [ObservableProperty] private string _iconText = string.Empty;
    [ObservableProperty] private IBrush? _iconBrush;
    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string? _confirmationPrompt;
    [ObservableProperty] private string _message = string.Empty;
    [ObservableProperty] private bool _isDestructive;
    [ObservableProperty] private bool _showCancel = true;
    [ObservableProperty] private bool _showCopyLog;
    [ObservableProperty] private string? _logText;
    [ObservableProperty] private double _dialogHeight = double.NaN;
    [ObservableProperty] private Control? _customContent;
}
