using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.ViewModels;

// AI Gateway page (menu L2_AI_Gateway): one nav item per AiGatewaySubPage in the build, each with its view model
// (ViewLocator finds its view); the pages' navigation requests switch the page, activation goes to the shown page.
public partial class AiGatewayViewModel : ViewModelBase
{
    private bool _isPageActive;

    public ObservableCollection<AiGatewayNavItem> NavItems { get; } = new();

    public AiGatewayEndpointsViewModel EndpointsVM { get; } = new();
    public AiGatewayChannelsViewModel ChannelsVM { get; } = new();
    public AiGatewayRequestDiagnosticsViewModel RequestsVM { get; } = new();
    public AiGatewayRoutingStrategyViewModel RoutingStrategyVM { get; } = new();
    // route plans have no sub-page: the routing page shows them
    public AiGatewayRoutePlansViewModel RoutePlansVM { get; } = new();
    public AiGatewayStatisticsViewModel StatisticsVM { get; } = new();
    public AiGatewaySubscriptionAccountsViewModel SubscriptionAccountsVM { get; } = new();
    public AiGatewayKeysViewModel KeysVM { get; } = new();
    public AiGatewayClientsViewModel ClientsVM { get; } = new();
    public AiGatewayUsageRecordsViewModel UsageRecordsVM { get; }
    public AiGatewayOverviewViewModel OverviewVM { get; } = new();
    public AiGatewayMonitoringViewModel MonitoringVM { get; } = new();
    public AiGatewayAccessManagementViewModel AccessManagementVM { get; }

    [ObservableProperty]
    private AiGatewayNavItem? _selectedNavItem;

    // the intro shows until the gateway answers its health check
    [ObservableProperty]
    private bool _isGatewayAvailable = true;

    public AiGatewayViewModel()
    {
        EndpointsVM.ProxyPort = AiGatewayConfHelper.ReadProxyPort();
        EndpointsVM.AdminPort = AiGatewayConfHelper.ReadAdminPort();
        EndpointsVM.NavigateRequest = NavigateTo;
        // Overview: its sheets take the Channels, Clients and Keys view models made ready for the row it was opened on
        OverviewVM.NavigateRequest = NavigateTo;
        OverviewVM.NavigateToRequests = NavigateToRequests;
        OverviewVM.NavigateSuggestedAction = NavigateSuggestedAction;
        OverviewVM.PrepareAddChannelEditor = async () => { await ChannelsVM.StartAddingChannelCommand.ExecuteAsync(null); return ChannelsVM; };
        OverviewVM.PrepareChannelEditor = async id => { await ChannelsVM.OpenChannelByIdAsync(id ?? string.Empty); return ChannelsVM; };
        OverviewVM.PrepareClientRouteEditor = async kind => { await ClientsVM.ShowChangeChannelsForClientAsync(kind ?? string.Empty); return ClientsVM; };
        OverviewVM.PrepareProjectKeyEditor = async tokenId =>
        {
            await KeysVM.LoadKeys();
            if (KeysVM.Keys.FirstOrDefault(k => k.Id == tokenId) is { } key) KeysVM.SelectKeyCommand.Execute(key);
            else await KeysVM.BeginAddKeyCommand.ExecuteAsync(null);
            return KeysVM;
        };
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Overview, "home", "AI_GATEWAY_NAV_OVERVIEW", OverviewVM));
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Endpoints, "link", "AI_GATEWAY_NAV_ENDPOINTS", EndpointsVM));
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Channels, "server", "AI_GATEWAY_NAV_CHANNELS", ChannelsVM));
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Requests, "list", "AI_GATEWAY_NAV_REQUESTS", RequestsVM));
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.RoutingStrategy, "route", "AI_GATEWAY_NAV_ROUTING", RoutingStrategyVM));
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Statistics, "chart", "AI_GATEWAY_NAV_STATISTICS", StatisticsVM));
        UsageRecordsVM = new AiGatewayUsageRecordsViewModel(StatisticsVM, RequestsVM);
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.UsageRecords, "list", "AI_GATEWAY_NAV_USAGE_RECORDS", UsageRecordsVM));
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.SubscriptionAccounts, "person", "AI_GATEWAY_NAV_SUBSCRIPTION_ACCOUNTS", SubscriptionAccountsVM));
        KeysVM.NavigateRequest = NavigateTo;
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Keys, "key", "AI_GATEWAY_NAV_KEYS", KeysVM));
        ClientsVM.NavigateToChannels = () => NavigateTo(AiGatewaySubPage.Channels);
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Clients, "person", "AI_GATEWAY_NAV_CLIENTS", ClientsVM));
        // a new channel's next steps: the add sheet's key/client step, or the Clients, Keys, Subscription accounts pages
        ChannelsVM.AttachDestinationViewModels(ClientsVM, KeysVM);
        ChannelsVM.NavigateToClientSetup = id => { NavigateTo(AiGatewaySubPage.Clients); _ = ClientsVM.BeginDraftAsync(id); };
        ChannelsVM.NavigateToProjectKey = id => { NavigateTo(AiGatewaySubPage.Keys); KeysVM.BeginDraft(id); };
        ChannelsVM.NavigateToSubscriptionConnect = _ => NavigateTo(AiGatewaySubPage.SubscriptionAccounts);
        ChannelsVM.NavigateRequest = NavigateTo;
        ChannelsVM.NavigateToRequests = NavigateToRequests;
        ClientsVM.NavigateToRequests = NavigateToRequests;
        RequestsVM.NavigateSuggestedAction = NavigateSuggestedAction;
        MonitoringVM.NavigateRequest = NavigateTo;
        MonitoringVM.NavigateSuggestedAction = NavigateSuggestedAction;
        MonitoringVM.OpenChannelRequested = OpenChannel;
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.Monitoring, "pulse", "AI_GATEWAY_NAV_MONITORING", MonitoringVM));
        AccessManagementVM = new AiGatewayAccessManagementViewModel(ClientsVM, KeysVM);
        NavItems.Add(new AiGatewayNavItem(AiGatewaySubPage.AccessManagement, "key", "AI_GATEWAY_NAV_ACCESS_MANAGEMENT", AccessManagementVM));
        SelectedNavItem = NavItems[0];
    }

    public void NavigateTo(AiGatewaySubPage page)
    {
        var item = NavItems.FirstOrDefault(i => i.Page == page);
        if (item != null)
            SelectedNavItem = item;
    }

    private void NavigateToRequests(AiRequestNavigation navigation)
    {
        RequestsVM.ApplyNavigation(navigation);
        NavigateTo(AiGatewaySubPage.Requests);
    }

    // the Channels page with the channel's editor open
    private void OpenChannel(string channelId)
    {
        NavigateTo(AiGatewaySubPage.Channels);
        _ = ChannelsVM.OpenChannelByIdAsync(channelId);
    }

    // a diagnosis' suggested action opens the page where it is done
    private void NavigateSuggestedAction(AiRequestSuggestedAction action)
    {
        switch (action.Action)
        {
            case Common.AiGatewayDiagnosticSuggestedActionProviderDetails:
                if (string.IsNullOrEmpty(action.TargetId)) NavigateTo(AiGatewaySubPage.Channels);
                else OpenChannel(action.TargetId);
                break;
            case Common.AiGatewayDiagnosticSuggestedActionTestRoute:
                NavigateTo(AiGatewaySubPage.RoutingStrategy);
                break;
            case Common.AiGatewayDiagnosticSuggestedActionSwitchClientFormat:
                NavigateTo(AiGatewaySubPage.Clients);
                break;
            case Common.AiGatewayDiagnosticSuggestedActionCheckBudget:
                NavigateTo(AiGatewaySubPage.Statistics);
                break;
            case Common.AiGatewayDiagnosticSuggestedActionInspectPromptFeature:
            case Common.AiGatewayDiagnosticSuggestedActionOpenRequestLog:
                NavigateTo(AiGatewaySubPage.Requests);
                break;
        }
    }

    partial void OnSelectedNavItemChanged(AiGatewayNavItem? oldValue, AiGatewayNavItem? newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsActive = false;
            if (_isPageActive) oldValue.ViewModel.OnPageDeactivated();
            if (_isPageActive && oldValue.Page == AiGatewaySubPage.RoutingStrategy) RoutePlansVM.OnPageDeactivated();
        }
        if (newValue != null)
        {
            newValue.IsActive = true;
            if (_isPageActive) newValue.ViewModel.OnPageActivated();
            if (_isPageActive && newValue.Page == AiGatewaySubPage.RoutingStrategy) RoutePlansVM.OnPageActivated();
        }
    }

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        _isPageActive = true;
        SelectedNavItem?.ViewModel.OnPageActivated();
        if (SelectedNavItem?.Page == AiGatewaySubPage.RoutingStrategy) RoutePlansVM.OnPageActivated();
        _ = CheckGatewayAsync();
    }

    private async Task CheckGatewayAsync() => IsGatewayAvailable = await AiGatewayAdminClient.HealthCheckAsync();

    public override void OnPageDeactivated()
    {
        SelectedNavItem?.ViewModel.OnPageDeactivated();
        if (SelectedNavItem?.Page == AiGatewaySubPage.RoutingStrategy) RoutePlansVM.OnPageDeactivated();
        _isPageActive = false;
        base.OnPageDeactivated();
    }
}
