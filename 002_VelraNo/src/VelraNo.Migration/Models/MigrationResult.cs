using System;

namespace VelraNo.Migration.Models
{
    /// <summary>
    /// Result of executing a migration.
    /// </summary>
    public class MigrationResult
    {
        /// <summary>
        /// Whether the migration executed successfully.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if the migration failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Exception details if the migration failed.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Time taken to execute the migration.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Migrations that were applied.
        /// </summary>
        public string[] MigrationsApplied { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Number of migration steps that were executed.
        /// </summary>
        public int StepsExecuted { get; set; }

        /// <summary>
        /// ID of the step that failed (if any).
        /// </summary>
        public string FailedStep { get; set; }

        /// <summary>
        /// Whether the migration was rolled back.
        /// </summary>
        public bool RolledBack { get; set; }

        /// <summary>
        /// Backup ID that was created before migration (if any).
        /// </summary>
        public string BackupId { get; set; }

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static MigrationResult Success()
        {
            // Only IsSuccess is set. MigrationsApplied keeps its empty-array default, and every
            // other field keeps its default value.
            return new MigrationResult { IsSuccess = true };
        }

        /// <summary>
        /// Creates a successful result with details.
        /// </summary>
        public static MigrationResult Success(TimeSpan duration, string[] migrationsApplied, string backupId = null)
        {
            // migrationsApplied is assigned as given, so passing null replaces the empty-array
            // default with null.
            return new MigrationResult
            {
                IsSuccess = true,
                Duration = duration,
                MigrationsApplied = migrationsApplied,
                BackupId = backupId
            };
        }

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static MigrationResult Failure(string errorMessage, Exception exception = null)
        {
            // None of these factories sets StepsExecuted, FailedStep or RolledBack. They stay at
            // 0, null and false until set elsewhere.
            return new MigrationResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                Exception = exception
            };
        }

        /// <summary>
        /// Creates a failed result with details.
        /// </summary>
        public static MigrationResult Failure(string errorMessage, TimeSpan duration, Exception exception = null)
        {
            // This is the same as the shorter Failure, except that Duration is also recorded.
            return new MigrationResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                Duration = duration,
                Exception = exception
            };
        }
    }
}
