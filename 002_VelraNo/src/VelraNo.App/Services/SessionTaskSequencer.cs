using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// Runs operations that share a key one after another, in the order they were submitted.
/// A failing operation is logged and does not stop the ones queued after it.
/// </summary>
public static class SessionTaskSequencer
{
    private static readonly object Lock = new();
    private static readonly Dictionary<string, Task> Tails = new(StringComparer.Ordinal);

    public static Task Track(string key, Func<Task> operation)
    {
        // RunAfter awaits this unfinished task, so it returns at once. The operation therefore
        // never runs while the lock is held, and it starts only after its tail is registered.
        // Continuations run asynchronously, so SetResult does not run the operation on the
        // caller's thread.
        var submission = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Task chained;
        lock (Lock)
        {
            Tails.TryGetValue(key, out var previousTail);
            chained = RunAfter(submission.Task, previousTail, key, operation);
            Tails[key] = chained;
        }
        submission.SetResult();
        // The returned task completes without a fault even when the operation fails, because
        // RunAfter logs and swallows the failure.
        return chained;
    }

    private static async Task RunAfter(Task submission, Task? previousTail, string key, Func<Task> operation)
    {
        await submission;

        if (previousTail != null)
        {
            try { await previousTail; } catch { /* the task that failed reported it itself */ }
        }

        try { await operation(); }
        catch (Exception ex)
        {
            DebugLog.Log($"task for {key} failed: {ex.GetType().Name} {ex.Message}");
        }
    }

    /// <summary>
    /// Waits until no operation queued for the key is still pending,
    /// including operations queued while waiting.
    /// </summary>
    public static async Task WaitForIdleAsync(string key)
    {
        while (true)
        {
            Task? tail;
            lock (Lock) { Tails.TryGetValue(key, out tail); }
            if (tail == null) return;

            try { await tail; } catch { /* the task that failed reported it itself */ }

            lock (Lock)
            {
                // An unchanged tail means nothing new was queued while waiting. Otherwise the loop
                // waits for the newer tail.
                if (Tails.TryGetValue(key, out var now) && ReferenceEquals(now, tail)) return;
            }
        }
    }
}
