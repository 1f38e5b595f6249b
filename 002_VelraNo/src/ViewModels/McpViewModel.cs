/*
 * Shows whether the MCP binary is installed and, for a fixed list of AI clients, whether each
 * client is configured and whether its global rule is present. Detection and every file-changing
 * action run inside Task.Run, and their results are applied to bound properties after the await,
 * on the captured context. The first page activation starts one combined scan that checks the
 * binary first and then every client row in a single background batch. The row commands take the
 * row as their command parameter, do one action, report it through GlobalMessageService and then
 * re-detect that row. Busy flags keep scans from overlapping.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VelraNo.ViewModels;

public partial class McpViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _pageTitle = "MCP Management";

    private readonly DialogService _dialogService = new();

    /// <summary>
    /// Created on first access, which can happen inside a Task.Run worker as well as on the calling
    /// thread.
    /// </summary>
    private AiClientIntegrationService? _aiIntegrationService;
    private AiClientIntegrationService AiIntegrationService => _aiIntegrationService ??= new AiClientIntegrationService();

    private McpBinaryStatusService? _mcpBinaryStatusService;
    private McpBinaryStatusService McpBinaryStatusService => _mcpBinaryStatusService ??= new McpBinaryStatusService();

    /// <summary>
    /// EnsureAiClientRows replaces this collection once; after that only the row objects inside it
    /// change.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AiClientRowModel> _aiClientRows = new();

    [ObservableProperty]
    private bool _isAiClientBusy;

    [ObservableProperty]
    private string _mcpStatusText = string.Empty;

    /// <summary>
    /// Stays at Checking until the first detection result passes through ApplyMcpStatus.
    /// </summary>
    [ObservableProperty]
    private McpInstallState _mcpState = McpInstallState.Checking;

    [ObservableProperty]
    private string _mcpBinaryPath = string.Empty;

    [ObservableProperty]
    private string _mcpVersion = EnvDash.UnknownString;

    /// <summary>
    /// True only when the detected state is Installed; other states, including UpgradeAvailable,
    /// leave it false.
    /// </summary>
    [ObservableProperty]
    private bool _mcpReady;

    private bool _aiClientRowsInitialized;
    /// <summary>
    /// Stops DetectAllMcpStateAsync from running twice at once; its finally block clears it.
    /// </summary>
    private bool _isDetectingAll;
    /// <summary>
    /// Only the first activation starts a scan; later activations keep the results already shown.
    /// </summary>
    private bool _initialMcpScanTriggered;

    /// <summary>
    /// Both the binary-only refresh and the full scan set this flag. The refresh command returns
    /// early while it is set, but the full scan sets it without checking.
    /// </summary>
    [ObservableProperty]
    private bool _isMcpBinaryDetecting;

    /// <summary>
    /// Instance calls install, remove or check rules, while support checks and paths come from
    /// static members of the same type.
    /// </summary>
    private readonly AiRuleWriter _aiRuleWriter = new();

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        if (_initialMcpScanTriggered) return;
        _initialMcpScanTriggered = true;
        // Runs once per view model; a manual rescan uses the refresh commands.
        StartMcpDetection();
    }

    private void EnsureAiClientRows()
    {
        // Idempotent, so every entry point can call it before touching AiClientRows.
        if (_aiClientRowsInitialized) return;
        AiClientRows = new ObservableCollection<AiClientRowModel>
        {
            new(AiClientKind.VsCode, ".cline directory"),
            new(AiClientKind.Cursor, ".cursor directory"),
            new(AiClientKind.ClaudeDesktop, "Claude Desktop global config"),
            new(AiClientKind.Claude, ".claude directory"),
            new(AiClientKind.Codex, ".codex directory"),
            new(AiClientKind.OpenCode, ".config/opencode directory"),
        };
        _aiClientRowsInitialized = true;
    }

    /// <summary>
    /// The scan task is discarded, so nothing here awaits it or sees its exceptions.
    /// </summary>
    public void StartMcpDetection()
    {
        EnsureAiClientRows();
        _ = DetectAllMcpStateAsync();
    }

    [RelayCommand]
    private async Task RefreshMcpBinaryOnlyAsync()
    {
        // A second click while a detection is running does nothing.
        if (IsMcpBinaryDetecting) return;
        IsMcpBinaryDetecting = true;
        try
        {
            var status = await Task.Run(() => McpBinaryStatusService.Detect());
            ApplyMcpStatus(status);
        }
        finally
        {
            IsMcpBinaryDetecting = false;
        }
    }

    [RelayCommand]
    private async Task RefreshOneClientAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        // The per-row flag blocks repeat refreshes of the same row, but other rows can still
        // refresh in parallel.
        if (row.IsDetecting) return;
        row.IsDetecting = true;
        try
        {
            // Client detection and global rule status are read in one worker call and returned as
            // a tuple, so the row is updated only after both are known.
            var result = await Task.Run(() => (AiIntegrationService.Detect(row.Kind), GlobalRuleStatusFor(row.Kind)));
            var (detectResult, ruleText) = result;
            row.ApplyStatus(detectResult);
            row.GlobalRuleStatusText = ruleText;
        }
        finally { row.IsDetecting = false; }
    }

    private async Task DetectAllMcpStateAsync()
    {
        if (_isDetectingAll) return;
        _isDetectingAll = true;
        // All flags are raised before the first await, so the UI shows every row as busy right
        // away.
        IsMcpBinaryDetecting = true;
        EnsureAiClientRows();
        foreach (var row in AiClientRows)
            row.IsDetecting = true;

        try
        {
            var status = await Task.Run(() => McpBinaryStatusService.Detect());
            ApplyMcpStatus(status);
            // Cleared as soon as the binary result is in, so the binary section settles while the
            // client rows are still scanning.
            IsMcpBinaryDetecting = false;

            // The collection reference is copied into a local, and the worker iterates that local.
            var rows = AiClientRows;
            var results = await Task.Run(() =>
            {
                // The worker only collects results. Row properties are set after the await, in the
                // loop below.
                var list = new List<(AiClientRowModel, AiClientStatus, string)>(rows.Count);
                foreach (var row in rows)
                    list.Add((row, AiIntegrationService.Detect(row.Kind), GlobalRuleStatusFor(row.Kind)));
                return list;
            });

            foreach (var (row, clientStatus, ruleText) in results)
            {
                row.ApplyStatus(clientStatus);
                row.GlobalRuleStatusText = ruleText;
                row.IsDetecting = false;
            }
        }
        finally
        {
            // Runs on failure too, so an exception in either detection step cannot leave a row or
            // the binary section stuck as busy. On success, clearing the rows a second time
            // changes nothing.
            _isDetectingAll = false;
            IsMcpBinaryDetecting = false;
            foreach (var row in AiClientRows)
                row.IsDetecting = false;
        }
    }

    private void ApplyMcpStatus(McpInstallStatus status)
    {
        // A null path or version shows as the same placeholder that McpVersion starts with.
        McpBinaryPath = status.BinaryPath ?? EnvDash.UnknownString;
        McpVersion = status.CurrentVersion ?? EnvDash.UnknownString;
        McpReady = status.State == McpInstallState.Installed;
        McpState = status.State;
        McpStatusText = LanguageManager.GetTranslatedText(StatusTextKey(status.State));
    }

    /// <summary>
    /// Returns translation keys, not display text; ApplyMcpStatus passes the key through
    /// LanguageManager. Any state not listed maps to "Unknown".
    /// </summary>
    private static string StatusTextKey(McpInstallState state)
    {
        switch (state)
        {
            case McpInstallState.Checking:
                return "Checking...";
            case McpInstallState.Installed:
                return "Installed";
            case McpInstallState.NotInstalled:
                return "Not installed";
            case McpInstallState.UpgradeAvailable:
                return "Update available";
            case McpInstallState.VelranoNotRunning:
                return "VelraNo is not running";
            case McpInstallState.PermissionError:
                return "Permission denied";
            case McpInstallState.InvalidBinary:
                return "Invalid binary";
            default:
                return "Unknown";
        }
    }

    [RelayCommand]
    private async Task ConfigureAiClientAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        // One busy flag is shared by all rows, so an action on any client marks the whole client
        // area busy.
        IsAiClientBusy = true;
        try
        {
            var result = await Task.Run(() => AiIntegrationService.Integrate(row.Kind));
            await ReportActionResultAsync(result, "AI client configured successfully. Restart the client to activate.", "Failed to configure {0}: {1}", row.DisplayName);
            // Re-detection runs whether or not the action succeeded, so the row shows what is
            // really on disk.
            await RefreshRowStateAsync(row);
        }
        finally { IsAiClientBusy = false; }
    }

    [RelayCommand]
    private async Task RepairAiClientAsync(object? parameter) => await ConfigureAiClientAsync(parameter);

    [RelayCommand]
    private async Task RemoveAiClientAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        IsAiClientBusy = true;
        try
        {
            var result = await Task.Run(() => AiIntegrationService.Remove(row.Kind));
            await ReportActionResultAsync(result, "Removed configuration for {0}.", "Failed to remove configuration for {0}: {1}", row.DisplayName);
            await RefreshRowStateAsync(row);
        }
        finally { IsAiClientBusy = false; }
    }

    [RelayCommand]
    private async Task InstallAiRuleAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        // Support is checked before any dialog opens, so unsupported clients never reach the
        // folder picker.
        if (!AiRuleWriter.SupportsRule(row.Kind))
        {
            await GlobalMessageService.ShowAsync("This client doesn't support rule injection");
            return;
        }

        var relativePath = AiRuleWriter.RelativeRulePath(row.Kind);
        // If a translation lookup returns null, the English key or a bare "{0}" template is used
        // instead.
        var title = LanguageManager.GetTranslatedText("Install rule") ?? "Install rule";
        var subtitleTemplate = LanguageManager.GetTranslatedText("Write rule line for {0}?") ?? "{0}";
        var detailTemplate = LanguageManager.GetTranslatedText("Paste at the top of {0}") ?? "{0}";
        var subtitle = string.Format(subtitleTemplate, row.DisplayName);
        var detail = string.Format(detailTemplate, relativePath);

        var confirm = await _dialogService.ShowConfirmation(subtitle, detail, title);
        // The result is a nullable bool, so a dismissed dialog (null) cancels just like an
        // explicit No.
        if (confirm != true) return;

        var projectFolder = await FolderHelper.SelectFolderPath();
        // An empty or whitespace path means the folder picker was cancelled.
        if (string.IsNullOrWhiteSpace(projectFolder)) return;

        IsAiClientBusy = true;
        try
        {
            var result = await Task.Run(() => _aiRuleWriter.InstallRule(row.Kind, projectFolder));
            // No row refresh follows, because the row's rule text reflects only the global rule
            // and this writes a rule into a project folder.
            await ReportActionResultAsync(result, "Rule written to {0}.", "Failed to write rule file: {1}", row.DisplayName);
        }
        finally { IsAiClientBusy = false; }
    }

    [RelayCommand]
    private async Task InstallAiRuleGloballyAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        if (!AiRuleWriter.SupportsGlobalRule(row.Kind))
        {
            await GlobalMessageService.ShowAsync("This client doesn't support global rules");
            return;
        }

        var globalPath = AiRuleWriter.GlobalRulePath(row.Kind);
        var title = LanguageManager.GetTranslatedText("Install Global Rule") ?? "Install Global Rule";
        var subtitleTemplate = LanguageManager.GetTranslatedText("Create global rule for {0}?") ?? "{0}";
        var detailTemplate = LanguageManager.GetTranslatedText("This will write to {0}") ?? "{0}";
        var subtitle = string.Format(subtitleTemplate, row.DisplayName);
        var detail = string.Format(detailTemplate, globalPath);

        var confirm = await _dialogService.ShowConfirmation(subtitle, detail, title);
        // Unlike the project rule, the global rule has a fixed path, so no folder picker is
        // needed.
        if (confirm != true) return;

        IsAiClientBusy = true;
        try
        {
            var result = await Task.Run(() => _aiRuleWriter.InstallRuleGlobally(row.Kind));
            await ReportActionResultAsync(result, "Global rule written to {0}.", "Failed to write global rule file: {1}", row.DisplayName);
            await RefreshRowStateAsync(row);
        }
        finally { IsAiClientBusy = false; }
    }

    [RelayCommand]
    private async Task RemoveAiRuleGloballyAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        if (!AiRuleWriter.SupportsGlobalRule(row.Kind))
        {
            await GlobalMessageService.ShowAsync("This client doesn't support global rules");
            return;
        }

        var globalPath = AiRuleWriter.GlobalRulePath(row.Kind);
        var title = LanguageManager.GetTranslatedText("Remove Global Rule") ?? "Remove Global Rule";
        var subtitleTemplate = LanguageManager.GetTranslatedText("Remove global rule for {0}?") ?? "{0}";
        var detailTemplate = LanguageManager.GetTranslatedText("This will delete {0}") ?? "{0}";
        var subtitle = string.Format(subtitleTemplate, row.DisplayName);
        var detail = string.Format(detailTemplate, globalPath);

        // Marked destructive because it deletes the global rule file instead of writing one.
        var confirm = await _dialogService.ShowConfirmation(subtitle, detail, title, isDestructive: true);
        if (confirm != true) return;

        IsAiClientBusy = true;
        try
        {
            var result = await Task.Run(() => _aiRuleWriter.RemoveGlobalRule(row.Kind));
            await ReportActionResultAsync(result, "Global rule removed from {0}.", "Failed to remove global rule: {1}", row.DisplayName);
            await RefreshRowStateAsync(row);
        }
        finally { IsAiClientBusy = false; }
    }

    [RelayCommand]
    private async Task OpenAiClientConfigAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        var dir = AiIntegrationService.ConfigDirectory(row.Kind);
        // No path means nothing is opened and no message is shown.
        if (string.IsNullOrWhiteSpace(dir)) return;
        try
        {
            // The platform's own launcher opens the directory: Explorer on Windows, open on macOS
            // and xdg-open elsewhere.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                Process.Start("explorer.exe", dir);
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                Process.Start("open", dir);
            else
                Process.Start("xdg-open", dir);
        }
        catch (Exception ex)
        {
            // A failure to launch is only logged; the user sees no message.
            DebugLog.Log("Failed to open directory: " + ex.Message, "McpViewModel.OpenAiClientConfigAsync", "AiIntegration", Array.Empty<object>());
        }
    }

    [RelayCommand]
    private async Task CopyAiClientConfigAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        var snippet = AiIntegrationService.ManualConfigSnippet(row.Kind);
        await CopyToClipboardAsync(snippet);
        // CopyToClipboardAsync logs failures and returns normally, so this message appears even
        // when nothing was copied.
        await GlobalMessageService.ShowAsync("Copied to clipboard");
    }

    [RelayCommand]
    private async Task CopyAiRuleAsync(object? parameter)
    {
        if (parameter is not AiClientRowModel row) return;
        // Unsupported clients return silently here, unlike the install commands, which show a
        // message.
        if (!AiRuleWriter.SupportsRule(row.Kind)) return;
        var body = AiRuleWriter.RuleBodyForCopy(row.Kind);
        await CopyToClipboardAsync(body);
        await GlobalMessageService.ShowAsync("Copied to clipboard");
    }

    private static async Task CopyToClipboardAsync(string text)
    {
        try
        {
            // Resolved on every call; if no ClipboardService is registered, the copy is skipped
            // without an error.
            var clipboard = ServiceLocator.GetService<ClipboardService>();
            if (clipboard != null)
                await clipboard.SetText(text);
        }
        catch (Exception ex)
        {
            DebugLog.Log("Clipboard write failed: " + ex.Message, "McpViewModel.CopyToClipboard", "AiIntegration", Array.Empty<object>());
        }
    }

    private async Task RefreshRowStateAsync(AiClientRowModel row)
    {
        // Unlike RefreshOneClientAsync, this does not set row.IsDetecting, so the row shows no
        // busy state while it re-detects.
        var (detectResult, ruleText) = await Task.Run(() => (AiIntegrationService.Detect(row.Kind), GlobalRuleStatusFor(row.Kind)));
        row.ApplyStatus(detectResult);
        row.GlobalRuleStatusText = ruleText;
    }

    private string GlobalRuleStatusFor(AiClientKind kind)
    {
        if (!AiRuleWriter.SupportsGlobalRule(kind))
            return "-";
        return LanguageManager.GetTranslatedText(_aiRuleWriter.IsGlobalRuleInstalled(kind) ? "Global rule installed" : "Global rule not installed") ?? "-";
    }

    /// <summary>
    /// Argument {0} is always the display name and {1} is the failure detail, so a template can use
    /// either. For example, "Failed to write rule file: {1}" with detail E becomes "Failed to write
    /// rule file: E", and the display name is not used. Success messages get a null duration, while
    /// failures stay visible for eight seconds. A null Detail becomes "Unknown error".
    /// </summary>
    private static Task ReportActionResultAsync(AiClientActionResult result, string successKey, string failureKey, string displayName)
    {
        if (result.Success)
            return GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText(successKey) ?? "{0}", displayName), null);

        return GlobalMessageService.ShowAsync(
            string.Format(LanguageManager.GetTranslatedText(failureKey) ?? "{0}: {1}", displayName, result.Detail ?? "Unknown error"),
            TimeSpan.FromSeconds(8));
    }
}
