/*
 * Describes one discovered model and the result of a model discovery call, which pairs a success
 * flag with the model list and an optional error message.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class ModelInfo
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("owner")]
    public string? Owner { get; set; }

    [JsonPropertyName("available")]
    public bool? Available { get; set; }
}

public class ModelDiscoveryResult
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    /// <summary>
    /// Starts empty, so it is not null when the JSON omits models.
    /// </summary>
    [JsonPropertyName("models")]
    public List<ModelInfo> Models { get; set; } = new();

    [JsonPropertyName("error_message")]
    public string? ErrorMessage { get; set; }
}
