namespace VelraNo.Helpers;

// Shared UI constants (AiGatewayUiSafety). The AiGateway* and AiChannel* values are the status, type and
// code strings the AI gateway's admin API returns (snake_case, like its JSON); they are matched in switch
// patterns, so every value in one switch is distinct. Colors follow the gateway pages' palette
// (fill / darker text tone), the Language*/Operation* members are translation keys.
public static partial class Common
{
    // ---- colors (fill, and the darker tone for text) ----
    public const string ColorSuccess = "#2DD4A8";
    public const string ColorSuccessDark = "#1B8C68";
    public const string ColorWarning = "#FFB547";
    public const string ColorWarningDark = "#9B6A1F";
    public const string ColorError = "#FF6470";
    public const string ColorErrorDark = "#D62839";
    public const string ColorDisabled = "#8A8480";
    public const string ColorDisabledDark = "#6F6862";

    public const string DateTimeFormatString = "yyyy-MM-dd HH:mm";
    public const string LanguageUnknown = "common.unknown";
    public const string OperationConfirmed = "ai-gateway-subscription-safety-inspect-result-confirmed";

    // brand names shown as-is
    public const string ModelAilaAnthropic = "Anthropic";
    public const string ModelAilaOpenAI = "OpenAI";

    // ---- channel types / account plans ----
    public const string AiChannelTypeIdClaudeOAuth = "claude_oauth";
    public const string AiChannelTypeIdCodexOAuth = "codex_oauth";
    public const string AiChannelTypeIdCustom = "custom";

    public const string AiGatewayAccountPlanIdFree = "free";
    public const string AiGatewayAccountPlanIdCustomFree = "custom_free";
    public const string AiGatewayAccountPlanIdPaid = "paid";

    // ---- budgets ----
    public const string AiGatewayBudgetPeriodDaily = "daily";
    public const string AiGatewayBudgetPeriodWeekly = "weekly";
    public const string AiGatewayBudgetPeriodMonthly = "monthly";
    public const string AiGatewayBudgetPeriodTotal = "total";

    // ---- provider capabilities: ids and status ----
    public const string AiGatewayCapabilityNonStreamingChat = "non_streaming_chat";
    public const string AiGatewayCapabilityStreamingChat = "streaming_chat";
    public const string AiGatewayCapabilityAnthropicMessages = "anthropic_messages";
    public const string AiGatewayCapabilityOpenAIResponses = "openai_responses";
    public const string AiGatewayCapabilityTokenUsage = "token_usage";
    public const string AiGatewayCapabilityClientGlmV1 = "client_glm_v1";
    // "client_openai_chat", "client_openai_responses" and "client_anthropic" are the brand rows
    // (AiGatewayUiSafety.CapabilityBrandName), so the protocol rows carry longer ids.
    public const string AiGatewayCapabilityClientOpenAIChat = "client_openai_chat_completions";
    public const string AiGatewayCapabilityClientOpenAIChatOpusRewrite = "client_openai_chat_opus_rewrite";
    public const string AiGatewayCapabilityClientAnthropicMessages = "client_anthropic_messages";
    public const string AiGatewayCapabilityClientOpenAIResponses = "client_openai_responses_api";
    public const string AiGatewayCapabilityClientOpenAILogPath = "client_openai_log_path";
    public const string AiGatewayCapabilityClientAnthropicCompatibility = "client_anthropic_compatibility";
    public const string AiGatewayCapabilityUpstreamToolLoopOnly = "upstream_tool_loop_only";
    public const string AiGatewayCapabilityUpstreamOpenAIResponsesExperimental = "upstream_openai_responses_experimental";
    public const string AiGatewayCapabilityUpstreamOpenAIChat = "upstream_openai_chat";
    public const string AiGatewayCapabilityUpstreamAnthropicMessages = "upstream_anthropic_messages";
    public const string AiGatewayCapabilityUpstreamGlmV1 = "upstream_glm_v1";
    public const string AiGatewayCapabilityUpstreamStreaming = "upstream_streaming";

    public const string AiGatewayCapabilityStatusSupported = "supported";
    public const string AiGatewayCapabilityStatusWorkaround = "workaround";
    public const string AiGatewayCapabilityStatusUnsupported = "unsupported";
    public const string AiGatewayCapabilityStatusObserveOnly = "observe_only";

    // ---- channel health (derived_status / health_status) and monitor success rate ----
    public const string AiGatewayChannelDerivedStatusHealthy = "healthy";
    public const string AiGatewayChannelDerivedStatusDegraded = "degraded";
    public const string AiGatewayChannelDerivedStatusUnhealthy = "unhealthy";
    public const string AiGatewayChannelDerivedStatusDisabled = "disabled";

    public const string AiGatewaySuccessRateStatusOk = "ok";
    public const string AiGatewaySuccessRateStatusWarning = "warning";
    public const string AiGatewaySuccessRateStatusCritical = "critical";
    public const string AiGatewaySuccessRateStatusNoTraffic = "no_traffic";

    // ---- request diagnostics: request status, attempt outcome, event types, request types ----
    public const string AiGatewayDiagnosticActionStatusPending = "pending";
    public const string AiGatewayDiagnosticActionStatusSuccess = "succeeded";
    public const string AiGatewayDiagnosticActionStatusFailed = "failed";
    public const string AiGatewayDiagnosticActionStatusCancelled = "cancelled";
    public const string AiGatewayDiagnosticActionStatusSuperseded = "superseded";
    public const string AiGatewayDiagnosticAttemptOutcomeSuccess = "success";

    public const string AiGatewayDiagnosticEventTypeSuccess = "success";
    public const string AiGatewayDiagnosticEventTypeWarning = "warning";
    public const string AiGatewayDiagnosticEventTypeInfo = "info";
    public const string AiGatewayDiagnosticEventTypeError = "error";

    public const string AiGatewayDiagnosticEventRequestTypeChat = "chat";
    public const string AiGatewayDiagnosticEventRequestTypeChatStream = "chat_stream";
    public const string AiGatewayDiagnosticEventRequestTypeAnthropicMessages = "anthropic_messages";
    public const string AiGatewayDiagnosticEventRequestTypeAnthropicMessagesStream = "anthropic_messages_stream";
    public const string AiGatewayDiagnosticEventRequestTypeClientGlmV1 = "client_glm_v1";
    public const string AiGatewayDiagnosticEventRequestTypeClientOAuth = "client_oauth";

    // ---- request diagnostics: error categories and suggested actions ----
    public const string AiGatewayDiagnosticErrorCategoryProviderBusinessResponse = "provider_business_response";
    public const string AiGatewayDiagnosticErrorCategoryClient = "client";
    public const string AiGatewayDiagnosticErrorCategoryBudget = "budget";
    public const string AiGatewayDiagnosticErrorCategoryContentSafety = "content_safety";
    public const string AiGatewayDiagnosticErrorCategoryPrompt = "prompt";
    public const string AiGatewayDiagnosticErrorCategoryAuth = "auth";
    public const string AiGatewayDiagnosticErrorCategoryRateLimit = "rate_limit";
    public const string AiGatewayDiagnosticErrorCategoryTimeout = "timeout";
    public const string AiGatewayDiagnosticErrorCategoryNetwork = "network";
    public const string AiGatewayDiagnosticErrorCategoryConflict = "conflict";
    public const string AiGatewayDiagnosticErrorCategoryRedaction = "redaction";
    public const string AiGatewayDiagnosticErrorCategoryUpstream = "upstream";
    public const string AiGatewayDiagnosticErrorCategoryInternal = "internal";

    public const string AiGatewayDiagnosticSuggestedActionProviderDetails = "provider_details";
    public const string AiGatewayDiagnosticSuggestedActionTestRoute = "test_route";
    public const string AiGatewayDiagnosticSuggestedActionRetryDifferentModel = "retry_different_model";
    public const string AiGatewayDiagnosticSuggestedActionSwitchClientFormat = "switch_client_format";
    public const string AiGatewayDiagnosticSuggestedActionCheckBudget = "check_budget";
    public const string AiGatewayDiagnosticSuggestedActionInspectPromptFeature = "inspect_prompt_feature";
    public const string AiGatewayDiagnosticSuggestedActionOpenRequestLog = "open_request_log";

    // ---- request diagnostics: error codes ----
    public const string AiGatewayDiagnosticErrorCodeRedactionFailed = "redaction_failed";
    public const string AiGatewayDiagnosticErrorCodeBudgetExceeded = "budget_exceeded";
    public const string AiGatewayDiagnosticErrorCodeFeatureRejected = "feature_rejected";
    public const string AiGatewayDiagnosticErrorCodeContentSafetyRejected = "content_safety_rejected";
    public const string AiGatewayDiagnosticErrorCodeModerationUnavailable = "moderation_unavailable";
    public const string AiGatewayDiagnosticErrorCodeAuthenticationFailed = "authentication_failed";
    public const string AiGatewayDiagnosticErrorCodeAuthenticationInvalidKey = "authentication_invalid_key";
    public const string AiGatewayDiagnosticErrorCodeAuthenticationDisabled = "authentication_disabled";
    public const string AiGatewayDiagnosticErrorCodeBackendAuthenticationFailed = "backend_authentication_failed";
    public const string AiGatewayDiagnosticErrorCodeUpstreamAuthenticationFailed = "upstream_authentication_failed";
    public const string AiGatewayDiagnosticErrorCodePermissionDenied = "permission_denied";
    public const string AiGatewayDiagnosticErrorCodeRateLimited = "rate_limited";
    public const string AiGatewayDiagnosticErrorCodeUpstreamTimeout = "upstream_timeout";
    public const string AiGatewayDiagnosticErrorCodeNetworkError = "network_error";
    public const string AiGatewayDiagnosticErrorCodeRequestCancelled = "request_cancelled";
    public const string AiGatewayDiagnosticErrorCodeRequestInProgress = "request_in_progress";
    public const string AiGatewayDiagnosticErrorCodeRequestConflict = "request_conflict";
    public const string AiGatewayDiagnosticErrorCodeClientCertificateRequired = "client_certificate_required";
    public const string AiGatewayDiagnosticErrorCodeInvalidRequest = "invalid_request";
    public const string AiGatewayDiagnosticErrorCodePayloadTooLarge = "payload_too_large";
    public const string AiGatewayDiagnosticErrorCodeAnthropicCreditBalanceTooLow = "anthropic_credit_balance_too_low";
    public const string AiGatewayDiagnosticErrorCodeResponsesStateInvalid = "responses_state_invalid";
    public const string AiGatewayDiagnosticErrorCodeResponsesStateNotFound = "responses_state_not_found";
    public const string AiGatewayDiagnosticErrorCodeResponsesCapabilityUnavailable = "responses_capability_unavailable";
    public const string AiGatewayDiagnosticErrorCodeUnsupportedConversion = "unsupported_conversion";
    public const string AiGatewayDiagnosticErrorCodeUpstreamRejected = "upstream_rejected";
    public const string AiGatewayDiagnosticErrorCodeUpstreamMalformedResponse = "upstream_malformed_response";
    public const string AiGatewayDiagnosticErrorCodeUpstreamTranslationFailed = "upstream_translation_failed";
    public const string AiGatewayDiagnosticErrorCodeModelFallbackExhausted = "model_fallback_exhausted";
    public const string AiGatewayDiagnosticErrorCodeUpstreamModelNotSet = "upstream_model_not_set";
    public const string AiGatewayDiagnosticErrorCodeInsufficientHealthyChannels = "insufficient_healthy_channels";
    public const string AiGatewayDiagnosticErrorCodeUpstreamCloudflareBlock = "upstream_cloudflare_block";
    public const string AiGatewayDiagnosticErrorCodeUpstreamGeoBlock = "upstream_geo_block";
    public const string AiGatewayDiagnosticErrorCodeClientRequestFailed = "client_request_failed";
    public const string AiGatewayDiagnosticErrorCodeClientHttpRequestFailed = "client_http_request_failed";
    public const string AiGatewayDiagnosticErrorCodeClientEndpointUnavailable = "client_endpoint_unavailable";
    public const string AiGatewayDiagnosticErrorCodeClientGlmInvalidRequest = "client_glm_invalid_request";
    public const string AiGatewayDiagnosticErrorCodeClientGlmRateLimited = "client_glm_rate_limited";
    public const string AiGatewayDiagnosticErrorCodeClientGlmAccessDenied = "client_glm_access_denied";
    public const string AiGatewayDiagnosticErrorCodeClientGlmServerError = "client_glm_server_error";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthInvalidRequest = "client_oauth_invalid_request";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthRateLimited = "client_oauth_rate_limited";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthAccessDenied = "client_oauth_access_denied";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthServerError = "client_oauth_server_error";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthRefreshFailed = "client_oauth_refresh_failed";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthCredentialExpired = "client_oauth_credential_expired";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthCredentialInvalid = "client_oauth_credential_invalid";
    public const string AiGatewayDiagnosticErrorCodeClientNoHealthyChannels = "client_no_healthy_channels";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthReauthRequired = "client_oauth_reauth_required";
    public const string AiGatewayDiagnosticErrorCodeClientCooldownAccount = "client_cooldown_account";
    public const string AiGatewayDiagnosticErrorCodeClientOAuthRateLimitedForEvents = "client_oauth_rate_limited_for_events";
    public const string AiGatewayDiagnosticErrorCodeClientCooldownActive = "client_cooldown_active";
    public const string AiGatewayDiagnosticErrorCodeUpstreamOpenAIChatFailed = "upstream_openai_chat_failed";
    public const string AiGatewayDiagnosticErrorCodeUpstreamOpenAIResponsesFailed = "upstream_openai_responses_failed";
    public const string AiGatewayDiagnosticErrorCodeUpstreamAnthropicMessagesFailed = "upstream_anthropic_messages_failed";
    public const string AiGatewayDiagnosticErrorCodeUpstreamInvalidResponse = "upstream_invalid_response";
    public const string AiGatewayDiagnosticErrorCodeUpstreamResponsesStateInvalid = "upstream_responses_state_invalid";

    // ---- admin error codes (the "reason" of an admin API error body) ----
    public const string AiGatewayErrorCodeBackgroundTaskCannotDelete = "ai_gateway_v2_background_task_cannot_delete";
    public const string AiGatewayErrorCodeResponsesCapabilityUnavailable = "ai_gateway_v2_responses_capability_unavailable";
    public const string AiGatewayOnboardingErrorCodeHighRiskConfirmationRequired = "high_risk_confirmation_required";
    public const string AiGatewayOnboardingErrorCodeAliasConfirmationRequired = "alias_confirmation_required";
    public const string AiGatewayOnboardingErrorCodePreflightConfirmationRequired = "preflight_confirmation_required";
    public const string AiGatewayOnboardingErrorCodePreflightFailed = "preflight_failed";
    public const string AiGatewayOnboardingErrorCodeEditUnsupported = "edit_unsupported";

    // ---- subscription accounts ----
    public const string AiGatewaySubscriptionSafetyStateActive = "active";
    public const string AiGatewaySubscriptionSafetyStateCooldown = "cooldown";
    public const string AiGatewaySubscriptionSafetyStateRevoked = "revoked";
    public const string AiGatewaySubscriptionRiskReasonRateLimited = "rate_limited";
    public const string AiGatewaySubscriptionRemoteRevokeResultRevoked = "revoked";
}
