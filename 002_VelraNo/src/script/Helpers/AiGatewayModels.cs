/*
 * Provides three row view models for an AI gateway monitoring screen: background task status,
 * protocol capability, and route event rows. Each row turns raw values into display text through
 * LanguageManager, using keys chosen by AiGatewayUiSafety. Each row also parses its color brushes
 * from strings supplied by AiGatewayMonitoringViewModel or AiGatewaySb5Shell. Because translated
 * text is computed on every read, a language switch only reaches bindings after
 * RefreshLocalizedText raises change notifications. The route event row instead wraps a
 * replaceable AiRouteEvent and notifies on every property when it is swapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>
    /// Background task status row view model.
    /// </summary>
    public class AiGatewayTaskStatusItem : ObservableObject
    {
        public string NameKey { get; init; } = "";
        /// <summary>
        /// Translated on every read with no caching, so a changed language shows only after
        /// RefreshLocalizedText notifies this property.
        /// </summary>
        public string Name => LanguageManager.GetTranslatedText(NameKey);

        public string Status { get; init; } = "unknown";
        public string StatusText => LanguageManager.GetTranslatedText(AiGatewayUiSafety.StatusKey(Status));

        public string? LastSuccessAt { get; init; }
        public string? LastError { get; init; }
        public string? ErrorCode { get; init; }
        /// <summary>
        /// The property pattern matches only a non-null key, so an unmapped or null ErrorCode
        /// yields an empty string rather than a translated message.
        /// </summary>
        public string ErrorText => AiGatewayUiSafety.BackgroundTaskErrorKey(ErrorCode) is { } errorKey
            ? LanguageManager.GetTranslatedText(errorKey)
            : "";
        public string Evidence { get; init; } = "";

        public bool HasError { get; init; }

        /// <summary>
        /// Any status other than exactly "ok", including the default "unknown", is treated as a
        /// warning.
        /// </summary>
        public bool IsWarning => Status != "ok";

        /// <summary>
        /// A new brush is parsed on each read, so the color string returned for the status must be
        /// one that Brush.Parse accepts.
        /// </summary>
        public Avalonia.Media.IBrush StatusTextBrush => Avalonia.Media.Brush.Parse(AiGatewayMonitoringViewModel.MonitoringStatusForeground(Status));
        public Avalonia.Media.IBrush StatusFillBrush => Avalonia.Media.Brush.Parse(SemanticColor.Tint(AiGatewayMonitoringViewModel.MonitoringStatusFillColor(Status)));

        /// <summary>
        /// Notifies only the translated properties; the init-only values they depend on cannot
        /// change after construction.
        /// </summary>
        public void RefreshLocalizedText()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(ErrorText));
        }
    }

    /// <summary>
    /// Protocol capability row view model.
    /// </summary>
    public class AiGatewayCapabilityItem : ObservableObject
    {
        /// <summary>
        /// The "-" defaults are what EvidenceText shows when RawStatus or TestEvidence is never
        /// set.
        /// </summary>
        private readonly string _rawStatus = "-";
        private readonly string _testEvidence = "-";
        private readonly string _id = "";
        private readonly string _status = "unknown";

        /// <summary>
        /// Whether to show a group header before this row
        /// </summary>
        public bool ShowGroupHeader { get; set; }

        public string LimitationsText => LanguageManager.GetTranslatedText(AiGatewayUiSafety.CapabilityLimitationKey(Id));
        /// <summary>
        /// This is always a one-element list, even when the limitation text is empty;
        /// HasLimitations is the check for real content.
        /// </summary>
        public IReadOnlyList<string> Limitations => new[] { LimitationsText };
        public string FirstLimitation => LimitationsText;

        public string RawStatus { get => _rawStatus; init => _rawStatus = value; }
        public string TestEvidence { get => _testEvidence; init => _testEvidence = value; }
        public string? LastVerifiedAt { get; init; }

        public string VerifiedAt => AiRequestDiagnosticItemViewModel.FormatTime(LastVerifiedAt);
        /// <summary>
        /// Builds four newline-separated lines; the "Capability ID" label is not translated, and
        /// LastVerifiedAt appears raw with "-" when null.
        /// </summary>
        public string EvidenceText => string.Join(
            Environment.NewLine,
            $"Capability ID: {Id}",
            $"{LanguageManager.GetTranslatedText("ai_gateway_evidence_current_status")}: {RawStatus}",
            $"{LanguageManager.GetTranslatedText("ai_gateway_evidence_test_result")}: {TestEvidence}",
            $"{LanguageManager.GetTranslatedText("ai_gateway_status_card_evidence")}: {LastVerifiedAt ?? "-"}");
        public bool HasLimitations => !string.IsNullOrWhiteSpace(LimitationsText);

        /// <summary>
        /// Group order used for sorting the list
        /// </summary>
        public int GroupOrder => Id.StartsWith("internal.") ? 3
            : Id.StartsWith("llm.models") || Id.StartsWith("llm.anthropic.models") || Id.StartsWith("llm.model.") ? 2
            : Id.Contains("llm.") ? 1
            : 0;

        /// <summary>
        /// Maps GroupOrder to a label. For example, "internal.x" gives 3 (other) and
        /// "llm.models.list" gives 2 (models). "api.llm.chat" gives 1 (protocol) because that test
        /// uses Contains rather than StartsWith, and "chat" gives 0 (AI).
        /// </summary>
        public string GroupName => GroupOrder switch
        {
            0 => LanguageManager.GetTranslatedText("ai_gateway_capability_group_ai"),
            1 => LanguageManager.GetTranslatedText("ai_gateway_capability_group_protocol"),
            2 => LanguageManager.GetTranslatedText("ai_gateway_capability_group_models"),
            _ => LanguageManager.GetTranslatedText("ai_gateway_capability_group_other"),
        };

        /// <summary>
        /// Defaults to empty, which falls through every GroupOrder test to group 0.
        /// </summary>
        public string Id { get => _id; init => _id = value; }
        public string DisplayName => AiGatewayUiSafety.CapabilityDisplayName(Id);
        public string Status { get => _status; init => _status = value; }
        public string StatusText => LanguageManager.GetTranslatedText(AiGatewayUiSafety.CapabilityStatusKey(Status));

        public Avalonia.Media.IBrush StatusTextBrush => Avalonia.Media.Brush.Parse(AiGatewayMonitoringViewModel.CapabilityStatusForeground(Status));
        public Avalonia.Media.IBrush StatusFillBrush => Avalonia.Media.Brush.Parse(SemanticColor.Tint(AiGatewayMonitoringViewModel.CapabilityStatusFillColor(Status)));

        /// <summary>
        /// Covers every property whose text depends on the current language, including the
        /// formatted verified time.
        /// </summary>
        public void RefreshLocalizedText()
        {
            OnPropertyChanged(nameof(LimitationsText));
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(EvidenceText));
            OnPropertyChanged(nameof(GroupName));
            OnPropertyChanged(nameof(FirstLimitation));
            OnPropertyChanged(nameof(HasLimitations));
            OnPropertyChanged(nameof(VerifiedAt));
            OnPropertyChanged(nameof(TestEvidence));
            OnPropertyChanged(nameof(RawStatus));
        }
    }

    /// <summary>
    /// Route event row view model.
    /// </summary>
    public partial class AiRouteEventItemViewModel : ObservableObject
    {
        /// <summary>
        /// Every display property reads through this reference, so replacing it via UpdateEvent
        /// changes them all at once.
        /// </summary>
        public AiRouteEvent Event { get; private set; }

        /// <summary>
        /// The toolkit source generator turns this field into an observable IsSelected property,
        /// which is why the class is partial.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private bool _isExpanded;

        internal void UpdateEvent(AiRouteEvent ev)
        {
            Event = ev;
            // A null property name tells bindings that all properties changed, so every derived
            // value is re-read.
            OnPropertyChanged((string?)null);
        }

        internal void Refresh()
        {
            OnPropertyChanged((string?)null);
        }

        public string Id => Event.Id;
        public string EventType => Event.EventType;
        public string LocalizedEventType => LanguageManager.GetTranslatedText(AiGatewayUiSafety.EventTypeKey(Event.EventType));
        public string? Model => Event.Model;
        /// <summary>
        /// Blank entries are dropped before joining. ChannelDisplay is never null, so the channel
        /// part always appears. For example, model "m1", no channel name or id, and latency 120
        /// give "m1", "Unknown" and "120 ms" joined by the separator; a null or negative latency is
        /// omitted.
        /// </summary>
        public string ContextDisplay => string.Join(
            AiGatewayEventSheetViewModel.DisplaySeparator,
            new[]
            {
                Model,
                ChannelDisplay,
                LatencyMs is >= 0 ? $"{LatencyMs} ms" : null,
            }.Where(v => !string.IsNullOrWhiteSpace(v)));
        public string? Conclusion => AiGatewayEventSheetViewModel.ConclusionText(Event.Detail, Event.EventType);

        public string? ChannelId => Event.ChannelId;
        public string? ChannelName => Event.ChannelName;

        /// <summary>⭐ Display: prefer friendly name, otherwise truncated ID</summary>
        public string? ChannelDisplay => string.IsNullOrWhiteSpace(Event.ChannelName)
            ? FormatTruncatedId(Event.ChannelId) ?? "Unknown"
            : Event.ChannelName;

        public string? RequestId => Event.RequestId;

        public string? TokenId => Event.TokenId;
        public string? TokenName => Event.TokenName;

        /// <summary>⭐ Display: prefer friendly name, otherwise truncated ID</summary>
        public string? TokenDisplay => string.IsNullOrWhiteSpace(Event.TokenName)
            ? FormatTruncatedId(Event.TokenId) ?? "Unknown"
            : Event.TokenName;

        public long? LatencyMs => Event.LatencyMs;
        /// <summary>
        /// Trimmed, with whitespace-only detail becoming null, so HasDetail is false for blank
        /// details.
        /// </summary>
        public string? Detail => NormalizedDetailText(Event.Detail);
        public string? CreatedAt => Event.CreatedAt;
        public string CreatedAtDisplay => FormatDateTime(Event.CreatedAt);

        public bool HasDetail => !string.IsNullOrEmpty(Detail);
        /// <summary>
        /// Only the failure, misrouted and slow event types get distinct colors; any other type
        /// uses the muted foreground.
        /// </summary>
        public Avalonia.Media.IBrush DetailBrush => Avalonia.Media.Brush.Parse(EventType switch
        {
            var type when type == AiGatewayMonitoringViewModel.EventTypeFailure => AiGatewaySb5Shell.DangerForeground,
            var type when type == AiGatewayMonitoringViewModel.EventTypeMisrouted => AiGatewaySb5Shell.SpecialForeground,
            var type when type == AiGatewayMonitoringViewModel.EventTypeSlow => AiGatewaySb5Shell.WarningForeground,
            _ => AiGatewaySb5Shell.MutedForeground,
        });
        public bool HasChannelName => !string.IsNullOrWhiteSpace(ChannelName);
        public bool HasTokenName => !string.IsNullOrWhiteSpace(TokenName);

        /// <summary>
        /// An id longer than 17 characters keeps its first and last 8 characters around an
        /// ellipsis, giving exactly 17 characters. A 20-character id therefore shrinks to 17, while
        /// ids of 17 or fewer stay unchanged.
        /// </summary>
        private static string? FormatTruncatedId(string? id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return id.Length > 17
                ? id[..8] + "…" + id[^8..]
                : id;
        }

        private static string FormatDateTime(string? value)
        {
            // A value without an offset is treated as UTC before conversion to local time. An
            // unparsable value is shown raw, and null shows "Unknown".
            if (!DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var utc))
                return value ?? "Unknown";
            // The output omits the year and seconds and shows only month, day, hour and minute.
            return utc.ToLocalTime().ToString("MM-dd HH:mm", System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Also used by Detail; returns null rather than an empty string so that callers can test
        /// with a single null check.
        /// </summary>
        internal static string? NormalizedDetailText(string? detail)
        {
            if (string.IsNullOrWhiteSpace(detail))
                return null;
            return detail.Trim();
        }

        /// <summary>
        /// IsSelected and IsExpanded start false, and the event can later be replaced via
        /// UpdateEvent.
        /// </summary>
        public AiRouteEventItemViewModel(AiRouteEvent ev)
        {
            Event = ev;
        }
    }
}
