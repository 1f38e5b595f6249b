using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services;

/// <summary>
/// Backend for the Connect-to-gateway form on the GlobalModels page.
///
/// Three setup modes:
///   - ClaudeCode: write the gateway provider with a single model to the
///     Claude Code config, then sync the model mappings for the key.
///   - Codex: write the gateway provider with the available model list to
///     the Codex config, then sync the model mappings for the key.
///   - OpenCode: write the gateway provider with primary / small models to
///     the OpenCode config, then sync the model mappings for the key.
/// </summary>
public sealed partial class AiGatewayConnectService
{
    /// <summary>
    /// Setup a Claude Code provider: resolve a gateway key, write the provider
    /// to the Claude Code config and sync the model mappings of that key.
    /// </summary>
    public async Task<AiClientActionResult> SetupClaudeCodeAsync(
        SetupKeyChoice choice,
        SetupModelChoice model,
        Func<CreateTokenRequest, Task<TokenCreationResponse?>>? newTokenRequester)
    {
        try
        {
            // Only a Primary choice with a non-blank name is accepted. Any other choice kind fails
            // here.
            if (model is not SetupModelChoice.Primary primary
                || primary.Model is not { } modelName
                || string.IsNullOrWhiteSpace(modelName))
            {
                return AiClientActionResult.Fail(VelraNo.Helpers.LanguageManager.GetTranslatedText("ai.connect.error.ClaudeCodeNeedsModel"));
            }
            var trimmedModel = modelName.Trim();

            if (!await HealthCheck())
            {
                return AiClientActionResult.Fail(VelraNo.Helpers.LanguageManager.GetTranslatedText("ai.connect.error.HealthCheck") ?? VelraNo.Models.ErrorKeys.HealthCheckFailed);
            }

            // This check runs before ResolveSetupFragmentAsync, so a failing check returns before
            // any key is resolved.
            if (await FailIfCodingPlanAsync() is { } codingPlanFail)
                return codingPlanFail;

            var fragment = await ResolveSetupFragmentAsync(choice, newTokenRequester);

            string? baseUrl = fragment.BaseUrl;
            if (string.IsNullOrEmpty(baseUrl))
            {
                // Once a key has been resolved, every failure exit passes the fragment to
                // TryDeleteFreshTokenAsync before returning.
                await TryDeleteFreshTokenAsync(fragment);
                return AiClientActionResult.Fail(VelraNo.Models.ErrorKeys.NoBaseUrl);
            }

            // The backup is taken before the config is written. This lets both a failed write and
            // a failed mapping sync put the file back as it was.
            var backup = FileBackup.Capture(new[] { _claudeCodeConfig.ConfigPath });
            try
            {
                _claudeCodeConfig.Upsert("VelraNo", baseUrl, trimmedModel);
            }
            catch (Exception)
            {
                backup.Restore();
                await TryDeleteFreshTokenAsync(fragment);
                // Rethrowing sends the error to the outer catch, which turns it into a failed
                // result. No exception ever leaves this method.
                throw;
            }

            // trimmedModel is never empty here, because the check at the top rejects blank names,
            // so the mapping sync always runs for Claude Code.
            if (!string.IsNullOrEmpty(trimmedModel))
            {
                var mappings = ModelMappingTemplates.ClaudeCode
                    .Select(entry => entry.ToMapping(trimmedModel))
                    .ToList();
                if (!await _reconcileModelMappings(fragment.Token, "anthropic", mappings))
                {
                    backup.Restore();
                    await TryDeleteFreshTokenAsync(fragment);
                    return AiClientActionResult.Fail(RouteSyncFailedMessage());
                }
            }

            return AiClientActionResult.Ok(false, null, fragment.Token, trimmedModel, fragment.ExpiresAt);
        }
        catch (Exception ex)
        {
            // Every exception, including one thrown during rollback or token cleanup, becomes a
            // failed result carrying its message.
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Setup a Codex provider: resolve a gateway key, write the provider with the
    /// available model list to the Codex config and sync the model mappings.
    /// </summary>
    public async Task<AiClientActionResult> SetupCodingToolAsync(
        SetupKeyChoice choice,
        Func<CreateTokenRequest, Task<TokenCreationResponse?>>? newTokenRequester)
    {
        try
        {
            if (!await AiGatewayAdminClient.HealthCheckAsync())
            {
                return AiClientActionResult.Fail(VelraNo.Helpers.LanguageManager.GetTranslatedText("ai.connect.error.HealthCheck") ?? VelraNo.Models.ErrorKeys.HealthCheckFailed);
            }

            if (await FailIfCodingPlanAsync() is { } codingPlanFail)
                return codingPlanFail;

            var fragment = await ResolveSetupFragmentAsync(choice, newTokenRequester);

            string? baseUrl = fragment.BaseUrl;
            if (string.IsNullOrEmpty(baseUrl))
            {
                await TryDeleteFreshTokenAsync(fragment);
                return AiClientActionResult.Fail(VelraNo.Models.ErrorKeys.NoBaseUrl);
            }

            // The backup is taken before the model list is fetched. This lets a failed fetch, a
            // failed write or a failed mapping sync all take the same rollback path.
            var backup = FileBackup.Capture(new[] { _codexConfig.ConfigPath });
            List<string> modelList;
            try
            {
                modelList = await GetAvailableModelsAsync();
                _codexConfig.UpsertProvider("VelraNo", baseUrl, modelList);
            }
            catch (Exception)
            {
                backup.Restore();
                await TryDeleteFreshTokenAsync(fragment);
                throw;
            }

            var mappings = BuildModelMappings(modelList);
            // An empty mapping list skips the sync, and the setup still succeeds with the config
            // written.
            if (mappings.Count > 0
                && !await ReconcileModelMappingsAsync(fragment.Token, "codex", mappings, true, null, null))
            {
                backup.Restore();
                await TryDeleteFreshTokenAsync(fragment);
                return AiClientActionResult.Fail(RouteSyncFailedMessage());
            }

            // No single model is reported, because Codex receives the whole available list.
            return AiClientActionResult.Ok(false, null, fragment.Token, null, fragment.ExpiresAt);
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Setup an OpenCode provider: resolve a gateway key, write the provider with
    /// the available models and the chosen primary / small models to the OpenCode
    /// config and sync the model mappings.
    /// </summary>
    public async Task<AiClientActionResult> SetupOpenCodeAsync(
        SetupKeyChoice choice,
        SetupModelChoice model,
        Func<CreateTokenRequest, Task<TokenCreationResponse?>>? newTokenRequester)
    {
        try
        {
            if (!await AiGatewayAdminClient.HealthCheckAsync())
            {
                return AiClientActionResult.Fail(VelraNo.Helpers.LanguageManager.GetTranslatedText("ai.connect.error.HealthCheck") ?? VelraNo.Models.ErrorKeys.HealthCheckFailed);
            }

            if (await FailIfCodingPlanAsync() is { } codingPlanFail)
                return codingPlanFail;

            var fragment = await ResolveSetupFragmentAsync(choice, newTokenRequester);

            string? baseUrl = fragment.BaseUrl;
            if (string.IsNullOrEmpty(baseUrl))
            {
                await TryDeleteFreshTokenAsync(fragment);
                return AiClientActionResult.Fail(VelraNo.Models.ErrorKeys.NoBaseUrl);
            }

            string? primaryModel = null;
            string? smallModel = null;
            // Choices other than DualPrimarySmall leave both models null. Whitespace-only names
            // are also treated as absent, so the config gets null instead of a blank value.
            if (model is SetupModelChoice.DualPrimarySmall dual)
            {
                primaryModel = string.IsNullOrWhiteSpace(dual.PrimaryModel) ? null : dual.PrimaryModel;
                if (!string.IsNullOrWhiteSpace(dual.SmallModel))
                {
                    smallModel = dual.SmallModel;
                }
            }

            var backup = FileBackup.Capture(new[] { _openCodeConfig.ConfigPath });
            try
            {
                var modelList = await GetAvailableModelsAsync();
                _openCodeConfig.UpsertProvider("VelraNo", baseUrl, modelList, primaryModel, smallModel);
            }
            catch (Exception)
            {
                backup.Restore();
                await TryDeleteFreshTokenAsync(fragment);
                throw;
            }

            // Without a primary model no mappings are synced, but the written config is kept.
            if (!string.IsNullOrEmpty(primaryModel))
            {
                var mappings = ModelMappingTemplates.OpenCode
                    .Select(entry => entry.ToMapping(primaryModel))
                    .ToList();
                // A failed sync undoes the config write and the key cleanup in the same order as
                // the exception path.
                if (!await ReconcileModelMappingsAsync(fragment.Token, "openai", mappings, true, null, null))
                {
                    backup.Restore();
                    await TryDeleteFreshTokenAsync(fragment);
                    return AiClientActionResult.Fail(RouteSyncFailedMessage());
                }
            }

            return AiClientActionResult.Ok(false, null, fragment.Token, primaryModel, fragment.ExpiresAt);
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }
}
