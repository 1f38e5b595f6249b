/*
 * Builds the receipt shown right after a key is created, holding the new key's plaintext, name,
 * addresses and summary text, all set through init accessors. ProtocolAccess is derived from
 * GatewayAddress and Plaintext on every read and produces three AiGatewayKeyReceiptAccess entries,
 * one per client protocol. Each entry pairs an endpoint URL with environment-variable text and a
 * first-call example for that protocol.
 */
using System;
using System.Collections.Generic;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>
    /// Presentation snapshot shown immediately after a raw key is created.
    /// </summary>
    public sealed class AiGatewayKeyReceipt
    {
        public string Name { get; init; } = string.Empty;
        public string Plaintext { get; init; } = string.Empty;
        public string GatewayAddress { get; init; } = string.Empty;
        private readonly string _domainAddress = string.Empty;
        public string DomainAddress
        {
            get => _domainAddress;
            init => _domainAddress = value;
        }
        /// <summary>
        /// This is false when DomainAddress is null or empty, so a receipt with no domain reports
        /// no domain address.
        /// </summary>
        public bool HasDomainAddress => !string.IsNullOrEmpty(DomainAddress);
        public string PermissionSummary { get; init; } = string.Empty;
        public string RouteSummary { get; init; } = string.Empty;
        public string VerificationSummary { get; init; } = string.Empty;

        /// <summary>
        /// A new three-item list is built on each get, so changes to GatewayAddress or Plaintext
        /// cannot leave a stale copy behind.
        /// </summary>
        public IReadOnlyList<AiGatewayKeyReceiptAccess> ProtocolAccess
        {
            get
            {
                var endpoint = GatewayAddress.TrimEnd('/');
                return
                [
                    new()
                    {
                        // Both OpenAI entries share the same environment text with the base path
                        // and the plaintext key, and differ only in their endpoint path. The
                        // Anthropic entry uses its own variables, and its example authenticates
                        // with x-api-key instead of a Bearer header.
                        Id = LanguageTokens.AiGatewayProtocolOpenAiChat,
                        Title = "OpenAI Chat Completions",
                        Endpoint = endpoint + AiGatewayConstants.ChatCompletionsPath,
                        Environment = $"{AiGatewayConstants.OpenAiBaseUrlEnvVar}={endpoint}{AiGatewayConstants.OpenAiApiBasePath} and {AiGatewayConstants.OpenAiApiKeyEnvVar}={Plaintext}",
                        Example = $"POST {endpoint}{AiGatewayConstants.ChatCompletionsPath} with Authorization: Bearer"
                    },
                    new()
                    {
                        Id = LanguageTokens.AiGatewayProtocolOpenAiResponses,
                        Title = "OpenAI Responses",
                        Endpoint = endpoint + AiGatewayConstants.ResponsesPath,
                        Environment = $"{AiGatewayConstants.OpenAiBaseUrlEnvVar}={endpoint}{AiGatewayConstants.OpenAiApiBasePath} and {AiGatewayConstants.OpenAiApiKeyEnvVar}={Plaintext}",
                        Example = $"POST {endpoint}{AiGatewayConstants.ResponsesPath} with Authorization: Bearer"
                    },
                    new()
                    {
                        Id = LanguageTokens.AiGatewayProtocolAnthropicMessages,
                        Title = "Anthropic Messages",
                        Endpoint = endpoint + AiGatewayConstants.MessagesPath,
                        Environment = $"{AiGatewayConstants.AnthropicBaseUrlEnvVar}={endpoint}{AiGatewayConstants.AnthropicApiBasePath} and {AiGatewayConstants.AnthropicApiKeyEnvVar}={Plaintext}",
                        Example = $"POST {endpoint}{AiGatewayConstants.MessagesPath} with x-api-key"
                    }
                ];
            }
        }
    }

    /// <summary>A protocol-specific first-call example rendered by the receipt modal.</summary>
    public sealed class AiGatewayKeyReceiptAccess
    {
        public string Id { get; init; } = string.Empty;
        public string Title { get; init; } = string.Empty;
        public string Endpoint { get; init; } = string.Empty;
        public string Environment { get; init; } = string.Empty;
        public string Example { get; init; } = string.Empty;
    }
}
