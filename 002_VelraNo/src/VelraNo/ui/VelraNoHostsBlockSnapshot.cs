using System;
using System.Globalization;
using System.IO;

namespace VelraNo.Services
{
    internal static class VelraNoHostsBlockSnapshot
    {
        static readonly string[] BindAddresses = { "127.0.0.1", "::1", "0.0.0.0", "[::]" };

        public static string? Normalize(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // Only absolute URIs are accepted, so "localhost:8080" without a scheme returns null.
            if (!Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri))
            {
                return null;
            }

            var host = uri.Host.ToLowerInvariant();
            if (host.Length == 0)
            {
                return null;
            }

            if (Array.IndexOf(BindAddresses, host) >= 0)
            {
                host = "127.0.0.1";
            }

            if (!uri.IsDefaultPort)
            {
                return host + ":" + uri.Port.ToString(CultureInfo.InvariantCulture);
            }

            return host;
        }

        public static bool Matches(string? candidate, string? expected)
        {
            var candidateKey = Normalize(candidate);
            var expectedKey = Normalize(expected);
            // Two unparseable values never match each other.
            return candidateKey != null && expectedKey != null && string.Equals(candidateKey, expectedKey, StringComparison.Ordinal);
        }

        public static bool Contains(string? text, string? expected)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            var expectedKey = Normalize(expected);
            if (expectedKey == null)
            {
                return false;
            }

            var lower = text.ToLowerInvariant();
            // The text is lowercased to match the lowercase key, and any substring counts.
            if (lower.Contains(expectedKey, StringComparison.Ordinal))
            {
                return true;
            }

            var portSeparator = expectedKey.LastIndexOf(':');
            if (portSeparator < 0)
            {
                return false;
            }

            var portSuffix = expectedKey.Substring(portSeparator);
            foreach (var bind in BindAddresses)
            {
                if (lower.Contains(bind + portSuffix, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool FileContains(string path, string? expected)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                return Contains(File.ReadAllText(path), expected);
            }
            catch
            {
                // Read errors count as no match.
                return false;
            }
        }
    }
}
