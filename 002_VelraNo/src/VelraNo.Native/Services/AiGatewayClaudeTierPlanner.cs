using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNo.Services
{
    /// <summary>
    /// Claude Code TIER&#x2192;MODEL planning for AI Gateway connect. This planner chooses between
    /// letting the upstream resolve Claude tier names and gateway-side mapping, based on the
    /// candidate set's declared tier-awareness.
    /// </summary>
    public static class AiGatewayClaudeTierPlanner
    {
        private static readonly string[] TierTokens = new[]
        {
            "opus",
            "sonnet",
            "haiku",
            "claude-5",
            "claude-4",
            "claude-3",
            "claude-2"
        };

        // Known family: when any candidate contains the token, its exact major and minor ids are pinned.
        private static readonly (string Token, string Major, string Minor)[] OrdinaryRecognizedFamilies = new[]
        {
            ("minimax", "minimax", "minimax")
        };

        /// <summary>
        /// Picks the write strategy for a selected candidate set: the upstream decides only when EVERY
        /// candidate is tier-aware. An empty set, or any non-tier-aware or unknown member &#x2192; gateway mapping.
        /// </summary>
        public static ClaudeTierStrategy ResolveStrategy(IEnumerable<AiGatewayRoutingConnectChannel> candidates)
        {
            var list = candidates.ToList();
            if (list.Count == 0)
            {
                return ClaudeTierStrategy.GatewayMapping;
            }

            // The empty set is rejected up front because an empty aggregate is Unknown. The
            // upstream decides only on an all-Yes aggregate; a single "no" or unreadable
            // declaration sends the whole set to gateway mapping.
            return AggregateTierAware(list.Select(c => c.TierAware)) != ClaudeTierAware.Yes
                ? ClaudeTierStrategy.GatewayMapping
                : ClaudeTierStrategy.UpstreamDecides;
        }

        /// <summary>Reads an optional provider tier-aware declaration; missing/unrecognized means unknown.</summary>
        public static ClaudeTierAware ParseTierAware(string raw)
        {
            // A null raw value falls through to Unknown. Matching ignores case and surrounding
            // whitespace, so " YES " reads as Yes.
            return raw?.Trim().ToLowerInvariant() switch
            {
                "yes" => ClaudeTierAware.Yes,
                "no" => ClaudeTierAware.No,
                _ => ClaudeTierAware.Unknown
            };
        }

        /// <summary>Aggregates candidate declarations: all <c>yes</c> &#x2192; yes; any unknown &#x2192; unknown; otherwise no.</summary>
        public static ClaudeTierAware AggregateTierAware(IEnumerable<string> raws)
        {
            var results = raws.Select(ParseTierAware).ToList();
            if (results.Count == 0)
            {
                return ClaudeTierAware.Unknown;
            }

            // Yes is checked first, so Unknown outranks No only in mixed sets: [yes, no, unknown]
            // gives Unknown, and [yes, no] gives No.
            if (results.All(r => r == ClaudeTierAware.Yes))
            {
                return ClaudeTierAware.Yes;
            }

            return results.Contains(ClaudeTierAware.Unknown)
                ? ClaudeTierAware.Unknown
                : ClaudeTierAware.No;
        }

        /// <summary>
        /// Aggregates candidate Claude-name acceptance: any explicit <c>false</c> &#x2192; false; all must
        /// be explicitly <c>true</c>; otherwise unknown (null).
        /// </summary>
        public static bool? AggregateAcceptsClaudeNames(IEnumerable<bool?> values)
        {
            var list = values.ToList();
            if (list.Count == 0)
            {
                return null;
            }

            // An explicit false wins over missing values: [true, null, false] gives false, and
            // [true, null] gives null.
            if (list.Any(v => v == false))
            {
                return false;
            }

            return list.All(v => v == true) ? true : null;
        }

        /// <summary>
        /// Mappings are required for any candidate set that is not tier-aware, and for a tier-aware set
        /// that explicitly does not accept Claude model names.
        /// </summary>
        public static bool RequiresMappings(ClaudeTierAware tierAware, bool? acceptsClaudeNames)
        {
            // For example, Yes with null acceptance needs no mappings, Yes with false needs them,
            // and Unknown always needs them.
            return tierAware != ClaudeTierAware.Yes || acceptsClaudeNames == false;
        }

        /// <summary>Plans proceed/mapping over a candidate set using aggregated declarations.</summary>
        public static bool RequiresMappings(IEnumerable<AiGatewayRoutingConnectChannel> candidates)
        {
            // The list is built once because it is enumerated twice below.
            var list = candidates.ToList();
            return RequiresMappings(
                AggregateTierAware(list.Select(c => c.TierAware)),
                AggregateAcceptsClaudeNames(list.Select(c => c.AcceptsClaudeNames)));
        }

        /// <summary>
        /// The exact model ids the TIER&#x2192;MODEL assignment offers. Discovered models are preferred;
        /// when a channel has none, its configured models are used instead. Duplicates are dropped.
        /// </summary>
        public static IReadOnlyList<string> TierModelCandidates(IEnumerable<AiGatewayRoutingConnectChannel> candidates)
        {
            // Ordinal comparison keeps ids that differ only in case as separate entries. The
            // output keeps first-seen order across channels.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var list = new List<string>();
            foreach (var channel in candidates)
            {
                foreach (var model in Models(channel.DiscoveredModels))
                {
                    if (seen.Add(model))
                    {
                        list.Add(model);
                    }
                }

                // The fallback depends on the cleaned list, so a discovered list holding only
                // blanks or the placeholder still falls back to the configured models.
                if (Models(channel.DiscoveredModels).Count == 0)
                {
                    foreach (var model in Models(channel.Models))
                    {
                        if (seen.Add(model))
                        {
                            list.Add(model);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Default tier models. When a known family token matches a candidate, its exact major id takes
        /// opus/sonnet and its exact minor id takes haiku; otherwise the first candidate takes opus/sonnet
        /// and the first candidate carrying a tier token takes haiku.
        /// </summary>
        public static ClaudeTierModels DefaultTierModels(IReadOnlyList<string> candidates)
        {
            if (candidates.Count == 0)
            {
                return new ClaudeTierModels(null, null, null);
            }

            var first = candidates[0];
            // This is a case-insensitive substring match, so any id containing "sonnet" qualifies.
            // It is null when no candidate carries a tier token.
            var reasoning = candidates.FirstOrDefault(
                m => TierTokens.Any(token => m.Contains(token, StringComparison.OrdinalIgnoreCase)));

            // Only the first family whose token appears is applied, because the loop returns on
            // it.
            foreach (var family in OrdinaryRecognizedFamilies)
            {
                if (!candidates.Any(m => m.Contains(family.Token, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // The token test is a substring match, but Major must equal a whole candidate id.
                // When no id equals it, opus and sonnet fall back to the first candidate.
                var major = FirstMatching(candidates, family.Major) ?? first;
                var minor = FirstMatching(candidates, family.Minor) ?? reasoning ?? first;
                return new ClaudeTierModels(major, major, minor);
            }

            // For example, ["model-a", "x-sonnet-b"] gives opus = sonnet = "model-a" and haiku =
            // "x-sonnet-b".
            return new ClaudeTierModels(first, first, reasoning ?? first);
        }

        private static string FirstMatching(IReadOnlyList<string> candidates, string token)
        {
            return candidates.FirstOrDefault(
                m => string.Equals(m, token, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Cleans a model list: blank entries and the "Fetch models" placeholder text are skipped,
        /// and the remaining names are trimmed.
        /// </summary>
        private static List<string> Models(IReadOnlyList<string> models)
        {
            if (models == null)
            {
                return new List<string>();
            }

            // The placeholder comparison is made on the trimmed text and is case-sensitive.
            return models
                .Where(m => !string.IsNullOrWhiteSpace(m) && m.Trim() != "Fetch models")
                .Select(m => m.Trim())
                .ToList();
        }
    }

    /// <summary>
    /// One Claude tier pin to write: <c>claude-{tier}-*</c> matches <c>source</c>'s protocol and
    /// forwards unchanged to <c>target</c>'s protocol at the pinned model name.
    /// </summary>
    public sealed record ClaudeMappingPlan(
        string SourceProtocol,
        string SourceModelPattern,
        string TargetProtocol,
        string TargetModel);

    /// <summary>
    /// Result of a mapping-write pass: how many mappings were planned, how many failed, and whether
    /// listing the existing mappings failed.
    /// </summary>
    public sealed record ClaudeMappingWriteOutcome(
        int Planned,
        int Failed,
        bool ListFailed);

    /// <summary>
    /// Pure planning for TIER&#x2192;MODEL mappings (no I/O; the host performs the HTTP calls).
    /// </summary>
    public static class AiGatewayClaudeMappingPlanner
    {
        private const string HaikuPattern = "claude-haiku-*";
        private const string SonnetPattern = "claude-sonnet-*";
        private const string OpusPattern = "claude-opus-*";

        /// <summary>Plans the three tier pins, skipping tiers with no resolved model.</summary>
        public static IReadOnlyList<ClaudeMappingPlan> Plan(ClaudeTierModels tiers, string targetProtocol)
        {
            var plans = new List<ClaudeMappingPlan>();
            // Plans are emitted in haiku, sonnet, opus order. Blank tiers are skipped, so the
            // result holds zero to three entries.
            Add(HaikuPattern, tiers.Haiku);
            Add(SonnetPattern, tiers.Sonnet);
            Add(OpusPattern, tiers.Opus);
            return plans;

            void Add(string pattern, string model)
            {
                if (string.IsNullOrWhiteSpace(model))
                {
                    return;
                }

                const string source = VelraNoWorkspaceSettingsService.AiGatewayClaudeEntryProtocol;
                // Only the target model loses the suffix; the source pattern stays as declared.
                var real = StripClientContextSuffix(model);
                plans.Add(new ClaudeMappingPlan(source, pattern, targetProtocol, real));
            }
        }

        /// <summary>
        /// Removes a trailing client context-window suffix from a model id, so the upstream
        /// receives the plain model name.
        /// </summary>
        public static string StripClientContextSuffix(string model)
        {
            // Trimming first keeps trailing whitespace from hiding the marker. Model must be
            // non-null; Plan only passes non-blank values.
            var value = model.Trim();
            if (!value.EndsWith(AiGatewayBetaReview.ClaudeContextMarker, StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }

            var buffer = value;
            return buffer.Substring(0, buffer.Length - 4).TrimEnd();
        }
    }
}
