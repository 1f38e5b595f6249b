using System;
using System.Collections.Generic;
using System.Text;

namespace VelraNo.Services;

/// <summary>
/// Format-preserving line editor for TOML config files. A line-based scan and an
/// in-place patch keep comments, key order, blank lines and any other tables
/// untouched.
/// </summary>
public static class TomlServerEditor
{
    /// <summary>
    /// Replace (or insert) [mcp_servers.{key}] with command = "{exePath}".
    /// </summary>
    public static string UpsertVelranoTable(string original, string key, string exePath)
    {
        // The key is inserted verbatim, so the header matches only a file line that is identical
        // to this text after trimming.
        string header = "[mcp_servers." + key + "]";
        var lines = SplitKeepEndings(original);
        var (start, end) = FindTable(lines, header);

        string newTable = BuildTableBlock(header, exePath);

        var sb = new StringBuilder();
        if (start < 0)
        {
            // Append at the end (with a separating blank line if the tail
            // wasn't empty)
            sb.Append(original);
            // Example: "a = 1" becomes "a = 1\n\n[mcp_servers.k]\n...", with one blank line
            // between. An empty file gets just the table, with no leading blank line.
            if (original.Length > 0 && !EndsWithNewline(original))
                sb.Append('\n');
            if (original.Length > 0) sb.Append('\n');
            sb.Append(newTable);
        }
        else
        {
            // The whole old range, from the header up to the next header, is replaced. Extra keys,
            // comments and blank lines inside it are dropped, and args is always reset to [].
            for (int i = 0; i < start; i++) sb.Append(lines[i]);
            sb.Append(newTable);
            for (int i = end; i < lines.Count; i++) sb.Append(lines[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Remove [mcp_servers.{key}] only if its `command` exactly equals exePath.
    /// Preserves third-party entries with different commands.
    /// </summary>
    public static string RemoveVelranoTableIfCommandMatches(string original, string key, string exePath)
    {
        string header = "[mcp_servers." + key + "]";
        var lines = SplitKeepEndings(original);
        var (start, end) = FindTable(lines, header);
        if (start < 0) return original;           // nothing to remove

        if (!TableHasCommand(lines, start, end, exePath))
            return original;                      // command doesn't match → leave alone

        // Drop one trailing blank line if present, so the file doesn't end
        // up with a stray gap.
        int cutTo = end;
        if (cutTo < lines.Count && IsBlank(lines[cutTo])) cutTo++;

        var sb = new StringBuilder();
        for (int i = 0; i < start; i++) sb.Append(lines[i]);
        for (int i = cutTo; i < lines.Count; i++) sb.Append(lines[i]);
        return sb.ToString();
    }

    /// <summary>
    /// True when [mcp_servers.{key}] is present and its command exactly equals exePath.
    /// </summary>
    public static bool HasVelranoTableWithCommand(string text, string key, string exePath)
    {
        string header = "[mcp_servers." + key + "]";
        var lines = SplitKeepEndings(text);
        var (start, end) = FindTable(lines, header);
        if (start < 0) return false;
        return TableHasCommand(lines, start, end, exePath);
    }

    /// <summary>
    /// Return the `command` value from [mcp_servers.{key}] as plain text, or null
    /// when the table or the field is missing. String values have surrounding
    /// quotes stripped and escape sequences (\" \\) unescaped. Non-string values
    /// (rare under [mcp_servers.*]) are returned raw.
    /// </summary>
    public static string ReadVelranoCommand(string text, string key)
    {
        string header = "[mcp_servers." + key + "]";
        var lines = SplitKeepEndings(text);
        var (start, end) = FindTable(lines, header);
        if (start < 0) return null;
        // Only the first `command` line in the table is read. Comment lines are skipped.
        for (int i = start + 1; i < end; i++)
        {
            string t = lines[i].Trim();
            if (t.StartsWith("#", StringComparison.Ordinal)) continue;
            int eq = t.IndexOf('=');
            if (eq < 0) continue;
            if (t.Substring(0, eq).Trim() != "command") continue;
            return UnquoteTomlString(t.Substring(eq + 1).Trim());
        }
        return null;
    }

    // ─── Top-level scalar field (e.g. model_provider = "anthropic") ─────────

    public static string ReadTopLevelString(string text, string key)
    {
        var lines = SplitKeepEndings(text);
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            // Stop at the first table header, because keys after it belong to that table and not
            // to the top level.
            if (trimmed.StartsWith("[", StringComparison.Ordinal)) break;
            // This matches any value type. A non-string value comes back as written.
            if (TryParseStringKeyValue(trimmed, key, out string raw))
                return UnquoteTomlString(raw);
        }
        return null;
    }

    /// <summary>
    /// Set or insert `key = "value"` at top level (before any [table header]).
    /// </summary>
    public static string UpsertTopLevelString(string text, string key, string value)
    {
        var lines = SplitKeepEndings(text);
        string replacement = key + " = " + QuoteTomlString(value);

        int firstTable = lines.Count;
        for (int i = 0; i < lines.Count; i++)
        {
            string trimmed = lines[i].Trim();
            if (trimmed.StartsWith("[", StringComparison.Ordinal)) { firstTable = i; break; }
            if (TryParseStringKeyValue(trimmed, key, out _))
            {
                // Keep the replaced line's own ending, so CRLF lines stay CRLF and an unterminated
                // last line stays unterminated.
                string ending = lines[i].EndsWith("\r\n", StringComparison.Ordinal) ? "\r\n"
                              : lines[i].EndsWith("\n", StringComparison.Ordinal)   ? "\n"
                              : "";
                lines[i] = replacement + ending;
                return Reassemble(lines);
            }
        }
        // Only the last split line can lack a newline, so this fires only when there is no header
        // and the text doesn't end in one. Example: "a = 1" becomes "a = 1\nkey = \"v\"\n".
        if (firstTable > 0 && !EndsWithNewline(lines[firstTable - 1]))
            lines[firstTable - 1] += "\n";
        // The key goes just before the first header, or at the end when there is none. It always
        // ends in \n, even in a CRLF file. Empty text gives only this line.
        lines.Insert(firstTable, replacement + "\n");
        return Reassemble(lines);
    }

    public static string RemoveTopLevelKey(string text, string key)
    {
        var lines = SplitKeepEndings(text);
        for (int i = 0; i < lines.Count; i++)
        {
            string trimmed = lines[i].Trim();
            if (trimmed.StartsWith("[", StringComparison.Ordinal)) break;
            if (TryParseStringKeyValue(trimmed, key, out _))
            {
                // Only the first matching top-level line is removed, together with its line
                // ending.
                lines.RemoveAt(i);
                return Reassemble(lines);
            }
        }
        return text;
    }

    // ─── Per-provider table fields (e.g. [model_providers.anthropic]) ───────

    public static string ReadProviderField(string text, string providerId, string field)
    {
        string header = ProviderHeader(providerId);
        var lines = SplitKeepEndings(text);
        var (start, end) = FindTable(lines, header);
        if (start < 0) return null;
        for (int i = start + 1; i < end; i++)
        {
            if (TryParseStringKeyValue(lines[i].Trim(), field, out string raw))
                return UnquoteTomlString(raw);
        }
        return null;
    }

    public static string UpsertCodexProviderTable(
        string original, string providerId, string baseUrl, string token)
    {
        string header = ProviderHeader(providerId);
        var lines = SplitKeepEndings(original);
        var (start, end) = FindTable(lines, header);

        // Replacing rewrites the provider table from scratch, so keys not written by
        // BuildProviderBlock are lost.
        string block = BuildProviderBlock(header, baseUrl, token);

        var sb = new StringBuilder();
        if (start < 0)
        {
            sb.Append(original);
            if (original.Length > 0 && !EndsWithNewline(original)) sb.Append('\n');
            if (original.Length > 0) sb.Append('\n');
            sb.Append(block);
        }
        else
        {
            for (int i = 0; i < start; i++) sb.Append(lines[i]);
            sb.Append(block);
            for (int i = end; i < lines.Count; i++) sb.Append(lines[i]);
        }
        return sb.ToString();
    }

    public static string RemoveProviderTable(string original, string providerId)
    {
        string header = ProviderHeader(providerId);
        var lines = SplitKeepEndings(original);
        var (start, end) = FindTable(lines, header);
        if (start < 0) return original;

        int cutTo = end;
        if (cutTo < lines.Count && IsBlank(lines[cutTo])) cutTo++;

        var sb = new StringBuilder();
        for (int i = 0; i < start; i++) sb.Append(lines[i]);
        for (int i = cutTo; i < lines.Count; i++) sb.Append(lines[i]);
        return sb.ToString();
    }

    private static string ProviderHeader(string providerId) => "[model_providers." + providerId + "]";

    // ─── Generic TOML table helpers (file-agnostic) ─────────────────────────

    /// <summary>Read a string-typed field inside the table whose header line exactly equals <paramref name="header"/>.</summary>
    public static string ReadTableField(string text, string header, string field)
    {
        var lines = SplitKeepEndings(text);
        var (start, end) = FindTable(lines, header);
        if (start < 0) return null;
        for (int i = start + 1; i < end; i++)
        {
            if (TryParseStringKeyValue(lines[i].Trim(), field, out string raw))
                return UnquoteTomlString(raw);
        }
        return null;
    }

    /// <summary>Replace (or insert) the table whose header line equals <paramref name="header"/>; <paramref name="body"/> is the verbatim inside text (a trailing newline is added when missing).</summary>
    public static string UpsertTable(string original, string header, string body)
    {
        var lines = SplitKeepEndings(original);
        var (start, end) = FindTable(lines, header);

        // The header line always ends in \n whatever the file uses. An empty body gives
        // "header\n\n": the header plus one blank line.
        string block = header + "\n" + body;
        if (!EndsWithNewline(body)) block += "\n";

        var sb = new StringBuilder();
        if (start < 0)
        {
            sb.Append(original);
            if (original.Length > 0 && !EndsWithNewline(original)) sb.Append('\n');
            if (original.Length > 0) sb.Append('\n');
            sb.Append(block);
        }
        else
        {
            for (int i = 0; i < start; i++) sb.Append(lines[i]);
            sb.Append(block);
            for (int i = end; i < lines.Count; i++) sb.Append(lines[i]);
        }
        return sb.ToString();
    }

    public static string RemoveTable(string original, string header)
    {
        var lines = SplitKeepEndings(original);
        var (start, end) = FindTable(lines, header);
        if (start < 0) return original;

        int cutTo = end;
        if (cutTo < lines.Count && IsBlank(lines[cutTo])) cutTo++;

        var sb = new StringBuilder();
        for (int i = 0; i < start; i++) sb.Append(lines[i]);
        for (int i = cutTo; i < lines.Count; i++) sb.Append(lines[i]);
        return sb.ToString();
    }

    // ─── TOML primitives ────────────────────────────────────────────────────

    private static string BuildTableBlock(string header, string exePath)
    {
        var sb = new StringBuilder();
        sb.Append(header).Append('\n');
        sb.Append("command = ").Append(QuoteTomlString(exePath)).Append('\n');
        sb.Append("args = []\n");
        return sb.ToString();
    }

    private static string BuildProviderBlock(string header, string baseUrl, string token)
    {
        var sb = new StringBuilder();
        sb.Append(header).Append('\n');
        sb.Append("name = \"VelraNo\"\n");
        sb.Append("base_url = ").Append(QuoteTomlString(baseUrl)).Append('\n');
        sb.Append("wire_api = \"responses\"\n");
        sb.Append("env_key = \"ANTHROPIC_API_KEY\"\n");
        sb.Append("experimental_bearer_token = ").Append(QuoteTomlString(token)).Append('\n');
        return sb.ToString();
    }

    /// <summary>
    /// Split a trimmed `key = value` line and return the raw value in
    /// <paramref name="value"/> when the key matches. Empty and comment lines
    /// never match.
    /// </summary>
    private static bool TryParseStringKeyValue(string trimmedLine, string key, out string value)
    {
        value = "";
        if (trimmedLine.Length == 0 || trimmedLine.StartsWith("#", StringComparison.Ordinal))
            return false;
        int eq = trimmedLine.IndexOf('=');
        if (eq < 0) return false;
        if (trimmedLine.Substring(0, eq).Trim() != key) return false;
        value = trimmedLine.Substring(eq + 1).Trim();
        return true;
    }

    /// <summary>
    /// Backslashes must be doubled before quotes are escaped. In the other order, the backslash
    /// added for each quote would be doubled too. Example: C:\x becomes "C:\\x".
    /// </summary>
    private static string QuoteTomlString(string value)
        => '"' + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + '"';

    private static string Reassemble(List<string> lines)
    {
        var sb = new StringBuilder();
        foreach (var line in lines) sb.Append(line);
        return sb.ToString();
    }

    /// <summary>
    /// Find the table whose header line equals <paramref name="header"/>.
    /// Returns (-1, -1) if absent. Otherwise start = line index of header,
    /// end = first line index of the next [table] header (or lines.Count).
    /// </summary>
    private static (int start, int end) FindTable(List<string> lines, string header)
    {
        int start = -1;
        for (int i = 0; i < lines.Count; i++)
        {
            // The first exact match wins. A header with inner spaces or a trailing comment is not
            // found, and the upsert methods then append a second table.
            if (lines[i].Trim() == header) { start = i; break; }
        }
        if (start < 0) return (-1, -1);

        // Blank lines and comments just before the next header fall inside this range, so they go
        // with the table on replace or remove.
        int end = lines.Count;
        for (int i = start + 1; i < lines.Count; i++)
        {
            string t = lines[i].Trim();
            // Stop at any next TOML header (single [table]; array-of-tables
            // [[table]] starts with '[' too, which conservatively ends the
            // current block — safe either way).
            if (t.StartsWith("[", StringComparison.Ordinal)) { end = i; break; }
        }
        return (start, end);
    }

    private static bool TableHasCommand(List<string> lines, int start, int end, string exePath)
    {
        for (int i = start + 1; i < end; i++)
        {
            string t = lines[i].Trim();
            if (t.StartsWith("#", StringComparison.Ordinal)) continue;
            int eq = t.IndexOf('=');
            if (eq < 0) continue;
            string key = t.Substring(0, eq).Trim();
            if (key != "command") continue;
            string valueRaw = t.Substring(eq + 1).Trim();
            string value = UnquoteTomlString(valueRaw);
            // Comparison ignores letter case, so a command differing from exePath only in case
            // still counts as a match.
            if (value != null && EqualEnough(value, exePath)) return true;
        }
        return false;
    }

    /// <summary>
    /// Strip surrounding double quotes from a TOML basic string and convert the
    /// escape sequences back to plain text. A value that isn't a quoted string
    /// is returned unchanged.
    /// </summary>
    private static string UnquoteTomlString(string raw)
    {
        // Only double-quoted strings are unwrapped. Escapes other than \\ and \" stay as written,
        // and single-quoted values keep their quotes.
        if (raw.Length >= 2 && raw[0] == '"' && raw[raw.Length - 1] == '"')
            return raw.Substring(1, raw.Length - 2)
                .Replace("\\\\", "\\")
                .Replace("\\\"", "\"");
        return raw;
    }

    private static bool EqualEnough(string a, string b)
        => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Split text into lines while preserving the terminating "\n" or "\r\n".
    /// </summary>
    private static List<string> SplitKeepEndings(string s)
    {
        // The text is split only on \n, so \r\n stays intact at the end of each line and
        // concatenating the list reproduces the input exactly. Example: "a\r\nb" gives ["a\r\n",
        // "b"]. Empty input gives an empty list.
        var lines = new List<string>();
        int start = 0;
        int n = s.Length;
        for (int i = 0; i < n; i++)
        {
            char c = s[i];
            if (c == '\n')
            {
                lines.Add(s.Substring(start, i - start + 1));
                start = i + 1;
            }
        }
        // A final line without a newline is kept as its own entry.
        if (start < n) lines.Add(s.Substring(start));
        return lines;
    }

    private static bool IsBlank(string line) => line.Trim().Length == 0;

    /// <summary>
    /// A trailing lone \r also counts, so callers add no \n after it.
    /// </summary>
    private static bool EndsWithNewline(string s)
        => s.Length > 0 && (s[s.Length - 1] == '\n' || s[s.Length - 1] == '\r');
}
