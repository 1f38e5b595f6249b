using System.IO;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Services;

namespace VelraNo.ServiceProcessManager
{
    // Entries the list above lacks: the tunnel clients of the services list ("frp", "ngrok") that the NAT page's
    // frame starts and stops by name, on the files its pages write (etc/frp/frpc.ini; etc/ngrok/ngrok.yml as
    // NgrokConfigViewModel starts ngrok). The binary is the installed package's (package/frp/frpc, package/ngrok/ngrok).
    public partial class ServiceConfigData
    {
        private void AddTunnelServiceConfigs()
        {
            var frpc = FindBinary(new[] { Path.Combine(VelraNoPackagePath, "frp", "frpc") }, "/usr/bin/frpc");
            var frpIni = Path.Combine(AppSettings.basePath, "etc", "frp", "frpc.ini");
            AddIfMissing(new ServiceConfig
            {
                Name = "frp",
                ServiceType = "frp",
                ExecutablePath = frpc,
                Arguments = $"-c \"{frpIni}\"",
                WorkingDirectory = Path.GetDirectoryName(frpc)!,
                ProcessNameMatcher = "frpc",
                ConfigFilePath = frpIni,
            });

            var ngrok = FindBinary(new[] { Path.Combine(VelraNoPackagePath, "ngrok", "ngrok") }, "/usr/bin/ngrok");
            var ngrokYml = ConfHelper.GetNgrokConfigPath(Path.Combine(AppSettings.basePath, "etc"));
            AddIfMissing(new ServiceConfig
            {
                Name = ServiceManager.SERVICE_NAME_NGROK,
                ServiceType = ServiceManager.SERVICE_NAME_NGROK,
                ExecutablePath = ngrok,
                Arguments = $"start --all --config=\"{ngrokYml}\" --log=\"{ConfHelper.GetNgrokLogPath(Path.Combine(AppSettings.basePath, "logs"))}\"",
                WorkingDirectory = Path.GetDirectoryName(ngrok)!,
                ProcessNameMatcher = ServiceManager.SERVICE_NAME_NGROK,
                ConfigFilePath = ngrokYml,
            });
        }
    }
}
