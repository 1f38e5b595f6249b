using Avalonia.Controls;

namespace VelraNo.Views;

/// <summary>
/// Sent by the header components (UserAvatarView, MemberIconView): the main window shows
/// <see cref="UsercontrData"/> (user details, login or upgrade prompt) as an overlay.
/// The overlay closes when the control hides itself (IsVisible = false) or when UsercontrData is null.
/// </summary>
public class DialogdMessage
{
    public WeakReference SenderRef { get; set; }
    public UserControl? UsercontrData { get; set; }
}
