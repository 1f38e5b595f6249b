/*
 * Opens modal editor sheets from the routing strategy view. Each handler first runs a view-model
 * command that prepares the editor state, then shows a sheet window whose data context is the same
 * view model, owned by this view's Window. Edit handlers take the target row from the clicked
 * control's data context. Nothing happens unless both the view model and an owning Window are
 * found.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRoutingStrategyView : UserControl
{
    public AiGatewayRoutingStrategyView()
    {
        InitializeComponent();
    }

    private async void OpenAddMapping_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel &&
            TopLevel.GetTopLevel(this) is Window owner)
        {
            // The command runs before the window is created so the sheet binds to already-prepared
            // editor state.
            viewModel.OpenAddMappingCommand.Execute(null);
            // ShowDialog makes the sheet modal to the owner; the sheet's own buttons close it.
            await new AiGatewayModelMappingSheetWindow { DataContext = viewModel }.ShowDialog(owner);
        }
    }

    private async void OpenAddFromTemplate_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel &&
            TopLevel.GetTopLevel(this) is Window owner)
        {
            // Awaited so the asynchronous preparation finishes before the sheet is shown.
            await viewModel.OpenAddFromTemplateCommand.ExecuteAsync(null);
            await new AiGatewayModelMappingTemplateSheetWindow { DataContext = viewModel }.ShowDialog(owner);
        }
    }

    private async void OpenEditRule_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel &&
            sender is Control control &&
            control.DataContext is AiGatewayRoutingStrategyItem item &&
            TopLevel.GetTopLevel(this) is Window owner)
        {
            viewModel.OpenEditRuleCommand.Execute(item);
            await new AiGatewayRoutingRuleSheetWindow { DataContext = viewModel }.ShowDialog(owner);
        }
    }

    private async void OpenAddRule_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel &&
            TopLevel.GetTopLevel(this) is Window owner)
        {
            viewModel.OpenAddRuleCommand.Execute(null);
            await new AiGatewayRoutingRuleSheetWindow { DataContext = viewModel }.ShowDialog(owner);
        }
    }

    private async void OpenEditMapping_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel &&
            sender is Control card &&
            card.DataContext is AiGatewayRoutingStrategyItem row &&
            TopLevel.GetTopLevel(this) is Window owner)
        {
            // Awaited, unlike the rule edit command, so the row is loaded into the editor before
            // the sheet opens.
            await viewModel.OpenEditMappingCommand.ExecuteAsync(row);
            await new AiGatewayModelMappingSheetWindow { DataContext = viewModel }.ShowDialog(owner);
        }
    }
}
