namespace VelraNo.ViewModels.AiGatewayItems;

// The channel row's keys, upstream kinds, quota types and separators, as AiChannelViewModel uses them (no file of the
// tree holds them; written from its callers for the model mapping sheet, which takes a channel row).
public static class LocalizationKeys
{
    public const string AiGatewayExpandChannelDetails = "ai_gateway_expand_channel_details";
    public const string AiGatewayColonSeparator = ": ";
    public const string AiGatewayChannelTypePrefix = "ai_gateway_channel_type_";
    public const string AiGatewayUpstreamKindUnknown = "unknown";
    public const string AiGatewayUpstreamKindThirdPartyRelay = "third_party_relay";
    public const string AiGatewayUpstreamKindThirdPartyRelayExcludingOssMainline = "third_party_relay_excluding_oss_mainline";
    public const string AiGatewayUpstreamKindOfficialPublicApi = "official_public_api";
    public const string AiGatewayUpstreamKindOfficialPublicApiDirect = "official_public_api_direct";
    public const string AiGatewayUpstreamKindOfficialAggregated = "official_aggregated";
    public const string AiGatewayUpstreamKindThirdPartyRelayLabel = "ai_gateway_upstream_kind_third_party_relay";
    public const string AiGatewayUpstreamKindThirdPartyRelayExcludingOss = "ai_gateway_upstream_kind_third_party_relay_excluding_oss";
    public const string AiGatewayUpstreamKindOfficialPublicApiLabel = "ai_gateway_upstream_kind_official_public_api";
    public const string AiGatewayUpstreamKindOfficialPublicApiDirectLabel = "ai_gateway_upstream_kind_official_public_api_direct";
    public const string AiGatewayUpstreamKindOfficialAggregatedLabel = "ai_gateway_upstream_kind_official_aggregated";
    public const string AiGatewayQuotaTypeUnlimited = "unlimited";
    public const string AiGatewayQuotaTypeUsd = "usd";
    public const string AiGatewayQuotaUsedLimitUsdDisplayFormat = "${0:0.00} / ${1:0.00}";
    public const string AiGatewayQuotaTokensSeparator = " / ";
    public const string AiGatewayUsageHintNoSessions = "ai_gateway_usage_hint_no_sessions";
    public const string AiGatewayUsageHintSessionsFormat = "ai_gateway_usage_hint_sessions";
    public const string AiGatewayHealthTimestampFormat = "HH:mm";
    public const string AiGatewayCompactStatusInterpunct = " · ";
}
