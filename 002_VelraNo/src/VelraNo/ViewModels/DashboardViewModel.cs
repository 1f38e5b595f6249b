namespace VelraNo.ViewModels;

/// <summary>
/// Dashboard page: this machine's CPU, memory, disk and network (EquipmentMonitorViewModel), the state of the
/// services (ServiceMonitorCardViewModel) and of the sites (WebsiteMonitorViewModel).
/// </summary>
public partial class DashboardViewModel : ViewModelBase
{
    public EquipmentMonitorViewModel EquipmentMonitor { get; } = new();

    public ServiceMonitorCardViewModel ServiceMonitor { get; } = new();

    public WebsiteMonitorViewModel WebsiteMonitor { get; } = new();

    public DashboardViewModel()
    {
        ServiceMonitor.InitData();
    }
}
