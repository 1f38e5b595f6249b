using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services.Bridge;

/// <summary>JSON-RPC 2.0 error object (code, message, optional data).</summary>
public sealed record JsonRpcError(int Code, string Message, object? Data = null)
{
    public JsonObject ToJson()
    {
        var error = new JsonObject { ["code"] = Code, ["message"] = Message };
        if (Data != null) error["data"] = Data as JsonNode ?? JsonSerializer.SerializeToNode(Data);
        return error;
    }
}

/// <summary>Error kinds the bridge reports as the error message.</summary>
public static class JsonRpcErrorKinds
{
    public const string ParseError = "parse_error";
    public const string InvalidRequest = "invalid_request";
    public const string VelraNoException = "velrano_exception";
}

/// <summary>One JSON-RPC request line: <c>{"jsonrpc":"2.0","id":…,"method":"…","params":{…}}</c>.</summary>
public sealed class JsonRpcRequest
{
    public JsonNode? Id { get; init; }
    public string Method { get; init; } = string.Empty;
    public JsonObject? Params { get; init; }

    public static bool TryParse(string line, out JsonRpcRequest request, out JsonRpcError? error)
    {
        request = new JsonRpcRequest();
        error = null;
        JsonObject? obj;
        try { obj = JsonNode.Parse(line) as JsonObject; }
        catch (JsonException ex)
        {
            error = new JsonRpcError(-32700, JsonRpcErrorKinds.ParseError, ex.Message);
            return false;
        }
        var id = obj?["id"]?.DeepClone();
        if (obj?["method"] is not JsonValue method || method.GetValueKind() != JsonValueKind.String
            || (obj["params"] is { } p && p is not JsonObject))
        {
            error = new JsonRpcError(-32600, JsonRpcErrorKinds.InvalidRequest);
            request = new JsonRpcRequest { Id = id };
            return false;
        }
        request = new JsonRpcRequest
        {
            Id = id,
            Method = method.GetValue<string>(),
            Params = obj["params"]?.DeepClone() as JsonObject
        };
        return true;
    }
}

/// <summary>A response line; <see cref="ToNdjsonBytes"/> gives the UTF-8 line with its newline.</summary>
public sealed class JsonRpcResponse
{
    public JsonNode? Id { get; init; }
    public JsonNode? Result { get; init; }
    public JsonRpcError? Error { get; init; }

    public static JsonRpcResponse Success(JsonNode? id, JsonNode? result) =>
        new() { Id = id?.DeepClone(), Result = result };

    public static JsonRpcResponse Failure(JsonNode? id, JsonRpcError error) =>
        new() { Id = id?.DeepClone(), Error = error };

    public static JsonRpcResponse Failure(JsonNode? id, int code, string message, object? data) =>
        Failure(id, new JsonRpcError(code, message, data));

    public byte[] ToNdjsonBytes()
    {
        var obj = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = Id?.DeepClone() };
        if (Error != null) obj["error"] = Error.ToJson();
        else obj["result"] = Result;
        return Encoding.UTF8.GetBytes(obj.ToJsonString() + "\n");
    }
}

/// <summary>A notification line the bridge pushes during a call (no id).</summary>
public sealed class JsonRpcNotification
{
    public string Method { get; init; } = string.Empty;
    public JsonObject? Params { get; init; }

    public byte[] ToNdjsonBytes() =>
        Encoding.UTF8.GetBytes(new JsonObject { ["jsonrpc"] = "2.0", ["method"] = Method, ["params"] = Params }.ToJsonString() + "\n");
}

/// <summary>Splits the bytes read from the pipe into complete, non-empty lines.</summary>
public sealed class NdjsonLineBuffer
{
    private readonly List<byte> _pending = new();

    public IEnumerable<string> Append(byte[] bytes)
    {
        var lines = new List<string>();
        foreach (var b in bytes)
        {
            if (b != (byte)'\n') { _pending.Add(b); continue; }
            var line = Encoding.UTF8.GetString(_pending.ToArray()).Trim();
            _pending.Clear();
            if (line.Length > 0) lines.Add(line);
        }
        return lines;
    }
}
