using Avalonia.Controls;

namespace VelraNo.Messages;

/// <summary>
/// Asks the main window to show <see cref="View"/> over the page (e.g. the upgrade prompt from the AI page).
/// The overlay closes when the view hides itself (IsVisible = false) or when View is null.
/// </summary>
public class DialogMessage
{
    public WeakReference Owner { get; set; }
    public Control? View { get; set; }
}
