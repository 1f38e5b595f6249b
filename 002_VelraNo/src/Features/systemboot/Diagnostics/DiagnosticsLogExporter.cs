/*
 * Turns a sequence of diagnostic results into plain text for the clipboard. Each result gets a
 * title row with its translated name centred between runs of '=', then one Key, colon, Value line
 * per detail, with warnings marked by a trailing asterisk. A blank line follows each block.
 */
using System.Collections.Generic;
using System.Text;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics;

/// <summary>
/// Pure text builder for the activity-log clipboard copy. Each category
/// title is centred in a single '=' delimiter row, followed by its details.
/// </summary>
public static class DiagnosticsLogExporter
{
    private const int TitleDelimiterTotalWidth = 80;
    private const char TitleDelimiterChar = '=';

    public static string Export(IEnumerable<DiagnosticResult> results)
    {
        var sb = new StringBuilder();
        var emittedAny = false;

        foreach (var result in results)
        {
            emittedAny = true;
            var name = LanguageManager.GetTranslatedText(result.Name);
            var title = $" {name} ";
            // Worked example: an 11-character title leaves a pad of 69, so pre is 34 and post is
            // 35. An odd pad always puts the extra character after the title.
            var pad = TitleDelimiterTotalWidth - title.Length;
            var pre = pad / 2;
            var post = pad - pre;

            sb.Append(new string(TitleDelimiterChar, pre));
            sb.Append(title);
            sb.AppendLine(new string(TitleDelimiterChar, post));

            foreach (var detail in result.Details)
            {
                sb.Append(detail.Key);
                sb.Append(JoinableTitleChar.WIDE_ASCII_COLON);
                sb.Append(detail.Value);
                if (detail.IsWarning)
                {
                    sb.Append(" *");
                }
                sb.AppendLine();
            }
            sb.AppendLine();
        }

        return emittedAny ? sb.ToString() : string.Empty;
    }
}
