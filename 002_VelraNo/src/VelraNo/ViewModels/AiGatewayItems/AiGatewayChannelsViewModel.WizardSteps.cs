/*
 * Reacts to changes of the channel wizard's base URL, step and test result by raising notices for
 * derived display properties and rerunning RefreshWizardState, and records when a name change
 * happened outside internal setting.
 */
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

    // the step panels, Back/Next and Next's state follow the step and the last test
    partial void OnWizardStepChanged(int value)
    {
        RefreshWizardState();
        OnPropertyChanged(nameof(IsDestinationApplyStep));
        OnPropertyChanged(nameof(IsWorkflowReceiptStep));
    }

    partial void OnTestResultChanged(TestChannelResult? value)
    {
        RefreshWizardState();
        OnPropertyChanged(nameof(TestResultText));
    }

    partial void OnNewChannelNameChanged(string value)
    {
        // Once set, _nameTypedByUser stays true; nothing in these hooks clears it.
        if (!_settingNameInternally)
        {
            _nameTypedByUser = true;
        }
    }
}
