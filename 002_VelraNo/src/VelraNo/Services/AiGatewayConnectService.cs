using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services.AiClients;
using VelraNo.Utils;

namespace VelraNo.Services
{
    public sealed partial class AiGatewayConnectService
    {
        private static readonly AsyncLocal<AiGatewayWriteGate.Lease?> writeLease = new();

        public async Task<AiClientDisconnectResult> DisconnectCodeBuddyAsync()
        {
            return await DisconnectAsync(
                AiPaths.CodeBuddyClientConfigPath(),
                alreadyRemoved: CodeBuddyConfigStore.Read(AiPaths.CodeBuddyClientConfigPath()).Status == CodeBuddyStatus.NotConfigured,
                removeFallback: () => CodeBuddyConfigStore.ClearManagedEntries(AiPaths.CodeBuddyClientConfigPath()),
                additionalCleanupPaths: new[] { AiPaths.CodeBuddyModelsPath() });
        }

        public OpencodeConnectStatus DetectOpencode()
        {
            return npq.Status(GetAiGatewayBaseUrl());
        }

        public Task<AiClientActionResult> ConnectOpencodeAsync(
            SetupKeyChoice keyChoice,
            SetupModelChoice modelChoice,
            Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = default)
        {
            return ConnectWithSetup(
                AiPaths.OpencodeConfigPath(),
                keyChoice,
                modelChoice,
                createKeyAsync: createKeyAsync,
                write: (apiKey, urls, models) => npq.Connect(apiKey, urls, models, GetAiGatewayBaseUrl()));
        }

        public bool DisconnectOpencode() => DisconnectOpencodeAsync().GetAwaiter().GetResult().Removed;

        public Task<AiClientDisconnectResult> DisconnectOpencodeAsync() => DisconnectAsync(
            AiPaths.OpencodeConfigPath(),
            alreadyRemoved: DetectOpencode() == OpencodeConnectStatus.NotConfigured
                || npq.ContainsVelraNoArtifacts(GetAiGatewayBaseUrl()),
            removeFallback: () =>
            {
                var removed = npq.RemoveOurs(GetAiGatewayBaseUrl());
                return removed || npq.PurgeVelraNoArtifacts(GetAiGatewayBaseUrl());
            },
            additionalCleanupPaths: new[] { npq.ConfigPath });

        public CrushConnectStatus DetectCrush()
        {
            return npr.Status(GetAiGatewayBaseUrl());
        }

        public Task<AiClientActionResult> ConnectCrushAsync(
            SetupKeyChoice keyChoice,
            SetupModelChoice modelChoice,
            Func<CreateTokenRequest, Task<TokenCreationResponse>>? createKeyAsync = default)
        {
            return ConnectWithSetup(
                AiPaths.CrushConfigPath(),
                keyChoice,
                modelChoice,
                createKeyAsync: createKeyAsync,
                write: (apiKey, urls, models) => npr.Connect(apiKey, urls, models, GetAiGatewayBaseUrl()));
        }

        public bool DisconnectCrush() => DisconnectCrushAsync().GetAwaiter().GetResult().Removed;

        public Task<AiClientDisconnectResult> DisconnectCrushAsync() => DisconnectAsync(
            AiPaths.CrushConfigPath(),
            alreadyRemoved: DetectCrush() == CrushConnectStatus.NotConfigured
                || npr.ContainsVelraNoArtifacts(GetAiGatewayBaseUrl()),
            removeFallback: () =>
            {
                var removed = npr.RemoveOurs(GetAiGatewayBaseUrl());
                return removed || npr.PurgeVelraNoArtifacts(GetAiGatewayBaseUrl());
            },
            additionalCleanupPaths: new[] { npr.ConfigPath });

        internal static bool RemoveFilesTransactionally(params string[] paths)
        {
            var distinctPaths = paths.Distinct(StringComparer.Ordinal).ToList();
            if (distinctPaths.Count == 0 || distinctPaths.Any(p => string.IsNullOrWhiteSpace(p)))
            {
                return false;
            }

            var backup = ConfigFileBackup.Capture(distinctPaths.ToArray());
            foreach (var path in distinctPaths)
            {
                if (!ConfigFileBackup.TryRemove(path))
                {
                    try
                    {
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
            return message.Contains("{0}", StringComparison.Ordinal)
                ? string.Format(message, 1)
                : message;
        }

        private sealed record FileSnapshot(string Path, string Content, bool Existed);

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

        public abstract partial record SetupModelChoice
        {
            public sealed record None : SetupModelChoice;

            public sealed partial record Primary(string Model) : SetupModelChoice;
        }
    }
}
