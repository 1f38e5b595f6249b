using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia.Threading;
using VelraNo.Models;

namespace VelraNo.Services;

/// <summary>
/// 管理端 HTTP 客户端。Gateway 暴露 loopback HTTP 端点 <c>/ai/admin/*</c>。
///
/// <para>
/// 走 loopback HTTP，因为 <c>VelraNo.AiGatewayd.Commands.Admin</c> 在启动
/// Gateway 后就一直阻塞在 <c>wait_for_exit</c> / <c>wait_for_shutdown_signal</c>，
/// CLI 子命令无法被复用。
/// </para>
/// </summary>
public static partial class AiGatewayAdminClient
{
    /// <summary>
    /// <c>PUT /ai/admin/model-mappings/{id}</c> 的壳层封装。先以单字段形
    /// 派发（Topic 1.9 §3 line 438 把单字段留作过渡）。
    /// </summary>
    public static Task<AiModelMapping> UpdateModelMappingAsync(
        string id,
        UpdateModelMappingRequest request,
        AiGatewayWriteGate.Lease lease)
        => PutJsonAsync<AiModelMapping>($"{AiGatewayAppPaths.AdminModelMappingsPath}/{Uri.EscapeDataString(id)}", request, lease);

    /// <summary>
    /// <c>DELETE /ai/admin/model-mappings/{id}</c>。
    /// </summary>
    public static Task DeleteModelMappingAsync(string id)
        => DeleteAsync($"{AiGatewayAppPaths.AdminModelMappingsPath}/{Uri.EscapeDataString(id)}");

    /// <summary>
    /// 3.8: <c>POST /ai/admin/model-mappings/batch</c> — atomic per-id apply.
    /// Top-level request failure aborts the whole call; per-item failure returns
    /// 200 with a per-id "Failed" record so a partial success batch is still
    /// surfaced as a successful response. UI is expected to call
    /// <see cref="ReconcileModelMappingsAsync"/> afterwards when
    /// <see cref="ModelMappingBatchResponse.ConfigChanged"/> is true.
    /// </summary>
    public static Task<ModelMappingBatchResponse> ApplyModelMappingBatchAsync(
        ModelMappingBatchRequest request,
        AiGatewayWriteGate.Lease lease)
        => PostJsonAsync<ModelMappingBatchResponse>(AiGatewayAppPaths.AdminModelMappingsBatchPath, request, lease);

    /// <summary>
    /// 3.8: <c>POST /ai/admin/model-mappings/reconcile</c>. Called by the UI in
    /// response to a <see cref="ModelMappingBatchResponse.ConfigChanged"/> signal
    /// to pull the platform sidecar in sync with Gateway routing. Cap single
    /// reconcile at 50 ids; chunk larger flows on the caller side.
    /// </summary>
    public static Task<ModelMappingReconcileResponse> ReconcileModelMappingsAsync(
        ModelMappingReconcileRequest request,
        AiGatewayWriteGate.Lease? lease = null)
        => PostJsonAsync<ModelMappingReconcileResponse>(AiGatewayAppPaths.AdminModelMappingsReconcilePath, request, lease);


    // ---- 4.5: Routing rules ----

    /// <summary>
    /// 4.5: <c>GET /ai/admin/routing-rules</c>. Returns all routing rules sorted by RuleOrder.
    /// </summary>
    public static Task<List<AiRoutingRule>> GetRoutingRulesAsync()
        => GetListAsync<AiRoutingRule>(AiGatewayAppPaths.AdminRoutingRulesPath);

    /// <summary>
    /// 4.5: <c>POST /ai/admin/routing-rules</c>. Creates a new routing rule.
    /// </summary>
    public static Task<AiRoutingRule> CreateRoutingRuleAsync(
        RoutingRuleRequest request,
        AiGatewayWriteGate.Lease lease)
        => PostJsonAsync<AiRoutingRule>(AiGatewayAppPaths.AdminRoutingRulesPath, request, lease);

    /// <summary>
    /// 4.5: <c>PUT /ai/admin/routing-rules/{id}</c>. Updates an existing routing rule.
    /// </summary>
    public static Task<AiRoutingRule> UpdateRoutingRuleAsync(
        string id,
        RoutingRuleRequest request,
        AiGatewayWriteGate.Lease lease)
        => PutJsonAsync<AiRoutingRule>($"{AiGatewayAppPaths.AdminRoutingRulesPath}/{Uri.EscapeDataString(id)}", request, lease);

    /// <summary>
    /// 4.5: <c>DELETE /ai/admin/routing-rules/{id}</c>. Deletes a routing rule.
    /// </summary>
    public static Task DeleteRoutingRuleAsync(string id)
        => DeleteAsync($"{AiGatewayAppPaths.AdminRoutingRulesPath}/{Uri.EscapeDataString(id)}");

    // ---- 4.7: Routing strategies (unified traffic-rule view) ----

    /// <summary>
    /// <c>GET /ai/admin/routing-strategies</c>. Returns the unified read-only view
    /// combining user Routing Rules + the three platform aliases (NULL-OpenAI /
    /// CLAUDE-STREAMING-OPENAI / GEMINI-STREAMING-OPENAI). Platform entries' backing
    /// model mappings cannot be deleted through this admin surface.
    /// </summary>
    public static Task<AiRoutingStrategiesResponse> GetRoutingStrategiesAsync()
        => GetRequiredAsync<AiRoutingStrategiesResponse>(AiGatewayAppPaths.AdminRoutingStrategiesPath);

    /// <summary>
    /// <c>GET /ai/admin/routing-strategies/{kind}/{id}/events</c>. Recent
    /// last-match events for one strategy (Rule or Alias). Hits that did not
    /// match this strategy are excluded server-side because each row stores
    /// exactly one strategy id.
    /// </summary>
    public static Task<List<AiStrategyMatchEvent>> GetRoutingStrategyEventsAsync(
        string kind, string id, int limit = 20)
        => GetRequiredAsync<List<AiStrategyMatchEvent>>(
            $"{AiGatewayAppPaths.AdminRoutingStrategiesPath}/{Uri.EscapeDataString(kind ?? string.Empty)}/{Uri.EscapeDataString(id ?? string.Empty)}/events?limit={limit}");

    // ---- Usage statistics ----

    /// <summary>
    /// 获取聚合用量统计。<paramref name="groupBy"/> 可选 model/channel/platform。
    /// 支持按 token / client kind / channel 过滤。
    /// </summary>
    public static Task<List<UsageStat>> GetUsageAsync(
        string groupBy = "model",
        string? start = null,
        string? end = null,
        string? tokenId = null,
        string? clientKind = null,
        string? channelId = null)
    {
        var qs = BuildUsageQuery(groupBy, start, end, tokenId, clientKind, channelId);
        return GetRequiredAsync<List<UsageStat>>(
            $"{AiGatewayAppPaths.AdminUsagePath}?{qs}");
    }

    /// <summary>强类型查询：把 <see cref="AiUsageQuery"/> 展开成 GetUsageAsync 的参数。</summary>
    public static Task<List<UsageStat>> GetUsageAsync(AiUsageQuery query)
        => GetUsageAsync(query.GroupBy, query.Start, query.End, query.TokenId, query.ClientKind, query.ChannelId);

    /// <summary>
    /// 构造 /ai/admin/usage 查询串。仅当参数非空时才附加过滤；空白/null 视为「全部」，
    /// 不发 filter（Gateway 端 parse_filter 会把空白当「全部」处理）。
    /// </summary>
    internal static string BuildUsageQuery(
        string groupBy,
        string? start,
        string? end,
        string? tokenId,
        string? clientKind,
        string? channelId)
    {
        var qs = $"group_by={Uri.EscapeDataString(groupBy)}";
        AppendIfNotBlank(ref qs, "start", start);
        AppendIfNotBlank(ref qs, "end", end);
        AppendIfNotBlank(ref qs, "token_id", tokenId);
        AppendIfNotBlank(ref qs, "client_kind", clientKind);
        AppendIfNotBlank(ref qs, "channel_id", channelId);
        return qs;
    }

    // ---- Usage export ----

    /// <summary>
    /// 导出 usage 统计为 CSV 文本。通过 HTTP GET 请求 /ai/admin/usage/export。
    /// </summary>
    public static Task<string> GetUsageExportAsync(
        string? start = null,
        string? end = null,
        string groupBy = "model")
    {
        var qs = $"group_by={Uri.EscapeDataString(groupBy)}";
        AppendIfNotBlank(ref qs, "start", start);
        AppendIfNotBlank(ref qs, "end", end);
        return GetTextAsync($"{AiGatewayAppPaths.AdminUsageExportPath}?{qs}");
    }

    // ---- Per-channel timeseries ----

    public static Task<AiChannelTimeseries> GetChannelTimeseriesAsync(
        string channelId, string range, int tzOffsetMinutes)
        => GetChannelTimeseriesAsync(channelId, range, tzOffsetMinutes, null, null);

    /// <summary>The channel's timeseries of one key and/or model (a Statistics row).</summary>
    public static Task<AiChannelTimeseries> GetChannelTimeseriesAsync(
        string channelId, string range, int tzOffsetMinutes, string? tokenId, string? model)
    {
        var query = $"channel_id={Uri.EscapeDataString(channelId)}" +
            $"&range={Uri.EscapeDataString(range)}" +
            $"&tz_offset_minutes={tzOffsetMinutes}";
        AppendIfNotBlank(ref query, "token_id", tokenId);
        AppendIfNotBlank(ref query, "model", model);
        return GetRequiredAsync<AiChannelTimeseries>($"{AiGatewayAppPaths.AdminChannelsPath}/timeseries?{query}");
    }

    /// <summary>
    /// 全部渠道合计时序（/ai/admin/usage/timeseries）。按模型/渠道/币种分组返回
    /// 桶序列；美元列已完成 USD 化（cost_usd），前端无需再 fallback。
    /// </summary>
    public static Task<AiChannelTimeseries> GetUsageTimeseriesAsync(
        string range, int tzOffsetMinutes, string groupBy = "model",
        string? channelId = null)
    {
        // groupBy/channelId 逃生——模型名可含任意字符，拼进查询串前必须转义，
        // 与同文件其它查询构造保持一致。
        var query = $"{AiGatewayAppPaths.AdminUsageTimeseriesPath}?" +
            $"range={Uri.EscapeDataString(range)}" +
            $"&tz_offset_minutes={tzOffsetMinutes}" +
            $"&group_by={Uri.EscapeDataString(groupBy)}";
        if (!string.IsNullOrWhiteSpace(channelId))
        {
            query += $"&channel_id={Uri.EscapeDataString(channelId.Trim())}";
        }
        return GetRequiredAsync<AiChannelTimeseries>(query);
    }

    internal static string BuildUsageTimeseriesQuery(
        string range, int tzOffsetMinutes, string groupBy, string channelId)
    {
        var query = $"?range={Uri.EscapeDataString(range)}" +
            $"&tz_offset_minutes={tzOffsetMinutes}" +
            $"&group_by={Uri.EscapeDataString(groupBy)}";
        if (!string.IsNullOrWhiteSpace(channelId))
        {
            query += $"&channel_id={Uri.EscapeDataString(channelId.Trim())}";
        }
        return query;
    }

    /// <summary>本机 UTC 偏移（分钟），传给 timeseries 端点做桶边界。</summary>
    public static int LocalUtcOffsetMinutes()
        => (int)TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.Now).TotalMinutes;

    // ---- Usage summary (compact one-row total) ----

    /// <summary>
    /// 获取顶部 4 个指标的单条聚合统计。当网关未启动时 GetRequiredAsync 会
    /// 抛 HttpRequestException，由调用方按"加载失败"处理（顶部 banner 已置
    /// 为灰）。
    /// </summary>
    public static Task<SummaryStats> GetSummaryAsync(
        string? start = null,
        string? end = null,
        string? tokenId = null,
        string? clientKind = null,
        string? channelId = null)
    {
        var qs = BuildSummaryQuery(start, end, tokenId, clientKind, channelId);
        return GetRequiredAsync<SummaryStats>(
            $"{AiGatewayAppPaths.AdminUsageSummaryPath}?{qs}");
    }

    /// <summary>强类型查询：把 <see cref="AiSummaryQuery"/> 展开成 GetSummaryAsync 的参数。</summary>
    public static Task<SummaryStats> GetSummaryAsync(AiSummaryQuery query)
        => GetSummaryAsync(query.Start, query.End, query.TokenId, query.ClientKind, query.ChannelId);

    internal static string BuildSummaryQuery(
        string? start,
        string? end,
        string? tokenId,
        string? clientKind,
        string? channelId)
    {
        var qs = string.Empty;
        AppendIfNotBlank(ref qs, "start", start);
        AppendIfNotBlank(ref qs, "end", end);
        AppendIfNotBlank(ref qs, "token_id", tokenId);
        AppendIfNotBlank(ref qs, "client_kind", clientKind);
        AppendIfNotBlank(ref qs, "channel_id", channelId);
        return qs;
    }

    // ---- Events (fallback / terminal error feed) ----

    /// <summary>
    /// 拉取最近 route events（fallback / terminal_error 流水）。Gateway 端默认按
    /// occurred_at DESC 排序。<paramref name="requestId"/> 与 <paramref name="channelId"/>
    /// 都为可选过滤条件，与 limit 用 AND 语义组合。
    /// </summary>
    public static Task<List<AiRouteEvent>> GetEventsAsync(
        string? requestId = null,
        string? channelId = null,
        int limit = 100)
    {
        var qs = $"limit={limit}";
        AppendIfNotBlank(ref qs, "request_id", requestId);
        AppendIfNotBlank(ref qs, "channel_id", channelId);
        return GetRequiredAsync<List<AiRouteEvent>>(
            $"{AiGatewayAppPaths.AdminEventsPath}?{qs}");
    }

    internal static string BuildRequestsQuery(AiRequestQuery query)
        => AiGatewayAppPaths.AdminRequestsPath + BuildRequestQueryString(query, includePagination: true);

    /// <summary>
    /// Gateway 是请求列表筛选事实源。
    /// </summary>
    public static Task<AiRequestListResponse> GetRequestsAsync(AiRequestQuery query)
        => GetRequiredAsync<AiRequestListResponse>(BuildRequestsQuery(query));

    public static Task<AiRequestDetailResponse?> GetRequestDetailAsync(string requestId)
        => GetOptionalAsync<AiRequestDetailResponse>(
            $"{AiGatewayAppPaths.AdminRequestsPath}/{Uri.EscapeDataString(requestId)}");

    public static Task<AiRequestStats> GetRequestStatsAsync(AiRequestQuery query)
        => GetRequiredAsync<AiRequestStats>(
            AiGatewayAppPaths.AdminRequestsPath + AiGatewayAppPaths.StatsSuffix +
            BuildRequestQueryString(query, includePagination: false));

    public static Task<AiRequestRetentionSettings> GetRequestRetentionAsync()
        => GetRequiredAsync<AiRequestRetentionSettings>(
            $"{AiGatewayAppPaths.AdminRequestsPath}/retention");

    public static Task<AiRequestRetentionSettings> UpdateRequestRetentionAsync(
        int retentionDays, AiGatewayWriteGate.Lease lease)
        => PutJsonAsync<AiRequestRetentionSettings>(
            $"{AiGatewayAppPaths.AdminRequestsPath}/retention",
            new { retention_days = retentionDays }, lease);

    public static Task<AiRequestCleanupResult> CleanupRequestsAsync()
        => PostJsonAsync<AiRequestCleanupResult>(
            $"{AiGatewayAppPaths.AdminRequestsPath}/cleanup",
            new { }, null);

    private static string BuildRequestQueryString(AiRequestQuery query, bool includePagination)
    {
        ArgumentNullException.ThrowIfNull(query);
        var values = new List<string>();
        if (includePagination)
        {
            AppendIfNotBlank(values, "cursor", query.Cursor);
            values.Add($"limit={Math.Clamp(query.Limit, 1, 200)}");
        }
        AppendIfNotBlank(values, "start", query.Start);
        AppendIfNotBlank(values, "end", query.End);
        AppendIfNotBlank(values, "token_id", query.TokenId);
        AppendIfNotBlank(values, "client_kind", query.ClientKind);
        AppendIfNotBlank(values, "channel_id", query.ChannelId);
        AppendIfNotBlank(values, "model", query.Model);
        AppendIfNotBlank(values, "request_type", query.RequestType);
        AppendIfNotBlank(values, "status", query.Status);
        AppendIfNotBlank(values, "error_category", query.ErrorCategory);
        if (query.Fallback.HasValue)
        {
            values.Add("fallback=" + query.Fallback.Value.ToString().ToLowerInvariant());
        }

        return values.Count == 0 ? string.Empty : "?" + string.Join('&', values);
    }

    // ---- Budgets ----

    public static Task<List<AiBudget>> GetBudgetsAsync()
        => GetListAsync<AiBudget>(AiGatewayAppPaths.AdminBudgetsPath);

    /// <summary>
    /// All admin allowances (the Routing-page derived policies).
    /// </summary>
    public static Task<List<AiAllowance>> GetAllowancesAsync()
        => GetListAsync<AiAllowance>(AiGatewayAppPaths.AdminAllowancesPath);

    public static Task<AiBudget> CreateBudgetAsync(
        CreateBudgetRequest req, AiGatewayWriteGate.Lease lease)
        => PostJsonAsync<AiBudget>(AiGatewayAppPaths.AdminBudgetsPath, req, lease);

    public static Task<AiBudget> UpdateBudgetAsync(
        string id, UpdateBudgetRequest req, AiGatewayWriteGate.Lease lease)
        => PatchJsonAsync<AiBudget>(
            $"{AiGatewayAppPaths.AdminBudgetsPath}/{Uri.EscapeDataString(id)}", req, lease);

    public static Task DeleteBudgetAsync(string id)
        => DeleteAsync($"{AiGatewayAppPaths.AdminBudgetsPath}/{Uri.EscapeDataString(id)}");

    public static Task<AiBudget> ResetBudgetAsync(string id)
        => PostJsonAsync<AiBudget>(
            $"{AiGatewayAppPaths.AdminBudgetsPath}/{Uri.EscapeDataString(id)}/reset",
            new { }, null);

    // ---- License (Gateway offline-license plumbing for native private local support) ----
    // Gateway is a headless license *receiver*. The full signed blob is pushed by the VelraNo
    // desktop process after it has verified the blob. Gateway exposes the already-verified blob
    // so the native local backend can locate a cached model.

    /// <summary>
    /// Loads the orchestrator's push-mode license state for the control-plane API.
    /// </summary>
    public static Task<AiGatewayLicense> GetLicenseAsync()
        => GetRequiredAsync<AiGatewayLicense>(AiGatewayAppPaths.AdminLicenseLegacyPath);

    /// <summary>
    /// Replaces Gateway's pushed license state (write-through semantics — the desktop app is the
    /// only caller). <paramref name="fenceId"/> tags the accepted push with the session token the
    /// desktop holds. Pass null when the session endpoint was unavailable.
    /// </summary>
    public static Task<AiGatewayLicense> SetLicenseAsync(
        AiGatewayLicensePush blob, string? fenceId = null,
        AiGatewayWriteGate.Lease? lease = null)
        => SendSignedLicenseAsync(BuildLicensePushBody(blob, fenceId), lease);

    public static Task<AiGatewayLicense> SetLicenseV4Async(
        AiGatewayLicenseV4Push blob, string? fenceId = null,
        AiGatewayWriteGate.Lease? lease = null)
        => SendSignedLicenseAsync(BuildLicensePushBody(blob, fenceId), lease);

    private static async Task<AiGatewayLicense> SendSignedLicenseAsync(
        string? body, AiGatewayWriteGate.Lease? lease)
    {
        using var response = await PostBodySignedAsync(
            AiGatewayAppPaths.AdminLicensePath, body ?? "{}", lease).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var payload = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        var result = JsonSerializer.Deserialize<AiGatewayLicense>(payload,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        return result ?? new AiGatewayLicense { Status = "pushed" };
    }

    /// <summary>
    /// Pure serializer for the license POST body. Kept internal so the unit tests can pin down the
    /// contract — when <paramref name="fenceId"/> is supplied, the resulting JSON contains a
    /// top-level <c>fence_id</c> field.
    /// </summary>
    internal static string BuildLicensePushBody(AiGatewayLicensePush blob, string? fenceId)
    {
        var node = JsonSerializer.SerializeToNode(blob)?.AsObject() ?? new JsonObject();
        if (!string.IsNullOrEmpty(fenceId))
        {
            node[AiGatewayAppPaths.LicenseFenceIdKey] = fenceId;
        }
        return node.ToJsonString();
    }

    /// <summary>
    /// Pure serializer for the V4 license POST body; same envelope as V3 push.
    /// </summary>
    internal static string BuildLicensePushBody(AiGatewayLicenseV4Push blob, string? fenceId)
    {
        var node = JsonSerializer.SerializeToNode(blob)?.AsObject() ?? new JsonObject();
        if (!string.IsNullOrEmpty(fenceId))
        {
            node[AiGatewayAppPaths.LicenseFenceIdKey] = fenceId;
        }
        return node.ToJsonString();
    }

    /// <summary>
    /// Asks Gateway to mint a new fence_id for the local app session. The returned
    /// envelope is what the caller must hand back to <see cref="SetLicenseAsync"/> as its
    /// <c>fenceId</c> argument on the next license push.
    /// </summary>
    public static Task<AiGatewayFenceRotation> RotateLicenseSessionAsync(
        string fenceId, string previousFenceId)
    {
        var body = $"{{\"{AiGatewayAppPaths.LicenseFenceIdKey}\":{Json(fenceId)},\"{AiGatewayAppPaths.LicensePreviousFenceIdKey}\":{Json(previousFenceId ?? string.Empty)}}}";
        return PostJsonAsync<AiGatewayFenceRotation>(AiGatewayAppPaths.AdminLicenseSessionPath, body);
    }

    /// <summary>
    /// Inspects the fence state the desktop app believes Gateway is in.
    /// </summary>
    public static Task<AiGatewayFenceStateView> GetLicenseSessionAsync()
        => GetRequiredAsync<AiGatewayFenceStateView>(AiGatewayAppPaths.AdminLicenseSessionPath);

    public static Task<AiGatewayDiagnostics> GetDiagnosticsAsync()
        => GetRequiredAsync<AiGatewayDiagnostics>(AiGatewayAppPaths.AdminDiagnosticsPath);

    public static Task<AiGatewayCapabilitiesResponse> GetCapabilitiesAsync()
        => GetRequiredAsync<AiGatewayCapabilitiesResponse>(AiGatewayAppPaths.AdminCapabilitiesPath);

    /// <summary>
    /// Stage 10.10g: 用户拿到三件套后在 admin 校验。
    /// </summary>
    public static Task<AiGatewayOnboardingVerifyResponse> VerifyOnboardingAsync(
        AiGatewayOnboardingVerifyRequest request, AiGatewayWriteGate.Lease lease)
        => PostJsonAsync<AiGatewayOnboardingVerifyResponse>("/admin/onboarding/verify", request, lease);

    // ---- Phase C4: OAuth channels (E3) ----------------------------------
    // loopback admin API
    // (/ai/admin/oauth/providers, /ai/admin/oauth/start, /ai/admin/oauth/callback).

    /// <summary>
    /// GET /ai/admin/oauth/providers。
    /// </summary>
    public static Task<List<OAuthProvider>> GetOAuthProvidersAsync()
        => GetRequiredAsync<List<OAuthProvider>>(AiGatewayAppPaths.AdminOAuthProvidersPath);

    /// <summary>
    /// POST /ai/admin/oauth/start。
    /// redirectUri 由 app 拼好（loopback 1455 + provider 对应 path）。
    /// </summary>
    public static Task<OAuthAuthorizationUrl> OAuthStartAsync(
        string provider, string redirectUri, AiGatewayWriteGate.Lease lease)
    {
        var body = $"{{\"provider\":{Json(provider)},\"redirect_uri\":{Json(redirectUri)}}}";
        return PostBodyAsync<OAuthAuthorizationUrl>(AiGatewayAppPaths.AdminOAuthStartPath, body, lease);
    }

    /// <summary>
    /// POST /ai/admin/oauth/callback — 把 state 与 code 交给 Gateway 完成交换。
    /// </summary>
    public static Task<OAuthChannelResult> OAuthCallbackAsync(string state, string code, AiGatewayWriteGate.Lease lease)
    {
        var body = $"{{\"state\":{Json(state)},\"code\":{Json(code)}}}";
        return PostBodyAsync<OAuthChannelResult>(AiGatewayAppPaths.AdminOAuthCallbackPath, body, lease);
    }

    // ---- Phase C4: Subscription channels（E4 接线侧）--------------------

    /// <summary>GET /ai/admin/subscription/providers。</summary>
    public static Task<List<SubscriptionProviderInfo>> GetSubscriptionProvidersAsync()
        => GetRequiredAsync<List<SubscriptionProviderInfo>>(AiGatewayAppPaths.AdminSubscriptionPath + AiGatewayAppPaths.ProvidersSuffix);
}
