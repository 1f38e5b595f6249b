/*
 * Source that returns the hosts entries as a read-only list of DnsModel.
 */
using System.Collections.Generic;
using VelraNo.Models;

namespace VelraNo.Services.Diagnostics
{
    public interface IHostsReader
    {
        IReadOnlyList<DnsModel> GetHosts();
    }
}
