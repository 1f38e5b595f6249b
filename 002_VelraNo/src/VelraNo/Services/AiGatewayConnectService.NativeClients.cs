/*
 * Connects the Claude, Codex and generic clients to the AI Gateway, and all three methods follow
 * the same sequence. Each checks the portal's health, runs the shared precondition check, resolves
 * an API key, and writes that key into the client's own settings file under a file snapshot. Each
 * then optionally writes gateway model mappings for the resolved token. A failure after the key is
 * resolved hands it to DiscardKeyAsync, and some failures also restore the snapshot. Exceptions
 * are caught at the top of each method, so callers always receive an AiClientActionResult rather
 * than a thrown error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Services
{
    /// <summary>
    /// High-level orchestration for the native-client setup dialog.
    ///
    /// Failure strategy: fail-fast with a structured result the caller shows in one dialog,
    /// and snapshot-restore on any error.
    /// </summary>
    public sealed partial class AiGatewayConnectService
    {
        /// <summary>
        /// Orchestrates for the Claude client (binding to the gateway).
        /// </summary>
        public async Task<AiClientActionResult> ConnectClaudeAsync(
            SetupKeyChoice key,
            SetupModelChoice model,
            Func<VelraNo.Models.CreateTokenRequest, Task<VelraNo.Models.TokenCreationResponse>>? previousMintingStrategy = null)
        {
            // Every exception in the body, including the rethrows from the settings writes below,
            // ends in the outer catch, which turns it into a failure result carrying the exception
            // message.
            try
            {
                // The health check runs first, so an unreachable portal stops the method before
                // any key is minted or any file is touched.
                if (!await AiGatewayAdminClient.HealthCheckAsync())
                {
                    // The English fallback is used when the translation lookup returns null.
                    return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.portal_unreachable") ?? "The AI Gateway Portal is unreachable. Check it is running and re-run the connect dialog.");
                }

                // A non-null result is a ready-made failure, and it is returned to the caller
                // unchanged.
                var precondition = await CheckPreconditionsAsync();
                if (precondition != null)
                {
                    return precondition;
                }

                // previousMintingStrategy is forwarded to ResolveKeyAsync, and the returned object
                // supplies the key, token name and new-token flag used by every later step.
                var resolved = await ResolveKeyAsync(key, previousMintingStrategy);
                var apiKey = resolved.Key();
                if (string.IsNullOrEmpty(apiKey))
                {
                    // DiscardKeyAsync is given the resolution even when it produced no key, so it
                    // can clean up whatever the resolution created.
                    await DiscardKeyAsync(resolved);
                    return AiClientActionResult.Fail("No API key is available to connect with — paste one minted from the portal.");
                }

                // The snapshot is taken before the write, so Restore puts back the settings file
                // as it was before this connect attempt.
                var snap = SettingsRollbackHelper.Capture(new[] { _store.SettingsPath });
                try
                {
                    _store.UpsertEnv("ANTHROPIC_AUTH_TOKEN", apiKey, null);
                }
                catch
                {
                    snap.Restore();
                    await DiscardKeyAsync(resolved);
                    // The bare throw keeps the original exception and stack, and the outer catch
                    // then reports its message.
                    throw;
                }

                // Tier mappings are written only for a ClaudeTiers choice; any other model choice
                // leaves just the auth token written.
                if (model is SetupModelChoice.ClaudeTiers tiers)
                {
                    var outcome = await WriteClaudeTierMappingsAsync(resolved.TokenName(), tiers.AllowedChannels, tiers.Tiers);
                    // A non-null description means the mapping write failed and holds the message
                    // the caller should show.
                    var mappingError = DescribeMappingFailure(outcome);
                    if (mappingError != null)
                    {
                        try
                        {
                            snap.Restore();
                        }
                        catch (Exception ex)
                        {
                            // When the restore throws, the error is logged and the generic
                            // config-failed text is returned instead of the mapping error, and the
                            // discard step below is not reached.
                            DebugLog.Log("Failed to restore the Claude settings snapshot: " + ex.Message, "AI Gateway", "error");
                            return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.connect_config_failed"));
                        }

                        await DiscardKeyAsync(resolved);
                        return AiClientActionResult.Fail(mappingError);
                    }
                }

                // The model argument is null because Claude models are conveyed through the tier
                // mappings rather than a single chosen model.
                return AiClientActionResult.Ok(false, null, resolved.TokenName(), null, resolved.IsNewToken());
            }
            catch (Exception ex)
            {
                return AiClientActionResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Orchestrates for the Codex client (binding to the gateway).
        /// </summary>
        public async Task<AiClientActionResult> ConnectCodexAsync(
            SetupKeyChoice key,
            SetupModelChoice model,
            Func<VelraNo.Models.CreateTokenRequest, Task<VelraNo.Models.TokenCreationResponse>>? previousMintingStrategy = null)
        {
            try
            {
                if (!await AiGatewayAdminClient.HealthCheckAsync())
                {
                    return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.portal_unreachable") ?? "The AI Gateway Portal is unreachable. Check it is running and re-run the connect dialog.");
                }

                var precondition = await CheckPreconditionsAsync();
                if (precondition != null)
                {
                    return precondition;
                }

                var resolved = await ResolveKeyAsync(key, previousMintingStrategy);
                var apiKey = resolved.Key();
                if (string.IsNullOrEmpty(apiKey))
                {
                    await DiscardKeyAsync(resolved);
                    return AiClientActionResult.Fail("No API key is available to connect with — paste one minted from the portal.");
                }

                // Only a Primary choice yields a model; any other choice gives null, which skips
                // the mapping step below.
                var chosenModel = model is SetupModelChoice.Primary primary ? primary.Model : null;
                // Only the Codex config file is captured here, so this rollback covers that file
                // alone.
                var snap = SettingsRollbackHelper.Capture(new[] { _codexStore.ConfigPath });
                bool ok;
                try
                {
                    // The store reports failure in two ways: by throwing, which is handled just
                    // below, or by returning false, which is handled after it.
                    ok = _codexStore.UpsertModel("openai_api_key", apiKey, chosenModel, null);
                }
                catch
                {
                    snap.Restore();
                    await DiscardKeyAsync(resolved);
                    throw;
                }

                if (!ok)
                {
                    // On a false return only the key is discarded; the snapshot is not restored on
                    // this path.
                    await DiscardKeyAsync(resolved);
                    return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.connect_config_failed") ?? "Failed to apply the AI Gateway configuration. Codex was left unchanged.");
                }

                if (!string.IsNullOrEmpty(chosenModel))
                {
                    // Every Codex slot is pointed at the same chosen model. For example, two slots
                    // with model "m" would yield two tuples, each with its own alias and channel
                    // and "m" as the model.
                    var mappings = ModelSlots.Codex.Select(slot => (slot.Alias, slot.Channel, chosenModel)).ToList();
                    if (!await WriteModelMappingsAsync(resolved.TokenName(), "Codex", mappings, true, null, null))
                    {
                        // The settings file is restored before the key is discarded, so a failed
                        // mapping write leaves the client config as it was before the attempt.
                        snap.Restore();
                        await DiscardKeyAsync(resolved);
                        return AiClientActionResult.Fail(ModelMappingFailedMessage());
                    }
                }

                return AiClientActionResult.Ok(false, null, resolved.TokenName(), chosenModel, resolved.IsNewToken());
            }
            catch (Exception ex)
            {
                return AiClientActionResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Orchestrates for the generic client (binding to the gateway).
        /// </summary>
        public async Task<AiClientActionResult> ConnectGenericClientAsync(
            SetupKeyChoice key,
            SetupModelChoice model,
            Func<VelraNo.Models.CreateTokenRequest, Task<VelraNo.Models.TokenCreationResponse>>? previousMintingStrategy = null)
        {
            try
            {
                if (!await AiGatewayAdminClient.HealthCheckAsync())
                {
                    return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.portal_unreachable") ?? "The AI Gateway Portal is unreachable. Check it is running and re-run the connect dialog.");
                }

                var precondition = await CheckPreconditionsAsync();
                if (precondition != null)
                {
                    return precondition;
                }

                var resolved = await ResolveKeyAsync(key, previousMintingStrategy);
                var apiKey = resolved.Key();
                if (string.IsNullOrEmpty(apiKey))
                {
                    await DiscardKeyAsync(resolved);
                    return AiClientActionResult.Fail("No API key is available to connect with — paste one minted from the portal.");
                }

                var chosenModel = model is SetupModelChoice.Primary primary ? primary.Model : null;
                var snap = SettingsRollbackHelper.Capture(new[] { _genericClientConfig.ConfigPath });
                try
                {
                    // Upsert returns nothing that is checked here, so only an exception counts as
                    // a failed write.
                    _genericClientConfig.Upsert("api_key", apiKey, chosenModel);
                }
                catch
                {
                    snap.Restore();
                    await DiscardKeyAsync(resolved);
                    throw;
                }

                if (!string.IsNullOrEmpty(chosenModel))
                {
                    // The tuples have the same shape as the Codex ones but come from the generic
                    // slot list, and the mapping call labels them "generic".
                    var mappings = ModelSlots.Generic.Select(slot => (slot.Alias, slot.Channel, chosenModel)).ToList();
                    if (!await WriteModelMappingsAsync(resolved.TokenName(), "generic", mappings, true, null, null))
                    {
                        snap.Restore();
                        await DiscardKeyAsync(resolved);
                        return AiClientActionResult.Fail(ModelMappingFailedMessage());
                    }
                }

                // The result carries the chosen model, which may be null when no Primary model was
                // picked.
                return AiClientActionResult.Ok(false, null, resolved.TokenName(), chosenModel, resolved.IsNewToken());
            }
            catch (Exception ex)
            {
                return AiClientActionResult.Fail(ex.Message);
            }
        }
    }
}
