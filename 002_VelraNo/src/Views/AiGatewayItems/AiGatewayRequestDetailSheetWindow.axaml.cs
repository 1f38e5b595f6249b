/*
 * Dialog window that shows request detail from a diagnostics view model. However the window
 * closes, it runs that view model's CloseDetailCommand, so the view model learns that the detail
 * was dismissed.
 */
using Avalonia.Controls;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRequestDetailSheetWindow : Window
{
    public AiGatewayRequestDetailSheetWindow()
    {
        InitializeComponent();
    }

    public AiGatewayRequestDetailSheetWindow(AiGatewayRequestDiagnosticsViewModel viewModel) : this()
    {
        DataContext = viewModel;
    }

    private void Close(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
    {
        Close();
    }

    protected override void OnClosed(System.EventArgs args)
    {
        // This runs for every kind of close, including the close button and the window frame.
        if (DataContext is AiGatewayRequestDiagnosticsViewModel viewModel)
        {
            viewModel.CloseDetailCommand.Execute(null);
        }

        base.OnClosed(args);
    }
}
