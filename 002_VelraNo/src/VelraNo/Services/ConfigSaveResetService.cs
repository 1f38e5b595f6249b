using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services
{
    // Deletes the settings of a page's item: a DNS entry is its line in VelraNo's block of the hosts file.
    public class ConfigSaveResetService
    {
        public static ConfigSaveResetService Instance { get; } = new();

        public Task DeleteDnsConfigAsync(DnsModel model)
        {
            return HostsManager.RemoveHost(model.Domain);
        }
    }
}
