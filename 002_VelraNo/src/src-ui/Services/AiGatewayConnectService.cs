using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services
{
    public sealed partial class AiGatewayConnectService
    {
        /// <summary>
        /// Reports a failure when the gateway has no usable model channel, so quick
        /// setup can explain why it cannot continue; null when a channel is usable.
        /// </summary>
        public static async Task<AiClientActionResult?> CheckUsableChannelsAsync()
        {
            var usable = await AiGatewayAdminClient.GetUsableChannelsAsync();
            if (usable.HasUsableChannel)
            {
                return null;
            }

            // A nonzero TotalCount means channels exist but none is usable, so the message asks to
            // enable one; zero means no channels at all, so it points to Detect Models.
            var reason = usable.TotalCount != 0
                ? LanguageManager.GetTranslatedText("aiGateway.setup.usableChannelsUnusable")
                  ?? "The gateway has no usable model channel right now; enable a model channel and retry."
                : LanguageManager.GetTranslatedText("aiGateway.setup.noUsableChannels")
                  ?? "The VelraNo gateway has no available model channel. Run Detect Models on the Channels tab first, then retry.";
            return AiClientActionResult.Fail(reason);
        }

        /// <summary>
        /// Distinct advertised model ids across the gateway's channels, for the
        /// setup panel's preferred-model picker. Best-effort: an unreachable gateway
        /// or a malformed channel list simply yields what was gathered so far.
        /// </summary>
        public static async Task<List<string>> GatherKnownModelIdsAsync()
        {
            var ids = new List<string>();
            // Ordinal comparison dedupes case-sensitively, so ids differing only in case are both
            // kept, in first-seen order before sorting.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            try
            {
                var channels = await AiGatewayAdminClient.GetChannelsAsync();
                foreach (var ch in channels)
                {
                    if (ch.Models is null) continue;
                    foreach (var m in ch.Models)
                    {
                        if (!string.IsNullOrEmpty(m) && seen.Add(m))
                        {
                            ids.Add(m);
                        }
                    }
                }
            }
            catch
            {
                // Treat an unreachable gateway or a malformed channel list as "no models" rather than throwing.
            }

            // Deterministic picker order, independent of the server's row order.
            ids.Sort(StringComparer.Ordinal);
            return ids;
        }

        /// <summary>
        /// Clears the endpoint mappings that a client's token published on the gateway
        /// by reconciling them to an empty selection, then checks the result.
        /// </summary>
        private static async Task<MappingCleanupOutcome> CleanupTokenBindingAsync(
            string clientKind,
            string? tokenId,
            Func<ModelMappingReconcileRequest, Task<ModelMappingReconcileResponse>>? reconcile,
            Func<string, string, string, Task<List<AiModelMapping>>>? readMappings)
        {
            // Without a token id nothing is reconciled and the outcome is Succeeded; the skip is
            // only logged.
            if (string.IsNullOrEmpty(tokenId))
            {
                DebugLog.Log(
                    $"[AIGateway] Mapping cleanup for {clientKind} skipped: no token id",
                    nameof(CleanupTokenBindingAsync), "ERROR");
                return MappingCleanupOutcome.Succeeded;
            }

            var sourceProtocol = SourceProtocolFor(clientKind);

            ModelMappingReconcileResponse response;
            try
            {
                // Passing null for reconcile or readMappings uses the admin client; a caller can
                // supply its own delegates instead.
                var reconcileMappings = reconcile ??
                    (request => AiGatewayAdminClient.ReconcileModelMappingsAsync(request));
                // An empty Selections list reconciles this token's mappings to nothing, which
                // removes every mapping it published for this client kind and source protocol.
                response = await reconcileMappings(new ModelMappingReconcileRequest
                {
                    TokenId = tokenId,
                    ClientKind = clientKind,
                    SourceProtocol = sourceProtocol,
                    Selections = new List<ModelMappingSelection>()
                });
                LogReconcileResponse($"[AIGateway] Mapping cleanup for {clientKind}: reconciled", response);
            }
            catch (Exception ex)
            {
                DebugLog.Log(
                    $"[AIGateway] Mapping cleanup for {clientKind} failed: {ex.Message}",
                    nameof(CleanupTokenBindingAsync), "ERROR");
                return MappingCleanupOutcome.Failed;
            }

            // Verification runs only after a reconcile that did not throw, and uses the same
            // source protocol as the request.
            return await VerifyMappingCleanupAsync(clientKind, tokenId, sourceProtocol, response, readMappings);
        }

        /// <summary>
        /// Clears the endpoint mappings of the token bound to a client. Failures are
        /// logged and reported as <see cref="MappingCleanupOutcome.Failed"/>.
        /// </summary>
        public static async Task<MappingCleanupOutcome> CleanupExplicitlyRemovedTokenAsync(string clientKey)
        {
            // This outer catch also covers failures reading the bindings from settings, so callers
            // always get an outcome rather than an exception.
            try
            {
                // A client with no stored binding yields a null key id, which leads to the
                // skipped, Succeeded path above.
                string? ourTokenKeyId = UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings.TryGetValue(clientKey, out var binding)
                    ? binding.KeyId
                    : null;

                return await CleanupTokenBindingAsync(
                    clientKey,
                    ourTokenKeyId,
                    null,
                    null);
            }
            catch (Exception ex)
            {
                DebugLog.Log(
                    $"[AIGateway] Could not clean up mappings for token_{clientKey} after removal: {ex.Message}",
                    nameof(AiGatewayConnectService), "ERROR");
                return MappingCleanupOutcome.Failed;
            }
        }
    }
}
