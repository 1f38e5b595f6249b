/*
 * Keeps the local AI gateway supplied with a signed license for the signed-in account. Two
 * licenses come from the cloud over authenticated, RSA-decrypted requests: a v3 token, saved to an
 * owner-tagged JSON cache file, and a v4 entitlement, which is verified and held in
 * EntitlementStore. Startup, a gateway restart and explicit refreshes each capture an AuthSession
 * lease, establish the write fence, then ask the version negotiator whether the gateway wants v3
 * or v4 and push that form. Every push and save rechecks that the captured lease is still current,
 * so a logout or account switch mid-flight drops the result instead of writing another user's
 * license.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using VelraNo.ApiClient;
using VelraNo.Models;
using VelraNo.Services.Entitlement;
using VelraNo.Utils;

namespace VelraNo.Services
{
    /// <summary>
    /// 把 VelraNo Cloud 下发的网关授权推送给本机 AI 中转站（velrano-ai-gateway）。
    ///
    /// 设计要点：
    /// <list type="bullet">
    ///   <item><description>授权按账号缓存在本地磁盘；启动与网关拉起时优先推送缓存，
    ///   缓存缺失、签发过久或临近过期时才联网刷新。</description></item>
    ///   <item><description>网关版本决定推送 v3 token 还是 v4 授权。</description></item>
    /// </list>
    /// </summary>
    public static partial class AiGatewayLicensePusher
    {
        // 临近过期的刷新阈值：提前一周换票。
        private static readonly TimeSpan RefreshMarginAfter = TimeSpan.FromDays(7);
        // 签发超过一天的缓存 token 视为需要刷新。
        private static readonly TimeSpan SignedMaxAge = TimeSpan.FromHours(24);
        /// <summary>
        /// The cache lives at ApplicationData/VelraNo/ai-gateway-license.json unless
        /// CachePathOverride supplies another path.
        /// </summary>
        private const string CacheFileName = "ai-gateway-license.json";
        private const string CacheDirectoryName = "VelraNo";
        private const string UnrestrictedTier = "free";
        /// <summary>
        /// Passed unchanged to LicenseVerifier.Verify when checking a v4 entitlement.
        /// </summary>
        private const string LicenseVerificationKey = "LICENSE_VERIFICATION_KEY";
        /// <summary>
        /// Appended to the cache path so a new cache is fully written to a sibling file before it
        /// replaces the real one.
        /// </summary>
        private const string TempFileSuffix = ".tmp";
        /// <summary>
        /// Sent as requested_ttl_days in both the v3 token request and the v4 entitlement request.
        /// </summary>
        private const int RequestedTtlDays = 30;

        /// <summary>
        /// Each hook below, when non-null, replaces one cloud fetch, gateway probe or gateway push,
        /// and the real network or gateway step is skipped.
        /// </summary>
        internal static Func<string>? CachePathOverride;
        internal static Func<Task<EntitlementLicense?>>? EntitlementFetchOverrideHook;
        internal static Func<Task<AiGatewayLicensePush?>>? AiGatewayLicenseFetchOverrideHook;
        internal static Func<AiGatewayLicensePush, Task<bool>>? PushOverrideHook;
        internal static Func<EntitlementLicense, Task<bool>>? PushV4OverrideHook;
        internal static Func<Task<AiGatewayLicenseProbe>>? LicenseProbeOverrideHook;

        /// <summary>
        /// Set only after FetchEntitlementFromCloudAsync has deserialized a license, from the start
        /// time read out of the same decrypted text.
        /// </summary>
        internal static DateTimeOffset? LastLicenseStartAt { get; set; }

        private static string CacheFilePath
        {
            get
            {
                // Read into a local once so that a hook cleared by another thread between the null
                // check and the call cannot cause a null invocation.
                var overridePath = CachePathOverride;
                if (overridePath != null) return overridePath();
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    CacheDirectoryName,
                    CacheFileName);
            }
        }

        // HttpClient 池化复用：
        // 进程内只构造一份，连接保持、TLS 协商复用。
        private static readonly HttpClient SharedClient = CreateClient();

        /// <summary>
        /// WhenWritingNull drops null properties, so a tombstone is stored as just
        /// {"delete_failed":true}, with no owner and no blob.
        /// </summary>
        private static readonly JsonSerializerOptions CacheJsonOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        private static HttpClient CreateClient()
        {
            // ConnectTimeout limits only the TCP/TLS setup, while PooledConnectionLifetime retires
            // pooled connections after five minutes so the shared client picks up DNS changes.
            var client = new HttpClient(new SocketsHttpHandler
            {
                ConnectTimeout = TimeSpan.FromSeconds(10),
                PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            })
            {
                // Overall per-request limit of 30 seconds, covering the send and the buffered
                // response body.
                Timeout = TimeSpan.FromSeconds(30),
            };
            // Every request from the shared client advertises JSON as the accepted response type.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(Protocol.JsonMediaType));
            return client;
        }

        /// <summary>
        /// Bumps the auth session generation, so any lease captured before this call stops counting
        /// as current.
        /// </summary>
        public static void InvalidateSession() => AuthSessionGeneration.Invalidate();
        private static int SessionGenerationForTesting() => AuthSessionGeneration.Current;
        private static bool IsSessionGenerationCurrentForTesting(int generation) => AuthSessionGeneration.IsStillValid(generation);

        /// <summary>
        /// Returns true only when a license was fetched, verified and accepted by the store. A null
        /// fetch, a rejected license or any exception yields false, so callers can await this
        /// without a try block.
        /// </summary>
        public static async Task<bool> RefreshEntitlementAsync(AuthCredential lease)
        {
            try
            {
                // The hook stands in for the cloud call, but the result still goes through the
                // same verification in ApplyEntitlement.
                var fetch = EntitlementFetchOverrideHook ?? FetchEntitlementFromCloudAsync;
                var license = await fetch();
                if (license == null) return false;
                return ApplyEntitlement(license, lease);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"refresh onlineLicense exception: {ex.GetType().Name}");
                return false;
            }
        }

        /// <summary>
        /// The checks run in a fixed order: first the lease must be authenticated, then the
        /// signature must verify against LicenseVerificationKey. Only after both pass does
        /// EntitlementStore decide whether to replace its current license for that lease.
        /// </summary>
        internal static bool ApplyEntitlement(EntitlementLicense license, AuthCredential lease)
        {
            if (!lease.IsAuthenticated)
            {
                DebugLog.Log("entitlement apply skipped: not authenticated");
                return false;
            }
            if (!LicenseVerifier.Verify(license, LicenseVerificationKey))
            {
                DebugLog.Log("entitlement apply rejected: signature verification failed");
                return false;
            }
            bool updated = EntitlementStore.Shared.Update(license, lease);
            DebugLog.Log(updated ? "entitlement updated: tier=" + license.Tier : "entitlement update not accepted");
            return updated;
        }

        /// <summary>
        /// 启动健康检查通过后调用：先推送本地缓存，缓存需要刷新时再联网拉取并推送。
        /// </summary>
        public static async Task OnAppStartupHealthyAsync()
        {
            try
            {
                // The lease is captured before the health check, so every later step is tied to
                // the session that existed at startup even if the user logs out meanwhile.
                var lease = AuthSession.Capture();
                if (!await AiGatewayAdminClient.HealthCheckAsync()) return;
                // Without an established fence no license is written. This check comes before the
                // authentication check, so the fence is set up even for a signed-out session.
                if (!await AiGatewayLicenseFence.EstablishAsync(lease))
                {
                    DebugLog.Log("startup: management health check failed; block license write");
                    return;
                }
                if (!lease.IsAuthenticated) return;
                // The cached license is pushed first so the gateway gets something immediately.
                // The network refresh that may follow can take up to the client timeout.
                await PushCachedIfAvailableAsync(lease);
                // ShouldForceRefresh looks only at the v3 cache file, so a missing, stale or
                // near-expiry v3 token triggers a refresh even when the v4 entitlement is fresh.
                if (ShouldForceRefresh()) await RefreshAndPushAsync(lease, true);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"startup refresh error={ex.GetType().Name}");
            }
        }

        /// <summary>
        /// 刚拉起 ai-gateway 进程之后调用：重建写入栅栏后推送本地缓存的授权，不发起联网刷新。
        /// </summary>
        public static async Task OnGatewayServiceStartedAsync()
        {
            try
            {
                // A newly started gateway process may be a different build, so the established
                // fence and the remembered runtime version are both dropped before the version is
                // resolved again.
                AiGatewayLicenseFence.InvalidateEstablished();
                AiGatewayWriteGate.ForgetRuntimeVersion();
                var lease = AuthSession.Capture();
                if (!await AiGatewayLicenseFence.EstablishAsync(lease))
                {
                    DebugLog.Log("gateway started: management health check failed; block license write");
                    return;
                }
                if (!lease.IsAuthenticated) return;
                // Only cached licenses are pushed here; no cloud request is made on gateway start.
                await PushCachedIfAvailableAsync(lease);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"gateway refresh error={ex.GetType().Name}");
            }
        }

        /// <summary>
        /// 拉取最新授权并推送；刷新失败且 <paramref name="allowCachedFallback"/> 为 true 时，
        /// 退回推送磁盘里的缓存。
        /// </summary>
        public static async Task<bool> RefreshAndPushAsync(AuthCredential lease, bool allowCachedFallback = true)
        {
            // The second tuple item, whether the entitlement was refreshed, is discarded here.
            // Callers that need it use RefreshAndPushWithCachedFallbackStatusAsync.
            var (success, _) = await RefreshAndPushWithCachedFallbackStatusAsync(lease, allowCachedFallback);
            return success;
        }

        /// <summary>
        /// Returns (pushed, entitlementRefreshed). Any version other than V4, including an unknown
        /// one, takes the v3 path.
        /// </summary>
        internal static async Task<(bool, bool)> RefreshAndPushWithCachedFallbackStatusAsync(AuthCredential lease, bool allowCachedFallback = true)
        {
            var version = await ResolveActivationPushVersionAsync();
            if (version == AiGatewayLicensePushVersion.V4)
                return await RefreshAndPushV4Async(lease, allowCachedFallback);
            return await RefreshAndPushV3Async(lease, allowCachedFallback);
        }

        internal static async Task<AiGatewayLicensePushVersion> ResolveActivationPushVersionAsync()
        {
            // Makes sure AiGatewayWriteGate has a runtime version before the negotiator reads it.
            // The negotiator gets the current time and the probe as a callback, so probing only
            // happens when it asks.
            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            return await AiGatewayLicenseVersionNegotiator.ResolveAsync(
                AiGatewayWriteGate.RuntimeVersion,
                DateTimeOffset.UtcNow,
                ProbeGatewayLicenseAsync);
        }

        /// <summary>
        /// A failed probe is reported as AiGatewayLicenseProbe.Failed rather than thrown, leaving
        /// the negotiator to decide what an unknown version means.
        /// </summary>
        private static async Task<AiGatewayLicenseProbe> ProbeGatewayLicenseAsync()
        {
            var hook = LicenseProbeOverrideHook;
            if (hook != null) return await hook();

            try
            {
                var license = await AiGatewayAdminClient.GetLicenseAsync();
                // The gateway's own list of supported license versions is turned into a probe
                // result by the negotiator.
                return AiGatewayLicenseVersionNegotiator.Probe(license.SupportedLicenseVersions);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"gateway license probe failed ({ex.GetType().Name}); version unknown");
                return AiGatewayLicenseProbe.Failed;
            }
        }

        private static async Task<(bool, bool)> RefreshAndPushV4Async(AuthCredential lease, bool allowCachedFallback)
        {
            // Declared outside the try so the catch can still report whether the entitlement
            // refresh succeeded before the failure.
            bool refreshed = false;
            try
            {
                refreshed = await RefreshEntitlementAsync(lease);
                // Read after the refresh, so this is the new license if one was accepted. If the
                // refresh failed, it is whatever the store already held for this owner.
                var license = EntitlementStore.Shared.CurrentLicense(lease.Owner);
                if (license == null)
                {
                    if (!allowCachedFallback)
                    {
                        DebugLog.Log("[RefreshAndPush] cloud license missing without cached fallback");
                        return (false, refreshed);
                    }
                    DebugLog.Log("[RefreshAndPush] cloud license missing; fallback to cached");
                    // The fallback is the general cache path, which may push either the v3 token
                    // or a v4 license depending on the negotiated plan.
                    return (await PushCachedIfAvailableAsync(lease), refreshed);
                }
                return (await PushLicenseAsync(license, lease), refreshed);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[RefreshAndPush] error={ex.GetType().Name}");
                return (false, refreshed);
            }
        }

        private static async Task<(bool, bool)> RefreshAndPushV3Async(AuthCredential lease, bool allowCachedFallback)
        {
            // The v4 entitlement refresh is started without awaiting, so it runs alongside the v3
            // token fetch. Every return path below awaits it so its result fills the second tuple
            // item.
            var refreshTask = RefreshEntitlementAsync(lease);
            try
            {
                var push = await FetchFromCloudAsync();
                if (push == null)
                {
                    // RefreshEntitlementAsync catches its own exceptions, so awaiting it here or
                    // in the catch block reports a result instead of throwing.
                    bool refreshed = await refreshTask;
                    if (!allowCachedFallback)
                    {
                        DebugLog.Log("[RefreshAndPushV3] cloud token missing without cached fallback");
                        return (false, refreshed);
                    }
                    DebugLog.Log("[RefreshAndPushV3] cloud token missing; fallback to cached");
                    return (await PushCachedIfAvailableAsync(lease), refreshed);
                }
                // The token is cached before it is pushed. If the lease is no longer current or
                // the file write fails, the push is skipped too, so the gateway never holds a
                // token the cache does not.
                if (!SaveLicense(push, lease))
                {
                    DebugLog.Log("[RefreshAndPush] activation record identity changed; skip gateway push");
                    return (false, await refreshTask);
                }
                bool pushed = await PushLicenseAsync(push, lease);
                return (pushed, await refreshTask);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[RefreshAndPushV3] error={ex.GetType().Name}");
                return (false, await refreshTask);
            }
        }

        public static Task<AiGatewayLicensePushOutcome> RevokeGatewayLicenseAsync(AuthCredential lease)
        {
            // Rotating the gateway license is delegated entirely to AiGatewayLicenseTransport with
            // the caller's lease.
            return AiGatewayLicenseTransport.RotateAsync(lease);
        }

        /// <summary>退出登录时使会话代失效并清理本机 AI 网关授权缓存。</summary>
        public static void ClearCache()
        {
            // Invalidating the session generation and deleting the cache happen inside one
            // PurgeUnderPersistLock call, the lock scope of the same AuthSession that guards
            // SaveLicense through PersistIfCurrent.
            AuthSession.PurgeUnderPersistLock(() =>
            {
                InvalidateSession();
                DeleteNewCacheUnderPersistLock();
            });
        }

        /// <summary>在会话边界内清理缓存；删除失败时写入 delete-failed 墓碑。</summary>
        public static void ClearCacheWithinSessionBoundary()
        {
            // Unlike ClearCache, this leaves the session generation unchanged and only removes the
            // cache file.
            AuthSession.PurgeUnderPersistLock(DeleteNewCacheUnderPersistLock);
        }

        private static void DeleteNewCacheUnderPersistLock()
        {
            string path = CacheFilePath;
            try
            {
                // A missing file counts as success. The early return skips the tombstone write.
                if (File.Exists(path)) File.Delete(path);
                return;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ClearCache] delete failed ({ex.GetType().Name}); writing tombstone");
            }
            // 删除被占用或权限阻止时，写入 delete-failed 墓碑，
            // 之后读取缓存时不再采用旧内容。
            try
            {
                // The tombstone replaces the file contents, so old owner and token data cannot be
                // read back as an active cache even while the file itself cannot be deleted.
                File.WriteAllText(path, JsonSerializer.Serialize(new PersistedBlob { DeleteFailed = true }, CacheJsonOptions));
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ClearCache] tombstone write failed: {ex.GetType().Name}");
            }
        }

        /// <summary>
        /// Both caches are read first, and each has already passed its owner and tier checks. The
        /// negotiated plan then chooses which one is pushed. Returns false when neither cache
        /// exists or the plan picks neither.
        /// </summary>
        public static async Task<bool> PushCachedIfAvailableAsync(AuthCredential lease)
        {
            var push = ReadCacheIfValid(lease);
            var license = ReadV4CacheIfValid(lease);
            if (push == null && license == null)
            {
                return false;
            }

            var version = await ResolveActivationPushVersionAsync();
            // The plan receives only which caches are present, not their contents. The
            // null-forgiving operators below rely on it choosing PushV3 or PushV4 only when that
            // cache exists.
            var plan = AiGatewayLicenseVersionNegotiator.Plan(version, license != null, push != null);

            if (plan == AiGatewayLicensePushPlan.PushV3)
            {
                return await PushLicenseAsync(push!, lease);
            }
            if (plan == AiGatewayLicensePushPlan.PushV4)
            {
                return await PushLicenseAsync(license!, lease);
            }

            DebugLog.Log($"cached license ignored for gateway version={version}");
            return false;
        }

        private static AiGatewayLicensePush? ReadCacheIfValid(AuthCredential lease)
        {
            // Anything other than Active yields null. A missing file is the normal first-run case,
            // so it is not logged.
            var (state, push) = ReadCacheForOwner(lease.Owner);
            if (state != CacheState.Active || push == null)
            {
                if (state != CacheState.Missing)
                {
                    DebugLog.Log($"push cache: rejected ({state})");
                }
                return null;
            }

            // The free tier passes without further checks. Any other tier, compared
            // case-insensitively (so "FREE" also counts as free), needs a logged-in user and an
            // active VIP entitlement right now, even if the cached token itself is still valid.
            if (!string.Equals(push.Tier, UnrestrictedTier, StringComparison.OrdinalIgnoreCase))
            {
                if (!UserDetailsModel.Instance.IsUserLogin || !EntitlementStore.Shared.IsVipEntitled())
                {
                    DebugLog.Log("push cache: tier " + push.Tier + " without active entitlement; skipped");
                    return null;
                }
            }
            return push;
        }

        private static EntitlementLicense? ReadV4CacheIfValid(AuthCredential lease)
        {
            // The v4 cache is the store's current license for this owner, not a file, so it
            // follows whatever EntitlementStore last accepted.
            var license = EntitlementStore.Shared.CurrentLicense(lease.Owner);
            if (license == null) return null;

            if (!string.Equals(license.Tier, UnrestrictedTier, StringComparison.OrdinalIgnoreCase))
            {
                if (!UserDetailsModel.Instance.IsUserLogin || !EntitlementStore.Shared.IsVipEntitled())
                {
                    DebugLog.Log("[V4Cache] tier " + license.Tier + " without active entitlement; skipped");
                    return null;
                }
            }
            return license;
        }

        public static bool ShouldForceRefresh()
        {
            // A v3 cache that is missing, unreadable, tombstoned or owned by someone else reads as
            // null and always forces a refresh.
            var push = ReadCacheForCurrentOwner();
            if (push == null) return true;

            var now = DateTimeOffset.UtcNow;

            var signedAt = ParseUtcTimestamp(push.SignedAt);
            // Forces a refresh when the token was signed at least 24 hours ago (for example, 30
            // hours ago gives true and 10 hours ago gives false), or when the signing time lies in
            // the future, which points to a skewed local clock.
            if (signedAt.HasValue && (signedAt.Value > now || now - signedAt.Value >= SignedMaxAge))
                return true;

            var expiredAt = ParseUtcTimestamp(push.ExpiresAt);
            // With a 7-day margin, an expiry 5 days ahead forces a refresh, 10 days ahead does
            // not, and a time already passed gives a negative span, which forces one too. Missing
            // or unparseable timestamps never force a refresh.
            if (expiredAt.HasValue && expiredAt.Value - now <= RefreshMarginAfter)
                return true;

            return false;
        }

        private static async Task<AiGatewayLicensePush?> FetchFromCloudAsync()
        {
            // The hook takes over before the session and key checks, so a hooked fetch runs even
            // when signed out.
            var current = AiGatewayLicenseFetchOverrideHook;
            if (current != null)
                return await current();

            var lease = AuthSession.Capture();
            if (!lease.IsAuthenticated) return null;

            // The client key pair is needed later to decrypt the response, so without it no
            // request is sent.
            string publicKey = AppSettings.Instance.PublicKey;
            string privateKey = AppSettings.Instance.PrivateKey;
            if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(privateKey))
            {
                DebugLog.Log("onlineLicense fetch skipped: no client key pair");
                return null;
            }

            // A fresh random nonce goes into each request body, and the decrypted token must carry
            // a non-empty nonce of its own to be accepted.
            string nonce = GenerateHexId();
            string payload = JsonSerializer.Serialize(new LicenseTokenRequest
            {
                RequestedTtlDays = RequestedTtlDays,
                Nonce = nonce,
            });

            using var req = new HttpRequestMessage(HttpMethod.Post, Protocol.ClientDataUrl)
            {
                Headers = { Authorization = new AuthenticationHeaderValue(Protocol.AuthorizationHeaderScheme, lease.Token) },
                Content = new StringContent(payload, Encoding.UTF8, Protocol.JsonMediaType),
            };
            try
            {
                using var resp = await SharedClient.SendAsync(req);
                // The server Date header is recorded before the status check, so failed responses
                // also feed the clock check.
                ClockIntegrityProbe.Shared.RecordServerDate(resp, true, "refresh-license");
                string body = await resp.Content.ReadAsStringAsync();
                if (!resp.IsSuccessStatusCode)
                {
                    // Authentication failures go to LoginController with the lease that made the
                    // request, so the handler acts on that session rather than on whichever one is
                    // current by then.
                    var authKind = AuthFailureClassifier.Classify((int)resp.StatusCode, null);
                    if (authKind != AuthFailureKind.None)
                    {
                        await LoginController.HandleAuthFailureAsync(authKind, lease, "ai-license-fetch", (int)resp.StatusCode);
                        return null;
                    }
                    DebugLog.Log($"onlineLicense fetch http={(int)resp.StatusCode}");
                    return null;
                }

                var serverBody = JsonSerializer.Deserialize<ControlPlaneResponse>(body);
                if (serverBody == null || string.IsNullOrEmpty(serverBody.Data))
                {
                    DebugLog.Log("onlineLicense fetch missing encrypted_data");
                    return null;
                }

                string license;
                using (var rsa = new RSACryptor(publicKey, privateKey))
                {
                    // The data field is ciphertext for the client key pair. The '.' argument is
                    // passed to RSACryptor.Decrypt as a separator.
                    license = rsa.Decrypt(serverBody.Data, '.');
                }
                if (string.IsNullOrEmpty(license))
                {
                    DebugLog.Log("onlineLicense fetch decrypt empty");
                    return null;
                }

                var push = JsonSerializer.Deserialize<AiGatewayLicensePush>(license);
                // A token without a signature or nonce is discarded here, before it can reach the
                // cache or the gateway.
                if (push == null || string.IsNullOrEmpty(push.Signature) || string.IsNullOrEmpty(push.Nonce))
                {
                    DebugLog.Log("onlineLicense fetch license missing signature or nonce");
                    return null;
                }
                return push;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"onlineLicense fetch exception: {ex.GetType().Name}");
                return null;
            }
        }

        /// <summary>
        /// Follows the same authenticated, encrypted exchange as FetchFromCloudAsync but also sends
        /// the machine fingerprint. The returned license is not verified here;
        /// RefreshEntitlementAsync passes it to ApplyEntitlement for that.
        /// </summary>
        private static async Task<EntitlementLicense?> FetchEntitlementFromCloudAsync()
        {
            var lease = AuthSession.Capture();
            if (!lease.IsAuthenticated) return null;

            string publicKey = AppSettings.Instance.PublicKey;
            string privateKey = AppSettings.Instance.PrivateKey;
            if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(privateKey))
            {
                DebugLog.Log("entitlement fetch skipped: no client key pair");
                return null;
            }

            string nonce = GenerateHexId();
            string fingerprint = MachineFingerprint.Current;
            string payload = JsonSerializer.Serialize(new EntitlementLicenseRequest
            {
                RequestedTtlDays = RequestedTtlDays,
                Nonce = nonce,
                MachineFingerprint = fingerprint,
            });

            using var req = new HttpRequestMessage(HttpMethod.Post, Protocol.EntitlementLicenseUrl);
            req.Headers.Authorization = new AuthenticationHeaderValue(Protocol.AuthorizationHeaderScheme, lease.Token);
            req.Content = new StringContent(payload, Encoding.UTF8, Protocol.JsonMediaType);
            try
            {
                using var resp = await SharedClient.SendAsync(req);
                ClockIntegrityProbe.Shared.RecordServerDate(resp, true, "refresh-entitlement");
                string body = await resp.Content.ReadAsStringAsync();
                if (!resp.IsSuccessStatusCode)
                {
                    var authKind = AuthFailureClassifier.Classify((int)resp.StatusCode, null);
                    if (authKind != AuthFailureKind.None)
                    {
                        await LoginController.HandleAuthFailureAsync(authKind, lease, "ai-entitlement-fetch", (int)resp.StatusCode);
                        return null;
                    }
                    DebugLog.Log($"entitlement fetch http={(int)resp.StatusCode}");
                    return null;
                }

                var serverBody = JsonSerializer.Deserialize<ControlPlaneResponse>(body);
                if (serverBody == null || string.IsNullOrEmpty(serverBody.Data))
                {
                    // An empty data field returns null without a log line, unlike the v3 fetch.
                    return null;
                }

                string decrypted;
                using (var rsa = new RSACryptor(publicKey, privateKey))
                {
                    decrypted = rsa.Decrypt(serverBody.Data, '.');
                }
                if (string.IsNullOrEmpty(decrypted))
                {
                    DebugLog.Log("entitlement fetch decrypt empty");
                    return null;
                }

                var license = JsonSerializer.Deserialize<EntitlementLicense>(decrypted);
                if (license == null)
                {
                    DebugLog.Log("entitlement fetch license deserialized into null");
                    return null;
                }
                // The start time is read from the decrypted text rather than from the deserialized
                // license.
                LastLicenseStartAt = V4LicenseEnvelopeReader.ReadStartAt(decrypted);
                return license;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"entitlement fetch exception: {ex.GetType().Name}");
                return null;
            }
        }

        private static async Task<bool> PushLicenseAsync(AiGatewayLicensePush push, AuthCredential lease)
        {
            // Checked before the hook too, so a lease that is no longer current never reaches the
            // gateway or a substituted push. Only an Accepted outcome counts as success.
            if (!AuthSession.IsCurrent(lease))
            {
                DebugLog.Log("[PushLicense] session owner changed; skip gateway push");
                return false;
            }
            var hook = PushOverrideHook;
            if (hook != null) return await hook(push);

            var outcome = await AiGatewayLicenseTransport.PushAsync(push, lease);
            return outcome == AiGatewayLicensePushOutcome.Accepted;
        }

        /// <summary>
        /// The v4 overload converts the entitlement into its push shape with
        /// AiGatewayLicenseV4Push.From, after the same lease check as the v3 overload.
        /// </summary>
        private static async Task<bool> PushLicenseAsync(EntitlementLicense license, AuthCredential lease)
        {
            if (!AuthSession.IsCurrent(lease))
            {
                DebugLog.Log("[PushLicense] session owner changed; skip gateway v4 push");
                return false;
            }

            var hook = PushV4OverrideHook;
            if (hook != null) return await hook(license);

            var outcome = await AiGatewayLicenseTransport.PushV4Async(AiGatewayLicenseV4Push.From(license), lease);
            return outcome == AiGatewayLicensePushOutcome.Accepted;
        }

        /// <summary>
        /// Null or empty input gives null. Otherwise the result is the SHA-256 of the UTF-8 bytes
        /// as 64 lowercase hex characters.
        /// </summary>
        private static string? Sha256Hex(string? value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
        }

        /// <summary>
        /// Any exception, such as a locked file or malformed JSON, is reported as Missing rather
        /// than thrown. An empty or whitespace-only file is Missing too.
        /// </summary>
        private static (CacheState, AiGatewayLicensePush?) ReadCacheForOwner(string owner)
        {
            try
            {
                string path = CacheFilePath;
                if (!File.Exists(path)) return (CacheState.Missing, null);
                string json = File.ReadAllText(path);
                if (string.IsNullOrWhiteSpace(json)) return (CacheState.Missing, null);
                var blob = JsonSerializer.Deserialize<PersistedBlob>(json);
                if (blob?.Blob == null) return (CacheState.Invalid, null);
                if (blob.DeleteFailed) return (CacheState.Tombstone, null);
                if (string.IsNullOrEmpty(blob.Owner)) return (CacheState.Invalid, null);
                // Owners are compared ordinally, which is case-sensitive, so a cache written for
                // another account is never returned for this one.
                if (!string.Equals(owner, blob.Owner, StringComparison.Ordinal))
                    return (CacheState.WrongOwner, null);
                return (CacheState.Active, blob.Blob);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"cache read failed; inspect session ownership: {ex.GetType().Name}");
                return (CacheState.Missing, null);
            }
        }

        /// <summary>
        /// Reads for the session's owner at the time of the call, not for a captured lease.
        /// </summary>
        private static AiGatewayLicensePush? ReadCacheForCurrentOwner()
        {
            var (state, push) = ReadCacheForOwner(AuthSession.CurrentOwner);
            if (state != CacheState.Active) return null;
            return push;
        }

        private static bool SaveLicense(AiGatewayLicensePush push, AuthCredential lease)
        {
            // The write runs only if the lease is still current when PersistIfCurrent runs it. The
            // callback itself returns false on any IO failure, so saved is false after either kind
            // of failure.
            bool saved = AuthSession.PersistIfCurrent(lease, () =>
            {
                try
                {
                    string path = CacheFilePath;
                    string? directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // The full JSON is written to the temp file before the real path is touched,
                    // so a failed write leaves the previous cache untouched.
                    string tempPath = path + TempFileSuffix;
                    var blob = new PersistedBlob { Owner = lease.Owner, Blob = push, DeleteFailed = false };
                    File.WriteAllText(tempPath, JsonSerializer.Serialize(blob, CacheJsonOptions));
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    // A crash between the delete and this move leaves no cache file, which the
                    // next read treats as Missing and ShouldForceRefresh turns into a refresh.
                    File.Move(tempPath, path);
                    return true;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[SaveLicense] cache write failed: {ex.GetType().Name}");
                    return false;
                }
            });
            if (!saved)
            {
                DebugLog.Log("[SaveLicense] session changed; cache not persisted");
            }
            return saved;
        }

        /// <summary>
        /// 16 random bytes become 32 lowercase hex characters, used as the request nonce.
        /// </summary>
        private static string GenerateHexId()
        {
            byte[] buf = new byte[16];
            RandomNumberGenerator.Fill(buf);
            return Convert.ToHexString(buf).ToLowerInvariant();
        }

        // 无时区信息时视为 UTC 而非本机时区。
        private static DateTimeOffset? ParseUtcTimestamp(string? value)
        {
            // A value without an offset is taken as UTC, and one with an offset such as +08:00 is
            // shifted to UTC. Empty or unparseable input gives null, which the refresh checks
            // treat as "no constraint".
            if (string.IsNullOrEmpty(value)) return null;
            if (DateTimeOffset.TryParse(value,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                    out var parsed))
            {
                return parsed;
            }
            return null;
        }

        /// <summary>
        /// The on-disk cache shape: an active entry has an owner and a blob, while a tombstone has
        /// only delete_failed set to true.
        /// </summary>
        private sealed class PersistedBlob
        {
            [JsonPropertyName("owner")]
            public string? Owner { get; set; }

            [JsonPropertyName("blob")]
            public AiGatewayLicensePush? Blob { get; set; }

            [JsonPropertyName("delete_failed")]
            public bool DeleteFailed { get; set; }
        }

        /// <summary>
        /// Request body for the v3 token, serialized with snake_case property names.
        /// </summary>
        private class LicenseTokenRequest
        {
            [JsonPropertyName("requested_ttl_days")]
            public int RequestedTtlDays { get; set; }

            [JsonPropertyName("nonce")]
            public string Nonce { get; set; } = "";
        }

        /// <summary>
        /// Request body for the v4 entitlement. It adds the machine fingerprint to the TTL and
        /// nonce.
        /// </summary>
        private class EntitlementLicenseRequest
        {
            [JsonPropertyName("requested_ttl_days")]
            public int RequestedTtlDays { get; set; }

            [JsonPropertyName("nonce")]
            public string Nonce { get; set; } = "";

            [JsonPropertyName("machine_fingerprint")]
            public string MachineFingerprint { get; set; } = "";
        }

        /// <summary>
        /// Common wrapper of both cloud responses. This class only reads the data field, which
        /// holds the encrypted license.
        /// </summary>
        private class ControlPlaneResponse
        {
            [JsonPropertyName("status_code")]
            public int StatusCode { get; set; }

            [JsonPropertyName("message")]
            public string? Message { get; set; }

            [JsonPropertyName("data")]
            public string? Data { get; set; }
        }

        /// <summary>
        /// Only Active lets a cached token be used. Missing also covers empty files and read
        /// exceptions, and Invalid covers JSON with no blob or no owner.
        /// </summary>
        private enum CacheState
        {
            Missing,
            Active,
            Invalid,
            WrongOwner,
            Tombstone,
        }
    }
}
