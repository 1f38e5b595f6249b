/*
 * Opens the model-mapping sheet as a modal dialog for the channel bound to the clicked button,
 * over the window hosting this page. A field holds the open sheet, so clicks made while it is
 * showing do nothing, and a finally block clears the field once the dialog closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayServicesPageView : UserControl
{
    private AiGatewayModelMappingSheetWindow? _modelMappingSheetWindow;

    public AiGatewayServicesPageView()
    {
        InitializeComponent();
    }

    private async void OnOpenModelMappingClick(object? sender, RoutedEventArgs e)
    {
        if (_modelMappingSheetWindow is not null ||
            sender is not Button { DataContext: AiChannelViewModel viewModel } ||
            TopLevel.GetTopLevel(this) is not Window ownerWindow)
        {
            return;
        }

        _modelMappingSheetWindow = new AiGatewayModelMappingSheetWindow(viewModel);

        try
        {
            await _modelMappingSheetWindow.ShowDialog(ownerWindow);
        }
        finally
        {
            _modelMappingSheetWindow = null;
        }
    }
}
