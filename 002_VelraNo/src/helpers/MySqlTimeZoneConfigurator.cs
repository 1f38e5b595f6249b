using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelraNo.Utils;

namespace VelraNo.Helpers;

/// <summary>
/// Keeps MySQL's global default time zone aligned with the host system's
/// offset when our bundled my.ini is written or regenerated.
///
/// Why this exists: MySQL's TIMESTAMP columns are stored in UTC, and the
/// conversion to/from a session-visible wall-clock string is controlled by
/// session time_zone. Clients that inherit GLOBAL time_zone would otherwise
/// see timestamps shifted by the host offset on a non-UTC machine. Writing
/// "default-time-zone = '+08:00'" under [mysqld] makes the server resolve
/// GLOBAL time_zone to that fixed offset at startup, so every new session
/// sees host-local wall-clock — independent of whether any named-zone tables
/// have been loaded yet.
/// </summary>
public static class MySqlTimeZoneConfigurator
{
    public const string AutoMarker = "# velrano-auto-timezone";

    /// <summary>
    /// Formats the offset in effect at the given moment as sign plus hh:mm, so daylight saving is
    /// reflected. For example, minus five and a half hours becomes "-05:30"; Duration() drops the
    /// sign so the minus is not printed twice.
    /// </summary>
    public static string GetUtcOffset(TimeZoneInfo timeZone, DateTimeOffset moment)
    {
        var offset = timeZone.GetUtcOffset(moment);
        var sign = offset < TimeSpan.Zero ? '-' : '+';
        var abs = offset.Duration();
        return $"{sign}{abs.Hours:00}:{abs.Minutes:00}";
    }

    public static string GetCurrentUtcOffset()
    {
        return GetUtcOffset(TimeZoneInfo.Local, DateTimeOffset.Now);
    }

    /// <summary>
    /// Ensures the [mysqld] section contains default-time-zone = '&lt;utcOffset&gt;'.
    /// Returns the (possibly modified) file content; it is returned unchanged
    /// when the user already owns the directive.
    /// </summary>
    public static string EnsureDefaultTimeZone(string content, string utcOffset)
    {
        ArgumentNullException.ThrowIfNull(content);

        // A single CRLF anywhere makes the whole output use CRLF, because the split lines are
        // rejoined with one ending.
        var lineEnding = content.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        var desired = $"default-time-zone = '{utcOffset}' {AutoMarker}";

        var lines = content.Split(["\r\n", "\n"], StringSplitOptions.None).ToList();

        int foundAt = -1;
        // Scanning continues past marked lines, so when several marked lines exist only the last
        // one is rewritten.
        for (int i = 0; i < lines.Count; i++)
        {
            if (!DirectiveRegex.IsMatch(lines[i])) continue;

            // If the directive already exists with our marker, just bring it
            // up to the latest computed offset (no-op when already equal).
            // If it exists WITHOUT our marker, the user owns it — leave it
            // alone. Order matters: that user-line may sit *before* our
            // auto-marker line (e.g. user has a pre-existing 'default-time-zone
            // = "+08:00"' under [mysqld], and we previously inserted our marker
            // line right after their line), so we cannot blindly overwrite at
            // the first match.
            if (!lines[i].Contains(AutoMarker, StringComparison.Ordinal))
            {
                return content;
            }
            foundAt = i;
        }

        if (foundAt >= 0)
        {
            lines[foundAt] = desired;
            return string.Join(lineEnding, lines);
        }

        // Inserting right after the header keeps the directive inside [mysqld] rather than in a
        // later section.
        var mysqldIdx = lines.FindIndex(l =>
            l.TrimStart().StartsWith("[mysqld]", StringComparison.OrdinalIgnoreCase));
        if (mysqldIdx >= 0)
        {
            lines.Insert(mysqldIdx + 1, desired);
            return string.Join(lineEnding, lines);
        }

        // With no [mysqld] section, one is appended, adding a line break first only when the
        // content does not already end with one.
        var trailingLineBreak = content.EndsWith(lineEnding, StringComparison.Ordinal) ? string.Empty : lineEnding;
        return content + trailingLineBreak + "[mysqld]" + lineEnding + desired + lineEnding;
    }

    public static async Task<bool> EnsureMyIniDefaultTimeZoneAsync(string myIniPath)
    {
        try
        {
            if (string.IsNullOrEmpty(myIniPath) || !File.Exists(myIniPath))
            {
                return false;
            }

            var content = await File.ReadAllTextAsync(myIniPath);
            var updated = EnsureDefaultTimeZone(content, GetCurrentUtcOffset());
            // An unchanged result means no write, so the return value tells callers whether the
            // file was actually modified.
            if (string.Equals(content, updated, StringComparison.Ordinal))
            {
                return false;
            }

            await File.WriteAllTextAsync(myIniPath, updated);
            DebugLog.Log($"MySQL default-time-zone set to {GetCurrentUtcOffset()} in {myIniPath}");
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Failed to update MySQL default-time-zone in {myIniPath}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Matches dash or underscore spellings in any case. Lines starting with '#' do not match, so
    /// commented-out directives are ignored.
    /// </summary>
    private static readonly Regex DirectiveRegex = new(
        @"^\s*default[\-_]time[\-_]zone\s*=",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
}
