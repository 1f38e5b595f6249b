using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using VelraNo.Models;
using VelraNo.ViewModels;

namespace VelraNo.Views;

/// <summary>
/// Sign-in view shown as an overlay (UserAvatarView, EditConfigView, AI gateway gates). Cancel hides it;
/// it also hides itself once the user is signed in.
/// </summary>
public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
        DataContext = new LoginViewModel();
    }

    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        UserDetailsModel.Instance.PropertyChanged += UserDetails_PropertyChanged;
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        UserDetailsModel.Instance.PropertyChanged -= UserDetails_PropertyChanged;
        base.OnDetachedFromVisualTree(e);
    }

    // UserDetailsModel.SetData (after a successful sign-in) raises PropertyChanged; it sets IsUserLogin in the same call,
    // so the check runs afterwards on the UI thread.
    private void UserDetails_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (UserDetailsModel.Instance.IsUserLogin)
            {
                IsVisible = false;
            }
        });
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        IsVisible = false;
    }
}
