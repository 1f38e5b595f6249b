/*
 * A card view that loads its markup and reacts to the pointer over a button. StackPanel_MouseEnter
 * and StackPanel_MouseLeave each flip the visibility of every Button child in that button's parent
 * Grid, so one enter followed by one leave restores the earlier state.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;

namespace VelraNo.Views;

/// <summary>
/// Represents the view for service monitoring.
/// </summary>
[SuppressMessage("Performance", "CA1822:将成员标记为 static", Justification = "false positive")]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public partial class ServiceMonitorCardView : UserControl
{
        /// <summary>
    /// Initializes a new instance of the <see cref="ServiceMonitorCardView"/> class.
    /// </summary>
    public ServiceMonitorCardView()
    {
        InitializeComponent();
    }
    
    private void StackPanel_MouseEnter(object? sender, PointerEventArgs e)
    {
        // Requires the sender to be a Button placed directly in a Grid; a button hidden before the
        // pointer enters becomes visible here.
        var parent = (sender as Button).Parent as Grid;
        foreach (var child in parent.Children)
        {
            if (child is Button childEl)
            {
                childEl.IsVisible = !childEl.IsVisible;            
            }
        }
    }

    private void StackPanel_MouseLeave(object? sender, PointerEventArgs e)
    {
        // Flips the same Button children back again, undoing the change made on enter.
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
