/*
 * Builds, in its constructor, the catalogue of bundled local services that can be started and
 * stopped. Each service is a ServiceConfig with a start command, an optional stop command, working
 * directories, a process-name matcher, a default port and a config file path. Paths hang off a few
 * base directories set first: an install root one level above the running app's directory, a
 * package tree under that root, and etc and data trees under AppSettings.basePath. After the fixed
 * list is stored, AddPlatformServiceConfigs runs. Then two passes over ServiceConfigs mark
 * PostgreSQL entries RunUnprivileged and attach port resolvers that read a per-version config
 * file, falling back to DefaultPort.
 */
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace VelraNo.ServiceProcessManager
{
    /// <summary>
    /// Provides service configuration data for VelraNo
    /// </summary>
    public partial class ServiceConfigData
    {
        /// <summary>
        /// The order inside the constructor matters. The path values must be set before the list,
        /// because every initializer reads them. The list must be stored before
        /// AddPlatformServiceConfigs and the two loops run. Most values, including the Memcached
        /// start arguments from GetMemcachedArguments() and the PATH copied into the DNS entries,
        /// are fixed here once per instance. Resolver delegates (PortResolver,
        /// StopArgumentsResolver, AdditionalPortsResolver) run only when something invokes them
        /// later. So a new instance sees the app directory, basePath and PATH as they are when it
        /// is built.
        /// </summary>
        public ServiceConfigData()
        {
            // AppContext.BaseDirectory is the folder the running app was loaded from, not the
            // current working directory. Launching the process from another directory therefore
            // does not move any path below. This value is also the fallback root if no parent can
            // be found.
            VelraNoAppPath = AppContext.BaseDirectory;
            // Building a DirectoryInfo does not require the folder to exist. It is used here only
            // to compute the parent folder's path, not to touch the disk.
            var parentDir = new DirectoryInfo(VelraNoAppPath);
            // Parent is null when the app folder is a filesystem root such as D:\, and the
            // null-conditional then leaves the root null instead of throwing. A trailing separator
            // is trimmed before the parent is taken. For example, an app folder of D:\VelraNo\app\
            // gives D:\VelraNo as the root.
            VelraNoRootPath = parentDir.Parent?.FullName; // Go up one level to get VelraNo/
            // IsNullOrEmpty is what catches the null left by a missing parent. In that case
            // package, log and tmp sit directly inside the app folder, so service executables are
            // looked for under <app>\package. No exception is raised, and construction carries on.
            if (string.IsNullOrEmpty(VelraNoRootPath))
            {
                // Fallback in case we're already at root or can't determine parent
                VelraNoRootPath = VelraNoAppPath;
                // This log line is the only signal that the fallback was taken. Nothing else in
                // the object records that the root equals the app path.
                DebugLog.Log("ServiceConfigData", "Warning", "Unable to determine VelraNo root path from app path. Using current directory.");
            }
            // This is the base for almost every ExecutablePath, ActualExecutablePath,
            // WorkingDirectory and StopWorkingDirectory below. For example, it yields
            // D:\VelraNo\package\redis\redis-server. A few entries (Ollama, MinIO, Tunnel,
            // WebServer) take ExecutablePath from PathConvertor.GetFullPath("bin", ...) instead,
            // and Caddy uses <root>\bin\caddy.
            VelraNoPackagePath = Path.Combine(VelraNoRootPath, "package");
            // Unlike package, log and tmp, this value does not derive from VelraNoRootPath. It
            // comes from AppSettings.basePath, so the config tree can live under a different root
            // from the package tree. Start arguments such as --defaults-file=...\mysql\8.0\my.ini,
            // the Redis config argument, and the Memcached and AdminerGUI port lookups all resolve
            // against it.
            VelraNoEtcPath = Path.Combine(VelraNo.Services.AppSettings.basePath, VelraNo.Constants.DIR_CONF); // the layout ConfHelper writes
            // Derived from the install root like the package path, so it moves with the fallback
            // above.
            VelraNoLogPath = Path.Combine(VelraNoRootPath, "log");
            // Derived from the install root like the package path, so it moves with the fallback
            // above.
            VelraNoTmpPath = Path.Combine(VelraNoRootPath, "tmp");
            // Entries append a service and version folder to this path. MySQL and MariaDB pass it
            // as --datadir, for example data\mysql\8.0. PostgreSQL passes it to pg_ctl with -D for
            // both start and stop. MongoDB stop commands pass it as --dbpath. Like the etc path,
            // it follows AppSettings.basePath rather than the install root.
            VelraNoDatabasePath = Path.Combine(VelraNo.Services.AppSettings.basePath, "data"); // the data dirs ConfHelper's configs name
// Each new() is a target-typed ServiceConfig filled by an object initializer; properties left out
// keep whatever default ServiceConfig gives them. Versioned products (MYSQL, MARIADB, POSTGRESQL,
// MONGODB, dotnet-dns) repeat one ServiceType per version, told apart by Version and by distinct
// Names. DefaultPort does not separate versions: every MySQL and MariaDB entry uses 3306, every
// PostgreSQL entry 5432, every MongoDB entry 27017. The DNS entries are the exception, with one
// port per version, 9053 through 9086. Each DNS entry prepends its own runtime folder to PATH with
// a ';' separator, using PATH as read during construction.
_ServiceConfigs = new List<ServiceConfig>
            {
                new()
                {
                    // The first entry shows the common shape. ExecutablePath, Arguments and
                    // WorkingDirectory form the start command, and ActualExecutablePath names the
                    // binary expected to end up running. The two can differ: PostgreSQL starts
                    // pg_ctl.exe while ActualExecutablePath is postgres.exe, and Caddy starts
                    // <root>\bin\caddy while ActualExecutablePath is package\caddy\caddy. The
                    // Stop* fields give a separate stop command. Here the same bundle executable
                    // gets --quit and the same mailcatcher.conf the start command used. Redis,
                    // MySQL and MariaDB instead hand over method groups as StopArgumentsResolver,
                    // which build their arguments when invoked.
                    Name = "Bundle Exec",
                    ServiceType = "bundle",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "bundle", "bundle"),
                    Arguments = "exec mailcatcher -F --ip 127.0.0.1 -f " + Path.Combine(VelraNoEtcPath, "bundle", "mailcatcher.conf"),
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "bundle"),
                    ProcessNameMatcher = "bundle",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "bundle", "bundle"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "bundle", "bundle"),
                    StopArguments = "exec mailcatcher --quit --ip 127.0.0.1 -f " + Path.Combine(VelraNoEtcPath, "bundle", "mailcatcher.conf"),
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "bundle"),
                    DefaultPort = 8025,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "bundle", "mailcatcher.conf")
                },

                new()
                {
                    Name = "bundle-ruby",
                    ServiceType = "bundle-ruby",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "bundle-ruby", "ruby"),
                    Arguments = "-run -e httpd -- -f " + Path.Combine(VelraNoEtcPath,  "bundle-ruby", "httpd.conf"),
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "bundle-ruby"),
                    ProcessNameMatcher = "ruby",
                    DefaultPort = 8025,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "bundle-ruby", "httpd.conf")
                },

                new()
                {
                    Name = "mailhog",
                    ServiceType = "mailhog",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mailhog", "mailhog"),
                    Arguments = "-storage maildir -maildir-path " + Path.Combine(VelraNoEtcPath, "mailhog", "mailhog.log") + " -log-file",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mailhog"),
                    ProcessNameMatcher = "mailhog",
                    DefaultPort = 4040,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mailhog", "mailhog.log")
                },

                new()
                {
                    Name = "XdebugDebug",
                    ServiceType = "XdebugDebug",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "xdebug_debug", "sbin", "xdebug_debug"),
                    Arguments = "",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "xdebug_debug"),
                    ProcessNameMatcher = "xdebug_debug",
                    DefaultPort = 8025
                },

                new()
                {
                    Name = "Caddy",
                    ServiceType = "Caddy",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoRootPath, "bin", "caddy"),
                    Arguments = "",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "caddy"),
                    ProcessNameMatcher = "caddy",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "caddy", "caddy"),
                    DefaultPort = 8025,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/caddy/Caddyfile")
                },

                new()
                {
                    Name = "Memcached",
                    ServiceType = "Memcached",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "memcached", "bin", "memcached"),
                    Arguments = GetMemcachedArguments(),
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "memcached"),
                    ProcessNameMatcher = "memcached",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "memcached", "bin", "memcached"),
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "memcached"),
                    DefaultPort = 11211
                },

                new()
                {
                    Name = "Ollama",
                    ServiceType = "Ollama",
                    Version = null,
                    ExecutablePath = PathConvertor.GetFullPath("bin", "ollama"),
                    Arguments = "",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath,  "ollama"),
                    ProcessNameMatcher = "ollama",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath,  "ollama", "ollama"),
                    DefaultPort = 11434,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/ollama/ollama.conf")
                },

                new()
                {
                    Name = "AdminerGUI",
                    ServiceType = "adminer",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "adminer-gui", "bin", "ruby"),
                    Arguments = $"-S {VelraNoRootPath}",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "adminer-gui", "bin"), 
                    ProcessNameMatcher = "ruby",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "adminer-gui", "bin", "ruby"),
                    DefaultPort = 11580,
                    PortResolver = () => 
                        IniParser.GetPort(
                            Path.Combine(VelraNoEtcPath, "adminer-gui", "adminer-gui.conf"),
                            "AdminerPort") ?? 11580,
                    AdditionalPortsResolver = () => new[] { 10000 },
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "adminer-gui",  "adminer-gui.conf")
                },

                new()
                {
                    Name = "PHPAdmin",
                    ServiceType = "PHPAdmin",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "phpadmin", "frankenphp"),
                    Arguments = "-c \"" + Path.Combine(VelraNoRootPath) + "\\package\\phpadmin\\phpadmin.ini\" run -c \"" + Path.Combine(VelraNoEtcPath, "phpadmin", "phpadmin.conf") + "\" --watch \"" + Path.Combine(VelraNoEtcPath, "phpadmin", "phpadmin.php") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "phpadmin"),
                    ProcessNameMatcher = "phpadmin",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "phpadmin", "frankenphp"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "phpadmin", "frankenphp"),
                    StopArguments = "stop --config \"" + Path.Combine(VelraNoEtcPath, "phpadmin", "phpadmin.conf") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "phpadmin"),
                    DefaultPort = 80,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "phpadmin", "phpadmin.php")
                },

                new()
                {
                    Name = "Redis",
                    ServiceType = "REDIS",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "redis", "redis-server"),
                    Arguments = Path.Combine(VelraNoEtcPath, "redis", "redis.conf"),
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "redis"),
                    ProcessNameMatcher = "redis-server",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "redis", "redis-server"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "redis", "redis-cli"),
                    StopArgumentsResolver = GetRedisStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "redis"),
                    DefaultPort = 6379,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "redis", "redis.conf")
                },

                new()
                {
                    Name = ".NET Core DNS 5.3",
                    ServiceType = "dotnet-dns",
                    Version = "5.3",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.3", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9053 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.3", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.3"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.3", "DnsController"),
                    DefaultPort = 9053,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.3", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.3", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 5.4",
                    ServiceType = "dotnet-dns",
                    Version = "5.4",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.4", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9054 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.4", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.4"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.4", "DnsController"),
                    DefaultPort = 9054,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.4", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.4", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 5.5",
                    ServiceType = "dotnet-dns",
                    Version = "5.5",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.5", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9055 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.5", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.5"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.5", "DnsController"),
                    DefaultPort = 9055,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.5", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.5", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 5.6",
                    ServiceType = "dotnet-dns",
                    Version = "5.6",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.6", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9056 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.6", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.6"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.6", "DnsController"),
                    DefaultPort = 9056,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "5.6", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "5.6", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 6.0",
                    ServiceType = "dotnet-dns",
                    Version = "6.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.0", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9070 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "6.0", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.0"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.0", "DnsController"),
                    DefaultPort = 9070,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "6.0", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.0", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 6.1",
                    ServiceType = "dotnet-dns",
                    Version = "6.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.1", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9071 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "6.1", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.1"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.1", "DnsController"),
                    DefaultPort = 9071,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "6.1", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "6.1", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 7.0",
                    ServiceType = "dotnet-dns",
                    Version = "7.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.0", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9072 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "7.0", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.0"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.0", "DnsController"),
                    DefaultPort = 9072,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "7.0", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.0", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 7.1",
                    ServiceType = "dotnet-dns",
                    Version = "7.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.1", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9073 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "7.1", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.1"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.1", "DnsController"),
                    DefaultPort = 9073,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "7.1", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.1", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 7.2",
                    ServiceType = "dotnet-dns",
                    Version = "7.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.2", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9074 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "7.2", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.2"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.2", "DnsController"),
                    DefaultPort = 9074,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "7.2", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "7.2", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 8.0",
                    ServiceType = "dotnet-dns",
                    Version = "8.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.0", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9080 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.0", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.0"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.0", "DnsController"),
                    DefaultPort = 9080,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.0", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.0", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 8.1",
                    ServiceType = "dotnet-dns",
                    Version = "8.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.1", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9081 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.1", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.1"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.1", "DnsController"),
                    DefaultPort = 9081,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.1", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.1", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 8.2",
                    ServiceType = "dotnet-dns",
                    Version = "8.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.2", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9082 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.2", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.2"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.2", "DnsController"),
                    DefaultPort = 9082,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.2", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.2", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 8.3",
                    ServiceType = "dotnet-dns",
                    Version = "8.3",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.3", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9083 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.3", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.3"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.3", "DnsController"),
                    DefaultPort = 9083,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.3", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.3", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 8.4",
                    ServiceType = "dotnet-dns",
                    Version = "8.4",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.4", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9084 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.4", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.4"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.4", "DnsController"),
                    DefaultPort = 9084,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.4", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.4", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 8.5",
                    ServiceType = "dotnet-dns",
                    Version = "8.5",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.5", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9085 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.5", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.5"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.5", "DnsController"),
                    DefaultPort = 9085,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.5", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.5", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = ".NET Core DNS 8.6",
                    ServiceType = "dotnet-dns",
                    Version = "8.6",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.6", "DnsController"),
                    Arguments = "RunAsWindowsService --port 9086 --config \"" + Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.6", "DnsController.ini") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.6"),
                    ProcessNameMatcher = "DnsController",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.6", "DnsController"),
                    DefaultPort = 9086,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "dotnet-dns", "8.6", "DnsController.ini"),
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "DOTNET_CLI_TELEMETRY_OPTOUT", "1" },
                        { "DOTNET_NOLOGO", "true" },
                        { "PATH", Path.Combine(VelraNoPackagePath, "dotnet-dns", "8.6", "runtime") + ";" + Environment.GetEnvironmentVariable("PATH") }
                    }
                },
                new()
                {
                    Name = "MySQL 5.1",
                    ServiceType = "MYSQL",
                    Version = "5.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.1", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "5.1", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "5.1") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.1", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.1", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.1", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.1", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "5.1", "my.ini")
                },
                new()
                {
                    Name = "MySQL 5.5",
                    ServiceType = "MYSQL",
                    Version = "5.5",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.5", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "5.5", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "5.5") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.5", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.5", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.5", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.5", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "5.5", "my.ini")
                },
                new()
                {
                    Name = "MySQL 5.6",
                    ServiceType = "MYSQL",
                    Version = "5.6",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.6", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "5.6", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "5.6") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.6", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.6", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.6", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.6", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "5.6", "my.ini")
                },
                new()
                {
                    Name = "MySQL 5.7",
                    ServiceType = "MYSQL",
                    Version = "5.7",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.7", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "5.7", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "5.7") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.7", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.7", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "5.7", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "5.7", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "5.7", "my.ini")
                },
                new()
                {
                    Name = "MySQL 8.0",
                    ServiceType = "MYSQL",
                    Version = "8.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.0", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "8.0", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "8.0") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.0", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.0", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.0", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.0", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "8.0", "my.ini")
                },
                new()
                {
                    Name = "MySQL 8.1",
                    ServiceType = "MYSQL",
                    Version = "8.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.1", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "8.1", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "8.1") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.1", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.1", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.1", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.1", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "8.1", "my.ini")
                },
                new()
                {
                    Name = "MySQL 8.2",
                    ServiceType = "MYSQL",
                    Version = "8.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.2", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "8.2", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "8.2") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.2", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.2", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.2", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.2", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "8.2", "my.ini")
                },
                new()
                {
                    Name = "MySQL 8.3",
                    ServiceType = "MYSQL",
                    Version = "8.3",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.3", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "8.3", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "8.3") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.3", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.3", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.3", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.3", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "8.3", "my.ini")
                },
                new()
                {
                    Name = "MySQL 8.4",
                    ServiceType = "MYSQL",
                    Version = "8.4",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.4", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "8.4", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "8.4") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.4", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.4", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "8.4", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "8.4", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "8.4", "my.ini")
                },
                new()
                {
                    Name = "MySQL 9.0",
                    ServiceType = "MYSQL",
                    Version = "9.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.0", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "9.0", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "9.0") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.0", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.0", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.0", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.0", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "9.0", "my.ini")
                },
                new()
                {
                    Name = "MySQL 9.1",
                    ServiceType = "MYSQL",
                    Version = "9.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.1", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "9.1", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "9.1") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.1", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.1", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.1", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.1", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "9.1", "my.ini")
                },
                new()
                {
                    Name = "MySQL 9.2",
                    ServiceType = "MYSQL",
                    Version = "9.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.2", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "9.2", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "9.2") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.2", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.2", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.2", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.2", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "9.2", "my.ini")
                },
                new()
                {
                    Name = "MySQL 9.3",
                    ServiceType = "MYSQL",
                    Version = "9.3",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.3", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "9.3", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "9.3") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.3", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.3", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.3", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.3", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "9.3", "my.ini")
                },
                new()
                {
                    Name = "MySQL 9.4",
                    ServiceType = "MYSQL",
                    Version = "9.4",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.4", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "9.4", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "9.4") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.4", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.4", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.4", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.4", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "9.4", "my.ini")
                },
                new()
                {
                    Name = "MySQL 9.5",
                    ServiceType = "MYSQL",
                    Version = "9.5",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.5", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "9.5", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "9.5") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.5", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.5", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.5", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.5", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "9.5", "my.ini")
                },
                new()
                {
                    Name = "MySQL 9.6",
                    ServiceType = "MYSQL",
                    Version = "9.6",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.6", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mysql", "9.6", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mysql", "9.6") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.6", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.6", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mysql", "9.6", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mysql", "9.6", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mysql", "9.6", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.0",
                    ServiceType = "MARIADB",
                    Version = "10.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.0", "bin", "mysqld"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.0", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.0") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.0", "bin"),
                    ProcessNameMatcher = "mysql",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.0", "bin", "mysqld"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.0", "bin", "mysqladmin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.0", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.0", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.1",
                    ServiceType = "MARIADB",
                    Version = "10.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.1", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.1", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.1") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.1", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.1", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.1", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.1", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.1", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.2",
                    ServiceType = "MARIADB",
                    Version = "10.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.2", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.2", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.2") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.2", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.2", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.2", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.2", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.2", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.3",
                    ServiceType = "MARIADB",
                    Version = "10.3",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.3", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.3", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.3") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.3", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.3", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.3", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.3", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.3", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.4",
                    ServiceType = "MARIADB",
                    Version = "10.4",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.4", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.4", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.4") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.4", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.4", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.4", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.4", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.4", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.5",
                    ServiceType = "MARIADB",
                    Version = "10.5",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.5", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.5", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.5") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.5", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.5", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.5", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.5", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.5", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.6",
                    ServiceType = "MARIADB",
                    Version = "10.6",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.6", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.6", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.6") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.6", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.6", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.6", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.6", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.6", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.7",
                    ServiceType = "MARIADB",
                    Version = "10.7",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.7", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.7", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.7") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.7", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.7", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.7", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.7", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.7", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.8",
                    ServiceType = "MARIADB",
                    Version = "10.8",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.8", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.8", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.8") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.8", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.8", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.8", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.8", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.8", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.9",
                    ServiceType = "MARIADB",
                    Version = "10.9",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.9", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.9", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.9") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.9", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.9", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.9", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.9", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.9", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.10",
                    ServiceType = "MARIADB",
                    Version = "10.10",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.10", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.10", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.10") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.10", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.10", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.10", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.10", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.10", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 10.11",
                    ServiceType = "MARIADB",
                    Version = "10.11",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.11", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "10.11", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "10.11") + " --console --user=root",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.11", "bin"),
                    ProcessNameMatcher = "mariadbd",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.11", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "10.11", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "10.11", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "10.11", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.0",
                    ServiceType = "MARIADB",
                    Version = "11.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.0", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.0", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.0") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.0", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.0", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.0", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.0", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.0", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.1",
                    ServiceType = "MARIADB",
                    Version = "11.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.1", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.1", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.1") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.1", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.1", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.1", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.1", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.1", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.2",
                    ServiceType = "MARIADB",
                    Version = "11.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.2", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.2", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.2") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.2", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.2", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.2", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.2", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.2", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.3",
                    ServiceType = "MARIADB",
                    Version = "11.3",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.3", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.3", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.3") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.3", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.3", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.3", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.3", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.3", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.4",
                    ServiceType = "MARIADB",
                    Version = "11.4",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.4", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.4", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.4") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.4", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.4", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.4", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.4", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.4", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.5",
                    ServiceType = "MARIADB",
                    Version = "11.5",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.5", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.5", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.5") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.5", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.5", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.5", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.5", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.5", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.6",
                    ServiceType = "MARIADB",
                    Version = "11.6",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.6", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.6", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.6") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.6", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.6", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.6", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.6", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.6", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.7",
                    ServiceType = "MARIADB",
                    Version = "11.7",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.7", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.7", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.7") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.7", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.7", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.7", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.7", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.7", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 11.8",
                    ServiceType = "MARIADB",
                    Version = "11.8",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.8", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "11.8", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "11.8") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.8", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.8", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "11.8", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "11.8", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "11.8", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 12.0",
                    ServiceType = "MARIADB",
                    Version = "12.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "12.0", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "12.0", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "12.0") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "12.0", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "12.0", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "12.0", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "12.0", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "12.0", "my.ini")
                },
                new()
                {
                    Name = "MariaDB 12.1",
                    ServiceType = "MARIADB",
                    Version = "12.1",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "12.1", "bin", "mariadbd"),
                    Arguments = "--defaults-file=" + Path.Combine(VelraNoEtcPath, "mariadb", "12.1", "my.ini") + " --datadir=" + Path.Combine(VelraNoDatabasePath, "mariadb", "12.1") + " --console",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "12.1", "bin"),
                    ProcessNameMatcher = "mariadb",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "12.1", "bin", "mariadbd"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mariadb", "12.1", "bin", "mariadb-admin"),
                    StopArgumentsResolver = GetMySQLStopArguments,
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mariadb", "12.1", "bin"),
                    DefaultPort = 3306,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "mariadb", "12.1", "my.ini")
                },
                new()
                {
                    Name = "PostgreSQL 9.6",
                    ServiceType = "POSTGRESQL",
                    Version = "9.6",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "9.6", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "9.6") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "9.6", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "9.6", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "9.6", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "9.6") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "9.6", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 10",
                    ServiceType = "POSTGRESQL",
                    Version = "10",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "10", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "10") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "10", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "10", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "10", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "10") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "10", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 11",
                    ServiceType = "POSTGRESQL",
                    Version = "11",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "11", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "11") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "11", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "11", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "11", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "11") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "11", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 12",
                    ServiceType = "POSTGRESQL",
                    Version = "12",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "12", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "12") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "12", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "12", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "12", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "12") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "12", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 13",
                    ServiceType = "POSTGRESQL",
                    Version = "13",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "13", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "13") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "13", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "13", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "13", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "13") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "13", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 14",
                    ServiceType = "POSTGRESQL",
                    Version = "14",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "14", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "14") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "14", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "14", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "14", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "14") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "14", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 15",
                    ServiceType = "POSTGRESQL",
                    Version = "15",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "15", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "15") + " -o \"-c config_file=" + Path.Combine(VelraNoEtcPath, "postgresql", "15", "postgresql.conf") + "\" start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "15", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "15", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "15", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "15") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "15", "bin"),
                    DefaultPort = 5432,
                    ConfigFilePath = Path.Combine(VelraNoEtcPath, "postgresql", "15", "postgresql.conf")
                },
                new()
                {
                    Name = "PostgreSQL 16",
                    ServiceType = "POSTGRESQL",
                    Version = "16",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "16", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "16") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "16", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "16", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "16", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "16") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "16", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 17",
                    ServiceType = "POSTGRESQL",
                    Version = "17",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "17", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "17") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "17", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "17", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "17", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "17") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "17", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "PostgreSQL 18",
                    ServiceType = "POSTGRESQL",
                    Version = "18",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "18", "bin", "pg_ctl.exe"),
                    Arguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "18") + " start",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "18", "bin"),
                    ProcessNameMatcher = "postgres",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "18", "bin", "postgres.exe"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "postgresql", "18", "bin", "pg_ctl.exe"),
                    StopArguments = "-D " + Path.Combine(VelraNoDatabasePath, "postgresql", "18") + " stop",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "postgresql", "18", "bin"),
                    DefaultPort = 5432
                },
                new()
                {
                    Name = "MinIO",
                    ServiceType = "minio",
                    Version = null,
                    ExecutablePath = PathConvertor.GetFullPath("bin", "minio"),
                    Arguments = "",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "minio"),
                    ProcessNameMatcher = "minio",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "minio", "minio"),
                    DefaultPort = 9000,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/minio/minio.conf")
                },
                new()
                {
                    Name = "Meilisearch",
                    ServiceType = "meilisearch",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "meilisearch", "meilisearch"),
                    Arguments = "--config-file-path \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/meilisearch/meilisearch.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "meilisearch"),
                    ProcessNameMatcher = "meilisearch",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "meilisearch", "meilisearch"),
                    DefaultPort = 7700,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/meilisearch/meilisearch.conf")
                },
                new()
                {
                    Name = "Tunnel",
                    ServiceType = "tunnel",
                    Version = null,
                    ExecutablePath = PathConvertor.GetFullPath("bin", "tunnel"),
                    Arguments = "",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "tunnel"),
                    ProcessNameMatcher = "tunnel",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "tunnel", "tunnel"),
                    DefaultPort = null,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("tunnel/tunnel.yml")
                },
                new()
                {
                    Name = "Tunnel Client",
                    ServiceType = "tunnel",
                    Version = null,
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "tunnel-client", "tunnel-client"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("tunnel-client/tunnel-client.yml") + "\" --log-level info",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "tunnel-client"),
                    ProcessNameMatcher = "tunnel-client",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "tunnel-client", "tunnel-client"),
                    DefaultPort = null,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("tunnel-client/tunnel-client.yml")
                },
                new()
                {
                    Name = "WebServer",
                    UIDisplayName = "Web Server",
                    ServiceType = "webserver",
                    Version = null,
                    ExecutablePath = PathConvertor.GetFullPath("bin", "webserver"),
                    Arguments = "",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "webserver"),
                    ProcessNameMatcher = "webserver",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "webserver", "bin", "webserver"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "webserver", "bin", "webserver"),
                    StopArguments = "stop --config \"" + PathConvertor.GetFullPath("etc", "webserver", "webserver.conf") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "webserver"),
                    DefaultPort = 80,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("webserver/webserver.conf")
                },
                new()
                {
                    Name = "MongoDB 4.2",
                    ServiceType = "MONGODB",
                    Version = "4.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "4.2", "bin", "mongod"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/4.2/mongodb.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "4.2", "bin"),
                    ProcessNameMatcher = "mongod",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "4.2", "bin", "mongod"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "4.2", "bin", "mongod"),
                    StopArguments = "--shutdown --dbpath \"" + Path.Combine(VelraNoDatabasePath, "mongodb", "4.2") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "4.2", "bin"),
                    DefaultPort = 27017,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/4.2/mongodb.conf")
                },
                new()
                {
                    Name = "MongoDB 4.4",
                    ServiceType = "MONGODB",
                    Version = "4.4",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "4.4", "bin", "mongod"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/4.4/mongodb.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "4.4", "bin"),
                    ProcessNameMatcher = "mongod",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "4.4", "bin", "mongod"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "4.4", "bin", "mongod"),
                    StopArguments = "--shutdown --dbpath \"" + Path.Combine(VelraNoDatabasePath, "mongodb", "4.4") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "4.4", "bin"),
                    DefaultPort = 27017,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/4.4/mongodb.conf")
                },
                new()
                {
                    Name = "MongoDB 5.0",
                    ServiceType = "MONGODB",
                    Version = "5.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "5.0", "bin", "mongod"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/5.0/mongodb.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "5.0", "bin"),
                    ProcessNameMatcher = "mongod",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "5.0", "bin", "mongod"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "5.0", "bin", "mongod"),
                    StopArguments = "--shutdown --dbpath \"" + Path.Combine(VelraNoDatabasePath, "mongodb", "5.0") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "5.0", "bin"),
                    DefaultPort = 27017,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/5.0/mongodb.conf")
                },
                new()
                {
                    Name = "MongoDB 6.0",
                    ServiceType = "MONGODB",
                    Version = "6.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "6.0", "bin", "mongod"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/6.0/mongodb.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "6.0", "bin"),
                    ProcessNameMatcher = "mongod",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "6.0", "bin", "mongod"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "6.0", "bin", "mongod"),
                    StopArguments = "--shutdown --dbpath \"" + Path.Combine(VelraNoDatabasePath, "mongodb", "6.0") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "6.0", "bin"),
                    DefaultPort = 27017,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/6.0/mongodb.conf")
                },
                new()
                {
                    Name = "MongoDB 8.0",
                    ServiceType = "MONGODB",
                    Version = "8.0",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.0", "bin", "mongod"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/8.0/mongodb.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "8.0", "bin"),
                    ProcessNameMatcher = "mongod",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.0", "bin", "mongod"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.0", "bin", "mongod"),
                    StopArguments = "--shutdown --dbpath \"" + Path.Combine(VelraNoDatabasePath, "mongodb", "8.0") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "8.0", "bin"),
                    DefaultPort = 27017,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/8.0/mongodb.conf")
                },
                new()
                {
                    Name = "MongoDB 8.2",
                    ServiceType = "MONGODB",
                    Version = "8.2",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.2", "bin", "mongod"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/8.2/mongodb.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "8.2", "bin"),
                    ProcessNameMatcher = "mongod",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.2", "bin", "mongod"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.2", "bin", "mongod"),
                    StopArguments = "--shutdown --dbpath \"" + Path.Combine(VelraNoDatabasePath, "mongodb", "8.2") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "8.2", "bin"),
                    DefaultPort = 27017,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/8.2/mongodb.conf")
                },
                new()
                {
                    Name = "MongoDB 8.3",
                    ServiceType = "MONGODB",
                    Version = "8.3",
                    ExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.3", "bin", "mongod"),
                    Arguments = "--config \"" + PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/8.3/mongodb.conf") + "\"",
                    WorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "8.3", "bin"),
                    ProcessNameMatcher = "mongod",
                    ActualExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.3", "bin", "mongod"),
                    StopExecutablePath = Path.Combine(VelraNoPackagePath, "mongodb", "8.3", "bin", "mongod"),
                    StopArguments = "--shutdown --dbpath \"" + Path.Combine(VelraNoDatabasePath, "mongodb", "8.3") + "\"",
                    StopWorkingDirectory = Path.Combine(VelraNoPackagePath, "mongodb", "8.3", "bin"),
                    DefaultPort = 27017,
                    ConfigFilePath = PathConvertor.CreateAndGetFullFilePathForConfig("etc/mongodb/8.3/mongodb.conf")
                },
            };

            // This call comes after the fixed list is stored and before both loops. Whatever it
            // contributes to ServiceConfigs therefore also gets the PostgreSQL flag and a port
            // resolver. Moving it after the loops would leave such entries without either.
            AddPlatformServiceConfigs();

            // Set RunUnprivileged for PostgreSQL services to ensure they run with unprivileged privilege
            foreach (var config in ServiceConfigs)
            {
                // The comparison ignores case, so a ServiceType of "PostgreSQL" or "postgresql"
                // matches as well as "POSTGRESQL". The static string.Equals returns false for a
                // null ServiceType instead of throwing.
                if (string.Equals(config.ServiceType, "POSTGRESQL", StringComparison.OrdinalIgnoreCase))
                {
                    // Only sets the flag to true. Entries of other types keep whatever
                    // RunUnprivileged value they already had, including any set through
                    // AddPlatformServiceConfigs.
                    config.RunUnprivileged = true;
                }
            }

            // Set dynamic port resolvers for each service
            foreach (var config in ServiceConfigs)
            {
                // Capture DefaultPort in closure for the PortResolver delegate to avoid CS8629.
                if (config.DefaultPort is not { } defaultPortValue) continue;

                // Upper-casing makes the match ignore case, so the Memcached entry's "Memcached"
                // becomes "MEMCACHED" and matches below. A null ServiceType becomes "", which
                // matches no case. Types with no case here (dotnet-dns, adminer, webserver, caddy
                // and the rest) keep whatever PortResolver they already had, so AdminerGUI keeps
                // its own ini lambda. A matching case replaces any earlier resolver. Entries with
                // a null DefaultPort, such as both tunnel entries, never reach this switch because
                // of the continue above.
                switch ((config.ServiceType ?? string.Empty).ToUpperInvariant())
                {
                    // MySQL and MariaDB share one resolver shape. They differ only in the folder
                    // name taken from their own ServiceType.
                    case "MYSQL":
                    // Falls into the same block as MYSQL.
                    case "MARIADB":
                    {
                        // Worked example: ServiceType "MARIADB" with Version "10.11" gives
                        // mariadb\10.11\my.ini on Windows, or mariadb/10.11/my.ini where the
                        // separator is '/'. The string is built once, here, so a Version changed
                        // after construction is not seen by the resolver. A null Version
                        // concatenates as empty text, giving a doubled separator between the
                        // folder and my.ini.
                        var configRelativePath = config.ServiceType.ToLower() + Path.DirectorySeparatorChar + config.Version + Path.DirectorySeparatorChar + "my.ini";
                        // The lambda captures this iteration's own configRelativePath and
                        // defaultPortValue. Each entry's resolver therefore keeps its own
                        // version's path and port. GetPort runs each time the resolver is invoked,
                        // so edits to the file are picked up. Here GetPort gets null and a
                        // relative path. The Memcached and AdminerGUI calls instead pass a full
                        // path and a key name. When GetPort yields null, ?? returns the captured
                        // default, 3306 for every MySQL and MariaDB entry.
                        config.PortResolver = () => IniParser.GetPort(null, configRelativePath) ?? defaultPortValue;
                        // C# forbids falling through from one non-empty case to the next, so each
                        // block ends in break.
                        break;
                    }
                    // PostgreSQL entries, after the earlier loop has already marked them
                    // RunUnprivileged.
                    case "POSTGRESQL":
                    {
                        // The folder name is the literal "postgresql", not the entry's
                        // ServiceType, so it stays lower-case whatever case the ServiceType used.
                        // For Version "16" this gives postgresql\16\postgresql.conf. It is fixed
                        // once per entry at construction.
                        var configRelativePath = "postgresql" + Path.DirectorySeparatorChar + config.Version + Path.DirectorySeparatorChar + "postgresql.conf";
                        // Same pattern as the MySQL resolver. A null from GetPort falls back to
                        // the captured 5432.
                        config.PortResolver = () => IniParser.GetPort(null, configRelativePath) ?? defaultPortValue;
                        break;
                    }
                    // MongoDB entries, one resolver per version.
                    case "MONGODB":
                    {
                        // The literal folder name gives, for Version "8.0",
                        // mongodb\8.0\mongodb.conf, built once here.
                        var configRelativePath = "mongodb" + Path.DirectorySeparatorChar + config.Version + Path.DirectorySeparatorChar + "mongodb.conf";
                        // A null from GetPort falls back to the captured 27017, the DefaultPort
                        // shared by every MongoDB entry.
                        config.PortResolver = () => IniParser.GetPort(null, configRelativePath) ?? defaultPortValue;
                        break;
                    }
                    // Redis has a single unversioned entry, so its relative path carries no
                    // version folder.
                    case "REDIS":
                        // The relative path redis\redis.conf is built inside the lambda each time
                        // it is called rather than once up front. A null result falls back to
                        // 6379.
                        config.PortResolver = () => IniParser.GetPort(
                            null,
                            "redis" + Path.DirectorySeparatorChar + "redis.conf") ?? defaultPortValue;
                        break;
                    // Matches the Memcached entry only because of the upper-casing above, since
                    // its ServiceType is written "Memcached".
                    case "MEMCACHED":
                        // Uses the other GetPort form: a full path under the etc tree plus the key
                        // "Port", like AdminerGUI's "AdminerPort" lookup. Path.Combine runs inside
                        // the lambda, so VelraNoEtcPath is read when the resolver is invoked, not
                        // when it is created. A null result falls back to 11211. The Memcached
                        // start arguments were already fixed earlier by the single
                        // GetMemcachedArguments() call.
                        config.PortResolver = () => IniParser.GetPort(
                            Path.Combine(VelraNoEtcPath, "memcached", "memcached.conf"),
                            "Port") ?? defaultPortValue;
                        // Ends the last case. ServiceTypes with no matching case leave the switch
                        // without change.
                        break;
                }
            }
        }
    }
}
