/*
 * Code-behind for a user-details panel. Closing it hides the panel. Logging out hides it and then
 * awaits LoginController.Logout, and the upgrade button opens the upgrade link through UriHelper.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using VelraNo.ApiClient;
using VelraNo.Helpers;
using VelraNo.Messages;
using System.Net.Mail;

namespace VelraNo;

public partial class UserDetailsView : UserControl
{
    public UserDetailsView()
    {
        InitializeComponent();
    }

    private void Exit_Clicked(object sender, RoutedEventArgs e)
    {
        this.IsVisible = false;
    }

    private async void Logout_Clicked(object sender, RoutedEventArgs e)
    {
        // The panel is hidden before the await, so it disappears while logout is still running.
        this.IsVisible = false;
        await LoginController.Logout();
    }
    
    private void UpgradeButton_Click(object? sender, RoutedEventArgs e)
    {
        UriHelper.OpenUpgradeUrl();
    }
}
