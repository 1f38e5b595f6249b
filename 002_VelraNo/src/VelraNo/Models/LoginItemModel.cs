using System.Text.Json.Serialization;

namespace VelraNo.Models;

/// <summary>
/// The decrypted payload of a <c>velrano://</c> sign-in callback that carries a session token.
/// </summary>
public class LoginItemModel
{
    [JsonPropertyName("token")]
    public string Token { get; set; } = string.Empty;
}
