/*
 * Plain data classes that System.Text.Json maps to and from snake_case gateway JSON through
 * JsonPropertyName attributes, covering capability reports, background task and usage counters,
 * onboarding verification with per-stage results, OAuth exchanges and subscription providers.
 * Timestamps stay as raw strings and are never parsed here. Nullable numbers and flags keep a
 * missing field apart from zero or false. Only SubscriptionProviderInfo adds logic: JsonIgnore
 * properties that derive translated display text and flags from its deserialized fields.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models
{
    #pragma warning disable CA1720, CA1708
    /// <summary>
    /// Every field is a string, so a field absent from the JSON stays null.
    /// </summary>
    public class AiGatewayBackgroundTask
    {
        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("last_started_at")]
        public string LastStartedAt { get; set; }

        [JsonPropertyName("last_success_at")]
        public string LastSuccessAt { get; set; }

        [JsonPropertyName("last_error")]
        public string LastError { get; set; }

        [JsonPropertyName("error_code")]
        public string ErrorCode { get; set; }

        [JsonPropertyName("next_run_at")]
        public string NextRunAt { get; set; }
    }

    /// <summary>
    /// The counters are nullable so that a missing counter reads as null rather than as a real
    /// count of 0.
    /// </summary>
    public class AiGatewayUsageIntegrity
    {
        [JsonPropertyName("deferred_events_total")]
        public long? DeferredEventsTotal { get; set; }

        [JsonPropertyName("queued_events")]
        public long? QueuedEvents { get; set; }

        [JsonPropertyName("dropped_events_total")]
        public long? DroppedEventsTotal { get; set; }

        [JsonPropertyName("last_drop_at")]
        public string LastDropAt { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }
    }

    public class AiGatewayLicenseVerification
    {
        [JsonPropertyName("status")]
        public string Status { get; set; }
    }

    /// <summary>
    /// If schema_version is absent, SchemaVersion stays null instead of becoming 0.
    /// </summary>
    public class AiGatewayCapabilitiesResponse
    {
        [JsonPropertyName("schema_version")]
        public int? SchemaVersion { get; set; }

        [JsonPropertyName("generated_at")]
        public string GeneratedAt { get; set; }

        [JsonPropertyName("capabilities")]
        public List<AiGatewayCapability> Capabilities { get; set; }
    }

    /// <summary>
    /// The three identifier properties are omitted from the output while null, so only the
    /// identifiers a caller sets are sent. Model has no such condition and is written as "model":
    /// null when unset.
    /// </summary>
    public class AiGatewayOnboardingVerifyRequest
    {
        [JsonPropertyName("channel_id")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string ChannelId { get; set; }

        [JsonPropertyName("subscription_account_id")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string SubscriptionAccountId { get; set; }

        [JsonPropertyName("token_id")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string TokenId { get; set; }

        [JsonPropertyName("model")]
        public string Model { get; set; }

        /// <summary>
        /// These defaults are sent when the caller does not override them: protocol "openai", with
        /// generation performed. On deserialization, a missing field keeps the default.
        /// </summary>
        [JsonPropertyName("protocol")]
        public string Protocol { get; set; } = "openai";

        [JsonPropertyName("perform_generation")]
        public bool PerformGeneration { get; set; } = true;
    }

    public class AiGatewayOnboardingVerifyResponse
    {
        [JsonPropertyName("request_id")]
        public string RequestId { get; set; }

        [JsonPropertyName("verification_mode")]
        public string VerificationMode { get; set; }

        [JsonPropertyName("stages")]
        public AiGatewayOnboardingStages Stages { get; set; }

        [JsonPropertyName("normalized_base_url")]
        public string NormalizedBaseUrl { get; set; }

        [JsonPropertyName("resolved_channel_id")]
        public string ResolvedChannelId { get; set; }

        [JsonPropertyName("resolved_model")]
        public string ResolvedModel { get; set; }

        [JsonPropertyName("error_code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// This list is null, not empty, when the response has no suggested_actions field.
        /// </summary>
        [JsonPropertyName("suggested_actions")]
        public List<string> SuggestedActions { get; set; }
    }

    /// <summary>
    /// Each stage is a separate object and stays null when the response leaves it out.
    /// </summary>
    public class AiGatewayOnboardingStages
    {
        [JsonPropertyName("reachable")]
        public AiGatewayOnboardingStage Reachable { get; set; }

        [JsonPropertyName("authenticated")]
        public AiGatewayOnboardingStage Authenticated { get; set; }

        [JsonPropertyName("models")]
        public AiGatewayOnboardingStage Models { get; set; }

        [JsonPropertyName("generation")]
        public AiGatewayOnboardingStage Generation { get; set; }
    }

    public class AiGatewayOnboardingStage
    {
        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("detail")]
        public string Detail { get; set; }

        /// <summary>
        /// Count and LatencyMs are nullable, so a stage that reports neither keeps them null rather
        /// than 0.
        /// </summary>
        [JsonPropertyName("count")]
        public int? Count { get; set; }

        [JsonPropertyName("latency_ms")]
        public long? LatencyMs { get; set; }
    }

    public class AiGatewayCapability
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("test_id")]
        public string TestId { get; set; }

        [JsonPropertyName("last_verified_at")]
        public string LastVerifiedAt { get; set; }

        /// <summary>
        /// Limitations is null when the field is absent.
        /// </summary>
        [JsonPropertyName("limitations")]
        public List<string> Limitations { get; set; }
    }

    /// <summary>
    /// Id and Name start as empty strings, so they are non-null when the JSON omits them. An
    /// explicit JSON null still sets them to null.
    /// </summary>
    public class OAuthProvider
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("supports_device_code")]
        public bool SupportsDeviceCode { get; set; }

        /// <summary>
        /// Available is nullable, unlike SupportsDeviceCode, so "not reported" stays distinct from
        /// false.
        /// </summary>
        [JsonPropertyName("available")]
        public bool? Available { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("unavailable_reason")]
        public string UnavailableReason { get; set; }
    }

    public class OAuthStartRequest
    {
        [JsonPropertyName("provider")]
        public string Provider { get; set; } = string.Empty;

        [JsonPropertyName("redirect_uri")]
        public string RedirectUri { get; set; } = string.Empty;
    }

    public class OAuthAuthorizationUrl
    {
        [JsonPropertyName("session_id")]
        public string SessionId { get; set; } = string.Empty;

        [JsonPropertyName("authorization_url")]
        public string AuthorizationUrl { get; set; } = string.Empty;

        [JsonPropertyName("expires_at")]
        public string ExpiresAt { get; set; } = string.Empty;
    }

    public class OAuthCallbackRequest
    {
        [JsonPropertyName("state")]
        public string State { get; set; } = string.Empty;

        [JsonPropertyName("code")]
        public string Code { get; set; } = string.Empty;
    }

    public class OAuthChannelResult
    {
        /// <summary>
        /// The nested channel object is deserialized as a whole and is null when absent.
        /// </summary>
        [JsonPropertyName("channel")]
        public AiChannel Channel { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonPropertyName("subscription_type")]
        public string SubscriptionType { get; set; }
    }

    public class SubscriptionFeatureSettings
    {
        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Defaults apply when the JSON omits a field: a missing status reads as "unavailable", and the
    /// strings stay non-null.
    /// </summary>
    public class SubscriptionProviderInfo
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = "";

        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("available")]
        public bool Available { get; set; }

        [JsonPropertyName("enabled")]
        public bool Enabled { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; } = "unavailable";

        [JsonPropertyName("risk_ack_version")]
        public string RiskAckVersion { get; set; } = "";

        [JsonPropertyName("capabilities")]
        public SubscriptionProviderCapabilities Capabilities { get; set; }

        /// <summary>
        /// Only "enabled" and "unavailable" map to their own translation keys. Any other value,
        /// including null or "pending", falls to the awaiting-consent key. JsonIgnore keeps this
        /// and the other derived properties out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public string StatusText =>
            Helpers.LanguageManager.GetTranslatedText(Status switch
            {
                "enabled" => "EventAiGatewaySubscriptionProviderStatusEnabled",
                "unavailable" => "EventAiGatewaySubscriptionProviderStatusUnavailable",
                _ => "EventAiGatewaySubscriptionProviderStatusAwaitingConsent"
            });

        /// <summary>
        /// The Id is remapped before the lookup. For example, "codex" is passed as "openai" and
        /// "copilot" as AiGatewayProviderType.MicrosoftCopilot, while any other Id passes through
        /// unchanged, alongside Name and a null third argument.
        /// </summary>
        [JsonIgnore]
        public string ProviderIconName => AiGatewayProvider.ResolveIconName(
            Id == "codex" ? "openai" :
            Id == "copilot" ? AiGatewayProviderType.MicrosoftCopilot : Id,
            Name,
            null);

        /// <summary>
        /// The translated pattern is formatted with Name as argument {0} under the current culture.
        /// string.Format throws FormatException if the pattern refers to an index above {0}.
        /// </summary>
        [JsonIgnore]
        public string ConnectButtonText =>
            string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Helpers.LanguageManager.GetTranslatedText("EventConnectWithProviderFormat"),
                Name);

        [JsonIgnore]
        public string SupportedIngressText
        {
            get
            {
                // The null-conditional keeps a provider without a capabilities object from
                // throwing.
                var ingress = Capabilities?.SupportedIngress;
                // A missing or empty ingress list yields "" so that nothing is shown. For example,
                // ["openai", "anthropic"] yields the translated label followed by ": openai,
                // anthropic".
                return ingress == null || ingress.Length == 0
                    ? ""
                    : Helpers.LanguageManager.GetTranslatedText("EventSupportedInterfaces") + ": " + string.Join(", ", ingress);
            }
        }

        /// <summary>
        /// This is true only when the flag is explicitly false. A null Capabilities or a null flag
        /// compares unequal to false, so no warning is shown when the value is unknown.
        /// </summary>
        [JsonIgnore]
        public bool ShowNoOutputLimitWarning =>
            Capabilities?.MaxOutputLengthControl == false;
    }

    public class SubscriptionProviderCapabilities
    {
        [JsonPropertyName("supported_ingress")]
        public string[] SupportedIngress { get; set; }

        /// <summary>
        /// This is a three-state flag: true, false, or null when the field is not reported.
        /// ShowNoOutputLimitWarning depends on that distinction.
        /// </summary>
        [JsonPropertyName("max_output_length_control")]
        public bool? MaxOutputLengthControl { get; set; }
    }
    #pragma warning restore CA1720, CA1708
}
