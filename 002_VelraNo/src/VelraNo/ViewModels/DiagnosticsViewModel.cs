/*
 * Runs a diagnostics pass over Items and reports its progress. StartAsync resets every item and
 * hands the list to DiagnosticsService.RunAsync, passing callbacks that update Elapsed and
 * CurrentStep; Cancel trips the same CancellationTokenSource that the run observes. SaveLogAsync
 * writes the item results as a plain-text report to a file that the view supplies through
 * ShowSaveFileDialogAction. FormatElapsed turns the seconds reported by the service into a short
 * display string.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models.Diagnostics;
using VelraNo.Services;

namespace VelraNo.ViewModels;

public partial class DiagnosticsViewModel : BasePageViewModel
{
    public override string Key => "Diagnostics";

    /// <summary>
    /// The view sets this; it returns the chosen file, or null when the user backs out, and while
    /// it is unset SaveLogAsync does nothing.
    /// </summary>
    public Func<Task<IStorageFile?>>? ShowSaveFileDialogAction { get; set; }

    [ObservableProperty]
    private string _elapsed = "0s";

    [ObservableProperty]
    private string _currentStep = "";

    [ObservableProperty]
    private bool _isRunning;

    [ObservableProperty]
    private bool _isDone;

    public ObservableCollection<DiagnosticItemModel> Items { get; } = new();

    private CancellationTokenSource? _cts;

    [RelayCommand]
    private async Task StartAsync()
    {
        // Prevents a second run from starting while one is already active.
        if (IsRunning) return;

        // Any earlier source is cancelled and disposed before a fresh one is created, so Cancel
        // always reaches the current run.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        // Every item is reset first so that results from an earlier run are not shown during the
        // new one.
        foreach (var item in Items)
        {
            item.Status = DiagnosticStatus.Pending;
            item.Summary = "";
            item.Recommendation = "";
            item.Details.Clear();
        }

        IsRunning = true;
        IsDone = false;
        CurrentStep = "";
        Elapsed = "0s";

        try
        {
            await DiagnosticsService.RunAsync(
                Items,
                elapsed => Elapsed = FormatElapsed(elapsed),
                step => CurrentStep = step,
                token);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            IsRunning = false;
            // A cancelled run leaves IsDone false even if the service returned without throwing;
            // exceptions other than cancellation still propagate after this block.
            IsDone = !token.IsCancellationRequested;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        _cts?.Cancel();
    }

    [RelayCommand]
    private async Task SaveLogAsync()
    {
        if (ShowSaveFileDialogAction == null)
            return;

        var file = await ShowSaveFileDialogAction();
        if (file == null)
            return;

        await using var stream = await file.OpenWriteAsync();
        await using var writer = new System.IO.StreamWriter(stream);

        await writer.WriteLineAsync("VelraNo Diagnostics Report");
        await writer.WriteLineAsync(new string('=', 80));
        await writer.WriteLineAsync();

        foreach (var item in Items)
        {
            // Pending and any other unlisted status print as empty brackets, "[]".
            var status = item.Status switch
            {
                DiagnosticStatus.Done => "OK",
                DiagnosticStatus.Warning => "WARN",
                DiagnosticStatus.Error => "ERROR",
                _ => ""
            };

            await writer.WriteLineAsync($"[{status}] {item.Name}");
            if (!string.IsNullOrWhiteSpace(item.Summary))
                await writer.WriteLineAsync($"  {item.Summary}");
            if (!string.IsNullOrWhiteSpace(item.Recommendation))
                await writer.WriteLineAsync($"  Recommendation: {item.Recommendation}");

            foreach (var detail in item.Details)
                await writer.WriteLineAsync($"  {detail.Key}: {detail.Value}");

            await writer.WriteLineAsync();
        }
    }

    /// <summary>
    /// Example: 125 gives "2m 5s"; 3725 gives 3725/3600 = 1 hour, 125/60 = 2 minutes and 3725%60 =
    /// 5, so "1h 2m 5s".
    /// </summary>
    private static string FormatElapsed(long seconds)
    {
        if (seconds < 60)
            return $"{seconds}s";
        if (seconds < 3600)
            return $"{seconds / 60}m {seconds % 60}s";

        return $"{seconds / 3600}h {(seconds % 3600) / 60}m {seconds % 60}s";
    }
}
