/*
 * Stores the owner-scoped license as one JSON setting row in the app database, with static hooks
 * that, when set, replace the database read or write. LoadOwned turns a missing or empty row into
 * Empty and any read exception into Failed, and otherwise hands the text to ParseContainer.
 * ParseContainer separates current-schema envelopes from older bare-license JSON. Saves and clears
 * both go through WriteContainer, and a clear writes a null value.
 */
using System;
using System.IO;
using System.Text.Json;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services.Entitlement;

/// <summary>Persists the owner-scoped signed license JSON to the app's settings table.</summary>
public sealed class DatabaseLicenseCache : LicenseCache
{
    /// <summary>
    /// The row name is the type name of EntitlementLicense, so renaming that type changes which row
    /// is read and written, and rows saved under the old name are no longer found.
    /// </summary>
    internal const string SettingName = nameof(EntitlementLicense);

    public const string DegradedMarkerFileName = "entitlement-persist-degraded.marker";

    /// <summary>
    /// When set, UpsertHook receives the setting name and value in place of
    /// DatabaseHelper.TryUpsertSetting, and its return value becomes the save or clear result.
    /// </summary>
    internal static Func<string, string, bool>? UpsertHook;
    /// <summary>
    /// LoadHook short-circuits LoadOwned only when it returns a value; a null return falls through
    /// to the real database read.
    /// </summary>
    internal static Func<LicenseCacheLoadResult?>? LoadHook;

    /// <summary>Test seam overriding the degraded-flag store's path derivation.</summary>
    internal static Func<string?>? DegradedMarkerPathOverride;

    /// <inheritdoc />
    public string DegradedMarkerPath
    {
        get
        {
            // The static is read once into a local, so another thread clearing it between the
            // check and the call cannot cause a null invocation.
            var hook = DegradedMarkerPathOverride;
            if (hook is not null)
            {
                return hook();
            }

            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                PathHelper.AppDataDirectoryName,
                Strings.F_d_irectoryDatabase);
        }
    }

    /// <inheritdoc />
    public LicenseCacheLoadResult LoadOwned()
    {
        var hook = LoadHook;
        if (hook is not null)
        {
            var result = hook();
            if (result is not null)
            {
                return result.Value;
            }
        }

        // A database that cannot be read must never look like an empty cache.
        try
        {
            var raw = DatabaseHelper.GetSettingValueByName(SettingName);
            // This is also the state TryClear leaves behind, because it writes a null value.
            if (string.IsNullOrEmpty(raw))
            {
                return LicenseCacheLoadResult.Empty;
            }

            return ParseContainer(raw);
        }
        catch (Exception ex)
        {
            DebugLog.Log(Strings.F_ban_7_license_cache_unreadable + ex.GetType().Name, nameof(LicenseCacheLoadStatus), Strings.DebugLog_License);
            return LicenseCacheLoadResult.Failed;
        }
    }

    internal static LicenseCacheLoadResult ParseContainer(string raw)
    {
        try
        {
            var envelope = JsonSerializer.Deserialize<EntitlementLicenseEnvelope>(raw);
            // Any one of three conditions sends the text down the legacy path: no license, a
            // schema version other than 1, or a missing owner. For example, a version-1 envelope
            // with a license but no owner counts as legacy.
            if (envelope?.License is null || envelope.SchemaVersion != EntitlementLicenseEnvelope.CurrentSchemaVersion || string.IsNullOrEmpty(envelope.Owner))
            {
                // The same raw text is parsed again as a bare license, and the result may carry a
                // null license if that parse fails too.
                return LicenseCacheLoadResult.LegacyWith(ParseLicense(raw));
            }

            return new LicenseCacheLoadResult(LicenseCacheLoadStatus.Loaded, envelope.Owner, envelope.License);
        }
        catch (JsonException)
        {
            // Malformed JSON gives Legacy with no license rather than Failed, so bad content is
            // kept apart from an unreadable database.
            return LicenseCacheLoadResult.Legacy;
        }
    }

    private static EntitlementLicense? ParseLicense(string raw)
    {
        try
        {
            return JsonSerializer.Deserialize<EntitlementLicense>(raw);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public bool SaveOwned(string owner, EntitlementLicense license)
    {
        // Because the envelope is wrapped with the current schema version and an owner, the next
        // load of this row returns Loaded.
        return WriteContainer(JsonSerializer.Serialize(new EntitlementLicenseEnvelope
        {
            SchemaVersion = EntitlementLicenseEnvelope.CurrentSchemaVersion,
            Owner = owner,
            License = license,
        }));
    }

    /// <inheritdoc />
    public bool TryClear()
    {
        return WriteContainer(null);
    }

    private static bool WriteContainer(string? value)
    {
        var hook = UpsertHook;
        return hook is not null
            ? hook(SettingName, value!)
            : DatabaseHelper.TryUpsertSetting(SettingName, value);
    }
}
