using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

// Members the connect service's pieces call and no piece holds: the key each connect uses (made here or chosen),
// the write-gate precondition, the per-client connect/disconnect names the Clients page calls, restoring a client's
// config at disconnect (its backup, else our entries removed) and the model mappings written for a chosen model.
public sealed partial class AiGatewayConnectService
{
    private const string MappingFailedKey = "AI.Clients.Connect.MappingFailed";
    private const string DisconnectIncompleteKey = "AI.Clients.Disconnect.Incomplete";

    // the key a connect writes into the client's config; Created: made for this connect (deleted again when it fails)
    private sealed record ResolvedKey(string? Plaintext, string? KeyId, bool Created)
    {
        public string? Key() => Plaintext;
        public string? TokenName() => KeyId;
        public bool IsNewToken() => Created;
        public string? ProtocolClientKey => Plaintext;
        public string? ManagedKey => KeyId;
    }

    private static async Task<ResolvedKey> ResolveKeyAsync(SetupKeyChoice key, Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync)
    {
        if (key is SetupKeyChoice.Existing existing)
        {
            var plaintext = string.IsNullOrEmpty(existing.Plaintext)
                ? (await AiGatewayAdminClient.GetKeyPlaintextAsync(existing.Id))?.Token
                : existing.Plaintext;
            return new ResolvedKey(plaintext, existing.Id, false);
        }
        var request = key switch
        {
            SetupKeyChoice.CreateNew n => new CreateTokenRequest { Name = n.Name, Description = n.Description, AllowedChannels = n.AllowedChannels.ToList() },
            SetupKeyChoice.CreateNewRouted r => new CreateTokenRequest { Name = r.Name, Description = r.Description, AllowedChannels = r.AllowedChannels.ToList(), RoutingPolicy = r.RoutingPolicy },
            _ => throw new ArgumentOutOfRangeException(nameof(key)),
        };
        var lease = AiGatewayWriteGate.CaptureLease();
        var created = await (createKeyAsync ?? (req => AiGatewayAdminClient.CreateKeyAsync(req, lease)))(request);
        return new ResolvedKey(created.Token, created.Id, true);
    }

    private static Task<ResolvedKey> ResolveSelectedKeyMaterialAsync(SetupKeyChoice key, Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync) =>
        ResolveKeyAsync(key, createKeyAsync);

    private static async Task DiscardKeyAsync(ResolvedKey resolved)
    {
        if (!resolved.Created || string.IsNullOrEmpty(resolved.KeyId)) return;
        try { await AiGatewayAdminClient.DeleteKeyAsync(resolved.KeyId); }
        catch (Exception ex) { DebugLog.Log("[AiGateway] could not delete the key made for a failed connect: " + ex.Message, "AI"); }
    }

    private static Task RollbackCreatedKeyAsync(ResolvedKey resolved) => DiscardKeyAsync(resolved);

    // writes to the gateway need the session they started with and a gateway new enough
    private static async Task<AiClientActionResult?> CheckPreconditionsAsync()
    {
        await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        var reason = AiGatewayWriteGate.EvaluateLease(AiGatewayWriteGate.CaptureLease(), requiresCurrentGateway: true);
        return reason == AiGatewayWriteBlockReason.None
            ? null
            : AiClientActionResult.Fail(LanguageManager.GetTranslatedText(AiGatewayWriteGate.MessageKey(reason)));
    }

    private static Task<AiClientActionResult?> CheckClientWritePermission() => CheckPreconditionsAsync();

    private static string GetAiGatewayBaseUrl() => OpencodeBaseUrl;

    private static IReadOnlyList<string> ModelsOf(SetupModelChoice model) => model switch
    {
        SetupModelChoice.Primary p => new[] { p.Model },
        SetupModelChoice.DualPrimarySmall d => new[] { d.PrimaryModel, d.SmallModel },
        SetupModelChoice.ModelList l => l.Models,
        _ => Array.Empty<string>(),
    };

    // key, config write (rolled back with the key when it fails), the written model in the result
    private async Task<AiClientActionResult> ConnectWithSetup(string path, SetupKeyChoice keyChoice, SetupModelChoice modelChoice,
        Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync, Func<string, IReadOnlyList<string>, bool> write)
    {
        try
        {
            if (!await HealthCheck())
                return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.portal_unreachable"));
            if (await CheckPreconditionsAsync() is { } blocked) return blocked;
            var resolved = await ResolveKeyAsync(keyChoice, createKeyAsync);
            if (string.IsNullOrEmpty(resolved.Key()))
            {
                await DiscardKeyAsync(resolved);
                return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.connect_config_failed"));
            }
            var models = ModelsOf(modelChoice);
            var snap = ConfigBackup.Capture(new[] { path });
            try
            {
                if (!write(resolved.Key()!, models))
                {
                    snap.Restore();
                    await DiscardKeyAsync(resolved);
                    return AiClientActionResult.Fail(LanguageManager.GetTranslatedText("response.connect_config_failed"));
                }
            }
            catch
            {
                snap.Restore();
                await DiscardKeyAsync(resolved);
                throw;
            }
            return AiClientActionResult.Ok(false, null, resolved.TokenName(), models.FirstOrDefault(), resolved.IsNewToken());
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    // the names the Clients page calls
    public Task<AiClientActionResult> ConnectClaudeCodeAsync(SetupKeyChoice key, SetupModelChoice model,
        Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = null) => ConnectClaudeAsync(key, model, createKeyAsync);

    public Task<AiClientActionResult> ConnectQwenAsync(SetupKeyChoice key, SetupModelChoice model,
        Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = null) =>
        ConnectAsync(key, createKeyAsync ?? (req => AiGatewayAdminClient.CreateKeyAsync(req, AiGatewayWriteGate.CaptureLease())), model);

    public Task<AiClientActionResult> ConnectKimiAsync(SetupKeyChoice key, SetupModelChoice model,
        Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = null) => ConnectGenericClientAsync(key, model, createKeyAsync);

    public Task<AiClientActionResult> ConnectCodeBuddyAsync(SetupKeyChoice key, SetupModelChoice model,
        Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = null) =>
        ConnectWithSetup(_codeBuddyStore.ConfigPath, key, model, createKeyAsync,
            (apiKey, models) => _codeBuddyStore.UpsertModel(CodeBuddyUrl, apiKey, models.FirstOrDefault()));

    public Task<AiClientDisconnectResult> DisconnectClaudeCodeAsync() => DisconnectAiGatewayFromClaudeAsync();

    public Task<AiClientDisconnectResult> DisconnectQwenAsync() => DisconnectAiGatewayFromQwenAsync();

    // the key each client's config holds for the gateway (the Clients page compares it with the client's bound key)
    public string GetClaudeCodeCurrentToken() => CurrentClaudeApiKey() ?? string.Empty;
    public string GetCodexRosterToken() => CurrentCodexApiKey() ?? string.Empty;
    public string GetCodexCurrentToken() => GetCodexRosterToken();
    public string GetQwenCurrentToken() => CurrentQwenApiKey() ?? string.Empty;
    public bool QwenTokenInRoster(string token) => string.Equals(CurrentQwenApiKey(), token, StringComparison.Ordinal);
    public string GetKimiRosterToken() => CurrentKimiApiKey() ?? string.Empty;
    public string GetKimiCurrentToken() => GetKimiRosterToken();

    // the session lease that the client snapshot writes of one setup run under
    internal static IDisposable UseWriteLease(AiGatewayWriteGate.Lease lease) => PushAsyncWriteLease(lease);
    internal static IDisposable OnboardingCompletionLease(AiGatewayWriteGate.Lease lease) => PushAsyncWriteLease(lease);

    // Kimi is the generic OpenAI-compatible client of ConnectGenericClientAsync
    private KimiProviderStore _genericClientConfig => _kimiStore;

    private Task<AiClientDisconnectResult> DisconnectAsync(string clientId, bool owned, Func<bool> restore, string path) =>
        RevertClientConfigAsync(clientId, owned, restore, new[] { path });

    private Task<AiClientDisconnectResult> DisconnectAsync(string path, bool alreadyRemoved, Func<bool> removeFallback, string[] additionalCleanupPaths) =>
        RevertClientConfigAsync(path, alreadyRemoved, () => ClaudeBackup.TryRestore(path) || removeFallback(),
            additionalCleanupPaths.Prepend(path).ToArray());

    // the user's file as it was before our first write, else the file without our entries
    private bool RestoreClaudeConfig(string? plaintext) => ClaudeBackup.TryRestore(_store.SettingsPath) || _store.RemoveOurs();

    private bool RemoveCodexConfig() => ClaudeBackup.TryRestore(_codexStore.ConfigPath) || _codexStore.RemoveOurs();

    private bool RemoveKimiConfig() => ClaudeBackup.TryRestore(_kimiStore.ConfigPath) || _kimiStore.RemoveOurs();

    private bool RestoreQwenConfig(string? plaintext, string? selectedAuthType) =>
        (ClaudeBackup.TryRestore(_qwenStore.EnvPath) || _qwenStore.RemoveOurs())
        & (ClaudeBackup.TryRestore(_qwenSettingsStore.SettingsPath) || _qwenSettingsStore.RestoreOurs(selectedAuthType));

    private bool RestoreCodeBuddyConfig(string? plaintext) =>
        ClaudeBackup.TryRestore(_codeBuddyStore.ConfigPath) || _codeBuddyStore.RemoveOurs(CodeBuddyUrl) || _codeBuddyStore.PurgeVelraNoArtifacts(CodeBuddyUrl);

    private static void DeleteBackupFiles(string[] paths)
    {
        foreach (var path in paths)
            if (System.IO.File.Exists(ClaudeBackup.BackupPath(path)))
                System.IO.File.Delete(ClaudeBackup.BackupPath(path));
    }

    private static Task<string?> GetBoundPlaintextAsync(string clientId) => ReadBoundPlaintextAsync(clientId);

    // the client's binding goes and its key is revoked at the gateway
    private static async Task RemoveClientBindingAsync(string clientId, string? keyId, AiGatewayWriteGate.Lease? lease)
    {
        var bindings = UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings;
        if (!bindings.TryGetValue(clientId, out var binding) || binding == null) return;
        if (!string.IsNullOrWhiteSpace(binding.KeyId))
        {
            try { await AiGatewayAdminClient.RevokeKeyAsync(binding.KeyId); }
            catch (Exception ex) { DebugLog.Log("[AiGateway] revoking the key of " + clientId + " failed: " + ex.Message, "AI"); }
        }
        bindings.Remove(clientId);
        UISettingsService.Instance.SaveSync();
    }

    private static AiClientDisconnectResult ConfigIncompleteResult() =>
        AiClientDisconnectResult.Fail(LanguageManager.GetTranslatedText(DisconnectIncompleteKey));

    private static AiClientDisconnectResult MappingCleanupNotAppliedResult() => ConfigIncompleteResult();

    private static string ModelMappingFailedMessage() => LanguageManager.GetTranslatedText(MappingFailedKey);

    private static string MappingReconcileFailedMessage() => ModelMappingFailedMessage();

    private static string? DescribeMappingFailure(ClaudeMappingWriteOutcome outcome) => Describe(outcome);

    // mappings that a connect wrote for this client (managed by it) are deleted at disconnect
    private static async Task<MappingCleanupOutcome> CleanupModelMappingsAsync(string clientId)
    {
        try
        {
            foreach (var mapping in (await AiGatewayAdminClient.GetModelMappingsAsync()).Where(m => m.ManagedBy == clientId))
                await AiGatewayAdminClient.DeleteModelMappingAsync(mapping.Id);
            return MappingCleanupOutcome.Completed;
        }
        catch (Exception ex)
        {
            DebugLog.Log("[AiGateway] model mapping cleanup failed: " + ex.Message, "AI");
            return MappingCleanupOutcome.Failed;
        }
    }

    // one mapping per (source pattern, channel) to the chosen model, scoped to the client's key
    private static async Task<bool> WriteModelMappingsAsync(string? tokenId, string clientKind,
        IReadOnlyList<(string Pattern, string? Channel, string TargetModel)> mappings, bool allowCreate, object? _, object? __)
    {
        if (!allowCreate) return true;
        try
        {
            var lease = AiGatewayWriteGate.CaptureLease();
            foreach (var (pattern, channel, target) in mappings)
                await AiGatewayAdminClient.CreateModelMappingAsync(new CreateModelMappingRequest
                {
                    Name = clientKind + " " + pattern, ScopeType = "token", TokenId = tokenId, ClientKind = clientKind,
                    ChannelId = channel, SourceModelPattern = pattern, TargetModel = target,
                }, lease);
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Log("[AiGateway] writing model mappings failed: " + ex.Message, "AI");
            return false;
        }
    }

    private static Task<bool> ReconcileModelMappingsForSaveAsync(string? tokenId, string clientKind,
        IReadOnlyList<(string Pattern, string? Channel, string TargetModel)> mappings, bool allowCreate, object? a, object? b) =>
        WriteModelMappingsAsync(tokenId, clientKind, mappings, allowCreate, a, b);

    private static Task<bool> ReconcileExampleMappingsAsync(string tokenId, string clientKind,
        IReadOnlyList<(string Pattern, string Channel, string TargetModel)> specs) =>
        WriteModelMappingsAsync(tokenId, clientKind, specs.Select(s => (s.Pattern, (string?)s.Channel, s.TargetModel)).ToList(), true, null, null);

    private static Task<string?> ReconcileLaneMappingCoreAsync(string tokenId) => Task.FromResult<string?>(null);

    // Claude's tier pins (claude-opus-* …) to the chosen models
    private static async Task<ClaudeMappingWriteOutcome> WriteClaudeTierMappingsAsync(string? tokenId, IReadOnlyList<string> allowedChannels, ClaudeTierModels tiers)
    {
        var plans = AiGatewayClaudeMappingPlanner.Plan(tiers, "openai");
        var failed = 0;
        foreach (var plan in plans)
            if (!await WriteModelMappingsAsync(tokenId, ClaudeClientKind, new[] { (plan.SourceModelPattern, allowedChannels.FirstOrDefault(), plan.TargetModel) }, true, null, null))
                failed++;
        return new ClaudeMappingWriteOutcome(plans.Count, failed, false);
    }
}

public enum MappingCleanupOutcome { Completed, NotApplied, Failed, Succeeded = Completed }

// the source-model slots a client asks for; a connect with a chosen model maps each to it
public static class ModelSlots
{
    public sealed record Slot(string Alias, string? Channel);

    public static readonly Slot[] Codex = { new("*", null) };
    public static readonly Slot[] Generic = { new("*", null) };
}

public static class ConnectProtocolMapping
{
    public static readonly (string mapping, string? displayName)[] SetupClientSpecs = { ("*", null) };
}

public static class ConnectTierPresets
{
    public sealed record Preset(string Label)
    {
        public string Summary() => Label;
    }

    public static Preset[]? ForChannel(string channelId) => null;
}

internal static class SetupClientIds
{
    public const string CodexCli = "codex-cli";
    public const string CodexDesktop = "codex-desktop";
    public const string CodexChina = "codex-china";
    public const string OpenCode = "opencode";
    public const string ClaudeCode = "claude-code";
    public const string ClaudeCodeDesktop = "claude-code-desktop";
    public const string OpenClaw = "openclaw";
    public const string Trae = "trae";
    public const string TraeCn = "trae-cn";
    public const string Cursor = "cursor";
}

public static class VelraNoWorkspaceSettingsService
{
    public const string AiGatewayClaudeEntryProtocol = "anthropic";
}

public static class AiGatewayBetaReview
{
    // Claude Code's context-window suffix on a model id
    public const string ClaudeContextMarker = "[1m]";
}

/// <summary>A gateway key to revoke after its client moved to another key (RevokeOldKeyAsync).</summary>
public sealed record OldKeyRevocation(bool Requested, string? Id)
{
    public bool IsRequested() => Requested;
    public string? KeyId() => Id;
}
