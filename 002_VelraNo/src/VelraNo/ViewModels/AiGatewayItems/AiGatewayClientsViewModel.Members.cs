using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Members of the Clients page that its pieces call and none of them declares.
/// </summary>
public partial class AiGatewayClientsViewModel
{
    // The fields behind the change hooks in VelraNo/ViewModels/AiGatewayItems/AiGatewayClientsViewModel.cs.
    [ObservableProperty] private string _clientSearchText = string.Empty;
    [ObservableProperty] private bool _setupShowAllModels;
    [ObservableProperty] private bool _setupUseSpecificChannels;
    [ObservableProperty] private string _setupModelFilterText = string.Empty;
    [ObservableProperty] private string _setupPrimaryModel = string.Empty;
    [ObservableProperty] private string _setupSmallModel = string.Empty;
}
