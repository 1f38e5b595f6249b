using System.Text.Json;
using VelraNo.Helpers;

namespace VelraNo.Models;

public partial class OllamaConfigDataModel
{
    //  设置页（EditConfigView，页面标题 "Ollama"）保存配置的键：<PageTitle>_default_config_json。
    public const string SettingKey = "Ollama_default_config_json";

    /// <summary>
    /// The saved Ollama configuration, or null when none was saved yet.
    /// </summary>
    public static OllamaConfigDataModel? ReadSettings()
    {
        var json = DatabaseHelper.GetSettingByKeyName(SettingKey);

        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<OllamaConfigDataModel>(json);
    }
}
