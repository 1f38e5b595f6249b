/*
 * Runs the diagnostics for the Diagnostics page and shows their progress. StartAsync runs the
 * orchestrator on a worker thread with a fresh cancellation source, which Cancel signals. While it
 * runs, StepChanged events update CurrentStep on the UI thread, and a one-second timer refreshes
 * Elapsed from a stopwatch. When the run ends, the returned results fill Steps, and SaveLogAsync
 * can export them to a file the user picks.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes; // IClassicDesktopStyleApplicationLifetime
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;           // LanguageManager.GetTranslatedText
using VelraNo.Models.Diagnostics;
using VelraNo.Services.Diagnostics;
using VelraNo.Utils;             // DebugLog

namespace VelraNo.ViewModels;

/// <summary>
/// Drives the Diagnostics page. Holds observable progress state, starts the
/// orchestrator, shows the running step and lists each step's result once the run finishes.
/// </summary>
public partial class DiagnosticsViewModel : ViewModelBase
{
    /// <summary>
    /// The orchestrator is built on the first StartAsync and then reused by every later run.
    /// </summary>
    private readonly Lazy<DiagnosticsOrchestrator> _orchestrator;
    private readonly System.Diagnostics.Stopwatch _stopwatch = new();
    private readonly DispatcherTimer _elapsedTimer;
    /// <summary>
    /// Each run gets a new source, and Cancel signals whichever one is current.
    /// </summary>
    private CancellationTokenSource? _cts;

    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private bool _isDone;
    [ObservableProperty] private string _currentStep;
    [ObservableProperty] private string _elapsed;
    public ObservableCollection<DiagnosticResult> Steps { get; } = new();

    public DiagnosticsViewModel()
        : this(DiagnosticsBootstrap.Build)
    {
    }

    /// <summary>
    /// The public constructor passes DiagnosticsBootstrap.Build as the factory, so building is
    /// deferred until first use.
    /// </summary>
    private DiagnosticsViewModel(Func<DiagnosticsOrchestrator> buildOrchestrator)
    {
        _currentStep = string.Empty;
        _elapsed = FormatElapsed(TimeSpan.Zero);

        _orchestrator = new Lazy<DiagnosticsOrchestrator>(buildOrchestrator);
        _elapsedTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // Each tick copies the stopwatch time into Elapsed, so the display updates at most once
        // per second.
        _elapsedTimer.Tick += (_, _) => Elapsed = FormatElapsed(_stopwatch.Elapsed);
    }

    [RelayCommand]
    public async Task StartAsync()
    {
        // The previous run's source is disposed before being replaced.
        _cts?.Dispose();
        var cts = new CancellationTokenSource();
        _cts = cts;

        IsRunning = true;
        IsDone = false;
        Steps.Clear();

        var orchestrator = _orchestrator.Value;
        // The handler is removed again in finally, so repeated runs never stack duplicate
        // subscriptions on the shared orchestrator.
        orchestrator.StepChanged += OnStepChanged;

        try
        {
            _stopwatch.Restart();
            _elapsedTimer.Start();
            var token = cts.Token;

            // The token also goes to Task.Run, so a cancel before the work starts throws
            // OperationCanceledException, which the empty catch absorbs.
            var results = await Task.Run(() => orchestrator.RunAsync(token), token);
            foreach (var result in results)
            {
                Steps.Add(result);
            }
            // Results that arrive after a late cancel are still listed, but the run is not marked
            // done.
            if (!cts.IsCancellationRequested)
            {
                IsDone = true;
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            orchestrator.StepChanged -= OnStepChanged;
            _elapsedTimer.Stop();
            _stopwatch.Stop();
            // This sets the exact stopped time rather than leaving the last one-second tick.
            Elapsed = FormatElapsed(_stopwatch.Elapsed);
            IsRunning = false;
        }
    }

    [RelayCommand]
    public void Cancel()
    {
        _cts?.Cancel();
    }

    private void OnStepChanged(int index)
    {
        // The index is zero-based, so index 0 shows as the translated prefix followed by 1. The
        // update is posted because the event can fire on the worker thread.
        var text = $"{LanguageManager.GetTranslatedText("Diagnostics.RunningStep")} {index + 1}";
        Dispatcher.UIThread?.Post(() =>
            CurrentStep = text);
    }

    private static string FormatElapsed(TimeSpan elapsed)
    {
        // Only the minutes component is printed, so 1 h 5 min 3 s shows as 05:03.
        return elapsed.ToString(@"mm\:ss");
    }

    /// <summary>
    /// Prompt for a save path and write the formatted diagnostics log to it.
    /// Uses the IStorageProvider API; writes through the file's stream when it
    /// has no local path.
    /// </summary>
    [RelayCommand]
    private async Task SaveLogAsync()
    {
        // With no results there is nothing to export, so no picker opens.
        if (Steps.Count == 0)
        {
            return;
        }

        try
        {
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime
                as IClassicDesktopStyleApplicationLifetime;
            var window = lifetime?.MainWindow;
            var topLevel = window == null ? null : TopLevel.GetTopLevel(window);
            if (topLevel == null)
            {
                return;
            }

            var fileName = LanguageManager.GetTranslatedText("Diagnostics.LogFileName")
                           ?? "velrano-diagnostics.txt";
            var title = LanguageManager.GetTranslatedText("Diagnostics.SaveLog")
                        ?? "Save Diagnostics Log";

            var storageProvider = topLevel.StorageProvider;
            var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                SuggestedFileName = System.IO.Path.GetFileNameWithoutExtension(fileName),
                DefaultExtension = "txt",
                FileTypeChoices = new[]
                {
                    new FilePickerFileType("Text File")
                    {
                        Patterns = new[] { "*.txt" },
                    },
                },
            });

            // A null file means the user closed the picker without choosing one.
            if (file == null)
            {
                return;
            }

            var logContent = DiagnosticsLogExporter.Export(Steps);
            // Storage items without a local path are written through their stream instead.
            var path = file.TryGetLocalPath();
            if (!string.IsNullOrEmpty(path))
            {
                await System.IO.File.WriteAllTextAsync(path, logContent, System.Text.Encoding.UTF8);
            }
            else
            {
                await using var stream = await file.OpenWriteAsync();
                var bytes = System.Text.Encoding.UTF8.GetBytes(logContent);
                await stream.WriteAsync(bytes, 0, bytes.Length);
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed, so saving never throws back into the command.
            DebugLog.Log("[DiagnosticsViewModel] Failed to save the diagnostics log: " + ex.Message,
                "ERROR", "DIAGNOSTICS", Array.Empty<object>());
        }
    }
}
