/*
 * Connects and disconnects the opencode and Crush configurations from the AI gateway by handing
 * each store's config path and callbacks to the shared ConnectWithSetup and DisconnectAsync
 * helpers. Detect methods ask the store for its status against the current gateway base URL.
 * Connect methods pass a write delegate that upserts the gateway provider with the chosen key and
 * models. RemoveFilesTransactionally deletes a set of files and restores a captured backup if any
 * deletion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services
{
    public sealed partial class AiGatewayConnectService
    {
        /// <summary>
        /// AsyncLocal gives each async call chain its own value, so a lease set in one flow is not
        /// seen by concurrent flows.
        /// </summary>
        private static readonly AsyncLocal<AiGatewayWriteGate.Lease?> writeLease = new();

        public async Task<AiClientDisconnectResult> DisconnectCodeBuddyAsync()
        {
            return await DisconnectAiGatewayFromCodeBuddyAsync();
        }

        public OpencodeConnectStatus DetectOpencode()
        {
            return _opencodeStore.Status(GetAiGatewayBaseUrl());
        }

        public Task<AiClientActionResult> ConnectOpencodeAsync(
            SetupKeyChoice keyChoice,
            SetupModelChoice modelChoice,
            Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = default)
        {
            return ConnectWithSetup(
                _opencodeStore.ConfigPath,
                keyChoice,
                modelChoice,
                createKeyAsync: createKeyAsync,
                write: (apiKey, models) => _opencodeStore.UpsertProvider(GetAiGatewayBaseUrl(), apiKey, models));
        }

        /// <summary>
        /// Blocks on the async version and keeps only its Removed flag.
        /// </summary>
        public bool DisconnectOpencode() => DisconnectOpencodeAsync().GetAwaiter().GetResult().Removed;

        /// <summary>
        /// The alreadyRemoved flag and the cleanup path array are evaluated once, when this call is
        /// made; removeFallback runs only if DisconnectAsync invokes it.
        /// </summary>
        public Task<AiClientDisconnectResult> DisconnectOpencodeAsync() => DisconnectAsync(
            _opencodeStore.ConfigPath,
            alreadyRemoved: DetectOpencode() == OpencodeConnectStatus.NotConfigured
                || _opencodeStore.ContainsVelraNoArtifacts(GetAiGatewayBaseUrl()),
            removeFallback: () =>
            {
                var removed = _opencodeStore.RemoveOurs(GetAiGatewayBaseUrl());
                // Because || short-circuits, the artifact purge runs only when RemoveOurs reports
                // that nothing was removed.
                return removed || _opencodeStore.PurgeVelraNoArtifacts(GetAiGatewayBaseUrl());
            },
            additionalCleanupPaths: new[] { _opencodeStore.ConfigPath });

        public CrushConnectStatus DetectCrush()
        {
            return _crushStore.Status(GetAiGatewayBaseUrl());
        }

        public Task<AiClientActionResult> ConnectCrushAsync(
            SetupKeyChoice keyChoice,
            SetupModelChoice modelChoice,
            Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = default)
        {
            return ConnectWithSetup(
                _crushStore.ConfigPath,
                keyChoice,
                modelChoice,
                createKeyAsync: createKeyAsync,
                write: (apiKey, models) => _crushStore.UpsertProvider(GetAiGatewayBaseUrl(), apiKey, models));
        }

        /// <summary>
        /// Same synchronous wrapper as DisconnectOpencode, for the Crush store.
        /// </summary>
        public bool DisconnectCrush() => DisconnectCrushAsync().GetAwaiter().GetResult().Removed;

        public Task<AiClientDisconnectResult> DisconnectCrushAsync() => DisconnectAsync(
            _crushStore.ConfigPath,
            alreadyRemoved: DetectCrush() == CrushConnectStatus.NotConfigured
                || _crushStore.ContainsVelraNoArtifacts(GetAiGatewayBaseUrl()),
            removeFallback: () =>
            {
                var removed = _crushStore.RemoveOurs(GetAiGatewayBaseUrl());
                return removed || _crushStore.PurgeVelraNoArtifacts(GetAiGatewayBaseUrl());
            },
            additionalCleanupPaths: new[] { _crushStore.ConfigPath });

        internal static bool RemoveFilesTransactionally(params string[] paths)
        {
            // Ordinal comparison drops exact duplicates but keeps paths that differ only in case;
            // for example, ["a", "a", "A"] becomes ["a", "A"].
            var distinctPaths = paths.Distinct(StringComparer.Ordinal).ToList();
            // An empty list or any blank path fails before anything is captured or deleted.
            if (distinctPaths.Count == 0 || distinctPaths.Any(p => string.IsNullOrWhiteSpace(p)))
            {
                return false;
            }

            // Every path is snapshotted before the first deletion, so a failure on a later path
            // can restore files already removed.
            var backup = ConfigFileBackup.Capture(distinctPaths.ToArray());
            foreach (var path in distinctPaths)
            {
                if (!ConfigFileBackup.TryRemove(path))
                {
                    try
                    {
                        // A failed restore is only logged. The method still returns false, and the
                        // files may be left partly removed.
                        backup.Restore();
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log("Config rollback failed: " + ex.Message, "Error", "AiGatewayConnectService");
                    }
                    return false;
                }
            }
            return true;
        }

        private static string SetupAlreadyConnectedMessage()
        {
            var message = LanguageManager.GetTranslatedText("AI Setup already connected");
            // Fills a "{0}" placeholder with 1 when the translation has one; otherwise the text is
            // returned unchanged.
            return message.Contains("{0}", StringComparison.Ordinal)
                ? string.Format(message, 1)
                : message;
        }

        private sealed record FileSnapshot(string Path, string Content, bool Existed);

        /// <summary>
        /// Nested records form the choice hierarchy. Existing carries a key's id and plaintext.
        /// CreateNew carries a name, a description and allowed channels for a new key, and
        /// CreateNewRouted adds a routing policy to those.
        /// </summary>
        public abstract record SetupKeyChoice
        {
            public sealed record Existing(string Id, string Plaintext, string Name) : SetupKeyChoice;

            public sealed record CreateNew(string Name, string Description, IReadOnlyList<string> AllowedChannels) : SetupKeyChoice;

            public sealed record CreateNewRouted(
                string Name,
                string Description,
                IReadOnlyList<string> AllowedChannels,
                AiRoutingPolicy RoutingPolicy) : SetupKeyChoice;
        }
    }
}
