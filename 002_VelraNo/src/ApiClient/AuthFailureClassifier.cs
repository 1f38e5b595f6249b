using VelraNo.ApiClient.Models;
using VelraNo.Models.Api;

namespace VelraNo.ApiClient;

/// <summary>
///     Classifies an API response as an authentication failure.
/// </summary>
public static class AuthFailureClassifier
{
    /// <summary>
    ///     The server messages that mark a response as unauthenticated
    ///     regardless of its status code.
    /// </summary>
    public static readonly IReadOnlyCollection<string> UnauthenticatedMessages = new[]
    {
        daa.eqy.CaR(),
        daa.eqy.Car(),
        daa.eqy.CaS(),
        daa.eqy.Cas(),
        daa.eqy.CaT(),
    };

    /// <summary>
    ///     Classifies a status code and message.
    /// </summary>
    /// <param name="statusCode">The HTTP status code of the response.</param>
    /// <param name="message">The response message, if any.</param>
    /// <returns>
    ///     The failure kind, or <see cref="AuthFailureKind.None"/> when the
    ///     response carries no authentication failure.
    /// </returns>
    public static AuthFailureKind Classify(int statusCode, string? message = null)
    {
        // A 401 or 403 wins over the message; the message is only checked for other codes.
        switch (statusCode)
        {
            case 401:
                return AuthFailureKind.Unauthenticated;
            case 403:
                return AuthFailureKind.Forbidden;
        }

        // Messages must match whole after trimming, ignoring case; a known message inside longer
        // text does not count.
        var trimmed = message?.Trim();

        // Null, empty or whitespace-only messages carry no failure.
        if (string.IsNullOrEmpty(trimmed))
        {
            return AuthFailureKind.None;
        }

        foreach (var known in UnauthenticatedMessages)
        {
            if (trimmed.Equals(known, StringComparison.OrdinalIgnoreCase))
            {
                return AuthFailureKind.Unauthenticated;
            }
        }

        return AuthFailureKind.None;
    }

    /// <summary>
    ///     Classifies an API response.
    /// </summary>
    public static AuthFailureKind Classify<T>(ApiResponse<T>? response)
        where T : class, IDecodableData
    {
        // A missing response is not an authentication failure.
        return response == null
            ? AuthFailureKind.None
            : Classify(response.StatusCode, response.Message);
    }

    /// <summary>
    ///     Whether the kind means the server has declared the session dead, so
    ///     it must be cleared. A 403 does not.
    /// </summary>
    public static bool InvalidatesSession(AuthFailureKind kind)
    {
        // Forbidden leaves the session in place; Unauthenticated, including message matches on
        // other status codes, clears it.
        return kind == AuthFailureKind.Unauthenticated;
    }
}
