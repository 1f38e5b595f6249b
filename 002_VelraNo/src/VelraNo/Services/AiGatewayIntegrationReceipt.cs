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
    public string? CreatedAt { get; set; }
    public string? RequestId { get; set; }
}

/// <summary>The verification states a receipt records.</summary>
public static class AiGatewayOnboardingCompletionState
{
    public const string Verified = "verified";
}

/// <summary>The receipts of the Clients page, one per client kind, in a JSON file beside the app database.</summary>
public sealed class AiGatewayIntegrationReceiptStore
{
    private readonly string _path;

    public AiGatewayIntegrationReceiptStore() : this(AiGatewayOnboardingStatePaths.GetDefaultReceiptPath())
    {
    }

    public AiGatewayIntegrationReceiptStore(string path) => _path = path;

    /// <summary>The gateway instance the receipts are written for (one local gateway).</summary>
    public const string GatewayInstance = "default";

    public AiGatewayIntegrationReceipt? Get(string clientKind) =>
        Load().FirstOrDefault(r => string.Equals(r.ClientKind, clientKind, StringComparison.Ordinal));

    public void Upsert(AiGatewayIntegrationReceipt receipt)
    {
        var receipts = Load();
        receipts.RemoveAll(r => string.Equals(r.ClientKind, receipt.ClientKind, StringComparison.Ordinal));
        receipts.Add(receipt);
        Save(receipts);
    }

    public void Remove(string clientKind)
    {
        var receipts = Load();
        if (receipts.RemoveAll(r => string.Equals(r.ClientKind, clientKind, StringComparison.Ordinal)) > 0)
        {
            Save(receipts);
        }
    }

    private List<AiGatewayIntegrationReceipt> Load() => File.Exists(_path)
        ? JsonSerializer.Deserialize<List<AiGatewayIntegrationReceipt>>(File.ReadAllText(_path)) ?? new()
        : new();

    private void Save(List<AiGatewayIntegrationReceipt> receipts)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(receipts));
    }
}

internal static class AiGatewayOnboardingStatePaths
{
    public static string GetDefaultReceiptPath() => Path.Combine(AppContext.BaseDirectory,
        AppSettings.Constant.VelraNoAppName, "Library", "etc", "ai-gateway-integration-receipts.json");
}
