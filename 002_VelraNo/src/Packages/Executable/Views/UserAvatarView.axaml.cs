/*
 * Avatar control that, when pressed, picks a dialog body by login state and sends it as a
 * DialogdMessage on the default weak-reference messenger. A logged-in user gets a user details
 * view with a new view model; anyone else gets a login view.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Models;
using VelraNo.ViewModels;
using System;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class UserAvatarView : UserControl
    {
        public UserAvatarView()
        {
            InitializeComponent();
        }

		private void Border_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
		{

        }

        private void Border_Tapped(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            UserControl? content = null;
            // Only an exact true for IsUserLogin counts as logged in; any other value leads to the
            // login view.
            if (UserDetailsModel.Instance.IsUserLogin == true)
            {
                // A new UserDetailsViewModel is created on every press, so the details view starts
                // from fresh view model state each time.
                content = new UserDetailsView()
                {
                    DataContext = new UserDetailsViewModel()
                };
            }
            else
            {
                content = new LoginView();
            }

            // The sender is held through a WeakReference, so the message does not keep this avatar
            // alive.
            WeakReferenceMessenger.Default.Send(new DialogdMessage()
            {
                SenderRef = new WeakReference(this),
                UsercontrData = content
            });
        }
	}
}
