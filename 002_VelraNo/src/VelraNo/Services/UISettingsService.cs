/*
 * Keeps one process-wide UI settings object and stores it as indented JSON in a VelraNo folder
 * under the user's local application data directory. Callers get the object from Instance and read
 * or change it through Settings. A load replaces it from disk, and a save writes the current
 * object back. Each load and save has an async and a blocking form that follow the same rules. No
 * I/O or JSON error leaves these methods: each is logged through DebugLog and then swallowed.
 */
using System;
using System.IO;
using System.Text.Json;
using VelraNo.Models;

namespace VelraNo.Services;

public class UISettingsService
{
    private static UISettingsService? _instance;
    private static readonly object _lock = new();

    private const string SettingsFileName = "ui_settings.json";

    /// <summary>
    /// Double-checked locking: the outer null test skips the lock once the instance exists, and ??=
    /// inside the lock keeps two threads that both saw null from creating two instances.
    /// </summary>
    public static UISettingsService Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    _instance ??= new UISettingsService();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Returns whichever object _settings holds now; a load replaces that object, so a reference
    /// taken before loading is not the one later saves write.
    /// </summary>
    public UISettings Settings => _settings;

    private UISettings _settings = new();

    /// <summary>
    /// Computed once per process; all load and save methods read and write only this path.
    /// </summary>
    private static readonly string _filePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "VelraNo",
        "ui_settings.json");

    /// <summary>
    /// Private so that Instance is the only way to get an object.
    /// </summary>
    private UISettingsService()
    {
    }

    public async System.Threading.Tasks.Task LoadAsync()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                var json = await File.ReadAllTextAsync(_filePath);
                var settings = JsonSerializer.Deserialize<UISettings>(json);
                // A null result, as from a file holding the JSON literal null, leaves _settings as
                // it was rather than resetting it.
                if (settings != null)
                {
                    _settings = settings;
                    VelraNo.Utils.DebugLog.Log($"Loaded UI settings from {_filePath}", "LoadAsync", "UISettings", System.Array.Empty<object>());
                }
                else
                {
                    VelraNo.Utils.DebugLog.Log("Deserialized UI settings was null, using defaults", "LoadAsync", "UISettings", System.Array.Empty<object>());
                }
            }
            else
            {
                VelraNo.Utils.DebugLog.Log($"UI settings file not found at {_filePath}, using defaults", "LoadAsync", "UISettings", System.Array.Empty<object>());
            }
        }
        catch (Exception ex)
        {
            VelraNo.Utils.DebugLog.Log($"Failed to load UI settings: {ex.Message}", "LoadAsync", "UISettings", System.Array.Empty<object>());
            // Any read or parse failure, such as malformed JSON, discards what was loaded earlier
            // and falls back to a fresh default UISettings.
            _settings = new UISettings();
        }
    }

    /// <summary>
    /// Same rules as LoadAsync but blocking, and it logs nothing when the file is missing or
    /// deserializes to null.
    /// </summary>
    public void LoadSync()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                var json = File.ReadAllText(_filePath);
                var settings = JsonSerializer.Deserialize<UISettings>(json);
                if (settings != null)
                {
                    _settings = settings;
                    VelraNo.Utils.DebugLog.Log($"Loaded UI settings (sync) from {_filePath}", "LoadSync", "UISettings", System.Array.Empty<object>());
                }
            }
        }
        catch (Exception ex)
        {
            VelraNo.Utils.DebugLog.Log($"Failed to load UI settings (sync): {ex.Message}", "LoadSync", "UISettings", System.Array.Empty<object>());
            _settings = new UISettings();
        }
    }

    public async System.Threading.Tasks.Task SaveAsync()
    {
        try
        {
            var directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                if (!Directory.Exists(directory))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(directory);
                }

                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(_settings, options);
                // Overwrites the whole file with the current object's full state.
                await File.WriteAllTextAsync(_filePath, json);
                VelraNo.Utils.DebugLog.Log($"Saved UI settings to {_filePath}", "SaveAsync", "UISettings", System.Array.Empty<object>());
            }
            else
            {
                VelraNo.Utils.DebugLog.Log($"Could not determine directory for {_filePath}, skipping save", "SaveAsync", "UISettings", System.Array.Empty<object>());
            }
        }
        catch (Exception ex)
        {
            // The exception is swallowed, so a caller cannot tell a failed save from a successful
            // one.
            VelraNo.Utils.DebugLog.Log($"Failed to save UI settings: {ex.Message}", "SaveAsync", "UISettings", System.Array.Empty<object>());
        }
    }

    /// <summary>
    /// Blocking twin of SaveAsync; it logs only on failure.
    /// </summary>
    public void SaveSync()
    {
        try
        {
            var directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(_settings, options);
                File.WriteAllText(_filePath, json);
            }
        }
        catch (Exception ex)
        {
            VelraNo.Utils.DebugLog.Log($"Failed to save UI settings: {ex.Message}", "SaveSync", "UISettings", System.Array.Empty<object>());
        }
    }
}
