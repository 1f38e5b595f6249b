/*
 * Window code-behind whose constructor only loads the compiled XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views.AiGatewayItems
{
    public partial class AiGatewayBudgetManageSheetWindow : Window
    {
        public AiGatewayBudgetManageSheetWindow()
        {
            InitializeComponent();
        }
    }
}
