/*
 * Reports a disconnect: whether local credentials were deleted, and a remote revoke string that
 * stays "unsupported" when the JSON omits it.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SubscriptionDisconnectResult   
{
    [JsonPropertyName("local_credentials_deleted")]
    public bool LocalCredentialsDeleted { get; set; }

    [JsonPropertyName("remote_revoke")]
    public string RemoteRevoke { get; set; } = "unsupported";
}
