using System.Text.RegularExpressions;

namespace VelraNo.Services;

/// <summary>
/// Validates database identifiers (database/schema/role names) so they can only
/// contain a safe character set.
/// </summary>
public static class DatabaseIdentifierValidator
{
    /// <summary>
    /// First character must be a letter or digit, so "_x" fails; \z, unlike $, rejects a trailing
    /// newline.
    /// </summary>
    private static readonly Regex IdentifierPattern = new(
        @"^[a-zA-Z0-9][a-zA-Z0-9_]*\z", RegexOptions.Compiled);

    private static readonly char[] ForbiddenChars =
    {
        '\'', '"', '`', '\\', ';', '$', '\n', '\r', '&', '|', '<', '>'
    };

    /// <summary>True when the identifier is non-empty, bounded, and matches the
    /// identifier pattern.</summary>
    public static bool IsValidIdentifier(string? s)
    {
        // Length is checked before the regex, so at most 64 characters are matched.
        return !string.IsNullOrEmpty(s) && s.Length <= 64 && IdentifierPattern.IsMatch(s);
    }

    /// <summary>
    /// Rejects passwords that are too long or contain characters that could
    /// break out of a quoted SQL literal or a shell argument.
    /// A null password is accepted.
    /// </summary>
    public static bool IsSafePassword(string? s)
    {
        if (s == null) return true;
        // Over 128 characters fails before any character scan.
        if (s.Length > 128) return false;

        // Reject quotes, backslash, shell metacharacters and line breaks.
        foreach (var c in ForbiddenChars)
        {
            if (s.IndexOf(c) >= 0) return false;
        }

        return true;
    }
}
