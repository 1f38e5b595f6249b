using Avalonia.Controls;

namespace VelraNo.Helpers;

/// <summary>
/// Sent by <see cref="AiGatewayGatePrompt"/> when an AI Gateway write is blocked: the main window shows
/// <see cref="View"/> (login or upgrade prompt) as an overlay.
/// The overlay closes when the view hides itself (IsVisible = false) or when View is null.
/// </summary>
public class AiGatewayWriteGateMessage
{
    public WeakReference Sender { get; set; }
    public Control? View { get; set; }
}
