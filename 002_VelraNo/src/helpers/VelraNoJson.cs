using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraNo.Helpers;

/// <summary>The program's JSON options for the gateway's admin bodies (snake_case, nulls left out).</summary>
public static class VelraNoJson
{
    public static JsonSerializerOptions CreateOptions(bool writeIndented = true) => new()
    {
        WriteIndented = writeIndented,
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };
}
