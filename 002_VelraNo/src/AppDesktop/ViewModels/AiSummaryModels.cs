using System.Text.Json.Serialization;

namespace VelraNo.Models;

/// <summary>
/// AI 总览查询条件
/// </summary>
public sealed record AiSummaryQuery
{
    public string? Start { get; init; }
    public string? End { get; init; }
    public string? TokenId { get; init; }
    public string? ClientKind { get; init; }
    public string? ChannelId { get; init; }
}

/// <summary>
/// 统一的统计行（兼容多条汇总接口）。
/// </summary>
public class UsageStat
{
    /// <summary>
    /// 分组 Key（按 model / token / provider 分组时有效；全局汇总时可能为空）
    /// </summary>
    [JsonPropertyName("group")]
    public string Group { get; set; } = string.Empty;

    /// <summary>
    /// 请求总次数
    /// </summary>
    [JsonPropertyName("request_count")]
    public long RequestCount { get; set; }

    /// <summary>
    /// Token 总量（输入 + 输出）
    /// </summary>
    [JsonPropertyName("total_tokens")]
    public long TotalTokens { get; set; }

    /// <summary>
    /// 累计成本（USD）
    /// </summary>
    [JsonPropertyName("total_cost")]
    public double TotalCost { get; set; }

    /// <summary>
    /// 输入 Token（仅 /api/stats 汇总有效；模型维度可能为 0）
    /// </summary>
    [JsonPropertyName("input_tokens")]
    public long? InputTokens { get; set; }

    /// <summary>
    /// 输出 Token（仅 /api/stats 汇总有效）
    /// </summary>
    [JsonPropertyName("output_tokens")]
    public long? OutputTokens { get; set; }

    /// <summary>
    /// 平均请求耗时（ms，/api/stats 汇总使用 <c>avg_latency_ms</c>）
    /// </summary>
    [JsonPropertyName("avg_latency_ms")]
    public double? AvgLatencyMs { get; set; }

    /// <summary>
    /// 图片生成数量（仅 /api/stats 汇总）
    /// </summary>
    [JsonPropertyName("image_count")]
    public long? ImageCount { get; set; }

    /// <summary>
    /// 语音输入单元数（仅 /api/stats 汇总）
    /// </summary>
    [JsonPropertyName("audio_input_units")]
    public long? AudioInputUnits { get; set; }

    /// <summary>
    /// 语音输出单元数（仅 /api/stats 汇总）
    /// </summary>
    [JsonPropertyName("audio_output_units")]
    public long? AudioOutputUnits { get; set; }

    // the names the statistics page sums the rows under
    [JsonIgnore] public long Requests => RequestCount;
    [JsonIgnore] public long Tokens => TotalTokens;
    [JsonIgnore] public double CostUsd => TotalCost;
    /// <summary>
    /// Counts a row's requests only when it has an average latency, so a request-weighted latency
    /// sum divided by the summed LatencyRequests gives the overall mean without rows that lack
    /// latency dragging it down. Example: 10 requests at 200 ms plus 5 requests with no latency
    /// give 2000 / 10 = 200 ms, not 2000 / 15.
    /// </summary>
    [JsonIgnore] public long LatencyRequests => AvgLatencyMs.HasValue ? RequestCount : 0;

    /// <summary>
    /// 参与成本计算的请求数（仅 /api/stats 汇总）
    /// </summary>
    [JsonPropertyName("estimated_cost_requests")]
    public long? EstimatedCostRequests { get; set; }
}

/// <summary>
/// AI 路由日志事件
/// </summary>
public class AiRouteEvent
{
    /// <summary>
    /// Falls back to an empty string when the payload omits the field.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("request_id")]
    public string? RequestId { get; set; }

    [JsonPropertyName("token_id")]
    public string? TokenId { get; set; }

    [JsonPropertyName("token_name")]
    public string? TokenName { get; set; }

    [JsonPropertyName("channel_id")]
    public string? ChannelId { get; set; }

    [JsonPropertyName("channel_name")]
    public string? ChannelName { get; set; }

    [JsonPropertyName("model")]
    public string? Model { get; set; }

    /// <summary>
    /// 路由事件类型
    /// </summary>
    [JsonPropertyName("event_type")]
    public string? EventType { get; set; }

    /// <summary>
    /// 简要详情/备注
    /// </summary>
    [JsonPropertyName("detail")]
    public string? Detail { get; set; }

    /// <summary>
    /// Stays null when the payload omits or nulls the field, which keeps it apart from a real
    /// latency of 0.
    /// </summary>
    [JsonPropertyName("latency_ms")]
    public long? LatencyMs { get; set; }

    /// <summary>
    /// Kept as the raw payload string and never parsed as a date here, so its format is whatever
    /// the server sends.
    /// </summary>
    [JsonPropertyName("created_at")]
    public string? CreatedAt { get; set; }
}

/// <summary>
/// 负载均衡策略公开配置
/// </summary>
public class AiRoutingSettings
{
    /// <summary>
    /// 负载均衡策略
    /// </summary>
    [JsonPropertyName("load_balance_strategy")]
    public string LoadBalanceStrategy { get; set; } = "round_robin";

    /// <summary>
    /// 当前是否生效优先级
    /// </summary>
    [JsonPropertyName("priority_effective")]
    public bool PriorityEffective { get; set; }

    /// <summary>
    /// 当前是否生效权重
    /// </summary>
    [JsonPropertyName("weight_effective")]
    public bool WeightEffective { get; set; }

    /// <summary>
    /// 权重作用范围
    /// </summary>
    [JsonPropertyName("weight_scope")]
    public string? WeightScope { get; set; }

    /// <summary>
    /// 操作提示 code
    /// </summary>
    [JsonPropertyName("description_code")]
    public string DescriptionCode { get; set; } = string.Empty;
}

/// <summary>
/// 更新路由策略请求体（仅允许更新负载均衡策略）
/// </summary>
public class UpdateRoutingSettingsRequest
{
    /// <summary>
    /// A request built without setting the strategy still sends "round_robin" rather than an empty
    /// value.
    /// </summary>
    [JsonPropertyName("load_balance_strategy")]
    public string LoadBalanceStrategy { get; set; } = "round_robin";
}
