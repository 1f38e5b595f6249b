/*
 * Shows modal confirmation, info, error, warning and custom dialogs over an owner window in an
 * Avalonia desktop app. Each public method passes a lambda to DialogQueueManager.EnqueueDialog.
 * Inside it, the method resolves an owner through GetOwner, closes whatever dialog the shared
 * _dialog field still holds, builds a new CommonDialog around a BaseDialogViewModel, and awaits
 * ShowDialog. Methods that return a value write it into a captured local from inside the lambda
 * and return it once the enqueued task has finished. When no owner can be found, the dialog is
 * skipped and only a debug log entry is written.
 */
using System;
#pragma warning disable CS8618
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;

using VelraNo.Utils;

namespace VelraNo.Dialog;

public class DialogService : IDialogService
{

    /// <summary>
    /// Holds the dialog most recently created by any show method. Each show method closes the
    /// previous one with a false result before replacing it, and Close acts on whatever is held
    /// here.
    /// </summary>
    private CommonDialog? _dialog;

    // Helper to find visible active window to set as owner, prevent unexpected closed
    private Window? GetOwner(Window? owner = null)
    {
        // A caller-supplied owner is returned as is, without checking whether it is visible.
        if (owner != null)
        {
            return owner;
        }
        
        // Only a classic desktop lifetime yields an owner. Any other lifetime, or no running
        // application, returns null, and every show method then aborts.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            if (desktop.MainWindow != null && desktop.MainWindow.IsVisible)
            {
                return desktop.MainWindow;
            }
            // When the main window is missing or hidden, the first active window is used. If no
            // window is active, this returns null.
            return desktop.Windows.FirstOrDefault(w => w.IsActive);
        }
        return null;
    }

    public async Task<bool?> ShowConfirmation(
        string confirmationPrompt,
        string message,
        string title = "Confirmation",
        bool isDestructive = false,
        Window? owner = null,
        string? cancelText = null)
    {
        // This stays false when the owner lookup fails. It is only read after the enqueued lambda
        // has been awaited, so the dialog's own result has already been written by then.
        bool? result = false;
        
        await DialogQueueManager.EnqueueDialog(async () =>
        {
            // Attempting to safely resolve the owner if the main window seems to have been closed or destroyed
            var safeOwner = GetOwner(owner);
            if (safeOwner == null) 
            {
                DebugLog.Log("Owner window not found, dialog aborted.", "DialogService", "DialogService");
                result = false;
                return;
            }

            // The previous dialog is closed with false so its own awaiting caller receives a
            // result before this one replaces it.
            _dialog?.Close(false); 

            _dialog = new CommonDialog
            {
                DataContext = new BaseDialogViewModel
                {
                    IconText = "",
                    IconBrush = new SolidColorBrush(Colors.Blue),
                    Title = title,
                    ConfirmationPrompt = confirmationPrompt,
                    Message = message,
                    IsDestructive = isDestructive
                }
            };
            
            // The cancel text is set on the dialog after construction. A null cancelText is passed
            // through unchanged to SetCancelText.
            _dialog.SetCancelText(cancelText);

            result = await _dialog.ShowDialog<bool?>(safeOwner);
        });
        
        return result;
    }

    /// <summary>
    /// Shows a single-button dialog with a fixed height of 420 and a blue icon brush. Nothing is
    /// returned to the caller.
    /// </summary>
    public async Task ShowInfo(string message, string title = "Information", Window? owner = null)
    {
        await DialogQueueManager.EnqueueDialog(async () =>
        {
            var safeOwner = GetOwner(owner);
            if (safeOwner == null) 
            {
                DebugLog.Log("Owner window not found, info dialog aborted.", "DialogService", "DialogService");
                return;
            }

            _dialog?.Close(false);
            
            _dialog = new CommonDialog
            {
                DataContext = new BaseDialogViewModel
                {
                    IconText = "",
                    IconBrush = new SolidColorBrush(Colors.Blue),
                    Title = title,
                    Message = message,
                    ShowCancel = false, // Info shouldn't have a cancel
                    DialogHeight = 420
                }
            };

            await _dialog.ShowDialog<bool?>(safeOwner);
        });
    }

    public async Task ShowError(string message, string title = "Error", Window? owner = null)
    {
        await DialogQueueManager.EnqueueDialog(async () =>
        {
            var safeOwner = GetOwner(owner);
             if (safeOwner == null) 
            {
                // With no window available, the error message itself goes to the debug log so the
                // text is not lost entirely.
                DebugLog.Log($"Error: {message}", "DialogService", "DialogService");
                return;
            }
            
            _dialog?.Close(false);

            _dialog = new CommonDialog
            {
                DataContext = new BaseDialogViewModel
                {
                    IconText = "",
                    IconBrush = new SolidColorBrush(Colors.OrangeRed),
                    Title = title,
                    Message = message,
                    ShowCancel = false,
                    DialogHeight = 420
                }
            };

            await _dialog.ShowDialog<bool?>(safeOwner);
        });
    }

    /// <summary>
    /// Works like the simpler ShowError but adds a confirmation prompt and enables a copy-log
    /// option whose LogText is the same message string.
    /// </summary>
    public async Task ShowError(string message, string title, string confirmationPrompt, Window? owner = null)
    {
        await DialogQueueManager.EnqueueDialog(async () =>
        {
            var safeOwner = GetOwner(owner);
            if (safeOwner == null) 
            {
                DebugLog.Log($"Error: {message}", "DialogService", "DialogService");
                return;
            }
            
            _dialog?.Close(false);

            _dialog = new CommonDialog
            {
                DataContext = new BaseDialogViewModel
                {
                    IconText = "",
                    IconBrush = new SolidColorBrush(Colors.OrangeRed),
                    Title = title,
                    ConfirmationPrompt = confirmationPrompt,
                    Message = message,
                    ShowCancel = false,
                    ShowCopyLog = true,
                    LogText = message,
                    DialogHeight = 420
                }
            };

            await _dialog.ShowDialog<bool?>(safeOwner);
        });
    }

    /// <summary>
    /// Same layout as ShowInfo, differing only in the yellow icon brush and the default title.
    /// </summary>
    public async Task ShowWarning(string message, string title = "Warning", Window? owner = null)
    {
        await DialogQueueManager.EnqueueDialog(async () =>
        {
            var safeOwner = GetOwner(owner);
            if (safeOwner == null) 
            {
                DebugLog.Log("Owner window not found, warning dialog aborted.", "DialogService", "DialogService");
                return;
            }

            _dialog?.Close(false);

            _dialog = new CommonDialog
            {
                DataContext = new BaseDialogViewModel
                {
                    IconText = "",
                    IconBrush = new SolidColorBrush(Colors.Yellow),
                    Title = title,
                    Message = message,
                    ShowCancel = false,
                    DialogHeight = 420
                }
            };

            await _dialog.ShowDialog<bool?>(safeOwner);
        });
    }
    /// <summary>
    /// Hosts the caller's UserControl as CustomContent. The view model sets no message or cancel
    /// flags here.
    /// </summary>
    public async Task<bool?> ShowCustom(string title, UserControl content, Window? owner = null)
    {
        // Starts as null, unlike ShowConfirmation, but the missing-owner path still sets it to
        // false. A null result can only come from the dialog itself.
        bool? result = null;

        await DialogQueueManager.EnqueueDialog(async () =>
        {
            var safeOwner = GetOwner(owner);
            if (safeOwner == null) 
            {
                DebugLog.Log("Owner window not found, custom dialog aborted.", "DialogService", "DialogService");
                result = false;
                return;
            }

            _dialog?.Close(false); 

            _dialog = new CommonDialog
            {
                DataContext = new BaseDialogViewModel
                {
                    IconText = "",
                    IconBrush = new SolidColorBrush(Colors.Blue),
                    Title = title,
                    CustomContent = content
                }
            };

            result = await _dialog.ShowDialog<bool?>(safeOwner);
        });
        
        return result;
    }
    public void Close()
    {
        // Marshals the close onto the UI thread so this can be called from any thread. The
        // returned operation is not awaited, so Close returns before the dialog has actually
        // closed.
        Dispatcher.UIThread.InvokeAsync(() => 
        {
            _dialog?.Close(false);
        });
    }
}
