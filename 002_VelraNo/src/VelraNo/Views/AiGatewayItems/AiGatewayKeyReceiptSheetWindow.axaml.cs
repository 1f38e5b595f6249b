/*
 * Sheet window that shows an AiGatewayKeyReceipt set as its DataContext. Its copy buttons put the
 * receipt's plaintext, or an export string held in the clicked control's Tag, on the clipboard. A
 * toggle switches the extra fields between a structured view and a JSON view.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayKeyReceiptSheetWindow : Window
{
    public AiGatewayKeyReceiptSheetWindow()
    {
        InitializeComponent();
    }

    public AiGatewayKeyReceiptSheetWindow(AiGatewayKeyReceipt receipt) : this()
    {
        DataContext = receipt;
    }

    /// <summary>
    /// Does nothing when no receipt is bound or the window has no clipboard.
    /// </summary>
    private async void CopyKeyButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiGatewayKeyReceipt receipt && Clipboard is not null)
        {
            await Clipboard.SetTextAsync(receipt.Plaintext);
        }
    }

    private async void CopyCsvExportButton_Click(object? sender, RoutedEventArgs e)
    {
        // One handler serves any control whose Tag carries an export string, and tags that are not
        // strings are ignored.
        if (sender is not Control control || control.Tag is not string payload)
        {
            return;
        }

        if (Clipboard is not null)
        {
            await Clipboard.SetTextAsync(payload);
        }
    }

    private void ExtraFieldsToggle_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        // An unchecked or null toggle counts as JSON mode, which shows the JSON view and its
        // highlight layer together.
        bool structured = ExtraFieldsToggle.IsChecked == true;
        ExtraFieldsStructuredView.IsVisible = structured;
        ExtraFieldsJsonView.IsVisible = !structured;
        ExtraFieldsJsonHighlight.IsVisible = !structured;
    }

    private void CloseButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    protected override void OnClosed(System.EventArgs e)
    {
        // Clearing DataContext releases the receipt, plaintext included, once the window closes.
        DataContext = null;
        base.OnClosed(e);
    }
}
