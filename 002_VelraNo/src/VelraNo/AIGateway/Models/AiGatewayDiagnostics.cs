/*
 * Models for the AI gateway's diagnostics reply, read from JSON with System.Text.Json, where each
 * attribute maps a snake_case key to a property. Every property is nullable, so a key missing from
 * the reply stays null rather than turning into zero or false. AiGatewayDiagnostics is the root
 * object, holding the channel counts and the per-task background details.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

/// <summary>
/// Channel counts split by state; each is null when the gateway leaves it out, and nothing here
/// checks that the parts add up to Total.
/// </summary>
public class AiGatewayDiagnosticChannels
{
    [JsonPropertyName("total")]
    public long? Total { get; set; }

    [JsonPropertyName("healthy")]
    public long? Healthy { get; set; }

    [JsonPropertyName("unhealthy")]
    public long? Unhealthy { get; set; }

    [JsonPropertyName("quota_exhausted")]
    public long? QuotaExhausted { get; set; }

    [JsonPropertyName("unknown")]
    public long? Unknown { get; set; }

    [JsonPropertyName("disabled")]
    public long? Disabled { get; set; }
}

public class AiGatewayDiagnostics
{
    [JsonPropertyName("channels")]
    public AiGatewayDiagnosticChannels? Channels { get; set; }

    [JsonPropertyName("db_path")]
    public string? DbPath { get; set; }

    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("background_task_details")]
    public AiGatewayBackgroundTaskDetails? BackgroundTaskDetails { get; set; }

    [JsonPropertyName("usage_integrity")]
    public AiGatewayUsageIntegrity? UsageIntegrity { get; set; }

    [JsonPropertyName("license_verification")]
    public AiGatewayLicenseVerification? LicenseVerification { get; set; }

    /// <summary>
    /// Both migration numbers are kept as they arrive, and no comparison between them happens in
    /// these models.
    /// </summary>
    [JsonPropertyName("migration_version")]
    public int? MigrationVersion { get; set; }

    [JsonPropertyName("supported_migration_version")]
    public int? SupportedMigrationVersion { get; set; }

    [JsonPropertyName("db_encrypted")]
    public bool? DbEncrypted { get; set; }
}

public class AiGatewayBackgroundTaskDetails
{
    [JsonPropertyName("allowance_refresh")]
    public AiGatewayBackgroundTask? AllowanceRefresh { get; set; }

    /// <summary>
    /// JsonExtensionData puts every JSON key not matched by another property of this class here, so
    /// a background task without a named property still survives deserialization.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? AdditionalTasks { get; set; }

    [JsonPropertyName("balance_refresh")]
    public AiGatewayBackgroundTask? BalanceRefresh { get; set; }

    [JsonPropertyName("health_check")]
    public AiGatewayBackgroundTask? HealthCheck { get; set; }

    [JsonPropertyName("maintenance")]
    public AiGatewayBackgroundTask? Maintenance { get; set; }

    [JsonPropertyName("budget_reset")]
    public AiGatewayBackgroundTask? BudgetReset { get; set; }
}
