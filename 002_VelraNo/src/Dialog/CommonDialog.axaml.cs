using Avalonia.Controls;
using Avalonia.Interactivity;

namespace VelraNo.Dialog;

/// <summary>
/// The modal dialog that <see cref="DialogService"/> shows; closes with true (confirm) or false (cancel).
/// </summary>
public partial class CommonDialog : Window
{
    public CommonDialog()
    {
        InitializeComponent();
    }

    public void SetCancelText(string? cancelText)
    {
        if (!string.IsNullOrEmpty(cancelText)) CancelButton.Content = cancelText;
    }

    private void Confirm_Click(object? sender, RoutedEventArgs e) => Close(true);

    private void Cancel_Click(object? sender, RoutedEventArgs e) => Close(false);

    private async void CopyLog_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is BaseDialogViewModel vm && Clipboard is { } clipboard)
            await clipboard.SetTextAsync(vm.LogText ?? vm.Message);
    }
}
