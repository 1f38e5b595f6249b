/*
 * Holds observable state for adding, testing, probing and authorizing AI gateway channels, and
 * reacts to changes in that state. The generated properties back the panel's bindings, and the
 * handlers below re-raise dependent property notifications or start follow-up work. One example is
 * starting edit-model discovery once a test-all run ends.
 */
using System.Linq;
using System.Text.Json;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    [ObservableProperty] private bool _isAdvancedSettingsExpanded;

    /// <summary>
    /// New channels start with quota type "balance", period "monthly" and a USD limit of 0.
    /// </summary>
    [ObservableProperty]
    private string _newChannelQuotaType = "balance";
    [ObservableProperty] private double _newChannelQuotaLimitUsd;
    [ObservableProperty] private string _newChannelQuotaPeriod = "monthly";

    [ObservableProperty]
    private bool _isDiscovering;
    [ObservableProperty] private string? _discoverError;

    [ObservableProperty]
    private bool _newChannelUseAllModels;

    [ObservableProperty] private bool _isTesting;
    [ObservableProperty] private TestChannelResult? _testResult;

    [ObservableProperty] private string? _probeUpstreamKind;
    [ObservableProperty] private string? _probeNormalizedBaseUrl;
    [ObservableProperty] private string? _probeErrorMessage;

    [ObservableProperty] private AiChannelProbeResult? _capabilityProbe;
    [ObservableProperty] private bool _isCapabilityErrorsExpanded;
    [ObservableProperty]
    private string? _capabilityProbeErrorMessage;

    [ObservableProperty] private bool _isLedgerLoading;
    [ObservableProperty] private bool _isTestingAll;

    [ObservableProperty] private int _modelPricingUnpricedCount;

    // OAuth 2.0 orchestration.
    [ObservableProperty] private bool _isOAuthPanelVisible;
    [ObservableProperty] private string? _oAuthPendingState;
    [ObservableProperty] private string _oAuthCode = string.Empty;
    [ObservableProperty] private bool _isOAuthBusy;
    [ObservableProperty] private string? _oAuthError;
    [ObservableProperty] private string? _oAuthSuccess;

    /// <summary>
    /// Clears any prior focus first, so a blank id just leaves nothing focused. A matching channel
    /// is expanded only if it is currently collapsed, because a toggle would otherwise collapse it.
    /// Scrolling runs even when no channel matches.
    /// </summary>
    private void FocusChannel(string channelId)
    {
        ClearChannelFocus();
        if (string.IsNullOrWhiteSpace(channelId))
            return;
        var channel = Channels.FirstOrDefault(c => c.Id == channelId);
        if (channel is not null && !channel.IsExpanded)
            _ = ToggleExpandAsync(channel);
        ScrollToChannel(channelId);
    }

    private void UpdateLedgerLoadStateFromDisk(AllowanceLoadState state)
    {
        OnPropertyChanged(nameof(NewChannelShowOssBillingKind));
    }

    private void NotifyOssBillingKindDependentUi(string value)
    {
        OnPropertyChanged(nameof(NewChannelShowSubscriptionExpiresAt));
    }

    /// <summary>
    /// Discovery for the edited channel starts only when test-all turns off, a channel is being
    /// edited, no models are listed yet and no discovery is running. For example, going from true
    /// to false with zero edit models starts discovery.
    /// </summary>
    private void IsTestingAll_Changed(bool value)
    {
        if (!value && EditDiscoveredModels.Count == 0 && !IsEditDiscovering
            && !string.IsNullOrEmpty(EditingChannelId))
        {
            _ = DiscoverEditModelsAsync();
        }
    }

    private void EditChannelBillingStructure_Changed(string value)
    {
        EnsureCollapsibleCapControlStateForStructure();
    }

    /// <summary>
    /// Filter and search changes both re-raise the same channel-dependent properties, so bound
    /// lists update.
    /// </summary>
    private void ChannelFilter_Changed(bool value)
    {
        RaiseChannelLocalProperties();
    }

    private void ChannelSearchText_Changed(string value)
    {
        RaiseChannelLocalProperties();
    }
}
