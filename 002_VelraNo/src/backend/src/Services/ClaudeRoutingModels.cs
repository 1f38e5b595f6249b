namespace VelraNo.Services;

/// <summary>
/// Immutable snapshot of an <c>aigw_connect_channels</c> row used by the
/// Connect panel to surface per-channel routing state.
/// </summary>
/// <remarks>
/// <para>
/// Only the fields the UI needs are kept, so the type stays decoupled
/// from the wire format.
/// </para>
/// <para>
/// <see cref="DetectedProtocols"/> is an ordered list of protocol
/// identifiers: <c>"anthropic"</c>, <c>"openai"</c>, <c>"anthropic-compatible"</c>,
/// <c>"openai-compatible"</c>. The first entry is the most preferred
/// protocol; subsequent entries are accepted fallbacks.
/// </para>
/// </remarks>
public sealed record AiGatewayRoutingConnectChannel(
    string Id,
    bool Enabled,
    string Status,
    int Priority,
    string ChannelType,
    string UpstreamKind,
    IReadOnlyList<string> DetectedProtocols,
    IReadOnlyList<string> Models,
    bool? AcceptsClaudeNames = null,
    string? TierAware = null,
    IReadOnlyList<string>? DiscoveredModels = null)
{
    /// <summary>
    /// True when the channel is enabled and currently passing health
    /// probes. Non-healthy or disabled rows are filtered out of the
    /// routing candidates.
    /// </summary>
    public bool IsHealthy => Enabled && string.Equals(Status, AiGatewaySharedConstants.HealthyStatus, StringComparison.Ordinal);

    // the Clients page's routing text: whether Claude names reach the channel directly, need a mapping, or are unknown
    public bool DirectPathKnown => AcceptsClaudeNames == true;
    /// <summary>
    /// A null AcceptsClaudeNames makes both this and DirectPathKnown false. That pair of false
    /// values is how the unknown case reads.
    /// </summary>
    public bool NeedsModelResolution => AcceptsClaudeNames == false;
    public string ClaudeTierAware => TierAware ?? string.Empty;
    /// <summary>
    /// Falls back to DiscoveredModels only when Models is empty, so the result can be null. A
    /// non-empty Models list always wins.
    /// </summary>
    public IReadOnlyList<string>? ModelEntries => Models.Count > 0 ? Models : DiscoveredModels;
}

/// <summary>
/// Aggregate counts per routing group used by the connect panel summary
/// badges (direct / mapping / unknown).
/// </summary>
public sealed record ClaudeRoutingGroupCounts(int Direct, int Mapping, int Unknown);

/// <summary>
/// Pure routing analyzer for the single-tier Connect panel, kept free of
/// UI dependencies so it can be tested on its own.
/// </summary>
public static class AiGatewayClaudeRoutingAnalyzer
{
    /// <summary>
    /// Filters to enabled+healthy channels that also appear in the
    /// client's <c>allowedChannels</c> (when the client opted into a
    /// non-wildcard subset), then classifies the remaining candidates by
    /// whether they accept Claude model names directly.
    /// </summary>
    /// <param name="channels">The full snapshot of <c>aigw_connect_channels</c> objects.</param>
    /// <param name="allowedChannels">Client's allowed-channel list; a list containing <c>"*"</c> means every channel is allowed.</param>
    /// <param name="loadBalanceStrategy">Raw strategy string; when it equals <c>failover</c> the full candidate set is used, otherwise only the highest-priority cluster.</param>
    public static RoutingConnectDecision AnalyzeClaudeCodeRouting(
        IEnumerable<AiGatewayRoutingConnectChannel> channels,
        IReadOnlyCollection<string> allowedChannels,
        string loadBalanceStrategy)
    {
        // Materialized because the candidates are enumerated several times below.
        List<AiGatewayRoutingConnectChannel> candidates = CandidateChannels(
            channels,
            allowedChannels,
            loadBalanceStrategy).ToList();
        // Checked before the unknown test, so an empty pool reports NoCandidates rather than
        // Unknown.
        if (candidates.Count == 0) return RoutingConnectDecision.NoCandidates;

        // If any healthy candidate has not been classified yet we cannot
        // safely declare Direct/Mapping; report "Unknown" instead.
        bool anyUnknown = candidates.Any(c => c.AcceptsClaudeNames is null);
        // One unclassified candidate makes the whole result Unknown, even when every other
        // candidate is classified.
        if (anyUnknown) return RoutingConnectDecision.Unknown;

        int direct = candidates.Count(c => c.AcceptsClaudeNames == true);
        // Reached only when every candidate is classified. A direct count equal to the candidate
        // count means all accept Claude names, and zero means none do.
        if (direct == candidates.Count) return RoutingConnectDecision.DirectSupported;
        if (direct == 0) return RoutingConnectDecision.MappingRequired;
        return RoutingConnectDecision.Mixed;
    }

    public static ClaudeRoutingGroupCounts CountGroups(IEnumerable<AiGatewayRoutingConnectChannel> candidates)
    {
        List<AiGatewayRoutingConnectChannel> list = candidates.ToList();
        return new ClaudeRoutingGroupCounts(
            Direct: list.Count(c => c.AcceptsClaudeNames == true),
            Mapping: list.Count(c => c.AcceptsClaudeNames == false),
            Unknown: list.Count(c => c.AcceptsClaudeNames is null));
    }

    public static IEnumerable<AiGatewayRoutingConnectChannel> CandidateChannels(
        IEnumerable<AiGatewayRoutingConnectChannel> channels,
        IReadOnlyCollection<string>? allowedChannels,
        string loadBalanceStrategy)
    {
        // A null list skips the filter, and "*" anywhere in the list allows every channel. An
        // empty non-null list matches no channel.
        HashSet<string>? allowed = null;
        if (allowedChannels is not null && !allowedChannels.Contains("*"))
            allowed = allowedChannels.ToHashSet(StringComparer.Ordinal);

        List<AiGatewayRoutingConnectChannel> eligible = channels
            .Where(c => c.IsHealthy && (allowed is null || allowed.Contains(c.Id)))
            .ToList();

        // Ordinal comparison, so only the exact lowercase "failover" keeps lower-priority
        // channels.
        if (string.Equals(loadBalanceStrategy, "failover", StringComparison.Ordinal))
            return eligible;
        // Max throws on an empty sequence.
        if (eligible.Count == 0) return eligible;

        // The higher Priority value wins and ties are all kept. Priorities 10, 10, 5 leave the two
        // channels at 10.
        int top = eligible.Max(c => c.Priority);
        return eligible.Where(c => c.Priority == top);
    }
}

public sealed record ClaudeTierModels(string? Opus, string? Sonnet, string? Haiku);
