/*
 * Inline receipt view that copies the bound receipt's plaintext, or a Tag-held export string, to
 * the clipboard of its hosting top level.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayKeyReceiptView : UserControl
{
    public AiGatewayKeyReceiptView()
    {
        InitializeComponent();
    }

    private async void CopyClosedApiKey_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayKeyReceipt receipt)
        {
            // A UserControl has no clipboard of its own, and when the view is detached GetTopLevel
            // yields null, so nothing is copied.
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard is not null) await clipboard.SetTextAsync(receipt.Plaintext);
        }
    }

    private async void ExportCopyCsv_Click(object? sender, RoutedEventArgs e)
    {
        // Only controls whose Tag is a string match this pattern.
        if (sender is not Control { Tag: string payload })
        {
            return;
        }

        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is not null) await clipboard.SetTextAsync(payload);
    }
}
