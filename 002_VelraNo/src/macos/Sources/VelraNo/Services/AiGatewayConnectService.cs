using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// Gateway-side reconcile and cleanup steps of the AI gateway onboarding flow.
/// </summary>
public sealed partial class AiGatewayConnectService
{
    /// <summary>
    /// Revokes the gateway key a takeover created for <paramref name="clientId"/>
    /// unless another client binding still uses it. Returns true when the key
    /// was deleted.
    /// </summary>
    public async Task<bool> ReconcileAfterTakeoverAsync(
        string clientId,
        IReadOnlyDictionary<string, AiGatewayClientBinding>? bindings = null,
        Func<string, Task>? deleteGatewayKeyAsync = null)
    {
        try
        {
            // With no bindings passed, the ones saved in the UI settings are used. A missing entry
            // and a null entry both return false.
            bindings ??= UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings;
            if (!bindings.TryGetValue(clientId, out var binding) || binding == null)
                return false;
            if (!binding.CreatedByTakeover) return false;
            if (string.IsNullOrWhiteSpace(binding.KeyId)) return false;

            // These are other clients whose binding has the same key id, compared ordinally. While
            // any exist, the key stays, so revoking never cuts off another client.
            var warnings = bindings
                .Where(kv => !string.Equals(kv.Key, clientId, StringComparison.Ordinal))
                .Where(kv => string.Equals(kv.Value?.KeyId, binding.KeyId, StringComparison.Ordinal))
                .Select(kv => kv.Key)
                .ToList();
            if (warnings.Count > 0)
            {
                DebugLog.Log($"[AiGateway] Skipping key revoke for {clientId}: key still used by clients [{string.Join(", ", warnings)}]");
                return false;
            }

            // The passed delegate replaces the admin client delete. KeyId was checked non-blank
            // above.
            await (deleteGatewayKeyAsync ?? (keyId => AiGatewayAdminClient.DeleteKeyAsync(keyId)))(binding.KeyId!);
            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown by the delete, returns false. So true means the
            // delete call completed.
            DebugLog.Log($"[AiGateway] Reconcile failed for {clientId}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Revokes the previous gateway key when one is pending revocation.
    /// Failures are logged and not rethrown.
    /// </summary>
    public async Task RevokeOldKeyAsync(OldKeyRevocation revocation)
    {
        // A request alone is not enough. With no key id, nothing is called.
        if (!revocation.IsRequested() || string.IsNullOrEmpty(revocation.KeyId()))
            return;
        try
        {
            await AiGatewayAdminClient.DeleteKeyAsync(revocation.KeyId());
        }
        catch (Exception ex)
        {
            DebugLog.Log($"[AiGateway] RevokeOldKey failed for {revocation.KeyId()}: {ex.Message}");
        }
    }

    /// <summary>
    /// Checks the gateway for mappings still bound to the key of a failed
    /// connection. Mappings the reconcile response skipped are left out.
    /// Returns <see cref="MappingCleanupOutcome.Failed"/> when the mappings
    /// can't be listed.
    /// </summary>
    public async Task<MappingCleanupOutcome> ReconcileAndCleanupForFailedConnectionAsync(
        string gatewayKeyId,
        string poolId,
        string clientId,
        ModelMappingReconcileResponse reconcile,
        Func<string, string?, string?, Task<List<AiModelMapping>>>? listMappingsAsync = null)
    {
        List<AiModelMapping> mappings;
        try
        {
            mappings = await (listMappingsAsync ?? AiGatewayAdminClient.GetModelMappingsAsync)(
                poolId, clientId, UiLaunchRequest.Actor.OnboardingCompletion);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"[AiGateway] Failed-connection cleanup for {clientId}: listing mappings failed: {ex.Message}");
            return MappingCleanupOutcome.Failed;
        }

        // Skipped names are compared ordinally, so the match is case-sensitive.
        var skippedNames = new HashSet<string>(
            reconcile.Skipped.Select(s => s.UpstreamModel),
            StringComparer.Ordinal);

        // A mapping with null KeyIds counts as unbound. For example, KeyIds ["k1","k2"] with
        // gatewayKeyId "k2" and an unskipped upstream model is kept.
        var scoped = mappings
            .Where(m => (m.KeyIds ?? []).Contains(gatewayKeyId, StringComparer.Ordinal))
            .Where(m => !skippedNames.Contains(m.UpstreamModel))
            .ToList();

        // An empty listing also counts as success.
        if (scoped.Count == 0) return MappingCleanupOutcome.Succeeded;

        // Mappings still bound are only logged here. None are removed.
        DebugLog.Log($"[AiGateway] Failed-connection cleanup for {clientId}: {scoped.Count} mapping(s) still bound to keyId={gatewayKeyId}; not applied");
        return MappingCleanupOutcome.NotApplied;
    }

    /// <summary>Routing strategies presence check. Null = unavailable (old binary/network).</summary>
    public async Task<AiRoutingStrategiesResponse?> ProbeRoutingStrategiesAsync()
    {
        try
        {
            return await AiGatewayAdminClient.GetRoutingStrategiesAsync();
        }
        catch { return null; }
    }

    /// <summary>
    /// The gateway's channel list, or an empty list when it can't be read.
    /// </summary>
    public async Task<List<AiChannel>> ListChannelsOrEmptyAsync()
    {
        try
        {
            // Any exception gives an empty list, so callers can't tell a failed read from a
            // gateway with no channels.
            return await AiGatewayAdminClient.GetChannelsAsync();
        }
        catch { return new List<AiChannel>(); }
    }
}
