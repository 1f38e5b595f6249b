using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace VelraNo.Models;

/// <summary>
/// Mirrors CMP.AllowlistMismatchDetector: identifies managed client_binding rows whose
/// resolved target model a key/channel allowlist would now block. Detection only.
/// </summary>
public static class AiGatewayAllowlistMismatchDetector
{
    /// <summary>
    /// The subset of <paramref name="mappings"/> that are enabled, came from the client-profile
    /// generator (<see cref="AiGatewayMappingFormRules.ManagedByClientBinding"/>), whose target
    /// model is not among <paramref name="newModels"/>, and that no channel they could be served
    /// through (the pinned channel, the key's restricted channels, or every channel) allows.
    /// </summary>
    /// <param name="channels">(channelId, allowedModels) — allowedModels is null when the
    ///     channel has no scoped allowlist (<c>allowed_models == ["*"]</c>), matching the
    ///     CMP's "nil set" convention.</param>
    /// <param name="keyAllowlists">Issued keys with their channel restrictions.</param>
    public static List<AiModelMapping> AllowlistMismatches(
        IReadOnlyList<AiModelMapping> mappings,
        IReadOnlyList<AiGatewayKeyAllowlist> keyAllowlists,
        IReadOnlyList<(string ChannelId, List<string>? AllowedModels)> channels,
        string editedChannelId,
        IReadOnlyList<string> newModels)
    {
        // An empty or null new allowlist reports no mismatches at all. Nothing is checked, not
        // even the target membership test below.
        if (newModels is null || newModels.Count == 0) return [];

        HashSet<string> newSetContainer = [.. newModels];
        Dictionary<string, HashSet<string>?> allowedByChannel = new(StringComparer.Ordinal);
        foreach (var (channelId, allowedModels) in channels)
        {
            // The edited channel takes the proposed list in place of its stored one. If
            // editedChannelId is not in channels, the proposed list reaches no channel lookup and
            // only the direct target check below uses it.
            allowedByChannel[channelId] = channelId == editedChannelId
                ? newSetContainer
                : allowedModels is null ? null : [.. allowedModels];
        }

        Dictionary<string, AiGatewayKeyAllowlist> allowlistByToken = new(StringComparer.Ordinal);
        foreach (var allowlist in keyAllowlists)
        {
            // The first allowlist per token wins; later duplicates for the same TokenId are
            // ignored.
            allowlistByToken.TryAdd(allowlist.TokenId, allowlist);
        }

        List<AiModelMapping> mismatches = [];
        foreach (var mapping in mappings)
        {
            if (!string.Equals(mapping.ManagedBy, AiGatewayMappingFormRules.ManagedByClientBinding, StringComparison.Ordinal) || !mapping.Enabled)
                continue;

            // The resolved target is preferred; the raw TargetModel is used only when no
            // resolution is present.
            string target = mapping.ResolvedTargetModel ?? mapping.TargetModel;
            // A target named in the proposed list is never reported, whatever channel it would
            // use.
            if (newSetContainer.Contains(target))
                continue;

            List<string> candidateChannels;
            // A pinned channel overrides the key's channel restrictions entirely.
            if (mapping.ChannelId is { } pinned)
            {
                candidateChannels = [pinned];
            }
            else if (allowlistByToken.TryGetValue(mapping.TokenId ?? "", out var keyAllowlist)
                     && keyAllowlist.RestrictedChannelIds is { } restrictedIds)
            {
                // An empty restriction list leaves no candidates, so the mapping is always
                // reported.
                candidateChannels = restrictedIds.ToList();
            }
            else
            {
                candidateChannels = channels.Select(static c => c.ChannelId).ToList();
            }

            // Stays true only when no candidate channel admits the target; true means the mapping
            // is reported.
            bool allow = true;
            foreach (var candidate in candidateChannels)
            {
                if (Allows(candidate, target, ref allowedByChannel))
                {
                    allow = false;
                    break;
                }
            }

            if (allow)
                mismatches.Add(mapping);
        }
        return mismatches;
    }

    private static bool Allows(string channelId, string target, ref Dictionary<string, HashSet<string>?> allowedByChannel)
    {
        // A channel id missing from the input admits nothing.
        if (!allowedByChannel.TryGetValue(channelId, out var allowed))
            return false;

        // Null is an unscoped channel, which admits every model.
        if (allowed is null)
            return true;

        // A literal "{latest}" entry in a channel list admits any target on that channel.
        return allowed.Contains(AiGatewayMappingFormRules.LatestPlaceholder) || allowed.Contains(target);
    }
}
