/*
 * Gives the installed services list, and a named service's state as a plain string.
 */
using System.Collections.Generic;
using VelraNo.Models;

namespace VelraNo.Services.Diagnostics.Checks
{
    public interface IServicesSource
    {
        IReadOnlyList<ServiceItemModel> GetInstalledServices();

        string GetServiceState(string serviceName);
    }
}
