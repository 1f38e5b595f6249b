using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace VelraNo.Models;

/// <summary>
/// Pure, testable business rules for the Mapping (AI Model Mappings) Configuration UI.
/// </summary>
public static class AiGatewayMappingFormRules
{
    /// <summary>The literal grammar of the "latest" token (PRD: {latest}).</summary>
    public const string LatestPlaceholder = "{latest}";

    /// <summary>
    /// v1 targets are always OpenAI-canonical — the fixed value the gateway persists for
    /// every mapping (PRD: "target protocol: openai").
    /// </summary>
    public const string FixedTargetProtocol = "openai";

    /// <summary>
    /// Stored value of AiModelMapping.ManagedBy that marks a row owned by the
    /// client-profile generator (PRD: generator-emitted mappings carry
    /// managed_by="client_binding"). Spelled out because ManagedBy is free-form
    /// text over the wire; a future origin value must not silently opt its rows
    /// out of delete warnings and now-unreachable checks.
    /// </summary>
    public const string ManagedByClientBinding = "client_binding";

    // scopes and the source protocol as the mapping sheet names them
    public const string ScopeGlobal = AiModelMapping.ScopeGlobal;
    public const string ScopeToken = AiModelMapping.ScopeToken;
    public const string ScopeClient = AiModelMapping.ScopeClientKind;
    /// <summary>
    /// The token-plus-client-kind scope is stored as AiModelMapping.ScopeChannel; ValidScopeCombo
    /// requires both a token and a client kind for it.
    /// </summary>
    public const string ScopeTokenClient = AiModelMapping.ScopeChannel;
    public const string ScopePlatform = "platform";
    public const string ProtocolOpenAI = FixedTargetProtocol;

    /// <summary>
    /// Ordinal comparison, so a mapping with no ChannelId never belongs to any channel.
    /// </summary>
    public static bool BelongsToChannel(AiModelMapping mapping, string channelId) =>
        string.Equals(mapping.ChannelId, channelId, StringComparison.Ordinal);

    // --- Latest shape ---------------------------------------------------------

    /// <summary>
    /// A parsed target template: the segments before and after the single
    /// <c>{latest}</c> segment.
    /// </summary>
    public sealed record LatestShape(string Prefix, IReadOnlyList<string> Suffix);

    /// <summary>
    /// Parses a target-model template for the latest resolver's prefix-/suffix-segment
    /// matching.
    ///
    /// Splitting happens <i>before</i> the shape checks — the PRD grammar counts single
    /// <i>segments</i>, so a token like <c>anthropic-{latest}-{latest}</c>,
    /// <c>{latest}-</c>, <c>-{latest}</c>, or <c>{la{latest}test}</c> must be rejected
    /// per segment, not by substring position. Returns null when the template is not a
    /// valid shape: exactly one <c>{latest}</c> segment, no empty segments, no extra braces,
    /// and at least one segment before it.
    /// </summary>
    public static LatestShape? ParseLatestShape(string token)
    {
        // "anthropic-claude-{latest}-thinking" splits into four segments, giving Prefix
        // "anthropic-claude" and Suffix ["thinking"].
        string[] segments = token.Split('-');
        int placeholderIndex = -1;
        for (int i = 0; i < segments.Length; i++)
        {
            string segment = segments[i];
            if (segment == LatestPlaceholder)
            {
                // A second {latest} segment makes the shape invalid even when both are well
                // formed.
                if (placeholderIndex >= 0) return null; // more than one {latest}
                placeholderIndex = i;
            }
            else if (segment.Length == 0 || segment.Contains('{') || segment.Contains('}'))
            {
                return null; // empty segment (leading/trailing/doubled dash) or stray/nested brace
            }
        }
        // Index -1 means no {latest} segment. Index 0 means "{latest}" came first, so there is no
        // prefix to match on.
        if (placeholderIndex <= 0) return null; // zero {latest} segments, or no prefix segment
        // The suffix may be empty: "anthropic-{latest}" gives Prefix "anthropic" and Suffix [].
        return new LatestShape(
            Prefix: string.Join('-', segments, 0, placeholderIndex),
            Suffix: segments.Skip(placeholderIndex + 1).ToArray());
    }

    // --- Target model ---------------------------------------------------------

    public enum TargetModelError
    {
        LatestRequiresChannel, InvalidLatestShape, UnresolvedPlaceholder, Empty,
        InternalAlias, TooBroadForChannel, NotInChannel, NotOnPinnedChannel, NotInAnyChannel
    }

    /// <summary>
    /// Validates a target model. The whole trimmed text is one token — a comma is an
    /// ordinary character, so pasted comma lists are one token, never split or deduped.
    ///
    /// A token containing <c>{latest}</c> must have a valid latest shape and a channel.
    /// Any other token containing a stray <c>{</c> or <c>}</c> is
    /// TargetModelError.UnresolvedPlaceholder — a token like <c>{latestz</c> or
    /// <c>{latestxxx}</c> contains no <c>{latest}</c> substring yet carries stray braces,
    /// and would otherwise be misclassified as a valid concrete token.
    /// </summary>
    public static TargetModelError? ValidateTargetModel(string target, string? channelId)
    {
        // Trimming first means whitespace-only input reports Empty, and shape parsing never sees
        // edge spaces.
        string trimmed = target.Trim();
        if (trimmed.Length == 0)
            return TargetModelError.Empty;

        // The substring test only routes the token to the parser. Per-segment rejection such as
        // "{la{latest}test}" happens in ParseLatestShape.
        if (trimmed.Contains(LatestPlaceholder, StringComparison.Ordinal))
        {
            // Shape is checked before channel, so a malformed template without a channel reports
            // InvalidLatestShape, not LatestRequiresChannel.
            if (ParseLatestShape(trimmed) is null)
                return TargetModelError.InvalidLatestShape;
            if (channelId is null)
                return TargetModelError.LatestRequiresChannel;
            return null;
        }

        // Reached only when no exact "{latest}" substring exists, so any brace here cannot be a
        // valid placeholder.
        if (trimmed.Contains('{') || trimmed.Contains('}'))
            return TargetModelError.UnresolvedPlaceholder;

        return null;
    }

    // --- Source pattern ---------------------------------------------------------

    public enum SourcePatternError { MatchesAll, Empty, NoLiteralCharacter }

    /// <summary>
    /// Rejects match-all source patterns (CMP WildcardPattern has no match-all form).
    /// "*"/"*pro" — any token starting with "*" — are explicit match-all requests and
    /// are a save error; there is no silent literal-"*" fallback.
    /// </summary>
    public static SourcePatternError? ValidateSourcePattern(string pattern)
    {
        string trimmed = pattern.Trim();
        if (trimmed.Length == 0)
            return SourcePatternError.Empty;
        // Only a leading "*" is rejected; "claude-*" and "gpt-*-mini" pass this check.
        if (trimmed.StartsWith('*'))
            return SourcePatternError.MatchesAll;
        return null;
    }

    // --- Profile-binding save policy ------------------------------------------

    /// <summary>
    /// Whether changing/removing this row should go through the "rows it reads/writes will
    /// change" confirmation (PRD Profile binding table): "present only for rows with
    /// managed_by=client_binding".
    /// </summary>
    public static bool RequiresManagedRowConfirmation(AiModelMapping mapping) => string.Equals(mapping.ManagedBy, ManagedByClientBinding, StringComparison.Ordinal);

    /// <summary>
    /// A row's scope must be global (no token, no client kind), client-kind scope (client
    /// kind, no token), token scope (token, no client kind), or channel scope with both a
    /// token and a client kind — the deprecated combination load-compat accepts.
    /// </summary>
    public static bool ValidScopeCombo(string scopeType, string? tokenId, string? clientKind)
    {
        // Any scope string not listed, including ScopePlatform, is invalid.
        return scopeType switch
        {
            string s when s == AiModelMapping.ScopeGlobal => tokenId is null && clientKind is null,
            string s when s == AiModelMapping.ScopeToken => tokenId is not null && clientKind is null,
            string s when s == AiModelMapping.ScopeClientKind => tokenId is null && clientKind is not null,
            string s when s == AiModelMapping.ScopeChannel => tokenId is not null && clientKind is not null,
            _ => false,
        };
    }

    // --- Preview attribution display ---------------------------------------------------------

    /// <summary>The token and client kind attributed to a matched rule in gateway test results.</summary>
    public readonly record struct PreviewAttribution(string? TokenId, string? ClientKind);

    /// <summary>
    /// The attribution to show for the matched rule in gateway test results. Token scope
    /// shows the token; channel or client-kind scope shows the token and the client kind;
    /// any other scope shows neither.
    /// </summary>
    public static PreviewAttribution GetPreviewAttribution(AiModelMapping mapping)
    {
        // In a valid client-kind row TokenId is null, so that scope shows only the client kind.
        // Global and unknown scopes show nothing even if stray ids are set.
        switch (mapping.ScopeType)
        {
            case AiModelMapping.ScopeToken:
                return new(mapping.TokenId, null);
            case AiModelMapping.ScopeChannel or AiModelMapping.ScopeClientKind:
                return new(mapping.TokenId, mapping.ClientKind);
            default:
                return new(null, null);
        }
    }

    // --- CC pattern-window templates ---------------------------------------------------------

    /// <summary>
    /// CC pattern-window pre-filled source pattern / target templates.
    /// </summary>
    public static readonly IReadOnlyList<(string PrettyPattern, string PrettyTarget)>
        ClaudePatternTemplates =
        [
            (PrettyPattern: "claude-*-*{latest}", PrettyTarget: "anthropic-{latest}"),
            (PrettyPattern: "claude-*-*{LATEST}", PrettyTarget: "anthropic-*-{latest}"),
            (PrettyPattern: "anything-*-*{LATEST}", PrettyTarget: "anything-*-{latest}"),
        ];
}
