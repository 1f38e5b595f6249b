using Avalonia.Controls;

namespace VelraNo.ReferenceMessages;

/// <summary>
/// Sent by the header upgrade button: the main window shows <see cref="Content"/> (the upgrade prompt) as an overlay.
/// The overlay closes when the content hides itself (IsVisible = false) or when Content is null.
/// </summary>
public class UpgradeViewRequestedMessage
{
    public WeakReference Sender { get; set; }
    public Control? Content { get; set; }
}
