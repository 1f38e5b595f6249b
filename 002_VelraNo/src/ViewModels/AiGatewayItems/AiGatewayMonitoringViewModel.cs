using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

// Monitoring page (AiGatewayMonitoringView): the gateway's diagnostic checks, background tasks, capabilities and its
// recent route events; written from the view's calls and the rows' status colours (AiGatewayTaskStatusItem,
// AiGatewayCapabilityItem, AiRouteEventItemViewModel).
public partial class AiGatewayMonitoringViewModel : ViewModelBase
{
    // route event types of GET /admin/events ("fallback / terminal_error")
    public const string EventTypeFailure = "terminal_error";
    public const string EventTypeMisrouted = "fallback";
    public const string EventTypeSlow = "slow";

    public ObservableCollection<AiGatewayDiagnosticCheck> DiagnosticChecks { get; } = new();
    public ObservableCollection<AiGatewayTaskStatusItem> TaskStatuses { get; } = new();
    public ObservableCollection<AiGatewayCapabilityItem> Capabilities { get; } = new();
    public ObservableCollection<AiRouteEventItemViewModel> Events { get; } = new();

    public Action<AiGatewaySubPage>? NavigateRequest { get; set; }
    public Action<AiRouteEventItemViewModel>? OpenEventSheetRequested { get; set; }
    public Action<string>? OpenChannelRequested { get; set; }
    public Action<AiRequestSuggestedAction>? NavigateSuggestedAction { get; set; }

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isEventSheetOpen;

    [ObservableProperty]
    private bool _isEventListAtTop = true;

    public bool HasEvents => Events.Count > 0;
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    partial void OnErrorMessageChanged(string? value) => OnPropertyChanged(nameof(HasError));

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        _ = RefreshCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    private async Task Refresh()
    {
        if (IsLoading) return;
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var diagnostics = await AiGatewayAdminClient.GetDiagnosticsAsync();
            FillChecks(diagnostics);
            var events = await AiGatewayAdminClient.GetEventsAsync(limit: 100);
            var selectedId = Events.FirstOrDefault(e => e.IsSelected)?.Id;
            Events.Clear();
            foreach (var ev in events)
                Events.Add(new AiRouteEventItemViewModel(ev) { IsSelected = ev.Id == selectedId });
            OnPropertyChanged(nameof(HasEvents));
        }
        catch (Exception ex)
        {
            ErrorMessage = LanguageManager.GetTranslatedText("ai_gateway_monitoring_load_failed");
            DebugLog.Log("AI monitoring load failed: " + ex.GetType().Name, nameof(AiGatewayMonitoringViewModel), nameof(Refresh));
        }
        finally
        {
            IsLoading = false;
        }

        // capabilities are optional for the page: an older gateway may not describe them
        try
        {
            var capabilities = await AiGatewayAdminClient.GetCapabilitiesAsync();
            Capabilities.Clear();
            foreach (var cap in (capabilities.Capabilities ?? new()).Select(c => new AiGatewayCapabilityItem
                     {
                         Id = c.Id ?? "", Status = c.Status ?? "unknown", RawStatus = c.Status ?? "-",
                         TestEvidence = c.TestId ?? "-", LastVerifiedAt = c.LastVerifiedAt,
                     }).OrderBy(c => c.GroupOrder))
                Capabilities.Add(cap);
            for (var i = 0; i < Capabilities.Count; i++)
                Capabilities[i].ShowGroupHeader = i == 0 || Capabilities[i - 1].GroupOrder != Capabilities[i].GroupOrder;
        }
        catch (Exception ex)
        {
            DebugLog.Log("AI monitoring capabilities failed: " + ex.GetType().Name, nameof(AiGatewayMonitoringViewModel), nameof(Refresh));
        }
    }

    private void FillChecks(AiGatewayDiagnostics diagnostics)
    {
        DiagnosticChecks.Clear();
        DiagnosticChecks.Add(new AiGatewayDiagnosticCheck
        {
            Name = LanguageManager.GetTranslatedText("ai_gateway_server_diagnostics"),
            Status = string.IsNullOrEmpty(diagnostics.Version) ? "unreachable" : "ok",
            Detail = diagnostics.Version ?? "-",
            Evidence = diagnostics.DbPath ?? "-",
        });
        var channels = diagnostics.Channels;
        DiagnosticChecks.Add(new AiGatewayDiagnosticCheck
        {
            Name = LanguageManager.GetTranslatedText("ai_gateway_step_channel"),
            Status = channels?.Total is not > 0 ? "not_configured" : channels.Unhealthy > 0 ? "failed" : "ok",
            Detail = $"{channels?.Healthy ?? 0}/{channels?.Total ?? 0}",
            Evidence = $"unhealthy {channels?.Unhealthy ?? 0}, quota {channels?.QuotaExhausted ?? 0}, disabled {channels?.Disabled ?? 0}",
            IsChannelCheck = true,
        });

        TaskStatuses.Clear();
        var tasks = diagnostics.BackgroundTaskDetails;
        foreach (var (key, task) in new[]
                 {
                     ("ai_gateway_task_health_check", tasks?.HealthCheck), ("ai_gateway_task_balance_refresh", tasks?.BalanceRefresh),
                     ("ai_gateway_task_allowance_refresh", tasks?.AllowanceRefresh), ("ai_gateway_task_budget_reset", tasks?.BudgetReset),
                     ("ai_gateway_task_maintenance", tasks?.Maintenance),
                 })
        {
            if (task == null) continue;
            TaskStatuses.Add(new AiGatewayTaskStatusItem
            {
                NameKey = key, Status = task.Status ?? "unknown", LastSuccessAt = task.LastSuccessAt, LastError = task.LastError,
                ErrorCode = task.ErrorCode, HasError = !string.IsNullOrEmpty(task.ErrorCode) || !string.IsNullOrEmpty(task.LastError),
                Evidence = task.LastSuccessAt ?? "-",
            });
        }
    }

    [RelayCommand]
    private void OpenChannels() => NavigateRequest?.Invoke(AiGatewaySubPage.Channels);

    public void FocusEvent(AiRouteEventItemViewModel item)
    {
        foreach (var e in Events)
            e.IsSelected = ReferenceEquals(e, item);
    }

    public static string MonitoringStatusForeground(string? status) => status switch
    {
        Common.AiGatewaySuccessRateStatusOk => SemanticColor.TextSuccess,
        Common.AiGatewaySuccessRateStatusWarning => SemanticColor.TextWarning,
        Common.AiGatewaySuccessRateStatusCritical or "failed" or "error" => SemanticColor.TextError,
        _ => SemanticColor.TextMuted
    };

    public static string MonitoringStatusFillColor(string? status) => status switch
    {
        Common.AiGatewaySuccessRateStatusOk => SemanticColor.FillSuccess,
        Common.AiGatewaySuccessRateStatusWarning => SemanticColor.FillWarning,
        Common.AiGatewaySuccessRateStatusCritical or "failed" or "error" => SemanticColor.FillError,
        _ => SemanticColor.FillMuted
    };

    public static string CapabilityStatusForeground(string? status) => status switch
    {
        Common.AiGatewayCapabilityStatusSupported => SemanticColor.TextSuccess,
        Common.AiGatewayCapabilityStatusWorkaround => SemanticColor.TextWarning,
        Common.AiGatewayCapabilityStatusUnsupported => SemanticColor.TextError,
        _ => SemanticColor.TextMuted
    };

    public static string CapabilityStatusFillColor(string? status) => status switch
    {
        Common.AiGatewayCapabilityStatusSupported => SemanticColor.FillSuccess,
        Common.AiGatewayCapabilityStatusWorkaround => SemanticColor.FillWarning,
        Common.AiGatewayCapabilityStatusUnsupported => SemanticColor.FillError,
        _ => SemanticColor.FillMuted
    };
}
