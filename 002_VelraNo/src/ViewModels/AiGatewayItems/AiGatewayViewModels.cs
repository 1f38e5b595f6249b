/*
 * Builds the detail sheet for one gateway event. Event fields are shown as soon as the sheet is
 * constructed. LoadDetailAsync then fetches the related request by the event's request id and
 * keeps it only if the returned id matches. Once it is kept, the request's values take precedence
 * in the display properties, and the event's values fill any gaps. Because the properties are
 * computed with no backing fields, NotifyProperties must run after each successful load so that
 * bindings re-read them. The file also defines a small immutable entry that pairs a model with a
 * reason text and a warning or info brush.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Services;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AiGatewayEventSheetViewModel : ObservableObject
{
    public const string DisplaySeparator = " · ";
    private readonly AiGatewayEventItem _item;
    /// <summary>
    /// Takes a request id and returns its detail. The default is
    /// AiGatewayAdminClient.GetRequestDetailAsync, and a different loader can be passed to the
    /// constructor.
    /// </summary>
    private readonly Func<string, Task<VelraNo.Models.AiRequestDetailResponse>> _loadRequestDetail;
    /// <summary>
    /// The same collection instance is cleared and refilled on each load, so views bound to
    /// Attempts keep a valid reference.
    /// </summary>
    private readonly ObservableCollection<AiRequestAttemptItemViewModel> _attempts = [];
    /// <summary>
    /// Stays null until a load returns a request whose id matches the event's id.
    /// </summary>
    private AiRequestDiagnosticItemViewModel? _request;
    private bool _isLoadingDetail;
    private string? _relatedRequestError;

    public AiRequestDiagnosticItemViewModel? RelatedRequest => _request;
    public string? ChannelId => _item.ChannelId;
    public bool HasChannelId => !string.IsNullOrWhiteSpace(ChannelId);
    public string? RelatedRequestError
    {
        get => _relatedRequestError;
        private set => SetProperty(ref _relatedRequestError, value);
    }
    /// <summary>
    /// Joins label and value pairs with "; " and writes "-" for anything missing. It uses
    /// RequestIdDisplay, so after a load it shows the request's id rather than the event's.
    /// </summary>
    public string TechnicalEvidence => string.Join("; ",
        LanguageManager.GetTranslatedText("ai_requests_request_id") + ": " + RequestIdDisplay,
        LanguageManager.GetTranslatedText("ai_gateway_step_channel") + "ID: " + (_item.ChannelId ?? "-"),
        LanguageManager.GetTranslatedText("ai_gateway_clients_legacy_key") + ": " + (_item.TokenId ?? "-"),
        LanguageManager.GetTranslatedText("common_time") + ": " + EventTimeDisplay,
        LanguageManager.GetTranslatedText("ai_requests_latency") + ": " + (Value(_item.LatencyMs) ?? "-"),
        LanguageManager.GetTranslatedText("ai_requests_safe_detail") + ": " + (Value(_item.Detail) ?? "-"));
    public ObservableCollection<AiRequestAttemptItemViewModel> Attempts => _attempts;
    /// <summary>
    /// Prefers the channel name over the channel id and drops blank parts before joining.
    /// </summary>
    public string EventObjectSummary => string.Join(" · ", new[] { Value(_item.ChannelName, _item.ChannelId), Value(_item.Model), EventTimeDisplay }.Where(static value => !string.IsNullOrWhiteSpace(value)));
    public string EventRequestId => Value(_item.RequestId) ?? "-";
    public string EventTokenId => Value(_item.TokenId) ?? "-";
    public string EventChannelId => Value(_item.ChannelId) ?? "-";
    public string? EventTokenName => Value(_item.TokenName);
    public string? EventChannelName => Value(_item.ChannelName);
    public string EventLatency => Value(_item.LatencyMs) ?? "-";
    public string RawEventDetail => _item.Detail;
    public string EventChannelDisplay => Value(_item.ChannelName, _item.ChannelId) ?? "-";
    public string EventModelDisplay => Value(_item.Model) ?? "-";
    public string? EventTimeDisplay => DisplayValue(_item.CreatedAt);
    public string StatusText => _item.LocalizedEventType;
    public string Conclusion => ConclusionText(_item.Detail, _item.EventType);
    /// <summary>
    /// Matches the trimmed value against the known event codes. For example, a Detail of "
    /// auth.failed " gives the auth-failed text. Any other value, null included, translates the key
    /// that AiGatewayUiSafety.EventTypeKey derives from the fallback.
    /// </summary>
    internal static string ConclusionText(string? value, string? fallback) =>
        (value?.Trim()) switch
        {
            "request.success" => LanguageManager.GetTranslatedText("ai_gateway_request_success"),
            "request.failure" => LanguageManager.GetTranslatedText("ai_gateway_request_failure"),
            "provider.error" => LanguageManager.GetTranslatedText("ai_gateway_provider_error"),
            "auth.failed" => LanguageManager.GetTranslatedText("ai_gateway_auth_failed"),
            "client.error" => LanguageManager.GetTranslatedText("ai_gateway_client_error"),
            "network.error" => LanguageManager.GetTranslatedText("ai_gateway_network_error"),
            "model.not_found" => LanguageManager.GetTranslatedText("ai_gateway_model_not_found"),
            _ => LanguageManager.GetTranslatedText(AiGatewayUiSafety.EventTypeKey(fallback))
        };
    public IBrush StatusBrush => _item.EventTextBrush;
    public IBrush StatusFillBrush => Brush.Parse(TextColor());
    /// <summary>
    /// Maps the event type to a fill colour, and any unlisted type gets the info colour.
    /// StatusBackgroundBrush is a tint of this same colour, so the two brushes always agree.
    /// </summary>
    private string TextColor() => _item.EventType switch { "request.success" => SemanticColor.FillSuccess, "request.failure" => SemanticColor.FillError, "auth.failed" or "provider.error" => SemanticColor.FillWarning, _ => SemanticColor.FillInfo };
    public IBrush StatusBackgroundBrush => Brush.Parse(SemanticColor.Tint(TextColor()));
    /// <summary>
    /// This property and the display properties after it take the loaded request's value first and
    /// the event's value second. Value skips any blank candidate, so an empty request field falls
    /// through to the event's field.
    /// </summary>
    public string ChannelDisplay => Value(_request?.Request.FinalChannelName, _item.ChannelName) ?? "-";
    public string ModelDisplay => Value(_request?.Request.ResolvedModel, _request?.Request.RequestedModel, _item.Model) ?? "-";
    /// <summary>
    /// The client display name for the request's ClientKind is used only when neither the request
    /// nor the event has a token name.
    /// </summary>
    public string ConsumerDisplay => Value(_request?.Request.TokenName, _item.TokenName, AiGatewayOverviewViewModel.ClientDisplayName(_request?.Request.ClientKind)) ?? "-";
    public string? CreatedAtDisplay => DisplayValue(Value(_request?.Request.StartedAt, _item.CreatedAt));
    /// <summary>
    /// A null or negative latency on the request falls back to the event's latency, and to "-" if
    /// that is unusable too.
    /// </summary>
    public string LatencyDisplay => Value(_request?.Request.LatencyMs) ?? Value(_item.LatencyMs) ?? "-";
    public string RequestIdDisplay => Value(_request?.Request.RequestId, _item.RequestId) ?? "-";
    public string ResultTitle
    {
        get
        {
            var status = _request?.StatusText ?? StatusText;
            // Produces, for example, "Channel A · Success". Once a request is loaded the status
            // comes from it, and the channel part is left out when ChannelDisplay is "-".
            return ChannelDisplay == "-" ? status : ChannelDisplay + " · " + status;
        }
    }
    public string ContextDisplay
    {
        get
        {
            // Drops "-" placeholders and removes duplicates, so identical consumer and model text
            // appears once. If both are dropped, the result is "-".
            var parts = new[] { ConsumerDisplay, ModelDisplay }
                        .Where(value => !string.IsNullOrWhiteSpace(value) && value != "-")
                        .Distinct(StringComparer.CurrentCulture)
                        .ToArray();
            return parts.Length == 0 ? "-" : string.Join(" · ", parts);
        }
    }
    public string ResultSubtitle => ContextDisplay;
    /// <summary>
    /// Shows "-" until a request is loaded. If AttemptCount is null or negative, it counts the
    /// loaded attempts instead.
    /// </summary>
    public string VerifiedAttemptCountDisplay => _request is null
        ? "-"
        : (_request.Request.AttemptCount is >= 0
            ? _request.Request.AttemptCount.Value
            : Attempts.Count).ToString(System.Globalization.CultureInfo.CurrentCulture);
    public string? Detail => AiRouteEventItemViewModel.NormalizedDetailText(_item.Detail);
    public bool HasDetail => !string.IsNullOrWhiteSpace(Detail);
    public bool HasRequestStatus => _request is not null;
    public string RequestStatusText => _request?.StatusText ?? string.Empty;
    public bool HasErrorSummary => !string.IsNullOrWhiteSpace(_request?.Request.ErrorCategory);
    public bool HasErrorCategory => !string.IsNullOrWhiteSpace(_request?.Request.ErrorCategory);
    public string ErrorText => !HasErrorCategory ? string.Empty : _request!.ErrorText;
    public bool HasUpstreamStatus => _request?.Request.UpstreamStatus.HasValue == true;
    public string UpstreamStatusDisplay => !HasUpstreamStatus
        ? string.Empty
        : LanguageManager.GetTranslatedText("ai_requests_upstream_status")
            + ": "
            + _request!.Request.UpstreamStatus!.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
    public string? SafeDetailText => AiRouteEventItemViewModel.NormalizedDetailText(_request?.Request.SafeDetailCode);
    public bool HasSafeDetail => !string.IsNullOrWhiteSpace(SafeDetailText);
    public bool HasAttempts => Attempts.Count > 0;
    public bool HasTechnicalDetails
        => RequestIdDisplay != "-"
           || CreatedAtDisplay != "-"
           || HasDetail;
    public bool IsLoadingDetail
    {
        get => _isLoadingDetail;
        private set => SetProperty(ref _isLoadingDetail, value);
    }

    public AiGatewayEventSheetViewModel(
        AiGatewayEventItem item,
        Func<string, Task<VelraNo.Models.AiRequestDetailResponse>>? loadRequestDetail = null)
    {
        _item = item;
        _loadRequestDetail = loadRequestDetail ?? AiGatewayAdminClient.GetRequestDetailAsync;
    }

    /// <summary>
    /// Only one fetch can be in flight at a time. A failure or an id mismatch sets
    /// RelatedRequestError and leaves any earlier loaded request and attempts in place.
    /// </summary>
    public async Task LoadDetailAsync()
    {
        var requestId = Value(_item.RequestId);
        // A call made while a load is pending returns without starting a second fetch.
        if (IsLoadingDetail)
        {
            return;
        }

        // An event without a usable request id reports the missing-request message and never calls
        // the loader.
        if (requestId is null)
        {
            RelatedRequestError = LanguageManager.GetTranslatedText("ai_gateway_event_related_request_missing");
            return;
        }

        IsLoadingDetail = true;
        try
        {
            var detail = await _loadRequestDetail(requestId);
            // Compares the trimmed returned id with the requested id by ordinal comparison. This
            // keeps a response for a different request from being shown under this event.
            if (!string.Equals(Value(detail.Request.RequestId), requestId, StringComparison.Ordinal))
            {
                RelatedRequestError = LanguageManager.GetTranslatedText("ai_gateway_event_related_request_mismatch");
                return;
            }

            RelatedRequestError = null;
            _request = new AiRequestDiagnosticItemViewModel(detail.Request, null);
            _attempts.Clear();
            // Sorts the attempts by AttemptIndex. The second constructor argument is true for
            // every attempt except the last; with three attempts it is true, true, false.
            var attempts = detail.Attempts.OrderBy(static attempt => attempt.AttemptIndex).ToArray();
            for (var index = 0; index < attempts.Length; index++)
            {
                _attempts.Add(new AiRequestAttemptItemViewModel(attempts[index], index < attempts.Length - 1));
            }
            // Without this call, bindings would keep the event-only values, because the computed
            // properties raise no change notifications of their own.
            NotifyProperties();
        }
        catch (Exception ex)
        {
            // Only the exception's type name goes to the log. The user sees a translated message.
            RelatedRequestError = LanguageManager.GetTranslatedText("ai_gateway_event_related_request_failed");
            VelraNo.Utils.DebugLog.Log("AI event related request detail failed: " + ex.GetType().Name,
                                       nameof(AiGatewayEventSheetViewModel),
                                       nameof(LoadDetailAsync));
        }
        finally
        {
            // Resetting the flag in finally lets a later call retry after a success, a mismatch or
            // a failure.
            IsLoadingDetail = false;
        }
    }

    /// <summary>
    /// Every property that reads _request or Attempts has to be listed here, or it will show stale
    /// values after a load.
    /// </summary>
    private void NotifyProperties()
    {
        OnPropertyChanged(nameof(RelatedRequest)); OnPropertyChanged(nameof(ChannelDisplay)); OnPropertyChanged(nameof(ModelDisplay)); OnPropertyChanged(nameof(ConsumerDisplay));
        OnPropertyChanged(nameof(CreatedAtDisplay)); OnPropertyChanged(nameof(StatusText)); OnPropertyChanged(nameof(LatencyDisplay)); OnPropertyChanged(nameof(Attempts));
        OnPropertyChanged(nameof(ResultTitle)); OnPropertyChanged(nameof(ResultSubtitle)); OnPropertyChanged(nameof(ContextDisplay));
        OnPropertyChanged(nameof(VerifiedAttemptCountDisplay));
        OnPropertyChanged(nameof(RequestIdDisplay));
        OnPropertyChanged(nameof(TechnicalEvidence));
        OnPropertyChanged(nameof(HasRequestStatus)); OnPropertyChanged(nameof(RequestStatusText));
        OnPropertyChanged(nameof(HasErrorSummary)); OnPropertyChanged(nameof(HasErrorCategory)); OnPropertyChanged(nameof(ErrorText));
        OnPropertyChanged(nameof(HasUpstreamStatus)); OnPropertyChanged(nameof(UpstreamStatusDisplay));
        OnPropertyChanged(nameof(SafeDetailText)); OnPropertyChanged(nameof(HasSafeDetail));
        OnPropertyChanged(nameof(HasAttempts)); OnPropertyChanged(nameof(HasTechnicalDetails));
    }

    /// <summary>
    /// Returns the first candidate that is not blank, trimmed. For example, (" ", " gpt ", "x")
    /// gives "gpt", and all-blank input gives null.
    /// </summary>
    private static string? Value(params string?[] values) => values.Select(static value => value?.Trim()).FirstOrDefault(static value => !string.IsNullOrWhiteSpace(value));
    /// <summary>
    /// Null and negative values give null. For example, 120 gives "120 ms", with the number
    /// formatted for the current culture.
    /// </summary>
    private static string? Value(long? value) => value is >= 0 ? value.Value.ToString(System.Globalization.CultureInfo.CurrentCulture) + " ms" : null;
    /// <summary>
    /// Only null becomes "-". Every other string, blank ones included, goes to
    /// AiRequestDiagnosticItemViewModel.FormatTime.
    /// </summary>
    private static string? DisplayValue(string? value) => value is null ? "-" : AiRequestDiagnosticItemViewModel.FormatTime(value);
}

public sealed class AiGatewayKeyReachabilityEntry
{
    private readonly string _model;
    private readonly string _reasonText;
    private readonly bool _isWarning;

    public AiGatewayKeyReachabilityEntry(string model, string reasonText, bool isWarning)
    {
        _model = model;
        _reasonText = reasonText;
        _isWarning = isWarning;
    }

    public string Model => _model;
    public string ReasonText => _reasonText;
    public bool IsWarning => _isWarning;
    /// <summary>
    /// Warning entries get the warning fill colour, and all other entries get the info colour.
    /// </summary>
    public IBrush ReasonBrush => Brush.Parse(IsWarning ? SemanticColor.FillWarning : SemanticColor.FillInfo);
}
