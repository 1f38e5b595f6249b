/*
 * Window that hosts the retention sheet; it only loads its XAML.
 */
using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRequestRetentionSheetWindow : Window
{
    public AiGatewayRequestRetentionSheetWindow()
    {
        InitializeComponent();
    }
}
