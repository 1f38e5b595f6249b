using System;
using System.IO;

namespace VelraNo.Utils;

/// <summary>
/// Decides whether an existing data directory already holds a fully initialized
/// MySQL-family dataset, so pressing start can reuse it instead of wiping it and
/// re-running the first-run initialization.
/// </summary>
public static class DataDirectoryInspector
{
    public const string InitializedFlagFileName = "velrano_initialized.flag";

    /// <param name="dataDirectory">The service data directory. May be empty.</param>
    /// <param name="fileExists">File probe, injected so this can run without disk I/O.</param>
    /// <param name="directoryExists">Directory probe, injected for the same reason.</param>
    /// <remarks>
    /// VelraNo's own marker is trusted on its own.
    /// </remarks>
    public static bool IsMySqlFamilyInitialized(string? dataDirectory,
        Func<string, bool> fileExists, Func<string, bool> directoryExists)
    {
        ArgumentNullException.ThrowIfNull(fileExists);
        ArgumentNullException.ThrowIfNull(directoryExists);

        // An empty or missing directory reports false, so initialization runs.
        if (string.IsNullOrWhiteSpace(dataDirectory) || !directoryExists(dataDirectory!))
        {
            return false;
        }

        // The marker answers on its own, without looking for any engine files.
        if (fileExists(Path.Combine(dataDirectory!, InitializedFlagFileName)))
        {
            return true;
        }

        // The shared tablespace file together with the system schema directory counts as an
        // initialized dataset.
        if (fileExists(Path.Combine(dataDirectory!, "ibdata1"))
            && directoryExists(Path.Combine(dataDirectory!, "mysql")))
        {
            return true;
        }

        // From here on, the system schema directory is required.
        var systemSchema = Path.Combine(dataDirectory!, "mysql");
        if (!directoryExists(systemSchema))
        {
            return false;
        }

        // A binary log index, or the first or second log file, under either prefix counts as
        // initialized.
        foreach (var prefix in new[] { "mysql", "mariadb" })
        {
            foreach (var suffix in new[] { "-bin.index", "-bin.000001", "-bin.000002" })
            {
                if (fileExists(Path.Combine(systemSchema, prefix + suffix)))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
