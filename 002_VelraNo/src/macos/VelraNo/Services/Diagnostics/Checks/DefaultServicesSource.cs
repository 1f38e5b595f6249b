using System.Collections.Generic;
using System.Linq;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;

namespace VelraNo.Services.Diagnostics.Checks;

/// <summary>
/// Supplies the service list and live service state to the diagnostics from the shared application
/// settings and the service manager.
/// </summary>
public sealed class DefaultServicesSource : IServicesSource
{
    public IReadOnlyList<ServiceItemModel> GetInstalledServices()
    {
        var all = AppSettings.Instance.AllServices;
        // A null service collection yields an empty array, so callers never get null.
        return all?.Where(s => s.IsInstalled).ToList() ?? (IReadOnlyList<ServiceItemModel>)System.Array.Empty<ServiceItemModel>();
    }

    public string GetServiceState(string serviceName)
    {
        // The status value is returned as its ToString text, not as the enum.
        return ServiceManager.GetServiceStatus(serviceName).ToString();
    }
}
