/*
 * Drives an external command-line executable through child processes to look up or create a named
 * tunnel and to register DNS routes for subdomains. GetOrCreateTunnel first runs a listing command
 * and takes the ID from the first regex group matched against its standard output. Only when that
 * gives null or empty does it run a create command and parse the ID from that output, throwing if
 * nothing matches. RegisterDomainsForDNSAsync runs one route command per site through
 * RunCommandAsync, which appends a record of each run to a log file and throws on a non-zero exit
 * code. The class holds no fields, so calls share only the executable paths that PathConvertor
 * resolves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using daa;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services.Bridge;

public static class BridgeCloudflaredTunnelService
{
    /// <summary>
    /// Return the ID with specific tunnel name
    /// </summary>
    public static string GetOrCreateTunnel(string tunnelName)
    {
        // An empty string from FindTunnel counts the same as no match, so the create command also
        // runs in that case.
        var id = FindTunnel(tunnelName);
        if (!string.IsNullOrEmpty(id))
            return id;

        return CreateTunnelAndGetID(tunnelName);
    }

    /// <summary>
    /// Blocks until the child process exits. Returns the first capture group of the first match, or
    /// null when no part of the listing matches the built pattern.
    /// </summary>
    private static string? FindTunnel(string tunnelName)
    {
        var process = new Process();
        process.StartInfo = new ProcessStartInfo
                            {
                                FileName =
                                    PathConvertor.GetFullPath(daa.eqy.aus(), daa.eqy.auT()),
                                Arguments = daa.eqy.aut(),
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                UseShellExecute = false,
                                CreateNoWindow = true
                            };

        process.Start();
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        // The exit code is not checked, so a listing that fails ends up as null here and leads
        // GetOrCreateTunnel on to creation.
        process.WaitForExit();
        var rawPattern = daa.eqy.auU() + tunnelName + daa.eqy.auu();
        // Multiline makes any ^ and $ in the built pattern match at each line of the listing
        // rather than only at the ends of the whole output.
        var match = Regex.Match(output, rawPattern, RegexOptions.Multiline);
        if (match.Success)
        {
            return match.Groups[1].Value;
        }

        return null;
    }

    /// <summary>
    /// Unlike FindTunnel, a missing ID here is an error, and the exception message carries the
    /// whole standard output so the printed result can be seen.
    /// </summary>
    private static string CreateTunnelAndGetID(string tunnelName)
    {
        var process = new Process();
        process.StartInfo = new ProcessStartInfo
                            {
                                FileName =
                                    PathConvertor.GetFullPath(daa.eqy.aus(), daa.eqy.auT()),
                                Arguments = daa.eqy.auV() + tunnelName,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                UseShellExecute = false,
                                CreateNoWindow = true
                            };

        process.Start();
        var output = process.StandardOutput.ReadToEnd();
        // Success is judged only by the regex match on standard output; neither standard error nor
        // the exit code is looked at.
        process.WaitForExit();
        var match = Regex.Match(output, daa.eqy.auv());
        if (!match.Success)
        {
            throw new Exception(daa.eqy.auW() + output);
        }

        return match.Groups[1].Value;
    }

    /// <summary>
    /// Register all domain to DNS
    /// </summary>
    /// <param name="tunnelName">The tunnel name</param>
    /// <param name="websites">Sub-Domain set</param>
    public static async Task<string> RegisterDomainsForDNSAsync(string tunnelName,
                                                                 CloudflaredTunnelDomainInfo[] websites)
    {
        // Starts from a default value, and each site whose output matches replaces it. The result
        // is therefore the value from the last matching site, or the default when no site matches
        // or the array is empty.
        var domain = daa.eqy.Px();

        var routeDNS = PathConvertor.GetFullPath(daa.eqy.cdU());

        // Sites are handled one by one, and a failure is logged before the loop moves on, so one
        // bad subdomain does not stop the rest.
        foreach (var site in websites) {
            var arguments = daa.eqy.cdu() + tunnelName + daa.eqy.pO()
                            + site.SubDomain;
            try {
                var dns = await RunCommandAsync(routeDNS, arguments);

                // dns is the record built by RunCommandAsync, which begins with its own header
                // line rather than the bare command output, so this prefix test and the regex
                // below run against that whole text.
                if (dns.StartsWith(daa.eqy.cdV())) {
                    //Skip registering
                } else {
                    // One of two patterns is chosen by whether the text contains a marker
                    // substring; in either case group 1 holds the name taken as the domain.
                    var pattern = dns.Contains(daa.eqy.cdv())
                                      ? daa.eqy.cdw()
                                      : daa.eqy.cdW();
                    var match = Regex.Match(dns, pattern);

                    if (match.Success && match.Groups.Count > 1) {
                        var subdomain = match.Groups[1].Value;
                        // If the captured name begins with the site's subdomain plus a fixed
                        // suffix S, that prefix is removed. Example: with SubDomain "api", a
                        // capture of "api" + S + "rest" becomes "rest".
                        var toFixSubdomain = site.SubDomain + daa.eqy.nV();

                        if (subdomain.StartsWith(toFixSubdomain)) {
                            subdomain = subdomain.Substring(toFixSubdomain.Length);
                        }
                        domain = subdomain;
                    }
                }
            } catch (Exception ex) {
                // Exceptions are only logged, including the non-zero-exit exception from
                // RunCommandAsync, so the caller never learns which sites failed.
                DebugLog.Log(daa.eqy.cdX() + ex.Message,
                             daa.eqy.cdx(),
                             daa.eqy.cdY());
            }
        }

        return domain;
    }

    /// <summary>
    /// Reads all of standard output, then all of standard error, then awaits exit. It returns the
    /// log record it builds, not the raw output, and RegisterDomainsForDNSAsync parses that record.
    /// </summary>
    private static async Task<string> RunCommandAsync(string executablePath, string arguments)
    {
        var processStartInfo = new ProcessStartInfo {
                                              FileName = executablePath,
                                              Arguments = arguments,
                                              RedirectStandardOutput = true,
                                              RedirectStandardError = true,
                                              UseShellExecute = false,
                                              CreateNoWindow = true
                                          };

        using (var process = new Process {
                                             StartInfo = processStartInfo
                                         }) {
            process.Start();

            var output = await process.StandardOutput.ReadToEndAsync();
            var error = await process.StandardError.ReadToEndAsync();

            await process.WaitForExitAsync();

            // Write logs to file for debug.
            var filePath = PathConvertor.CreateAndGetFullFilePath(daa.eqy.cds());

            var logContent = new System.Text.StringBuilder();
            // The file is opened in append mode, so each run adds to the same file. The record is
            // written before the exit code is checked, so failed runs are logged too.
            using (var logFile = new StreamWriter(filePath, true)) {
                logContent.AppendLine(
                    $"{daa.eqy.cdT()}{executablePath}{daa.eqy.pO()}{arguments}");
                logContent.AppendLine(daa.eqy.Ctj());
                logContent.AppendLine($"{output}");
                if (!string.IsNullOrEmpty(error)) {
                    logContent.AppendLine(daa.eqy.CtR());
                    logContent.AppendLine($"{error}");
                }

                logFile.WriteLine(logContent.ToString());
            }

            // A non-zero exit becomes an exception carrying the exit code and standard error,
            // raised only after the log has been written.
            if (process.ExitCode != 0) {
                throw new Exception(
                    $"{daa.eqy.cdt()}{process.ExitCode}{daa.eqy.WK()}{error}");
            }

            return logContent.ToString();
        }
    }
}
