/*
 * Runs three checks against the migration subsystem in a fixed order and reports the outcome
 * through the injected logger as one pass or fail flag. RunAllTestsAsync runs a simple migration,
 * then a real migration, then a history-repository read, and stops at the first check that returns
 * false. Each check opens its own connection through DatabaseHelper, builds its own context or
 * repository, and disposes the connection when it returns, so no connection or context is shared
 * between checks. The logger and configuration are the only state the runner holds, and every
 * check passes them into the contexts and backup managers it builds.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using VelraNo.Migration.Core;
using VelraNo.Migration.History;
using VelraNo.Migration.Migrations;
using VelraNo.Helpers;

namespace VelraNo.Migration.Examples
{
    /// <summary>
    /// Migration system test runner
    /// </summary>
    public class MigrationTestRunner
    {
        /// <summary>
        /// Receives every status and error line the checks write, including progress updates from
        /// the simple migration.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IConfiguration _configuration;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public MigrationTestRunner(ILogger logger, IConfiguration configuration)
        {
            // Both dependencies are required: a null argument throws ArgumentNullException before
            // any check runs, and QuickTestAsync does not catch it.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }
        
        /// <summary>
        /// Run all tests
        /// </summary>
        public async Task<bool> RunAllTestsAsync()
        {
            _logger.LogInformation("========================================");
            _logger.LogInformation("=== Starting migration system tests ===");
            _logger.LogInformation("========================================");
            
            // Each check catches exceptions inside its own try block and returns false, so this
            // handler is reached only by exceptions thrown outside those blocks.
            try
            {
                // Test 1: Run a simple test migration
                if (!await TestSimpleMigrationAsync())
                {
                    _logger.LogError("Test 1 failed: Simple test migration execution");
                    return false;
                }
                
                // Test 2: Run actual migration
                if (!await TestActualMigrationAsync())
                {
                    _logger.LogError("Test 2 failed: Actual migration execution");
                    return false;
                }
                
                // Test 3: Check history records
                if (!await TestHistoryRepositoryAsync())
                {
                    _logger.LogError("Test 3 failed: History records");
                    return false;
                }
                
                _logger.LogInformation("========================================");
                _logger.LogInformation("=== All migration tests passed ===");
                _logger.LogInformation("========================================");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Test execution failed");
                return false;
            }
        }
        
        /// <summary>
        /// Test actual migration execution
        /// </summary>
        private async Task<bool> TestActualMigrationAsync()
        {
            _logger.LogInformation("Start testing actual migration execution...");
            
            try
            {
                // Using declarations dispose in reverse order, so the context declared below is
                // disposed before this connection.
                using var connection = CreateConnection();
                var backupManager = new BackupManager(_logger as ILogger<BackupManager>, _configuration, connection);
                // The run is bounded by source version 1.34.0 and target 1.34.2, and no progress
                // reporter is passed, so unlike the simple check this run logs no percentages.
                using var context = new MigrationContext(
                    new System.Version("1.34.0"),
                    new System.Version("1.34.2"),
                    connection, _configuration, _logger, null, backupManager);
                
                var engine = new MigrationEngine();
                // This engine instance has only Migration_002 registered.
                engine.RegisterMigration(Migration_002.Create());
                
                _logger.LogInformation("Executing migration_002 (Upstream Metrics History)...");
                
                var result = await engine.ExecuteAsync(context);
                
                // A result that comes back without throwing but is unsuccessful still counts as a
                // failure, and its ErrorMessage is logged; thrown exceptions go to the catch
                // below.
                if (result.IsSuccess)
                {
                    _logger.LogInformation("Migration executed successfully");
                    _logger.LogInformation($"Duration: {result.Duration}");
                    return true;
                }
                else
                {
                    _logger.LogError($"Migration execution failed: {result.ErrorMessage}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Migration test exception");
                return false;
            }
        }
        
        /// <summary>
        /// Test simple migration execution
        /// </summary>
        private async Task<bool> TestSimpleMigrationAsync()
        {
            _logger.LogInformation("Start testing simple migration execution...");
            
            try
            {
                using var connection = CreateConnection();
                var backupManager = new BackupManager(_logger as ILogger<BackupManager>, _configuration, connection);
                using var context = new MigrationContext(
                    new System.Version("1.34.2"),
                    new System.Version("1.34.2.1"),
                    connection, _configuration, _logger, null, backupManager, default, 
                    new Progress<MigrationProgress>(OnProgressChanged));
                
                var engine = new MigrationEngine();
                engine.RegisterMigration(Migration_Test_Simple.Create());
                
                _logger.LogInformation("Executing simple test migration...");
                
                var result = await engine.ExecuteAsync(context);
                
                if (result.IsSuccess)
                {
                    _logger.LogInformation("Migration executed successfully");
                    _logger.LogInformation($"Duration: {result.Duration}");
                    // MigrationsApplied is joined with ", ", so two applied entries A and B print
                    // as "A, B".
                    _logger.LogInformation($"Executed migrations: {string.Join(", ", result.MigrationsApplied)}");
                    // The backup ID is logged only when the result carries a non-empty one.
                    if (!string.IsNullOrEmpty(result.BackupId))
                    {
                        _logger.LogInformation($"Backup ID: {result.BackupId}");
                    }
                    return true;
                }
                else
                {
                    _logger.LogError($"Migration execution failed: {result.ErrorMessage}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Migration test exception");
                return false;
            }
        }
        
        /// <summary>
        /// Test history repository
        /// </summary>
        private async Task<bool> TestHistoryRepositoryAsync()
        {
            _logger.LogInformation("Start testing history repository...");
            
            try
            {
                using var connection = CreateConnection();
                
                var repository = new MigrationHistoryRepository(connection);
                
                // The repository is initialized before it is read; if initialization throws, the
                // catch below ends the check with false.
                await repository.InitializeAsync();
                _logger.LogInformation("Repository initialization completed");
                
                var histories = await repository.GetAllAsync();
                // Finding zero records is not a failure: this check returns false only when an
                // exception is thrown.
                _logger.LogInformation($"Found {histories.Count} migration history records");
                
                foreach (var history in histories)
                {
                    _logger.LogInformation($"- {history.Name} ({history.IntroducedInVersion}) - {history.Status}");
                }
                
                var lastSuccessful = await repository.GetLastSuccessfulMigrationAsync();
                // A null result means no successful record was found; it is logged as information
                // rather than treated as an error.
                if (lastSuccessful != null)
                {
                    _logger.LogInformation($"Last successful migration: {lastSuccessful.Name} ({lastSuccessful.IntroducedInVersion})");
                }
                else
                {
                    _logger.LogInformation("No successful migration records found");
                }
                
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "History repository test exception");
                return false;
            }
        }
        
        /// <summary>
        /// Create database connection
        /// </summary>
        private IDbConnection CreateConnection()
        {
            // Every check calls this to get a new connection, which that check's using declaration
            // disposes.
            return DatabaseHelper.CreateConnection();
        }
        
        /// <summary>
        /// Quick test entry method
        /// </summary>
        public static async Task QuickTestAsync(ILogger logger, IConfiguration configuration)
        {
            // Wraps construction and RunAllTestsAsync for callers that only need the outcome
            // logged; the boolean result is not returned to the caller.
            var runner = new MigrationTestRunner(logger, configuration);
            var success = await runner.RunAllTestsAsync();
            
            if (success)
            {
                logger.LogInformation("✅ All migration tests passed!");
            }
            else
            {
                logger.LogError("❌ Migration tests failed!");
            }
        }
        
        /// <summary>
        /// Handle progress updates
        /// </summary>
        private void OnProgressChanged(MigrationProgress progress)
        {
            // PercentComplete is formatted with one decimal place, so a value of 33.333 logs as
            // 33.3.
            _logger.LogInformation($"迁移进度: {progress.PercentComplete:F1}% - {progress.CurrentMigration} - {progress.CurrentStep}");
        }
    }
}
