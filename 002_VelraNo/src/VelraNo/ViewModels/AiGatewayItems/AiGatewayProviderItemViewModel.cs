/*
 * Wraps one gateway provider for a list, adding selection, search-match and OAuth state.
 * ApplyOAuthMetadata sets all four OAuth fields together. The generated change notifications then
 * keep the computed ShowOAuthUnavailableReason and LocalizedOAuthStatus in step for bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayProviderItemViewModel : ObservableObject
{
    private readonly AiGatewayProvider _provider;

    public AiGatewayProviderItemViewModel(AiGatewayProvider provider)
    {
        _provider = provider;
    }

    public AiGatewayProvider Provider => _provider;

    [ObservableProperty]
    private bool isSelected;

    [ObservableProperty]
    private bool matchesProviderSearch = true;

    /// <summary>
    /// This flag and IsOAuthAvailable together decide ShowOAuthUnavailableReason, so each one
    /// re-raises it when it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOAuthUnavailableReason))]
    private bool supportsOAuth;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOAuthUnavailableReason))]
    private bool isOAuthAvailable;

    [ObservableProperty]
    private string oAuthStatus = AiGatewayProviderStatuses.NotLoggedIn;

    [ObservableProperty]
    private string? oAuthUnavailableReason;

    public string DisplayName => _provider.DisplayName;
    public string IconName => _provider.IconName;
    public bool IsSubscriptionEntry => _provider.PlanKind == AiGatewayPlanKind.CodingPlanOauth;
    public string LocalizedOAuthStatus => LanguageManager.GetTranslatedText("oauth_status_" + OAuthStatus);
    public bool ShowOAuthUnavailableReason => SupportsOAuth && !IsOAuthAvailable;

    /// <summary>
    /// LocalizedOAuthStatus is computed from OAuthStatus, so without this re-raise bound text would
    /// go stale.
    /// </summary>
    partial void OnOAuthStatusChanged(string value)
    {
        OnPropertyChanged(nameof(LocalizedOAuthStatus));
    }

    public void ApplyOAuthMetadata(OAuthProvider? metadata)
    {
        // For a channel type that is not eligible, the metadata is ignored and a fixed
        // not-supported state is set before returning.
        if (!AiGatewayUiSafety.IsOAuthEligibleChannelType(Provider.ChannelType))
        {
            SupportsOAuth = false;
            IsOAuthAvailable = false;
            OAuthStatus = AiGatewayProviderStatuses.OAuthNotSupported;
            OAuthUnavailableReason = LanguageManager.GetTranslatedText("oauth_requires_real_channel_type");
            return;
        }

        SupportsOAuth = metadata is not null;
        // A null Available flag counts as available, but missing metadata counts as unavailable.
        IsOAuthAvailable = metadata is not null && (metadata.Available ?? true);
        // Only these four statuses are kept. Any other status, or null metadata, falls back to
        // NotLoggedIn.
        OAuthStatus = metadata?.Status is AiGatewayProviderStatuses.Expired
            or AiGatewayProviderStatuses.Authorized
            or AiGatewayProviderStatuses.OAuthNotSupported
            or AiGatewayProviderStatuses.Unavailable
            ? metadata.Status!
            : AiGatewayProviderStatuses.NotLoggedIn;
        // The reason text is cleared whenever OAuth is available.
        OAuthUnavailableReason = IsOAuthAvailable ? null : LanguageManager.GetTranslatedText("oauth_required_console_not_configured");
    }
}
