/*
 * Retention sheet content whose handler closes the hosting window, but only when that host is a
 * Window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRequestRetentionSheetView : UserControl
{
    public AiGatewayRequestRetentionSheetView()
    {
        InitializeComponent();
    }

    private void CloseRetentionWindow(object? sender, RoutedEventArgs args)
    {
        if (TopLevel.GetTopLevel(this) is Window window)
        {
            window.Close();
        }
    }
}
