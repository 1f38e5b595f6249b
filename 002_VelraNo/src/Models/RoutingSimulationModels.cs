/*
 * Holds the outcome of a simulated routing request and the helpers built around it. The response
 * model gets its localized display strings from RoutingSimulationText, which maps known codes to
 * translation keys and returns the raw code when no key matches. RoutingSimulationHelper checks
 * whether a simulation's final action agrees with a routing policy's mode and channel list, and
 * builds a one-line summary. It also produces the protocol/model samples to simulate, trying
 * configured or preferred models first, then one model per channel, then a single default sample.
 * NormalizeModels and ResolveProtocol support the sample builders: the first filters and
 * deduplicates model lists, and the second weighs a channel's type against its detected protocols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using VelraNo.Helpers;

namespace VelraNo.Models
{
    /// <summary>
    /// Represents the result of a simulated routing request.
    /// </summary>
    public class RoutingSimulationResponse
    {
        /// <summary>
        /// Gets or sets the mapping configuration that matched the source model.
        /// </summary>
        [JsonPropertyName("matched_mapping")]
        public AiModelMapping? MatchedMapping { get; set; }

        /// <summary>
        /// Gets or sets the protocol that the request uses after mapping and token resolution.
        /// </summary>
        [JsonPropertyName("effective_protocol")]
        public string EffectiveProtocol { get; set; } = daa.eqy.Px();

        /// <summary>
        /// Gets or sets the target model name that the request will use after mapping and token resolution.
        /// </summary>
        [JsonPropertyName("effective_model")]
        public string EffectiveModel { get; set; } = daa.eqy.Px();

        /// <summary>
        /// Gets or sets whether the bound key allows the effective model.
        /// </summary>
        [JsonPropertyName("token_model_allowed")]
        public bool TokenModelAllowed { get; set; }

        /// <summary>
        /// Gets or sets whether the bound key is usable.
        /// </summary>
        [JsonPropertyName("token_usable")]
        public bool TokenUsable { get; set; }

        /// <summary>
        /// Gets or sets whether the bound key has quota available.
        /// </summary>
        [JsonPropertyName("token_quota_available")]
        public bool TokenQuotaAvailable { get; set; }

        /// <summary>
        /// Gets or sets the routing policy selected after mapping and key restrictions are resolved.
        /// </summary>
        [JsonPropertyName("effective_routing_policy")]
        public AiRoutingPolicy? EffectiveRoutingPolicy { get; set; }

        /// <summary>
        /// Gets or sets the fallback routing strategy settings used for candidate ranking.
        /// </summary>
        [JsonPropertyName("routing_settings")]
        public AiRoutingSettings RoutingSettings { get; set; } = new AiRoutingSettings();

        /// <summary>
        /// Gets or sets the candidate channels considered by the simulated routing strategy.
        /// </summary>
        [JsonPropertyName("candidates")]
        public List<RoutingSimulationCandidate> Candidates { get; set; } = new List<RoutingSimulationCandidate>();

        /// <summary>
        /// Gets or sets the active priority tier selected for priority mode, when applicable.
        /// </summary>
        [JsonPropertyName("effective_priority_tier")]
        public int? EffectivePriorityTier { get; set; }

        /// <summary>
        /// Gets or sets how the policy selects candidates locally.
        /// </summary>
        [JsonPropertyName("selection_mode")]
        public string SelectionMode { get; set; } = daa.eqy.Px();

        /// <summary>
        /// Gets or sets the final action selected after token and model screening.
        /// </summary>
        [JsonPropertyName("final_action")]
        public RoutingSimulationFinalAction FinalAction { get; set; } = new RoutingSimulationFinalAction();

        /// <summary>
        /// Gets or sets whether the simulation was read-only and did not persist changes.
        /// </summary>
        [JsonPropertyName("read_only")]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets the localized text for <see cref="SelectionMode"/>.
        /// </summary>
        [JsonIgnore]
        public string SelectionModeDisplay => RoutingSimulationText.SelectionModeDisplay(SelectionMode);

        /// <summary>
        /// Gets the localized text for the configured fallback load-balance strategy.
        /// </summary>
        [JsonIgnore]
        public string LoadBalanceStrategyDisplay => RoutingSimulationText.LoadBalanceStrategyDisplay(RoutingSettings.LoadBalanceStrategy);

        /// <summary>
        /// Gets the localized text for the effective priority tier.
        /// </summary>
        [JsonIgnore]
        public string EffectivePriorityTierDisplay =>
            EffectivePriorityTier?.ToString() ?? VelraNo.Helpers.LanguageManager.GetTranslatedText(daa.eqy.bOn());
    }

    /// <summary>
    /// Every method compares its input against daa.eqy constants using ordinal string equality
    /// inside guarded switch arms, which behave like an if/else chain. An input that matches
    /// nothing, including null, produces a null key, and Translate then shows the input unchanged.
    /// </summary>
    internal static class RoutingSimulationText
    {
        public static string YesNoDisplay(bool value)
        {
            // Chooses between two translation keys based on the flag. The key used for false is
            // also the one ReasonDisplay maps one of its reason codes to.
            return LanguageManager.GetTranslatedText((value ? daa.eqy.bOo() : daa.eqy.bOO()));
        }

        public static string StatusDisplay(string value)
        {
            // Six known status codes have translation keys. Any other value leaves the key null,
            // so the status is displayed exactly as stored.
            var key =
                value switch
                {
                    _ when value == daa.eqy.agN() => daa.eqy.bOP(),
                    _ when value == daa.eqy.agn() => daa.eqy.bOp(),
                    _ when value == daa.eqy.agQ() => daa.eqy.bOQ(),
                    _ when value == daa.eqy.aqs() => daa.eqy.BKP(),
                    _ when value == daa.eqy.BkZ() => daa.eqy.bOq(),
                    _ when value == daa.eqy.BLo() => daa.eqy.bOR(),
                    _ => null
                };
            return Translate(value, key);
        }

        public static string ActionDisplay(string value)
        {
            // Three action codes are recognized. The first one, daa.eqy.bOr(), is the only action
            // that MatchesPolicy accepts as able to match a policy.
            var key =
                value switch
                {
                    _ when value == daa.eqy.bOr() => daa.eqy.bOT(),
                    _ when value == daa.eqy.bOS() => daa.eqy.bOt(),
                    _ when value == daa.eqy.bOs() => daa.eqy.aCo(),
                    _ => null
                };
            return Translate(value, key);
        }

        public static string ReasonDisplay(string value)
        {
            // A null, empty or whitespace reason shows the same translated text that
            // EffectivePriorityTierDisplay uses when no tier is set. This check runs before the
            // switch, so blank reasons never reach Translate.
            if (string.IsNullOrWhiteSpace(value))
            {
                return LanguageManager.GetTranslatedText(daa.eqy.bOn());
            }

            var original = value;
            // Eight reason codes are mapped here. Among them, daa.eqy.bOW() is the reason
            // MatchesPolicy accepts when the final action names no channel.
            var key =
                value switch
                {
                    _ when value == daa.eqy.bOU() => daa.eqy.bOO(),
                    _ when value == daa.eqy.bOu() => daa.eqy.bOq(),
                    _ when value == daa.eqy.Bkz() => daa.eqy.aAm(),
                    _ when value == daa.eqy.agp() => daa.eqy.bOt(),
                    _ when value == daa.eqy.bOV() => daa.eqy.bOw(),
                    _ when value == daa.eqy.bOv() => daa.eqy.bOX(),
                    _ when value == daa.eqy.bOW() => daa.eqy.bOx(),
                    _ when value == daa.eqy.agP() => daa.eqy.aCo(),
                    _ => (string?)null
                };
            return Translate(original, key);
        }

        public static string SelectionModeDisplay(string value)
        {
            // The translation keys on the right side are also used by LoadBalanceStrategyDisplay.
            // As a result, a selection mode and a load-balance strategy can display the same
            // label.
            var key =
                value switch
                {
                    _ when value == daa.eqy.bOY() => daa.eqy.boA(),
                    _ when value == daa.eqy.bOy() => daa.eqy.boa(),
                    _ when value == daa.eqy.bOZ() => daa.eqy.boB(),
                    _ when value == daa.eqy.bOz() => daa.eqy.bob(),
                    _ => null
                };
            return Translate(value, key);
        }

        public static string LoadBalanceStrategyDisplay(string value)
        {
            // Three strategy codes share keys with SelectionModeDisplay. Any other strategy string
            // is shown raw.
            var key =
                value switch
                {
                    _ when value == daa.eqy.bOi() => daa.eqy.boA(),
                    _ when value == daa.eqy.aps() => daa.eqy.boB(),
                    _ when value == daa.eqy.boC() => daa.eqy.bob(),
                    _ => null
                };
            return Translate(value, key);
        }

        private static string Translate(string value, string? key)
        {
            // A null key means the code is unknown. The original string is returned rather than a
            // translation, so new codes still appear in the UI.
            return key is null ? value : LanguageManager.GetTranslatedText(key);
        }
    }

    /// <summary>
    /// Works only on data passed in and keeps no state between calls.
    /// </summary>
    internal static class RoutingSimulationHelper
    {
        /// <summary>
        /// Returns true only when all of these hold: the final action is the selectable action, the
        /// reported selection mode corresponds to the policy's mode, and the chosen channel (or, in
        /// one mode, some policy-selected candidate) belongs to the policy's channel list.
        /// </summary>
        public static bool MatchesPolicy(RoutingSimulationResponse response, AiRoutingPolicy policy)
        {
            // Any other final action can never match, whatever the policy is.
            if (!string.Equals(response.FinalAction.Action, daa.eqy.bOr(), StringComparison.Ordinal))
            {
                return false;
            }

            // Translates each of the three policy modes into the selection-mode string the
            // simulation reports. An unrecognized mode yields null and fails the check below.
            var selectionMode =
                policy.Mode switch
                {
                    _ when policy.Mode == daa.eqy.yr() => daa.eqy.boc(),
                    _ when policy.Mode == daa.eqy.ys() => daa.eqy.boD(),
                    _ when policy.Mode == daa.eqy.yt() => daa.eqy.bod(),
                    _ => null
                };
            if (selectionMode is null ||
                !string.Equals(response.SelectionMode, selectionMode, StringComparison.Ordinal))
            {
                return false;
            }

            // This mode requires the policy to list exactly one channel. That channel must also be
            // the final channel and an eligible, policy-selected candidate. For example,
            // ChannelIds ["a","b"] with final channel "a" still returns false because the count is
            // 2.
            if (policy.Mode == daa.eqy.yr())
            {
                return policy.ChannelIds.Count == 1 &&
                       string.Equals(response.FinalAction.ChannelId, policy.ChannelIds[0], StringComparison.Ordinal) &&
                       IsSelectedChannel(policy.ChannelIds[0]);
            }

            // For the other two modes, a named final channel is enough, provided it is in the
            // policy list and backed by an eligible, policy-selected candidate.
            if (!string.IsNullOrWhiteSpace(response.FinalAction.ChannelId))
            {
                return IsSelectedChannel(response.FinalAction.ChannelId);
            }

            // When no channel is named, only the third mode can match. It also needs reason
            // daa.eqy.bOW() and at least one eligible, policy-selected candidate whose id is in
            // the policy.
            return policy.Mode == daa.eqy.yt() &&
                   string.Equals(response.FinalAction.Reason, daa.eqy.bOW(), StringComparison.Ordinal) &&
                   response.Candidates.Any(IsSelectedCandidate);

            // Comparing SelectedByPolicy with true requires it to be exactly true for the
            // candidate to count. All id comparisons are ordinal and therefore case-sensitive.
            bool IsSelectedChannel(string channelId)
            {
                return policy.ChannelIds.Contains(channelId, StringComparer.Ordinal) &&
                       response.Candidates.Any(candidate =>
                           string.Equals(candidate.Id, channelId, StringComparison.Ordinal) &&
                           candidate.Eligible &&
                           candidate.SelectedByPolicy == true);
            }

            bool IsSelectedCandidate(RoutingSimulationCandidate candidate)
            {
                return candidate.Eligible &&
                       candidate.SelectedByPolicy == true &&
                       policy.ChannelIds.Contains(candidate.Id, StringComparer.Ordinal);
            }
        }

        /// <summary>
        /// The result is built by concatenation in this order: the optional source model plus
        /// separator, a translated label, a separator, the action text, another separator, and the
        /// reason text. Both the action and reason texts come from FinalAction's display
        /// properties.
        /// </summary>
        public static string BuildSummary(RoutingSimulationResponse response, string sourceModel = null)
        {
            // A null or whitespace source model adds no prefix at all, including no separator.
            var sourcePrefix = string.IsNullOrWhiteSpace(sourceModel) ? string.Empty : sourceModel + daa.eqy.WK();
            return sourcePrefix + LanguageManager.GetTranslatedText(daa.eqy.aqv()) + daa.eqy.WK() +
                   response.FinalAction.ActionDisplay + daa.eqy.boE() +
                   response.FinalAction.ReasonDisplay;
        }

        /// <summary>
        /// Fallbacks run in a fixed order: a special-case protocol, then the sorted configured
        /// models, then one model per channel, then a single default sample. Every path returns at
        /// least one sample.
        /// </summary>
        public static IReadOnlyList<SimulationSample> BuildTokenSamples(
            string protocol,
            IEnumerable<string> allowedModels,
            IEnumerable<AiChannel> channels)
        {
            // This protocol always yields the same three fixed samples, ignoring allowedModels and
            // channels entirely.
            if (protocol == daa.eqy.aAk())
            {
                return
                [
                    new(daa.eqy.aHN(), daa.eqy.boe()),
                    new(daa.eqy.aHN(), daa.eqy.boF()),
                    new(daa.eqy.aHN(), daa.eqy.bof())
                ];
            }

            // All remaining paths use this one protocol constant for every sample, whatever
            // protocol was passed in.
            var normalizedProtocol = daa.eqy.aHK();
            // Ordinal sorting makes the output deterministic. For example, ["b","a","a"," "]
            // normalizes and sorts to ["a","b"].
            var configuredModels = NormalizeModels(allowedModels)
                .OrderBy(model => model, StringComparer.Ordinal)
                .ToList();
            if (configuredModels.Count > 0)
            {
                return configuredModels
                    .Select(model => new SimulationSample(normalizedProtocol, model))
                    .ToList();
            }

            var result = new List<SimulationSample>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // Each channel contributes its first normalized configured model, or failing that its
            // first discovered model. Channels with no usable model are skipped, and so are
            // channels whose model is already in seen, so two channels sharing a first model yield
            // one sample.
            foreach (var channel in channels)
            {
                var model = NormalizeModels(channel.Models).FirstOrDefault() ??
                            NormalizeModels(channel.DiscoveredModels).FirstOrDefault();
                if (model is null || !seen.Add(model))
                {
                    continue;
                }

                result.Add(new SimulationSample(normalizedProtocol, model));
            }

            if (result.Count > 0)
            {
                return result;
            }

            // This is reached only when there are no configured models and no channel supplied a
            // usable model.
            return
            [
                new(normalizedProtocol,
                    normalizedProtocol == daa.eqy.aHp()
                        ? daa.eqy.bog()
                        : daa.eqy.boG())
            ];
        }

        /// <summary>
        /// Samples are drawn from the channels the policy lists, kept in the policy's order.
        /// Preferred models take precedence when any survive normalization.
        /// </summary>
        public static IReadOnlyList<SimulationSample> BuildPolicySamples(
            AiRoutingPolicy policy,
            IEnumerable<string> preferredModels,
            IEnumerable<AiChannel> channels)
        {
            // Channel ids must be unique, because ToDictionary throws ArgumentException on a
            // duplicate key.
            var channelsById = channels.ToDictionary(channel => channel.Id, StringComparer.Ordinal);
            // Policy ids that match no channel are dropped instead of failing.
            var policyChannels = policy.ChannelIds
                .Select(channelId => channelsById.GetValueOrDefault(channelId))
                .Where(IsNotNull)
                .Cast<AiChannel>()
                .ToList();
            var normalizedPreferredModels = NormalizeModels(preferredModels)
                .OrderBy(model => model, StringComparer.Ordinal)
                .ToList();

            if (normalizedPreferredModels.Count > 0)
            {
                // Every preferred-model sample shares one protocol. That protocol is resolved from
                // the first existing policy channel, or is the default constant when none exists.
                var protocol = policyChannels.Count > 0
                    ? ResolveProtocol(policyChannels[0])
                    : daa.eqy.aHK();
                return normalizedPreferredModels
                    .Select(model => new SimulationSample(protocol, model))
                    .ToList();
            }

            var result = new List<SimulationSample>();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var channel in policyChannels)
            {
                var protocol = ResolveProtocol(channel);
                // DefaultModelFor guarantees a model for every resolved channel, so each policy
                // channel produces a candidate sample.
                var model = NormalizeModels(channel.Models).FirstOrDefault() ??
                            NormalizeModels(channel.DiscoveredModels).FirstOrDefault() ??
                            DefaultModelFor(protocol);
                // The dedup key joins protocol and model with a separator. The same model under
                // two protocols gives two samples, while the same pair seen twice gives one.
                if (!seen.Add(protocol + daa.eqy.boH() + model))
                {
                    continue;
                }

                result.Add(new SimulationSample(protocol, model));
            }

            if (result.Count > 0)
            {
                return result;
            }

            // This is reached only when the policy lists no channel that exists in channels.
            return
            [
                new(daa.eqy.aHK(), daa.eqy.boG())
            ];

            // Used with Cast<AiChannel>() to filter out null lookups and turn the nullable results
            // into non-null channels.
            bool IsNotNull(AiChannel? channel)
            {
                return channel is not null;
            }
        }

        private static IEnumerable<string> NormalizeModels(IEnumerable<string> models)
        {
            // A null sequence is treated as empty. Blank entries and the daa.eqy.Rx() value are
            // removed, and ordinal Distinct keeps the first occurrence of each model in its
            // original order. Because evaluation is lazy, FirstOrDefault callers read only up to
            // the first surviving entry.
            return (models ?? Array.Empty<string>())
                .Where(model => !string.IsNullOrWhiteSpace(model) && model != daa.eqy.Rx())
                .Distinct(StringComparer.Ordinal);
        }

        private static string ResolveProtocol(AiChannel channel)
        {
            // Detected protocols are lower-cased and collected into a set. An empty set means
            // nothing was detected, which lets the channel type decide.
            var detectedProtocols = (channel.DetectedProtocols ?? new List<string>())
                .Select(protocol => protocol.ToLowerInvariant())
                .ToHashSet(StringComparer.Ordinal);
            var channelType = channel.ChannelType.ToLowerInvariant();
            // A type hint wins only if detection is empty or agrees with it. For example, a type
            // containing daa.eqy.aHN() with detected protocols {daa.eqy.aHK()} skips this branch
            // and returns daa.eqy.aHK() further down.
            if (channelType.Contains(daa.eqy.aHN()) ||
                channelType.Contains(daa.eqy.aGi()))
            {
                if (detectedProtocols.Count == 0 || detectedProtocols.Contains(daa.eqy.aHN()))
                {
                    return daa.eqy.aHN();
                }
            }

            if (channelType.Contains(daa.eqy.aHp()) ||
                channelType.Contains(daa.eqy.sp()))
            {
                if (detectedProtocols.Count == 0 || detectedProtocols.Contains(daa.eqy.aHp()))
                {
                    return daa.eqy.aHp();
                }
            }

            // Without a usable type hint, detected protocols are checked in a fixed preference
            // order. If none of them is found, the default daa.eqy.aHK() is returned.
            if (detectedProtocols.Contains(daa.eqy.aHK()))
            {
                return daa.eqy.aHK();
            }

            if (detectedProtocols.Contains(daa.eqy.aHN()))
            {
                return daa.eqy.aHN();
            }

            if (detectedProtocols.Contains(daa.eqy.aHp()))
            {
                return daa.eqy.aHp();
            }

            return daa.eqy.aHK();
        }

        private static string DefaultModelFor(string protocol)
        {
            // Picks one default model per known protocol. Any other protocol falls back to
            // daa.eqy.boG(), the same model used by both builders' last-resort samples.
            return protocol switch
            {
                _ when protocol == daa.eqy.aHN() => daa.eqy.boF(),
                _ when protocol == daa.eqy.aHp() => daa.eqy.bog(),
                _ => daa.eqy.boG()
            };
        }

        /// <summary>
        /// As a record struct it has value equality over both fields, so two samples with the same
        /// protocol and model compare equal.
        /// </summary>
        internal readonly record struct SimulationSample(string Protocol, string Model);
    }
}
