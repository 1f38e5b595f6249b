using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Microsoft.AspNetCore.Builder;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Stubs;
using VelraNo.ViewModels;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The AI models page against the Ollama stand-in (local /api/tags and the registry): pull, list, uninstall, unknown model.</summary>
[Collection("App")]
public class AiModelTests
{
    private static int _port;
    private static readonly string Registry = Path.Combine(Path.GetTempPath(), "velrano-ollama-registry-" + Environment.ProcessId);
    private static string Models => AiViewModel.GetOllamaModesFolder();

    /// <summary>The registry address is read once: point it at the stand-in's free loopback port.</summary>
    [ModuleInitializer]
    internal static void PointTheAppAtTheStandIn()
    {
        _port = FreePort();
        Environment.SetEnvironmentVariable("OLLAMA_REGISTRY_URL", $"http://127.0.0.1:{_port}/v2/library");
    }

    // llama3.2:1b (a row of the catalogue) in the registry folder: a model layer of random bytes and a params layer;
    // Ollama's settings point the page at the stand-in's port
    private static async Task<(WebApplication Ollama, byte[] Model)> Start()
    {
        StartDatabase();
        DatabaseHelper.UpsertSetting(OllamaConfigDataModel.SettingKey, JsonSerializer.Serialize(new OllamaConfigDataModel { Port = _port.ToString() }));
        var folder = Directory.CreateDirectory(Path.Combine(Registry, "llama3.2", "1b")).FullName;
        var model = RandomNumberGenerator.GetBytes(300_000);
        File.WriteAllBytes(Path.Combine(folder, "model"), model);
        File.WriteAllText(Path.Combine(folder, "params"), "{\"temperature\":0.7}");
        var ollama = Ollama.Build(new Ollama.Options(_port, Registry, Models), $"http://127.0.0.1:{_port}");
        await ollama.StartAsync();
        return (ollama, model);
    }

    private static async Task Stop(WebApplication ollama)
    {
        await ollama.StopAsync();
        Directory.Delete(Registry, true);
        if (Directory.Exists(Models)) Directory.Delete(Models, true);
    }

    private static async Task<OllamaModelVersionModel> Open(string model, string tag)
    {
        var vm = new AiViewModel();
        await vm.LoadData();
        return vm.FilteredModelList.Single(m => m.ModelName == model).ModelVersionList.Single(v => v.ModelParameter == tag);
    }

    private static string Blob(byte[] data) => Path.Combine(Models, "blobs", "sha256-" + Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant());

    [AvaloniaFact]
    public async Task A_pulled_version_is_listed_by_ollama_as_installed_and_uninstall_removes_it()
    {
        var (ollama, model) = await Start();
        try
        {
            var version = await Open("llama3.2", "1b");
            Assert.False(version.Installed);

            await version.StartDownloadModelAsync();

            Assert.True(version.Installed);
            Assert.Equal(model, File.ReadAllBytes(Blob(model)));
            Assert.Contains("llama3.2:1b", await new HttpClient().GetStringAsync($"http://127.0.0.1:{_port}/api/tags"));

            // the installed state comes from Ollama's list, not only from the row the pull marked
            DatabaseHelper.UpdateAiModelStatus(version.Id, false);
            Assert.True((await Open("llama3.2", "1b")).Installed);

            await version.UnInstallModelAsync();

            Assert.False(File.Exists(Blob(model)));
            Assert.False((await Open("llama3.2", "1b")).Installed);
        }
        finally
        {
            await Stop(ollama);
        }
    }

    [AvaloniaFact]
    public async Task A_version_the_registry_does_not_have_is_not_installed_and_nothing_is_written()
    {
        var (ollama, _) = await Start();
        try
        {
            var version = await Open("llama3.2", "90b");

            await version.StartDownloadModelAsync();

            Assert.False(version.Installed);
            Assert.False(version.IsDownloading);
            Assert.False(Directory.Exists(Path.Combine(Models, "blobs")));
            Assert.False((await Open("llama3.2", "90b")).Installed);
        }
        finally
        {
            await Stop(ollama);
        }
    }
}
