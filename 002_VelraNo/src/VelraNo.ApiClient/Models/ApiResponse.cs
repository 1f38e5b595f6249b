using System.Text.Json.Serialization;
using VelraNo.Models.Api;

namespace VelraNo.ApiClient.Models;

/// <summary>
/// The account API's reply: a status code, a message and the decoded data.
/// </summary>
public class ApiResponse<T> where T : class, IDecodableData
{
    [JsonPropertyName("code")]
    public int StatusCode { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;

    [JsonPropertyName("data")]
    public T? Data { get; set; }

    /// <summary>The exception that kept the request from reaching the server, if any.</summary>
    [JsonIgnore]
    public Exception? Error { get; set; }

    [JsonIgnore]
    public bool IsSuccess => StatusCode is >= 200 and < 300;
}

/// <summary>Data of auth/exchange-token: the session token that the one-time code was exchanged for.</summary>
public class ExchangeTokenModel : IDecodableData
{
    [JsonPropertyName("token")]
    public string Token { get; set; } = string.Empty;
}

/// <summary>Data of a ping: none beyond the reply's code and message.</summary>
public class PingModel : IDecodableData
{
}
