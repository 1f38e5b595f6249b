/*
 * Code-behind for the mapping template sheet: its Cancel and Apply buttons run commands on an
 * AiGatewayRoutingStrategyViewModel data context, then close the Window hosting the sheet.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayModelMappingTemplateSheetView : UserControl
{
    public AiGatewayModelMappingTemplateSheetView()
    {
        InitializeComponent();
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel)
        {
            viewModel.CancelTemplateEditorCommand.Execute(null);
        }

        // Runs even without the expected data context, so Cancel always tries to dismiss the
        // window.
        Close();
    }

    private async void Apply_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayRoutingStrategyViewModel viewModel)
        {
            await viewModel.ApplyTemplateCommand.ExecuteAsync(null);
            // Closes only once the view model reports the template editor shut; otherwise the
            // sheet stays open.
            if (!viewModel.IsTemplateEditorOpen)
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
