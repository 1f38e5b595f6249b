/*
 * Reads admin state from the parent gateway: the fence, model mappings, OAuth providers, AI
 * request logs and stats, route plans and routing rules. The fence read builds its own
 * authenticated request, parses the JSON field by field and turns failures into typed exceptions.
 * Every other method delegates to the shared generic SendAsync and substitutes an empty list or a
 * default object when it returns null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text.Json;
using VelraNo.Models;

namespace VelraNo.Services
{
    public static partial class AiGatewayAdminClient
    {
        /// <summary>
        /// The parent gateway's active admin fence. A <c>null</c>
        /// <see cref="AiGatewayFenceStateView.Mode"/> means no fence is active. Unlike the
        /// other read methods this one raises an <see cref="AiGatewayAdminException"/> on
        /// failure rather than returning a fallback, so callers can tell "no fence" apart
        /// from "fence state unknown".
        /// </summary>
        public static async Task<AiGatewayFenceStateView> GetFenceStateAsync()
        {
            string token = ReadToken();
            // Without a token no request is sent, so a missing token shows up as its own error
            // rather than as an HTTP failure.
            if (string.IsNullOrEmpty(token)) throw AiGatewayAdminException.NoToken();

            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get,
                "/fence");
            request.Headers.Authorization =
                new AuthenticationHeaderValue(AdminAuthScheme, token);
            try
            {
                using HttpResponseMessage response = await s_client.SendAsync(request);
                // The body is read before the status checks so that error exceptions can carry the
                // gateway's response text.
                string text = await response.Content.ReadAsStringAsync();
                // A 404 is taken to mean the gateway has no fence endpoint, and the cached version
                // is passed along; it is null when no app info is cached.
                if ((int)response.StatusCode == 404) throw AiGatewayAdminException.GatewayTooOld(CachedAppInfo?.Version, text);
                if ((int)response.StatusCode >= 400) throw AiGatewayAdminException.Http((int)response.StatusCode, text);

                using JsonDocument document = JsonDocument.Parse(text);
                JsonElement root = document.RootElement;
                string mode = null;
                string reason = null;
                bool draining = false;
                // A root that is not an object, such as an array or a JSON null, yields the
                // defaults: no fence and not draining.
                if (root.ValueKind == JsonValueKind.Object)
                {
                    // Fields of the wrong type are ignored rather than rejected, so "mode": 3
                    // leaves mode null and reads as no fence.
                    if (root.TryGetProperty("mode", out JsonElement modeEl)
                        && modeEl.ValueKind == JsonValueKind.String)
                        mode = modeEl.GetString();
                    if (root.TryGetProperty("reason", out JsonElement reasonEl)
                        && reasonEl.ValueKind == JsonValueKind.String)
                        reason = reasonEl.GetString();
                    // Only the literals true and false are accepted, so a string "true" leaves
                    // draining false.
                    if (root.TryGetProperty("draining", out JsonElement drainingEl)
                        && (drainingEl.ValueKind is JsonValueKind.True or JsonValueKind.False))
                        draining = drainingEl.GetBoolean();
                }
                return new AiGatewayFenceStateView(mode, reason, draining);
            }
            catch (AiGatewayAdminException)
            {
                // Typed transport/auth/older-gateway errors propagate unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Anything else is wrapped as a network error, including a JsonException from a
                // malformed body.
                throw AiGatewayAdminException.Network(ex);
            }
        }

        public static async Task<List<AiModelMapping>> ListModelMappingsAsync() =>
            await SendAsync<List<AiModelMapping>>(HttpMethod.Get, "/ai_model_mappings") ?? new List<AiModelMapping>();

        /// <summary>
        /// Escaping keeps the alias as a single path segment, so "a b/c" is sent as "a%20b%2Fc".
        /// There is no fallback, so this can return whatever SendAsync yields, including null.
        /// </summary>
        public static async Task<AiModelMapping>
            GetModelMappingAsync(string alias)
            =>
            await SendAsync<AiModelMapping>(HttpMethod.Get,
                "/ai_model_mappings/" + Uri.EscapeDataString(alias));

        public static async Task<List<AiModelMapping>>
            ListModelMappingsForProviderAsync(string providerBaseUrl,
            string providerApiKey = null, string providerApiKeyEnv = null)
        {
            // Each non-null argument adds one pair, in a fixed order. An empty string still adds a
            // bare "name=" pair.
            var parameters = new List<string>();
            if (providerBaseUrl != null)
                parameters.Add("provider_base_url=" +
                    Uri.EscapeDataString(providerBaseUrl));
            // The API key is sent in the query string, escaped like the other values.
            if (providerApiKey != null)
                parameters.Add("provider_api_key=" +
                    Uri.EscapeDataString(providerApiKey));
            if (providerApiKeyEnv != null)
                parameters.Add(
                    "provider_api_key_env="
                    + Uri.EscapeDataString(providerApiKeyEnv));

            string query = parameters.Count > 0
                ? "?" + string.Join("&", parameters)
                : "";

            return await SendAsync<List<AiModelMapping>>(HttpMethod.Get,
                "/ai_model_mappings" + query) ?? new
                List<AiModelMapping>();
        }

        public static async Task<List<OAuthProvider>>
            ListOAuthProvidersAsync() =>
            await SendAsync<List<OAuthProvider>>(HttpMethod.Get, "/oauth/providers")
            ?? new List<OAuthProvider>();

        /// <summary>
        /// The builder's output is used as the whole path here, whereas the stats call appends the
        /// builder's output to its own path and passes false.
        /// </summary>
        public static async Task<AiRequestListResponse> ListAiRequestsAsync(
            AiRequestQuery query)
            => await SendAsync<AiRequestListResponse>(
                HttpMethod.Get, BuildAiRequestQueryString(query))
               ?? new AiRequestListResponse();

        public static async Task<AiRequestDetailResponse>
            GetAiRequestAsync(string requestId)
            =>
            await SendAsync<AiRequestDetailResponse>(HttpMethod.Get,
                "/ai_requests/" + Uri.EscapeDataString(requestId))
            ?? new AiRequestDetailResponse();

        public static async Task<AiRequestRetentionSettings>
            GetAiRequestRetentionAsync()
            =>
            await SendAsync<AiRequestRetentionSettings>(HttpMethod.Get,
                "/ai_requests/retention")
            ?? new AiRequestRetentionSettings();

        /// <summary>
        /// Stats reuse the same query object as the request list, so one set of filters drives both
        /// views.
        /// </summary>
        public static async Task<AiRequestStats> GetAiRequestStatsAsync(
            AiRequestQuery query)
            => await SendAsync<AiRequestStats>(
                HttpMethod.Get,
                "/ai_requests/stats" + BuildAiRequestQueryString(query, false))
               ?? new AiRequestStats();

        public static async Task<List<AiGatewayRoutePlan>>
            ListAiGatewayRoutePlansAsync() =>
            await SendAsync<List<AiGatewayRoutePlan>>(HttpMethod.Get,
                "/ai_gateway/route_plans")
            ?? new List<AiGatewayRoutePlan>();

        public static async Task<List<AiRoutingRule>>
            ListRoutingRulesAsync() =>
            await SendAsync<List<AiRoutingRule>>(HttpMethod.Get,
                "/ai_routing/rules")
            ?? new List<AiRoutingRule>();

        public static async Task<AiRoutingSettings>
            GetRoutingSettingsAsync() =>
            await SendAsync<AiRoutingSettings>(HttpMethod.Get,
                "/ai_routing/settings")
            ?? new AiRoutingSettings();
    }
}
