/*
 * Defines result objects for creating, restoring and deleting backups. Each is built through
 * static factories that set the outcome flag together with its matching payload or detail.
 * Properties are init-only, so a result does not change after construction.
 */
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services.Bridge
{
    public sealed class BackupCreateResult
    {
        public bool Success { get; init; }
        public string? BackupId { get; init; }
        public string? Detail { get; init; }

        /// <summary>
        /// Ok leaves Detail null and Fail leaves BackupId null, so callers read the field that
        /// matches Success.
        /// </summary>
        public static BackupCreateResult Ok(string backupId)
        {
            return new BackupCreateResult
            {
                Success = true,
                BackupId = backupId
            };
        }

        public static BackupCreateResult Fail(string detail)
        {
            return new BackupCreateResult
            {
                Success = false,
                Detail = detail
            };
        }
    }

    public sealed class BackupRestoreResult
    {
        /// <summary>
        /// A successful restore carries no detail, so one shared instance serves every success.
        /// </summary>
        public static readonly BackupRestoreResult Ok = new BackupRestoreResult
        {
            Success = true
        };

        public bool Success { get; init; }
        public string? Detail { get; init; }

        /// <summary>
        /// The not-found detail comes from a fixed persisted string, not from caller text.
        /// </summary>
        public static BackupRestoreResult NotFound()
        {
            return new BackupRestoreResult
            {
                Success = false,
                Detail = PersistedString.DesktopBackupNotFoundDetail
            };
        }

        public static BackupRestoreResult Fail(string detail)
        {
            return new BackupRestoreResult
            {
                Success = false,
                Detail = detail
            };
        }
    }

    public sealed class BackupDeleteResult
    {
        /// <summary>
        /// Delete reports whether the target existed, not a success flag. Deleted echoes the id
        /// back, and NotFound leaves Id null.
        /// </summary>
        public bool Found { get; init; }
        public string? Id { get; init; }

        public static BackupDeleteResult Deleted(string id)
        {
            return new BackupDeleteResult
            {
                Found = true,
                Id = id
            };
        }

        public static BackupDeleteResult NotFound()
        {
            return new BackupDeleteResult
            {
                Found = false
            };
        }
    }
}
