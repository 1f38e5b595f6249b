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
}
