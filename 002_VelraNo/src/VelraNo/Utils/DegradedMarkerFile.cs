using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraNo.Utils
{
    /// <summary>
    /// Body of the persistent degraded marker.
    ///
    /// <para>
    /// The payload is two-phase: <see cref="Pending"/> carries no nonce,
    /// while <see cref="Resolve"/> records the nonce that resolved the marker.
    /// </para>
    /// </summary>
    public sealed class DegradedMarkerPayload
    {
        /// <summary>
        /// These JSON names are the on-disk format. Renaming them stops existing markers from being
        /// parsed.
        /// </summary>
        [JsonPropertyName("created_at")]
        public string? CreatedAt { get; set; }

        [JsonPropertyName("reason")]
        public string? Reason { get; set; }

        [JsonPropertyName("resolved")]
        public bool Resolved { get; set; }

        /// <summary>
        /// The nonce that resolved the marker. Null on a
        /// <see cref="Pending"/> payload.
        /// </summary>
        [JsonPropertyName("resolved_by_nonce")]
        public string? ResolvedByNonce { get; set; }

        public static string Pending(string reason)
        {
            // A pending payload has Resolved false, no nonce, and a round-trip ("o") UTC
            // timestamp.
            return Serialize(new DegradedMarkerPayload
            {
                CreatedAt = DateTimeOffset.UtcNow.ToString("o"),
                Reason = reason,
                Resolved = false,
                ResolvedByNonce = null
            });
        }

        public static string Resolve(string reason, string byNonce)
        {
            // CreatedAt is stamped fresh here, so it records when the marker was resolved, not
            // when the attempt began.
            return Serialize(new DegradedMarkerPayload
            {
                CreatedAt = DateTimeOffset.UtcNow.ToString("o"),
                Reason = reason,
                Resolved = true,
                ResolvedByNonce = byNonce
            });
        }

        private static string Serialize(DegradedMarkerPayload payload)
        {
            return JsonSerializer.Serialize(payload);
        }

        /// <summary>
        /// Returns null for anything that is not a recognised payload. An
        /// empty file parses to null rather than throwing; a null return
        /// means "whole marker unknown", which must keep the restriction.
        /// </summary>
        public static DegradedMarkerPayload? TryParse(string? raw)
        {
            // A blank or whitespace-only body returns null without calling the deserializer.
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }
            try
            {
                // The JSON literal "null" also yields null. Properties that are absent keep their
                // defaults, so Resolved reads as false.
                return JsonSerializer.Deserialize<DegradedMarkerPayload>(raw);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
