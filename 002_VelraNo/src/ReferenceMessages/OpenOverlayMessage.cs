using Avalonia.Controls;

namespace VelraNo.ReferenceMessages;

/// <summary>
/// Asks the main window to open <see cref="Content"/> (e.g. the login view) as an overlay.
/// The overlay closes when the content hides itself (IsVisible = false) or when Content is null.
/// </summary>
public class OpenOverlayMessage
{
    public WeakReference Sender { get; set; }
    public Control? Content { get; set; }
}
