/*
 * Holds the outcome of a client setup run for display: the mode text, a channel summary, one line
 * per client, and the first-request and allowance verification flags. Its computed properties turn
 * these into translated status, badge and failure texts through LanguageManager.
 */
using System.Collections.Generic;
using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed record AiGatewayClientSetupReceipt(
    string ModeText,
    string ChannelSummary,
    IReadOnlyList<AiGatewayClientSetupReceiptLine> Clients,
    bool FirstRequestVerified = false,
    bool AllowanceVerified = false,
    string? FirstRequestFailureCode = null,
    IReadOnlyList<string>? FirstRequestFailureSuggestedActions = null,
    string? FirstRequestVerificationModel = null)
{
    /// <summary>
    /// Shows verified only when the flag is set and no failure code exists, so FirstRequestVerified
    /// true together with any failure code still yields the not-verified text.
    /// </summary>
    public string FirstRequestVerificationText => GetStatusText(
        FirstRequestVerified && FirstRequestFailureCode == null);

    public string AllowanceVerificationText => GetStatusText(AllowanceVerified);

    public string ConnectedBadgeText => LanguageManager.GetTranslatedText(
        "AiGateway.OnboardingDrawer.ConnectedBadgeText");

    public string FirstRequestFailureBannerText => LanguageManager.GetTranslatedText(
        "AiGateway.OnboardingDrawer.VerifyFailedBannerText");

    /// <summary>
    /// Failure depends only on the code being present, independent of FirstRequestVerified.
    /// </summary>
    public bool FirstRequestFailed => FirstRequestFailureCode != null;

    public string? FirstRequestFailureText =>
        AiGatewayUiSafety.OnboardingErrorCodeText(
            FirstRequestFailureCode,
            FirstRequestVerificationModel);

    private static string GetStatusText(bool verified) => LanguageManager.GetTranslatedText(
        verified
            ? "AiGateway.OnboardingDrawer.StatusVerified"
            : "AiGateway.OnboardingDrawer.StatusNotVerified");
}

public sealed record AiGatewayClientSetupReceiptLine(
    string ClientName,
    string AdaptationResult);
