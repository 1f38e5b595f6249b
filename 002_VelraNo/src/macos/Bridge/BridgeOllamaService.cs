/*
 * Removes a locally stored Ollama model in two stages, first its blobs on disk and then its
 * ai_models database row, and reports the outcome as an OllamaRemoveModelResult. Blob removal is
 * driven by the model's manifest. If fetching the manifest or deleting a blob fails, the model's
 * folder under the app base path is deleted instead. Either way the row is then removed, and a
 * failure at that step becomes a Fail result carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Data;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services.Bridge
{
    /// Result of removing an Ollama model: success plus a human-readable detail.
    public sealed class OllamaRemoveModelResult
    {
        public bool Success { get; init; }
        public string Detail { get; init; }

        /// <summary>
        /// Ok is one shared instance with a null Detail, and its init-only properties keep callers
        /// from altering it.
        /// </summary>
        public static readonly OllamaRemoveModelResult Ok = new() { Success = true };
        public static OllamaRemoveModelResult NotFound()
            => new() { Success = false, Detail = daa.eqy.aVj() };
        public static OllamaRemoveModelResult Fail(string detail)
            => new() { Success = false, Detail = detail };
    }

    public static class BridgeOllamaService
    {
        /// Remove a pulled / imported model: delete the on-disk blobs, then
        /// the ai_models row.
        public static async Task<OllamaRemoveModelResult> RemoveModelAsync(string modelName, string modelParameter)
        {
            var entities = DatabaseHelper.GetAllAiModelEntities();
            // Name and parameter are matched case-insensitively, and the first matching row is
            // used.
            var match = entities.FirstOrDefault(e => e.ModelName.Equals(modelName, StringComparison.OrdinalIgnoreCase)
                                                 && e.ModelParameter.Equals(modelParameter, StringComparison.OrdinalIgnoreCase));
            if (match == null) {
                return OllamaRemoveModelResult.NotFound();
            }
            // Without an id the row cannot be deleted, so nothing on disk is touched either.
            if (!match.Id.HasValue) {
                return OllamaRemoveModelResult.Fail(daa.eqy.cEj());
            }

            try
            {
                try
                {
                    var client = new OllamaRegistryClient();
                    var manifest = await client.GetManifestAsync(modelName, modelParameter, true);
                    // The config blob and every layer blob are removed concurrently. WhenAll waits
                    // for all of them and rethrows if any fails, which sends control to the folder
                    // fallback below.
                    var removeTasks = new List<Task>()
                    {
                        new OllamaModelLayerDownloadModel(modelName, manifest.config).RemoveBlob(),
                    };
                    foreach (var layer in manifest.layers)
                    {
                        removeTasks.Add(new OllamaModelLayerDownloadModel(modelName, layer).RemoveBlob());
                    }
                    await Task.WhenAll(removeTasks);

                    DebugLog.Log(daa.eqy.cEK()
                              + modelName + daa.eqy.Wh()
                              + modelParameter, daa.eqy.cEk(), daa.eqy.cEL());
                }
                catch (Exception e)
                {
                    DebugLog.Log(daa.eqy.cEl()
                              + modelName + daa.eqy.Wh()
                              + modelParameter + daa.eqy.WK()
                              + e.Message + daa.eqy.cEM(), daa.eqy.cEk(), daa.eqy.cEL());

                    // This fallback runs when the manifest cannot be fetched or a blob removal
                    // fails, and it deletes the model's whole folder recursively. A failure here
                    // is only logged, so the database row is still removed.
                    var folderPath = System.IO.Path.Combine(AppSettings.basePath, daa.eqy.aeO(),
                                   daa.eqy.aVh(), daa.eqy.aQu(),
                                   modelName, modelParameter);

                    if (System.IO.Directory.Exists(folderPath))
                    {
                        try
                        {
                            System.IO.Directory.Delete(folderPath, true);
                            DebugLog.Log(daa.eqy.cEm() + folderPath, daa.eqy.cEk(), daa.eqy.cEL());
                        }
                        catch (Exception e2)
                        {
                            DebugLog.Log(daa.eqy.cEN() + folderPath + daa.eqy.WK() + e2.Message, daa.eqy.cEk(), daa.eqy.cEL());
                        }
                    }
                }

                // The row is deleted whether blob cleanup succeeded or fell back, and an exception
                // here is returned as Fail with its message.
                DatabaseHelper.DeleteAiModelById(match.Id.Value);
                return OllamaRemoveModelResult.Ok;
            }
            catch (Exception ex)
            {
                return OllamaRemoveModelResult.Fail(ex.Message);
            }
        }
    }
}
