using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Controls;
using VelraNo.ReferenceMessages;
using VelraNo.ViewModels;
using VelraNo.Models;

namespace VelraNo.Views;

/// <summary>
/// Represents the view of the database service.
/// </summary>
public partial class DatabaseView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseView"/> class.
    /// </summary>
    public DatabaseView()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Pause and play send the same message: open this service's page under the CONF menu. Nothing
    /// is sent unless DataContext is a DatabaseViewModel.
    /// </summary>
    private void PauseButton_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Get current service name from DataContext
        if (DataContext is DatabaseViewModel viewModel)
        {
            var serviceName = viewModel.ServiceName;
            var subMenuItemName = GetSubMenuItemNameForService(serviceName);
            
            // Send navigation message through WeakReferenceMessenger
            WeakReferenceMessenger.Default.Send(new MainMenuSelectedMessage
            {
                Sender = new WeakReference(this),
                MenuItemName = Constants.Menu.CONF,
                SubMenuItemName = subMenuItemName
            });
        }
    }
    
    /// <summary>
    /// Same navigation as the pause handler; service state is not changed here.
    /// </summary>
    private void PlayButton_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Get current service name from DataContext
        if (DataContext is DatabaseViewModel viewModel)
        {
            var serviceName = viewModel.ServiceName;
            var subMenuItemName = GetSubMenuItemNameForService(serviceName);
            
            // Send navigation message through WeakReferenceMessenger
            WeakReferenceMessenger.Default.Send(new MainMenuSelectedMessage
            {
                Sender = new WeakReference(this),
                MenuItemName = Constants.Menu.CONF,
                SubMenuItemName = subMenuItemName
            });
        }
    }
    
    /// <summary>
    /// Get menu name for database service
    /// </summary>
    private string GetSubMenuItemNameForService(string serviceName)
    {
        // Null or empty names pass through unchanged. Matching ignores case, so "MySQL" and
        // "mysql" both map to Constants.Application.MySQL; any other name is used as given.
        if (string.IsNullOrEmpty(serviceName))
            return serviceName;
            
        // MySQL opens the "MySQL" menu; MariaDB (and PostgreSQL) their own, named as the server
        return serviceName.ToLowerInvariant() switch
        {
            "mysql" => Constants.Application.MySQL,
            _ => serviceName
        };
    }

    /// <summary>
    /// Hover toggles every Button sibling in the parent Grid; sender must be a Button inside a
    /// Grid.
    /// </summary>
    private void StackPanel_MouseEnter(object? sender, PointerEventArgs e)
    {
        var parent = (sender as Button).Parent as Grid;
        foreach (var child in parent.Children)
        {
            if (child is Button childEl)
            {
                childEl.IsVisible = !childEl.IsVisible;            
            }
        }
    }

    /// <summary>
    /// Flips the siblings back, so visibility stays right only while enter and leave alternate.
    /// </summary>
    private void StackPanel_MouseLeave(object? sender, PointerEventArgs e)
    {
        var parent = (sender as Button).Parent as Grid;
        foreach (var child in parent.Children)
        {
            if (child is Button childEl)
            {
                childEl.IsVisible = !childEl.IsVisible;            
            }
        }
    }
}
