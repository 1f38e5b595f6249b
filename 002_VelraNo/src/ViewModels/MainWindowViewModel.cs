using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Data;
using VelraNo.Helpers;
using VelraNo.Messages;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Views;

namespace VelraNo.ViewModels;

/// <summary>
/// Main window: left navigation (MainNavMenuData), the selected page, the global messages (GlobalMessageService)
/// and the overlay that shows a view sent by one of the overlay messages.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>Messages shown by GlobalMessageService (ItemsControl "MessageHost").</summary>
    public ObservableCollection<MessageViewModel> GlobalMessages { get; } = new();

    private MainNavItemModel[]? _mainMenus;

    /// <summary>
    /// Top-level pages (MainNavMenuData, registered in ServiceLocator). Loaded on first use, i.e. when the window binds
    /// to it, so that ServiceLocator.MainWindowView (set by the MainWindowView constructor) is known when ServiceLocator
    /// configures its services, whichever of window and view model is created first. The first page is selected.
    /// </summary>
    public MainNavItemModel[] MainMenus
    {
        get
        {
            if (_mainMenus == null)
            {
                _mainMenus = ServiceLocator.GetService<MainNavMenuData>().MainMenus;
                SelectedMenu ??= _mainMenus.FirstOrDefault();
            }

            return _mainMenus;
        }
    }

    [ObservableProperty]
    private MainNavItemModel? _selectedMenu;

    /// <summary>View shown over the page; null when no overlay is open.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOverlayOpen))]
    private Control? _overlayContent;

    public bool IsOverlayOpen => OverlayContent != null;

    public MainWindowViewModel()
    {
        WeakReferenceMessenger.Default.Register<MainMenuSelectedMessage>(this, (r, m) => OnMainMenuSelected(m));

        // Overlay messages: each carries a view to show over the page.
        WeakReferenceMessenger.Default.Register<DialogMessage>(this, (r, m) => ShowOverlay(m.View));
        WeakReferenceMessenger.Default.Register<DialogdMessage>(this, (r, m) => ShowOverlay(m.UsercontrData));
        WeakReferenceMessenger.Default.Register<DisplayUserControlMessage>(this, (r, m) => ShowOverlay(m.UserControl));
        WeakReferenceMessenger.Default.Register<OpenOverlayMessage>(this, (r, m) => ShowOverlay(m.Content));
        WeakReferenceMessenger.Default.Register<PresentOverlayMessage>(this, (r, m) => ShowOverlay(m.Content));
        WeakReferenceMessenger.Default.Register<UpgradeViewRequestedMessage>(this, (r, m) => ShowOverlay(m.Content));
        WeakReferenceMessenger.Default.Register<AiGatewayWriteGateMessage>(this, (r, m) => ShowOverlay(m.View));
        WeakReferenceMessenger.Default.Register<AiGatewayLoginNavigationRequest>(this, (r, m) => ShowOverlay(m.Page));
        WeakReferenceMessenger.Default.Register<OpenRewriteRuleMessage>(this, (r, m) => RunOnUiThread(() => OpenRewriteRule(m)));
    }

    /// <summary>
    /// Opens the rewrite-rule editor (OpenRewriteRuleMessage) over the page, in the config frame: Save, Reset and
    /// Delete go to the editor; a saved or deleted rule makes the website page read its rule choices again.
    /// </summary>
    private void OpenRewriteRule(OpenRewriteRuleMessage message)
    {
        var editor = new RewriteRuleEditViewModel(message.WebServer, message.RuleId);
        var title = LanguageManager.GetTranslatedText("Rewrite rule");
        var frame = new EditConfigView { DisplayTitle = title, PageTitle = title, BusinessPage = editor };
        var refresh = () => WeakReferenceMessenger.Default.Send(new RequestRefreshWebsiteMessage { Sender = new WeakReference(this) });
        frame.OnSavedCommand = new RelayCommand(() =>
        {
            if (editor.SaveRule())
            {
                frame.ShowButton(editor);
                refresh();
            }
        });
        frame.OnResetedCommand = new RelayCommand(editor.ConfigReseted);
        frame.OnDeleteCommand = new RelayCommand(() =>
        {
            if (editor.DeleteRule())
            {
                CloseOverlay();
                refresh();
            }
        });
        ShowOverlay(new Border { Background = Brush.Parse("#202024"), Padding = new Thickness(16), Width = 860, Height = 620, Child = frame });
    }

    partial void OnSelectedMenuChanged(MainNavItemModel? oldValue, MainNavItemModel? newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsActive = false;
            oldValue.ViewModel?.OnPageDeactivated();
        }

        if (newValue != null)
        {
            newValue.IsActive = true;
            newValue.ViewModel?.OnPageActivated();
        }
    }

    [RelayCommand]
    private void SelectMenu(MainNavItemModel? menu)
    {
        if (menu != null)
        {
            SelectedMenu = menu;
        }
    }

    /// <summary>
    /// Navigation requested by a page. "SSL" (SslViewModel.JumpToWebSiteConfig) opens the Projects (websites) page;
    /// "Compilers|Packages" (EditConfigView), Constants.Menu.CONF (DatabaseView) and Network.kMenuItemService open the
    /// Services page, whose view model selects SubMenuItemName itself. Any other name is matched against the page titles.
    /// </summary>
    private void OnMainMenuSelected(MainMenuSelectedMessage message)
    {
        var name = message.MenuItemName;
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        string title = name;
        if (name == "SSL")
        {
            title = Translations.L2_Projects;
        }
        else if (name == "Compilers|Packages" || name == Constants.Menu.CONF || name == Network.kMenuItemService)
        {
            title = Translations.L2_Services;
        }

        var menu = MainMenus.FirstOrDefault(m => m.Title == title)
                   ?? MainMenus.FirstOrDefault(m => m.Title == name);
        if (menu == null)
        {
            DebugLog.Log($"MainMenuSelectedMessage: no page for '{name}'");
            return;
        }

        RunOnUiThread(() => SelectedMenu = menu);
    }

    /// <summary>
    /// Shows <paramref name="content"/> over the page. A null content closes the overlay; the overlay also closes when
    /// the content hides itself (the views' Cancel/Exit buttons set IsVisible = false).
    /// </summary>
    private void ShowOverlay(Control? content)
    {
        RunOnUiThread(() =>
        {
            if (content == null)
            {
                CloseOverlay();
                return;
            }

            content.IsVisible = true;
            OverlayContent = content;
        });
    }

    partial void OnOverlayContentChanged(Control? oldValue, Control? newValue)
    {
        if (oldValue != null)
        {
            oldValue.PropertyChanged -= OverlayContent_PropertyChanged;
        }

        if (newValue != null)
        {
            newValue.PropertyChanged += OverlayContent_PropertyChanged;
        }
    }

    private void OverlayContent_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == Visual.IsVisibleProperty && e.NewValue is false && ReferenceEquals(sender, OverlayContent))
        {
            OverlayContent = null;
        }
    }

    [RelayCommand]
    private void CloseOverlay()
    {
        OverlayContent = null;
    }

    private static void RunOnUiThread(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
        }
        else
        {
            Dispatcher.UIThread.Post(action);
        }
    }
}
