/*
 * Code-behind that only loads the receipt view's markup.
 */
using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayClientSetupReceiptView : UserControl
{
    public AiGatewayClientSetupReceiptView()
    {
        InitializeComponent();
    }
}
