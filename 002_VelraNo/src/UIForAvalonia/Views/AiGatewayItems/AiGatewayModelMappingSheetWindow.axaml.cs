/*
 * Shows the model-mapping sheet in its own window and builds its view model from a key id, a
 * channel model or a channel view model. Each typed constructor chains to the parameterless one,
 * so the XAML loads and the sheet's close request is wired before DataContext is set; data loading
 * waits until the window opens.
 */
using System;
using Avalonia.Controls;
using VelraNo.Models;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayModelMappingSheetWindow : Window
{
    public AiGatewayModelMappingSheetWindow()
    {
        InitializeComponent();
        Sheet.CloseRequested += OnCloseRequested;
    }

    public AiGatewayModelMappingSheetWindow(string keyId) : this()
    {
        DataContext = new AiGatewayModelMappingSheetViewModel(keyId);
    }

    public AiGatewayModelMappingSheetWindow(AiChannel channel) : this()
    {
        DataContext = new AiGatewayModelMappingSheetViewModel(channel);
    }

    public AiGatewayModelMappingSheetWindow(AiChannelViewModel channel) : this()
    {
        DataContext = new AiGatewayModelMappingSheetViewModel(channel.Id, channel.Name);
    }

    protected override async void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // With the parameterless constructor no view model is set, so nothing loads.
        if (DataContext is AiGatewayModelMappingSheetViewModel vm)
        {
            await vm.LoadAsync();
        }
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        Close();
    }
}
