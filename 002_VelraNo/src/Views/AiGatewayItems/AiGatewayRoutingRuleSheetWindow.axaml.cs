/*
 * Window that hosts the routing rule sheet; it only loads its XAML.
 */
using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRoutingRuleSheetWindow : Window
{
    public AiGatewayRoutingRuleSheetWindow()
    {
        InitializeComponent();
    }
}
