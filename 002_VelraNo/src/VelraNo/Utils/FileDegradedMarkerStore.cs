/*
 * Stores the degraded marker as a single file whose path comes from a resolver called on every
 * operation. Probe classifies the slot as Absent, Present, Obstructed or Unknown. It stats the
 * path first, then reads it, and returns the raw text only through the out parameter. TryWrite
 * creates the parent folder and overwrites the file. TryClear deletes the file and, if that fails,
 * tries to remove an empty directory sitting at the marker path. Every method turns exceptions
 * into return values and logs through DebugLog.
 */
using System;
using System.IO;

namespace VelraNo.Utils
{
    /// <summary>
    /// File-backed marker store. Every IO failure is absorbed here so the
    /// callers never see an exception, and failures are logged: this marker
    /// is what a user later consults to learn why a startup restriction
    /// still applies, so a silent failure leaves them with nothing to act on.
    /// </summary>
    public sealed class FileDegradedMarkerStore : IDegradedMarkerStore
    {
        /// <summary>
        /// The resolver is called again on every operation, so a changed path takes effect
        /// immediately and a throwing resolver is caught by each caller.
        /// </summary>
        private readonly Func<string> _path;

        public FileDegradedMarkerStore(Func<string> path)
        {
            _path = path;
        }

        public DegradedMarkerProbe Probe(out string? payload)
        {
            // The payload stays null for every outcome except a successful read.
            payload = null;
            string path;
            try
            {
                path = _path();
            }
            catch (Exception ex)
            {
                // The second argument lands in DebugLog's memberName slot, so the log line shows
                // "Probe" as the member.
                Utils.DebugLog.Log($"Resolving the degraded marker path failed: {ex.GetType().Name}", "Probe");
                return DegradedMarkerProbe.Unknown;
            }

            FileAttributes attributes;
            try
            {
                // Statting before reading lets a missing path be told apart from a directory that
                // occupies the slot.
                attributes = File.GetAttributes(path);
            }
            catch (FileNotFoundException)
            {
                // A missing file or a missing parent folder both mean no marker exists.
                return DegradedMarkerProbe.Absent;
            }
            catch (DirectoryNotFoundException)
            {
                return DegradedMarkerProbe.Absent;
            }
            catch (Exception ex)
            {
                // Other stat errors, such as access denied, give Unknown;
                // PersistentDegradedFlag.IsDegraded treats Unknown as still degraded.
                Utils.DebugLog.Log($"Stat on the degraded marker failed: {ex.GetType().Name}", "Probe");
                return DegradedMarkerProbe.Unknown;
            }

            if (attributes.HasFlag(FileAttributes.Directory))
            {
                Utils.DebugLog.Log("Degraded marker path is a directory; the store cannot use it.", "Probe");
                // A directory at the marker path blocks both reading and writing, so it is
                // reported as Obstructed rather than Absent.
                return DegradedMarkerProbe.Obstructed;
            }

            string? content;
            try
            {
                content = File.ReadAllText(path);
            }
            catch (FileNotFoundException)
            {
                // The file existed at the stat but not at the read, so the result is Obstructed
                // instead of Absent.
                Utils.DebugLog.Log("Degraded marker vanished between stat and read.", "Probe");
                return DegradedMarkerProbe.Obstructed;
            }
            catch (DirectoryNotFoundException)
            {
                Utils.DebugLog.Log("Degraded marker directory vanished between stat and read.", "Probe");
                return DegradedMarkerProbe.Obstructed;
            }
            catch (Exception ex)
            {
                Utils.DebugLog.Log($"Reading the degraded marker failed: {ex.GetType().Name}", "Probe");
                // Any other read failure still reports Present, but with a null payload.
                // DegradedMarkerPayload.TryParse turns that null into "unknown marker", which
                // keeps the restriction.
                content = null;
            }
            payload = content;
            return DegradedMarkerProbe.Present;
        }

        public bool TryWrite(string payload)
        {
            try
            {
                var path = _path();
                var dir = Path.GetDirectoryName(path);
                // A bare file name has no directory part, so the folder step is skipped.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Replaces any existing marker content, so writing a resolved payload overwrites a
                // pending one.
                File.WriteAllText(path, payload);
                return true;
            }
            catch (Exception ex)
            {
                Utils.DebugLog.Log($"Writing the degraded marker failed: {ex.GetType().Name}", "TryWrite");
                return false;
            }
        }

        public bool TryClear()
        {
            string path;
            try
            {
                path = _path();
            }
            catch (Exception ex)
            {
                Utils.DebugLog.Log($"Resolving the degraded marker path failed: {ex.GetType().Name}", "TryClear");
                return false;
            }

            try
            {
                // File.Delete does not throw for a missing file, so an absent marker counts as
                // cleared.
                File.Delete(path);
                return true;
            }
            catch (Exception firstEx)
            {
                // The delete failed, so the code checks whether a directory holds the slot.
                Utils.DebugLog.Log($"Deleting the degraded marker failed: {firstEx.GetType().Name}", "TryClear");
            }

            return TryRemoveObstructingDirectory(path);
        }

        /// <summary>
        /// Removing a non-file occupying the marker slot is the one repair
        /// that does more than delete a file, and a failure here stays
        /// distinguishable from a clean return so the caller can tell the
        /// user nothing changed.
        /// </summary>
        private static bool TryRemoveObstructingDirectory(string path)
        {
            try
            {
                var attributes = File.GetAttributes(path);
                // The path is not a directory, so the delete failed for some other reason and
                // nothing changed.
                if (!attributes.HasFlag(FileAttributes.Directory))
                {
                    return false;
                }
                // The delete is non-recursive, so only an empty directory is removed; a non-empty
                // one throws and the method returns false.
                Directory.Delete(path, recursive: false);
                Utils.DebugLog.Log("Removed a directory occupying the degraded marker slot.");
                return true;
            }
            catch (Exception ex)
            {
                Utils.DebugLog.Log($"Removing the obstructing directory failed: {ex.GetType().Name}");
                return false;
            }
        }
    }
}
