/*
 * Adapts IHostsReader to HostsManager.GetHost, returning its entries unchanged.
 */
using System.Collections.Generic;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services.Diagnostics;

public sealed class HostsReader : IHostsReader
{
    public IReadOnlyList<DnsModel> GetHosts() => HostsManager.GetHost();
}
