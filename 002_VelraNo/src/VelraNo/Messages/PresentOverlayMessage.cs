using Avalonia.Controls;

namespace VelraNo.Messages;

/// <summary>
/// Asks the main window to present <see cref="Content"/> as an overlay over the page.
/// The overlay closes when the content hides itself (IsVisible = false) or when Content is null.
/// </summary>
public class PresentOverlayMessage
{
    public WeakReference Owner { get; set; }
    public Control? Content { get; set; }
}
