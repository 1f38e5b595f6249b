/*
 * Request body for setting a quota, mapped to snake_case JSON names; QuotaType defaults to the
 * daa.eqy.Px() value and every other field is nullable.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SetQuotaRequest
{
    [JsonPropertyName("quota_type")]
    public string QuotaType { get; set; } = daa.eqy.Px();

    [JsonPropertyName("quota_limit")]
    public long? QuotaLimit { get; set; }

    [JsonPropertyName("quota_period")]
    public string? QuotaPeriod { get; set; }

    [JsonPropertyName("quota_reset_day")]
    public int? QuotaResetDay { get; set; }

    [JsonPropertyName("quota_currency")]
    public string? QuotaCurrency { get; set; }
}
