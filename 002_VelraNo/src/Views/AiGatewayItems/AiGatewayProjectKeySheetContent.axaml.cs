/*
 * Code-behind for a user control that does nothing beyond loading its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayProjectKeySheetContent : UserControl
{
    public AiGatewayProjectKeySheetContent()
    {
        InitializeComponent();
    }
}
