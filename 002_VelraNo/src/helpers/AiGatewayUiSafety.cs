/*
 * Turns strings reported by the AI gateway into what the admin pages show: translation keys,
 * translated text, icon names and hex colours. These include statuses, capability ids, error
 * codes, suggested actions and probe results. Most mappers are switch expressions that send null
 * or unrecognised input to a fallback key, but the onboarding and admin error-code paths can
 * return the raw code unchanged. The three channel-health methods all decide their case through
 * ChannelDerivedStatus. AdminErrorKey sends coded exceptions through AdminErrorCodeKey, which
 * checks OnboardingErrorCodeAliasKeys first and KnownAdminErrorCodes second. The only shared state
 * is the static tables and the user, subscription and settings singletons read by the login and
 * VIP gates.
 */
using System;
using System.Collections.Generic;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.Helpers;

// User-visible text keys, icons and colors for AI Gateway admin data.
// Unknown values fall back to a default entry instead of failing.
public static class AiGatewayUiSafety
{
    // channel row colours (AiChannelViewModel)
    public const string SemanticSuccessGreenHex = Common.ColorSuccess;
    /// <summary>
    /// These semantic colours only alias the shared Common palette. Because they are const, each
    /// caller gets the value baked in when it is compiled, so a change to Common needs callers
    /// rebuilt to take effect.
    /// </summary>
    public const string SemanticDangerRedHex = Common.ColorError;
    public const string SemanticWarningOrangeHex = Common.ColorWarning;
    public const string SemanticNeutralMuteHex = Common.ColorDisabled;
    /// <summary>
    /// These two colours are literal #RRGGBB values and are not tied to the Common palette, so
    /// palette changes do not reach them.
    /// </summary>
    public const string UpstreamFundActiveBlueHex = "#4C8DFF";
    public const string ActionRowTrackNeutralHex = "#3A3633";

    // a subscription account's safety state before the gateway reports one
    public const string SafetyNormal = Common.AiGatewaySubscriptionSafetyStateActive;

    /// <summary>
    /// Is true when either check fails: the user model reports no login, or the stored API token is
    /// null or empty. Both must be present for it to be false. It reads the singletons on every
    /// access, so it always reflects their current values.
    /// </summary>
    public static bool IsLoginRequired =>
        !UserDetailsModel.Instance.IsUserLogin ||
        string.IsNullOrEmpty(AppSettings.Instance.ApiToken);

    /// <summary>
    /// Reuses IsLoginRequired before checking VIP, so a VIP flag with a missing token still gives
    /// false.
    /// </summary>
    public static bool IsVipGateAllowed =>
        !IsLoginRequired && SubscriptionModel.Instance.IsUserVIP;

    /// <summary>A gateway-supplied text as the page shows it: one line, no control characters.</summary>
    public static string SafeUiMessage(string? text)
        => new string((text ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();

    /// <summary>
    /// Each of the four event-type constants gets its own key. Null or any other value yields the
    /// unknown key, so callers never receive null.
    /// </summary>
    public static string EventTypeKey(string? eventType) => eventType switch
    {
        Common.AiGatewayDiagnosticEventTypeSuccess => "ai-gateway-event-type-success",
        Common.AiGatewayDiagnosticEventTypeWarning => "ai-gateway-event-type-warning",
        Common.AiGatewayDiagnosticEventTypeInfo => "ai-gateway-event-type-info",
        Common.AiGatewayDiagnosticEventTypeError => "ai-gateway-event-type-error",
        _ => "ai-gateway-event-type-unknown"
    };

    /// <summary>
    /// This one switch covers the success-rate statuses plus the capability "supported" constant.
    /// Anything else, including null, falls back to the shared Common.LanguageUnknown key rather
    /// than a monitor-specific one.
    /// </summary>
    public static string StatusKey(string? status) => status switch
    {
        Common.AiGatewaySuccessRateStatusOk => "ai-gateway-monitor-status-ok",
        Common.AiGatewaySuccessRateStatusWarning => "ai-gateway-monitor-status-warning",
        Common.AiGatewaySuccessRateStatusCritical => "ai-gateway-monitor-status-critical",
        Common.AiGatewaySuccessRateStatusNoTraffic => "ai-gateway-monitor-status-no-traffic",
        Common.AiGatewayCapabilityStatusSupported => "ai-gateway-monitor-status-supported",
        _ => Common.LanguageUnknown
    };

    /// <summary>
    /// Unlike StatusKey, this maps the full capability status set. An unknown status still gets the
    /// shared Common.LanguageUnknown key.
    /// </summary>
    public static string CapabilityStatusKey(string? status) => status switch
    {
        Common.AiGatewayCapabilityStatusSupported => "ai-gateway-provider-capability-status-supported",
        Common.AiGatewayCapabilityStatusWorkaround => "ai-gateway-provider-capability-status-workaround",
        Common.AiGatewayCapabilityStatusUnsupported => "ai-gateway-provider-capability-status-unsupported",
        Common.AiGatewayCapabilityStatusObserveOnly => "ai-gateway-provider-capability-status-observe",
        _ => Common.LanguageUnknown
    };

    /// <summary>
    /// String switches compare exactly and case-sensitively, so an id with different casing gets
    /// the unknown key. The Opus rewrite id maps to a key whose name does not follow the id.
    /// </summary>
    public static string CapabilityNameKey(string? id) => id switch
    {
        Common.AiGatewayCapabilityNonStreamingChat => "ai-gateway-provider-capability-non-streaming-chat",
        Common.AiGatewayCapabilityStreamingChat => "ai-gateway-provider-capability-streaming-chat",
        Common.AiGatewayCapabilityAnthropicMessages => "ai-gateway-provider-capability-anthropic-messages",
        Common.AiGatewayCapabilityOpenAIResponses => "ai-gateway-provider-capability-openai-responses",
        Common.AiGatewayCapabilityTokenUsage => "ai-gateway-provider-capability-token-usage",
        Common.AiGatewayCapabilityClientGlmV1 => "ai-gateway-provider-capability-client-glm-v1",
        Common.AiGatewayCapabilityClientOpenAIChat => "ai-gateway-provider-capability-client-openai-chat",
        Common.AiGatewayCapabilityClientOpenAIChatOpusRewrite => "ai-gateway-provider-capability-opus-chat-openai-or-google",
        Common.AiGatewayCapabilityClientAnthropicMessages => "ai-gateway-provider-capability-client-anthropic-messages",
        Common.AiGatewayCapabilityClientOpenAIResponses => "ai-gateway-provider-capability-client-openai-responses",
        Common.AiGatewayCapabilityClientOpenAILogPath => "ai-gateway-provider-capability-client-openai-log-path",
        Common.AiGatewayCapabilityClientAnthropicCompatibility => "ai-gateway-provider-capability-client-anthropic-compatibility",
        Common.AiGatewayCapabilityUpstreamToolLoopOnly => "ai-gateway-provider-capability-upstream-tool-loop-only",
        Common.AiGatewayCapabilityUpstreamOpenAIResponsesExperimental => "ai-gateway-provider-capability-upstream-openai-responses-experimental",
        Common.AiGatewayCapabilityUpstreamOpenAIChat => "ai-gateway-provider-capability-upstream-openai-chat",
        Common.AiGatewayCapabilityUpstreamAnthropicMessages => "ai-gateway-provider-capability-upstream-anthropic-messages",
        Common.AiGatewayCapabilityUpstreamGlmV1 => "ai-gateway-provider-capability-upstream-glm-v1",
        Common.AiGatewayCapabilityUpstreamStreaming => "ai-gateway-provider-capability-upstream-streaming",
        _ => "ai-gateway-provider-capability-unknown"
    };

    // Official-name rows carry a fixed cross-locale identifier; show the upstream brand name
    // as-is instead of piping an identifier through the translation catalog.
    public static string? CapabilityBrandName(string? id) => id switch
    {
        "client_anthropic" => Common.ModelAilaAnthropic,
        "client_openai_chat" => Common.ModelAilaOpenAI,
        "client_openai_responses" => "OpenAI Responses",
        "client_google" => "Google",
        "client_xai" => "xAI",
        _ => null
    };

    /// <summary>
    /// A brand name always wins, and the catalog is consulted only when CapabilityBrandName returns
    /// null. Example: "client_xai" shows "xAI" untranslated, while an unrecognised id shows the
    /// translated text of the capability-unknown key.
    /// </summary>
    public static string CapabilityDisplayName(string? id) =>
        CapabilityBrandName(id) ?? LanguageManager.GetTranslatedText(CapabilityNameKey(id));

    /// <summary>
    /// Unlike CapabilityNameKey, several ids share a limitation key. The Opus rewrite id reuses the
    /// client OpenAI chat key and Anthropic compatibility reuses the client Anthropic messages key.
    /// Four brand ids share one brand key, while "client_xai" has its own.
    /// </summary>
    public static string CapabilityLimitationKey(string? id) => id switch
    {
        Common.AiGatewayCapabilityNonStreamingChat => "ai-gateway-provider-capability-non-streaming-chat-limitation",
        Common.AiGatewayCapabilityStreamingChat => "ai-gateway-provider-capability-streaming-chat-limitation",
        Common.AiGatewayCapabilityAnthropicMessages => "ai-gateway-provider-capability-anthropic-messages-limitation",
        Common.AiGatewayCapabilityOpenAIResponses => "ai-gateway-provider-capability-openai-responses-limitation",
        Common.AiGatewayCapabilityTokenUsage => "ai-gateway-provider-capability-token-usage-limitation",
        Common.AiGatewayCapabilityClientGlmV1 => "ai-gateway-provider-capability-client-glm-v1-limitation",
        Common.AiGatewayCapabilityClientOpenAIChat or
            Common.AiGatewayCapabilityClientOpenAIChatOpusRewrite => "ai-gateway-provider-capability-client-openai-chat-limitation",
        Common.AiGatewayCapabilityClientAnthropicMessages or
            Common.AiGatewayCapabilityClientAnthropicCompatibility => "ai-gateway-provider-capability-client-anthropic-messages-limitation",
        Common.AiGatewayCapabilityClientOpenAIResponses => "ai-gateway-provider-capability-client-openai-responses-limitation",
        Common.AiGatewayCapabilityClientOpenAILogPath => "ai-gateway-provider-capability-client-openai-log-path-limitation",
        Common.AiGatewayCapabilityUpstreamToolLoopOnly => "ai-gateway-provider-capability-upstream-tool-loop-only-limitation",
        Common.AiGatewayCapabilityUpstreamOpenAIResponsesExperimental => "ai-gateway-provider-capability-upstream-openai-responses-experimental-limitation",
        Common.AiGatewayCapabilityUpstreamOpenAIChat => "ai-gateway-provider-capability-upstream-openai-chat-limitation",
        Common.AiGatewayCapabilityUpstreamAnthropicMessages => "ai-gateway-provider-capability-upstream-anthropic-messages-limitation",
        Common.AiGatewayCapabilityUpstreamGlmV1 => "ai-gateway-provider-capability-upstream-glm-v1-limitation",
        Common.AiGatewayCapabilityUpstreamStreaming => "ai-gateway-provider-capability-upstream-streaming-limitation",
        "client_anthropic" or "client_openai_chat" or "client_openai_responses" or "client_google" => "ai-gateway-provider-capability-brand-limitation",
        "client_xai" => "ai-gateway-provider-capability-xai-limitation",
        _ => "ai-gateway-provider-capability-limitation-unknown"
    };

    /// <summary>
    /// Null or empty returns null, meaning there is no error to show. The one recognised code gets
    /// its own key, and every other non-empty code gets the generic default key rather than the raw
    /// code.
    /// </summary>
    public static string BackgroundTaskErrorKey(string? errorCode) => errorCode switch
    {
        null or "" => null,
        Common.AiGatewayErrorCodeBackgroundTaskCannotDelete => "ai-gateway-background-task-error-cannot-delete",
        _ => "ai-gateway-background-task-error-default"
    };

    /// <summary>
    /// Unmatched codes come back unchanged, and null comes back as empty, so the result may be a
    /// raw code instead of a key. The same six code-to-key pairs also live in
    /// OnboardingErrorCodeAliasKeys, so editing one mapping without the other makes the two lookup
    /// paths disagree.
    /// </summary>
    public static string OnboardingErrorCodeKey(string? errorCode) => errorCode switch
    {
        Common.AiGatewayOnboardingErrorCodeHighRiskConfirmationRequired => "ai-gateway-onboarding-error-high-risk-confirmation-required",
        Common.AiGatewayOnboardingErrorCodeAliasConfirmationRequired => "ai-gateway-onboarding-error-alias-confirmation-required",
        Common.AiGatewayOnboardingErrorCodePreflightConfirmationRequired => "ai-gateway-onboarding-error-preflight-confirmation-required",
        Common.AiGatewayOnboardingErrorCodePreflightFailed => "ai-gateway-onboarding-error-preflight-failed",
        Common.AiGatewayOnboardingErrorCodeEditUnsupported => "ai-gateway-onboarding-error-edit-unsupported",
        Common.AiGatewayErrorCodeResponsesCapabilityUnavailable => "ai-gateway-onboarding-error-responses-capability-unavailable",
        _ => errorCode ?? string.Empty
    };

    /// <summary>
    /// Returns translated text only for the six codes handled below. Any other code comes back
    /// untranslated as whatever OnboardingErrorCodeKey returned.
    /// </summary>
    public static string OnboardingErrorCodeText(string? errorCode, string? model)
    {
        string key = OnboardingErrorCodeKey(errorCode);
        // This pattern list mirrors the six explicit arms of OnboardingErrorCodeKey. A code added
        // to that switch but not here would return its key untranslated.
        if (errorCode is
            Common.AiGatewayOnboardingErrorCodeHighRiskConfirmationRequired or
            Common.AiGatewayOnboardingErrorCodeAliasConfirmationRequired or
            Common.AiGatewayOnboardingErrorCodePreflightConfirmationRequired or
            Common.AiGatewayOnboardingErrorCodePreflightFailed or
            Common.AiGatewayOnboardingErrorCodeEditUnsupported or
            Common.AiGatewayErrorCodeResponsesCapabilityUnavailable)
        {
            string text = LanguageManager.GetTranslatedText(key);
            // Only the high-risk confirmation text is treated as a format string. The other five
            // texts are returned as translated.
            if (errorCode != Common.AiGatewayOnboardingErrorCodeHighRiskConfirmationRequired)
                return text;
            // With no model, the English " Model: {0}" and Chinese " 模型：{0}" fragments are removed
            // literally, and a translation worded differently would keep its placeholder. With
            // model "m1", string.Format fills {0}, giving for example "... Model: m1".
            return string.IsNullOrWhiteSpace(model)
                ? text.Replace(" Model: {0}", string.Empty).Replace(" 模型：{0}", string.Empty)
                : string.Format(text, model);
        }
        // Reached only for codes outside the six, so this is the raw code, or empty for null.
        return key;
    }

    /// <summary>
    /// Daily, weekly and monthly reuse short general keys. Total uses a gateway-specific key, and
    /// anything else gets Common.LanguageUnknown.
    /// </summary>
    public static string BudgetPeriodKey(string? period) => period switch
    {
        Common.AiGatewayBudgetPeriodDaily => "daily",
        Common.AiGatewayBudgetPeriodWeekly => "weekly",
        Common.AiGatewayBudgetPeriodMonthly => "monthly",
        Common.AiGatewayBudgetPeriodTotal => "ai-gateway-budget-period-total",
        _ => Common.LanguageUnknown
    };

    /// <summary>
    /// Any request type not listed, including null, gets the request-type unknown key.
    /// </summary>
    public static string RequestTypeKey(string? requestType) => requestType switch
    {
        Common.AiGatewayDiagnosticEventRequestTypeChat => "ai-gateway-diagnostic-events-request-type-chat",
        Common.AiGatewayDiagnosticEventRequestTypeChatStream => "ai-gateway-diagnostic-events-request-type-chat-stream",
        Common.AiGatewayDiagnosticEventRequestTypeAnthropicMessages => "ai-gateway-diagnostic-events-request-type-anthropic-messages",
        Common.AiGatewayDiagnosticEventRequestTypeAnthropicMessagesStream => "ai-gateway-diagnostic-events-request-type-anthropic-messages-stream",
        Common.AiGatewayDiagnosticEventRequestTypeClientGlmV1 => "ai-gateway-diagnostic-events-request-type-client-glm-v1",
        Common.AiGatewayDiagnosticEventRequestTypeClientOAuth => "ai-gateway-diagnostic-events-request-type-client-oauth",
        _ => "ai-gateway-diagnostic-events-request-type-unknown"
    };

    /// <summary>
    /// A derived status from the gateway is passed through when it is one of the four recognised
    /// values. Otherwise the status is worked out locally from the enabled flag and then the health
    /// string. Example: derived null, enabled, health "degraded" gives degraded; the same input
    /// with health null gives unhealthy.
    /// </summary>
    public static string ChannelDerivedStatus(string? derivedStatus, bool enabled, string healthStatus)
    {
        if (derivedStatus is Common.AiGatewayChannelDerivedStatusHealthy or Common.AiGatewayChannelDerivedStatusDegraded
            or Common.AiGatewayChannelDerivedStatusUnhealthy or Common.AiGatewayChannelDerivedStatusDisabled)
            return derivedStatus;
        // Checked before health, so a disabled channel is reported as disabled even when its
        // health string says healthy or degraded.
        if (!enabled)
            return Common.AiGatewayChannelDerivedStatusDisabled;
        // Only exact healthy and degraded values pass through. The warning arm and the discard arm
        // both produce unhealthy.
        return healthStatus switch
        {
            Common.AiGatewayChannelDerivedStatusHealthy => Common.AiGatewayChannelDerivedStatusHealthy,
            Common.AiGatewayChannelDerivedStatusDegraded => Common.AiGatewayChannelDerivedStatusDegraded,
            Common.AiGatewaySuccessRateStatusWarning => Common.AiGatewayChannelDerivedStatusUnhealthy,
            _ => Common.AiGatewayChannelDerivedStatusUnhealthy
        };
    }

    /// <summary>
    /// ChannelDerivedStatus returns only the four channel statuses, so the discard arm is not
    /// reached through this path. Unhealthy and disabled share the disabled fill colour.
    /// </summary>
    public static string ChannelHealthColorHex(string? derivedStatus, bool enabled, string healthStatus) =>
        ChannelDerivedStatus(derivedStatus, enabled, healthStatus) switch
        {
            Common.AiGatewayChannelDerivedStatusHealthy => Common.ColorSuccess,
            Common.AiGatewayChannelDerivedStatusDegraded => Common.ColorWarning,
            Common.AiGatewayChannelDerivedStatusUnhealthy => Common.ColorDisabled,
            Common.AiGatewayChannelDerivedStatusDisabled => Common.ColorDisabled,
            _ => Common.ColorDisabled
        };

    /// <summary>
    /// Same case split as ChannelHealthColorHex but with the Dark variants, so unhealthy and
    /// disabled text look alike.
    /// </summary>
    public static string ChannelHealthTextColorHex(string? derivedStatus, bool enabled, string healthStatus) =>
        ChannelDerivedStatus(derivedStatus, enabled, healthStatus) switch
        {
            Common.AiGatewayChannelDerivedStatusHealthy => Common.ColorSuccessDark,
            Common.AiGatewayChannelDerivedStatusDegraded => Common.ColorWarningDark,
            Common.AiGatewayChannelDerivedStatusUnhealthy => Common.ColorDisabledDark,
            Common.AiGatewayChannelDerivedStatusDisabled => Common.ColorDisabledDark,
            _ => Common.ColorDisabledDark
        };

    /// <summary>
    /// The translation is looked up on every call. Unhealthy has no arm of its own and is reached
    /// through the discard.
    /// </summary>
    public static string ChannelHealthText(string? derivedStatus, bool enabled, string healthStatus) =>
        ChannelDerivedStatus(derivedStatus, enabled, healthStatus) switch
        {
            Common.AiGatewayChannelDerivedStatusHealthy => LanguageManager.GetTranslatedText("ai-gateway-channels-status-healthy"),
            Common.AiGatewayChannelDerivedStatusDegraded => LanguageManager.GetTranslatedText("ai-gateway-channels-status-degraded"),
            Common.AiGatewayChannelDerivedStatusDisabled => LanguageManager.GetTranslatedText("ai-gateway-channels-status-disabled"),
            _ => LanguageManager.GetTranslatedText("ai-gateway-channels-status-unhealthy")
        };

    /// <summary>
    /// Pending, success, failed, cancelled and superseded each get a key. Null or any other status
    /// yields the unknown key.
    /// </summary>
    public static string DiagnosticRequestStatusKey(string? status) => status switch
    {
        Common.AiGatewayDiagnosticActionStatusPending => "ai-gateway-diagnostic-events-request-status-pending",
        Common.AiGatewayDiagnosticActionStatusSuccess => "ai-gateway-diagnostic-events-request-status-success",
        Common.AiGatewayDiagnosticActionStatusFailed => "ai-gateway-diagnostic-events-request-status-failed",
        Common.AiGatewayDiagnosticActionStatusCancelled => "ai-gateway-diagnostic-events-request-status-cancelled",
        Common.AiGatewayDiagnosticActionStatusSuperseded => "ai-gateway-diagnostic-events-request-status-superseded",
        _ => "ai-gateway-diagnostic-events-request-status-unknown"
    };

    /// <summary>
    /// Accepts both the attempt-outcome success constant and the action-status success constant,
    /// which lead to different keys ("success" and "succeeded"). Failed, cancelled and superseded
    /// reuse the action-status constants. Pending has no arm here and gets the unknown key.
    /// </summary>
    public static string DiagnosticAttemptOutcomeKey(string? outcome) => outcome switch
    {
        Common.AiGatewayDiagnosticAttemptOutcomeSuccess => "ai-gateway-diagnostic-events-attempt-outcome-success",
        Common.AiGatewayDiagnosticActionStatusSuccess => "ai-gateway-diagnostic-events-attempt-outcome-succeeded",
        Common.AiGatewayDiagnosticActionStatusFailed => "ai-gateway-diagnostic-events-attempt-outcome-failed",
        Common.AiGatewayDiagnosticActionStatusCancelled => "ai-gateway-diagnostic-events-attempt-outcome-cancelled",
        Common.AiGatewayDiagnosticActionStatusSuperseded => "ai-gateway-diagnostic-events-attempt-outcome-superseded",
        _ => "ai-gateway-diagnostic-events-attempt-outcome-unknown"
    };

    /// <summary>
    /// Thirteen categories map one-to-one. Any other value, including null, yields the
    /// error-unknown key.
    /// </summary>
    public static string DiagnosticErrorCategoryKey(string? category) => category switch
    {
        Common.AiGatewayDiagnosticErrorCategoryProviderBusinessResponse => "ai-gateway-diagnostic-events-error-provider-business",
        Common.AiGatewayDiagnosticErrorCategoryClient => "ai-gateway-diagnostic-events-error-client",
        Common.AiGatewayDiagnosticErrorCategoryBudget => "ai-gateway-diagnostic-events-error-budget",
        Common.AiGatewayDiagnosticErrorCategoryContentSafety => "ai-gateway-diagnostic-events-error-content-safety",
        Common.AiGatewayDiagnosticErrorCategoryPrompt => "ai-gateway-diagnostic-events-error-prompt",
        Common.AiGatewayDiagnosticErrorCategoryAuth => "ai-gateway-diagnostic-events-error-auth",
        Common.AiGatewayDiagnosticErrorCategoryRateLimit => "ai-gateway-diagnostic-events-error-rate-limit",
        Common.AiGatewayDiagnosticErrorCategoryTimeout => "ai-gateway-diagnostic-events-error-timeout",
        Common.AiGatewayDiagnosticErrorCategoryNetwork => "ai-gateway-diagnostic-events-error-network",
        Common.AiGatewayDiagnosticErrorCategoryConflict => "ai-gateway-diagnostic-events-error-conflict",
        Common.AiGatewayDiagnosticErrorCategoryRedaction => "ai-gateway-diagnostic-events-error-redaction",
        Common.AiGatewayDiagnosticErrorCategoryUpstream => "ai-gateway-diagnostic-events-error-upstream",
        Common.AiGatewayDiagnosticErrorCategoryInternal => "ai-gateway-diagnostic-events-error-internal",
        _ => "ai-gateway-diagnostic-events-error-unknown"
    };

    /// <summary>
    /// An unrecognised or null action maps to the "none" key rather than an unknown key, so it
    /// shows as "no suggested action".
    /// </summary>
    public static string DiagnosticSuggestedActionKey(string? action) => action switch
    {
        Common.AiGatewayDiagnosticSuggestedActionProviderDetails => "ai-gateway-diagnostic-events-action-provider-details",
        Common.AiGatewayDiagnosticSuggestedActionTestRoute => "ai-gateway-diagnostic-events-action-test-route",
        Common.AiGatewayDiagnosticSuggestedActionRetryDifferentModel => "ai-gateway-diagnostic-events-action-retry-different-model",
        Common.AiGatewayDiagnosticSuggestedActionSwitchClientFormat => "ai-gateway-diagnostic-events-action-switch-client-format",
        Common.AiGatewayDiagnosticSuggestedActionCheckBudget => "ai-gateway-diagnostic-events-action-check-budget",
        Common.AiGatewayDiagnosticSuggestedActionInspectPromptFeature => "ai-gateway-diagnostic-events-action-inspect-prompt-feature",
        Common.AiGatewayDiagnosticSuggestedActionOpenRequestLog => "ai-gateway-diagnostic-events-action-open-request-log",
        _ => "ai-gateway-diagnostic-events-action-none"
    };

    /// <summary>
    /// The known set minus RetryDifferentModel: that action is labelled and counted as known, but
    /// returns false here.
    /// </summary>
    public static bool IsNavigableDiagnosticAction(string? action) => action is
        Common.AiGatewayDiagnosticSuggestedActionProviderDetails or
        Common.AiGatewayDiagnosticSuggestedActionTestRoute or
        Common.AiGatewayDiagnosticSuggestedActionSwitchClientFormat or
        Common.AiGatewayDiagnosticSuggestedActionCheckBudget or
        Common.AiGatewayDiagnosticSuggestedActionInspectPromptFeature or
        Common.AiGatewayDiagnosticSuggestedActionOpenRequestLog;

    /// <summary>
    /// Matches exactly the seven actions that have their own arm in DiagnosticSuggestedActionKey.
    /// Adding an action there without adding it here makes it count as unknown.
    /// </summary>
    public static bool IsKnownDiagnosticAction(string? action) => action is
        Common.AiGatewayDiagnosticSuggestedActionProviderDetails or
        Common.AiGatewayDiagnosticSuggestedActionTestRoute or
        Common.AiGatewayDiagnosticSuggestedActionRetryDifferentModel or
        Common.AiGatewayDiagnosticSuggestedActionSwitchClientFormat or
        Common.AiGatewayDiagnosticSuggestedActionCheckBudget or
        Common.AiGatewayDiagnosticSuggestedActionInspectPromptFeature or
        Common.AiGatewayDiagnosticSuggestedActionOpenRequestLog;

    /// <summary>
    /// The channel type ids that IsOAuthEligibleChannelType rejects. It is matched ordinally, so
    /// entries must use the exact casing of the ids being tested.
    /// </summary>
    public static readonly string[] OAuthExcludedChannelTypes =
    [
        Common.AiChannelTypeIdClaudeOAuth,
        Common.AiChannelTypeIdCodexOAuth
    ];

    /// <summary>
    /// Null or empty is not eligible. Any other value is eligible unless it equals an excluded id
    /// exactly, so a differently cased excluded id would count as eligible.
    /// </summary>
    public static bool IsOAuthEligibleChannelType(string? channelType) =>
        !string.IsNullOrEmpty(channelType) &&
        !Array.Exists(OAuthExcludedChannelTypes, value =>
            string.Equals(value, channelType, StringComparison.Ordinal));

    /// <summary>
    /// The disabled arm uses the channel derived-status constant, so a subscription state is read
    /// as disabled whenever it carries that same string.
    /// </summary>
    public static string SubscriptionSafetyStateKey(string? state) => state switch
    {
        Common.AiGatewaySubscriptionSafetyStateActive => "ai-gateway-subscription-safety-state-active",
        Common.AiGatewaySubscriptionSafetyStateCooldown => "ai-gateway-subscription-safety-state-cooldown",
        Common.AiGatewaySubscriptionSafetyStateRevoked => "ai-gateway-subscription-safety-state-revoked",
        Common.AiGatewayChannelDerivedStatusDisabled => "ai-gateway-subscription-safety-state-disabled",
        _ => "ai-gateway-subscription-safety-state-unknown"
    };

    /// <summary>
    /// Only the exact rate-limited reason gets its own key. Every other value, including null,
    /// shows the risk-control reason.
    /// </summary>
    public static string SubscriptionCooldownReasonKey(string? reasonCode) =>
        reasonCode == Common.AiGatewaySubscriptionRiskReasonRateLimited
            ? "ai-gateway-subscription-safety-reason-rate-limited"
            : "ai-gateway-subscription-safety-reason-risk-control";

    /// <summary>
    /// A revoked result maps to Common.OperationConfirmed. The observe-only capability status maps
    /// to unsupported and the failed action status maps to failed. The custom channel type id and
    /// every other value map to the same unknown key.
    /// </summary>
    public static string SubscriptionRemoteRevokeResultKey(string? result) => result switch
    {
        Common.AiGatewaySubscriptionRemoteRevokeResultRevoked => Common.OperationConfirmed,
        Common.AiGatewayCapabilityStatusObserveOnly => "ai-gateway-subscription-safety-inspect-result-unsupported",
        Common.AiGatewayDiagnosticActionStatusFailed => "ai-gateway-subscription-safety-inspect-result-failed",
        Common.AiChannelTypeIdCustom => "ai-gateway-subscription-safety-inspect-result-unknown",
        _ => "ai-gateway-subscription-safety-inspect-result-unknown"
    };

    /// <summary>
    /// All three flags must be true, and any single false disables connecting.
    /// </summary>
    public static bool IsSubscriptionConnectEnabled(bool featureEnabled, bool available, bool enabled) =>
        featureEnabled && available && enabled;

    /// <summary>
    /// Returns an empty string for blank or unparsable input rather than throwing, so callers can
    /// bind the result directly.
    /// </summary>
    public static string FormatSafetyDate(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;
        // A null provider makes TryParse use the current culture. AssumeUniversal treats a value
        // without an offset as UTC, and AdjustToUniversal normalises one with an offset to UTC
        // before the local conversion.
        if (DateTimeOffset.TryParse(
                value,
                null,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                out DateTimeOffset parsed))
            return parsed.LocalDateTime.ToString(Common.DateTimeFormatString, System.Globalization.CultureInfo.CurrentUICulture);
        // The parse failed, so nothing is shown rather than the raw value.
        return string.Empty;
    }

    /// <summary>
    /// Cooldown and revoked get different icons even though the colour methods below paint them the
    /// same. Disabled and unknown states get different icons but share colours.
    /// </summary>
    public static string SubscriptionSafetyStateIcon(string? state) => state switch
    {
        Common.AiGatewaySubscriptionSafetyStateActive => Icons.Check,
        Common.AiGatewaySubscriptionSafetyStateCooldown => Icons.Clock,
        Common.AiGatewaySubscriptionSafetyStateRevoked => Icons.TriangleAlert,
        Common.AiGatewayChannelDerivedStatusDisabled => Icons.Ban,
        _ => Icons.HelpCircle
    };

    /// <summary>
    /// Dark variant used for text and icons. Cooldown and revoked share the error colour, and
    /// disabled and unknown share the disabled colour.
    /// </summary>
    public static string SubscriptionSafetyStateColorHex(string? state) => state switch
    {
        Common.AiGatewaySubscriptionSafetyStateActive => Common.ColorSuccessDark,
        Common.AiGatewaySubscriptionSafetyStateCooldown => Common.ColorErrorDark,
        Common.AiGatewaySubscriptionSafetyStateRevoked => Common.ColorErrorDark,
        Common.AiGatewayChannelDerivedStatusDisabled => Common.ColorDisabledDark,
        _ => Common.ColorDisabledDark
    };

    /// <summary>
    /// Fill counterpart of SubscriptionSafetyStateColorHex, with the same grouping of states.
    /// </summary>
    public static string SubscriptionSafetyStateFillColorHex(string? state) => state switch
    {
        Common.AiGatewaySubscriptionSafetyStateActive => Common.ColorSuccess,
        Common.AiGatewaySubscriptionSafetyStateCooldown => Common.ColorError,
        Common.AiGatewaySubscriptionSafetyStateRevoked => Common.ColorError,
        Common.AiGatewayChannelDerivedStatusDisabled => Common.ColorDisabled,
        _ => Common.ColorDisabled
    };

    // Map channel probe results to a fact state: an explicit true or a non-empty value is Yes,
    // false or empty is No, and a missing value is Unknown.
    public static ProbeFactState ProbeProtocolEndpointsState(IReadOnlyDictionary<string, string>? endpoints) =>
        endpoints is null ? ProbeFactState.Unknown :
        endpoints.Count > 0 ? ProbeFactState.Yes : ProbeFactState.No;

    /// <summary>
    /// A null capabilities object or a null Anthropic section means nothing was probed, so the
    /// state is Unknown rather than No.
    /// </summary>
    public static ProbeFactState ProbeClaudeNamesState(AiChannelEndpointCapabilities? capabilities)
    {
        AiChannelAnthropicCapability? anthropic = capabilities?.Anthropic;
        if (anthropic is null) return ProbeFactState.Unknown;
        // AcceptsClaudeNames is a nullable bool, and the discard arm sends null to Unknown.
        return anthropic.AcceptsClaudeNames switch
        {
            true => ProbeFactState.Yes,
            false => ProbeFactState.No,
            _ => ProbeFactState.Unknown
        };
    }

    public static ProbeFactState ProbeTierAwareState(AiChannelEndpointCapabilities? capabilities)
    {
        // TierAware arrives as text, so it is trimmed and lower-cased before matching. " TRUE "
        // gives Yes, while any other word such as "yes" gives Unknown, not No.
        string? raw = capabilities?.Anthropic?.TierAware?.Trim().ToLowerInvariant();
        return raw switch
        {
            "true" => ProbeFactState.Yes,
            "false" => ProbeFactState.No,
            _ => ProbeFactState.Unknown
        };
    }

    /// <summary>
    /// Never returns No: a plan either has a determined kind (Yes) or it does not (Unknown).
    /// </summary>
    public static ProbeFactState ProbePlanDetectionState(AiChannelPlanDetection? plan)
    {
        if (plan is null) return ProbeFactState.Unknown;
        // A blank kind, or one equal to the custom channel type id after trimming and ignoring
        // case, counts as not determined.
        bool determined = !string.IsNullOrWhiteSpace(plan.Kind) &&
            !string.Equals(plan.Kind.Trim(), Common.AiChannelTypeIdCustom, StringComparison.OrdinalIgnoreCase);
        return determined ? ProbeFactState.Yes : ProbeFactState.Unknown;
    }

    /// <summary>
    /// Null means the models were not probed (Unknown), an empty list means none were found (No),
    /// and any entry gives Yes.
    /// </summary>
    public static ProbeFactState ProbeDiscoveredModelsState(IReadOnlyList<string>? models) =>
        models is null ? ProbeFactState.Unknown :
        models.Count > 0 ? ProbeFactState.Yes : ProbeFactState.No;

    /// <summary>
    /// Free, custom-free and paid plans map to probe keys. Anything else gets
    /// Common.LanguageUnknown.
    /// </summary>
    public static string ProbePlanKindKey(string? kind) => kind switch
    {
        Common.AiGatewayAccountPlanIdFree => "ai-gateway-probe-plan-free",
        Common.AiGatewayAccountPlanIdCustomFree => "ai-gateway-probe-plan-custom-free",
        Common.AiGatewayAccountPlanIdPaid => "ai-gateway-probe-plan-paid",
        _ => Common.LanguageUnknown
    };

    /// <summary>
    /// Builds a raw "probe: code" line, for example Probe "models" and Code "timeout" give "models:
    /// timeout". String concatenation turns a null Probe or Code into empty text.
    /// </summary>
    public static string ProbeErrorLine(AiChannelProbeError? error)
    {
        if (error is null)
            return string.Empty;
        return error.Probe + ": " + error.Code;
    }

    /// <summary>
    /// No uses a cross icon, and every other state uses the help icon.
    /// </summary>
    public static string ProbeFactIcon(ProbeFactState state) => state switch
    {
        ProbeFactState.Yes => Icons.Check,
        ProbeFactState.No => Icons.X,
        _ => Icons.HelpCircle
    };

    /// <summary>
    /// No is drawn in the warning colour rather than the error colour. Unknown uses the disabled
    /// colour.
    /// </summary>
    public static string ProbeFactColorHex(ProbeFactState state) => state switch
    {
        ProbeFactState.Yes => Common.ColorSuccessDark,
        ProbeFactState.No => Common.ColorWarningDark,
        _ => Common.ColorDisabledDark
    };

    /// <summary>
    /// Any exception that is not an AiGatewayAdminException gets the unknown key. Six kinds map
    /// straight to fixed keys, and the remaining kinds are resolved in the default branch.
    /// </summary>
    public static string AdminErrorKey(Exception exception)
    {
        if (exception is AiGatewayAdminException adminException)
        {
            switch (adminException.Kind)
            {
                case AiGatewayAdminErrorKind.VipRequired:
                    return "ai-gateway-admin-error-vip-required";
                case AiGatewayAdminErrorKind.ChannelLimitReached:
                    return "ai-gateway-admin-error-channel-limit-reached";
                case AiGatewayAdminErrorKind.KeyLimitReached:
                    return "ai-gateway-admin-error-key-limit-reached";
                case AiGatewayAdminErrorKind.FeatureRequiresUpgrade:
                    return "ai-gateway-admin-error-feature-requires-upgrade";
                case AiGatewayAdminErrorKind.NoToken:
                    return "ai-gateway-admin-error-no-token";
                case AiGatewayAdminErrorKind.Network:
                    return "ai-gateway-admin-error-network";
                default:
                    // A write-gate block prefers its block reason, rendered through
                    // AiGatewayGatePrompt.Text, and falls back to its error code.
                    if (adminException.Kind == AiGatewayAdminErrorKind.WriteGateBlocked)
                    {
                        // The property pattern matches only a non-null reason and binds it.
                        if (adminException.WriteBlockReason is { } reason)
                            return AiGatewayGatePrompt.Text(reason);
                        // Reached only when no block reason is set. If the code is also null,
                        // control falls to the break and the unknown key.
                        if (adminException.ErrorCode is { } gateCode)
                            return AdminErrorCodeKey(gateCode);
                    }
                    else if (adminException.ErrorCode is not null)
                    {
                        // For the remaining kinds an error code takes priority, so an Http error
                        // with a code goes through AdminErrorCodeKey rather than showing its
                        // message.
                        return AdminErrorCodeKey(adminException.ErrorCode);
                    }
                    else if (adminException.Kind == AiGatewayAdminErrorKind.Http && exception.Message is { } message)
                    {
                        // The exception message is returned as-is, so this result is display text
                        // rather than a translation key.
                        return message;
                    }
                    // No reason, code or usable message applies, so control leaves the switch and
                    // the unknown key is returned.
                    break;
            }
        }

        return "ai-gateway-admin-error-unknown";
    }

    /// <summary>
    /// Lookup runs in three tiers: onboarding aliases first, then known codes with a prefix added,
    /// then the raw code unchanged. Example: "ai_gateway_v2_key_not_found" becomes
    /// "ai-gateway-admin-error-code-ai_gateway_v2_key_not_found". Dictionary.TryGetValue throws
    /// ArgumentNullException on a null code.
    /// </summary>
    public static string AdminErrorCodeKey(string code) =>
        OnboardingErrorCodeAliasKeys.TryGetValue(code, out string? onboardingKey)
            ? onboardingKey
            : KnownAdminErrorCodes.Contains(code)
                ? "ai-gateway-admin-error-code-" + code
                : code;

    /// <summary>
    /// Ordinal comparison, so codes must match exactly. The index initializer sets entries one by
    /// one, so a repeated key would overwrite the earlier value instead of throwing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> OnboardingErrorCodeAliasKeys = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [Common.AiGatewayOnboardingErrorCodeHighRiskConfirmationRequired] = "ai-gateway-onboarding-error-high-risk-confirmation-required",
        [Common.AiGatewayOnboardingErrorCodeAliasConfirmationRequired] = "ai-gateway-onboarding-error-alias-confirmation-required",
        [Common.AiGatewayOnboardingErrorCodePreflightConfirmationRequired] = "ai-gateway-onboarding-error-preflight-confirmation-required",
        [Common.AiGatewayOnboardingErrorCodePreflightFailed] = "ai-gateway-onboarding-error-preflight-failed",
        [Common.AiGatewayOnboardingErrorCodeEditUnsupported] = "ai-gateway-onboarding-error-edit-unsupported",
        [Common.AiGatewayErrorCodeResponsesCapabilityUnavailable] = "ai-gateway-onboarding-error-responses-capability-unavailable"
    };

    /// <summary>
    /// Ordinal, case-sensitive set of codes that get the prefixed admin key. It also holds some
    /// status and reason constants, so those strings map to prefixed keys too. The initializer
    /// calls Add, which ignores a repeated value, so a Common constant equal to one of the literals
    /// does no harm.
    /// </summary>
    public static readonly HashSet<string> KnownAdminErrorCodes = new(StringComparer.Ordinal)
    {
        "ai_gateway_api_key_invalid",
        "ai_gateway_api_key_not_found",
        "ai_gateway_api_key_conflict",
        "ai_gateway_api_key_ambiguous",
        "ai_gateway_api_key_limit_exceeded",
        "ai_gateway_request_failed",
        "ai_gateway_channel_invalid",
        "ai_gateway_channel_not_found",
        "ai_gateway_channel_conflict",
        "ai_gateway_channel_monthly_budget_exceeded",
        "ai_gateway_v2_channel_invalid",
        "ai_gateway_v2_channel_model_invalid",
        "ai_gateway_v2_channel_model_conflict",
        "ai_gateway_v2_channel_not_found",
        "ai_gateway_v2_channel_conflict",
        "ai_gateway_v2_channel_key_invalid",
        "ai_gateway_v2_channel_key_not_found",
        "ai_gateway_v2_capability_probe_invalid",
        "ai_gateway_channel_probe_invalid",
        "ai_gateway_channel_probe_not_found",
        "ai_gateway_channel_probe_key_invalid",
        "ai_gateway_channel_probe_failed",
        "ai_gateway_v2_oauth_command_invalid",
        "ai_gateway_v2_oauth_session_expired",
        "ai_gateway_v2_oauth_session_not_found",
        "ai_gateway_v2_oauth_session_not_ready",
        "ai_gateway_v2_oauth_key_not_found",
        "ai_gateway_v2_oauth_operation_failed",
        "ai_gateway_v2_invalid_json",
        "ai_gateway_v2_route_group_invalid",
        "ai_gateway_v2_route_group_missing",
        "ai_gateway_v2_route_group_conflict",
        "ai_gateway_v2_budget_invalid",
        "ai_gateway_v2_budget_not_found",
        "ai_gateway_v2_budget_conflict",
        "ai_gateway_v2_quota_invalid",
        "ai_gateway_v2_quota_not_found",
        "ai_gateway_v2_quota_conflict",
        "ai_gateway_v2_invalid_status",
        "ai_gateway_v2_store_unavailable",
        "ai_gateway_v2_database_locked",
        "ai_gateway_v2_database_error",
        "ai_gateway_v2_key_management_unavailable",
        "ai_gateway_v2_key_invalid",
        "ai_gateway_v2_key_not_found",
        "ai_gateway_v2_key_conflict",
        "ai_gateway_v2_key_limit_exceeded",
        "ai_gateway_v2_monthly_budget_exceeded",
        "ai_gateway_v2_channel_request_failed",
        "ai_gateway_v2_responses_unsupported_conversion",
        "ai_gateway_v2_responses_state_invalid",
        "ai_gateway_v2_responses_state_not_found",
        "ai_gateway_v2_responses_capability_unavailable",
        "ai_gateway_v2_moderation_content_rejected",
        "ai_gateway_v2_moderation_unavailable",
        "ai_gateway_v2_protocol_invalid_json",
        "ai_gateway_v2_protocol_invalid_request",
        "ai_gateway_v2_protocol_model_required",
        "ai_gateway_v2_protocol_model_invalid",
        "ai_gateway_v2_protocol_model_not_found",
        "ai_gateway_v2_protocol_stream_unavailable",
        "ai_gateway_v2_protocol_unsupported_feature",
        "ai_gateway_v2_protocol_upstream_unavailable",
        "ai_gateway_v2_protocol_upstream_rate_limited",
        "ai_gateway_v2_protocol_upstream_timeout",
        "ai_gateway_v2_protocol_upstream_protocol_error",
        "ai_gateway_v2_protocol_upstream_response_invalid",
        "ai_gateway_v2_protocol_model_fallback_exhausted",
        "ai_gateway_v2_protocol_translation_failed",
        "ai_gateway_v2_protocol_internal_error",
        "ai_gateway_v2_channel_not_capable",
        "ai_gateway_v2_provider_capability_not_supported",
        "ai_gateway_v2_provider_capability_workaround_default_disabled",
        "ai_gateway_v2_provider_capability_observe_only",
        "ai_gateway_v2_provider_capability_run_live_verification",
        "ai_gateway_v2_provider_capability_not_user_editable",
        "ai_gateway_v2_provider_capability_not_verified",
        "ai_gateway_v2_provider_capability_stale",
        "ai_gateway_v2_protocol_request_failed",
        "ai_gateway_v2_protocol_upstream_403_cloudflare_block",
        "ai_gateway_v2_protocol_upstream_403_geo_block",
        Common.AiGatewayDiagnosticErrorCodeRedactionFailed,
        Common.AiGatewayDiagnosticErrorCodeBudgetExceeded,
        Common.AiGatewayDiagnosticErrorCodeFeatureRejected,
        Common.AiGatewayDiagnosticErrorCodeContentSafetyRejected,
        Common.AiGatewayDiagnosticErrorCodeModerationUnavailable,
        Common.AiGatewayDiagnosticErrorCodeAuthenticationFailed,
        Common.AiGatewayDiagnosticErrorCodeAuthenticationInvalidKey,
        Common.AiGatewayDiagnosticErrorCodeAuthenticationDisabled,
        Common.AiGatewayDiagnosticErrorCodeBackendAuthenticationFailed,
        Common.AiGatewayDiagnosticErrorCodeUpstreamAuthenticationFailed,
        Common.AiGatewayDiagnosticErrorCodePermissionDenied,
        Common.AiGatewayDiagnosticErrorCodeRateLimited,
        Common.AiGatewayDiagnosticErrorCodeUpstreamTimeout,
        Common.AiGatewayDiagnosticErrorCodeNetworkError,
        Common.AiGatewayDiagnosticErrorCodeRequestCancelled,
        Common.AiGatewayDiagnosticErrorCodeRequestInProgress,
        Common.AiGatewayDiagnosticErrorCodeRequestConflict,
        Common.AiGatewayDiagnosticErrorCodeClientCertificateRequired,
        Common.AiGatewayDiagnosticErrorCodeInvalidRequest,
        Common.AiGatewayDiagnosticErrorCodePayloadTooLarge,
        Common.AiGatewayDiagnosticErrorCodeAnthropicCreditBalanceTooLow,
        Common.AiGatewayDiagnosticErrorCodeResponsesStateInvalid,
        Common.AiGatewayDiagnosticErrorCodeResponsesStateNotFound,
        Common.AiGatewayDiagnosticErrorCodeResponsesCapabilityUnavailable,
        Common.AiGatewayDiagnosticErrorCodeUnsupportedConversion,
        Common.AiGatewayDiagnosticErrorCodeUpstreamRejected,
        Common.AiGatewayDiagnosticErrorCodeUpstreamMalformedResponse,
        Common.AiGatewayDiagnosticErrorCodeUpstreamTranslationFailed,
        Common.AiGatewayDiagnosticErrorCodeModelFallbackExhausted,
        Common.AiGatewayDiagnosticErrorCodeUpstreamModelNotSet,
        Common.AiGatewayDiagnosticErrorCodeInsufficientHealthyChannels,
        Common.AiGatewayDiagnosticErrorCodeUpstreamCloudflareBlock,
        Common.AiGatewayDiagnosticErrorCodeUpstreamGeoBlock,
        Common.AiGatewayDiagnosticErrorCodeClientRequestFailed,
        Common.AiGatewayDiagnosticErrorCodeClientHttpRequestFailed,
        Common.AiGatewayDiagnosticErrorCodeClientEndpointUnavailable,
        Common.AiGatewayDiagnosticErrorCodeClientGlmInvalidRequest,
        Common.AiGatewayDiagnosticErrorCodeClientGlmRateLimited,
        Common.AiGatewayDiagnosticErrorCodeClientGlmAccessDenied,
        Common.AiGatewayDiagnosticErrorCodeClientGlmServerError,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthInvalidRequest,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthRateLimited,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthAccessDenied,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthServerError,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthRefreshFailed,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthCredentialExpired,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthCredentialInvalid,
        Common.AiGatewayDiagnosticErrorCodeClientNoHealthyChannels,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthReauthRequired,
        Common.AiGatewayDiagnosticErrorCodeClientCooldownAccount,
        Common.AiGatewayDiagnosticErrorCodeClientOAuthRateLimitedForEvents,
        Common.AiGatewayDiagnosticErrorCodeClientCooldownActive,
        Common.AiGatewayDiagnosticErrorCodeUpstreamOpenAIChatFailed,
        Common.AiGatewayDiagnosticErrorCodeUpstreamOpenAIResponsesFailed,
        Common.AiGatewayDiagnosticErrorCodeUpstreamAnthropicMessagesFailed,
        Common.AiGatewayDiagnosticErrorCodeUpstreamInvalidResponse,
        Common.AiGatewayDiagnosticErrorCodeUpstreamResponsesStateInvalid,
        Common.AiGatewayChannelDerivedStatusDisabled,
        Common.AiGatewayChannelDerivedStatusDegraded,
        Common.AiGatewaySubscriptionRiskReasonRateLimited
    };

    /// <summary>
    /// Blank text returns false. Otherwise any case-insensitive substring match returns true, so
    /// "task-1" matches through "sk-" and "Tokens used" matches through "token".
    /// </summary>
    public static bool ContainsForbiddenUserVisibleToken(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        return
            text.Contains("Authorization", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("sk-", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("upstreamStatusCode", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("controlPlane", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("requestId", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("eventId", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("currentModel", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("availableModels", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("post_bodies", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("redacted_payload", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("apiKey", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("token", StringComparison.OrdinalIgnoreCase);
    }
}
