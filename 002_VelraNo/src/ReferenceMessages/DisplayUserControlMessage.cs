using Avalonia.Controls;

namespace VelraNo.ReferenceMessages;

/// <summary>
/// Sent by a view model to have the main window show <see cref="UserControl"/> over the page.
/// The overlay closes when the control hides itself (IsVisible = false) or when UserControl is null.
/// </summary>
public class DisplayUserControlMessage
{
    public WeakReference ViewModel { get; set; }
    public UserControl? UserControl { get; set; }
}
