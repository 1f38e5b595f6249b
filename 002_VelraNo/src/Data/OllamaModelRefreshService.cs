using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// Refreshes which model versions are installed: asks the local Ollama server (/api/tags at the configured listen
/// address and port) for its models and marks the ai_models rows. When Ollama doesn't answer, the rows stay as they are.
/// </summary>
public class OllamaModelRefreshService
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(5) };

    public void RefreshModels()
    {
        RefreshAsync().GetAwaiter().GetResult();
    }

    public async Task RefreshAsync()
    {
        var config = OllamaConfigDataModel.ReadSettings() ?? new OllamaConfigDataModel();
        var host = config.Listen is "" or "0.0.0.0" ? "127.0.0.1" : config.Listen;
        var url = $"http://{host}:{config.Port}/api/tags";

        HashSet<string> installed;
        try
        {
            using var document = JsonDocument.Parse(await _httpClient.GetStringAsync(url));
            installed = document.RootElement.GetProperty("models").EnumerateArray()
                .Select(m => m.GetProperty("name").GetString() ?? string.Empty)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Ollama models not refreshed, {url}: {ex.Message}");
            return;
        }

        foreach (var model in DatabaseHelper.GetAllAiModelEntities())
        {
            var isInstalled = installed.Contains($"{model.ModelName}:{model.ModelParameter}");
            if (model.Id.HasValue && model.Installed != isInstalled)
            {
                DatabaseHelper.UpdateAIModelStatus(model.Id.Value, isInstalled);
            }
        }

        DebugLog.Log($"Ollama models refreshed: {installed.Count} installed");
    }
}
