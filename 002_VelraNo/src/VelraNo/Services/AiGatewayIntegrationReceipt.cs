using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace VelraNo.Services;

/// <summary>What a client's config was last written with and whether its first request through the gateway was verified.</summary>
public sealed class AiGatewayIntegrationReceipt
{
    public string ClientKind { get; set; } = string.Empty;
    public string ConfigPath { get; set; } = string.Empty;
    public string TokenId { get; set; } = string.Empty;
    public string? CredentialFingerprint { get; set; }
    public string GatewayInstance { get; set; } = string.Empty;
    public string VerificationStatus { get; set; } = string.Empty;
    public string? Model { get; set; }
}

/// <summary>The receipts of the Clients page, one per client kind, in a JSON file beside the app database.</summary>
public sealed class AiGatewayIntegrationReceiptStore
{
    private readonly string _path;

    public AiGatewayIntegrationReceiptStore() : this(AiGatewayOnboardingStatePaths.GetDefaultReceiptPath())
    {
    }

    public AiGatewayIntegrationReceiptStore(string path) => _path = path;

    public AiGatewayIntegrationReceipt? Get(string clientKind)
    {
        if (!File.Exists(_path))
        {
            return null;
        }

        var receipts = JsonSerializer.Deserialize<List<AiGatewayIntegrationReceipt>>(File.ReadAllText(_path));
        return receipts?.FirstOrDefault(r => string.Equals(r.ClientKind, clientKind, StringComparison.Ordinal));
    }
}

internal static class AiGatewayOnboardingStatePaths
{
    public static string GetDefaultReceiptPath() => Path.Combine(AppContext.BaseDirectory,
        AppSettings.Constant.VelraNoAppName, "Library", "etc", "ai-gateway-integration-receipts.json");
}
