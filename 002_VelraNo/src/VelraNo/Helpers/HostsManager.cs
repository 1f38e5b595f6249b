using System.Text;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.Helpers
{
    /// <summary>
    /// The entries of VelraNo's block of the hosts file ("ip domain [# comment]"), read and written through
    /// HostsFileService (the file is VELRANO_HOSTS_FILE when set, else the system's hosts file).
    /// </summary>
    public static class HostsManager
    {
        public static List<DnsModel> GetHost()
        {
            var hosts = new List<DnsModel>();
            foreach (var line in HostsFileService.ReadCustomLines())
            {
                var (names, comment) = Split(line);
                foreach (var domain in names.Skip(1))
                {
                    hosts.Add(new DnsModel { IpAddress = names[0], Domain = domain, Comment = comment });
                }
            }

            return hosts;
        }

        // Takes the domain off its line and adds a line for it
        public static Task AddOrUpdateHost(string ip, string domain, string? comment)
        {
            var lines = WithoutDomain(domain);
            lines.Add(string.IsNullOrWhiteSpace(comment) ? $"{ip} {domain}" : $"{ip} {domain} # {comment.Trim()}");
            return HostsFileService.UpdateAsync(new StringBuilder(string.Join("\n", lines)));
        }

        public static Task RemoveHost(string domain)
        {
            return HostsFileService.UpdateAsync(new StringBuilder(string.Join("\n", WithoutDomain(domain))));
        }

        // Writing the system's hosts file needs root (Administrator on Windows)
        public static bool IsAdministrator() => VelraNo.ServiceProcessManager.ProcessPrivilegeHelper.IsElevated;

        private static List<string> WithoutDomain(string domain)
        {
            var result = new List<string>();
            foreach (var line in HostsFileService.ReadCustomLines())
            {
                var (names, comment) = Split(line);
                if (!names.Skip(1).Contains(domain, StringComparer.OrdinalIgnoreCase))
                {
                    result.Add(line);
                    continue;
                }

                var rest = names.Skip(1).Where(n => !string.Equals(n, domain, StringComparison.OrdinalIgnoreCase)).ToList();
                if (rest.Count > 0)
                {
                    var kept = names[0] + " " + string.Join(" ", rest);
                    result.Add(string.IsNullOrEmpty(comment) ? kept : $"{kept} # {comment}");
                }
            }

            return result;
        }

        // "127.0.0.1 a.test b.test # note" -> ([127.0.0.1, a.test, b.test], note); a comment line has no names
        private static (string[] Names, string Comment) Split(string line)
        {
            var hash = line.IndexOf('#');
            var names = (hash < 0 ? line : line[..hash]).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            return (names, hash < 0 ? string.Empty : line[(hash + 1)..].Trim());
        }
    }
}
