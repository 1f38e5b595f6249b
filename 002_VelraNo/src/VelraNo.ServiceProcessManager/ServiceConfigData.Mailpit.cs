using System.IO;

namespace VelraNo.ServiceProcessManager
{
    // The entry the list above lacks for the Mailpit row of the services list (service key Constants.MAILPIT), which the
    // Email delivery page and the Dashboard's cards start and stop: the binary of its package
    // (package/mailpit/<version>[/bin]/mailpit, as ConfHelper's template names it), on Mailpit's own addresses (web UI 8025, SMTP 1025); Mailpit reads no config
    // file (ConfHelper's etc/mailpit/mailpit.conf holds its MP_* environment).
    public partial class ServiceConfigData
    {
        private void AddMailpitServiceConfig()
        {
            foreach (var row in VelraNo.Data.ServiceData.AllServiceList.Where(s => s.ServiceName == VelraNo.Constants.MAILPIT))
            {
                var mailpit = FindBinary(new[] { Path.Combine(VelraNoPackagePath, row.ServiceName, row.MajorVersion, "bin", "mailpit"),
                    Path.Combine(VelraNoPackagePath, row.ServiceName, row.MajorVersion, "mailpit") }, "/usr/bin/mailpit");
                AddIfMissing(new ServiceConfig
                {
                    Name = row.DisplayName,
                    ServiceType = VelraNo.Constants.MAILPIT,
                    Version = row.MajorVersion,
                    ExecutablePath = mailpit,
                    Arguments = string.Empty,
                    WorkingDirectory = Path.GetDirectoryName(mailpit)!,
                    ProcessNameMatcher = "mailpit",
                    ActualExecutablePath = mailpit,
                    DefaultPort = 8025,
                    AdditionalPortsResolver = () => new[] { 1025 },
                });
            }
        }
    }
}
