namespace VelraNo.ViewModels.AiGatewayItems;

// Wire values and steps of the Channels page (AiGatewayChannelsViewModel and its rows): the strings the gateway
// stores in channel_type, billing_structure, balance_source, oss_billing_kind, quota_type and quota_period.

public static class AiChannelProvider
{
    public const string OpenAi = "openai";
    public const string OpenAiCompatibility = "openai-compatible";
    public const string Anthropic = "anthropic";
    public const string Ollama = "ollama";

    /// <summary>Model id the built-in connectivity probe lists on an OpenAI-compatible channel.</summary>
    public const string BuiltInProbeModelId = "velrano-probe";
}

public static class AiChannelBalanceSource
{
    public const string Manual = "manual";
    public const string OssBillingApi = "oss_billing_api";
}

public static class AiChannelBillingStructure
{
    public const string Usage = "usage";
    public const string SubscriptionWindow = "subscription_window";
    public const string Hybrid = "hybrid";
}

/// <summary>The ui piece's names for balance sources and billing structures.</summary>
public static class BalanceSources
{
    public const string Oss = AiChannelBalanceSource.OssBillingApi;
}

public static class BillingStructures
{
    public const string TokenSubscription = AiChannelBillingStructure.SubscriptionWindow;
    public const string Coding = AiChannelBillingStructure.Hybrid;
}

public static class AiChannelQuotaType
{
    public const string Unlimited = "unlimited";
    public const string Usd = "usd";
    public const string Tokens = "tokens";
    public const string Requests = "requests";
    public const string Balance = "balance";
}

public static class AiChannelQuotaPeriod
{
    public const string Daily = "daily";
    public const string Weekly = "weekly";
    public const string Monthly = "monthly";
    public const string ManualReset = "manual";
}

/// <summary>Quota kinds of the quota editor (same wire values as <see cref="AiChannelQuotaType"/>).</summary>
public static class QuotaTypes
{
    public const string Unlimited = AiChannelQuotaType.Unlimited;
    public const string Balance = AiChannelQuotaType.Balance;
    public const string DailyCap = AiChannelQuotaType.Usd;
    public const string FiveHour = AiChannelQuotaType.Requests;
    public const string Weekly = AiChannelQuotaType.Tokens;
}

public static class AiGatewayEntities
{
    public const string BalanceSourceOfficialPlan = AiChannelBalanceSource.OssBillingApi;
    public const string QuotaTypeNone = "";
    public const string QuotaTypeUnlimited = AiChannelQuotaType.Unlimited;
    public const string QuotaTypeUsd = AiChannelQuotaType.Usd;
    public const string QuotaTypeTokens = AiChannelQuotaType.Tokens;
    public const string QuotaTypeRequests = AiChannelQuotaType.Requests;
}

/// <summary>Defaults the add-channel form starts from.</summary>
public static class PresetOption
{
    public const string BillingStructureUsageValue = AiChannelBillingStructure.Usage;
    public const string BalanceSourceOpenDataManual = AiChannelBalanceSource.Manual;
    public const string OssBillingKindCodingPlan = "coding_plan";
    public const string QuotaTypeNone = AiGatewayEntities.QuotaTypeNone;
    public const string QuotaPeriodLifetimeValue = "";
}

public static class ProviderQuotaHelper
{
    public static class LimitTypes
    {
        public const string Custom = "";
        public const string Tokens = AiChannelQuotaType.Tokens;
        public const string Requests = AiChannelQuotaType.Requests;
        public const string Usd = AiChannelQuotaType.Usd;
        public const string Subscription = AiChannelQuotaType.Balance;
    }

    public static class ResetPeriods
    {
        public const string Daily = AiChannelQuotaPeriod.Daily;
        public const string Weekly = AiChannelQuotaPeriod.Weekly;
        public const string Monthly = AiChannelQuotaPeriod.Monthly;
        public const string Yearly = "yearly";
    }
}

public static class ProviderBillingHelper
{
    public enum BillingStructurePicker { Auto, Subscription, Payg }

    public static string ToWire(this BillingStructurePicker picker) => picker switch
    {
        BillingStructurePicker.Subscription => AiChannelBillingStructure.SubscriptionWindow,
        BillingStructurePicker.Payg => AiChannelBillingStructure.Usage,
        _ => "",
    };
}

public static class ProviderOriginSemanticsHelper
{
    public static class Wire
    {
        public const string Platform = AiChannelBalanceSource.Manual;
        public const string Referrer = "referrer";
        public const string Account = AiChannelBalanceSource.OssBillingApi;
    }

    public enum OssBillingKindPicker { ProvisionedByReferrer, DerivedFromAccess, Prepaid, Unknown }

    public static string ToWire(this OssBillingKindPicker picker) => picker switch
    {
        OssBillingKindPicker.ProvisionedByReferrer => "provisioned_by_referrer",
        OssBillingKindPicker.DerivedFromAccess => "derived_from_access",
        OssBillingKindPicker.Prepaid => "prepaid",
        _ => "unknown",
    };
}

/// <summary>Where a new channel is put to use after it is saved (the wizard's destination step).</summary>
public static class AiGatewayChannelDestination
{
    public const string Client = "client";
    public const string Project = "project";
}

public static class AiGatewayProjectDetailDestinations
{
    public const string Default = AiGatewayChannelDestination.Client;
}

/// <summary>Steps of the add-channel wizard, in order.</summary>
public static class AiGatewayChannelWizardStep
{
    public const int Choose = 0;
    public const int Config = 1;
    public const int ReviewSubmit = 2;
    public const int DestinationApply = 3;
    public const int WorkflowReceipt = 4;
}

/// <summary>OAuth state of a provider in the provider picker.</summary>
public static class AiGatewayProviderStatuses
{
    public const string NotLoggedIn = "not_logged_in";
    public const string Authorized = "authorized";
    public const string Expired = "expired";
    public const string OAuthNotSupported = "oauth_not_supported";
    public const string Unavailable = "unavailable";
}

/// <summary>Why a channel test runs: by hand or from the scheduled health check.</summary>
public static class AiGatewayExecutionDomain
{
    public const string Manual = "manual";
    public const string ScheduledTest = "scheduled_test";
}

public static class AiGatewayAdminConstants
{
    public const string ErrorChannelTemporarilyUnavailable = "channel_temporarily_unavailable";
    public const string ScopeRelocationChannelSamsara = "samsara";
}

/// <summary>Price units of a pricing component (component_units).</summary>
public static class AiPricingUnits
{
    public const string Input = "input";
    public const string Output = "output";
    public const string CacheRead = "cache_read";
    public const string CacheWrite = "cache_write";
    public const string Event = "event";
    public const string Request = "request";
    public const string SearchQuery = "search_query";
    public const string Second = "second";
}

/// <summary>Log texts and language keys of the channel form (the ui piece of AiGatewayChannelsViewModel).</summary>
internal static class Strings
{
    public const string AiGateway_LogTagAuth = "AiGatewayChannels:Auth";
    public const string AiGateway_LogTagGrant = "AiGatewayChannels:Grant";
    public const string AiGateway_LogKindError = "";
    public const string AiGateway_Channel_TestFailed = "[AiGateway] channel test failed";
    public const string AiGateway_Channel_QuotaSkipped = "[AiGateway] channel quota skipped";
    public const string AiGateway_Channel_QuotaSkipped_Suffix = " (";
    public const string AiGateway_Channel_QuotaSkipped_Suffix2 = ")";
    public const string AiGateway_Channel_NameRequired = "aigateway_channel_name_required";
    public const string AiGateway_Channel_BaseUrlRequired = "aigateway_channel_base_url_required";
    public const string AiGateway_Channel_DestinationChanged = "aigateway_channel_destination_changed";
    public const string AiGateway_Channel_UseTestedBaseUrl = "aigateway_channel_use_tested_base_url";
    public const string AiGateway_Channel_UseTestedBaseUrlExplain = "aigateway_channel_use_tested_base_url_explain";
    public const string AiGateway_Channel_UpdateFailed = "aigateway_channel_update_failed";
    public const string AiGateway_ModelMapping_Updated = "aigateway_model_mapping_updated";
    public const string AiGateway_ModelMapping_UpdateFailed = "aigateway_model_mapping_update_failed";
    public const string AiGateway_Model_NoneSelected = "aigateway_model_none_selected";
    public const string AiGateway_Pricing_Invalid = "aigateway_pricing_invalid";
    public const string Common_KeyDetails = "common_key_details";
    public const string Common_PendingResourceName = "pending";

    public static class Ai
    {
        public static class Channel
        {
            public const string Step7Pending = "aigateway_channel_step7_pending";
            public const string Step7Ready = "aigateway_channel_step7_ready";
        }
    }
}
