using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    partial void OnNewChannelBaseUrlChanged(string value)
    {
        OnPropertyChanged(nameof(NormalizedBaseUrl));
        OnPropertyChanged(nameof(TestNormalizedBaseUrl));
        OnPropertyChanged(nameof(ShowNormalizedBaseUrlHint));
        OnPropertyChanged(nameof(ShowTestNormalizedBaseUrlHint));
        RefreshWizardState();
    }

    partial void OnNewChannelNameChanged(string value)
    {
        if (!iuo)
        {
            iun = true;
        }
    }

    partial void OnIsManualModelEntryChanged(bool value)
    {
        if (!value && DiscoveredModels.Count == 0 && !IsDiscovering && !string.IsNullOrWhiteSpace(NewChannelApiKey))
        {
            _ = DiscoverModelsAsync();
        }
    }

    partial void OnConnectivityResultChanged(AiChannelProbeResult? value)
    {
        ApplyProbeResultToEditingChannel(value);
    }

    partial void OnCurrentPageChanged(int value)
    {
        RefreshPagedChannels();
    }
}
