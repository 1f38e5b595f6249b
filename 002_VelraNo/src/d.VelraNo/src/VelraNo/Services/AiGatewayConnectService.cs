/*
 * Connects AI coding clients to a local gateway on the loopback address, and can undo that, by
 * delegating each client's config file to its own store object. Detect methods ask a store for a
 * status, synchronous Disconnect methods block on their async forms and keep only the Removed
 * flag, and async forms pass a client label, a cleanup-needed flag, a remover and the config path
 * to DisconnectAsync. Writes of client snapshots are gated by a write lease, which
 * PushAsyncWriteLease installs and IsClientSnapshotWriteAllowed evaluates. The gateway probe, the
 * mapping reconcile and the lane mapping are replaceable delegates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// One-click, reversible configuration of AI coding clients to point at the local AI gateway.
/// </summary>
public sealed partial class AiGatewayConnectService
{

    /// <summary>
    /// All the gateway URLs below share this loopback host and port, so changing the port means
    /// editing every constant.
    /// </summary>
    public const string GatewayBaseUrl = "http://127.0.0.1:11580";

    public const string CodexBaseUrl = "http://127.0.0.1:11580/v1";

    public const string QwenBaseUrl = "http://127.0.0.1:11580/v1";

    public const string KimiBaseUrl = "http://127.0.0.1:11580/v1";

    /// <summary>
    /// Unlike the other client URLs, this one is a full chat-completions endpoint rather than a
    /// base URL with /v1.
    /// </summary>
    public const string CodeBuddyUrl = "http://127.0.0.1:11580/v1/chat/completions";

    public const string OpencodeBaseUrl = "http://127.0.0.1:11580/v1";

    public const string CrushBaseUrl = "http://127.0.0.1:11580/v1";

    /// <summary>Fixed ownership names.</summary>
    public const string ClaudeKeyName = "client/claude-code";
    public const string CodexKeyName = "client/codex";
    public const string QwenKeyName = "client/qwen-code";
    public const string KimiKeyName = "client/kimi";
    public const string CodeBuddyKeyName = "client/codebuddy";
    public const string OpencodeKeyName = "client/opencode";
    public const string CrushKeyName = "client/crush";

    private const string ClaudeClientKind = "claude-code";
    private const int MappingListLimit = 100;
    private const string ReconcileEndpointPath = "/admin/model-mappings/reconcile";

    private readonly ClaudeSettingsStore _store;
    private readonly CodexProviderStore _codexStore;
    private readonly QwenEnvStore _qwenStore;
    private readonly QwenSettingsStore _qwenSettingsStore;
    private readonly KimiProviderStore _kimiStore;
    private readonly CodeBuddyModelsStore _codeBuddyStore;
    private readonly OpencodeConfigStore _opencodeStore;
    private readonly CrushConfigStore _crushStore;

    /// <summary>
    /// When set, this replaces lease evaluation entirely, so whatever reason it returns decides
    /// whether snapshot writes proceed.
    /// </summary>
    internal static Func<AiGatewayWriteBlockReason>? SnapshotWriteBlockOverride;

    /// <summary>Gateway health probe.</summary>
    internal Func<Task<bool>> HealthCheck { get; set; } = AiGatewayAdminClient.HealthCheckAsync;

    /// <summary>
    /// Receives a token id, a client kind and pattern/channel/target-model triples and reports
    /// success as a bool; the default forwards to ReconcileExampleMappingsAsync, and the setter
    /// lets another implementation be swapped in.
    /// </summary>
    internal Func<string, string, IReadOnlyList<(string Pattern, string Channel, string TargetModel)>, Task<bool>> ReconcileMappings { get; set; }
        = (tokenId, clientKind, specs) => ReconcileExampleMappingsAsync(tokenId, clientKind, specs);

    /// <summary>
    /// Stores the new lease as current and hands the prior one to the returned LeaseScope, so
    /// nested pushes keep a chain of previous leases.
    /// </summary>
    internal static IDisposable PushAsyncWriteLease(AiGatewayWriteGate.Lease lease)
    {
        var previous = writeLease.Value;
        writeLease.Value = lease;
        return new LeaseScope(previous);
    }

    /// <summary>
    /// Order of precedence: the override if present, else the current lease's evaluation, else
    /// LoginRequired when no lease is set; only a None reason allows the write, and every other
    /// reason is logged with its value.
    /// </summary>
    private static bool IsClientSnapshotWriteAllowed()
    {
        var reason = SnapshotWriteBlockOverride != null
            ? SnapshotWriteBlockOverride()
            : writeLease.Value is { } lease ? AiGatewayWriteGate.EvaluateLease(lease) : AiGatewayWriteBlockReason.LoginRequired;
        if (reason == AiGatewayWriteBlockReason.None)
            return true;
        DebugLog.Log($"[AiGateway] skipped client resource snapshot write (reason: {reason})", "AI");
        return false;
    }

    /// <summary>
    /// Checks run in a fixed order: a disabled channel wins over any derived status, a non-blank
    /// DerivedStatus wins over HealthStatus, two specific health values are passed through, and
    /// anything else falls to a default.
    /// </summary>
    private static string ChannelStatus(AiChannel channel)
    {
        if (!channel.Enabled)
            return daa.eqy.agQ();
        if (!string.IsNullOrWhiteSpace(channel.DerivedStatus))
            return channel.DerivedStatus;
        if (string.Equals(channel.HealthStatus, daa.eqy.aHZ(), StringComparison.Ordinal))
            return daa.eqy.aHZ();
        if (string.Equals(channel.HealthStatus, daa.eqy.aqs(), StringComparison.Ordinal))
            return daa.eqy.aqs();
        return daa.eqy.aqT();
    }

    /// <summary>
    /// The shorter constructors supply new default stores for every argument they omit and chain to
    /// the full constructor.
    /// </summary>
    public AiGatewayConnectService()
        : this(new ClaudeSettingsStore(), new CodexProviderStore(), new QwenEnvStore(), new KimiProviderStore(),
               new CodeBuddyModelsStore(), new OpencodeConfigStore(), new CrushConfigStore(), new QwenSettingsStore())
    {
    }

    public AiGatewayConnectService(ClaudeSettingsStore store)
        : this(store, new CodexProviderStore(), new QwenEnvStore(), new KimiProviderStore(),
               new CodeBuddyModelsStore(), new OpencodeConfigStore(), new CrushConfigStore(), new QwenSettingsStore())
    {
    }

    public AiGatewayConnectService(ClaudeSettingsStore store, CodexProviderStore codexStore)
        : this(store, codexStore, new QwenEnvStore(), new KimiProviderStore(),
               new CodeBuddyModelsStore(), new OpencodeConfigStore(), new CrushConfigStore(), new QwenSettingsStore())
    {
    }

    /// <summary>
    /// Note that qwenSettingsStore comes last in the parameter list even though its field sits
    /// beside _qwenStore.
    /// </summary>
    public AiGatewayConnectService(ClaudeSettingsStore store, CodexProviderStore codexStore, QwenEnvStore qwenStore, KimiProviderStore kimiStore,
                                   CodeBuddyModelsStore codeBuddyStore, OpencodeConfigStore opencodeStore, CrushConfigStore crushStore, QwenSettingsStore qwenSettingsStore)
    {
        _store = store;
        _codexStore = codexStore;
        _qwenStore = qwenStore;
        _kimiStore = kimiStore;
        _codeBuddyStore = codeBuddyStore;
        _opencodeStore = opencodeStore;
        _crushStore = crushStore;
        _qwenSettingsStore = qwenSettingsStore;
    }

    public string ClaudeConfigPath => _store.SettingsPath;
    public string CodexConfigPath => _codexStore.ConfigPath;
    public string QwenConfigPath => _qwenStore.EnvPath;
    public string KimiConfigPath => _kimiStore.ConfigPath;
    public string CodeBuddyConfigPath => _codeBuddyStore.ConfigPath;
    public string OpencodeConfigPath => _opencodeStore.ConfigPath;
    public string CrushConfigPath => _crushStore.ConfigPath;

    public ClaudeConnectStatus DetectClaudeCode() =>
        _store.Status(AiGatewayConnectService.GatewayBaseUrl);

    /// <summary>Current env.ANTHROPIC_AUTH_TOKEN (api key) without disturbing other settings.</summary>
    internal string? CurrentClaudeApiKey() => _store.CurrentAuthToken();

    public bool DisconnectClaudeCode() =>
        DisconnectClaudeCodeAsync().GetAwaiter().GetResult().Removed;

    public CodexConnectStatus DetectCodex() =>
        _codexStore.Status(daa.eqy.aqy());

    internal string? CurrentCodexModel() => _codexStore.CurrentModel();

    internal string? CurrentCodexApiKey() => _codexStore.CurrentVelranoApiKey();

    public bool DisconnectCodex() =>
        DisconnectCodexAsync().GetAwaiter().GetResult().Removed;

    /// <summary>
    /// The cleanup flag is true either when the status is ConnectedOurs or when leftover VelraNo
    /// artifacts remain, so leftovers are still handled after the status stops matching.
    /// </summary>
    public Task<AiClientDisconnectResult> DisconnectCodexAsync() =>
        DisconnectAsync(daa.eqy.aoF(),
            DetectCodex() == CodexConnectStatus.ConnectedOurs || _codexStore.ContainsVelraNoArtifacts(daa.eqy.aqy()),
            RemoveCodexConfig,
            _codexStore.ConfigPath);

    public QwenConnectStatus DetectQwen() =>
        _qwenStore.Status(daa.eqy.aqy());

    internal bool QwenSettingsContainsOurModel(string model) =>
        _qwenSettingsStore.ContainsOurModel(daa.eqy.aqy(), model);

    internal string? CurrentQwenApiKey() => _qwenStore.CurrentApiKey();

    public bool DisconnectQwen() =>
        DisconnectQwenAsync().GetAwaiter().GetResult().Removed;

    public KimiConnectStatus DetectKimi() =>
        _kimiStore.Status(daa.eqy.aqy());

    internal string? CurrentKimiModel() => _kimiStore.CurrentSelectedModel();

    internal string? CurrentKimiApiKey() => _kimiStore.CurrentVelranoApiKey();

    public bool DisconnectKimi() =>
        DisconnectKimiAsync().GetAwaiter().GetResult().Removed;

    /// <summary>
    /// Same pattern as the Codex disconnect: ConnectedOurs status or remaining artifacts marks the
    /// Kimi config for cleanup.
    /// </summary>
    public Task<AiClientDisconnectResult> DisconnectKimiAsync() =>
        DisconnectAsync(daa.eqy.aGk(),
            DetectKimi() == KimiConnectStatus.ConnectedOurs || _kimiStore.ContainsVelraNoArtifacts(daa.eqy.aqy()),
            RemoveKimiConfig,
            _kimiStore.ConfigPath);

    public CodeBuddyConnectStatus DetectCodeBuddy() =>
        _codeBuddyStore.Status(daa.eqy.aqZ());

    public bool DisconnectCodeBuddy() =>
        DisconnectCodeBuddyAsync().GetAwaiter().GetResult().Removed;

    /// <summary>Returns null on success, else a short localized reason fragment.</summary>
    internal static string? Describe(ClaudeMappingWriteOutcome outcome)
    {
        // With nothing planned there is nothing to report, even if failure counts are set.
        if (outcome.Planned == 0)
            return null;
        if (!outcome.ListFailed && outcome.Failed == 0)
            return null;
        // A failed listing counts every planned mapping as affected; otherwise only the failed
        // ones are. Example: Planned 5 with ListFailed gives 5; Planned 5, Failed 2, ListFailed
        // false gives 2.
        var affected = outcome.ListFailed ? outcome.Planned : outcome.Failed;
        var tpl = LanguageManager.GetTranslatedText(daa.eqy.aqt());
        // If the translated template has a {0} placeholder the count is formatted into it;
        // otherwise the count is appended between two fixed fragments.
        return tpl.Contains("{0}", StringComparison.Ordinal) ? string.Format(tpl, affected) : $"{tpl}{daa.eqy.aee()}{affected}{daa.eqy.aeF()}";
    }

    internal static string BuildMappingSummary(AiGatewayRoutingConnectChannel channel) =>
        daa.eqy.aHK();

    /// <summary>
    /// One specific channel id gets its own fixed summary; other channels use the first tier
    /// preset's Summary, and a null or empty preset list falls back to the same text
    /// BuildMappingSummary returns.
    /// </summary>
    internal static string BuildConnectSummary(string channelId)
    {
        if (string.Equals(channelId, daa.eqy.aAk(), StringComparison.Ordinal))
            return daa.eqy.aHN();
        var presets = ConnectTierPresets.ForChannel(channelId);
        if (presets == null || presets.Length <= 0)
            return daa.eqy.aHK();
        return presets[0].Summary();
    }

    internal Func<string, Task<string?>>? LaneMappingOverride { get; set; }

    /// <summary>
    /// The override, when set, fully replaces ReconcileLaneMappingCoreAsync for the given token id.
    /// </summary>
    private Task<string?> ReconcileLaneMappingAsync(string tokenId) =>
        (LaneMappingOverride ?? ReconcileLaneMappingCoreAsync)(tokenId);

    /// <summary>
    /// A key counts as replaced only when both old and new ids are non-blank and differ by ordinal
    /// comparison. Example: previous "k1", new "k2" gives true; previous "k1", new null or "k1"
    /// gives false; no previous binding gives false.
    /// </summary>
    internal static bool IsKeyReplaced(AiGatewayClientBinding? previous, string? newKeyId)
    {
        if (previous == null)
            return false;
        if (string.IsNullOrWhiteSpace(previous.KeyId))
            return false;
        if (string.IsNullOrWhiteSpace(newKeyId))
            return false;
        return !string.Equals(previous.KeyId, newKeyId, StringComparison.Ordinal);
    }

    private static AiClientDisconnectResult SessionRequiredDisconnectResult() =>
        AiClientDisconnectResult.Fail(LanguageManager.GetTranslatedText(daa.eqy.aqv()));

    /// <summary>
    /// The required version shown comes from the endpoint requirements table, with a fixed fallback
    /// when the table has no entry.
    /// </summary>
    private static AiClientDisconnectResult GatewayTooOldDisconnectResult() =>
        AiClientDisconnectResult.Fail(AiGatewayAdminException.GatewayTooOld(
            AiGatewayEndpointRequirements.RequiredVersionFor(daa.eqy.aqW()) ?? daa.eqy.aqw()).Message);

    /// <summary>
    /// Paths are deduplicated first so a config file shared by two clients is checked once; the
    /// sidecar path is the config path plus a fixed suffix.
    /// </summary>
    private static void DeleteSidecarFiles(IEnumerable<string> configPaths)
    {
        foreach (var configPath in configPaths.Distinct(StringComparer.Ordinal))
        {
            var path = configPath + daa.eqy.aKr();
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                // A failed delete is logged and the loop moves on, so one locked or unreadable
                // file does not stop removal of the rest.
                DebugLog.Log(daa.eqy.aqX() + path + daa.eqy.apG() + ex.Message, daa.eqy.aqx());
            }
        }
    }

}
