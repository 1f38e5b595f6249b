using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayAccessManagementView : UserControl
{
    public AiGatewayAccessManagementView()
    {
        InitializeComponent();
    }
}
