/*
 * Wraps one routing-strategy row for display. The constructor copies the row's fields into
 * get-only properties and resolves the two channel ids to names through an optional lookup. The
 * computed properties then turn stored codes into translated labels. After construction, only the
 * expansion flag, the loading and error state and the event list change. ReplaceEvents fills the
 * list and marks it loaded. The generated change hooks re-raise HasNoEvents, so the empty-state
 * view follows EventsLoaded, EventsErrorMessage and the list contents.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayRoutingStrategyItem : ObservableObject
{
    public AiGatewayRoutingStrategyItem(AiRoutingStrategyRow row, IReadOnlyDictionary<string, string> channelNames = null)
    {
        Kind = row.Kind;
        Id = row.Id;
        // A row without a name falls back to its id, so the label is never null when the id is
        // set.
        Name = row.Name ?? row.Id;
        Enabled = row.Enabled;
        ScopeType = row.ScopeType;
        TokenId = row.TokenId;
        ClientKind = row.ClientKind;
        Summary = row.Summary;
        Priority = row.Priority;
        MatchCount = row.MatchCount;
        MatchCount24h = row.MatchCount24h;
        LastMatchedAt = row.LastMatchedAt;
        SourceProtocol = row.SourceProtocol;
        SourceModelPattern = row.SourceModelPattern;
        TargetProtocol = row.TargetProtocol;
        TargetModel = row.TargetModel;
        ChannelId = row.ChannelId;
        ConditionType = row.ConditionType;
        CostThresholdUsd = row.CostThresholdUsd;
        ActionType = row.ActionType;
        TargetChannelId = row.TargetChannelId;
        // If the id is absent from the map, or no map was passed, the raw id is shown instead of a
        // name. A null id stays null.
        ChannelDisplay = ChannelId != null && channelNames != null && channelNames.TryGetValue(ChannelId, out string chName) ? chName : ChannelId;
        // A null result here makes RuleTargetChannelDisplay show the translated "none" text.
        TargetChannelDisplay = TargetChannelId != null && channelNames != null && channelNames.TryGetValue(TargetChannelId, out string tchName) ? tchName : TargetChannelId;
    }

    public string Kind { get; }

    public string Id { get; }

    public string Name { get; }

    public bool Enabled { get; }

    public string ScopeType { get; }

    public string TokenId { get; }

    public string ClientKind { get; }

    public string Summary { get; }

    public int Priority { get; }

    public long MatchCount { get; }

    public long MatchCount24h { get; }

    public string LastMatchedAt { get; }

    public string SourceProtocol { get; }

    public string SourceModelPattern { get; }

    public string TargetProtocol { get; }

    public string TargetModel { get; }

    public string ChannelId { get; }

    public string ConditionType { get; }

    public double? CostThresholdUsd { get; }

    public string ActionType { get; }

    public string TargetChannelId { get; }

    public string ChannelDisplay { get; }

    public string TargetChannelDisplay { get; }

    /// <summary>
    /// Kind is compared exactly and case-sensitively, so any other value leaves both IsModelMapping
    /// and IsRoutingRule false.
    /// </summary>
    public bool IsModelMapping => Kind == "model_mapping";

    public bool IsRoutingRule => Kind == "routing_rule";

    public bool HasScope => !string.IsNullOrEmpty(ScopeType);

    public bool HasTokenId => !string.IsNullOrEmpty(TokenId);

    public bool HasClientKind => !string.IsNullOrEmpty(ClientKind);

    public bool HasMappingDetail => IsModelMapping;

    public bool HasRuleDetail => IsRoutingRule;

    public string RuleTargetChannelDisplay => TargetChannelDisplay ?? LanguageManager.GetTranslatedText("aigateway.route.modelMapping.none");

    /// <summary>
    /// The threshold is formatted with four decimals in invariant culture, so 0.5 becomes "0.5000"
    /// with a '.' separator in every locale.
    /// </summary>
    public string RuleCostThresholdDisplay => CostThresholdUsd?.ToString("0.0000", CultureInfo.InvariantCulture) ?? LanguageManager.GetTranslatedText("aigateway.route.modelMapping.none");

    public string RuleTargetModelDisplay => TargetModel ?? LanguageManager.GetTranslatedText("aigateway.route.modelMapping.none");

    public string KindDisplay => LanguageManager.GetTranslatedText(IsModelMapping ? "aigateway.route.kind.modelMapping" : "aigateway.route.kind.routingRule");

    /// <summary>
    /// A null ScopeType looks up the "global" scope key.
    /// </summary>
    public string ScopeDisplay => LanguageManager.GetTranslatedText("aigateway.route.scope." + (ScopeType ?? "global"));

    public string StatusDisplay => LanguageManager.GetTranslatedText(Enabled ? "aigateway.route.status.enabled" : "aigateway.route.status.disabled");

    /// <summary>
    /// A null code looks up the ".global" key. The fallback to the raw code, then to "-", applies
    /// only when GetTranslatedText returns null.
    /// </summary>
    public string ConditionDisplay => LanguageManager.GetTranslatedText("aigateway.route.condition." + (ConditionType ?? "global")) ?? ConditionType ?? "-";

    public string ActionDisplay => LanguageManager.GetTranslatedText("aigateway.route.action." + (ActionType ?? "global")) ?? ActionType ?? "-";

    public string SourceProtocolDisplay => LanguageManager.GetTranslatedText("aigateway.protocol." + (SourceProtocol ?? "global")) ?? SourceProtocol ?? "-";

    public string TargetProtocolDisplay => LanguageManager.GetTranslatedText("aigateway.protocol." + (TargetProtocol ?? "global")) ?? TargetProtocol ?? "-";

    public string LastMatchedDisplay => FormatTime(LastMatchedAt);

    [ObservableProperty]
    private bool isExpanded;

    [ObservableProperty]
    private bool isLoadingEvents;

    [ObservableProperty]
    private bool eventsLoaded;

    [ObservableProperty]
    private string eventsErrorMessage;

    /// <summary>
    /// The collection instance is never replaced. ReplaceEvents edits it in place, so UI bindings
    /// to Events stay attached.
    /// </summary>
    private readonly ObservableCollection<AiStrategyMatchEvent> events = new();

    public ObservableCollection<AiStrategyMatchEvent> Events => events;

    /// <summary>
    /// This is false until a load has finished, so the empty state is not shown during loading or
    /// after an error, only after a successful load with zero events.
    /// </summary>
    public bool HasNoEvents => EventsLoaded && Events.Count == 0 && string.IsNullOrEmpty(EventsErrorMessage);

    /// <summary>
    /// The parameter shadows the field. The list is cleared first, so a null argument throws only
    /// after the old events are gone.
    /// </summary>
    public void ReplaceEvents(IEnumerable<AiStrategyMatchEvent> events)
    {
        Events.Clear();
        foreach (AiStrategyMatchEvent evt in events)
        {
            Events.Add(evt);
        }
        EventsLoaded = true;
        // This explicit raise is needed when EventsLoaded was already true. Setting it to true
        // again fires no change hook, yet the item count may have changed.
        OnPropertyChanged(nameof(HasNoEvents));
    }

    partial void OnEventsLoadedChanged(bool value)
    {
        OnPropertyChanged(nameof(HasNoEvents));
    }

    partial void OnEventsErrorMessageChanged(string value)
    {
        OnPropertyChanged(nameof(HasNoEvents));
    }

    private static string FormatTime(string value)
    {
        // A parsed value is converted to local time and shown on a 24-hour clock. An unparseable
        // non-empty string is shown as written. A null or empty value shows the translated "none"
        // text.
        if (System.DateTimeOffset.TryParse(value, out System.DateTimeOffset dt))
        {
            return dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }
        return !string.IsNullOrEmpty(value) ? value : LanguageManager.GetTranslatedText("aigateway.route.modelMapping.none");
    }
}
