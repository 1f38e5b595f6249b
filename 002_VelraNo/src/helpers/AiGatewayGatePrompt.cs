/*
 * When an AI Gateway write action is blocked, Send picks a dialog view, broadcasts it with the
 * sender through the default messenger, and returns the reason's message key; Text turns that same
 * key into display text. The view comes from the caller's factory when one is given, which
 * receives whether login is required. Without a factory, LoginRequired gets a login view and any
 * other reason gets an upgrade prompt. A reason of None sends nothing and returns an empty string.
 */
using System;
using System.Globalization;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Services;

namespace VelraNo.Helpers;

/// <summary>
/// Single hash-modal invocation path for AI Gateway write actions.
/// </summary>
public static class AiGatewayGatePrompt
{
    public static string Send(AiGatewayWriteBlockReason reason, object sender, Func<bool, Avalonia.Controls.UserControl>? dialogFactory = null)
    {
        if (reason == AiGatewayWriteBlockReason.None)
        {
            return string.Empty;
        }

        var loginRequired = reason == AiGatewayWriteBlockReason.LoginRequired;
        Avalonia.Controls.UserControl view;
        if (dialogFactory is not null)
        {
            view = dialogFactory(loginRequired);
        }
        else if (loginRequired)
        {
            view = new VelraNo.Views.LoginView();
        }
        else if (reason == AiGatewayWriteBlockReason.GatewayTooOld)
        {
            view = new VelraNo.Views.UpgradePromptView();
        }
        else
        {
            view = new VelraNo.Views.UpgradePromptView();
        }

        // The sender is wrapped in a WeakReference so the message does not by itself keep the
        // sender reachable.
        WeakReferenceMessenger.Default.Send(new AiGatewayWriteGateMessage
        {
            Sender = new WeakReference(sender),
            View = view
        });

        return AiGatewayWriteGate.MessageKey(reason);
    }

    public static string Text(AiGatewayWriteBlockReason reason)
    {
        var key = AiGatewayWriteGate.MessageKey(reason);
        // An empty key skips translation and returns an empty string.
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        var translated = LanguageManager.GetTranslatedText(key);
        if (reason != AiGatewayWriteBlockReason.GatewayTooOld)
        {
            return translated;
        }

        // For GatewayTooOld, the translated text is used as a format string, and the minimum
        // supported gateway version fills its first placeholder.
        return string.Format(CultureInfo.CurrentCulture, translated, AiGatewayWriteGate.MinimumSupportedGatewayVersion);
    }
}
