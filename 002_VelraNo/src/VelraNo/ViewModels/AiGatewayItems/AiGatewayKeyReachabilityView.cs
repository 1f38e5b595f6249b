/*
 * Turns a key's model-reachability snapshot into display data. From sorts the snapshot's named
 * model entries into unreachable ones (evaluated, not reachable, with configuration reason codes)
 * and unevaluated ones. It returns null when the key is unrestricted or nothing is left to show.
 * The instance exposes both lists, their concatenation and localized badge, title, hint and
 * tooltip strings. Reason codes map to translation keys, and unknown codes fall back to a generic
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Presentation shape for a key's model reachability, built from the DTO and bound to the
/// merged entry list.
/// </summary>
public sealed class AiGatewayKeyReachabilityView
{
    private readonly IReadOnlyList<AiGatewayKeyReachabilityEntry> _unreachable;
    private readonly IReadOnlyList<AiGatewayKeyReachabilityEntry> _unevaluated;
    private readonly bool _truncated;
    private readonly IReadOnlyList<AiGatewayKeyReachabilityEntry> _entries;

    private AiGatewayKeyReachabilityView(IReadOnlyList<AiGatewayKeyReachabilityEntry> unreachable,
                                         IReadOnlyList<AiGatewayKeyReachabilityEntry> unevaluated,
                                         bool truncated)
    {
        _unreachable = unreachable;
        _unevaluated = unevaluated;
        _truncated = truncated;
        // The combined list is built once here, so Entries always lists unreachable entries first.
        // For example, two unreachable and one unevaluated entry give three entries with the
        // unevaluated one last.
        _entries = unreachable.Concat(unevaluated).ToList();
    }

    public IReadOnlyList<AiGatewayKeyReachabilityEntry> Unreachable => _unreachable;
    public IReadOnlyList<AiGatewayKeyReachabilityEntry> Unevaluated => _unevaluated;
    public bool Truncated => _truncated;

    // Single combined list: unreachable entries first, then unevaluated ones.
    public IReadOnlyList<AiGatewayKeyReachabilityEntry> Entries => _entries;

    /// <summary>
    /// True when at least one not-live model should draw attention. Unevaluated entries and
    /// truncation are shown too, but neutrally — they never decide this.
    /// </summary>
    public bool HasWarning => Unreachable.Count > 0;

    /// <summary>
    /// Truncation alone is enough to show the view, even with both lists empty, matching the case
    /// From keeps alive.
    /// </summary>
    public bool HasAnythingToShow => HasWarning || Unevaluated.Count > 0 || Truncated;

    /// <summary>
    /// The translated text is used as a format string with the unreachable count as its only
    /// argument. With three unreachable entries, its {0} placeholder becomes 3.
    /// </summary>
    public string BadgeText =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture,
            VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_badge"), Unreachable.Count);

    public string DetailTitle => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_title");

    public string ReasonsHint => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reasons_hint");

    public string Tooltip
    {
        get
        {
            var lines = new List<string>
            {
                VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_tooltip_title")
            };
            // Each entry adds one line of the form "model: reason", so model m1 with reason text R
            // gives "m1: R". Unreachable entries come before unevaluated ones.
            lines.AddRange(Entries.Select(e => e.Model + ": " + e.ReasonText));
            // The title is always the first line. With no entries, the tooltip is just the title.
            return string.Join('\n', lines);
        }
    }

    /// <summary>
    /// Returns <paramref name="value"/> trimmed, or null when the result is empty or carries a
    /// control character.
    /// </summary>
    internal static string BareText(string value)
    {
        // The null-conditional turns a null input into a null trimmed value, which the next check
        // returns as null.
        string trimmed = value?.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }

        foreach (char ch in trimmed)
        {
            // Trim only strips the ends, so an inner tab or newline still reaches this check and
            // makes the whole value null.
            if (char.IsControl(ch))
            {
                return null;
            }
        }

        return trimmed;
    }

    /// <summary>
    /// Builds the display shape, or null when there is nothing to show — no snapshot, an
    /// unrestricted key, or no entry to list and no truncation.
    /// </summary>
    public static AiGatewayKeyReachabilityView From(KeyModelReachability dto)
    {
        if (dto == null)
        {
            return null;
        }

        // An unrestricted key yields no view even if its snapshot lists models.
        if (!dto.Restricted)
        {
            return null;
        }

        // Split by reason: config-driven refusals are actionable; unevaluated entries
        // render with a neutral unevaluated marker.
        List<AiGatewayKeyReachabilityEntry> unreachable = new();
        List<AiGatewayKeyReachabilityEntry> unevaluated = new();
        foreach (KeyModelReachabilityEntry entry in dto.Models)
        {
            // Entries with no model name are skipped before classification and appear in neither
            // list.
            if (string.IsNullOrEmpty(entry.Model))
            {
                continue;
            }

            // A missing Reachable value counts as unevaluated even when Evaluated is true. Running
            // this check first also keeps Reachable.Value below from being read when it has no
            // value.
            if (!entry.Evaluated || !entry.Reachable.HasValue)
            {
                unevaluated.Add(new AiGatewayKeyReachabilityEntry(
                    entry.Model, UnevaluatedReasonText(entry.UnevaluatedReason), warning: false));
                continue;
            }

            if (entry.Reachable.Value)
            {
                continue;
            }

            // An unreachable model with null Reasons or no configuration codes is not listed at
            // all.
            var codes = entry.Reasons?.Configuration;
            if (codes == null || codes.Count == 0)
            {
                continue;
            }

            unreachable.Add(new AiGatewayKeyReachabilityEntry(entry.Model, JoinReasonTexts(codes), warning: true));
        }

        // Truncation keeps the view alive even when both lists are empty.
        if (unreachable.Count == 0 && unevaluated.Count == 0 && !dto.Truncated)
        {
            return null;
        }

        return new AiGatewayKeyReachabilityView(unreachable, unevaluated, dto.Truncated);
    }

    /// <summary>
    /// Blank codes are dropped and the rest are joined with ": ". For example, ["disabled", " ",
    /// "other"] gives the disabled text, then ": ", then the generic text. If every code is blank,
    /// the result is an empty string.
    /// </summary>
    private static string JoinReasonTexts(IEnumerable<string> codes) =>
        string.Join(": ",
            codes.Where(code => !string.IsNullOrWhiteSpace(code))
                 .Select(ReasonText));

    /// <summary>
    /// Any code not listed, including null, maps to the generic reason text.
    /// </summary>
    private static string ReasonText(string code) =>
        code switch
        {
            "missing_export" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_missing_export"),
            "allow_unmatched" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_allow_unmatched"),
            "providers_empty" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_providers_empty"),
            "provider_disabled" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_provider_disabled"),
            "model_not_allowed" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_model_not_allowed"),
            "key_scope_excluded" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_key_scope_excluded"),
            "disabled" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_disabled"),
            _ => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_reason_generic")
        };

    /// <summary>
    /// A null or unknown unevaluated reason falls back to the generic unevaluated text.
    /// </summary>
    private static string UnevaluatedReasonText(string code) =>
        code switch
        {
            "shape_mismatch" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_unevaluated_shape_mismatch"),
            "check_error" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_unevaluated_check_error"),
            "skipped" => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_unevaluated_skipped"),
            _ => VelraNo.Helpers.LanguageManager.GetTranslatedText("keys.reachability_unevaluated_generic")
        };
}
