namespace VelraNo.Services;

/// <summary>
/// Gateway endpoint paths named in <see cref="AiGatewayEndpointRequirements"/>, in that table's form
/// (relative, leading slash, "/v1/…" like its other keys).
/// </summary>
public static class AiGatewayEndpoints
{
    public const string CreateApiKey = "/v1/api-keys";
    public const string ModelMappings = "/v1/model-mappings";
    public const string Mappings = "/v1/mappings";
    public const string ChannelsSync = "/v1/channels/sync";
}
