/*
 * Holds the reply that starts a subscription authorization: session id, provider, the URL to open,
 * its redirect URI, an expiry string and the risk acknowledgement version. Each property starts as
 * an empty string when the JSON omits it.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SubscriptionAuthorizationResult
{
    [JsonPropertyName("session_id")]
    public string SessionId { get; set; } = "";

    [JsonPropertyName("provider")]
    public string Provider { get; set; } = "";

    [JsonPropertyName("authorization_url")]
    public string AuthorizationUrl { get; set; } = "";

    [JsonPropertyName("redirect_uri")]
    public string RedirectUri { get; set; } = "";

    [JsonPropertyName("expires_at")]
    public string ExpiresAt { get; set; } = "";

    [JsonPropertyName("risk_ack_version")]
    public string RiskAckVersion { get; set; } = "";
}
