/*
 * Diagnostics view whose handler opens the retention window as a modal dialog that shares this
 * view's DataContext. After the dialog closes, it refreshes the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRequestDiagnosticsView : UserControl
{
    public AiGatewayRequestDiagnosticsView()
    {
        InitializeComponent();
    }

    private async void OpenRetentionSheet(object? sender, RoutedEventArgs args)
    {
        // A modal dialog needs an owner Window, so nothing opens when the view is not hosted in
        // one.
        if (TopLevel.GetTopLevel(this) is not Window owner)
        {
            return;
        }

        var detailSheet = new AiGatewayRequestRetentionSheetWindow
        {
            DataContext = DataContext
        };

        await detailSheet.ShowDialog(owner);

        // The refresh waits until the dialog has closed, so any retention changes show up in the
        // list.
        if (DataContext is AiGatewayRequestDiagnosticsViewModel viewModel)
        {
            await viewModel.RefreshCommand.ExecuteAsync(null);
        }
    }
}
