/*
 * Reports a service start failure: ShowStartFailureAsync builds a translated title and summary,
 * then hands BuildMessage's text to the ShowDialog delegate, which by default opens a
 * DialogService error dialog.
 */
using VelraNo.Dialog;
using VelraNo.ServiceProcessManager;

namespace VelraNo.Helpers;

public static class ServiceFailureReporter
{
    public static Task ShowStartFailureAsync(string serviceName, ServiceOperationResult result)
    {
        var title = LanguageManager.GetTranslatedText("Service Error");
        if (string.IsNullOrWhiteSpace(title))
            title = "Service Error";

        var summary = LanguageManager.GetTranslatedText("Service failed to start") + ": " + serviceName;
        return ShowDialog(BuildMessage(serviceName, result), title, summary);
    }

    internal static string BuildMessage(string serviceName, ServiceOperationResult result)
    {
        var builder = new System.Text.StringBuilder();

        // Blank or missing texts become null, so a null result and whitespace-only fields are
        // treated alike.
        var errorMessage = string.IsNullOrWhiteSpace(result?.ErrorMessage) ? null : result.ErrorMessage.Trim();
        var standardError = string.IsNullOrWhiteSpace(result?.ServiceStandardError) ? null : result.ServiceStandardError.Trim();

        if (errorMessage == null && standardError == null)
            return LanguageManager.GetTranslatedText("Service failed to start") + ": " + serviceName;

        if (errorMessage != null)
            builder.AppendLine(errorMessage);

        if (standardError != null && !string.Equals(standardError, errorMessage, System.StringComparison.Ordinal))
        {
            // Standard error is added only when the error message doesn't already contain it; for
            // example, message "Exit 1: port busy" with stderr "port busy" yields just the
            // message.
            if (errorMessage == null || !errorMessage.Contains(standardError, System.StringComparison.Ordinal))
            {
                if (builder.Length > 0)
                    builder.AppendLine();
                builder.AppendLine(standardError);
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// The dialog handler is settable, so it can be replaced; ShowStartFailureAsync returns its
    /// task.
    /// </summary>
    internal static Func<string, string, string, Task> ShowDialog { get; set; } =
        static (message, title, summary) => new DialogService().ShowError(message, title, summary);
}
