using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelraNo.Services;

namespace VelraNo.ServiceProcessManager
{
    // Entries the list above lacks: the web servers that ServiceManager.ManageWebServer acts on by their
    // setting value ("nginx", "apache", "caddy"), started in the foreground on the config files that
    // ConfHelper writes (etc/nginx/nginx.conf, etc/apache/httpd.conf, etc/caddy/Caddyfile under
    // AppSettings.basePath). The binary is the installed package's; on Unix, when the package is absent,
    // the system's binary (/usr/sbin/nginx …) is used.
    // One version of each: Version is the "current" one (the config processors need a version).
    // On Unix the list's Windows file names (pg_ctl.exe …) are used without the extension.
    public partial class ServiceConfigData
    {
        private void AddPlatformServiceConfigs()
        {
            if (!OperatingSystem.IsWindows())
            {
                foreach (var config in _ServiceConfigs)
                {
                    config.ExecutablePath = WithoutExe(config.ExecutablePath)!;
                    config.ActualExecutablePath = WithoutExe(config.ActualExecutablePath);
                    config.StopExecutablePath = WithoutExe(config.StopExecutablePath);
                    // as the MariaDB 10.11 entry: mariadbd/mysqld refuse to run as root unless told the user, and the
                    // process is known by its binary's name (/proc/<pid>/comm: mariadbd, mysqld)
                    if (config.ServiceType is "MARIADB" or "MYSQL" && !config.Arguments.Contains("--user="))
                    {
                        config.Arguments += " --user=root";
                        config.ProcessNameMatcher = Path.GetFileName(config.ExecutablePath);
                    }
                }

                // Databases and caches that Debian serves in the same version: a binary the package lacks is Debian's.
                // The running process's /proc/<pid>/exe is Debian's binary (an exec wrapper under package/ runs it too).
                foreach (var (name, dirs) in DebianBinaryDirs)
                {
                    var config = _ServiceConfigs.FirstOrDefault(c => c.Name == name);
                    if (config == null) continue;
                    string Debian(string? path) => dirs.Select(d => Path.Combine(d, Path.GetFileName(path ?? ""))).FirstOrDefault(File.Exists) ?? path!;
                    config.ActualExecutablePath = Debian(config.ActualExecutablePath ?? config.ExecutablePath);
                    config.ExecutablePath = FindBinary(new[] { config.ExecutablePath }, Debian(config.ExecutablePath));
                    config.StopExecutablePath = config.StopExecutablePath == null ? null : FindBinary(new[] { config.StopExecutablePath }, Debian(config.StopExecutablePath));
                    config.WorkingDirectory = Path.GetDirectoryName(config.ExecutablePath)!;
                    config.StopWorkingDirectory = Path.GetDirectoryName(config.StopExecutablePath ?? config.ExecutablePath);
                }
            }

            var nginxConf = Path.Combine(AppSettings.basePath, "etc", "nginx", "nginx.conf");
            // the package installs into package/nginx/<major version>; "current" is the version switched to
            var nginxPackage = Path.Combine(VelraNoPackagePath, "nginx");
            var nginxVersions = Directory.Exists(nginxPackage) ? Directory.GetDirectories(nginxPackage).Order() : Enumerable.Empty<string>();
            var nginx = FindBinary(nginxVersions.Prepend(Path.Combine(nginxPackage, VelraNo.Constants.CURRENT_FOLDER_NAME))
                .Select(d => Path.Combine(d, "sbin", "nginx")).Append(Path.Combine(nginxPackage, "nginx")), "/usr/sbin/nginx");
            AddIfMissing(new ServiceConfig
            {
                Name = VelraNo.Constants.NGINX,
                Version = VelraNo.Constants.CURRENT_FOLDER_NAME,
                ServiceType = VelraNo.Constants.NGINX,
                ExecutablePath = nginx,
                Arguments = $"-p \"{Path.GetDirectoryName(nginxConf)}\" -c \"{nginxConf}\" -g \"daemon off;\"",
                WorkingDirectory = Path.GetDirectoryName(nginx) ?? VelraNoPackagePath,
                ProcessNameMatcher = "nginx",
                ActualExecutablePath = nginx,
                StopExecutablePath = nginx,
                StopArguments = $"-p \"{Path.GetDirectoryName(nginxConf)}\" -c \"{nginxConf}\" -s quit",
                DefaultPort = 80,
                ConfigFilePath = nginxConf,
            });

            var httpdConf = Path.Combine(AppSettings.basePath, "etc", "apache", "httpd.conf");
            var httpd = FindBinary(new[] { Path.Combine(VelraNoPackagePath, "apache", "bin", "httpd") }, "/usr/sbin/apache2");
            AddIfMissing(new ServiceConfig
            {
                Name = VelraNo.Constants.APACHE,
                Version = VelraNo.Constants.CURRENT_FOLDER_NAME,
                ServiceType = "httpd",
                ExecutablePath = httpd,
                Arguments = $"-f \"{httpdConf}\" -DFOREGROUND",
                WorkingDirectory = Path.GetDirectoryName(httpd) ?? VelraNoPackagePath,
                ProcessNameMatcher = Path.GetFileNameWithoutExtension(httpd),
                ActualExecutablePath = httpd,
                DefaultPort = 80,
                AdditionalPortsResolver = () => new[] { 443 },
                ConfigFilePath = httpdConf,
            });

            var caddyfile = Path.Combine(AppSettings.basePath, "etc", "caddy", "Caddyfile");
            var caddy = FindBinary(new[] { Path.Combine(VelraNoPackagePath, "caddy", "caddy") }, "/usr/bin/caddy");
            AddIfMissing(new ServiceConfig
            {
                Name = VelraNo.Constants.CADDY,
                Version = VelraNo.Constants.CURRENT_FOLDER_NAME,
                ServiceType = VelraNo.Constants.CADDY,
                ExecutablePath = caddy,
                Arguments = $"run --config \"{caddyfile}\" --adapter caddyfile",
                WorkingDirectory = Path.GetDirectoryName(caddy) ?? VelraNoPackagePath,
                ProcessNameMatcher = "caddy",
                ActualExecutablePath = caddy,
                StopExecutablePath = caddy,
                StopArguments = "stop",
                DefaultPort = 80,
                ConfigFilePath = caddyfile,
            });

            AddPhpServiceConfigs();
            AddTunnelServiceConfigs();
            AddAiGatewayServiceConfig();
            AddMailpitServiceConfig();
        }

        // The PHP rows of the service list ("PHP 8.2" …): PHP's FastCGI server on the address the sites' vhosts pass
        // PHP requests to (WebsiteNavItemModel.GetPHPVersionAsPort, 127.0.0.1:90xy), php-cgi as the start code
        // expects it, reading the php.ini that ConfHelper writes (etc/php/<version>/php.ini). The package's php-cgi;
        // on Unix, when the package is absent, the system's (/usr/bin/php-cgi8.2).
        private void AddPhpServiceConfigs()
        {
            foreach (var php in VelraNo.Data.ServiceData.AllServiceList.Where(s => s.ServiceName == VelraNo.Constants.PHP))
            {
                var address = new VelraNo.Models.WebsiteNavItemModel { PhpVersion = php.MajorVersion }.GetPHPVersionAsPort();
                var phpIni = Path.Combine(AppSettings.basePath, VelraNo.Constants.DIR_CONF, "php", php.MajorVersion, "php.ini");
                var phpCgi = FindBinary(new[] { Path.Combine(VelraNoPackagePath, "php", php.MajorVersion, "php-cgi") }, "/usr/bin/php-cgi" + php.MajorVersion);
                AddIfMissing(new ServiceConfig
                {
                    Name = php.DisplayName,
                    ServiceType = VelraNo.Constants.PHP,
                    Version = php.MajorVersion,
                    ExecutablePath = phpCgi,
                    Arguments = $"-b {address} -c \"{phpIni}\"",
                    WorkingDirectory = Path.GetDirectoryName(phpCgi) ?? VelraNoPackagePath,
                    ProcessNameMatcher = WithoutExe(Path.GetFileName(phpCgi))!,
                    ActualExecutablePath = phpCgi,
                    DefaultPort = int.Parse(address.Split(':')[1]),
                    ConfigFilePath = phpIni,
                    // php-cgi exits after 500 requests unless told otherwise (0: no limit)
                    EnvironmentVariables = new Dictionary<string, string> { { "PHP_FCGI_MAX_REQUESTS", "0" } },
                });
            }
        }

        private static readonly (string Name, string[] Dirs)[] DebianBinaryDirs =
        {
            ("MariaDB 10.11", new[] { "/usr/sbin", "/usr/bin" }),
            ("PostgreSQL 15", new[] { "/usr/lib/postgresql/15/bin" }),
            ("Redis", new[] { "/usr/bin" }),
            ("Memcached", new[] { "/usr/bin" }),
        };

        private void AddIfMissing(ServiceConfig config)
        {
            if (_ServiceConfigs.All(c => c.Name != config.Name))
            {
                _ServiceConfigs.Add(config);
            }
        }

        // The first package binary that exists; else, on Unix, the system binary when it exists; else the
        // first package path (so that the start reports the missing package).
        private static string FindBinary(IEnumerable<string> packageCandidates, string systemBinary)
        {
            var candidates = packageCandidates.ToList();
            var suffix = OperatingSystem.IsWindows() ? ".exe" : string.Empty;
            var found = candidates.Select(c => c + suffix).FirstOrDefault(File.Exists);
            if (found != null)
            {
                return found;
            }

            if (!OperatingSystem.IsWindows() && File.Exists(systemBinary))
            {
                return systemBinary;
            }

            return candidates[0] + suffix;
        }

        private static string? WithoutExe(string? path)
        {
            return path != null && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? path[..^4] : path;
        }
    }
}
