using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services
{
    public partial class AppSettings
    {
        private static AppSettings? _instance;
        
        // Event to notify when service running status changes
        public event EventHandler? IsServiceRunningChanged;
        
        private bool _isServiceRunning;
        public bool IsServiceRunning
        {
            get => _isServiceRunning;
            set
            {
                // Raised on every assignment, even when the value is unchanged.
                _isServiceRunning = value;
                IsServiceRunningChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        // Event to notify when test title changes
        public event EventHandler? TestTitleChanged;
        
        private string _testTitle = "";
        public string TestTitle
        {
            get => _testTitle;
            set
            {
                _testTitle = value;
                // Raised on every assignment, even when the value is unchanged.
                TestTitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public string ApiToken { get; set; } = "";
        public string Uid { get; set; } = "";

        public string PublicKey = string.Empty;
        public string PrivateKey = string.Empty;
        public string UserEmail = "";
        public string CpuArch = "";

        public List<ServiceItemModel> AllServices { get; private set; } = new();

        public static readonly string WebUrl = Environment.GetEnvironmentVariable("VELRANO_WEB_URL") ?? "https://www.devstack.example";
        /// <summary>
        /// Both URLs are read once at type initialization. The default API URL is built from
        /// WebUrl, which is declared above and so initialized first.
        /// </summary>
        public static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("VELRANO_API_URL") ?? WebUrl + "/api/v1";

        public static class ApiEndpoints
        {
            /// <summary>
            /// Endpoint strings are fixed when ApiEndpoints is first touched. Later environment
            /// changes have no effect.
            /// </summary>
            public static readonly string Package = ApiBaseUrl + "/package";
            public static readonly string User = ApiBaseUrl + "/user";
            public static readonly string Version = ApiBaseUrl + "/version";
            public static readonly string Ping = ApiBaseUrl + "/ping";

            // Subscription related API endpoints
            public static readonly string GetSubscription = ApiBaseUrl + "/subscription/get";

            public static readonly string ExchangeToken = ApiBaseUrl + "/exchangetoken";
            public static readonly string GetLicense = ApiBaseUrl + "/license/get";

            public static readonly string Logout = ApiBaseUrl + "/logout";

            // Subscription-based license signing endpoints
            public static readonly string SignLicense = ApiBaseUrl + "/subscription/license/sign";
            public static readonly string SignLicenseV4 = ApiBaseUrl + "/subscription/license/v4/sign";
        }

        public void RefreshServiceList()
        {
            var originalList = AllServices;

            var newList = new List<ServiceItemModel>(DatabaseHelper.GetAllServices());

            if (originalList != null)
            {
                foreach (var service in newList)
                {
                    // Entries are matched on ServiceName plus MajorVersion. Download details
                    // resolved earlier survive a reload; entries with no match keep the database
                    // values.
                    var existing = originalList.FirstOrDefault(item => item.ServiceName == service.ServiceName && item.MajorVersion == service.MajorVersion);

                    if (existing != null)
                    {
                        service.DownloadUrl = existing.DownloadUrl;
                        service.FileName = existing.FileName;
                        service.DownloadHash = existing.DownloadHash;
                    }

                }
            }

            // The whole list is replaced rather than mutated. Anyone holding the old reference
            // keeps the old contents.
            AllServices = newList;
        }

        private AppSettings()
        {
            AllServices = new List<ServiceItemModel>(DatabaseHelper.GetAllServices());
        }

        public static AppSettings Instance
        {
            get
            {
                // Created lazily on first access, and the constructor loads services from the
                // database at that point. This check-and-assign has no lock.
                _instance ??= new AppSettings();

                return _instance;
            }
        }

        /// <summary>
        /// Resolved to an absolute path under the application's base directory.
        /// </summary>
        public static string basePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, Constant.VelraNoAppName));

        public static bool DebugOpen = false;

        public static readonly DateTime ExpirationDate = new DateTime(2025, 10, 1);

        public static partial class Constant
        {
            public const string AiGatewayMinVersion = "1.30.9";

            public const string AiGatewayStatsSummaryFilterMinVersion = "1.29.0";
        }
    }

    /// <summary>
    /// Frozen access token plus a unique binding for the retained server/CA context that
    /// issued or proved it. An empty token remains a valid local logged-out binding so
    /// certificate state observed while no subscriber exists can close independently.
    /// </summary>
    public readonly record struct AuthCredential(int Generation, string? Token)
    {
        public const string AnonymousOwner = "anonymous";

        public bool IsAuthenticated => !string.IsNullOrEmpty(Token);

        /// <summary>Collision-resistant persisted authority. Never the token, and never
        /// ordinal: it remains stable across a safe empty<->token lifecycle, while still
        /// separating subscribers in different credential groups.</summary>
        public string Owner => OwnerOf(Token);

        /// <summary>Retained-pair authority. It intentionally includes empty tokens but
        /// never the token; the digest gives filesystem keys a fixed heap footprint.</summary>
        public static string OwnerOf(string? token)
            => string.IsNullOrEmpty(token)
                ? AnonymousOwner
                : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant();

        /// <summary>
        /// Generation -1 is below the counter's starting value of 0, which is only ever
        /// incremented. So this credential does not match a live generation.
        /// </summary>
        public static AuthCredential Anonymous { get; } = new(-1, string.Empty);

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("AuthCredential { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Generation = ");
            builder.Append(Generation.ToString());
            builder.Append(", Token = ");
            builder.Append(Token);
            builder.Append(", IsAuthenticated = ");
            builder.Append(IsAuthenticated.ToString());
            builder.Append(", Owner = ");
            builder.Append(Owner);
            return true;
        }
    }

    /// <summary>
    /// Single authority for the API token observed by the entire application.
    /// Capture returns an immutable value: later login/logoff events advance and
    /// publish a new generation without changing work in flight.
    /// </summary>
    public static class AuthSession
    {
        private static readonly object sync = new();
        /// <summary>
        /// Lock order is always transitionSync then sync. Code holding sync must not take
        /// transitionSync, or it can deadlock against a transition waiting for sync.
        /// </summary>
        private static readonly object transitionSync = new();
        private static int generation;

        public static AuthCredential Capture()
        {
            // A null ApiToken is stored as an empty string so that ordinal comparisons against
            // captured tokens stay consistent.
            lock (sync)
                return new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty);
        }

        public static int Generation
        {
            get
            {
                lock (sync) return generation;
            }
        }

        public static string CurrentOwner
        {
            get
            {
                lock (sync)
                    return AuthCredential.OwnerOf(AppSettings.Instance.ApiToken);
            }
        }

        /// <summary>Compatibility predicate only. New protected reads/writes use
        /// WithSessionLock or CommitIfCurrent so their individual checks cannot be
        /// detached from the operation they justify.</summary>
        public static bool IsCurrent(AuthCredential credential)
        {
            lock (sync)
                return credential.Generation == generation
                    && string.Equals(
                        credential.Token,
                        AppSettings.Instance.ApiToken ?? string.Empty,
                        StringComparison.Ordinal);
        }

        public static int Invalidate()
        {
            // Implicit invalidation is still a transition: another path may be
            // unlocking, storing, or clearing protected state and must exclude readers.
            lock (transitionSync)
            lock (sync)
                return ++generation;
        }

        public static AuthCredential InvalidateAndCapture()
        {
            // The returned credential names the store era that survived the transition.
            // Later generation-only invalidations advance it again before another reader
            // can observe a superseding token, preserving current read/clear behavior.
            lock (transitionSync)
            lock (sync)
            {
                // Only the generation changes; the token stays. Earlier captures then fail
                // IsCurrent and CommitIfCurrent even though their token still matches.
                generation++;
                return new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty);
            }
        }

        /// <summary>
        /// The body runs while sync is held, so no transition can change the token or generation
        /// while it runs. It must not call Invalidate, Transition or PersistIfCurrent from another
        /// thread and wait for them.
        /// </summary>
        public static T WithSessionLock<T>(Func<AuthCredential, T> body)
        {
            lock (sync)
                return body(new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty));
        }

        public static void WithSessionLock(Action<AuthCredential> body)
        {
            lock (sync)
                body(new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty));
        }

        public static bool CommitIfCurrent(AuthCredential credential, Action commit)
        {
            lock (sync)
            {
                if (credential.Generation != generation
                    || !string.Equals(credential.Token, AppSettings.Instance.ApiToken ?? string.Empty, StringComparison.Ordinal))
                    return false;

                commit();
                return true;
            }
        }

        public static bool PersistIfCurrent(AuthCredential credential, Func<bool> persist)
        {
            lock (transitionSync)
            {
                // IsCurrent takes sync inside transitionSync, which keeps the lock order. The
                // check and the persist happen with no transition between them.
                if (!IsCurrent(credential))
                    return false;

                // The boundary lock covers both the freshness test and the write.
                // A concurrent Login/Logout must wait rather than letting old-token
                // bytes land in the epoch that follows the transition.
                return persist();
            }
        }

        public static void PurgeUnderPersistLock(Action purge)
        {
            lock (transitionSync)
                purge();
        }

        /// <summary>
        /// Complete the real token mutation while every session-bound persister is
        /// excluded. Callers may perform their UI/boundary work here, but must not call
        /// another AuthSession transition within this callback.
        /// </summary>
        public static bool TryTransitionIfCurrent(
            AuthCredential credential,
            string? nextToken,
            out AuthCredential previous,
            out AuthCredential next,
            Action<AuthCredential, AuthCredential>? withinBoundary = null,
            Action<AuthCredential, AuthCredential>? afterBoundary = null)
        {
            lock (transitionSync)
            {
                lock (sync)
                {
                    // On mismatch nothing is mutated, no callback or purge runs, and both out
                    // values are default (Generation 0, null Token).
                    if (credential.Generation != generation
                        || !string.Equals(
                            credential.Token,
                            AppSettings.Instance.ApiToken ?? string.Empty,
                            StringComparison.Ordinal))
                    {
                        previous = default;
                        next = default;
                        return false;
                    }

                    previous = new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty);
                    // The generation advances even when nextToken equals the current token. Every
                    // credential captured earlier becomes stale.
                    generation++;
                    AppSettings.Instance.ApiToken = nextToken ?? string.Empty;
                    next = new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty);

                    // Performed before any persister can pass through transitionSync.
                    withinBoundary?.Invoke(previous, next);
                }

                // The purge runs after sync is released but while transitionSync is still held, so
                // PersistIfCurrent cannot write under the new owner until the old owner's cache is
                // gone. afterBoundary always sees the purged store.
                PurgeEntitlementStoreIfOwnerChanged(previous, next);
                afterBoundary?.Invoke(previous, next);
                return true;
            }
        }

        /// <summary>Logout/session-cleanup transition that never resurrects a stale login failure.</summary>
        public static AuthCredential Transition(
            string? nextToken,
            Action<AuthCredential, AuthCredential>? withinBoundary = null,
            Action<AuthCredential, AuthCredential>? afterBoundary = null)
        {
            lock (transitionSync)
            {
                AuthCredential previous;
                AuthCredential next;
                lock (sync)
                {
                    previous = new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty);
                    generation++;
                    AppSettings.Instance.ApiToken = nextToken ?? string.Empty;
                    next = new AuthCredential(generation, AppSettings.Instance.ApiToken ?? string.Empty);

                    // Performed before any persister can pass through transitionSync.
                    withinBoundary?.Invoke(previous, next);
                }

                PurgeEntitlementStoreIfOwnerChanged(previous, next);
                afterBoundary?.Invoke(previous, next);
                return next;
            }
        }

        private static void PurgeEntitlementStoreIfOwnerChanged(AuthCredential previous, AuthCredential next)
        {
            // Empty token<->token is the normal safe lifecycle and must preserve the
            // independent subscriber store. A non-empty account switch purges before
            // either session state callback can observe or await the replacement.
            if (string.Equals(previous.Owner, next.Owner, StringComparison.Ordinal))
                return;

            VelraNo.Services.Entitlement.EntitlementStore.Shared.PurgePersistedCacheAndResetObservableState();
        }
    }

    // Back-compatible adapter for existing helpers; state and invalidation source
    // are AuthSession, not an independently mutated counter.
    public static class AuthSessionGeneration
    {
        public static int Current => AuthSession.Generation;
        public static int Invalidate() => AuthSession.Invalidate();
        /// <summary>
        /// Compares only the generation, not the token, unlike AuthSession.IsCurrent.
        /// </summary>
        public static bool IsStillValid(int captured) => Current == captured;
    }
}
