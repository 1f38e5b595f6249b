using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>Who asks the gateway for a key's mappings: the onboarding's cleanup lists the key's token-scoped ones.</summary>
public static class UiLaunchRequest
{
    public static class Actor
    {
        public const string OnboardingCompletion = AiModelMapping.ScopeToken;
    }
}

/// <summary>The helpers of the mapping cleanup (src-ui piece): the protocol a client's mappings are written for, the
/// reconcile's log line and the check that no mapping of the key is left.</summary>
public sealed partial class AiGatewayConnectService
{
    private static string SourceProtocolFor(string clientKind) =>
        string.Equals(clientKind, ClaudeClientKind, StringComparison.Ordinal) ? "anthropic" : "openai";

    private static void LogReconcileResponse(string prefix, ModelMappingReconcileResponse response) =>
        DebugLog.Log($"{prefix}: {response.Created.Count} created, {response.Updated.Count} updated, " +
                     $"{response.Deleted.Count} deleted, {response.Skipped.Count} skipped", "AI");

    private static Task<MappingCleanupOutcome> VerifyMappingCleanupAsync(string clientKind, string tokenId,
        string sourceProtocol, ModelMappingReconcileResponse response,
        Func<string, string, string, Task<List<AiModelMapping>>>? readMappings) =>
        new AiGatewayConnectService().ReconcileAndCleanupForFailedConnectionAsync(tokenId, tokenId, clientKind, response,
            readMappings == null ? null : (pool, client, actor) => readMappings(pool, client ?? clientKind, actor ?? UiLaunchRequest.Actor.OnboardingCompletion));
}
