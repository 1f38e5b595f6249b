/*
 * Sends administrative HTTP calls to an AI gateway: a health check, OAuth start and callback,
 * license activation, model-mapping preview and reconcile, channel probes and actions, and
 * subscription reauthorization. Most operations hand an HTTP method, a route path, an optional
 * body, an optional direction and a write lease to the shared RequestAsync helper.
 * ActivateLicenseAsync builds and sends its own request so it can turn specific status codes into
 * specific gateway exceptions. Callers obtain an AiGatewayWriteGate.Lease before calling any
 * operation that takes one.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Services
{
    public static partial class AiGatewayAdminClient
    {
        /// <summary>
        /// Reports reachability as a boolean: only a success status returns true, and any exception
        /// from building or sending the request returns false instead of propagating.
        /// </summary>
        public static async Task<bool> CheckHealthAsync()
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, AiGatewayRoutes.HealthUrl());
                string accessToken = GetAccessToken();
                // The bearer header is added only when a token exists, so the health check still
                // runs without a signed-in session.
                if (!string.IsNullOrEmpty(accessToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }

                using var response = await HttpClient.SendAsync(request);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        public static async Task<OAuthChannelResult> CompleteOAuthAsync(string state, string code, AiGatewayWriteGate.Lease writeLease)
        {
            // The OAuth state and code are posted back to the gateway, which completes the flow
            // and returns the resulting channel.
            var body = new OAuthCallbackRequest
            {
                State = state,
                Code = code
            };
            return await RequestAsync<OAuthChannelResult>(HttpMethod.Post, AiGatewayRoutes.OAuthCallbackPath(), body, null, writeLease);
        }

        public static async Task<OAuthAuthorizationUrl> StartOAuthAsync(string provider, string redirectUri, AiGatewayWriteGate.Lease writeLease)
        {
            var body = new OAuthStartRequest
            {
                Provider = provider,
                RedirectUri = redirectUri
            };
            return await RequestAsync<OAuthAuthorizationUrl>(HttpMethod.Post, AiGatewayRoutes.OAuthStartPath(), body, null, writeLease);
        }

        /// <summary>
        /// The checks run in a fixed order: access token, then lease, then the runtime fact, then
        /// the write gate, and only then is the request built, so a blocked write never reaches the
        /// network.
        /// </summary>
        public static async Task<AiGatewayLicense> ActivateLicenseAsync(AiGatewayWriteGate.Lease? writeLease, string licenseJson)
        {
            string accessToken = GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                throw AiGatewayAdminException.NoToken();
            }

            // A null lease is treated as a missing login rather than as an argument error.
            if (writeLease is not { } lease)
            {
                throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.LoginRequired);
            }

            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            EnsureWriteGate(HttpMethod.Post, AiGatewayRoutes.LicensePath(), null, lease);

            using var request = new HttpRequestMessage(HttpMethod.Post, AiGatewayRoutes.LicenseUrl());
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Content = new StringContent(licenseJson, Encoding.UTF8, "application/json");

            HttpResponseMessage response = null;
            try
            {
                response = await SendRequestAsync(request);
                string body = await response.Content.ReadAsStringAsync();
                int statusCode = (int)response.StatusCode;

                // These statuses first try a license-specific error parsed from the body; if
                // ParseLicenseError returns null, a 409 with an unrecognized body becomes a
                // generic Http(409, body) exception.
                if (statusCode is 400 or 401 or 409)
                {
                    var licenseError = AiGatewayAdminException.ParseLicenseError(statusCode, body);
                    if (licenseError != null)
                        throw licenseError;
                    throw AiGatewayAdminException.Http(statusCode, body);
                }

                if (statusCode == 403)
                {
                    throw AiGatewayAdminException.Parse403(body);
                }

                if (statusCode >= 400)
                {
                    throw AiGatewayAdminException.Http(statusCode, body);
                }

                // Even after a successful response, the result is discarded if the session that
                // owned the lease is no longer current, for example after a sign-out while the
                // request was in flight.
                if (!AuthSession.IsCurrent(lease.Credential))
                {
                    throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.LoginRequired);
                }

                try
                {
                    // A body of the JSON literal null deserializes to null and is replaced by an
                    // empty license object.
                    return JsonSerializer.Deserialize<AiGatewayLicense>(body, JsonOptions) ?? new AiGatewayLicense();
                }
                catch (JsonException ex)
                {
                    throw AiGatewayAdminException.Decoding(ex);
                }
            }
            catch (AiGatewayAdminException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw AiGatewayAdminException.Network(ex);
            }
            finally
            {
                // response is declared outside the try so it can be disposed here; it stays null
                // when SendRequestAsync throws.
                response?.Dispose();
            }
        }

        public static async Task<AiModelMappingPreviewResponse> PreviewModelMappingAsync(ModelMappingPreviewRequest request, AiGatewayWriteGate.Lease writeLease)
        {
            return await RequestAsync<AiModelMappingPreviewResponse>(HttpMethod.Post, AiGatewayRoutes.ModelMappingPreviewPath(), request, null, writeLease);
        }

        public static async Task<AiChannelProbeResult> ProbeChannelAsync(ChannelProbeRequest request, AiGatewayWriteGate.Lease writeLease)
        {
            return await RequestAsync<AiChannelProbeResult>(HttpMethod.Post, AiGatewayRoutes.ChannelProbePath(), request, null, writeLease);
        }

        public static async Task<AiChannelProbeResult> ProbeExistingChannelAsync(string channelId, AiGatewayWriteGate.Lease writeLease)
        {
            string path = AiGatewayRoutes.ChannelsPrefix() + channelId + AiGatewayRoutes.ChannelProbeSuffix();
            // This probe targets a channel already stored on the gateway, so the channel id in the
            // path identifies it and no body is sent.
            return await RequestAsync<AiChannelProbeResult>(HttpMethod.Post, path, null, null, writeLease);
        }

        public static async Task<SubscriptionAuthorizationResult> ReauthorizeSubscriptionAsync(string accountId, string riskAckVersion, AiGatewayWriteGate.Lease writeLease)
        {
            // The account id is percent-escaped so reserved characters stay inside a single path
            // segment.
            string path = AiGatewayRoutes.SubscriptionsPrefix() + Uri.EscapeDataString(accountId) + AiGatewayRoutes.SubscriptionReauthorizeSuffix();
            var body = new SubscriptionReauthorizeRequest
            {
                RiskAckVersion = riskAckVersion
            };
            return await RequestAsync<SubscriptionAuthorizationResult>(HttpMethod.Post, path, body, null, writeLease);
        }

        public static async Task<ModelMappingReconcileResponse> ReconcileModelMappingAsync(ModelMappingReconcileRequest request, AiGatewayWriteGate.Lease? writeLease)
        {
            // The direction follows the selections: null or empty selections make the call a read
            // (0 selections gives Read), and two selections give Write.
            AiGatewayRequestDirection direction = (request.Selections?.Count ?? 0) == 0
                ? AiGatewayRequestDirection.Read
                : AiGatewayRequestDirection.Write;
            return await RequestAsync<ModelMappingReconcileResponse>(HttpMethod.Post, AiGatewayRoutes.ModelMappingReconcilePath(), request, direction, writeLease);
        }

        public static async Task<AiChannel> PostChannelActionAsync(string channelId, AiGatewayWriteGate.Lease writeLease)
        {
            string path = AiGatewayRoutes.ChannelsPrefix() + channelId + AiGatewayRoutes.ChannelActionSuffix();
            // The channel is identified only by its id in the path, and the updated channel is
            // returned.
            return await RequestAsync<AiChannel>(HttpMethod.Post, path, null, null, writeLease);
        }
    }
}
