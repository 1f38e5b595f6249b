/*
 * Holds one navigation entry: a sub-page value, an icon name and a title key, paired with the view
 * model for that entry, plus a translated title and an active flag that views can bind to.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Services;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace VelraNo.ViewModels;

public partial class AiGatewayNavItem : ObservableObject
{
    private readonly AiGatewaySubPage _page;
    private readonly string _iconName;
    private readonly string _titleKey;
    private readonly ViewModelBase _viewModel;

    public AiGatewaySubPage Page => _page;
    public string IconName => _iconName;
    public string TitleKey => _titleKey;

    /// <summary>
    /// The title is looked up again on every read and never stored, so bound views only show a new
    /// language after RefreshTitle is called.
    /// </summary>
    public string Title => LanguageManager.GetTranslatedText(TitleKey);

    /// <summary>
    /// The toolkit generates a public IsActive property from this field, and setting it raises a
    /// change notice.
    /// </summary>
    [ObservableProperty]
    private bool _isActive;

    public ViewModelBase ViewModel => _viewModel;

    public AiGatewayNavItem(AiGatewaySubPage page, string iconName, string titleKey, ViewModelBase viewModel)
    {
        _page = page;
        _iconName = iconName;
        _titleKey = titleKey;
        _viewModel = viewModel;
    }

    /// <summary>
    /// Raises a change notice for Title so that bound views read it again through the translation
    /// lookup.
    /// </summary>
    public void RefreshTitle()
    {
        OnPropertyChanged(nameof(Title));
    }
}
