/*
 * Code-behind for the routing rule sheet: Cancel and Save run rule-editor commands on an
 * AiGatewayRoutingStrategyViewModel data context, then close the Window hosting the sheet.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRoutingRuleSheetView : UserControl
{
    public AiGatewayRoutingRuleSheetView()
    {
        InitializeComponent();
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel)
        {
            viewModel.CancelRuleEditorCommand.Execute(null);
        }

        // Runs even without the expected data context, so Cancel always tries to dismiss the
        // window.
        Close();
    }

    private async void Save_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel)
        {
            await viewModel.SaveRuleCommand.ExecuteAsync(null);
            // Closes only once the view model reports the rule editor shut; otherwise the sheet
            // stays open.
            if (!viewModel.IsRuleEditorOpen)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Does nothing when the view is not hosted in a Window.
    /// </summary>
    private void Close()
    {
        if (TopLevel.GetTopLevel(this) is Window window)
        {
            window.Close();
        }
    }
}
