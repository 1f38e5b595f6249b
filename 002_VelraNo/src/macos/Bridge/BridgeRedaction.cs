using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services.Bridge
{
    /// Secret-stripping helper for structured-config payloads.
    /// `Redact(JsonNode)` replaces every value whose key is sensitive
    /// with the redaction mask.
    public static class BridgeRedaction
    {
        public const string Mask = "***";

        /// True when the key, its normalised form, one of its word tokens, or
        /// two adjacent tokens joined together is in the sensitive set and
        /// not explicitly excluded.
        public static bool IsSensitiveKey(string key)
        {
            // Normalising joins separated spellings, e.g. "Max-Retries" becomes "maxretries".
            var normalized = NormalizeKey(key);
            // Exact-match guards first.
            if (IsExplicitNonSensitive.Contains(normalized)) return false;
            if (IsSensitive.Contains(normalized)) return true;

            // Component-wise check: any single token that lands
            // in the set masks the value.
            var tokens = SplitWords(key);
            foreach (var token in tokens)
            {
                if (IsSensitive.Contains(token)) return true;
            }
            // Two-token concatenation pass.
            if (tokens.Count >= 2)
            {
                for (int i = 0; i < tokens.Count - 1; i++)
                {
                    // Adjacent pairs catch markers split across words, e.g. ["max", "retry",
                    // "count"] gives "maxretry" and "retrycount".
                    var joined = tokens[i] + tokens[i + 1];
                    if (IsExplicitNonSensitive.Contains(joined)) continue;
                    if (IsSensitive.Contains(joined)) return true;
                }
            }

            return false;
        }

        /// Recursively walk a <see cref="JsonNode"/>, replacing every value
        /// whose owning key matches <see cref="IsSensitiveKey(string)"/>
        /// with the redaction mask. Arrays and nested objects are preserved;
        /// child nodes are cloned before being placed in the new tree.
        public static JsonNode? Redact(JsonNode? value)
        {
            switch (value)
            {
                case JsonObject obj:
                {
                    var redacted = new JsonObject();
                    foreach (var kvp in obj)
                    {
                        // A sensitive key's whole value is replaced, including objects and arrays,
                        // and its subtree is not walked.
                        redacted[kvp.Key] = IsSensitiveKey(kvp.Key)
                            ? JsonValue.Create(daa.eqy.aVm())
                            : Redact(kvp.Value?.DeepClone());
                    }
                    return redacted;
                }
                case JsonArray arr:
                {
                    var redacted = new JsonArray();
                    foreach (var item in arr)
                    {
                        redacted.Add(Redact(item?.DeepClone()));
                    }
                    return redacted;
                }
                default:
                    // A null stays null, and scalars are returned as copies so the result shares
                    // no nodes with the input.
                    return value?.DeepClone();
            }
        }

        /// Lower-case the key and strip every non-letter / non-digit
        /// character.
        private static string NormalizeKey(string key)
        {
            var lower = key.ToLowerInvariant();
            // char.IsLetterOrDigit is Unicode-aware, so non-ASCII letters and digits are kept.
            var chars = lower.Where(c => char.IsLetterOrDigit(c)).ToArray();
            return new string(chars);
        }

        /// Word-boundary split of an identifier into lower-cased tokens. Splits
        /// on every non-letter-or-digit character AND on every uppercase
        /// letter that follows a lower-case letter or digit.
        public static List<string> SplitWords(string s)
        {
            var output = new List<string>();
            var buffer = new StringBuilder();
            var lastWasLowerOrDigit = false;
            foreach (var raw in s)
            {
                if (char.IsLetterOrDigit(raw))
                {
                    // Splits only on a lower-case-or-digit to upper-case step: "userID" gives
                    // "user", "id"; "abc2Def" gives "abc2", "def"; "HTTPServer" stays
                    // "httpserver".
                    if (char.IsUpper(raw)
                        && lastWasLowerOrDigit
                        && buffer.Length > 0)
                    {
                        output.Add(buffer.ToString().ToLowerInvariant());
                        buffer.Clear();
                    }
                    buffer.Append(raw);
                    lastWasLowerOrDigit = char.IsLower(raw) || char.IsDigit(raw);
                }
                else
                {
                    // The length check keeps runs of separators from producing empty tokens.
                    if (buffer.Length > 0)
                    {
                        output.Add(buffer.ToString().ToLowerInvariant());
                        buffer.Clear();
                    }
                    lastWasLowerOrDigit = false;
                }
            }
            if (buffer.Length > 0)
            {
                output.Add(buffer.ToString().ToLowerInvariant());
            }
            return output;
        }

        /// Sensitive-marker set.
        static readonly HashSet<string> IsSensitive = new HashSet<string>() {
            daa.eqy.aVN(), daa.eqy.aVn(), daa.eqy.aVO(), daa.eqy.ahg(), daa.eqy.aVo(),
            daa.eqy.aVP(), daa.eqy.aVp(), daa.eqy.aVQ(), daa.eqy.aVq(), daa.eqy.aVR(),
            daa.eqy.aVr(), daa.eqy.aVS(), daa.eqy.aVs()
        };

        /// Explicit non-sensitive keys that would otherwise match
        /// <see cref="IsSensitive"/>.
        static readonly HashSet<string> IsExplicitNonSensitive = new HashSet<string>() {
            daa.eqy.aVT()
        };
    }
}
