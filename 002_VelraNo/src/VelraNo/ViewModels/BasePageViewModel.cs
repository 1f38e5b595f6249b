using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.ViewModels;

/// <summary>
/// Base of the pages that show one item of their own list (DNS, Diagnostics): the page's key, the page shown
/// on the right, whether that page is a service's, and whether its form can be edited.
/// </summary>
public abstract partial class BasePageViewModel : ViewModelBase
{
    public abstract string Key { get; }

    [ObservableProperty]
    private object? _currentPage;

    [ObservableProperty]
    private bool _isCurrentService;

    [ObservableProperty]
    private bool _canEdit;
}
