/*
 * Connects an overview view model to modal sheet windows. When the data context changes, the view
 * detaches from the previous view model and assigns its own methods to the new model's request
 * delegates. Each handler asks the model to prepare editing data, then shows a dialog owned by the
 * containing window. After the dialog closes, the handler runs the model's refresh command so the
 * overview picks up any edits.
 */
using Avalonia.Controls;
using System.Windows.Input;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayOverviewView : UserControl
{
    /// <summary>
    /// Remembered so its delegates can be cleared when the data context switches to another object
    /// or to null.
    /// </summary>
    private AiGatewayOverviewViewModel? _vm;

    public AiGatewayOverviewView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => HookVM(DataContext as AiGatewayOverviewViewModel);
    }

    private void HookVM(AiGatewayOverviewViewModel? d)
    {
        // Nulling the old model's delegates keeps it from opening sheets through this view after
        // it has been replaced.
        if (_vm is not null)
        {
            _vm.OpenEventSheetRequested = null;
            _vm.OpenAddChannelSheetRequested = null;
            _vm.OpenChannelEditorSheetRequested = null;
            _vm.OpenClientRouteSheetRequested = null;
            _vm.OpenProjectKeySheetRequested = null;
        }

        _vm = d;
        if (_vm is null) return;

        _vm.OpenEventSheetRequested = ShowEventSheetAsync;
        _vm.OpenAddChannelSheetRequested = ShowAddChannelSheetAsync;
        _vm.OpenChannelEditorSheetRequested = ShowChannelEditorSheetAsync;
        _vm.OpenClientRouteSheetRequested = ShowClientRouteSheetAsync;
        _vm.OpenProjectKeySheetRequested = ShowProjectKeySheetAsync;
    }

    /// <summary>
    /// The event sheet gets the model's channel-editor delegate and navigation action as they stand
    /// now, so it can open the channel editor or navigate from inside the dialog.
    /// </summary>
    private async void ShowEventSheetAsync(AiGatewayEventItem ev)
    {
        if (_vm is null) return;
        // Without a hosting Window there is no dialog owner, so the request is dropped silently.
        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        var sheet = new AiGatewayEventSheetWindow(ev)
        {
            OpenChannelRequested = _vm.OpenChannelEditorSheetRequested,
            NavigateSuggestedAction = _vm.NavigateSuggestedAction
        };
        await sheet.ShowDialog(owner);
    }

    private async void ShowAddChannelSheetAsync()
    {
        if (_vm is null || _vm.PrepareAddChannelEditor is not { } prepare)
            return;
        if (TopLevel.GetTopLevel(this) is not Window owner)
            return;
        // A null result from the preparer cancels the flow before any dialog or refresh happens.
        var channel = await prepare();
        if (channel is null)
            return;
        var sheetWindow = new AiGatewayChannelEditorSheetWindow(channel);
        await sheetWindow.ShowDialog(owner);
        // The refresh runs however the editor dialog was closed, including on cancel.
        await _vm.RefreshCommand.ExecuteAsync(null);
    }

    private async void ShowChannelEditorSheetAsync(string name)
    {
        if (_vm is null || _vm.PrepareChannelEditor is not { } prepare)
            return;
        if (TopLevel.GetTopLevel(this) is not Window owner)
            return;
        var channel = await prepare(name);
        if (channel is null)
            return;
        var sheetWindow = new AiGatewayChannelEditorSheetWindow(channel);
        await sheetWindow.ShowDialog(owner);
        await _vm.RefreshCommand.ExecuteAsync(null);
    }

    private async void ShowClientRouteSheetAsync(string name)
    {
        if (_vm is null || _vm.PrepareClientRouteEditor is not { } prepare)
            return;
        if (TopLevel.GetTopLevel(this) is not Window owner)
            return;
        var clients = await prepare(name);
        if (clients is null)
            return;
        var sheetWindow = new AiGatewayClientRouteSheetWindow(clients);
        await sheetWindow.ShowDialog(owner);
        await _vm.RefreshCommand.ExecuteAsync(null);
    }

    private async void ShowProjectKeySheetAsync(string name)
    {
        if (_vm is null || _vm.PrepareProjectKeyEditor is not { } prepare)
            return;
        if (TopLevel.GetTopLevel(this) is not Window owner)
            return;
        var keys = await prepare(name);
        if (keys is null)
            return;
        var sheetWindow = new AiGatewayProjectKeySheetWindow(keys);
        await sheetWindow.ShowDialog(owner);
        // The receipt is read only after the key sheet closes. If one exists, it is shown in its
        // own dialog before the dismiss command runs and the overview refreshes.
        var receipt = keys.NewKeyReceipt;
        if (receipt is not null)
        {
            var receiptWindow = new AiGatewayKeyReceiptSheetWindow(receipt);
            await receiptWindow.ShowDialog(owner);
            ((ICommand)keys.DismissNewKeyCommand).Execute(null);
        }
        await _vm.RefreshCommand.ExecuteAsync(null);
    }
}
