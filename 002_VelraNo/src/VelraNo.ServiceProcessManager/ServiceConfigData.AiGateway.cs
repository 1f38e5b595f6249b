using System.IO;
using VelraNo.ConfigHelper;
using VelraNo.Services;

namespace VelraNo.ServiceProcessManager
{
    // The entry the list above lacks for the AI gateway row of the services list ("AI Gateway", service key
    // Constants.AIGATEWAY): the gateway binary of its package (package/aigateway/<version>/velrano-ai-gateway), reading its
    // ports from the file AiGatewayConfHelper writes and writing its admin token under the app's base path
    // (Server/AIGateway/admin.token, where AiGatewayAdminClient reads it).
    public partial class ServiceConfigData
    {
        private void AddAiGatewayServiceConfig()
        {
            foreach (var row in VelraNo.Data.ServiceData.AllServiceList.Where(s => s.ServiceName == VelraNo.Data.Out.aPH()))
            {
                var gateway = FindBinary(new[] { Path.Combine(VelraNoPackagePath, row.ServiceName, row.MajorVersion, "velrano-ai-gateway"),
                    Path.Combine(VelraNoPackagePath, row.ServiceName, "velrano-ai-gateway") }, "/usr/bin/velrano-ai-gateway");
                AddIfMissing(new ServiceConfig
                {
                    Name = row.DisplayName,
                    ServiceType = VelraNo.Constants.AIGATEWAY,
                    Version = row.MajorVersion,
                    ExecutablePath = gateway,
                    Arguments = $"--config \"{AiGatewayConfHelper.ConfigFilePath}\" --base \"{AppSettings.basePath}\"",
                    WorkingDirectory = Path.GetDirectoryName(gateway)!,
                    // the kernel keeps the first 15 characters of a process name (/proc/<pid>/comm, pgrep)
                    ProcessNameMatcher = OperatingSystem.IsLinux() ? "velrano-ai-gate" : "velrano-ai-gateway",
                    ActualExecutablePath = gateway,
                    DefaultPort = AiGatewayConfHelper.DefaultProxyPort,
                    PortResolver = AiGatewayConfHelper.ReadProxyPort,
                    AdditionalPortsResolver = () => new[] { AiGatewayConfHelper.ReadAdminPort() },
                    ConfigFilePath = AiGatewayConfHelper.ConfigFilePath,
                });
            }
        }
    }
}
