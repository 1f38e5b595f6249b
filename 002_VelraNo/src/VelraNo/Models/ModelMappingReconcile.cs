/*
 * Defines the JSON shapes for reconciling model mappings. A request names an optional token and
 * client scope, a source protocol and a list of selections. The response sorts the outcome into
 * created and updated mappings, the ids of deleted mappings, and skipped entries with a reason.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class ModelMappingReconcileRequest
{
    /// <summary>
    /// TokenId and ClientKind are omitted from the JSON when null, so an unscoped request sends
    /// neither key.
    /// </summary>
    [JsonPropertyName("token_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? TokenId { get; set; }

    [JsonPropertyName("client_kind")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ClientKind { get; set; }

    [JsonPropertyName("source_protocol")]
    public string SourceProtocol { get; set; } = "openai";

    /// <summary>
    /// Defaults to an empty list, so it is serialized as [] and never as null.
    /// </summary>
    [JsonPropertyName("selections")]
    public List<ModelMappingSelection> Selections { get; set; } = new();
}

public class ModelMappingReconcileSkipped
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("reason")]
    public string Reason { get; set; } = "model_mapping.unknown_value";

    // the upstream model of the skipped mapping (a failed connection's cleanup leaves those alone)
    [JsonPropertyName("upstream_model")]
    public string UpstreamModel { get; set; } = string.Empty;
}

public class ModelMappingReconcileResponse
{
    [JsonPropertyName("created")]
    public List<AiModelMapping> Created { get; set; } = new();

    [JsonPropertyName("updated")]
    public List<AiModelMapping> Updated { get; set; } = new();

    /// <summary>
    /// Holds identifiers only, whereas Created and Updated carry full AiModelMapping objects.
    /// </summary>
    [JsonPropertyName("deleted")]
    public List<string> Deleted { get; set; } = new();

    [JsonPropertyName("skipped")]
    public List<ModelMappingReconcileSkipped> Skipped { get; set; } = new();
}
