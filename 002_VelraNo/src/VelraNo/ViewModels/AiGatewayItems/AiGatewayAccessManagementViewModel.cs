/*
 * Forwards page activation and deactivation to whichever of two tab view models is selected, and
 * moves it across on tab switches while the page is active.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayAccessManagementViewModel : ViewModelBase
{
    private bool _isPageActive;

    public AiGatewayClientsViewModel ClientsVM { get; }
    public AiGatewayKeysViewModel ProjectApiVM { get; }

    [ObservableProperty]
    private int _selectedTabIndex;

    public AiGatewayAccessManagementViewModel(
        AiGatewayClientsViewModel clientsVM,
        AiGatewayKeysViewModel projectApiVM)
    {
        ClientsVM = clientsVM;
        ProjectApiVM = projectApiVM;
    }

    /// <summary>
    /// Runs before the field changes, so GetActiveTab still returns the tab being left.
    /// </summary>
    partial void OnSelectedTabIndexChanging(int value)
    {
        if (_isPageActive)
        {
            GetActiveTab().OnPageDeactivated();
        }
    }

    /// <summary>
    /// Runs after the change, so the newly selected tab is activated.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        if (_isPageActive)
        {
            GetActiveTab().OnPageActivated();
        }
    }

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        _isPageActive = true;
        GetActiveTab().OnPageActivated();
    }

    public override void OnPageDeactivated()
    {
        GetActiveTab().OnPageDeactivated();
        _isPageActive = false;
        base.OnPageDeactivated();
    }

    /// <summary>
    /// Index 1 picks ProjectApiVM; any other value, such as 0 or -1, picks ClientsVM.
    /// </summary>
    private ViewModelBase GetActiveTab()
        => SelectedTabIndex != 1 ? ClientsVM : ProjectApiVM;
}
