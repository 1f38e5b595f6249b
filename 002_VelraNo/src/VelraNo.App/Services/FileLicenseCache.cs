/*
 * Keeps the same envelope format as the database cache in one file at a path given by the caller.
 * It reuses DatabaseLicenseCache.ParseContainer, so both backends classify content the same way. A
 * missing file loads as Empty and any exception as Failed. Saves write a temporary file and move
 * it over the target.
 */
using System.IO;
using System.Text.Json;
using VelraNo.Models;

namespace VelraNo.Services.Entitlement;

/// <summary>File-backed implementation for tests and environments without a host database service.</summary>
public sealed class FileLicenseCache : LicenseCache
{
    private readonly string m_Path;

    public FileLicenseCache(string path)
    {
        m_Path = path;
    }

    /// <inheritdoc />
    public string DegradedMarkerPath => m_Path + Strings.F_ban_8;

    /// <inheritdoc />
    public LicenseCacheLoadResult LoadOwned()
    {
        try
        {
            // Checking for the file first keeps a cache that was never written, or was cleared, at
            // Empty instead of letting a read exception report Failed.
            if (!File.Exists(m_Path))
            {
                return LicenseCacheLoadResult.Empty;
            }

            return DatabaseLicenseCache.ParseContainer(File.ReadAllText(m_Path));
        }
        catch
        {
            // Every exception type maps to Failed, not only I/O errors.
            return LicenseCacheLoadResult.Failed;
        }
    }

    /// <inheritdoc />
    public bool SaveOwned(string owner, EntitlementLicense license)
    {
        try
        {
            var directory = Path.GetDirectoryName(m_Path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Atomic publish: write a temp file then move it into place (File.Move overwrite) so a
            // concurrent reader never observes a truncated, half-written cache file.
            var temporaryPath = m_Path + Strings.F_Simple_naughty_J_e2c0a6d3db;
            File.WriteAllText(temporaryPath, JsonSerializer.Serialize(new EntitlementLicenseEnvelope
            {
                SchemaVersion = EntitlementLicenseEnvelope.CurrentSchemaVersion,
                Owner = owner,
                License = license,
            }));
            // The overwrite flag lets the move replace an existing cache file; without it, every
            // save after the first would throw and return false.
            File.Move(temporaryPath, m_Path, true);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <inheritdoc />
    public bool TryClear()
    {
        try
        {
            if (File.Exists(m_Path))
            {
                File.Delete(m_Path);
            }

            // Deleting nothing still succeeds, so clearing an absent cache returns true.
            return true;
        }
        catch
        {
            return false;
        }
    }
}
