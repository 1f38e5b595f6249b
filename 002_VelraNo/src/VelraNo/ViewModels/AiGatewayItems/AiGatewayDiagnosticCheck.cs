using Avalonia.Media;
using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Display model for one AI gateway diagnostic check.
/// </summary>
public sealed class AiGatewayDiagnosticCheck
{
    /// <summary>
    /// Status starts as "Unknown", which matches neither the normal nor the error slugs, so an
    /// unset check shows as Unknown with the grey brush.
    /// </summary>
    private readonly string _name = "";
    private readonly string _status = "Unknown";
    private readonly string _detail = "";
    private readonly string _evidence = "";

    /// <summary>
    /// Gets localized check name.
    /// </summary>
    public string Name { get => _name; init => _name = value; }

    /// <summary>
    /// Gets runtime status string.
    /// </summary>
    public string Status { get => _status; init => _status = value; }

    /// <summary>
    /// Gets localized check detail.
    /// </summary>
    public string Detail { get => _detail; init => _detail = value; }

    /// <summary>
    /// Gets localized sanitized evidence.
    /// </summary>
    public string Evidence { get => _evidence; init => _evidence = value; }

    /// <summary>
    /// Gets a value indicating whether this check concerns a channel.
    /// </summary>
    public bool IsChannelCheck { get; init; }

    /// <summary>
    /// Gets whether this row has an actionable button.
    /// </summary>
    public bool HasAction => IsChannelCheck;

    /// <summary>
    /// Gets action button text.
    /// </summary>
    public string ActionText =>
        LanguageManager.GetTranslatedText(IsChannelCheck ? "ai_gateway_channel_test_server" : "ai_gateway_server_diagnostics");

    /// <summary>
    /// Gets a value indicating whether the check passed or is intentionally on standby.
    /// </summary>
    public bool IsNormal =>
        Status is "ok" or "success" or "configured" or "active";

    /// <summary>
    /// Gets normalized status slug.
    /// </summary>
    public string State =>
        IsNormal ? "Normal" : Status is "failed" or "error" or "not_configured" or "unreachable" ? "Error" : "Unknown";

    /// <summary>
    /// Gets translated status text.
    /// </summary>
    public string StatusText => LanguageManager.GetTranslatedText("ai_gateway_status_" + State);

    /// <summary>
    /// Gets status brush.
    /// </summary>
    public IBrush StatusBrush =>
        Brush.Parse(State == "Normal" ? "#17C27F" : State == "Error" ? "#F5004B" : "#8B95AA");
}
