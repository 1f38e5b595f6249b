/*
 * Keeps a persisted JSON snapshot of a fence id bound to a credential owner and rotates that id
 * with the cloud admin client. EstablishAsync runs one caller at a time: it records the next fence
 * as pending, persists that, then RotateAndAckAsync calls the rotate endpoint and, if the session
 * is still current, promotes the pending fence to established. TryTakeFenceFor hands the fence out
 * only when state, owner, session and id all agree. MarkMismatch, InvalidateEstablished and Forget
 * move the snapshot out of the established state or delete it. Every read and write goes through
 * LoadSnapshot and PersistSnapshot, which share an in-memory cache guarded by StateLock.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// Read-only view of the cloud's fence state; RotateAndAckAsync builds one from a rotation result
/// with LicensePresent set to true.
/// </summary>
public readonly record struct AiGatewayFenceStateView(
    string FenceId,
    string RotatedAt,
    bool LicensePresent);

/// <summary>
/// Local snapshot of the session-bound AI-Gateway license fence. The fence id is
/// rotated with the cloud during establishment and is only handed out while the
/// recorded owner matches the current credential.
/// </summary>
public static class AiGatewayLicenseFence
{
    private const string StateFileName = "ai-gateway-license-fence.json";
    private const string ProductFolder = "VelraNo";

    /// <summary>
    /// Internal hooks that replace the file path, the rotate call, the state call and the
    /// persistence gate; when a hook is null the default behaviour below is used.
    /// </summary>
    internal static Func<string>? StatePathOverride;
    internal static Func<string, string, Task<AiGatewayFenceRotation>>? RotateOverride;
    internal static Func<Task<AiGatewayFenceStateView>>? GetStateOverride;
    internal static Func<bool>? SuppressPersist;

    /// <summary>
    /// Resolved on every read, so a path override can change between calls; by default the file
    /// sits in the user's ApplicationData folder under VelraNo.
    /// </summary>
    private static string StatePath
    {
        get
        {
            var overridePath = StatePathOverride;
            if (overridePath != null)
            {
                return overridePath();
            }
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                ProductFolder,
                StateFileName);
        }
    }

    /// <summary>
    /// Parses the stored state text; a missing or unrecognised value, as in a freshly created
    /// snapshot, reads as Pending.
    /// </summary>
    public static AiGatewayFenceState State
    {
        get
        {
            var snap = LoadSnapshot();
            return Enum.TryParse<AiGatewayFenceState>(snap.State, out var state)
                ? state
                : AiGatewayFenceState.Pending;
        }
    }

    public static string? EstablishedOwner => LoadSnapshot().OwnerUsername;

    // Returns false when nothing is established or the local snapshot does not
    // match the current credential owner.
    public static bool TryTakeFenceFor(AuthCredential lease, out string fenceId)
    {
        // Assigned on every false path so the out parameter is always set; callers should read it
        // only when the method returns true.
        fenceId = null!;
        var snap = LoadSnapshot();
        if (!string.Equals(snap.State, AiGatewayFenceState.Established.ToString(), StringComparison.Ordinal))
        {
            return false;
        }
        if (!string.Equals(snap.OwnerUsername, lease.Owner, StringComparison.Ordinal))
        {
            return false;
        }
        // A matching owner name is not enough; the credential must also still be the live session.
        if (!AuthSession.IsCurrent(lease))
        {
            return false;
        }
        if (string.IsNullOrEmpty(snap.FenceId))
        {
            return false;
        }
        fenceId = snap.FenceId;
        return true;
    }

    // Serialises establishment so concurrent callers cannot interleave.
    private static readonly SemaphoreSlim StateGate = new(1, 1);

    private static readonly object StateLock = new();
    /// <summary>
    /// Once loaded, the file is not read again while this cache is set; only Forget clears it, and
    /// a successful persist replaces it.
    /// </summary>
    private static FenceSnapshot? CachedState;

    internal static string GenerateFenceId()
    {
        // 16 random bytes rendered as 32 lowercase hex characters.
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    }

    public static async Task<bool> EstablishAsync(AuthCredential lease)
    {
        await StateGate.WaitAsync();
        try
        {
            if (!AuthSession.IsCurrent(lease))
            {
                DebugLog.Log("licenseFence: establish skipped; authenticated session changed");
                return false;
            }
            var snap = LoadSnapshot();
            var owner = lease.Owner;

            // Already established for this owner with nothing in flight, so no cloud call is made.
            if (string.Equals(snap.State, AiGatewayFenceState.Established.ToString(), StringComparison.Ordinal)
                && string.Equals(snap.OwnerUsername, owner, StringComparison.Ordinal)
                && string.IsNullOrEmpty(snap.PendingFenceId))
            {
                return true;
            }

            // If an earlier attempt left a pending fence for the same owner, the same pending and
            // previous ids are reused so the retry sends the cloud the identical pair; otherwise a
            // new id is generated and the current FenceId becomes the previous one.
            var recoverPending = !string.IsNullOrEmpty(snap.PendingFenceId)
                && string.Equals(snap.PendingOwner, owner, StringComparison.Ordinal);
            var nextFence = recoverPending ? snap.PendingFenceId! : GenerateFenceId();
            var previous = recoverPending ? snap.PreviousFenceId! : snap.FenceId!;

            var next = snap with
            {
                PendingFenceId = nextFence,
                PreviousFenceId = previous,
                PendingOwner = owner,
            };
            // A MismatchSeen state is kept while the rotation is pending; any other state becomes
            // PendingRotation.
            if (!string.Equals(snap.State, AiGatewayFenceState.MismatchSeen.ToString(), StringComparison.Ordinal))
            {
                next = next with { State = AiGatewayFenceState.PendingRotation.ToString() };
            }

            // Persisting before the cloud call means that if the process stops after the rotate,
            // the pending ids are still on disk and the next EstablishAsync resends them.
            if (!PersistSnapshot(next))
            {
                DebugLog.Log("licenseFence: establish skipped; local state could not be persisted");
                return false;
            }

            var rotated = await RotateAndAckAsync(lease, next, nextFence, previous, owner, true);
            return rotated;
        }
        finally
        {
            StateGate.Release();
        }
    }

    private static async Task<bool> RotateAndAckAsync(
        AuthCredential lease,
        FenceSnapshot snapshot,
        string nextFence,
        string previous,
        string owner,
        bool recoverPending)
    {
        try
        {
            AiGatewayFenceStateView cloudState;
            try
            {
                // Uses the test override when one is set, otherwise the admin client.
                AiGatewayFenceRotation result = await (RotateOverride ?? RotateAsync).Invoke(nextFence, previous);
                cloudState = new AiGatewayFenceStateView(result.FenceId, result.RotatedAt, true);
            }
            catch (AiGatewayAdminUnavailableException ex)
            {
                // Local state is deleted first; the wrapping exception is then caught by the outer
                // catch below, which logs it and returns false.
                Forget();
                throw new AiGatewayFenceSetupException(ex.ErrorKey, ex);
            }

            // Reloaded after the await so fields changed meanwhile, and not overwritten below, are
            // kept.
            FenceSnapshot current = LoadSnapshot();
            if (!AuthSession.IsCurrent(lease))
            {
                DebugLog.Log("licenseFence: rotate result discarded; authenticated session changed");
                return false;
            }

            // Promotes the pending fence, clears all in-flight slots and records the owner the
            // fence now belongs to.
            var established = current with
            {
                State = AiGatewayFenceState.Established.ToString(),
                FenceId = nextFence,
                RotatedAt = cloudState.RotatedAt,
                PendingFenceId = null,
                PreviousFenceId = null,
                PendingOwner = null,
                OwnerUsername = owner,
            };
            if (!PersistSnapshot(established))
            {
                DebugLog.Log("licenseFence: rotate result discarded; local state could not be persisted");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            // When recoverPending is false the pre-call snapshot is written back; EstablishAsync
            // passes true, so the pending snapshot it already persisted stays as it is for a later
            // retry.
            DebugLog.Log($"licenseFence: cloud rotate failed; will retry later ({ex.GetType().Name})");
            if (!recoverPending)
            {
                PersistSnapshot(snapshot);
            }
            return false;
        }
    }

    /// <summary>
    /// Any failure of the state call becomes Succeeded false with a null fence id instead of an
    /// exception.
    /// </summary>
    private static async Task<FenceProbe> ProbeStateAsync()
    {
        try
        {
            AiGatewayFenceStateView view = await (GetStateOverride ?? GetStateAsync).Invoke();
            return new FenceProbe(true, view.FenceId);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"licenseFence: state probe failed ({ex.GetType().Name})");
            return new FenceProbe(false, null);
        }
    }

    /// <summary>
    /// Returns a value only for a JSON object with a non-blank string fence_id; for example
    /// {"fence_id":"abc"} gives "abc", while {"fence_id":" "}, a number, an array root or malformed
    /// JSON all give null.
    /// </summary>
    internal static string? ExtractServerFenceId(string? responseBody)
    {
        if (string.IsNullOrWhiteSpace(responseBody))
        {
            return null;
        }
        try
        {
            using var document = JsonDocument.Parse(responseBody);
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("fence_id", out var element)
                && element.ValueKind == JsonValueKind.String)
            {
                var value = element.GetString();
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
        }
        catch (JsonException)
        {
        }
        return null;
    }

    private static Task<AiGatewayFenceRotation> RotateAsync(string nextFenceId, string previousFenceId)
    {
        return AiGatewayAdminClient.RotateLicenseSessionAsync(nextFenceId, previousFenceId);
    }

    private static Task<AiGatewayFenceStateView> GetStateAsync()
    {
        return AiGatewayAdminClient.GetLicenseSessionAsync();
    }

    /// <summary>
    /// Does not take StateGate; it loads, changes and persists the snapshot under the per-call lock
    /// only.
    /// </summary>
    public static void MarkMismatch(string? responseBody = null)
    {
        var current = LoadSnapshot();
        var mutated = current with { State = AiGatewayFenceState.MismatchSeen.ToString() };
        var serverFenceId = ExtractServerFenceId(responseBody);
        if (!string.IsNullOrEmpty(serverFenceId))
        {
            // The cloud surfaced its current fence in the response body; keep it.
            mutated = mutated with { FenceId = serverFenceId };
        }
        // A mismatch means the cloud's fence no longer matches anything we
        // hold locally. Drop any in-flight pending/previous slots.
        mutated = mutated with
        {
            PendingFenceId = null,
            PreviousFenceId = null,
            PendingOwner = null,
        };
        PersistSnapshot(mutated);
        DebugLog.Log("licenseFence: MISMATCH observed");
    }

    /// <summary>
    /// Keeps FenceId and owner but leaves the Established state, so TryTakeFenceFor refuses and the
    /// next EstablishAsync does not short-circuit but rotates again.
    /// </summary>
    public static void InvalidateEstablished()
    {
        var mutated = LoadSnapshot() with
        {
            State = AiGatewayFenceState.PendingRotation.ToString(),
            PendingFenceId = null,
            PreviousFenceId = null,
            PendingOwner = null,
        };
        PersistSnapshot(mutated);
    }

    /// <summary>
    /// The cache is cleared before the file is deleted, so later loads start from an empty
    /// snapshot; a failed delete is only logged.
    /// </summary>
    public static void Forget()
    {
        lock (StateLock)
        {
            CachedState = null;
            try
            {
                var path = StatePath;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"licenseFence.Forget: {ex.GetType().Name}");
            }
        }
    }

    private static FenceSnapshot LoadSnapshot()
    {
        lock (StateLock)
        {
            if (CachedState != null)
            {
                return CachedState;
            }
            try
            {
                var path = StatePath;
                if (File.Exists(path))
                {
                    var raw = File.ReadAllText(path);
                    if (!string.IsNullOrWhiteSpace(raw))
                    {
                        CachedState = JsonSerializer.Deserialize<FenceSnapshot>(raw);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"licenseFence.LoadSnapshot: {ex.GetType().Name}");
            }
            // A missing, blank or unreadable file, or a null deserialisation result, yields a
            // default snapshot that is cached, so the file is not retried until Forget or a
            // persist.
            return CachedState ??= new FenceSnapshot();
        }
    }

    private static bool PersistSnapshot(FenceSnapshot snapshot)
    {
        lock (StateLock)
        {
            // When the hook returns true every persist fails, which makes EstablishAsync return
            // false before it reaches the cloud.
            var suppress = SuppressPersist;
            if (suppress != null && suppress())
            {
                DebugLog.Log("licenseFence.PersistSnapshot skipped: endpoint cannot store X-AI-Gateway-* state");
                return false;
            }
            try
            {
                var path = StatePath;
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // Writing to a temporary file and moving it over the target with overwrite
                // replaces the state file whole instead of leaving it half written.
                var tempPath = path + ".tmp";
                var serialized = JsonSerializer.Serialize(snapshot);
                File.WriteAllText(tempPath, serialized);
                File.Move(tempPath, path, overwrite: true);
                // The cache changes only after the move succeeds; on failure it keeps the previous
                // snapshot.
                CachedState = snapshot;
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"licenseFence.PersistSnapshot: {ex.GetType().Name}");
                return false;
            }
        }
    }

    /// <summary>
    /// Result of ProbeStateAsync: whether the state call succeeded and the fence id it reported.
    /// </summary>
    private readonly record struct FenceProbe(bool Succeeded, string? FenceId);
}
