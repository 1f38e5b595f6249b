using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.ViewModels;

/// <summary>
/// Fallback page shown in place of a page whose view model could not be created (see MainNavMenuData).
/// </summary>
public partial class UnderConstructionViewModel : ViewModelBase
{
    /// <summary>Text shown on the page (reason and stack trace).</summary>
    [ObservableProperty]
    private string? _showMessage;
}
