/*
 * Parses a decrypted license payload as JSON and passes a string-valued startat property to
 * EntitlementRefreshSchedule.ParseStartAt. Blank input, malformed JSON, a non-object root, or a
 * missing or non-string property all yield null instead of an exception.
 */
using System;
using System.Text;
using System.Text.Json;

namespace VelraNo.Services.Entitlement;

// Reads the optional `startat` field from a decrypted V4 license payload.
public static class V4LicenseEnvelopeReader
{
    public static DateTimeOffset? ReadStartAt(string decryptedPayload)
    {
        if (string.IsNullOrWhiteSpace(decryptedPayload)) return null;

        try
        {
            using var doc = JsonDocument.Parse(decryptedPayload);
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
                return null;

            if (!doc.RootElement.TryGetProperty("startat", out var element))
                return null;

            if (element.ValueKind != JsonValueKind.String)
                return null;

            // The result of ParseStartAt, including null, is returned unchanged.
            var raw = element.GetString();
            return EntitlementRefreshSchedule.ParseStartAt(raw);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
