using System.Collections.Generic;

namespace VelraNo.Models;

// Admin-API types that the admin client (service/…/AiGatewayAdminClient.cs, Packaging/VelraNo.Gateway/…)
// and the AI-gateway pages use and no file of the tree holds. Members are the ones their callers set or
// read; the client's JSON options write them in snake_case.

/// <summary>A gateway API key (token) as <c>/admin/tokens</c> lists it (its creation fields and state); the plaintext key is never in it.</summary>
public class TokenInfo : CreateTokenRequest
{
    public string Id { get; set; } = "";
    public string? KeyPrefix { get; set; }
    public string Status { get; set; } = "active";
    public bool Enabled { get; set; } = true;
    public string? CreatedAt { get; set; }
    /// <summary>The key's name as lists show it.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string Title => string.IsNullOrWhiteSpace(Name) ? Id : Name;
    public string? LastUsedAt { get; set; }
    public string? RevokedAt { get; set; }
    /// <summary>A key the gateway keeps for itself (not listed as a user key).</summary>
    public bool IsSystem { get; set; }
    public bool IsValid => Enabled && Status == "active";
    public bool Revoked => Status == "revoked";
}

/// <summary>Body of <c>POST /admin/tokens</c>: a key's fields (a name at least) and the client it is made for.</summary>
public class CreateTokenRequest : UpdateTokenRequest
{
    public string? ClientKind { get; set; }
    public string? ManagedBy { get; set; }
}

/// <summary>Body of <c>PATCH /admin/tokens/{id}</c>: only the fields that are set change.</summary>
public class UpdateTokenRequest
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public List<string>? AllowedModels { get; set; }
    public List<string>? AllowedChannels { get; set; }
    public AiRoutingPolicy? RoutingPolicy { get; set; }
    public string? ExpiresAt { get; set; }
    public string? SubscriptionAccountId { get; set; }
    public int? RequestsPerMinute { get; set; }
    public int? TokensPerMinute { get; set; }
    public int? RequestsPerDay { get; set; }
    public int? TokensPerDay { get; set; }
    public long? MaxRequests { get; set; }
    public long? MaxTokens { get; set; }
    public double? MaxCostUsd { get; set; }
}

/// <summary>Answer of a key creation, rotation or plaintext read: the key's record and its plaintext.</summary>
public class TokenCreationResponse
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? KeyPrefix { get; set; }
    public string Token { get; set; } = "";
}

/// <summary>Which models a restricted key can reach (<c>/admin/tokens/{id}/key-model-reachability</c>).</summary>
public class KeyModelReachability
{
    public bool Restricted { get; set; }
    public bool Truncated { get; set; }
    public List<KeyModelReachabilityEntry> Models { get; set; } = new();
}

public class KeyModelReachabilityEntry
{
    public string Model { get; set; } = "";
    public bool Evaluated { get; set; }
    public bool? Reachable { get; set; }
    public string? UnevaluatedReason { get; set; }
    public KeyModelReachabilityReasons? Reasons { get; set; }
}

public class KeyModelReachabilityReasons
{
    public List<string> Configuration { get; set; } = new();
}

/// <summary>A model mapping: requests for a source model (pattern) go to a target model/channel.</summary>
public class AiModelMapping : CreateModelMappingRequest
{
    /// <summary>The keys the mapping is scoped to (its token, for a token-scoped mapping).</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public List<string>? KeyIds => TokenId == null ? null : [TokenId];

    /// <summary>The upstream model the mapping sends requests to.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string UpstreamModel => TargetModel;
    public const string ScopeGlobal = "global";
    public const string ScopeToken = "token";
    public const string ScopeClientKind = "client_kind";
    public const string ScopeChannel = "token_client";

    public string Id { get; set; } = "";
    public string? ManagedBy { get; set; }
    public string? CreatedAt { get; set; }
    public string? UpdatedAt { get; set; }
    public string? ResolvedTargetModel { get; set; }
}

public class CreateModelMappingRequest
{
    public string? Name { get; set; }
    public bool Enabled { get; set; } = true;
    public int Priority { get; set; }
    public string ScopeType { get; set; } = "global";
    public string? TokenId { get; set; }
    public string? ClientKind { get; set; }
    public string? ChannelId { get; set; }
    public string SourceProtocol { get; set; } = "openai";
    public string SourceModelPattern { get; set; } = "";
    public string? TargetProtocol { get; set; }
    public string TargetModel { get; set; } = "";
}

public class UpdateModelMappingRequest
{
    public string? Name { get; set; }
    public bool? Enabled { get; set; }
    public int? Priority { get; set; }
    public string? ChannelId { get; set; }
    public string? SourceModelPattern { get; set; }
    public string? TargetProtocol { get; set; }
    public string? TargetModel { get; set; }
    public string? ScopeType { get; set; }
    public string? TokenId { get; set; }
    public string? ClientKind { get; set; }
    public string? SourceProtocol { get; set; }

    public void SetName(string? value) => Name = value;
    public void SetEnabled(bool value) => Enabled = value;
    public void SetPriority(int value) => Priority = value;
    public void SetChannelId(string? value) => ChannelId = value;
    public void SetScopeType(string value) => ScopeType = value;
    public void SetTokenId(string? value) => TokenId = value;
    public void SetClientKind(string? value) => ClientKind = value;
    public void SetSourceProtocol(string value) => SourceProtocol = value;
    public void SetSourceModelPattern(string value) => SourceModelPattern = value;
    public void SetTargetProtocol(string? value) => TargetProtocol = value;
    public void SetTargetModel(string value) => TargetModel = value;
}

/// <summary>Which mapping a request of this key/client for this model would take.</summary>
public class ModelMappingPreviewRequest
{
    public string? TokenId { get; set; }
    public string? ClientKind { get; set; }
    public string SourceProtocol { get; set; } = "openai";
    public string SourceModel { get; set; } = "";
}

public class AiModelMappingPreviewResponse
{
    public AiModelMapping? Mapping { get; set; }
    public string? ResolvedTargetModel { get; set; }
}

/// <summary>One wanted mapping of a reconcile or batch: source pattern → target model (and channel).</summary>
public class ModelMappingSelection
{
    public string? Id { get; set; }
    public string SourceModelPattern { get; set; } = "";
    public string TargetModel { get; set; } = "";
    public string? ChannelId { get; set; }
    public bool Enabled { get; set; } = true;
}

public class ModelMappingBatchRequest
{
    public List<ModelMappingBatchItem> Items { get; set; } = new();
}

public class ModelMappingBatchItem
{
    public string Id { get; set; } = "";
    public UpdateModelMappingRequest Patch { get; set; } = new();
}

public class ModelMappingBatchResponse
{
    public bool ConfigChanged { get; set; }
    public List<ModelMappingBatchResult> Results { get; set; } = new();
}

public class ModelMappingBatchResult
{
    public string Id { get; set; } = "";
    public string Status { get; set; } = "";
    public string? Error { get; set; }
}

/// <summary>A routing rule (sorted by RuleOrder): when a request on ChannelId meets the condition, the action applies.</summary>
public class AiRoutingRule : RoutingRuleRequest
{
    public string Id { get; set; } = "";
    public int RuleOrder { get; set; }
}

public class RoutingRuleRequest
{
    public string? ChannelId { get; set; }
    public string? Name { get; set; }
    public bool Enabled { get; set; } = true;
    public int Priority { get; set; }
    public string ConditionType { get; set; } = "";
    public double? CostThresholdUsd { get; set; }
    public string ActionType { get; set; } = "";
    public string? TargetChannelId { get; set; }
    public string? TargetModel { get; set; }
}

/// <summary>Body of <c>PATCH /admin/budgets/{id}</c>: only the fields that are set change.</summary>
public class UpdateBudgetRequest
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public double? BudgetLimitUsd { get; set; }
    public string? Period { get; set; }
    public double? AlertThreshold1 { get; set; }
    public double? AlertThreshold2 { get; set; }
    public double? AlertThreshold3 { get; set; }
}

/// <summary>The filters of <see cref="VelraNo.Services.AiGatewayAdminClient.GetUsageAsync(AiUsageQuery)"/>.</summary>
public class AiUsageQuery
{
    public string GroupBy { get; set; } = "model";
    public string? Start { get; set; }
    public string? End { get; set; }
    public string? TokenId { get; set; }
    public string? ClientKind { get; set; }
    public string? ChannelId { get; set; }

    /// <summary>One local day's usage grouped by model or channel, with the page's key/channel filters
    /// ("token:&lt;id&gt;" / "channel:&lt;id&gt;").</summary>
    public static AiUsageQuery DayDrilldown(string? day, string groupBy, string? consumer, string? channel)
    {
        var start = DateTime.TryParse(day, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var d) ? d.Date : DateTime.Today;
        return new AiUsageQuery
        {
            GroupBy = groupBy,
            Start = start.ToUniversalTime().ToString("O"),
            End = start.AddDays(1).ToUniversalTime().ToString("O"),
            TokenId = consumer?.StartsWith("token:") == true ? consumer[6..] : null,
            ChannelId = channel?.StartsWith("channel:") == true ? channel[8..] : null,
        };
    }
}
