using System;
using System.Text;
using VelraNo.Helpers;

namespace VelraNo.Utils;

/// <summary>
/// Formats the dialog body a user sees when the MySQL-family initialization flow cannot
/// finish.
///
/// <para>
/// The body deliberately says whether the run left the data directory behind.
/// </para>
/// </summary>
public static class DatabaseInitFailureReport
{
    public static string Build(string serviceName, string dataDirectory, string? backupDirectory,
        string? underlyingError, bool residueLeft)
    {
        var builder = new StringBuilder();
        builder.AppendLine(Format("DatabaseInitFailure_FailedAtStep", serviceName));
        builder.AppendLine();
        builder.AppendLine(Format("DatabaseInitFailure_DatasetPath", dataDirectory));
        // The backup line appears only when a backup directory was given.
        if (!string.IsNullOrWhiteSpace(backupDirectory))
        {
            builder.AppendLine(Format("DatabaseInitFailure_BackupCopy", backupDirectory!));
        }
        builder.AppendLine();
        // The untouched wording takes no argument, so it skips Format and is translated directly.
        builder.AppendLine(residueLeft
            ? Format("DatabaseInitFailure_DatasetLeft", dataDirectory)
            : LanguageManager.GetTranslatedText("DatabaseInitFailure_DatasetUntouched"));
        // The details section appears only for a non-blank error. It is trimmed so trailing
        // newlines add no blank lines.
        if (!string.IsNullOrWhiteSpace(underlyingError))
        {
            builder.AppendLine();
            builder.AppendLine(LanguageManager.GetTranslatedText("DatabaseInitFailure_Details"));
            builder.AppendLine(underlyingError!.Trim());
        }
        return builder.ToString();
    }

    /// <summary>
    /// Falls back to the bare value when the translation is empty, which degrades to a
    /// slightly ugly body rather than an empty one.
    ///
    /// <para>
    /// A template with no placeholder at all gets the value appended instead. String.Format
    /// ignores a supplied argument it has no slot for, so a locale string missing its {0}
    /// would render as plain text and lose the diagnostic entirely.
    /// </para>
    /// </summary>
    private static string Format(string key, string value)
    {
        var template = LanguageManager.GetTranslatedText(key);
        if (string.IsNullOrWhiteSpace(template))
        {
            // A blank translation falls back to the bare value, so the body still shows the path
            // or name.
            return value;
        }
        if (!template.Contains("{0}", StringComparison.Ordinal))
        {
            // A template with no placeholder gets the value appended after a space.
            return template + " " + value;
        }
        return string.Format(template, value);
    }
}
