/*
 * Manages the signed-in session and the cached user and subscription state built on it. Session
 * changes go through AuthSession transitions whose callbacks reset the shared UserDetailsModel and
 * SubscriptionModel singletons and clear caches and stored settings; afterwards the gateway
 * license of the replaced credential is revoked. Network refreshes capture a credential first,
 * await the request, and apply the reply only if that credential is still current, so a sign-out
 * or account switch during an await drops the late reply. User and subscription snapshots are
 * stored as versioned, owner-tagged JSON and read back only for the matching owner. A file-backed
 * degraded flag, together with stored refresh times and an in-memory failure counter, decides
 * whether the next launch restores the session and when it revalidates.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.ReferenceMessages;
using VelraNo.ApiClient.Models;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Services.Entitlement;
using VelraNo.Utils;

namespace VelraNo.ApiClient;

/// <summary>
/// Every member is static, so the failure counter, the cleanup flag and the request hooks are
/// process-wide and shared by every caller.
/// </summary>
public class LoginController
{
    /// <summary>
    /// Internal hooks that, when non-null, replace the API calls in GetUserInfo, GetSubscribeInfo
    /// and ExchangeToken; each is read once into a local, so the null check and the call see the
    /// same delegate.
    /// </summary>
    internal static Func<AuthCredential, Task<ApiResponse<UserDetailsModel>>>? UserInfoRequestOverride;
    internal static Func<AuthCredential, Task<ApiResponse<SubscriptionModel>>>? SubscribeInfoRequestOverride;
    internal static Func<string, int, Task<ApiResponse<ExchangeTokenModel>>>? ExchangeTokenRequestOverride;
    /// <summary>
    /// When set, replaces the default marker location under the application data folder;
    /// DegradedMarkerPath reads it on every access.
    /// </summary>
    internal static Func<string>? DegradedMarkerPathOverride;

    private const string DegradedMarkerFileName = "session-cleanup-degraded.marker";
    /// <summary>
    /// Setting key holding the round-trip text of the last VIP entitlement refresh attempt;
    /// ReadLastRefreshAttempt reads it and ReturnEntitlementStateToInitialForFailedClockIntegrity
    /// empties it.
    /// </summary>
    private const string EntitlementScheduleStateKey = "v4_entitlement_schedule_last_refreshed_at";
    /// <summary>
    /// Setting key for the last non-VIP revalidation time; an empty or missing value makes
    /// ShouldRevalidateNonVip return true.
    /// </summary>
    internal const string LastSuccessfulValidationAtKey = "nonvip_last_validated_at";

    private static readonly DialogService _dialogService = new DialogService();
    /// <summary>
    /// The store resolves its path through a lambda rather than a fixed string, so setting
    /// DegradedMarkerPathOverride after this field is created still redirects where the marker
    /// lives.
    /// </summary>
    private static readonly PersistentDegradedFlag _sessionCleanupFlag =
        new PersistentDegradedFlag(new FileDegradedMarkerStore(() => DegradedMarkerPath), "session-cleanup");
    /// <summary>
    /// Window in which a recorded non-VIP validation suppresses another: validated 23 hours ago
    /// skips, 25 hours ago revalidates.
    /// </summary>
    private static readonly TimeSpan LazyEntitlementRefreshInterval = TimeSpan.FromHours(24);
    /// <summary>
    /// Consecutive failed VIP validations; RecordValidationResult resets it to 0 on success, and
    /// two or more make EvaluateHealth report Abnormal.
    /// </summary>
    private static int _failedValidationCount;

    private static string DegradedMarkerPath
    {
        get
        {
            Func<string>? pathOverride = DegradedMarkerPathOverride;
            if (pathOverride == null)
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    Constants.VelraNoDir,
                    DegradedMarkerFileName
                );
            }
            return pathOverride();
        }
    }

    /// <summary>
    /// Passes a predicate over the marker payload's Resolved value to the flag's check;
    /// SetTokenFromDbAsync refuses to restore a session while this is true.
    /// </summary>
    internal static bool IsSessionCleanupDegraded =>
        _sessionCleanupFlag.IsDegraded(payload => payload.Resolved);

    /// <summary>
    /// Closes the attempt opened by BeginSessionCleanupAttempt: a failure marks the flag degraded
    /// so the next launch declines restore, and a success finishes the attempt.
    /// </summary>
    internal static void CompleteSessionCleanupAttempt(bool succeeded)
    {
        if (!succeeded)
        {
            _sessionCleanupFlag.MarkDegraded();
            return;
        }

        // Unresolved means the cleanup itself worked but the marker could not be cleared, so the
        // user is asked to restart.
        if (_sessionCleanupFlag.FinishAttempt(null) == DegradedMarkerResolution.Unresolved)
        {
            DebugLog.Log("Session cleanup marker could not be resolved",
                "LoginController.cs:CompleteSessionCleanupAttempt", LogLevel.Env);
            // Not awaited, so the cleanup callback that called this keeps running without waiting
            // for the message.
            GlobalMessageService.ShowAsync(
                "Sign-in data could not be fully cleared. Please restart the application.");
        }
    }

    private static bool BeginSessionCleanupAttempt()
    {
        return _sessionCleanupFlag.BeginAttempt();
    }

    /// <summary>
    /// Apply an authenticated session. When persistence of the new token fails, the previous
    /// credential is restored if still current; otherwise the session is cleared.
    /// </summary>
    public static async Task<SessionApplyResult> ApplyAuthenticatedSessionAsync(string token, bool persist = true)
    {
        // Null is treated like empty, which signs out instead of applying a session.
        string newToken = token ?? string.Empty;
        if (string.IsNullOrEmpty(newToken))
        {
            // Signing out through an empty token still reports Applied, carrying the credential
            // that was cleared.
            AuthCredential cleared = await InvalidateAuthenticatedSessionAsync();
            return new SessionApplyResult(SessionApplyOutcome.Applied, cleared);
        }

        bool accountChanged = false;
        SessionApplyOutcome outcome = SessionApplyOutcome.Applied;
        AuthCredential? resulting = null;
        bool sessionCleared = false;

        // Both callbacks write to the locals above, so the outcome, any rolled-back or cleared
        // credential and the account-change flag are all known after Transition returns.
        AuthCredential oldCredential = AuthSession.Transition(newToken,
            (previous, _) =>
            {
                // Only a different token replacing an authenticated one counts as an account
                // change; going from anonymous to signed in, or reapplying the same token, does
                // not.
                accountChanged = previous.IsAuthenticated &&
                                 !string.Equals(previous.Token, newToken, StringComparison.Ordinal);
                if (accountChanged)
                {
                    DebugLog.Log("Authenticated account changed — clearing cached entitlement",
                        "LoginController.cs:ApplyAuthenticatedSessionAsync", LogLevel.Env);
                }
            },
            (previous, next) =>
            {
                // With persist false, used when restoring from the database, nothing is written
                // and this failure branch cannot be entered.
                if (persist && !DatabaseHelper.TryUpsertSetting(Constants.SessionTokenKey, newToken))
                {
                    // First tries to swap back to the previous token, but only if the new
                    // credential is still current; on success the caller gets StorageFailure with
                    // the restored credential.
                    if (AuthSession.TryTransitionIfCurrent(next, previous.Token, out _, out AuthCredential rolledBack, null, null))
                    {
                        resulting = rolledBack;
                        outcome = SessionApplyOutcome.StorageFailure;
                        return;
                    }

                    // Rollback failed because the session has already moved on; if another token
                    // is now current, this attempt is Stale and nothing else is touched.
                    AuthCredential current = AuthSession.Capture();
                    if (!string.Equals(current.Token, newToken, StringComparison.Ordinal))
                    {
                        outcome = SessionApplyOutcome.Stale;
                        return;
                    }

                    DebugLog.Log("Failed to persist session token — clearing session",
                        "LoginController.cs:ApplyAuthenticatedSessionAsync", LogLevel.Env);
                    // The new token is still current but can neither be stored nor rolled back, so
                    // the session is cleared fully, keeping memory in line with what a restart
                    // would restore.
                    resulting = AuthSession.Transition(string.Empty,
                        (_, _) => ResetUserSubscriptionInit(), (_, _) => ClearSessionStorage());
                    sessionCleared = true;
                    outcome = SessionApplyOutcome.StorageFailure;
                    return;
                }

                // Reapplying the same account keeps the gateway and entitlement caches.
                if (!accountChanged)
                {
                    return;
                }

                AiGatewayLicensePusher.ClearCacheWithinSessionBoundary();
                EntitlementStore.Shared.ClearCache();
            });

        if (outcome != SessionApplyOutcome.Applied)
        {
            // Falls back to the pre-transition credential when neither rollback nor clearing
            // produced one, as in the Stale case.
            AuthCredential result = resulting ?? oldCredential;
            if (sessionCleared)
            {
                // Only the full clear tells listeners the user is logged out; rollback and stale
                // cases keep the visible state.
                WeakReferenceMessenger.Default.Send(new LoginStateChangedMessage { IsLoggedIn = false });
            }
            DebugLog.Log($"Authenticated session was not applied: {outcome}",
                "LoginController.cs:ApplyAuthenticatedSessionAsync", LogLevel.Env);
            return new SessionApplyResult(outcome, result);
        }

        // On the Applied path the gateway license of the previous credential is revoked, and that
        // credential is what the result carries.
        AuthCredential revoked = await RevokeGatewayLicenseAsync(oldCredential);
        return new SessionApplyResult(SessionApplyOutcome.Applied, revoked);
    }

    /// <summary>
    /// Returns its argument unchanged so callers can chain it; the revocation outcome is only
    /// logged, and NotAttempted is not logged at all.
    /// </summary>
    private static async Task<AuthCredential> RevokeGatewayLicenseAsync(AuthCredential credential)
    {
        AiGatewayLicensePushOutcome revocation =
            await AiGatewayLicensePusher.RevokeGatewayLicenseAsync(credential);
        if (revocation != AiGatewayLicensePushOutcome.NotAttempted)
        {
            DebugLog.Log(
                $"Authenticated user changed: gateway license revocation outcome {revocation}. " +
                "VIP gateway features are being re-evaluated with the new account.",
                "LoginController.cs:RevokeGatewayLicenseAsync",
                LogLevel.Env);
        }
        return credential;
    }

    private static bool ClearPersistedSnapshots()
    {
        // Both writes run even when the first fails, and the non-short-circuit & below combines
        // them, so one failure never leaves the other snapshot behind.
        bool userCleared = DatabaseHelper.TryUpsertSetting(Constants.SessionKeyUser, "");
        bool subscriptionCleared = DatabaseHelper.TryUpsertSetting(Constants.SessionKeySubscribe, "");
        if (!userCleared)
        {
            DebugLog.Log("Failed to clear stored user snapshot",
                "LoginController.cs:ClearPersistedSnapshots", LogLevel.Env);
        }
        if (!subscriptionCleared)
        {
            DebugLog.Log("Failed to clear stored subscription snapshot",
                "LoginController.cs:ClearPersistedSnapshots", LogLevel.Env);
        }
        return userCleared & subscriptionCleared;
    }

    /// <summary>
    /// Clears the active password session without changing anonymous environment state.
    /// </summary>
    public static Task<AuthCredential> InvalidateAuthenticatedSessionAsync()
    {
        // Unconditional sign-out: the transition resets the models and storage, listeners are told
        // the user logged out, and the returned task revokes the previous credential's gateway
        // license and yields that credential.
        AuthCredential credential = AuthSession.Transition(string.Empty,
            (_, _) => ResetUserSubscriptionInit(), (_, _) => ClearSessionStorage());
        WeakReferenceMessenger.Default.Send(new LoginStateChangedMessage { IsLoggedIn = false });
        return RevokeGatewayLicenseAsync(credential);
    }

    /// <summary>
    /// Compare-and-clear: signs out only if the given credential is still current, returning the
    /// replaced credential, or null when another session has taken over, so a late failure of an
    /// old request cannot sign out a newer login.
    /// </summary>
    public static async Task<AuthCredential?> InvalidateIfCurrentAsync(AuthCredential credential)
    {
        if (!AuthSession.TryTransitionIfCurrent(credential, string.Empty,
                out _, out AuthCredential previous,
                (_, _) => ResetUserSubscriptionInit(),
                (_, _) => ClearSessionStorage()))
        {
            return null;
        }
        WeakReferenceMessenger.Default.Send(new LoginStateChangedMessage { IsLoggedIn = false });
        await RevokeGatewayLicenseAsync(previous);
        return previous;
    }

    /// <summary>
    /// Maps a classified API failure to a session action and returns true only when this call
    /// signed out the current session. Unauthenticated clears the session if the credential is
    /// still current; Forbidden notifies but keeps the session; any other kind only logs.
    /// </summary>
    public static async Task<bool> HandleAuthFailureAsync(
        AuthFailureKind kind, AuthCredential credential, string context, int statusCode)
    {
        switch (kind)
        {
            case AuthFailureKind.Unauthenticated:
                AuthCredential? invalidated = await InvalidateIfCurrentAsync(credential);
                bool invalidatedCurrent = invalidated.HasValue;
                DebugLog.Log(
                    $"{context} returned {statusCode}; {(invalidatedCurrent ? "invalidating current session" : "credential is stale")}",
                    "LoginController.cs:HandleAuthFailureAsync", LogLevel.Env);
                if (invalidatedCurrent)
                {
                    // Notifies only when this call actually signed out, not when the failing
                    // credential was already stale.
                    AuthFailureNotifier.Notify(AuthFailureKind.Unauthenticated, context);
                }
                return invalidatedCurrent;
            case AuthFailureKind.Forbidden:
                DebugLog.Log(
                    $"{context} returned logged-out authority fact {statusCode}; preserving visible state without entitlement refresh",
                    "LoginController.cs:HandleAuthFailureAsync", LogLevel.Env);
                AuthFailureNotifier.Notify(AuthFailureKind.Forbidden, context);
                return false;
            default:
                DebugLog.Log($"{context} auth check indeterminate ({statusCode}) — no session change",
                    "LoginController.cs:HandleAuthFailureAsync", LogLevel.Env);
                return false;
        }
    }

    /// <summary>
    /// Returns the shared models to the anonymous free state; every path that clears the session
    /// passes this as the transition's first callback.
    /// </summary>
    private static void ResetUserSubscriptionInit()
    {
        UserDetailsModel.Instance.Name = "";
        UserDetailsModel.Instance.Email = "";
        UserDetailsModel.Instance.Avatar = "";
        UserDetailsModel.Instance.CreatedAt = null;
        UserDetailsModel.Instance.LastLoginAt = null;
        UserDetailsModel.Instance.IsUserLogin = false;
        SubscriptionModel.Instance.Plan = "ralnevel";
        SubscriptionModel.Instance.IsUserVIP = false;
        SubscriptionModel.Instance.IsTrial = true;
    }

    /// <summary>
    /// The cleanup attempt is recorded before anything is erased, and CompleteSessionCleanupAttempt
    /// closes it with the combined result. Caches go first, then the token, then both snapshots,
    /// and each write is attempted even after an earlier one fails.
    /// </summary>
    private static void ClearSessionStorage()
    {
        bool attemptStarted = BeginSessionCleanupAttempt();
        AiGatewayLicensePusher.ClearCacheWithinSessionBoundary();
        EntitlementStore.Shared.ClearCache();
        bool tokenCleared = DatabaseHelper.TryUpsertSetting(Constants.SessionTokenKey, "");
        if (!tokenCleared)
        {
            DebugLog.Log("Failed to clear stored session token",
                "LoginController.cs:ClearSessionStorage", LogLevel.Env);
        }
        bool snapshotsCleared = ClearPersistedSnapshots();
        bool cleared = tokenCleared & snapshotsCleared;
        // A failed cleanup whose attempt could not be recorded leaves nothing to block the next
        // restore, so the case is at least logged.
        if (!cleared && !attemptStarted)
        {
            DebugLog.Log("Session cleanup failed and no cleanup attempt could be recorded",
                "LoginController.cs:ClearSessionStorage", LogLevel.Env);
        }
        CompleteSessionCleanupAttempt(cleared);
    }

    /// <summary>
    /// Trades a one-time token and user id for a session token and applies it with persistence.
    /// Returns null when the request throws, returns null, reports Message "fail" or has no data;
    /// otherwise returns the apply result, which may itself be a storage failure or stale.
    /// </summary>
    public static async Task<SessionApplyResult?> ExchangeToken(string onetimeToken, int userId)
    {
        DebugLog.Log("Exchanging one-time token for session token",
            "LoginController.cs:ExchangeToken", LogLevel.Env);

        // The signature hashes the one-time token, user id, installation Uid and a fixed salt in
        // that order; the payload sends the same first three fields joined by '|' with the
        // signature last.
        string signature = RsaOaepHelper.Md5Hash(
            onetimeToken + userId.ToString() + AppSettings.Instance.Uid + "<exchange-token-salt>");
        string payload = $"{userId.ToString()}|{onetimeToken}|{AppSettings.Instance.Uid}|{signature}";
        string url = "auth/exchange-token?payload=" + payload;

        ApiResponse<ExchangeTokenModel> response;
        try
        {
            Func<string, int, Task<ApiResponse<ExchangeTokenModel>>>? requestOverride = ExchangeTokenRequestOverride;
            if (requestOverride != null)
            {
                // The override receives only the token and user id, not the URL built above.
                response = await requestOverride(onetimeToken, userId);
            }
            else
            {
                response = await ApiRequestManager.Shared.RequestWithSystemInfoAsync<ExchangeTokenModel>(
                    url, null, true, null);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log("Token exchange request failed: " + ex.GetType().Name,
                "LoginController.cs:ExchangeToken", LogLevel.Env);
            return null;
        }

        // Any of these failures returns before the session is touched.
        if (response == null || response.Message == "fail" || response.Data == null)
        {
            return null;
        }

        // The session token comes from the reply, not from the one-time token.
        SessionApplyResult result = await ApplyAuthenticatedSessionAsync(response.Data.Token, true);
        DebugLog.Log(
            result.Succeeded
                ? "Token exchange completed and session applied"
                : $"Token exchange completed but session was not applied: {result.Outcome}.",
            "LoginController.cs:ExchangeToken", LogLevel.Env);
        return result;
    }

    public static async Task<ApiResponse<UserDetailsModel>> GetUserInfo()
    {
        DebugLog.Log("Requesting user info",
            "LoginController.cs:GetUserInfo", LogLevel.Env);

        // Captured before the await so the reply is tied to the credential that made the request.
        AuthCredential credential = AuthSession.Capture();
        string url = "user/info";
        ApiResponse<UserDetailsModel> response;
        Func<AuthCredential, Task<ApiResponse<UserDetailsModel>>>? requestOverride = UserInfoRequestOverride;
        if (requestOverride != null)
        {
            response = await requestOverride(credential);
        }
        else
        {
            response = await ApiRequestManager.Shared.RequestWithSystemInfoAsync<UserDetailsModel>(
                url, null, false, credential);
        }

        // Non-null data counts as success: the profile is marked logged in and copied into the
        // shared model only if the credential is still current, otherwise the reply is dropped as
        // stale.
        if (response != null && response.Data != null)
        {
            DebugLog.Log(
                AuthSession.CommitIfCurrent(credential, () =>
                {
                    response.Data.IsUserLogin = true;
                    UserDetailsModel.Instance.SetData(response.Data);
                })
                    ? "User info applied"
                    : "User info ignored for stale credential",
                "LoginController.cs:GetUserInfo", LogLevel.Env);
        }
        else
        {
            // A null response or missing data goes to failure handling; a null response reports
            // status -1.
            await HandleAuthFailureAsync(AuthFailureClassifier.Classify(response), credential,
                "LoginController.cs:GetUserInfo", response?.StatusCode ?? -1);
        }

        // The response is returned even when it was stale, so callers check AuthSession.IsCurrent
        // themselves, as Login and SubscribeInit do.
        return response;
    }

    public static async Task<ApiResponse<SubscriptionModel>> GetSubscribeInfo()
    {
        DebugLog.Log("Requesting subscription info",
            "LoginController.cs:GetSubscribeInfo", LogLevel.Env);

        // Capturing the credential and resetting Plan happen together under the session lock; if
        // the callback never runs, captured stays false and a -1 "Session unavailable" response is
        // returned without a request.
        AuthCredential credential = default;
        bool captured = false;
        AuthSession.WithSessionLock(current =>
        {
            credential = current;
            // Plan is reset before the request; SubscribeInit saves the earlier plan so it can put
            // it back when the request fails.
            SubscriptionModel.Instance.Plan = "ralnevel";
            captured = true;
        });
        if (!captured)
        {
            return new ApiResponse<SubscriptionModel> { StatusCode = -1, Message = "Session unavailable" };
        }

        string url = "user/subscription";
        ApiResponse<SubscriptionModel> response;
        Func<AuthCredential, Task<ApiResponse<SubscriptionModel>>>? requestOverride = SubscribeInfoRequestOverride;
        if (requestOverride != null)
        {
            response = await requestOverride(credential);
        }
        else
        {
            response = await ApiRequestManager.Shared.RequestWithSystemInfoAsync<SubscriptionModel>(
                url, null, true, credential);
        }

        if (response != null && response.Data != null)
        {
            DebugLog.Log(
                AuthSession.CommitIfCurrent(credential, () =>
                {
                    // Any subscription data that arrives is applied with IsUserVIP set true;
                    // IsCurrentUserVIP later narrows this by plan name and period.
                    response.Data.IsUserVIP = true;
                    SubscriptionModel.Instance.SetData(response.Data);
                })
                    ? "Subscription info applied"
                    : "Subscription info ignored for stale credential",
                "LoginController.cs:GetSubscribeInfo", LogLevel.Env);
        }
        else
        {
            await HandleAuthFailureAsync(AuthFailureClassifier.Classify(response), credential,
                "LoginController.cs:GetSubscribeInfo", response?.StatusCode ?? -1);
        }

        return response;
    }

    /// <summary>
    /// Validate the locally restored password session against the authority.
    /// </summary>
    public static async Task<TokenCheckOutcome> CheckToken()
    {
        // NotSignedIn skips the server; Invalidated means failure handling during GetUserInfo
        // cleared IsUserLogin; Valid means data came back; Indeterminate means no data arrived but
        // the user is still logged in, as after a Forbidden or network result.
        DebugLog.Log("Checking restored authentication session with authority",
            "LoginController.cs:CheckToken", LogLevel.Env);

        if (!UserDetailsModel.Instance.IsUserLogin)
        {
            return TokenCheckOutcome.NotSignedIn;
        }

        var userInfo = await GetUserInfo();
        // IsUserLogin is read again after the await because HandleAuthFailureAsync may have reset
        // it through the session transition.
        if (!UserDetailsModel.Instance.IsUserLogin)
        {
            DebugLog.Log("Authority rejected restored authenticated session",
                "LoginController.cs:CheckToken", LogLevel.Env);
            GlobalMessageService.ShowAsync("Login Verification Failed, https://account.example");
            return TokenCheckOutcome.Invalidated;
        }

        if (userInfo?.Data is not null)
        {
            return TokenCheckOutcome.Valid;
        }

        return TokenCheckOutcome.Indeterminate;
    }

    /// <summary>
    /// Wraps the model JSON in a versioned envelope tagged with the credential's owner and writes
    /// it only if that credential is still current; false means stale or a failed write.
    /// </summary>
    private static bool SaveUserInfo(string key, AuthCredential p, string userJson)
    {
        var json = JsonSerializer.Serialize(new SessionSnapshot
        {
            Version = SessionSnapshot.CurrentVersion,
            Owner = p.Owner,
            Snapshot = userJson
        });
        return AuthSession.PersistIfCurrent(p, () => DatabaseHelper.TryUpsertSetting(key, json));
    }

    /// <summary>
    /// Absent covers empty, null and undecodable settings; Legacy is a payload with none of the
    /// envelope fields set; Rejected is a wrong version, a missing or foreign owner, or a missing
    /// snapshot.
    /// </summary>
    internal enum SnapshotReadStatus
    {
        Absent = 0,
        Valid = 1,
        Legacy = 2,
        Rejected = 3,
    }

    private static (SnapshotReadStatus Status, string? Snapshot) ReadSnapshot(
        string key, string currentOwner)
    {
        var item = DatabaseHelper.GetSettingItemByName(key);
        string? content = item?.Value;
        if (string.IsNullOrEmpty(content))
        {
            return (SnapshotReadStatus.Absent, null);
        }

        try
        {
            var snapshot = JsonSerializer.Deserialize<SessionSnapshot>(content);
            if (snapshot == null)
            {
                return (SnapshotReadStatus.Absent, null);
            }

            // An older plain model JSON carries none of the envelope properties, so
            // System.Text.Json ignores its fields and yields Version 0 with no Owner and no
            // Snapshot; the content itself is not returned.
            if (snapshot.Version == 0 &&
                string.IsNullOrEmpty(snapshot.Owner) &&
                snapshot.Snapshot == null)
            {
                DebugLog.Log($"Migrating legacy plaintext snapshot {key}",
                    "LoginController.cs:ReadSnapshot", LogLevel.Env);
                return (SnapshotReadStatus.Legacy, null);
            }

            // A snapshot saved under one account is Rejected after signing in as another, because
            // its Owner no longer equals currentOwner.
            if (snapshot.Snapshot == null ||
                snapshot.Version != SessionSnapshot.CurrentVersion ||
                string.IsNullOrEmpty(snapshot.Owner) ||
                !string.Equals(snapshot.Owner, currentOwner, StringComparison.Ordinal))
            {
                DebugLog.Log($"Rejecting stale or wrong-consumer snapshot {key}",
                    "LoginController.cs:ReadSnapshot", LogLevel.Env);
                return (SnapshotReadStatus.Rejected, null);
            }

            return (SnapshotReadStatus.Valid, snapshot.Snapshot);
        }
        catch (JsonException ex)
        {
            // Malformed JSON is reported as Absent instead of being thrown to the caller.
            DebugLog.Log($"Session snapshot {key} payload decode failed: {ex.GetType().Name}",
                "LoginController.cs:ReadSnapshot", LogLevel.Env);
            return (SnapshotReadStatus.Absent, null);
        }
    }

    /// <summary>
    /// Drops the status, so Legacy and Rejected both read as null here.
    /// </summary>
    private static string? ReadSnapshotContent(string key, string currentOwner) =>
        ReadSnapshot(key, currentOwner).Snapshot;

    /// <summary>
    /// Marks the user logged in and serializes the profile under the credential check, then stores
    /// it; returns false when the credential is stale or the write fails, and callers stop their
    /// refresh chain in both cases.
    /// </summary>
    internal static bool CommitUser(AuthCredential p)
    {
        string? userJson = null;
        if (!AuthSession.CommitIfCurrent(p, () =>
        {
            UserDetailsModel.Instance.IsUserLogin = true;
            userJson = JsonSerializer.Serialize(UserDetailsModel.Instance);
        }) || userJson == null)
        {
            DebugLog.Log("Skipped login snapshot storage for stale credential",
                "LoginController.cs:CommitUser", LogLevel.Env);
            return false;
        }

        if (!SaveUserInfo(Constants.SessionKeyUser, p, userJson))
        {
            DebugLog.Log("Storage full — failed to store user info",
                "LoginController.cs:CommitUser", LogLevel.Env);
            return false;
        }

        DebugLog.Log("User info stored successfully",
            "LoginController.cs:CommitUser", LogLevel.Env);
        return true;
    }

    /// <summary>
    /// Like CommitUser for the subscription, but returns nothing; a stale credential leaves
    /// subscriptionJson null and skips saving.
    /// </summary>
    private static void CommitSubscription(AuthCredential p)
    {
        string? subscriptionJson = null;
        AuthSession.CommitIfCurrent(p, () =>
        {
            subscriptionJson = JsonSerializer.Serialize(SubscriptionModel.Instance);
        });
        if (subscriptionJson == null)
        {
            return;
        }
        if (!SaveUserInfo(Constants.SessionKeySubscribe, p, subscriptionJson))
        {
            DebugLog.Log("Storage full — failed to store subscription info",
                "LoginController.cs:CommitSubscription", LogLevel.Env);
            return;
        }
        DebugLog.Log("Subscription info stored successfully",
            "LoginController.cs:CommitSubscription", LogLevel.Env);
    }

    /// <summary>
    /// Full sign-in after a token is set: clears the login and VIP flags under the lock, fetches
    /// user info, and, if the credential is still current, commits the user, fetches and commits
    /// the subscription, then refreshes and pushes the gateway license.
    /// </summary>
    public static async Task Login()
    {
        DebugLog.Log("Starting login process",
            "LoginController.cs:Login", LogLevel.Env);

        var credential = default(AuthCredential);
        AuthSession.WithSessionLock(captured =>
        {
            credential = captured;
            UserDetailsModel.Instance.IsUserLogin = false;
            SubscriptionModel.Instance.IsUserVIP = false;
        });
        ApiResponse<UserDetailsModel>? res = await GetUserInfo();

        // Success needs both data and a current credential; staleness is checked next so a session
        // change is never reported to the user as a failed verification.
        if (res?.Data is not null && AuthSession.IsCurrent(credential))
        {
            DebugLog.Log("User info refreshed and persisted successfully",
                "LoginController.cs:Login", LogLevel.Env);

            // Returns quietly because CommitUser has already logged the reason.
            if (!CommitUser(credential))
            {
                return;
            }

            await GetSubscribeInfo();
            CommitSubscription(credential);
            await AiGatewayLicensePusher.RefreshAndPushAsync(credential, true);
        }
        else if (!AuthSession.IsCurrent(credential))
        {
            DebugLog.Log("Login completion ignored because the frozen credential is stale",
                "LoginController.cs:Login", LogLevel.Env);
        }
        else
        {
            DebugLog.Log("Login verification failed — credentials cleared",
                "LoginController.cs:Login", LogLevel.Env);
            var mag = LanguageManager.GetTranslatedText("Verification Failed.");
            var err = LanguageManager.GetTranslatedText("Login Verification Failed, https://account.example");
            await _dialogService.ShowError(err, mag, null);
        }
    }

    /// <summary>
    /// Same as InvalidateAuthenticatedSessionAsync, discarding the returned credential.
    /// </summary>
    public static async Task Logout()
    {
        DebugLog.Log("Server returned not logged in — clearing local state",
            "LoginController.cs:Logout", LogLevel.Env);

        await InvalidateAuthenticatedSessionAsync();
    }

    /// <summary>
    /// Launch-time validation. An untrusted clock stops it before any check, and signed-out users
    /// are skipped. VIP users refresh when either the subscription check or the entitlement
    /// schedule is due and record the result; non-VIP users refresh at most once per 24 hours. A
    /// successful refresh is followed by an expiry check of the entitlement credential.
    /// </summary>
    public static async Task ValidateLoginAndSubscription()
    {
        DebugLog.Log("Begin authentication and subscription setup",
            "LoginController.cs:ValidateLoginAndSubscription", LogLevel.Env);

        ClockIntegrityProbe.Shared.Observe("ValidateLoginAndSubscription");
        if (!ClockIntegrityProbe.Shared.IsClockTrusted)
        {
            await RejectUntrustedClockAsync();
            return;
        }

        if (!UserDetailsModel.Instance.IsUserLogin)
        {
            return;
        }

        // Captured before any await, so the expiry check afterwards applies only to this
        // credential.
        AuthCredential vipCredential = AuthSession.Capture();
        bool vipRefreshed = false;
        // IsCurrentUserVIP can itself downgrade the plan or queue a recheck and save the
        // subscription.
        if (IsCurrentUserVIP())
        {
            DebugLog.Log("VIP subscription detected — checking if subscription verification needed",
                "LoginController.cs:ValidateLoginAndSubscription", LogLevel.Env);

            // Trials use a 2-day window, paid plans 7 days.
            int vipValidateIntervalDays = SubscriptionModel.Instance.IsTrial ? 2 : 7;

            bool entitlementSoftDue = ShouldRefreshEntitlementNow(DateTimeOffset.UtcNow);

            bool subscriptionSoftDue = false;
            if (SubscriptionModel.Instance.NextCheckAt.HasValue)
            {
                // TimeSpan.Days truncates toward zero: NextCheckAt 3.5 days ahead gives 3, which
                // is due for a paid plan (under 7); a NextCheckAt already past gives zero or less
                // and is always due.
                var vipDaysSinceLastCheck = (SubscriptionModel.Instance.NextCheckAt.Value - DateTime.Now).Days;
                subscriptionSoftDue = vipDaysSinceLastCheck < vipValidateIntervalDays;
            }

            // The non-short-circuit | evaluates both flags; either one triggers the same refresh.
            if (subscriptionSoftDue | entitlementSoftDue)
            {
                DebugLog.Log(subscriptionSoftDue ? "VIP subscription needs immediate check — performing greedy validation"
                                                : "VIP entitlement key needs lazy refresh — validating subscriptions first",
                    "LoginController.cs:ValidateLoginAndSubscription", LogLevel.Env);
                // The attempt time is stored before refreshing, so a failed refresh still advances
                // the schedule gate.
                RecordEntitlementRefreshTime(DateTimeOffset.UtcNow);
                bool success = await SubscribeInit();
                RecordValidationResult(success);
                vipRefreshed = success;
            }
        }
        else if (ShouldRevalidateNonVip())
        {
            DebugLog.Log("Non-VIP session due for revalidation",
                "LoginController.cs:ValidateLoginAndSubscription", LogLevel.Env);
            // Marked before refreshing, so a failed non-VIP refresh is not retried until the
            // 24-hour window has passed.
            MarkNonVipValidated();
            vipRefreshed = await SubscribeInit();
        }

        // Only a successful refresh leads to the expiry check.
        if (vipRefreshed)
        {
            await InvalidateIfEntitlementCredentialExpiredAsync(vipCredential);
        }
    }

    /// <summary>
    /// Returns true after notifying a logged-in user that the clock is untrusted; logged-out users
    /// get false and no messages. The session itself is left unchanged.
    /// </summary>
    internal static Task<bool> RejectUntrustedClockAsync()
    {
        if (!UserDetailsModel.Instance.IsUserLogin)
        {
            return Task.FromResult(false);
        }

        DebugLog.Log("Abnormal system clock detected — terminating VIP initialization",
            "LoginController.cs:RejectUntrustedClockAsync", LogLevel.Env);
        WeakReferenceMessenger.Default.Send(new VipEntitlementChangedMessage());
        AuthFailureNotifier.Notify(AuthFailureKind.EnvironmentUntrusted, "Clock integrity");
        return Task.FromResult(true);
    }

    /// <summary>
    /// Signs out only when the user is logged in, the credential is still current and the
    /// entitlement store reports CredentialExpired at effectiveAt, which defaults to now; returns
    /// true only if this call performed the sign-out.
    /// </summary>
    internal static async Task<bool> InvalidateIfEntitlementCredentialExpiredAsync(
        AuthCredential credential, DateTimeOffset? effectiveAt = null)
    {
        if (!UserDetailsModel.Instance.IsUserLogin)
        {
            return false;
        }

        if (!AuthSession.IsCurrent(credential))
        {
            return false;
        }

        EntitlementCredentialVerdict verdict = EntitlementStore.Shared.CredentialVerdict(
            effectiveAt ?? DateTimeOffset.UtcNow, null, "LoginController");
        if (verdict != EntitlementCredentialVerdict.CredentialExpired)
        {
            DebugLog.Log($"Entitlement credential verdict {verdict}; session unchanged",
                "LoginController.cs:InvalidateIfEntitlementCredentialExpiredAsync", LogLevel.Env);
            return false;
        }

        DebugLog.Log("Entitlement credential expired — invalidating session",
            "LoginController.cs:InvalidateIfEntitlementCredentialExpiredAsync", LogLevel.Env);
        AuthCredential? invalidated = await InvalidateIfCurrentAsync(credential);
        // Null means another session replaced the credential after the check above, so nothing is
        // notified.
        if (!invalidated.HasValue)
        {
            return false;
        }

        AuthFailureNotifier.Notify(AuthFailureKind.Unauthenticated, "Entitlement credential");
        return true;
    }

    /// <summary>
    /// Returns false only when a parseable stored time is not in the future and lies within 24
    /// hours; a missing or unparseable value, a read error, or a stored time 2 hours ahead of now
    /// all revalidate.
    /// </summary>
    internal static bool ShouldRevalidateNonVip()
    {
        try
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            var stored = DatabaseHelper.GetSettingValueByName(LastSuccessfulValidationAtKey);
            if (!string.IsNullOrEmpty(stored) && DateTimeOffset.TryParse(
                    stored, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind, out var lastValidated) &&
                lastValidated <= now && now - lastValidated < LazyEntitlementRefreshInterval)
            {
                return false;
            }
        }
        catch (Exception e)
        {
            DebugLog.Log($"Failed to read last validation time: {e.GetType().Name} — revalidating",
                "LoginController.cs:ShouldRevalidateNonVip", LogLevel.Env);
        }

        return true;
    }

    private static void MarkNonVipValidated()
    {
        // The "R" format writes an RFC 1123 UTC string with whole-second precision, which the
        // invariant-culture parse reads back.
        if (!DatabaseHelper.TryUpsertSetting(LastSuccessfulValidationAtKey,
                DateTimeOffset.UtcNow.ToString("R", System.Globalization.CultureInfo.InvariantCulture)))
        {
            DebugLog.Log("Failed to persist last validation time",
                "LoginController.cs:MarkNonVipValidated", LogLevel.Env);
        }
    }

    /// <summary>
    /// An empty value makes the next ShouldRevalidateNonVip return true.
    /// </summary>
    internal static void ResetNonVipValidation()
    {
        DatabaseHelper.TryUpsertSetting(LastSuccessfulValidationAtKey, string.Empty);
    }

    /// <summary>
    /// Abnormal when PlanStatus is "expired" or "invalid" in any letter case, or after two or more
    /// consecutive failures; otherwise Healthy.
    /// </summary>
    private static EntitlementRefreshHealth EvaluateHealth() =>
        string.Equals(SubscriptionModel.Instance.PlanStatus, "expired", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(SubscriptionModel.Instance.PlanStatus, "invalid", StringComparison.OrdinalIgnoreCase)
            ? EntitlementRefreshHealth.Abnormal
            : _failedValidationCount < 2
                ? EntitlementRefreshHealth.Healthy
                : EntitlementRefreshHealth.Abnormal;

    /// <summary>
    /// Builds a schedule decision from the resolved start time, health and failure count; a
    /// Suppressed cadence never refreshes, otherwise the schedule compares the last recorded
    /// attempt with currentTime.
    /// </summary>
    internal static bool ShouldRefreshEntitlementNow(DateTimeOffset currentTime)
    {
        EntitlementRefreshDecision decision = EntitlementRefreshSchedule.Decide(
            EntitlementRefreshSchedule.ResolveStartAt(
                AiGatewayLicensePusher.MonitorCompletionTime,
                SubscriptionModel.Instance.PlanStartsAt),
            currentTime,
            EvaluateHealth(),
            _failedValidationCount);
        return decision.Cadence != EntitlementRefreshCadence.Suppressed &&
               EntitlementRefreshSchedule.ShouldRefreshNow(
                   ReadLastRefreshAttempt(), currentTime, decision);
    }

    /// <summary>
    /// Returns null for a missing, empty, unparseable or unreadable value; how null is handled is
    /// left to EntitlementRefreshSchedule.ShouldRefreshNow.
    /// </summary>
    private static DateTimeOffset? ReadLastRefreshAttempt()
    {
        try
        {
            var stored = DatabaseHelper.GetSettingValueByName(EntitlementScheduleStateKey);
            if (!string.IsNullOrEmpty(stored) && DateTimeOffset.TryParse(
                    stored, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind, out var parsedUtc))
            {
                return parsedUtc;
            }
        }
        catch (Exception e)
        {
            DebugLog.Log($"Failed to read last entitlement refresh gate: {e.GetType().Name} — gate suppressed",
                "LoginController.cs:ReadLastRefreshAttempt", LogLevel.Env);
        }

        return null;
    }

    /// <summary>
    /// A failed write is only logged; nothing keeps the time in memory, so the next decision reads
    /// the older stored value.
    /// </summary>
    private static void RecordEntitlementRefreshTime(DateTimeOffset time)
    {
        var ok = DatabaseHelper.TryUpsertSetting(EntitlementScheduleStateKey,
            time.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        if (!ok)
        {
            DebugLog.Log("Failed to persist last-entitlement-refresh gate (storage full?) — next launch may re-refresh",
                "LoginController.cs:RecordEntitlementRefreshTime", LogLevel.Env);
        }
    }

    internal static void RecordValidationResult(bool success)
    {
        if (success)
        {
            _failedValidationCount = 0;
            return;
        }

        // Stops below int.MaxValue so repeated failures cannot overflow the counter.
        if (_failedValidationCount < int.MaxValue - 1)
        {
            _failedValidationCount++;
        }
    }

    /// <summary>
    /// Clears the failure count and the stored refresh time together, so the schedule restarts as
    /// though no refresh had happened.
    /// </summary>
    internal static void ReturnEntitlementStateToInitialForFailedClockIntegrity()
    {
        _failedValidationCount = 0;
        DatabaseHelper.TryUpsertSetting(EntitlementScheduleStateKey, string.Empty);
    }

    /// <summary>
    /// Refresh chain used by launch validation: user info, user commit, subscription info,
    /// subscription commit, then gateway license refresh. Returns true only if every step succeeds
    /// for the credential captured here; the first failure stops the chain.
    /// </summary>
    internal static async Task<bool> SubscribeInit()
    {
        AuthCredential credential = AuthSession.Capture();
        var userInfo = await GetUserInfo();
        if (userInfo?.Data is null || !AuthSession.IsCurrent(credential))
        {
            DebugLog.Log("User info refresh failed or credential is stale",
                "LoginController.cs:SubscribeInit", LogLevel.Env);
            return false;
        }

        if (!CommitUser(credential))
        {
            return false;
        }

        // Saved because GetSubscribeInfo resets Plan before its request.
        string previousPlan = SubscriptionModel.Instance.Plan;
        var subscriptionInfo = await GetSubscribeInfo();
        if (subscriptionInfo?.Data is null)
        {
            // Restored only if the credential is still current, so a newer session's plan is never
            // overwritten.
            AuthSession.CommitIfCurrent(credential, () => SubscriptionModel.Instance.Plan = previousPlan);
            DebugLog.Log("Subscription info refresh failed — previous plan restored",
                "LoginController.cs:SubscribeInit", LogLevel.Env);
            return false;
        }

        CommitSubscription(credential);
        var pushResult = await AiGatewayLicensePusher.RefreshAndPushDetailedAsync(credential, true);
        // The chain counts as complete only when the second element of the push result is true.
        if (!pushResult.Item2)
        {
            DebugLog.Log("Gateway license refresh did not complete",
                "LoginController.cs:SubscribeInit", LogLevel.Env);
            return false;
        }

        return true;
    }

    /// <summary>
    /// VIP requires a logged-in user, IsUserVIP, one of the two plan names and a valid period; when
    /// the period check fails, the plan is downgraded on the way to returning false.
    /// </summary>
    private static bool IsCurrentUserVIP()
    {
        if (!UserDetailsModel.Instance.IsUserLogin || !SubscriptionModel.Instance.IsUserVIP)
        {
            return false;
        }

        if (SubscriptionModel.Instance.Plan != "服贝Pro" &&
            SubscriptionModel.Instance.Plan != "服贝专业版")
        {
            return false;
        }

        return IsSubscriptionPeriodValid() || DowngradeAndReject();
    }

    /// <summary>
    /// Judged by local time. An unusable EndsAt or trial end, an ended period, a missing or future
    /// LastCheckedAt, a last check 15 or more days old, or a passed NextCheckAt all queue a recheck
    /// and return the IsUserVIP it leaves; an active non-recurring trial returns true directly.
    /// </summary>
    internal static bool IsSubscriptionPeriodValid()
    {
        SubscriptionModel subscription = SubscriptionModel.Instance;
        DateTime now = DateTime.Now;

        if (SubscriptionEndsAtGuard.Classify(subscription.EndsAt, now) == LocalPlanEndsAtUsability.NeedsOnlineRecheck)
        {
            DebugLog.Log("EndsAt unusable — forcing authority recheck",
                "LoginController.cs:IsSubscriptionPeriodValid", LogLevel.Env);
            QueueEntitlementRecheck(subscription);
            return subscription.IsUserVIP;
        }

        // Non-recurring trials are judged by TrialEndsAt alone; recurring trials fall through to
        // the EndsAt checks.
        if (subscription.IsTrial && !subscription.Recurring)
        {
            switch (SubscriptionTrialEndsAtGuard.Classify(subscription.TrialEndsAt, now))
            {
                case LocalTrialPeriodVerdict.Active:
                    return true;
                case LocalTrialPeriodVerdict.NeedsOnlineRecheck:
                    DebugLog.Log(
                        "TrialEndsAt unusable — forcing authority recheck",
                        "LoginController.cs:IsSubscriptionPeriodValid", LogLevel.Env);
                    QueueEntitlementRecheck(subscription);
                    return subscription.IsUserVIP;
                default:
                    return false;
            }
        }

        if (now <= subscription.EndsAt.Value)
        {
            bool needsRecheck;
            if (subscription.LastCheckedAt.HasValue)
            {
                DateTime lastChecked = subscription.LastCheckedAt.Value;
                // Checked 15 days and 2 hours ago gives Days 15 and rechecks; 14 days and 23 hours
                // gives 14 and does not. A LastCheckedAt in the future also rechecks.
                needsRecheck = lastChecked > now || (now - lastChecked).Days >= 15;
            }
            else
            {
                needsRecheck = true;
            }

            if (needsRecheck)
            {
                QueueEntitlementRecheck(subscription);
                return subscription.IsUserVIP;
            }

            if (subscription.NextCheckAt.HasValue)
            {
                if (now <= subscription.NextCheckAt.Value)
                {
                    return true;
                }

                DebugLog.Log("Scheduled check for " + subscription.BillingCycle + " subscription is due",
                    "LoginController.cs:IsSubscriptionPeriodValid", LogLevel.Env);
                QueueEntitlementRecheck(subscription);
                return subscription.IsUserVIP;
            }

            // Without a NextCheckAt, the cached IsUserVIP is trusted as is and nothing is saved.
            DebugLog.Log("No next check time recorded — using cached status",
                "LoginController.cs:IsSubscriptionPeriodValid", LogLevel.Env);
            return subscription.IsUserVIP;
        }

        DebugLog.Log("Subscription period ended — forcing recheck",
            "LoginController.cs:IsSubscriptionPeriodValid", LogLevel.Env);
        QueueEntitlementRecheck(subscription);
        return subscription.IsUserVIP;
    }

    /// <summary>
    /// Makes no request itself: it recomputes NextCheckAt from the billing cycle, derives IsUserVIP
    /// from the cached plan and status, saves the model, and queues a background entitlement
    /// refresh for the credential captured here.
    /// </summary>
    private static void QueueEntitlementRecheck(SubscriptionModel subscription)
    {
        AuthCredential credential = AuthSession.Capture();
        DateTime now = DateTime.Now;
        // Defaults to now, so the free plan and unknown billing cycles get an immediate next
        // check.
        DateTime nextCheck = now;

        if (subscription.IsTrial)
        {
            // Trials check at trial end, or now when that is unset.
            nextCheck = subscription.TrialEndsAt.GetValueOrDefault(now);
        }
        else if (subscription.Plan != "ralnevel")
        {
            switch (subscription.BillingCycle)
            {
                case "monthly":
                    nextCheck = now.AddDays(25d);
                    break;
                case "quarterly":
                    nextCheck = now.AddDays(85d);
                    break;
                case "yearly":
                    // Yearly plans check monthly but never past one year from the plan start, or
                    // from now when the start is unset; started 11.5 months ago, now plus one
                    // month passes the year end and is clamped to it.
                    DateTime yearEnd = subscription.PlanStartsAt.GetValueOrDefault(now).AddYears(1);
                    nextCheck = now.AddMonths(1);
                    if (nextCheck >= yearEnd)
                    {
                        nextCheck = yearEnd;
                    }
                    break;
                default:
                    DebugLog.Log("Unknown billing cycle '" + subscription.BillingCycle + "' — checking now",
                        "LoginController.cs:QueueEntitlementRecheck", LogLevel.Env);
                    break;
            }
        }

        // Both clamps keep the next check no later than the trial end or the subscription end.
        if (subscription.IsTrial && subscription.TrialEndsAt.HasValue &&
            nextCheck >= subscription.TrialEndsAt.Value)
        {
            nextCheck = subscription.TrialEndsAt.Value;
        }

        if (subscription.EndsAt.HasValue && nextCheck >= subscription.EndsAt.Value)
        {
            nextCheck = subscription.EndsAt.Value;
        }

        subscription.LastCheckedAt = now;
        subscription.NextCheckAt = nextCheck;

        // Only the two plan names with status "active" or "trialing" stay VIP; anything else wipes
        // the subscription fields, including the check times just set.
        if ((subscription.Plan == "服贝Pro" || subscription.Plan == "服贝专业版") &&
            (subscription.PlanStatus == "active" || subscription.PlanStatus == "trialing"))
        {
            subscription.IsUserVIP = true;
        }
        else
        {
            subscription.IsUserVIP = false;
            subscription.IsTrial = false;
            subscription.Recurring = false;
            subscription.BillingCycle = "";
            subscription.Quantity = 0;
            subscription.PlanStartsAt = null;
            subscription.EndsAt = null;
            subscription.TrialEndsAt = null;
            subscription.LastCheckedAt = null;
            subscription.NextCheckAt = null;
        }

        // Saved under the credential captured at entry; SaveUserInfo skips the write if that
        // session is no longer current.
        SaveSubscriptionInfo(credential);
        SessionTaskSequencer.Track("subscription recheck entitlement refresh",
            () => AiGatewayLicensePusher.RefreshEntitlementAsync(credential));
    }

    /// <summary>
    /// An attempted revocation is logged and ends the cleanup; only NotAttempted falls through to a
    /// refresh and push with false.
    /// </summary>
    private static async Task CleanupGatewayLicenseAsync(AuthCredential credential)
    {
        AiGatewayLicensePushOutcome revocation =
            await AiGatewayLicensePusher.RevokeGatewayLicenseAsync(credential);
        if (revocation != AiGatewayLicensePushOutcome.NotAttempted)
        {
            DebugLog.Log($"VIP cleanup: gateway license revocation outcome {revocation}.",
                "LoginController.cs:CleanupGatewayLicenseAsync", LogLevel.Env);
            return;
        }

        await AiGatewayLicensePusher.RefreshAndPushAsync(credential, false);
    }

    /// <summary>
    /// Lets IsCurrentUserVIP downgrade and return false in one expression.
    /// </summary>
    private static bool DowngradeAndReject()
    {
        DowngradeVIP();
        return false;
    }

    /// <summary>
    /// Downgrades to the free plan: captures the credential through InvalidateAndCapture, clears
    /// the entitlement cache and the established gateway fence, resets every subscription field,
    /// saves them, and queues gateway cleanup in the background. Plan gets the same value used for
    /// signed-out users.
    /// </summary>
    public static void DowngradeVIP()
    {
        DebugLog.Log("Subscription no longer valid — downgrading VIP",
            "LoginController.cs:DowngradeVIP", LogLevel.Env);

        AuthCredential credential = AuthSession.InvalidateAndCapture();
        EntitlementStore.Shared.ClearCache();
        AiGatewayLicenseFence.InvalidateEstablished();

        // Reset subscription to free plan state
        SubscriptionModel.Instance.IsUserVIP = false;
        SubscriptionModel.Instance.Plan = "ralnevel";
        SubscriptionModel.Instance.PlanStatus = "";
        SubscriptionModel.Instance.IsTrial = false;
        SubscriptionModel.Instance.Recurring = false;
        SubscriptionModel.Instance.BillingCycle = "";
        SubscriptionModel.Instance.Quantity = 0;
        SubscriptionModel.Instance.PlanStartsAt = null;
        SubscriptionModel.Instance.EndsAt = null;
        SubscriptionModel.Instance.TrialEndsAt = null;
        SubscriptionModel.Instance.LastCheckedAt = null;
        SubscriptionModel.Instance.NextCheckAt = null;
        SaveSubscriptionInfo(credential);

        SessionTaskSequencer.Track("VIP downgrade cleanup", () => CleanupGatewayLicenseAsync(credential));
    }

    /// <summary>
    /// Explicit current-session bootstrap from persisted local data.
    /// </summary>
    public static async Task SetTokenFromDbAsync()
    {
        // Restore order: an unresolved cleanup marker overrides any stored token and signs out; no
        // stored setting leaves the session as it is; a different authenticated session is
        // replaced through ApplyAuthenticatedSessionAsync without rewriting the token; otherwise
        // the token is set directly and a legacy gateway license is adopted.
        DebugLog.Log("Initializing application state from stored data",
            "LoginController.cs:SetTokenFromDbAsync", LogLevel.Env);

        if (IsSessionCleanupDegraded)
        {
            DebugLog.Log("Previous session cleanup did not finish — declining session restore",
                "LoginController.cs:SetTokenFromDbAsync", LogLevel.Env);
            await InvalidateAuthenticatedSessionAsync();
            AuthFailureNotifier.Notify(AuthFailureKind.SessionRestoreDeclined, "Session restore");
            return;
        }

        var settingItem = DatabaseHelper.GetSettingItemByName(Constants.SessionTokenKey);
        if (settingItem == null)
        {
            return;
        }

        // A null value becomes empty; if no authenticated session differs from it, it reaches the
        // direct Transition, after which AdoptLegacyGatewayLicense does nothing for an
        // unauthenticated credential.
        string token = settingItem.Value ?? string.Empty;
        AuthCredential current = AuthSession.Capture();
        if (current.IsAuthenticated && !string.Equals(current.Token, token, StringComparison.Ordinal))
        {
            await ApplyAuthenticatedSessionAsync(token, persist: false);
        }
        else
        {
            // No callbacks here, so no models are reset and no storage is touched on this path.
            AuthSession.Transition(token, null, null);
            AdoptLegacyGatewayLicense();
        }
    }

    private static void AdoptLegacyGatewayLicense()
    {
        AuthCredential credential = AuthSession.Capture();
        // Only an authenticated session may adopt a legacy license.
        if (!credential.IsAuthenticated) return;
        EntitlementStore.Shared.TryAdoptLegacyLicense(credential, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Loads the profile snapshot for the current owner. A Legacy envelope marks the user logged in
    /// only while the session is authenticated, without restoring profile fields; Absent and
    /// Rejected leave the model untouched; a valid snapshot copies its fields and marks the user
    /// logged in.
    /// </summary>
    public static void SetUserInfoFromDb()
    {
        DebugLog.Log("Reading user snapshot from DB into memory mode",
            "LoginController.cs:SetUserInfoFromDb", LogLevel.Env);

        (SnapshotReadStatus readStatus, string? settingContent) =
            ReadSnapshot(Constants.SessionKeyUser, AuthSession.CurrentOwner);

        if (readStatus == SnapshotReadStatus.Legacy)
        {
            if (!AuthSession.Capture().IsAuthenticated)
            {
                DebugLog.Log("User snapshot rejected — treating as anonymous",
                    "LoginController.cs:SetUserInfoFromDb", LogLevel.Env);
                return;
            }

            UserDetailsModel.Instance.IsUserLogin = true;
            DebugLog.Log("Accepting legacy user snapshot for authenticated session",
                "LoginController.cs:SetUserInfoFromDb", LogLevel.Env);
            return;
        }

        if (settingContent == null)
        {
            return;
        }

        UserDetailsModel userModel = JsonSerializer.Deserialize<UserDetailsModel>(settingContent)!;

        // Fields are copied into the shared instance instead of replacing it, so existing holders
        // of Instance see the restored values.
        UserDetailsModel.Instance.Name = userModel.Name;
        UserDetailsModel.Instance.Email = userModel.Email;
        UserDetailsModel.Instance.Avatar = userModel.Avatar;
        UserDetailsModel.Instance.CreatedAt = userModel.CreatedAt;
        UserDetailsModel.Instance.LastLoginAt = userModel.LastLoginAt;
        UserDetailsModel.Instance.IsUserLogin = true;
    }

    /// <summary>
    /// Unlike the user snapshot, a Legacy or Rejected envelope is ignored here and the model keeps
    /// its current values.
    /// </summary>
    public static void SetSubscriptionInfoFromDb()
    {
        DebugLog.Log("Reading subscription snapshot from DB into memory mode",
            "LoginController.cs:SetSubscriptionInfoFromDb", LogLevel.Env);

        if (ReadSnapshotContent(Constants.SessionKeySubscribe, AuthSession.CurrentOwner) is not string settingContent)
        {
            return;
        }

        SubscriptionModel subscriptionModel = JsonSerializer.Deserialize<SubscriptionModel>(settingContent)!;

        SubscriptionModel.Instance.IsUserVIP = subscriptionModel.IsUserVIP;
        SubscriptionModel.Instance.Plan = subscriptionModel.Plan;
        SubscriptionModel.Instance.PlanStatus = subscriptionModel.PlanStatus;
        SubscriptionModel.Instance.IsTrial = subscriptionModel.IsTrial;
        SubscriptionModel.Instance.Recurring = subscriptionModel.Recurring;
        SubscriptionModel.Instance.BillingCycle = subscriptionModel.BillingCycle;
        SubscriptionModel.Instance.Quantity = subscriptionModel.Quantity;
        SubscriptionModel.Instance.PlanStartsAt = subscriptionModel.PlanStartsAt;
        SubscriptionModel.Instance.EndsAt = subscriptionModel.EndsAt;
        SubscriptionModel.Instance.TrialEndsAt = subscriptionModel.TrialEndsAt;
        SubscriptionModel.Instance.LastCheckedAt = subscriptionModel.LastCheckedAt;
        SubscriptionModel.Instance.NextCheckAt = subscriptionModel.NextCheckAt;
    }

    /// <summary>
    /// Serializes the shared model as it is now and stores it only if the credential is still
    /// current; a failure is only logged.
    /// </summary>
    public static void SaveSubscriptionInfo(AuthCredential credential)
    {
        string subscriptionJson = JsonSerializer.Serialize(SubscriptionModel.Instance);

        if (!SaveUserInfo(Constants.SessionKeySubscribe, credential, subscriptionJson))
        {
            DebugLog.Log("Storage full — failed to store subscription info",
                "LoginController.cs:SaveSubscriptionInfo", LogLevel.Env);
        }
        else
        {
            DebugLog.Log("Subscription info stored successfully",
                "LoginController.cs:SaveSubscriptionInfo", LogLevel.Env);
        }
    }

    /// <summary>
    /// Envelope stored under the user and subscription keys; Snapshot holds the model's own JSON as
    /// a string, so the model is serialized twice.
    /// </summary>
    private sealed class SessionSnapshot
    {
        /// <summary>
        /// Changing this makes ReadSnapshot reject every stored snapshot written with another
        /// version.
        /// </summary>
        public const int CurrentVersion = 1;

        public int Version { get; set; }

        public string? Owner { get; set; }

        public string? Snapshot { get; set; }
    }
}
