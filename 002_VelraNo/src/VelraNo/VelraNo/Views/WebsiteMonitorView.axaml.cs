using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;

namespace VelraNo.Views;

/// <summary>
/// Represents the view of the website monitor control.
/// </summary>
public partial class WebsiteMonitorView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WebsiteMonitorView"/> class.
    /// </summary>
    public WebsiteMonitorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sender must be a Button inside a Grid; entering flips visibility of every Button in that
    /// Grid, the sender included.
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
    /// Flips them back, so the shown set stays correct only while enter and leave alternate.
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
