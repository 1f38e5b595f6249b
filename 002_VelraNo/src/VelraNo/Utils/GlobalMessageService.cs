/*
 * Shows a timed, localized toast in the desktop main window. The text is added to the
 * GlobalMessages collection of the view model bound to the "MessageHost" ItemsControl. Blank text
 * and non-desktop lifetimes are rejected before the UI thread is involved. Translation, lookups
 * and insertion then run on the UI thread. The lifetime callback fades the message's Border to
 * transparent and then removes the item. The returned task does not wait for the message to
 * expire.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Avalonia.VisualTree;
using VelraNo.ViewModels;

namespace VelraNo.Utils;

public static class GlobalMessageService
{
    /// <summary>
    /// Used when the caller passes no duration.
    /// </summary>
    private static readonly TimeSpan DefaultDisplayDuration = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The ItemsControl in the main window must carry this name for messages to appear or be
    /// removed.
    /// </summary>
    private const string MessageHostName = "MessageHost";

    public static Task ShowAsync(string message, TimeSpan? displayDuration = null)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            DebugLog.Log("Message was empty, ignoring");
            return Task.CompletedTask;
        }

        // This early check avoids dispatching at all without a desktop lifetime; it is repeated on
        // the UI thread because the lifetime is read again there.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime)
        {
            DebugLog.Log($"No desktop window available, dropping message: {message}");
            return Task.CompletedTask;
        }

        // The task finishes once the message is queued; the lifetime task below is discarded, so
        // callers do not wait out the display duration.
        return Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // Localization runs here, on the UI thread. Only the resulting string
            // is handed to the message view model.
            var translated = Helpers.LanguageManager.GetTranslatedText(message);
            if (string.IsNullOrWhiteSpace(translated))
            {
                DebugLog.Log($"Message '{message}' translated to empty text, ignoring");
                return;
            }

            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            {
                DebugLog.Log("No desktop window available, dropping message");
                return;
            }

            var window = lifetime.MainWindow;
            if (window is null)
            {
                DebugLog.Log("No open window available, dropping message");
                return;
            }

            // The view model is taken from the host control's DataContext, not the window's, so a
            // host bound elsewhere drops the message.
            if (window.FindControl<ItemsControl>(MessageHostName)?.DataContext is not MainWindowViewModel vm)
            {
                DebugLog.Log("No ViewModel available, dropping message");
                return;
            }

            var viewModel = new MessageViewModel(translated, displayDuration ?? DefaultDisplayDuration);
            vm.GlobalMessages.Add(viewModel);

            // Fire-and-forget, so ManageLifetimeAsync is never awaited.
            _ = viewModel.ManageLifetimeAsync(async item =>
            {
                // Message host is ItemsControl: it holds one ContentPresenter per message,
                // each wrapping the DataTemplate output (a Border).
                var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var host = mainWindow?.FindControl<ItemsControl>(MessageHostName);
                // The host wraps each item in a ContentPresenter whose visual child is the
                // template's Border; that Border is the element animated.
                var messageBorder = (host?.ContainerFromItem(item) as Avalonia.Controls.Presenters.ContentPresenter)
                    ?.GetVisualChildren().OfType<Border>().FirstOrDefault();
                // Without a container the fade is skipped, but the message is still removed below.
                if (messageBorder is null)
                {
                    // Correlate a missing fade-out container with the message text.
                    DebugLog.Log($"Message container not found, skipping the fade-out animation for message '{item.Text}'");
                }
                else
                {
                    var fadeOut = new global::Avalonia.Animation.Animation
                    {
                        // Fill mode Forward holds opacity at 0 after the 400 ms fade, so the
                        // Border stays invisible until the item is removed.
                        Duration = TimeSpan.FromMilliseconds(400),
                        FillMode = global::Avalonia.Animation.FillMode.Forward
                    };

                    // The fade starts from the Border's current opacity, not from a fixed 1.0.
                    fadeOut.Children.Add(new KeyFrame
                    {
                        Cue = new Cue(0.0),
                        Setters = { new global::Avalonia.Styling.Setter(Visual.OpacityProperty, messageBorder.Opacity) }
                    });
                    fadeOut.Children.Add(new KeyFrame
                    {
                        Cue = new Cue(1.0),
                        Setters = { new global::Avalonia.Styling.Setter(Visual.OpacityProperty, 0.0) }
                    });

                    // Awaited so that removal happens only after the fade completes.
                    await fadeOut.RunAsync(messageBorder);
                }

                // Removal needs the host and view model to still exist and the item to still be in
                // the list; otherwise the item is left as it is.
                if (host?.DataContext is MainWindowViewModel parentViewModel && parentViewModel.GlobalMessages.Contains(item))
                {
                    parentViewModel.GlobalMessages.Remove(item);
                }
            });
        });
    }
}
