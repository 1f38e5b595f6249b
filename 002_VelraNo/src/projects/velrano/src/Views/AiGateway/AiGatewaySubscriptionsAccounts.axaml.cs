/*
 * Tab wrapper that loads its markup and then replaces its content with a new accounts page view,
 * so the tab shows that shared page.
 */
namespace VelraNo.Views.AiGatewayItems;

using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Tab 包装视图：复用共享页面视图。
/// </summary>
public partial class AiGatewaySubscriptionAccountsView : UserControl
{
    public AiGatewaySubscriptionAccountsView()
    {
        InitializeComponent();
        Content = new AiGatewaySubscriptionAccountsPageView();
    }
}
