/*
 * Code-behind for the model pricing view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayModelPricingView : UserControl
{
    public AiGatewayModelPricingView()
    {
        InitializeComponent();
    }
}
