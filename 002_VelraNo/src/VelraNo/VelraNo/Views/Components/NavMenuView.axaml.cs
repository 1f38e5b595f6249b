/*
 * A collapsible navigation group: styled properties hold the group name, its sub-items, an
 * expanded flag and commands supplied by the host, and the code-behind turns clicks and pointer
 * moves into flag changes or command calls. Clicking a sub-item button passes that button's Tag to
 * OnMenuItemSelectedCommand. The expand toggle flips IsGroupExpanded, which starts as true.
 * Pointer enter and leave on a button each flip the visibility of the Button children of its
 * parent Grid, so the two handlers undo each other when they arrive in pairs.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;

namespace VelraNo.Views;

public partial class NavMenuView : UserControl
{
    /// <summary>
    /// Sub-items of the group; null until the host sets or binds a collection.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<SubNavItemModel>?> NavMenusProperty =
        AvaloniaProperty.Register<NavMenuView, ObservableCollection<SubNavItemModel>?>(nameof(NavMenus));
        
    public static readonly StyledProperty<string?> MenuNameProperty =
        AvaloniaProperty.Register<NavMenuView, string?>(nameof(MenuName));
        
    /// <summary>
    /// Defaults to true, so a new group starts expanded until ToggleExpand_Click flips it.
    /// </summary>
    public static readonly StyledProperty<bool> IsGroupExpandedProperty =
        AvaloniaProperty.Register<NavMenuView, bool>(nameof(IsGroupExpanded), defaultValue: true);
        
    public static readonly StyledProperty<string?> ServiceNameProperty =
        AvaloniaProperty.Register<NavMenuView, string?>(nameof(ServiceName));
        
    /// <summary>
    /// Run by MenuItem_Click with the clicked button's Tag; while it is null, sub-item clicks have
    /// no effect.
    /// </summary>
    public static readonly StyledProperty<IRelayCommand<object>?> OnMenuItemSelectedCommandProperty =
        AvaloniaProperty.Register<NavMenuView, IRelayCommand<object>?>(nameof(OnMenuItemSelectedCommand));
        
    /// <summary>
    /// This command and the two service commands below are not invoked by any handler in this
    /// code-behind; their values are only stored.
    /// </summary>
    public static readonly StyledProperty<IRelayCommand<string?>?> NavigateToPackageCommandProperty =
        AvaloniaProperty.Register<NavMenuView, IRelayCommand<string?>?>(nameof(NavigateToPackageCommand));
        
    public static readonly StyledProperty<IRelayCommand<object>?> StartServiceCommandProperty =
        AvaloniaProperty.Register<NavMenuView, IRelayCommand<object>?>(nameof(StartServiceCommand));
        
    public static readonly StyledProperty<IRelayCommand<object>?> StopServiceCommandProperty =
        AvaloniaProperty.Register<NavMenuView, IRelayCommand<object>?>(nameof(StopServiceCommand));

    public NavMenuView()
    {
        // Loads the control's markup; elements and handlers named there are not available before
        // this call.
        InitializeComponent();
    }

    /// <summary>
    /// These wrappers read and write through GetValue and SetValue, so bindings and styles see
    /// every change.
    /// </summary>
    public ObservableCollection<SubNavItemModel>? NavMenus
    {
        get => GetValue(NavMenusProperty);
        set => SetValue(NavMenusProperty, value);
    }
    
    public string? MenuName
    {
        get => GetValue(MenuNameProperty);
        set => SetValue(MenuNameProperty, value);
    }
    
    public bool IsGroupExpanded
    {
        get => GetValue(IsGroupExpandedProperty);
        set => SetValue(IsGroupExpandedProperty, value);
    }
    
    public string? ServiceName
    {
        get => GetValue(ServiceNameProperty);
        set => SetValue(ServiceNameProperty, value);
    }
    
    public IRelayCommand<object>? OnMenuItemSelectedCommand
    {
        get => GetValue(OnMenuItemSelectedCommandProperty);
        set => SetValue(OnMenuItemSelectedCommandProperty, value);
    }
    
    public IRelayCommand<string?>? NavigateToPackageCommand
    {
        get => GetValue(NavigateToPackageCommandProperty);
        set => SetValue(NavigateToPackageCommandProperty, value);
    }
    
    public IRelayCommand<object>? StartServiceCommand
    {
        get => GetValue(StartServiceCommandProperty);
        set => SetValue(StartServiceCommandProperty, value);
    }
    
    public IRelayCommand<object>? StopServiceCommand
    {
        get => GetValue(StopServiceCommandProperty);
        set => SetValue(StopServiceCommandProperty, value);
    }

    /// <summary>
    /// Handles the click event on the expand/collapse button.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private void ToggleExpand_Click(object sender, RoutedEventArgs e)
    {
        // Each click inverts the current value: true becomes false, and the next click restores
        // true.
        IsGroupExpanded = !IsGroupExpanded;
    }

    /// <summary>
    /// Handles the click event on sub navigation menu items.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Only Button senders are handled; any other sender is ignored.
        if (sender is Button button)
        {
            // Whatever the markup put in Tag is passed on unchanged as an object, not converted to
            // a string.
            var menuItemName = button.Tag;
            if (menuItemName is not null)
            {
                // With no command bound, the null-conditional call skips execution.
                OnMenuItemSelectedCommand?.Execute(menuItemName);
            }
        }
    }
    
    /// <summary>
    /// Relies on toggling rather than setting a fixed value: a Button child that starts hidden
    /// becomes visible here and hidden again in StackPanel_MouseLeave.
    /// </summary>
    private void StackPanel_MouseEnter(object? sender, PointerEventArgs e)
    {
        // Requires the sender to be a Button whose direct parent is a Grid.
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
    /// Applies the same flip as StackPanel_MouseEnter, so after one enter and one leave every
    /// Button child is back to its earlier visibility.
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
