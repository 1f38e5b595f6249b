/*
 * Code-behind that only loads the endpoints view's XAML and adds no logic.
 */
using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayEndpointsView : UserControl
{
    public AiGatewayEndpointsView()
    {
        InitializeComponent();
    }
}
