/*
 * Builds the production diagnostics run. The installed services are read once and feed several
 * checks, and helper methods supply the ports, certificates, websites and domains. The checks are
 * constructed in a fixed order and handed to a DiagnosticsOrchestrator. Each helper catches its
 * own exceptions and returns partial or empty data, so a failing source reduces a check's input
 * instead of stopping the build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Models.Diagnostics;
using VelraNo.ServiceProcessManager;
using VelraNo.Services.Diagnostics.Checks;
using VelraNo.Utils;

namespace VelraNo.Services.Diagnostics;

/// <summary>
/// Wires the diagnostic checks with their real-source dependencies for
/// production use.
/// </summary>
public static class DiagnosticsBootstrap
{
    /// <summary>
    /// File name of the private root CA certificate.
    /// </summary>
    private const string PrivateRootCaFileName = "VelraNo-Private-CA-ECC-Root.crt";

    public static DiagnosticsOrchestrator Build()
    {
        // One services source shared by the checks; GetInstalledServices
        // runs once here.
        var users = new DefaultUserDataSource();
        var sysInfo = new DefaultSystemInfoSource();
        var services = new DefaultServicesSource();
        // ConfigCheck gets this full list, including disabled and non-service entries. The port
        // and status lookups use only the filtered subset.
        var servicesForProbes = services.GetInstalledServices();
        var installed = servicesForProbes
            .Where(s => s.IsService && s.IsEnabled)
            .ToList();

        // Several entries may share a ServiceName. GroupBy keeps the DisplayName of the first one,
        // so ToDictionary never sees a duplicate key.
        var serviceStatusByName = installed
            .GroupBy(s => s.ServiceName)
            .ToDictionary(g => g.Key, g => g.First().DisplayName);

        // The orchestrator runs the checks in list order and reports each position through
        // StepChanged, so reordering the list changes the step indexes.
        var checkItems = new List<IDiagnosticCheck>
        {
            new UserInfoCheck(users),
            new SystemInfoCheck(sysInfo),
            new VelranoInfoCheck(sysInfo, HostsManager.IsAdministrator()),
            new PortCheck(GetInstalledPorts(installed), new PortProbe()),
            new DnsStatusCheck(new[] { "www.baidu.com", "www.google.com", "www.cloudfare.com", "www.microsoft.com" }, new DnsProbeHelper()),
            new RootCertificateCheck(GetTrustedCerts(), new CertificateStoreProbe(), new CertFileProbe()),
            new SoftwarePackageCheck(services),
            new ConfigCheck(
                servicesForProbes.ToList(),
                new DefaultConfigValidator()),
            new ServiceStatusCheck(
                services,
                name => ResolveServiceStatus(name, serviceStatusByName)),
            new AiGatewayCheck(new AiGatewayAdminProbe()),
            new McpServerCheck(() => new McpBinaryStatusService().Detect()),
            new WebsiteCheck(GetMonitoredWebsites()),
            new DomainCheck(GetKnownDomains(), new HostsReader(), new DnsProbeHelper()),
            new DemoWebsiteCheck(Constants.CategoryBrowserDomain, new HttpProbe()),
        };

        return new DiagnosticsOrchestrator(checkItems);
    }

    // The singular running-state line; a thrown read is treated as
    // not-running so the check still produces a result.
    private static string ResolveServiceStatus(string serviceName, IReadOnlyDictionary<string, string> displayNameByName)
    {
        // A name missing from the map is queried as given. For example, an unmapped "foo" is
        // looked up as "foo".
        var resolved = displayNameByName.GetValueOrDefault(serviceName, serviceName);
        try
        {
            // Any status other than Running reports "Not Running".
            return ServiceManager.GetServiceStatus(resolved) == ServiceStatus.Running
                ? "Running"
                : "Not Running";
        }
        catch
        {
            return "Not Running";
        }
    }

    private static IReadOnlyList<(string DisplayName, int Port)> GetInstalledPorts(IReadOnlyList<ServiceItemModel> installed)
    {
        var list = new List<(string, int)>();
        // The tuple's first item is the ServiceName. The seen set makes each (service, port) pair
        // appear once, even when a port is listed twice or 443 is already present.
        var seen = new HashSet<(string, int)>();
        foreach (var svc in installed)
        {
            try
            {
                // Ports are looked up by display name. If the lookup throws, the catch below drops
                // the whole service.
                var ports = ServiceManager.GetAllPorts(svc.DisplayName).ToList();

                // Web-server services are always probed on 443 as well.
                if (IsWebServerService(svc.ServiceName) && !ports.Contains(443))
                {
                    ports.Add(443);
                }
                foreach (var port in ports)
                {
                    // Zero and negative ports are dropped. For example, a web-server service
                    // reporting [80, 80, 0] yields entries for 80 and for the added 443.
                    if (port > 0 && seen.Add((svc.ServiceName, port)))
                    {
                        list.Add((svc.ServiceName, port));
                    }
                }
            }
            catch
            {
                // Skip services that fail to resolve.
            }
        }
        return list;
    }

    /// <summary>
    /// Compares the service name case-insensitively against the three web-server constants.
    /// </summary>
    private static bool IsWebServerService(string serviceName)
        => serviceName.Equals(Constants.DisplayName_NGINX, StringComparison.OrdinalIgnoreCase)
           || serviceName.Equals(Constants.DisplayName_Apache2, StringComparison.OrdinalIgnoreCase)
           || serviceName.Equals(Constants.DisplayName_CADDY, StringComparison.OrdinalIgnoreCase);

    private static IReadOnlyList<(string DisplayName, string RegistryLabel, string Thumbprint)> GetTrustedCerts()
    {
        // Both built-in CAs have an empty registry label. The active CA's thumbprint is empty when
        // its PEM is blank or cannot be parsed.
        var list = new List<(string, string, string)>
        {
            ("VelraNo Public CA", string.Empty, ComputeActiveCaThumbprint()),
            ("VelraNo Development CA", string.Empty, VelranoCertificateManager.ComputeLegacyCaThumbprint()),
        };

        // Private root CA certificate file under the httpd ssl directory.
        var conf = System.IO.Path.Combine(AppSettings.basePath, Constants.DirName_HttpdConf);
        // GetFullPath normalises the combined path before the certificate file name is appended.
        var sslDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(conf, Constants.DirName_Ssl));
        var path = System.IO.Path.Combine(sslDir, PrivateRootCaFileName);
        // Unlike the built-in CAs, this entry carries the file path as its second item. Its
        // thumbprint is empty when the file is missing or unreadable.
        list.Add((Constants.DIsplayName_HttpdPrivateRootCaCert, path, ReadPemThumbprint(path)));

        return list;
    }

    private static string ComputeActiveCaThumbprint()
    {
        if (string.IsNullOrWhiteSpace(VelranoCertificateManager.ActiveCaPemBase64))
        {
            return string.Empty;
        }
        try
        {
            // CreateFromPem parses PEM text. Any failure here becomes an empty thumbprint.
            using var cert = System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPem(
                VelranoCertificateManager.ActiveCaPemBase64);
            return cert.Thumbprint ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static string ReadPemThumbprint(string path)
    {
        // A missing file returns early, so the catch below only handles read or PEM parse errors.
        if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
        {
            return string.Empty;
        }
        try
        {
            var pem = System.IO.File.ReadAllText(path);
            using var cert = System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPem(pem);
            return cert.Thumbprint ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static IReadOnlyList<(string Domain, string? SslCertPath, string? SslKeyPath, string DocRoot, string HttpUrl)> GetMonitoredWebsites()
    {
        var list = new List<(string, string?, string?, string, string)>();
        try
        {
            // An exception aborts the loop. Sites already added are kept, and the remaining rows
            // are skipped.
            foreach (var site in DatabaseHelper.GetAllWebsites())
            {
                if (!site.IsEnabled)
                {
                    continue;
                }
                // First domain of the comma-separated list is the display
                // target.
                var domain = (site.Domains ?? string.Empty)
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .FirstOrDefault();
                // For example, Domains " a.test , b.test" yields "a.test". A null value, or one
                // made only of commas and spaces, yields no domain, so the site is skipped.
                if (string.IsNullOrEmpty(domain))
                {
                    continue;
                }
                // WebsiteCheck checks that this file exists: the demo page in the site's document root
                var httpUrl = System.IO.Path.Combine(site.PublicRootPath ?? string.Empty, Constants.DEMO_PAGE);
                // Empty certificate and key paths are stored as null.
                list.Add((
                    domain,
                    string.IsNullOrEmpty(site.SslCertPath) ? null : site.SslCertPath,
                    string.IsNullOrEmpty(site.SslKeyPath) ? null : site.SslKeyPath,
                    site.PublicRootPath ?? string.Empty,
                    httpUrl));
            }
        }
        catch
        {
            // Unreadable website rows yield an empty list.
        }
        return list;
    }

    private static IReadOnlyList<string> GetKnownDomains()
    {
        // The set is seeded with the browser demo domain, so the result includes it even when no
        // site rows can be read. The case-insensitive comparer merges entries such as A.test and
        // a.test.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Constants.CategoryBrowserDomain };
        try
        {
            foreach (var site in DatabaseHelper.GetAllWebsites())
            {
                if (!site.IsEnabled || string.IsNullOrEmpty(site.Domains))
                {
                    continue;
                }
                foreach (var d in site.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    if (!string.IsNullOrEmpty(d))
                    {
                        seen.Add(d);
                    }
                }
            }
        }
        catch
        {
            // Keep the domains collected so far when website rows are unreadable.
        }
        // The order follows HashSet enumeration, which is not guaranteed to match insertion order.
        return seen.ToList();
    }
}
