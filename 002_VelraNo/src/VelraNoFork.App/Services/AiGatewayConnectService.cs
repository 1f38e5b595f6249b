/*
 * Groups the nested types this service uses during client setup. A record hierarchy describes
 * which model selection a setup produced. A disposable scope puts a stored write lease back into
 * the shared writeLease value when it is disposed. A static table maps a client id to its setup
 * client entries, each paired with a protocol label.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using VelraNo.Models;

namespace VelraNo.Services;

public sealed partial class AiGatewayConnectService
{
    /// <summary>
    /// Each nested record is one shape of model selection, so callers can branch on the concrete
    /// record type.
    /// </summary>
    public abstract record SetupModelChoice
    {
        public sealed record None : SetupModelChoice;

        public sealed record Primary(string Model) : SetupModelChoice;

        public sealed record DualPrimarySmall(string PrimaryModel, string SmallModel) : SetupModelChoice;

        public sealed record ModelList(IReadOnlyList<string> Models) : SetupModelChoice;

        public sealed record ClaudeTiers(
            ClaudeTierModels Tiers,
            IReadOnlyList<string> AllowedChannels
        ) : SetupModelChoice;
    }

    private sealed class LeaseScope : IDisposable
    {
        private readonly AiGatewayWriteGate.Lease? _previous;

        public LeaseScope(AiGatewayWriteGate.Lease? previous)
        {
            _previous = previous;
        }

        /// <summary>
        /// The lease passed at construction is written back even when it is null, so a using block
        /// around a temporary lease restores the earlier lease on exit, including when an exception
        /// is thrown.
        /// </summary>
        public void Dispose()
        {
            writeLease.Value = _previous;
        }
    }

    internal static class SetupClients
    {
        public record SetupClient(string SourceModel, string Protocol);

        public static readonly SetupClient[] Codex =
        [
            new(SetupClientIds.CodexCli, "OpenAI Responses"),
            new(SetupClientIds.CodexDesktop, "OpenAI Responses"),
            new(SetupClientIds.CodexChina, "OpenAI Responses"),
        ];

        public static readonly SetupClient[] OpenCode =
        [
            new(SetupClientIds.OpenCode, "OpenAI Responses"),
        ];

        public static readonly SetupClient[] ClaudeCode =
        [
            new(SetupClientIds.ClaudeCode, "OpenAI Responses"),
            new(SetupClientIds.ClaudeCodeDesktop, "OpenAI Responses"),
        ];

        public static readonly SetupClient[] OpenClaw =
        [
            new(SetupClientIds.OpenClaw, "OpenAI Responses"),
        ];

        public static readonly SetupClient[] Trae =
        [
            new(SetupClientIds.Trae, "OpenAI Responses"),
            new(SetupClientIds.TraeCn, "OpenAI Responses"),
        ];

        public static readonly SetupClient[] Cursor =
        [
            new(SetupClientIds.Cursor, "OpenAI Responses"),
        ];

        /// <summary>
        /// Only the first id of each group matches an arm. CodexCli returns all three Codex
        /// entries, while CodexDesktop or TraeCn falls to the default arm and yields null.
        /// </summary>
        public static SetupClient[]? For(string clientId) => clientId switch
        {
            SetupClientIds.CodexCli => Codex,
            SetupClientIds.OpenCode => OpenCode,
            SetupClientIds.ClaudeCode => ClaudeCode,
            SetupClientIds.OpenClaw => OpenClaw,
            SetupClientIds.Trae => Trae,
            SetupClientIds.Cursor => Cursor,
            _ => null,
        };
    }
}
