/*
 * Shows one gateway event in a dialog. On its first Opened it loads the event detail and, at the
 * same time, checks whether the event's channel is still in the admin channel list. The Edit
 * channel button stays hidden until that check succeeds. Clicking it closes the sheet and passes
 * the channel id to OpenChannelRequested, which must be set before the window opens or the check
 * is skipped. The related-request button loads the request through a diagnostics view model and
 * opens its detail sheet, or else shows that model's error message.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayEventSheetWindow : Window
{
    private bool hasLoadedDetail;
    private bool canOpenChannelEditor;
    public System.Action<string>? OpenChannelRequested { get; set; }
    public System.Action<AiRequestSuggestedAction>? NavigateSuggestedAction { get; set; }
    public System.Func<string, Task<AiGatewayChannelsViewModel>>? PrepareChannelEditor { get; set; }

    public AiGatewayEventSheetWindow()
    {
        InitializeComponent();
        Opened += OnOpened;
        KeyDown += OnKeyDown;
    }

    public AiGatewayEventSheetWindow(AiGatewayEventItem item)
        : this()
    {
        DataContext = new AiGatewayEventSheetViewModel(item);
    }

    private async void OnOpened(object? sender, System.EventArgs e)
    {
        // Opened may fire more than once. The flag is set before the first await, so the load runs
        // only once.
        if (hasLoadedDetail)
        {
            return;
        }

        if (DataContext is not AiGatewayEventSheetViewModel viewModel)
        {
            return;
        }

        hasLoadedDetail = true;
        // Hidden first so the button never shows before the channel check has finished.
        this.FindControl<Button>("EditChannelButton")!.IsVisible = false;
        await Task.WhenAll(viewModel.LoadDetailAsync(), RefreshChannelEditAvailabilityAsync(viewModel));
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }

    private async void OnOpenRelatedRequestClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not AiGatewayEventSheetViewModel eventViewModel || eventViewModel.RelatedRequest is not { } requestItem)
        {
            return;
        }

        var viewModel = new AiGatewayRequestDiagnosticsViewModel();
        // Passes the callback on so suggested actions in the request sheet reach this window's
        // caller.
        viewModel.NavigateSuggestedAction = NavigateSuggestedAction;
        await viewModel.OpenRequestCommand.ExecuteAsync(requestItem);
        if (viewModel.IsShowingDetail)
        {
            await new AiGatewayRequestDetailSheetWindow(viewModel).ShowDialog(this);
        }
        else
        {
            // A failed load reuses the channel status text block to show the error.
            this.FindControl<TextBlock>("ChannelUnavailableText")!.Text = viewModel.ErrorMessage;
        }
    }

    private void OnEditChannelClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (!canOpenChannelEditor)
        {
            return;
        }

        if (DataContext is not AiGatewayEventSheetViewModel viewModel || viewModel.ChannelId is null)
        {
            return;
        }

        // Closes this sheet before invoking the callback, so the caller acts on the channel after
        // this dialog closes.
        Close();
        OpenChannelRequested?.Invoke(viewModel.ChannelId);
    }

    private void OnCloseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close();
    }

    private async Task RefreshChannelEditAvailabilityAsync(AiGatewayEventSheetViewModel viewModel)
    {
        // With no callback or no channel id, canOpenChannelEditor stays false and the button stays
        // hidden.
        if (OpenChannelRequested == null || !viewModel.HasChannelId)
        {
            return;
        }

        try
        {
            var channels = await AiGatewayAdminClient.GetChannelsAsync();
            // Matches on Id only. An empty list means no match, so the button stays hidden.
            canOpenChannelEditor = channels.Exists(channel => channel.Id == viewModel.ChannelId);
            this.FindControl<Button>("EditChannelButton")!.IsVisible = canOpenChannelEditor;
            if (!canOpenChannelEditor)
            {
                this.FindControl<TextBlock>("ChannelUnavailableText")!.Text = LanguageManager.GetTranslatedText("AI Models");
            }
        }
        catch (System.Exception ex)
        {
            // 这个按钮只影响跳转体验。查询已经删除的渠道时保留按钮，会让用户在点击后才遇到“找不到渠道”的反馈。
            this.FindControl<TextBlock>("ChannelUnavailableText")!.Text = LanguageManager.GetTranslatedText("AI Models");
            // Only the exception type name is logged. canOpenChannelEditor keeps its false value,
            // so a click does nothing.
            DebugLog.Log($"[AiGateway Events] Could not evaluate channel edit availability: {ex.GetType().Name}");
        }
    }
}
