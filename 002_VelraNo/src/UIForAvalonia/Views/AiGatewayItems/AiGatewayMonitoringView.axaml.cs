/*
 * Forwards clicks and scrolling in the monitoring view to its view model. A diagnostic button
 * either opens channels or reruns the refresh. An event item is focused first, then handed to a
 * view-model callback when one is set, and otherwise shown in a modal event sheet built from the
 * item. The scroll offset sets a flag that tells whether the event list is at the top.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayMonitoringView : UserControl
{
    public AiGatewayMonitoringView()
    {
        InitializeComponent();
    }

    private async void DiagnosticActionButton_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button
            { DataContext: AiGatewayDiagnosticCheck check }
            || DataContext is not AiGatewayMonitoringViewModel vm)
        {
            return;
        }

        // Channel checks are answered by opening channels; every other check triggers a full
        // refresh.
        if (check.IsChannelCheck)
        {
            vm.OpenChannelsCommand.Execute(null);
            return;
        }

        await vm.RefreshCommand.ExecuteAsync(null);
    }

    private async void EventItem_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button
            { DataContext: AiRouteEventItemViewModel item }
            || DataContext is not AiGatewayMonitoringViewModel vm
            || TopLevel.GetTopLevel(this) is not Window owner)
        {
            return;
        }

        vm.FocusEvent(item);
        // A host-supplied callback takes precedence, so the local dialog opens only when none is
        // set.
        if (vm.OpenEventSheetRequested is { } requestSheetOpen)
        {
            requestSheetOpen(item);
            return;
        }

        var sheet = new AiGatewayEventSheetWindow(new AiGatewayEventItem
        {
            EventType = item.EventType ?? "",
            Model = item.Model ?? "",
            ChannelId = item.ChannelId,
            ChannelName = item.ChannelName,
            RequestId = item.RequestId,
            TokenId = item.TokenId,
            TokenName = item.TokenName,
            Detail = item.Event.Detail,
            CreatedAt = item.CreatedAt,
            LatencyMs = item.LatencyMs
        })
        {
            OpenChannelRequested = vm.OpenChannelRequested,
            NavigateSuggestedAction = vm.NavigateSuggestedAction
        };

        // The flag is reset in finally, so it clears even if the dialog throws.
        vm.IsEventSheetOpen = true;
        try
        {
            await sheet.ShowDialog(owner);
        }
        finally
        {
            vm.IsEventSheetOpen = false;
        }
    }

    private void EventScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        if (sender is ScrollViewer { Offset.Y: var offsetY }
            && DataContext is AiGatewayMonitoringViewModel vm)
        {
            // One pixel of tolerance still counts small fractional offsets as the top, e.g. 0.6
            // gives true.
            vm.IsEventListAtTop = offsetY <= 1;
        }
    }
}
