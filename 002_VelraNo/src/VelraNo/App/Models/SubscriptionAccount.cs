/*
 * Holds one subscription account as read from JSON, plus JsonIgnore properties that turn its raw
 * status, provider, safety state and rate facts into translated text, icon names and hex colours
 * for display. The serialized fields keep timestamps as strings and use nullable counts and flags
 * where unknown must stay distinct from zero or false. Every computed property re-reads those
 * fields and calls LanguageManager or AiGatewayUiSafety on each access, so nothing is cached.
 * Allowance and Allowances are never serialized and must be assigned by the caller.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using VelraNo.Helpers;

namespace VelraNo.Models
{
    public class SubscriptionAccount
    {
        // values of status
        public const string StatusActive = "active";
        public const string StatusExpired = "expired";
        public const string StatusNeedsRefresh = "needs_refresh";
        public const string StatusRateLimited = "rate_limited";
        public const string StatusDisabled = AiGatewayStatus.Disabled;

        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("provider")]
        public string Provider { get; set; } = string.Empty;

        [JsonPropertyName("provider_channel_id")]
        public string ProviderChannelId { get; set; }

        [JsonPropertyName("display_name")]
        public string DisplayName { get; set; } = string.Empty;

        [JsonPropertyName("account_email")]
        public string AccountEmail { get; set; }

        [JsonPropertyName("plan_type")]
        public string PlanType { get; set; }

        /// <summary>
        /// Starts as AiGatewayStatus.Unknown, so a payload without "status" keeps that value
        /// instead of null.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; } = AiGatewayStatus.Unknown;

        [JsonPropertyName("priority")]
        public int Priority { get; set; }

        /// <summary>
        /// A plain bool, so an account whose JSON omits "enabled" reads as false.
        /// </summary>
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }

        [JsonPropertyName("expires_at")]
        public string ExpiresAt { get; set; }

        [JsonPropertyName("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonPropertyName("safety_state")]
        public string SafetyState { get; set; } = AiGatewayUiSafety.SafetyNormal;

        [JsonPropertyName("cooldown_until")]
        public string CooldownUntil { get; set; }

        [JsonPropertyName("cooldown_reason_code")]
        public string CooldownReasonCode { get; set; }

        [JsonPropertyName("circuit_open_until")]
        public string CircuitOpenUntil { get; set; }

        /// <summary>Null when local observed capacity is missing/unknown — not zero.</summary>
        [JsonPropertyName("local_rate_remaining")]
        public uint? LocalRateRemaining { get; set; }

        [JsonPropertyName("local_rate_reset_at")]
        public string LocalRateResetAt { get; set; }

        /// <summary>
        /// Nullable for the same reason as LocalRateRemaining: null means not observed, while 0
        /// means no requests in flight.
        /// </summary>
        [JsonPropertyName("active_requests")]
        public uint? ActiveRequests { get; set; }

        /// <summary>Null when unknown — do not imply a negative capability.</summary>
        [JsonPropertyName("remote_revoke_supported")]
        public bool? RemoteRevokeSupported { get; set; }

        [JsonPropertyName("allowance_exhausted")]
        public bool? AllowanceExhausted { get; set; }

        /// <summary>
        /// Only an explicit true shows the badge. Both false and null hide it.
        /// </summary>
        [JsonIgnore]
        public bool ShowAllowanceExhausted => AllowanceExhausted == true;

        [JsonIgnore]
        public string AllowanceExhaustedText =>
            LanguageManager.GetTranslatedText("ai_gateway_allowance_exhausted_badge");

        [JsonIgnore]
        public string AllowanceExhaustedHelp =>
            LanguageManager.GetTranslatedText("ai_gateway_allowance_exhausted_help");

        [JsonPropertyName("last_used_at")]
        public string LastUsedAt { get; set; }

        [JsonIgnore]
        public string StatusText => Status switch
        {
            AiGatewayStatus.Enabled => LanguageManager.GetTranslatedText("ai_gateway_status_enabled"),
            AiGatewayStatus.Stale => LanguageManager.GetTranslatedText("ai_gateway_status_stale"),
            AiGatewayStatus.ReauthorizationRequired => LanguageManager.GetTranslatedText("ai_gateway_status_reauthorization_required"),
            AiGatewayStatus.Revoked => LanguageManager.GetTranslatedText("ai_gateway_status_revoked"),
            AiGatewayStatus.Disabled => LanguageManager.GetTranslatedText("ai_gateway_status_disabled"),
            _ => LanguageManager.GetTranslatedText("ai_gateway_status_unknown"),
        };

        /// <summary>
        /// Only the two known providers are translated. Any other value, including an empty string,
        /// is shown exactly as stored.
        /// </summary>
        [JsonIgnore]
        public string ProviderDisplayName => Provider switch
        {
            AiGatewayProvider.OpenAi => LanguageManager.GetTranslatedText("ai_gateway_provider_openai"),
            AiGatewayProvider.Anthropic => LanguageManager.GetTranslatedText("ai_gateway_provider_anthropic"),
            _ => Provider,
        };

        /// <summary>
        /// Maps the gateway provider ids to the display provider ids that ResolveIconName takes,
        /// passes other providers through unchanged, and sends null as the third argument.
        /// </summary>
        [JsonIgnore]
        public string ProviderIconName =>
            AiGatewayProvider.ResolveIconName(
                Provider == AiGatewayProvider.OpenAi
                    ? AiGatewayProviderMetadata.DisplayProviderIdOpenAi
                    : Provider == AiGatewayProvider.Anthropic
                        ? AiGatewayProviderMetadata.DisplayProviderIdAnthropic
                        : Provider,
                ProviderDisplayName,
                null);

        [JsonIgnore]
        public string SafetyStateText =>
            LanguageManager.GetTranslatedText(
                AiGatewayUiSafety.SubscriptionSafetyStateKey(SafetyState));

        [JsonIgnore]
        public string SafetyStateIcon => AiGatewayUiSafety.SubscriptionSafetyStateIcon(SafetyState);

        [JsonIgnore]
        public string SafetyStateColorHex => AiGatewayUiSafety.SubscriptionSafetyStateColorHex(SafetyState);

        [JsonIgnore]
        public string SafetyStateFillColorHex =>
            AiGatewayUiSafety.SubscriptionSafetyStateFillColorHex(SafetyState);

        [JsonIgnore]
        public string CooldownReasonText =>
            LanguageManager.GetTranslatedText(
                AiGatewayUiSafety.SubscriptionCooldownReasonKey(CooldownReasonCode));

        /// <summary>
        /// Only checks that the timestamp string is non-blank. It does not compare it with the
        /// current time, so a past cooldown still counts.
        /// </summary>
        [JsonIgnore]
        public bool HasCooldown => !string.IsNullOrWhiteSpace(CooldownUntil);

        [JsonIgnore]
        public bool HasCircuitOpen => !string.IsNullOrWhiteSpace(CircuitOpenUntil);

        [JsonIgnore]
        public bool HasSafetyDetail => HasCooldown || HasCircuitOpen;

        [JsonIgnore]
        public bool NeedsReauth => Status == AiGatewayStatus.ReauthorizationRequired;

        /// <summary>
        /// Tests the same status as NeedsReauth. It drives the foreground, band, chip and stroke
        /// colour choices below.
        /// </summary>
        [JsonIgnore]
        public bool NeedsUserAction => Status == AiGatewayStatus.ReauthorizationRequired;

        [JsonIgnore]
        public string StatusForeground => NeedsUserAction ? UiHex.Destructive : UiHex.Label;

        /// <summary>
        /// A missing value shows the unavailable text rather than 0, keeping unknown distinct from
        /// exhausted.
        /// </summary>
        [JsonIgnore]
        public string LocalRateRemainingText =>
            LocalRateRemaining?.ToString()
            ?? LanguageManager.GetTranslatedText("ai_gateway_service_value_unavailable");

        /// <summary>
        /// The translated text is the format string, and the value text fills its first placeholder
        /// in the current culture.
        /// </summary>
        [JsonIgnore]
        public string LocalRateRemainingLine =>
            string.Format(
                CultureInfo.CurrentCulture,
                LanguageManager.GetTranslatedText("ai_gateway_service_fact_local_rate_remaining"),
                LocalRateRemainingText);

        [JsonIgnore]
        public string ActiveRequestsLine =>
            string.Format(
                CultureInfo.CurrentCulture,
                LanguageManager.GetTranslatedText("ai_gateway_service_fact_active_requests"),
                ActiveRequestsText);

        [JsonIgnore]
        public string LocalRateResetLine =>
            string.Format(
                CultureInfo.CurrentCulture,
                LanguageManager.GetTranslatedText("ai_gateway_service_fact_rate_reset"),
                LocalRateResetText);

        [JsonIgnore]
        public string LocalRateResetText => FormatSafetyDate(LocalRateResetAt);

        [JsonIgnore]
        public string CooldownUntilText => FormatSafetyDate(CooldownUntil);

        [JsonIgnore]
        public string CircuitOpenUntilText => FormatSafetyDate(CircuitOpenUntil);

        [JsonIgnore]
        public string ActiveRequestsText =>
            ActiveRequests?.ToString()
            ?? LanguageManager.GetTranslatedText("ai_gateway_service_value_unavailable");

        /// <summary>
        /// Three-way mapping: true, false and null (unknown) each pick a different translation key.
        /// </summary>
        [JsonIgnore]
        public string RemoteRevokeSupportText =>
            LanguageManager.GetTranslatedText(
                RemoteRevokeSupported switch
                {
                    true => "ai_gateway_service_value_supported",
                    false => "ai_gateway_service_value_unsupported",
                    _ => "ai_gateway_service_value_unavailable",
                });

        /// <summary>
        /// Delegates formatting to AiGatewayUiSafety. A null, empty or blank result is replaced by
        /// the unavailable text, so the UI never shows an empty value.
        /// </summary>
        string FormatSafetyDate(string rfc3339)
        {
            var trimmed = AiGatewayUiSafety.FormatSafetyDate(rfc3339);
            return string.IsNullOrWhiteSpace(trimmed)
                ? LanguageManager.GetTranslatedText("ai_gateway_service_value_unavailable")
                : trimmed;
        }

        [JsonIgnore]
        public AiAllowance Allowance { get; set; }

        /// <summary>
        /// Starts as an empty list so AllowancesEmpty can read Count. Assigning null would make
        /// AllowancesEmpty throw.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<AiAllowance> Allowances { get; set; } = new List<AiAllowance>();

        [JsonIgnore]
        public bool AllowancesEmpty => Allowances.Count == 0;

        [JsonIgnore]
        public bool HasPlanType => !string.IsNullOrWhiteSpace(PlanType);

        /// <summary>
        /// Blank parts are dropped before joining, so no doubled separators appear. For example,
        /// provider "P", a null email and plan "team" give "P", UiSep.Metadata, "team".
        /// </summary>
        [JsonIgnore]
        public string AccountMetaLine =>
            string.Join(
                UiSep.Metadata,
                new[]
                {
                    ProviderDisplayName,
                    AccountEmail,
                    PlanType
                }.Where(value => !string.IsNullOrWhiteSpace(value)));

        /// <summary>
        /// The reauthorization message takes priority over the safety state text whenever user
        /// action is needed.
        /// </summary>
        [JsonIgnore]
        public string BandText =>
            NeedsUserAction
                ? LanguageManager.GetTranslatedText("ai_gateway_status_reauthorization_required")
                : SafetyStateText;

        [JsonIgnore]
        public string BandTextBrushHex =>
            NeedsUserAction ? UiHex.WarningAccent : UiHex.Label;

        /// <summary>
        /// True if any single fact is present. The reset time counts when its raw string is
        /// non-blank, even if FormatSafetyDate later yields the unavailable text.
        /// </summary>
        [JsonIgnore]
        public bool HasSafetyFacts =>
            LocalRateRemaining.HasValue
            || ActiveRequests.HasValue
            || !string.IsNullOrWhiteSpace(LocalRateResetAt)
            || HasCooldown
            || HasCircuitOpen;

        [JsonIgnore]
        public bool HasRateOrActive =>
            LocalRateRemaining.HasValue || ActiveRequests.HasValue;

        [JsonIgnore]
        public string StatusChipForegroundHex =>
            NeedsUserAction ? UiHex.WarningAccent : UiHex.Secondary;

        /// <summary>
        /// Drops the leading character of the foreground hex and prefixes "#1A". This expects a
        /// "#RRGGBB" foreground and yields "#1ARRGGBB", the same colour at alpha 0x1A (26 of 255).
        /// </summary>
        [JsonIgnore]
        public string StatusChipBackgroundHex =>
            "#1A" + StatusChipForegroundHex.Substring(1);

        [JsonIgnore]
        public string StrokeBrushHex =>
            NeedsUserAction ? UiHex.ControlDefaultBorder : UiHex.Border;
    }
}
