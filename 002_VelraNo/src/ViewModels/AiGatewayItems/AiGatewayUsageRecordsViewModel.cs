namespace VelraNo.ViewModels.AiGatewayItems;

// Usage records page: the Statistics page's cost trend, day drilldown and budgets over the Requests page's list,
// both the hub's own view models (one set of filters and data); activation goes to both.
public partial class AiGatewayUsageRecordsViewModel(AiGatewayStatisticsViewModel statisticsVM, AiGatewayRequestDiagnosticsViewModel requestsVM) : ViewModelBase
{
    public AiGatewayStatisticsViewModel StatisticsVM { get; } = statisticsVM;
    public AiGatewayRequestDiagnosticsViewModel RequestsVM { get; } = requestsVM;

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        StatisticsVM.OnPageActivated();
        RequestsVM.OnPageActivated();
    }

    public override void OnPageDeactivated()
    {
        StatisticsVM.OnPageDeactivated();
        RequestsVM.OnPageDeactivated();
        base.OnPageDeactivated();
    }
}
