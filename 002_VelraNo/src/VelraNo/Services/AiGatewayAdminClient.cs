/*
 * Sends authenticated admin requests to the AI gateway and turns each reply into a typed result or
 * an AiGatewayAdminException. The public wrappers build a path from protected string fragments
 * plus an id or an escaped name and pass it to CallAsync. CallAsync reads the admin token,
 * resolves the request direction, waits on the write gate for Expand requests, validates the
 * route, sends, rechecks the lease after the reply, maps error statuses and deserializes the body.
 * CallNoResponseAsync follows the same steps but discards a successful body. RotateFenceAsync
 * builds its own request without the write gate or route validation, maps statuses in its own way,
 * and falls back to the requested pin when the reply cannot be read.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Services
{
    /// <summary>
    /// HTTP client for the AI gateway admin API.
    /// The admin token is read on every call.
    /// </summary>
    public static partial class AiGatewayAdminClient
    {
        // MARK: - Generic call

        private static async Task<T> CallAsync<T>(
            HttpMethod method,
            string path,
            object? body = null,
            AiGatewayRequestDirection? direction = null,
            AiGatewayWriteGate.Lease? lease = null)
        {
            // An explicit direction wins. Otherwise the gate classifies the call from its method
            // and path, so wrappers that pass only a lease still get a direction here.
            var expansionDirection = direction
                ?? AiGatewayWriteGate.DirectionFor(method, path);
            // The token is read fresh on each call and checked before any gate or network work, so
            // a null or empty token fails at once with NoToken.
            string? token = ReadToken();
            if (string.IsNullOrEmpty(token))
            {
                throw AiGatewayAdminException.NoToken();
            }

            if (expansionDirection == AiGatewayRequestDirection.Expand)
            {
                // Only expanding requests wait on the gate's runtime fact; other directions go
                // straight to route validation.
                await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            }
            // Runs after the gate step and before the request is built, so a route that fails
            // validation never reaches the network.
            ValidateClassifiedRoute(
                method,
                path,
                expansionDirection,
                lease);

            using var request = new HttpRequestMessage(method, ApiConstants.AiGatewayAdminBase + path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                ProtectedStrings.Get("J3')"), token);
            if (body is not null)
            {
                // The body is serialized with the serializer's default options, while replies are
                // read with JsonOpts. A null body sends no content at all.
                request.Content = new StringContent(
                    System.Text.Json.JsonSerializer.Serialize(body),
                    System.Text.Encoding.UTF8,
                    ProtectedStrings.Get("#3$0>&:.$2$\"?+!<%/.?\""));
            }

            try
            {
                using var response = await SendAsync(request);
                string responseText;
                if (expansionDirection == AiGatewayRequestDirection.Expand)
                {
                    // For expanding calls the lease is rechecked once the response has arrived. If
                    // there is no lease, or AuthSession no longer treats its credential as
                    // current, the call ends with LoginRequired and the reply body is never read.
                    if (!lease.HasValue || !AuthSession.IsCurrent(lease.Value.Credential))
                    {
                        throw AiGatewayAdminException.WriteGateBlocked(
                            AiGatewayWriteBlockReason.LoginRequired);
                    }
                }
                responseText = await response.Content.ReadAsStringAsync();

                // A 403 goes to Parse403 for its own interpretation. Any other status of 400 or
                // more goes to ForHttp along with the path, so a 404 on a channel lookup yields
                // ForHttp(404, path, text). Lower statuses fall through to deserialization.
                if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    throw AiGatewayAdminException.Parse403(responseText);
                }
                else if ((int)response.StatusCode >= 400)
                {
                    throw AiGatewayAdminException.ForHttp(
                        (int)response.StatusCode,
                        path,
                        responseText);
                }

                try
                {
                    // The null-forgiving operator only silences the compiler: a body of literal
                    // null still deserializes to null for reference types. Malformed JSON is
                    // turned into a Decoding error.
                    return System.Text.Json.JsonSerializer.Deserialize<T>(responseText, JsonOpts)!;
                }
                catch (System.Text.Json.JsonException jex)
                {
                    throw AiGatewayAdminException.Decoding(jex);
                }
            }
            catch (AiGatewayAdminException)
            {
                // Any AiGatewayAdminException raised inside the try, from the lease check, status
                // mapping or decoding, is rethrown untouched, so the general handler below does
                // not rewrap it.
                throw;
            }
            catch (Exception ex)
            {
                // Every other exception, such as a transport failure during the send, is wrapped
                // as a network error.
                throw AiGatewayAdminException.Network(ex);
            }
        }

        /// <summary>
        /// Mirrors CallAsync step for step, including the post-response lease recheck and the
        /// status mapping. It differs in sending no body and returning nothing once the status is
        /// below 400.
        /// </summary>
        private static async Task CallNoResponseAsync(
            HttpMethod method,
            string path,
            AiGatewayRequestDirection? direction = null,
            AiGatewayWriteGate.Lease? lease = null)
        {
            var expansionDirection = direction
                ?? AiGatewayWriteGate.DirectionFor(method, path);
            string? token = ReadToken();
            if (string.IsNullOrEmpty(token))
            {
                throw AiGatewayAdminException.NoToken();
            }

            if (expansionDirection == AiGatewayRequestDirection.Expand)
            {
                await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            }
            ValidateClassifiedRoute(
                method,
                path,
                expansionDirection,
                lease);

            using var request = new HttpRequestMessage(method, ApiConstants.AiGatewayAdminBase + path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                ProtectedStrings.Get("J3')"), token);

            try
            {
                using var response = await SendAsync(request);
                if (expansionDirection == AiGatewayRequestDirection.Expand)
                {
                    if (!lease.HasValue || !AuthSession.IsCurrent(lease.Value.Credential))
                    {
                        throw AiGatewayAdminException.WriteGateBlocked(
                            AiGatewayWriteBlockReason.LoginRequired);
                    }
                }
                // The body is read before the status check so the error paths can include it; on
                // success it is discarded.
                string responseText = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    throw AiGatewayAdminException.Parse403(responseText);
                }
                else if ((int)response.StatusCode >= 400)
                {
                    throw AiGatewayAdminException.ForHttp(
                        (int)response.StatusCode,
                        path,
                        responseText);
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
        }

        // MARK: - Channels

        public static Task<AiChannel> GetChannelAsync(string id) =>
            CallAsync<AiChannel>(HttpMethod.Post, ProtectedStrings.Get("~:~:01>5b;2q, q y/,'/ ty|&{%6x") + id + ProtectedStrings.Get("*Gxh"));

        // MARK: - Tokens

        public static Task<TokenInfo> GetTokenAsync(string id) =>
            CallAsync<TokenInfo>(HttpMethod.Post, ProtectedStrings.Get("~:~:01>5b;2q,!u',:.#.-ty|&{%6x") + id + ProtectedStrings.Get("*Cyk"));

        /// <summary>
        /// Posts to the token path built from the id and a rotation suffix, then returns the
        /// creation response. The lease is passed along so CallAsync can recheck it after the reply
        /// when the derived direction is Expand.
        /// </summary>
        public static Task<TokenCreationResponse> RotateTokenAsync(string id, AiGatewayWriteGate.Lease lease) =>
            CallAsync<TokenCreationResponse>(HttpMethod.Post, ProtectedStrings.Get("~:~:01>5b;2q,!u',:.#.-ty|&{%6x") + id + ProtectedStrings.Get("*cp{:9*/"), lease: lease);

        // MARK: - Budgets

        public static Task<AiBudget> GetBudgetAsync(string id) =>
            CallAsync<AiBudget>(HttpMethod.Post, ProtectedStrings.Get("~:~:01>5b;2q,)p/!'3(ty|&{%6x") + id + ProtectedStrings.Get("*@!\")k"));

        // MARK: - Subscriptions

        public static Task<SubscriptionAccount> PatchSubscriptionAsync(
            string name,
            AiGatewayWriteGate.Lease lease) =>
            CallAsync<SubscriptionAccount>(
                HttpMethod.Post,
                ProtectedStrings.Get("~:~:01>5b;2q,%(1%%.?") + Uri.EscapeDataString(name) + ProtectedStrings.Get("*csrw3"),
                lease: lease);

        // MARK: - Fence rotation

        /// <summary>
        /// Rotates the gateway's bind fence to a new active pin, optionally
        /// keeping the previous pin as a grace pin. Reports the active pin and
        /// whether a sync is needed afterwards.
        /// </summary>
        public static async Task<AiGatewayFenceRotation> RotateFenceAsync(
            string activeSPKIPin,
            string? gracePrevSPKIPin = null)
        {
            // Uses the same fail-fast token check as CallAsync. This method skips the direction
            // lookup, the write gate and route validation, and sends through Http directly.
            string? token = ReadToken();
            if (string.IsNullOrEmpty(token))
            {
                throw AiGatewayAdminException.NoToken();
            }

            var bodyObj = new JsonObject
            {
                [ProtectedStrings.Get("*UhxRZ}Q")] = activeSPKIPin
            };
            // The grace pin is added only when it is non-empty, so both null and an empty string
            // send a body holding just the active pin.
            if (!string.IsNullOrEmpty(gracePrevSPKIPin))
            {
                bodyObj[ProtectedStrings.Get("*UlvY}dj|}]")] = gracePrevSPKIPin;
            }

            using var request = new HttpRequestMessage(
                HttpMethod.Post,
                ApiConstants.AiGatewayAdminBase + ProtectedStrings.Get("m/;=$z5$%9(<,;"));
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                ProtectedStrings.Get("J3')"), token);
            request.Content = new StringContent(
                bodyObj.ToJsonString(),
                System.Text.Encoding.UTF8,
                ProtectedStrings.Get("#3$0>&:.$2$\"?+!<%/.?\""));

            try
            {
                using var response = await Http.SendAsync(request);
                string responseText = await response.Content.ReadAsStringAsync();

                // Statuses 400, 401 and 409 are first tried as a license error. If
                // ParseLicenseError returns null, the status becomes a plain Http error instead.
                if ((int)response.StatusCode is 400 or 401 or 409)
                {
                    var licenseError = AiGatewayAdminException.ParseLicenseError(
                        (int)response.StatusCode,
                        responseText);
                    if (licenseError is not null)
                    {
                        throw licenseError;
                    }
                    throw AiGatewayAdminException.Http((int)response.StatusCode, responseText);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // A 404 is reported as the gateway being older than MinimumAiGatewayVersion,
                    // not as a missing resource.
                    throw AiGatewayAdminException.GatewayTooOld(
                        GlobalConstants.MinimumAiGatewayVersion,
                        responseText);
                }
                else if ((int)response.StatusCode >= 400)
                {
                    throw AiGatewayAdminException.Http((int)response.StatusCode, responseText);
                }

                // The defaults assume the requested pin took effect and no sync is needed. Each
                // one is overridden only by a property of the matching JSON kind on an object
                // root. For example, a reply of {} or one whose sync flag is a string yields
                // (activeSPKIPin, false).
                string active = activeSPKIPin;
                bool needsSync = false;
                try
                {
                    // Text that is not valid JSON raises JsonException, which is caught below, so
                    // a successful status still returns the defaults instead of failing.
                    using var doc = JsonDocument.Parse(responseText);
                    if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        if (doc.RootElement.TryGetProperty(
                                ProtectedStrings.Get("*UhxRZ}Q"), out var a)
                            && a.ValueKind == JsonValueKind.String)
                        {
                            active = a.GetString() ?? activeSPKIPin;
                        }
                        if (doc.RootElement.TryGetProperty(
                                ProtectedStrings.Get("*Yh|RsPk{B^yxpy"), out var ns)
                            && ns.ValueKind is JsonValueKind.True or JsonValueKind.False)
                        {
                            needsSync = ns.GetBoolean();
                        }
                    }
                }
                catch (JsonException)
                {
                    // Keep safe defaults.
                }

                return new AiGatewayFenceRotation(active, needsSync);
            }
            catch (AiGatewayAdminException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any exception that is not already an AiGatewayAdminException, including a
                // transport failure, is wrapped as a network error.
                throw AiGatewayAdminException.Network(ex);
            }
        }
    }
}
