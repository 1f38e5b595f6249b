using System;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services
{
    /// <summary>
    /// One-shot delivery of a license to the local AI Gateway, behind the Admin API write gate:
    /// ensure the runtime fact, then send the write.
    ///
    /// <para>Best-effort: every failure is swallowed after a debug line, so a wrapper the gateway
    /// rejects or a gateway that is down never breaks the caller that triggered the push.</para>
    /// </summary>
    public static class AiGatewayLicenseTransport
    {
        private const string DebugLogTag = "AI_GATEWAY_LICENSE";
        private const string DebugLogTagV4 = "AI_GATEWAY_LICENSE_V4";
        private const string DebugLogCategory = "AiGatewayLicenseTransport";

        internal static Func<AiGatewayLicensePush, string, Task<bool>>? testHandoffOverride;
        internal static Func<AiGatewayLicenseV4Push, string, Task<bool>>? testHandoffOverrideV4;

        /// <summary>
        /// Delivers <paramref name="blob"/> to the local AI Gateway and reports a typed outcome.
        /// Infrastructure failures surface as <c>Failed</c>.
        /// </summary>
        /// <param name="blob">The full wrapper.</param>
        /// <param name="lease">The session the blob was fetched under; it must still be the
        /// current, authenticated session when the push runs.</param>
        public static async Task<AiGatewayLicensePushOutcome> PushAsync(AiGatewayLicensePush blob, AuthCredential lease)
        {
            // Session checks run before the fence is taken, so a push under a replaced session
            // never consumes or touches the fence.
            if (!AuthSession.IsCurrent(lease))
            {
                DebugLog.Log("License push skipped: the authenticated session changed after the fetch started", DebugLogTag, DebugLogCategory);
                return AiGatewayLicensePushOutcome.RejectedStaleSession;
            }
            // A lease that is still current but not authenticated gets the same outcome as a
            // replaced one.
            if (!lease.IsAuthenticated)
            {
                DebugLog.Log("License push skipped: no session under which the blob was fetched", DebugLogTag, DebugLogCategory);
                return AiGatewayLicensePushOutcome.RejectedStaleSession;
            }

            // No recorded gateway instance is reported as PendingFence rather than Failed, because
            // RotateAsync can still establish the fence and the push can then be retried.
            if (!AiGatewayLicenseFence.TryTakeFenceFor(lease, out string? recordedInstanceId))
            {
                DebugLog.Log(
                    $"License push skipped: no gateway instance fenced yet (fence state {AiGatewayLicenseFence.State})",
                    DebugLogTag, DebugLogCategory);
                return AiGatewayLicensePushOutcome.PendingFence;
            }
            try
            {
                // The test hook bypasses both the runtime fact and the Admin API, and maps only
                // its bool to Accepted or Failed.
                if (testHandoffOverride is { } handoffOverride)
                    return await handoffOverride(blob, recordedInstanceId) ? AiGatewayLicensePushOutcome.Accepted : AiGatewayLicensePushOutcome.Failed;

                // This must finish before the write. An exception here is caught below and
                // reported as Failed.
                await AiGatewayWriteGate.EnsureRuntimeFactAsync();

                // The recorded instance id travels with the write, so the gateway can refuse it
                // with LicenseFenceMismatch if it is a different instance.
                await AiGatewayAdminClient.SetLicenseAsync(blob, recordedInstanceId, new AiGatewayWriteGate.Lease(lease));
                return AiGatewayLicensePushOutcome.Accepted;
            }
            catch (AiGatewayAdminException ex) when (ex.Kind == AiGatewayAdminErrorKind.LicenseFenceMismatch)
            {
                // The filtered catch must stay above the general one. A mismatch updates the fence
                // from the response body and counts as a stale session, not an infrastructure
                // failure.
                AiGatewayLicenseFence.MarkMismatch(ex.Body);
                return AiGatewayLicensePushOutcome.RejectedStaleSession;
            }
            catch (AiGatewayAdminException ex)
            {
                // Only the error kind is logged, never the body.
                DebugLog.Log($"License push failed: {ex.Kind}", DebugLogTag, DebugLogCategory);
                return AiGatewayLicensePushOutcome.Failed;
            }
            catch (Exception ex)
            {
                // Defensive: nothing escapes to the caller.
                DebugLog.Log($"License push failed: {ex.GetType().Name}", DebugLogTag, DebugLogCategory);
                return AiGatewayLicensePushOutcome.Failed;
            }
        }

        /// <summary>
        /// Delivers a V4 licence to the local AI Gateway, with the same session and fence checks
        /// as <see cref="PushAsync"/>. An Admin API failure also drops the cached version decision.
        /// </summary>
        /// <param name="blob">The V4 wrapper.</param>
        /// <param name="lease">The session the blob was fetched under.</param>
        public static async Task<AiGatewayLicensePushOutcome> PushV4Async(AiGatewayLicenseV4Push blob, AuthCredential lease)
        {
            if (!AuthSession.IsCurrent(lease))
            {
                DebugLog.Log("License push skipped: the authenticated session changed after the fetch started", DebugLogTagV4, DebugLogCategory);
                return AiGatewayLicensePushOutcome.RejectedStaleSession;
            }
            if (!lease.IsAuthenticated)
            {
                DebugLog.Log("License push skipped: no session under which the blob was fetched", DebugLogTagV4, DebugLogCategory);
                return AiGatewayLicensePushOutcome.RejectedStaleSession;
            }

            if (!AiGatewayLicenseFence.TryTakeFenceFor(lease, out string? recordedInstanceId))
            {
                DebugLog.Log(
                    $"License push skipped: no gateway instance fenced yet (fence state {AiGatewayLicenseFence.State})",
                    DebugLogTagV4, DebugLogCategory);
                return AiGatewayLicensePushOutcome.PendingFence;
            }
            try
            {
                if (testHandoffOverrideV4 is { } handoffOverride)
                    return await handoffOverride(blob, recordedInstanceId) ? AiGatewayLicensePushOutcome.Accepted : AiGatewayLicensePushOutcome.Failed;

                await AiGatewayWriteGate.EnsureRuntimeFactAsync();

                await AiGatewayAdminClient.SetLicenseV4Async(blob, recordedInstanceId, new AiGatewayWriteGate.Lease(lease));
                return AiGatewayLicensePushOutcome.Accepted;
            }
            catch (AiGatewayAdminException ex) when (ex.Kind == AiGatewayAdminErrorKind.LicenseFenceMismatch)
            {
                // Unlike other Admin API errors, a fence mismatch keeps the cached version
                // decision.
                AiGatewayLicenseFence.MarkMismatch(ex.Body);
                return AiGatewayLicensePushOutcome.RejectedStaleSession;
            }
            catch (AiGatewayAdminException ex)
            {
                // Drop the cached version decision so the next push re-probes.
                AiGatewayLicenseVersionNegotiator.Forget();
                DebugLog.Log($"V4 license push failed: {ex.Kind}", DebugLogTagV4, DebugLogCategory);
                return AiGatewayLicensePushOutcome.Failed;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"V4 license push failed: {ex.GetType().Name}", DebugLogTagV4, DebugLogCategory);
                return AiGatewayLicensePushOutcome.Failed;
            }
        }

        /// <summary>
        /// Establishes the licence fence for <paramref name="lease"/>: <c>Accepted</c> once the
        /// gateway instance is fenced, <c>AuthPending</c> otherwise.
        /// </summary>
        public static async Task<AiGatewayLicensePushOutcome> RotateAsync(AuthCredential lease)
        {
            // False from the fence means the session cannot fence yet, so nothing is pushed here.
            if (!await AiGatewayLicenseFence.EstablishAsync(lease))
                return AiGatewayLicensePushOutcome.AuthPending;
            return AiGatewayLicensePushOutcome.Accepted;
        }
    }
}
