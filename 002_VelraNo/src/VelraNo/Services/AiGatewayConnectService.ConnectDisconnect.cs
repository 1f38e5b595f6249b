/*
 * Connects a client to the AI gateway and disconnects Claude, Qwen or CodeBuddy clients from it.
 * ConnectAsync checks gateway health and write permission, resolves key material, and writes the
 * Qwen env and settings files under a file snapshot. It then reconciles model mappings, reverting
 * the files and rolling back the key if a later step fails. Each disconnect method decides whether
 * the client's current credential is owned, then hands off to RevertClientConfigAsync. That method
 * snapshots the files, cleans mappings, removes the binding and runs the client-specific restore.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

public sealed partial class AiGatewayConnectService
{
    public async Task<AiClientActionResult> ConnectAsync(
        SetupKeyChoice keyChoice,
        Func<CreateTokenRequest, Task<TokenCreationResponse>> createKeyAsync,
        SetupModelChoice modelChoice)
    {
        try
        {
            // A failed health check returns the translated message, or the untranslated constant
            // when translation yields null.
            if (!await AiGatewayAdminClient.HealthCheckAsync())
                return AiClientActionResult.Fail(LanguageManager.GetTranslatedText(daa.eqy.aoo()) ?? daa.eqy.aoP());

            var preflight = await CheckClientWritePermission();
            if (preflight != null) return preflight;

            var selected = await ResolveSelectedKeyMaterialAsync(keyChoice, createKeyAsync);
            var clientKey = selected.ProtocolClientKey;
            // An empty key can't be written, so the selection is handed to the rollback before
            // failing.
            if (string.IsNullOrEmpty(clientKey))
            {
                await RollbackCreatedKeyAsync(selected);
                return AiClientActionResult.Fail(daa.eqy.cas());
            }

            // Both files are captured before the first write, so a throwing write or a failed
            // mapping reconcile can restore them together.
            var transaction = ConfigSnapshots.Capture(new[] { _qwenStore.EnvPath, _qwenSettingsStore.SettingsPath });
            try
            {
                _qwenStore.Upsert(daa.eqy.aqy(), clientKey);
                _qwenSettingsStore.UpsertSelectedAuthType(daa.eqy.aqy());
                if (modelChoice is SetupModelChoice.ModelList writeList && writeList.Models != null && writeList.Models.Count > 0)
                    _qwenSettingsStore.UpsertOpenAiModels(daa.eqy.aqy(), writeList.Models);
            }
            catch
            {
                // Undo files and key, then rethrow; the outer catch turns the exception into a
                // Fail with its message.
                transaction.Revert();
                await RollbackCreatedKeyAsync(selected);
                throw;
            }

            // Mappings are reconciled only for a non-empty model list, and every setup spec gets
            // the first model. For ["a","b"], each spec maps to "a".
            if (modelChoice is SetupModelChoice.ModelList safeList && safeList.Models != null && safeList.Models.Count > 0)
            {
                var firstModel = safeList.Models[0];
                var labels = ConnectProtocolMapping.SetupClientSpecs.Select(t => (t.mapping, t.displayName, firstModel)).ToList();
                if (!await ReconcileModelMappingsForSaveAsync(selected.ManagedKey, daa.eqy.aGK(), labels, allowCreate: true, null, null))
                {
                    transaction.Revert();
                    await RollbackCreatedKeyAsync(selected);
                    return AiClientActionResult.Fail(MappingReconcileFailedMessage());
                }
            }

            // Same first-model rule as the mapping step; any other choice, or an empty list, gives
            // a null default.
            string? defaultModel = modelChoice is SetupModelChoice.ModelList list && list.Models != null && list.Models.Count > 0 ? list.Models[0] : null;
            return AiClientActionResult.Ok(false, null, selected.ManagedKey, defaultModel, selected.IsNewToken());
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Returns null when there is no binding, the binding's KeyId is blank or the token is empty.
    /// Any exception also yields null; the log records only the exception type name.
    /// </summary>
    private static async Task<string?> ReadBoundPlaintextAsync(string clientId)
    {
        try
        {
            if (!UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings.TryGetValue(clientId, out var binding) || binding == null)
                return null;
            if (string.IsNullOrWhiteSpace(binding.KeyId))
                return null;
            var token = (await AiGatewayAdminClient.GetKeyPlaintextAsync(binding.KeyId))?.Token;
            return string.IsNullOrEmpty(token) ? null : token;
        }
        catch (Exception ex)
        {
            DebugLog.Log(daa.eqy.cav() + clientId + daa.eqy.caW() + ex.GetType().Name, daa.eqy.caw(), daa.eqy.apH(), Array.Empty<object>());
            return null;
        }
    }

    private static async Task<AiClientDisconnectResult> RevertClientConfigAsync(
        string clientId,
        bool owned,
        Func<bool> restoreClient,
        string[] paths)
    {
        // An unowned credential is left alone and reported as Ok(false) without reading or
        // touching any file.
        if (!owned)
            return AiClientDisconnectResult.Ok(false);

        ConfigSnapshot snapshot;
        try
        {
            // If the snapshot can't be taken, nothing has changed yet, so the method stops before
            // cleanup.
            snapshot = ConfigSnapshots.Capture(paths);
        }
        catch (Exception ex)
        {
            DebugLog.Log(daa.eqy.caX() + clientId + daa.eqy.cax() + ex.Message, daa.eqy.caY(), daa.eqy.apH(), Array.Empty<object>());
            return ConfigIncompleteResult();
        }

        // Mapping cleanup must fully complete before the binding is removed. NotApplied has its
        // own result, and every other non-Completed outcome reports incomplete config.
        var cleanup = await CleanupModelMappingsAsync(clientId);
        if (cleanup == MappingCleanupOutcome.NotApplied)
            return MappingCleanupNotAppliedResult();
        if (cleanup != MappingCleanupOutcome.Completed)
            return ConfigIncompleteResult();

        await RemoveClientBindingAsync(clientId, null, null);

        try
        {
            // A true result from the restore delegate deletes the backup files and reports
            // success. A false result or an exception reverts the captured files instead.
            if (restoreClient())
            {
                DeleteBackupFiles(paths);
                return AiClientDisconnectResult.Ok(true);
            }
            snapshot.Revert();
            return ConfigIncompleteResult();
        }
        catch (Exception ex)
        {
            DebugLog.Log(daa.eqy.caX() + clientId + daa.eqy.apG() + ex.Message, daa.eqy.caY(), daa.eqy.apH(), Array.Empty<object>());
            try
            {
                // Revert failures are logged and swallowed so the caller still gets the incomplete
                // result.
                snapshot.Revert();
            }
            catch (Exception revertEx)
            {
                DebugLog.Log(daa.eqy.caX() + clientId + daa.eqy.cay() + revertEx.Message, daa.eqy.caY(), daa.eqy.apH(), Array.Empty<object>());
            }
            return ConfigIncompleteResult();
        }
    }

    private async Task<AiClientDisconnectResult> DisconnectAiGatewayFromClaudeAsync()
    {
        // The plaintext is fetched first because it feeds both the ownership test and the restore.
        // Any one of the three checks marks the credential as owned.
        var plaintext = await GetBoundPlaintextAsync(daa.eqy.aAk());
        var ownedCredential = DetectClaudeCode() == ClaudeConnectStatus.ConnectedOurs
            || _store.ContainsVelraNoArtifacts(daa.eqy.aqY())
            || _store.ContainsCredentialMatchingPlaintext(plaintext);
        return await RevertClientConfigAsync(daa.eqy.aAk(), ownedCredential,
            () => RestoreClaudeConfig(plaintext),
            new[] { _store.SettingsPath });
    }

    private async Task<AiClientDisconnectResult> DisconnectAiGatewayFromQwenAsync()
    {
        // The auth type is read from the settings backup before any change and passed through to
        // the Qwen restore.
        var selectedAuthType = QwenSettingsStore.SelectedAuthTypeFromBackup(_qwenSettingsStore.SettingsPath);
        var plaintext = await GetBoundPlaintextAsync(daa.eqy.aGK());
        var ownedCredential = (DetectQwen() == ClientEffectiveStatus.ConnectedOurs
            || _qwenStore.ContainsVelraNoArtifacts(daa.eqy.aqy())
            || _qwenSettingsStore.ContainsVelraNoArtifacts(daa.eqy.aqy())
            || _qwenStore.ContainsCredentialMatchingPlaintext(plaintext));
        return await RevertClientConfigAsync(daa.eqy.aGK(), ownedCredential,
            () => RestoreQwenConfig(plaintext, selectedAuthType),
            new[] { _qwenStore.EnvPath, _qwenSettingsStore.SettingsPath });
    }

    private async Task<AiClientDisconnectResult> DisconnectAiGatewayFromCodeBuddyAsync()
    {
        var plaintext = await GetBoundPlaintextAsync(daa.eqy.boV());
        // Same ownership rule as the other clients: a detected own connection, leftover artifacts
        // or a credential matching the bound plaintext.
        var ownedKey = DetectCodeBuddy() == ClientEffectiveStatus.ConnectedOurs
            || _codeBuddyStore.ContainsVelraNoArtifacts(daa.eqy.aqZ())
            || _codeBuddyStore.ContainsCredentialMatchingPlaintext(plaintext);
        return await RevertClientConfigAsync(daa.eqy.boV(), ownedKey,
            () => RestoreCodeBuddyConfig(plaintext),
            new[] { _codeBuddyStore.ConfigPath });
    }
}
