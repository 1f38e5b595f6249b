/*
 * Sends authenticated admin calls to the AI gateway backend and turns their failures into
 * AiGatewayAdminException. Each public method hands a path, an optional body and the caller's
 * write-gate lease to the generic A<T> overload. SendAsync is the body-less route: it settles a
 * request direction, gets a bearer token, runs the write-gate steps and sends. Expand requests
 * need a runtime fact check before sending, and a lease whose credential is still current once the
 * response arrives.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Services
{
    public static partial class AiGatewayAdminClient
    {
        private static async Task SendAsync(HttpMethod method, string path, AiGatewayRequestDirection? direction = null, AiGatewayWriteGate.Lease? lease = null)
        {
            // An explicit direction wins; otherwise DirectionFor derives it from the verb and
            // path.
            var effectiveDirection = direction ?? AiGatewayWriteGate.DirectionFor(method, path);
            var token = a();
            // A null or empty token fails here, before any gate work or network traffic.
            if (string.IsNullOrEmpty(token)) throw AiGatewayAdminException.NoToken();

            // Only Expand requests wait for the runtime fact check; Contract requests skip it.
            if (effectiveDirection == AiGatewayRequestDirection.Expand)
                await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            // This runs before the message is built, so if it throws, nothing is sent.
            A(method, path, effectiveDirection, lease);

            using var message = new HttpRequestMessage(method, BackendConstants.CzD + path);
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            try
            {
                using var response = await A(message);
                // This check runs after the response is received, so the request has already
                // reached the backend. A missing lease, or one whose credential is no longer the
                // current session, still ends in LoginRequired instead of a result.
                if (effectiveDirection == AiGatewayRequestDirection.Expand
                    && (!lease.HasValue || !AuthSession.IsCurrent(lease.Value.Credential)))
                    throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.LoginRequired);
                // A 403 is tested before the general 400-and-above branch so its body goes to
                // Parse403 rather than the generic HTTP error.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    var body = await response.Content.ReadAsStringAsync();
                    throw AiGatewayAdminException.Parse403(body);
                }
                if ((int)response.StatusCode >= 400)
                {
                    var body = await response.Content.ReadAsStringAsync();
                    throw AiGatewayAdminException.ForHttp((int)response.StatusCode, path, body);
                }
            }
            catch (AiGatewayAdminException)
            {
                // The gate, 403 and HTTP exceptions above are thrown inside this try. Rethrowing
                // them unchanged keeps the catch below from rewrapping them as network errors.
                throw;
            }
            catch (Exception ex)
            {
                throw AiGatewayAdminException.Network(ex);
            }
        }

        public static async Task<TokenInfo> UpdateTokenAsync(string tokenId, UpdateTokenRequest request, AiGatewayWriteGate.Lease lease)
        {
            return await A<TokenInfo>(HttpMethod.Patch, BackendConstants.CzB + tokenId, request, null, lease);
        }

        public static async Task<TokenInfo> UpdateTokenRoutingPolicyAsync(string tokenId, AiRoutingPolicy policy, AiGatewayWriteGate.Lease lease)
        {
            return await A<TokenInfo>(HttpMethod.Patch, BackendConstants.CzB + tokenId,
                new RoutingPolicyPatchRequest { RoutingPolicy = policy }, null, lease);
        }

        public static async Task<AiChannel> UpdateChannelAsync(UpdateChannelRequest request, string channelId, AiGatewayWriteGate.Lease lease)
        {
            // Only an explicit disable (Enabled == false) that also passes A(request) counts as
            // Contract. For example, Enabled null or true always gives Expand, which brings in the
            // runtime check and lease rules.
            var direction = request.Enabled == false && A(request)
                ? AiGatewayRequestDirection.Contract
                : AiGatewayRequestDirection.Expand;
            return await A<AiChannel>(HttpMethod.Put, BackendConstants.AiChannels + "/" + channelId, request,
                direction, lease);
        }

        public static async Task<TestChannelResult> TestChannelAsync(TestChannelRequest request, AiGatewayWriteGate.Lease lease)
        {
            return await A<TestChannelResult>(HttpMethod.Post, BackendConstants.AiChannelsTest, request, null, lease);
        }

        public static async Task<TestChannelResult> RetestChannelAsync(string channelId, AiGatewayWriteGate.Lease lease)
        {
            // Builds a per-channel test path, channels base + "/" + id + test suffix, and sends no
            // body.
            return await A<TestChannelResult>(HttpMethod.Post,
                BackendConstants.AiChannels + "/" + channelId + BackendConstants.AiChannelsTest,
                null, null, lease);
        }

        public static async Task<AiModelMapping> UpdateModelMappingAsync(string publicModel, UpdateModelMappingRequest request, AiGatewayWriteGate.Lease lease)
        {
            // The public model name is escaped so a name such as "a/b" stays one path segment
            // ("a%2Fb").
            return await A<AiModelMapping>(HttpMethod.Patch, BackendConstants.AiModels + "/" + Uri.EscapeDataString(publicModel),
                request, null, lease);
        }

        public static async Task<AiBudget> UpdateBudgetAsync(string target, UpdateBudgetRequest request, AiGatewayWriteGate.Lease lease)
        {
            return await A<AiBudget>(HttpMethod.Put, BackendConstants.AiBudget + "/" + target, request, null, lease);
        }

        public static async Task<AiChannel> SetProviderQuotaAsync(
            string channelId, SetQuotaRequest request, AiGatewayWriteGate.Lease lease)
        {
            return await A<AiChannel>(
                HttpMethod.Put,
                BackendConstants.AiChannelsProviderQuota + channelId,
                request,
                null,
                lease);
        }

        public static async Task<SubscriptionAuthorizationResult> StartSubscriptionAsync(string provider, string acknowledgedRiskVersion, AiGatewayWriteGate.Lease lease)
        {
            return await A<SubscriptionAuthorizationResult>(
                HttpMethod.Post,
                "/subscription/authorization",
                new SubscriptionStartRequest { Provider = provider, RiskAckVersion = acknowledgedRiskVersion },
                null,
                lease);
        }

        public static async Task<RoutingSimulationResponse> SimulateRoutingAsync(RoutingSimulationRequest request, AiGatewayWriteGate.Lease lease)
        {
            return await A<RoutingSimulationResponse>(HttpMethod.Post, BackendConstants.CzZ, request, null, lease);
        }
    }
}
