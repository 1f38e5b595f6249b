/*
 * Shows dialogs one after another on the Avalonia UI thread. EnqueueDialog posts each action to
 * the UI thread, where it is queued and, if no loop is running, ProcessDialogQueue starts draining
 * the queue. Each action is awaited in turn, and its caller's task completes when the action
 * finishes or faults with the action's exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;
using VelraNo.Utils;

namespace VelraNo.Dialog;

public static class DialogQueueManager
{
    private static readonly Queue<QueuedDialog> dialogQueue = new();
    /// <summary>
    /// Set while a drain loop runs, so a later enqueue only adds to the queue instead of starting a
    /// second loop.
    /// </summary>
    private static bool isProcessing = false;

    private class QueuedDialog
    {
        public Func<Task> DialogAction { get; }
        public TaskCompletionSource<bool> CompletionSource { get; }
           
        public QueuedDialog(Func<Task> dialogAction, TaskCompletionSource<bool> completionSource)
        {
            DialogAction = dialogAction;
            CompletionSource = completionSource;
        }
    }

    public static Task EnqueueDialog(Func<Task> dialogAction)
    {
        var tcs = new TaskCompletionSource<bool>();
        
        // Without a classic desktop lifetime, the action is dropped and the caller gets an
        // already-completed task.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime)
        {
            DebugLog.Log("Our window has closed");
            return Task.CompletedTask;
        }

        Dispatcher.UIThread.Post(() =>
        {
            dialogQueue.Enqueue(new QueuedDialog(dialogAction, tcs));
            
            if (!isProcessing)
            {
                ProcessDialogQueue();
            }
        });
        
        return tcs.Task;
    }

    private static async void ProcessDialogQueue()
    {
        isProcessing = true;
        
        try
        {
            while (dialogQueue.Count > 0)
            {
                var dialog = dialogQueue.Dequeue();
                
                try
                {
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await dialog.DialogAction();
                        dialog.CompletionSource.SetResult(true);
                    });
                }
                catch (Exception ex)
                {
                    // A failing action faults only its own caller's task, and the loop carries on
                    // with the next dialog.
                    dialog.CompletionSource.SetException(ex);
                }
                
                await Task.Delay(50);
            }
        }
        finally
        {
            isProcessing = false;
        }
    }
}
