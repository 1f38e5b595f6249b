/*
 * Carries the setting for how many days AI request records are kept, and the counts of requests
 * and attempts deleted by a cleanup.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public sealed class AiRequestRetentionSettings
{
    [JsonPropertyName("retention_days")]
    public int RetentionDays { get; set; } = 7;
}

public sealed class AiRequestCleanupResult
{
    [JsonPropertyName("deleted_requests")]
    public long DeletedRequests { get; set; }
    [JsonPropertyName("deleted_attempts")]
    public long DeletedAttempts { get; set; }
}
