using System.Text.RegularExpressions;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ConfigHelper;

/// <summary>
/// Owns the AI Gateway v1 compatibility service-manifest data file, which
/// records the proxy port, the admin port and the manifest path.
///
/// File format (INI-style, comments allowed):
///
///     proxy_port = 11580
///     admin_port = 11581
///     manifest = ...
/// </summary>
public static class AiGatewayConfHelper
{
    /// <summary>
    /// Default ports written to the file and used when it cannot be read.
    /// </summary>
    public const int DefaultProxyPort = 11580;
    public const int DefaultAdminPort = 11581;

    public static string EtcDirectory =>
        Path.Combine(AppSettings.basePath, AiGatewayPackageConstants.DataDirectory, AiGatewayPackageConstants.ManifestDirectory);

    public static string ConfigFilePath =>
        Path.Combine(EtcDirectory, AiGatewayPackageConstants.ManifestFileName);

    /// <summary>
    /// Generate or refresh the compatibility file with the default ports.
    /// </summary>
    public static Task GenerateConf(string serviceName, string majorVersion)
    {
        try
        {
            Directory.CreateDirectory(EtcDirectory);
            // Rewrites the whole file every call, so any ports edited by hand are reset to 11580
            // and 11581.
            File.WriteAllText(ConfigFilePath, BuildFileContent(DefaultProxyPort, DefaultAdminPort, AiGatewayPackageConstants.V1ManifestRelativePath));
            DebugLog.Log($"ai-gateway-v1-compat.conf generated at {ConfigFilePath}", ConstantsLibrary.SECTION_ConfSaveHelper);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Failed to write ai-gateway-v1-compat.conf at {ConfigFilePath}: {ex.Message}", ConstantsLibrary.SECTION_ConfSaveHelper);
        }

        // Write failures are only logged, so the returned task always completes successfully.
        return Task.CompletedTask;
    }

    public static int ReadProxyPort()
        => ReadIntKey(AiGatewayPackageConstants.ProxyPortKey, DefaultProxyPort);

    public static int ReadAdminPort()
        => ReadIntKey(AiGatewayPackageConstants.AdminPortKey, DefaultAdminPort);

    private static string BuildFileContent(int proxyPort, int adminPort, string manifestPath)
    {
        return string.Concat(new[]
        {
            "# AI Gateway v1 compatibility service manifest, maintained by VelraNo.\n# Flat keys read by older Service Manager builds and external scripts.\n",
            $"proxy_port = {proxyPort}\n",
            $"admin_port = {adminPort}\n",
            "manifest = ",
            manifestPath,
            "\n"
        });
    }

    private static int ReadIntKey(string key, int fallback)
    {
        try
        {
            // A missing file is normal before the first write and yields the default port without
            // logging.
            if (!File.Exists(ConfigFilePath)) return fallback;

            var content = File.ReadAllText(ConfigFilePath);
            // Multiline anchors need the key alone on its line with only digits after "=", so
            // negative, quoted or commented values miss. With duplicate keys the first wins.
            // Values above int.MaxValue fail TryParse and fall back.
            var match = Regex.Match(content, @"(?m)^\s*" + Regex.Escape(key) + @"\s*=\s*(\d+)\s*$");
            if (match.Success && int.TryParse(match.Groups[1].Value, out var n)) return n;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Failed to read {key} from ai-gateway-v1-compat.conf: {ex.Message}", ConstantsLibrary.SECTION_AI_Gateway);
        }

        return fallback;
    }
}
