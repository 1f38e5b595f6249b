namespace VelraNo.Services;

/// <summary>
/// Admin API paths of the local AI gateway (<see cref="AiGatewayAdminClient"/>, base
/// http://127.0.0.1:11581). One scheme for the whole client: <c>/admin/...</c>, as the rest of the client.
/// </summary>
public static class AiGatewayAppPaths
{
    public const string AdminChannelsPath = "/admin/channels";
    public const string AdminDiagnosticsPath = "/admin/diagnostics";
    public const string AdminCapabilitiesPath = "/admin/capabilities";

    // licence: GET reads the pushed state (and supported_license_versions), POST pushes a licence
    public const string AdminLicensePath = "/admin/license";
    public const string AdminLicenseLegacyPath = "/admin/license";
    public const string AdminLicenseSessionPath = "/admin/license/session";
    public const string LicenseFenceIdKey = "fence_id";
    public const string LicensePreviousFenceIdKey = "previous_fence_id";

    public const string AdminModelMappingsPath = "/admin/model-mappings";
    public const string AdminModelMappingsBatchPath = "/admin/model-mappings/batch";
    public const string AdminModelMappingsReconcilePath = "/admin/model-mappings/reconcile";
    public const string AdminRoutingRulesPath = "/admin/routing-rules";
    public const string AdminRoutingStrategiesPath = "/admin/routing-strategies";

    public const string AdminUsagePath = "/admin/usage";
    public const string AdminUsageExportPath = "/admin/usage/export";
    public const string AdminUsageSummaryPath = "/admin/usage/summary";
    public const string AdminUsageTimeseriesPath = "/admin/usage/timeseries";
    public const string AdminEventsPath = "/admin/events";
    public const string AdminRequestsPath = "/admin/requests";
    public const string StatsSuffix = "/stats";

    public const string AdminBudgetsPath = "/admin/budgets";
    public const string AdminAllowancesPath = "/admin/allowances";

    public const string AdminOAuthProvidersPath = "/admin/oauth/providers";
    public const string AdminOAuthStartPath = "/admin/oauth/start";
    public const string AdminOAuthCallbackPath = "/admin/oauth/callback";
    public const string AdminSubscriptionPath = "/admin/subscription";
    public const string ProvidersSuffix = "/providers";
}
