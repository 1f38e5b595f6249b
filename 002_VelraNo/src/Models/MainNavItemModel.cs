/*
 * Holds one navigation entry: icon text, title, an optional SVG path and a view model, all fixed
 * at construction, plus a mutable IsActive flag.
 */
using VelraNo.ViewModels;

namespace VelraNo.Models;

using CommunityToolkit.Mvvm.ComponentModel;

public partial class MainNavItemModel(string iconText, string title, ViewModelBase viewModel, string? iconSvgPath = null) : ObservableObject
{
    private readonly string _iconText = iconText;
    public string IconText => _iconText;

    private readonly string _title = title;
    public string Title => _title;

    private readonly ViewModelBase _viewModel = viewModel;
    public ViewModelBase ViewModel => _viewModel;

    private readonly string? _iconSvgPath = iconSvgPath;
    public string? IconSvgPath => _iconSvgPath;

    /// <summary>
    /// The toolkit generates a notifying IsActive property from this field.
    /// </summary>
    [ObservableProperty]
    private bool _isActive;
}
