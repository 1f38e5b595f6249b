/*
 * Loads and saves the clock integrity state as one JSON object under a single settings key. The
 * object holds three properties: the highest observed wall time, the server time anchor and a
 * rollback flag. Load maps read failures, blank values and corrupt JSON to the default state. Save
 * throws ClockIntegrityStoreException when the upsert reports failure. Timestamps are written as
 * UTC round-trip strings and read back with the invariant culture.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Services.Entitlement;

/// <summary>
/// Default <see cref="IClockIntegrityStore"/>. Persists the ratchet as
/// a JSON blob under a single settings key.
/// </summary>
public sealed class SettingsClockIntegrityStore : IClockIntegrityStore
{
    public const string SettingKey = "clock_integrity_state";

    public ClockIntegrityState Load()
    {
        // A read failure or a corrupt blob is logged and yields the
        // default state.
        string? json;
        try
        {
            json = DatabaseHelper.GetSettingValueByName(SettingKey);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"[clockIntegrity] store read failed:{ex.GetType().Name}", "Warning", "SettingsClockIntegrityStore.Load");
            // Returning default here makes a read error look the same to callers as an empty
            // store.
            return default;
        }
        if (string.IsNullOrWhiteSpace(json))
        {
            return default;
        }
        try
        {
            // A stored JSON null deserializes to null and also falls back to default. Only
            // JsonException is caught here.
            var stored = JsonSerializer.Deserialize<StoredState>(json);
            if (stored is null)
            {
                return default;
            }
            // Each timestamp is parsed on its own, so one missing or unparseable field becomes
            // null without discarding the other fields.
            return new ClockIntegrityState(
                Parse(stored.Max),
                Parse(stored.Anchor),
                stored.Rollback);
        }
        catch (JsonException ex)
        {
            DebugLog.Log($"[clockIntegrity] store json corrupt:{ex.GetType().Name}", "Warning", "SettingsClockIntegrityStore.Load");
            return default;
        }
    }

    public void Save(ClockIntegrityState state)
    {
        var json = JsonSerializer.Serialize(new StoredState
        {
            Max = Format(state.MaxObservedWall),
            Anchor = Format(state.ServerTimeAnchor),
            Rollback = state.RollbackDetected,
        });
        // The whole state is written at once via a single upsert.
        if (!DatabaseHelper.TryUpsertSetting(SettingKey, json))
        {
            throw new ClockIntegrityStoreException("upsert returned false");
        }
    }

    private static DateTimeOffset? Parse(string? value)
    {
        // RoundtripKind keeps the stored offset. Text that fails TryParse yields null instead of
        // throwing.
        return string.IsNullOrEmpty(value)
               || !DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed)
            ? null
            : parsed;
    }

    // "O" is the round-trip form; values are stored in UTC.
    private static string? Format(DateTimeOffset? value)
    {
        // ToUniversalTime runs first, so a value at +08:00 is stored with a +00:00 offset.
        return value is null ? null : value.Value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The JSON names come from the attributes. A missing property deserializes to null or false,
    /// so renaming one would make existing blobs load without that field.
    /// </summary>
    private sealed class StoredState
    {
        [JsonPropertyName("max_observed_wall")] public string? Max { get; set; }

        [JsonPropertyName("server_time_anchor")] public string? Anchor { get; set; }

        [JsonPropertyName("rollback_detected")] public bool Rollback { get; set; }
    }
}
