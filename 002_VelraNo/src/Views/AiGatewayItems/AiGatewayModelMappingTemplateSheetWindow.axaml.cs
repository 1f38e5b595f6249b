/*
 * Window that hosts the template sheet; it only loads its XAML.
 */
using Avalonia.Controls;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayModelMappingTemplateSheetWindow : Window
{
    public AiGatewayModelMappingTemplateSheetWindow()
    {
        InitializeComponent();
    }
}
