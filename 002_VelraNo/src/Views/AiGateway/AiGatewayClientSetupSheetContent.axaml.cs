/*
 * Code-behind that only loads the setup sheet's markup.
 */
using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayClientSetupSheetContent : UserControl
{
    public AiGatewayClientSetupSheetContent()
    {
        InitializeComponent();
    }
}
