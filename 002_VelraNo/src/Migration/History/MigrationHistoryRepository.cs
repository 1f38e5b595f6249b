/*
 * Stores a log of migration runs in a SQLite table named MigrationHistory and reads it back
 * through one IDbConnection. InitializeAsync opens the connection if it isn't open and creates the
 * table if sqlite_master lacks it; no other method opens the connection, so it must be open before
 * they run. A run is written in two steps: RecordMigrationStartAsync inserts a Running row and
 * returns its rowid, and RecordMigrationCompleteAsync updates that row with the outcome. Each
 * database call is synchronous and is wrapped in Task.Run, and each public method logs any
 * exception and rethrows it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using VelraNo.Migration.Core;
using VelraNo.Utils;

namespace VelraNo.Migration.History
{
    /// <summary>
    /// Repository for managing migration execution history.
    /// Tracks which migrations have been executed, when, and whether they succeeded.
    /// </summary>
    public class MigrationHistoryRepository
    {
        private readonly IDbConnection _connection;
        private const string TableName = "MigrationHistory";

        /// <summary>
        /// Initializes a new instance of the MigrationHistoryRepository class.
        /// </summary>
        /// <param name="connection">The database connection to use.</param>
        public MigrationHistoryRepository(IDbConnection connection)
        {
            // A null connection fails here, so every later method can use _connection without a
            // null check.
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Ensures the MigrationHistory table exists.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                // Any state other than Open, such as Closed, leads to Open().
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();

                // Check if table exists
                var tableExists = await TableExistsAsync();

                // The table is only created when it is missing, so calling InitializeAsync more
                // than once leaves existing rows alone.
                if (!tableExists)
                {
                    using var command = _connection.CreateCommand();
                    // AUTOINCREMENT is SQLite syntax, matching the sqlite_master lookup in
                    // TableExistsAsync. Only Id, MigrationId, Name, IntroducedInVersion, Status
                    // and StartedAt are NOT NULL, so a row written by RecordMigrationStartAsync is
                    // valid before any completion data exists.
                    command.CommandText = @"
                    CREATE TABLE MigrationHistory (
                        -- Core identification (mandatory)
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        MigrationId TEXT NOT NULL,          -- Unique migration identifier
                        Name TEXT NOT NULL,                  -- Migration name
                        IntroducedInVersion TEXT NOT NULL,   -- Version this migration was introduced

                        -- Execution status (mandatory)
                        Status TEXT NOT NULL,                -- 'Running', 'Success', 'Failed'
                        StartedAt TEXT NOT NULL,             -- ISO 8601 format datetime when execution started
                        CompletedAt TEXT,                    -- ISO 8601 format datetime when execution completed (null if Running)

                        -- Execution details (optional)
                        DurationMs INTEGER,                  -- Execution duration in milliseconds
                        ErrorMessage TEXT,                   -- Error details if execution failed
                        BackupId TEXT,                       -- Associated backup ID before migration

                        -- Audit information (optional)
                        Checksum TEXT,                       -- SHA256 checksum of migration code/SQL to prevent tampering
                        ExecutedBy TEXT                      -- User who executed the migration
                    );
                ";
                    // ExecuteNonQuery runs on a thread-pool thread, so awaiting it does not block
                    // the caller's thread.
                    await Task.Run(() => command.ExecuteNonQuery());
                    DebugLog.Log("MigrationHistoryRepository: MigrationHistory table created");
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("MigrationHistoryRepository.InitializeAsync error: " + ex.Message);
                // A bare throw keeps the original exception and stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Checks if the MigrationHistory table exists.
        /// </summary>
        private async Task<bool> TableExistsAsync()
        {
            using var command = _connection.CreateCommand();
            // Counting matches in SQLite's schema table gives 0 or 1 for this exact name.
            command.CommandText = @"
                SELECT COUNT(*) FROM sqlite_master
                WHERE type = 'table' AND name = 'MigrationHistory'
            ";

            var result = await Task.Run(() => command.ExecuteScalar());
            // A null scalar is treated as "table missing", not as an error.
            return result != null && Convert.ToInt32(result) > 0;
        }

        /// <summary>
        /// Records the start of a migration execution.
        /// </summary>
        /// <param name="migration">The migration being executed.</param>
        /// <returns>The ID of the created history record.</returns>
        public async Task<long> RecordMigrationStartAsync(IMigration migration)
        {
            try
            {
                using var command = _connection.CreateCommand();
                // The INSERT and last_insert_rowid() are sent as one command on the same
                // connection, so the returned rowid belongs to this insert. CompletedAt,
                // DurationMs, ErrorMessage and BackupId are left NULL until the completion call.
                command.CommandText = @"
                    INSERT INTO MigrationHistory (MigrationId, Name, IntroducedInVersion, Status, StartedAt, Checksum, ExecutedBy)
                    VALUES (@MigrationId, @Name, @IntroducedInVersion, @Status, @StartedAt, @Checksum, @ExecutedBy);
                    SELECT last_insert_rowid();
                ";

                AddParameter(command, "@MigrationId", migration.MigrationId);
                AddParameter(command, "@Name", migration.Name);
                AddParameter(command, "@IntroducedInVersion", migration.IntroducedInVersion);
                AddParameter(command, "@Status", MigrationStatus.Running);
                // The "o" format gives fixed-width UTC text ending in Z, so sorting the TEXT
                // column matches time order, which the ORDER BY StartedAt DESC queries rely on.
                AddParameter(command, "@StartedAt", DateTime.UtcNow.ToString("o"));
                // The checksum is taken from the migration when the run starts, not when it
                // completes.
                AddParameter(command, "@Checksum", migration.CalculateChecksum());
                AddParameter(command, "@ExecutedBy", Environment.UserName);

                var result = await Task.Run(() => command.ExecuteScalar());
                // The rowid is the Id the caller must later pass to RecordMigrationCompleteAsync.
                return Convert.ToInt64(result);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"MigrationHistoryRepository.RecordMigrationStartAsync error for {migration.Name}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Records the completion of a migration execution.
        /// </summary>
        /// <param name="id">The ID of the history record.</param>
        /// <param name="success">Whether the execution succeeded.</param>
        /// <param name="duration">Execution duration.</param>
        /// <param name="errorMessage">Error message if failed.</param>
        /// <param name="backupId">Associated backup ID.</param>
        public async Task RecordMigrationCompleteAsync(long id, bool success, TimeSpan duration,
            string? errorMessage = null, string? backupId = null)
        {
            try
            {
                using var command = _connection.CreateCommand();
                // All five columns are always set, so an omitted errorMessage or backupId writes
                // NULL over any value already there. An Id that matches no row updates nothing and
                // raises no error.
                command.CommandText = @"
                    UPDATE MigrationHistory
                    SET Status = @Status,
                        CompletedAt = @CompletedAt,
                        DurationMs = @DurationMs,
                        ErrorMessage = @ErrorMessage,
                        BackupId = @BackupId
                    WHERE Id = @Id
                ";

                // Only the outcome flag is stored; a failed run relies on errorMessage to say why.
                AddParameter(command, "@Status", success ? MigrationStatus.Success : MigrationStatus.Failed);
                AddParameter(command, "@CompletedAt", DateTime.UtcNow.ToString("o"));
                // The cast truncates toward zero, e.g. 1234.9 ms is stored as 1234.
                AddParameter(command, "@DurationMs", (long)duration.TotalMilliseconds);
                AddParameter(command, "@ErrorMessage", errorMessage);
                AddParameter(command, "@BackupId", backupId);
                AddParameter(command, "@Id", id);

                await Task.Run(() => command.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                DebugLog.Log($"MigrationHistoryRepository.RecordMigrationCompleteAsync error for {id}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Gets all migration history records ordered by execution time.
        /// </summary>
        public async Task<List<MigrationHistory>> GetAllAsync()
        {
            try
            {
                using var command = _connection.CreateCommand();
                // Rows come newest first, so a migration that was retried appears once per
                // attempt, with the latest attempt at the top.
                command.CommandText = @"
                    SELECT Id, MigrationId, Name, IntroducedInVersion, Status, StartedAt, CompletedAt,
                           DurationMs, ErrorMessage, BackupId, Checksum, ExecutedBy
                    FROM MigrationHistory
                    ORDER BY StartedAt DESC
                ";

                // The reader is disposed before the command, since using declarations are disposed
                // in reverse order.
                using var reader = await Task.Run(() => command.ExecuteReader());
                var historyList = new List<MigrationHistory>();

                // Each Read also goes through Task.Run, so a large table costs one thread-pool hop
                // per row.
                while (await Task.Run(() => reader.Read()))
                {
                    historyList.Add(MapFromReader(reader));
                }

                return historyList;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"MigrationHistoryRepository.GetAllAsync error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Gets migration history for a specific migration ID.
        /// </summary>
        public async Task<List<MigrationHistory>> GetByMigrationIdAsync(string migrationId)
        {
            try
            {
                using var command = _connection.CreateCommand();
                // The column list must stay in the same order as the indices in MapFromReader.
                command.CommandText = @"
                    SELECT Id, MigrationId, Name, IntroducedInVersion, Status, StartedAt, CompletedAt,
                           DurationMs, ErrorMessage, BackupId, Checksum, ExecutedBy
                    FROM MigrationHistory
                    WHERE MigrationId = @MigrationId
                    ORDER BY StartedAt DESC
                ";
                // A null migrationId becomes DBNull, and "= NULL" matches no row in SQL, so the
                // result is an empty list.
                AddParameter(command, "@MigrationId", migrationId);

                using var reader = await Task.Run(() => command.ExecuteReader());
                var historyList = new List<MigrationHistory>();

                while (await Task.Run(() => reader.Read()))
                {
                    historyList.Add(MapFromReader(reader));
                }

                return historyList;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"MigrationHistoryRepository.GetByMigrationIdAsync error for {migrationId}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Checks if a migration has been successfully executed.
        /// </summary>
        public async Task<bool> HasSuccessfulMigrationAsync(string migrationId)
        {
            try
            {
                using var command = _connection.CreateCommand();
                // The literal 'Success' is compared with the stored Status text, so only rows
                // whose Status was written as exactly that text count. Failed or still-Running
                // attempts never make this true.
                command.CommandText = @"
                    SELECT COUNT(*)
                    FROM MigrationHistory
                    WHERE MigrationId = @MigrationId AND Status = 'Success'
                ";
                AddParameter(command, "@MigrationId", migrationId);

                var result = await Task.Run(() => command.ExecuteScalar());
                // COUNT(*) always returns one row, so the result is 0 or more and never null.
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"MigrationHistoryRepository.HasSuccessfulMigrationAsync error for {migrationId}: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Gets the last successful migration execution.
        /// </summary>
        public async Task<MigrationHistory?> GetLastSuccessfulMigrationAsync()
        {
            try
            {
                using var command = _connection.CreateCommand();
                // LIMIT 1 with newest-first order picks the success that started most recently,
                // not the one that completed last.
                command.CommandText = @"
                    SELECT Id, MigrationId, Name, IntroducedInVersion, Status, StartedAt, CompletedAt,
                           DurationMs, ErrorMessage, BackupId, Checksum, ExecutedBy
                    FROM MigrationHistory
                    WHERE Status = 'Success'
                    ORDER BY StartedAt DESC
                    LIMIT 1
                ";

                using var reader = await Task.Run(() => command.ExecuteReader());
                if (await Task.Run(() => reader.Read()))
                {
                    return MapFromReader(reader);
                }

                // An empty table, or one with no Success rows, gives null rather than an
                // exception.
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"MigrationHistoryRepository.GetLastSuccessfulMigrationAsync error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Adds a parameter to a command.
        /// </summary>
        private void AddParameter(IDbCommand command, string name, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            // A null value is sent as DBNull.Value; how a bare null parameter would be handled
            // depends on the provider.
            param.Value = value ?? DBNull.Value;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// Maps a database reader row to a MigrationHistory object.
        /// </summary>
        private MigrationHistory MapFromReader(IDataReader reader)
        {
            // Indices 0 to 11 follow the SELECT column order shared by the three read queries.
            // DateTime.Parse is called without styles, so a stored UTC timestamp ending in Z comes
            // back converted to local time. The six nullable columns are checked with IsDBNull
            // first, because calling GetString or GetInt64 on NULL throws.
            var history = new MigrationHistory
            {
                Id = reader.GetInt64(0),
                MigrationId = reader.GetString(1),
                Name = reader.GetString(2),
                IntroducedInVersion = reader.GetString(3),
                Status = reader.GetString(4),
                StartedAt = DateTime.Parse(reader.GetString(5)),
                CompletedAt = reader.IsDBNull(6) ? null : DateTime.Parse(reader.GetString(6)),
                DurationMs = reader.IsDBNull(7) ? null : reader.GetInt64(7),
                ErrorMessage = reader.IsDBNull(8) ? null : reader.GetString(8),
                BackupId = reader.IsDBNull(9) ? null : reader.GetString(9),
                Checksum = reader.IsDBNull(10) ? null : reader.GetString(10),
                ExecutedBy = reader.IsDBNull(11) ? null : reader.GetString(11)
            };

            // A row whose StartedAt or CompletedAt text cannot be parsed throws here, and the
            // calling method logs the error and rethrows it.
            return history;
        }
    }
}
