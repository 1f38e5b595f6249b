using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;

namespace VelraNo.Models
{
    /// <summary>
    /// Content of an nginx rewrite rule as stored in Templates.Template (JSON): the server-context part,
    /// the location part and the paths that keep their own PHP handling.
    /// Apache and Caddy rules are stored as plain text.
    /// </summary>
    public class RewriteRuleContent
    {
        private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };

        public string Server { get; set; } = string.Empty;

        public string Location { get; set; } = string.Empty;

        public List<string> SpecialPhpPaths { get; set; } = new();

        /// <summary>
        /// Reads a stored nginx rule. False when the text is not a JSON object of this shape.
        /// </summary>
        public static bool TryParseJson(string? json, [NotNullWhen(true)] out RewriteRuleContent? content)
        {
            content = null;
            if (string.IsNullOrWhiteSpace(json) || !json.TrimStart().StartsWith('{'))
            {
                return false;
            }

            try
            {
                var parsed = JsonSerializer.Deserialize<RewriteRuleContent>(json, ReadOptions);
                if (parsed == null)
                {
                    return false;
                }

                parsed.Server ??= string.Empty;
                parsed.Location ??= string.Empty;
                parsed.SpecialPhpPaths ??= new List<string>();
                content = parsed;
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Brings nginx rule text into the stored JSON form: unified line ends, trimmed parts, clean path list.
        /// Plain text (not JSON) becomes the location part.
        /// </summary>
        public static string NormalizeNginxContent(string content)
        {
            if (!TryParseJson(content, out var parsed))
            {
                parsed = new RewriteRuleContent { Location = content ?? string.Empty };
            }

            var normalized = new RewriteRuleContent
            {
                Server = NormalizeText(parsed.Server),
                Location = NormalizeText(parsed.Location),
                SpecialPhpPaths = parsed.SpecialPhpPaths
                    .Where(path => path != null)
                    .Select(path => path.Trim())
                    .Where(path => path.Length > 0)
                    .Distinct(StringComparer.Ordinal)
                    .ToList(),
            };

            return JsonSerializer.Serialize(normalized);
        }

        private static string NormalizeText(string? text)
            => (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Trim();
    }
}
