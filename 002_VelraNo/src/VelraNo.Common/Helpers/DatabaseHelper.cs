/*
 * Keeps the application's SQLite database file. It builds the tables for metadata, services,
 * websites, settings, templates, certificates, AI models and backups, and offers static read and
 * write methods over each of them. Every method opens its own connection through CreateConnection
 * and disposes it on return, so no connection or cached state lives between calls.
 * CreateConnection creates the folder, opens the file in read-write-create mode and switches the
 * journal to WAL. Most writes run inside a transaction committed as the last step, so a throw
 * before Commit leaves the change unapplied when the transaction is disposed. InitializeDatabase
 * has to run before the other methods: it creates every table and then stamps the schema version
 * known to the code.
 */
using System;
using System.IO;
using System.Data;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using VelraNo.Data;
using System.Linq;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels;
using System.Collections.ObjectModel;
using System.Globalization;

namespace VelraNo.Helpers
{
    /// <summary>
    /// Provides methods for interacting with the database for storing and managing
    /// service information, websites, settings, certificates and AI models.
    /// </summary>
    public partial class DatabaseHelper
    {
        /// <summary>
        /// Runs as two statements on one command. The UPDATE rewrites Category and Template on
        /// every row whose Name matches. changes() then reports how many rows that UPDATE touched,
        /// and the INSERT's SELECT yields a row only when that count is 0. Example: with no row
        /// named 'x', the update changes 0 rows and one row is inserted. With one 'x' row, it
        /// changes 1 row and nothing is inserted. Name is not unique, so every row sharing the name
        /// is updated, whatever its category.
        /// </summary>
        private const string UpsertTemplateSql = @"
                UPDATE Templates SET Category = @Category, Template = @Template WHERE Name = @Name;
                INSERT INTO Templates (Category, Name, Template)
                SELECT @Category, @Name, @Template
                WHERE (SELECT Changes() = 0);";

        /// <summary>
        /// Gets the full path to the SQLite database file.
        /// </summary>
        public static string DbPath {
            get
            {
                // Recomputed on every read of DbPath, so the location always follows the runtime's
                // base directory for the application and is never cached.
                string baseDir = GetBaseDirectory();
                
                // The last segment, etc, is the database file itself, not a folder. Example: with
                // a base directory of C:\App\, the result is C:\App\Apps\VelraNo\Library\etc, and
                // CreateConnection creates only the Library folder above it.
                string[] paths = [
                    baseDir,
                    "Apps",
                    "VelraNo",
                    "Library",
                    "etc"
                ];

                // Path.Combine inserts a separator between segments only where one is missing, so
                // a base directory with or without a trailing separator gives the same path.
                return Path.Combine(paths);
            }
        }

        /// <summary>
        /// Kept as a separate method so DbPath has a single place that decides the root folder.
        /// </summary>
        private static string GetBaseDirectory()
        {
            return AppContext.BaseDirectory;
        }
        
        /// <summary>
        /// Creates and opens a SQLite connection to the database.
        /// </summary>
        /// <returns>An open SqliteConnection instance.</returns>
        public static SqliteConnection CreateConnection()
        {
            // GetDirectoryName strips the final etc segment, leaving the Library folder. It
            // returns null only for a root or empty path, in which case PHPType.None takes its
            // place.
            string directoryPath = Path.GetDirectoryName(DbPath) ?? PHPType.None;
            // Path.Combine with a single argument returns that argument unchanged, so combinedPath
            // equals directoryPath.
            string combinedPath = Path.Combine(directoryPath);

            // Directory.CreateDirectory also builds every missing parent folder (Apps, VelraNo,
            // Library) and does nothing for an existing folder, so this check only skips a
            // redundant call.
            if (!Directory.Exists(combinedPath))
            {
                Directory.CreateDirectory(combinedPath);
            }

            // ReadWriteCreate makes SQLite create the file on first open. A fresh install
            // therefore starts from an empty database, which InitializeDatabase then fills with
            // tables.
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder()
            {
                DataSource = DbPath,
                Mode       = SqliteOpenMode.ReadWriteCreate
            }.ToString());
            // The connection is returned already open. Each caller owns it and disposes it with a
            // using declaration, which closes the file handle.
            connection.Open();
            // readers don't hold off the pages' and services' writes (they run on several threads at once)
            using (var wal = connection.CreateCommand()) { wal.CommandText = "PRAGMA journal_mode=WAL;"; wal.ExecuteNonQuery(); }
            
            return connection;
        }
        
        /// <summary>
        /// Initializes the database by creating all necessary tables.
        /// </summary>
        public static void InitializeDatabase()
        {
            // The order matters for app_metadata. CreateAppMetadataTable runs first, so a fresh
            // database gets that layout (Id INT, Key, Value, with no key or unique constraint).
            // The CREATE TABLE IF NOT EXISTS in EnsureSchemaVersionMetadata later finds the table
            // and leaves it unchanged.
            CreateAppMetadataTable();
            // Every Create method uses IF NOT EXISTS, so rerunning InitializeDatabase on an
            // existing database changes no table and adds no column. Later columns, such as
            // php_rewrite_rule_name, come from separate methods like
            // EnsureWebsiteRewriteRuleNameColumn.
            CreateServiceTable();
            CreateWebsitesTable();
            CreateWebsiteGroupsTable();
            CreateDNSsTable();
            CreateSettingsTable();
            CreateTemplatesTable();
            CreateCertificatesTable();
            CreateAIModelsTable();
            CreateBackupsTable();
            // Runs last because it records the code's latest schema version as already applied,
            // and the tables above must exist before that stamp is written. It rethrows on
            // failure, so InitializeDatabase then throws as well.
            InitializeMigrationSystem();
        }

        #region 初始化 DB 使用

        /// <summary>
        /// Checks whether VelraNo has been initialized by checking for metadata.
        /// </summary>
        /// <returns>True if initialized, otherwise false.</returns>
        public static bool IsVelraNoInitialized()
        {
            try
            {
                using var connection = CreateConnection();
                var cmd = connection.CreateCommand();
                // Only the presence of an IsInitialized row counts. Its Value is never read, so
                // any stored text, even 'False', reports initialized.
                cmd.CommandText = @"SELECT 1 FROM app_metadata WHERE Key = 'IsInitialized' LIMIT 1;";

                var result = cmd.ExecuteScalar();
                // ExecuteScalar yields null when no row matches and the boxed 1 when a row does.
                return result != null;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as not initialized. That includes a database
                // where app_metadata was never created, since selecting from a missing table
                // throws.
                DebugLog.Log("检查 VelraNo 初始化状态时出错: " + ex.Message, "IsVelraNoInitialized", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return false;
            }
        }

        /// <summary>
        /// Marks VelraNo as initialized in the metadata table.
        /// </summary>
        public static void MarkVelraNoInitialized()
        {
            using var connection = CreateConnection();
            var cmd = connection.CreateCommand();
            // No try block here, so a failure propagates to the caller. OR REPLACE removes an
            // earlier row only when a unique or primary-key constraint clashes, so whether a
            // second call replaces or adds a row depends on which app_metadata layout the database
            // has.
            cmd.CommandText = @"
                INSERT OR REPLACE INTO app_metadata (Id, Key, Value) 
                VALUES (1, 'IsInitialized', 'True');";
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Gets the database pack version from metadata.
        /// </summary>
        /// <returns>The database pack version or 0 if not set.</returns>
        public static object GetDatabasePackVersion()
        {
            try
            {
                using var connection = CreateConnection();
                var       cmd        = connection.CreateCommand();
                // Value is a TEXT column, and SQLite's TEXT affinity stores the long from
                // SetDatabasePackVersion as text. The caller therefore receives either the stored
                // string or a boxed int 0, and must handle both types.
                cmd.CommandText = @"SELECT Value FROM app_metadata WHERE Key = 'VelraNoDatabasePackVersion' LIMIT 1;";

                var result = cmd.ExecuteScalar();
                if (result == null)
                {
                    // A missing key gives the int 0, not a string, so comparing the result as text
                    // or unboxing it as long needs care.
                    return 0;
                }
                
                return result;
            }
            catch (Exception ex)
            {
                DebugLog.Log("获取数据版本错误: " + ex.Message, "GetDatabasePackVersion", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                // A failed read also returns 0, so it looks the same as a database with no pack
                // version recorded.
                return 0;
            }  
        }

        /// <summary>
        /// Sets the database pack version in metadata.
        /// </summary>
        /// <param name="verison">The version number to set.</param>
        public static void SetDatabasePackVersion(long verison)
        {
            try
            {
                using var connection = CreateConnection();
                // Delete then insert inside one transaction keeps a single row for the key, even
                // on the layout without a unique Key. If the insert throws, the transaction is
                // disposed uncommitted and the old row survives.
                using var transaction = connection.BeginTransaction();
                var       cmd        = connection.CreateCommand();
                
                cmd.Transaction = transaction;
                cmd.CommandText = @"DELETE FROM app_metadata WHERE Key='VelraNoDatabasePackVersion';";
                cmd.ExecuteNonQuery();
                
                cmd.CommandText = @"INSERT INTO app_metadata(Key, Value) VALUES('VelraNoDatabasePackVersion', @Value)";
                
                // The delete bound no parameters, so Clear only resets the reused command. The
                // name 'Value', without a prefix, binds to the @Value placeholder.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("Value", verison);
                cmd.ExecuteNonQuery();
                
                // Commits through cmd.Transaction, which is the same object as transaction. Errors
                // are logged and swallowed, so the caller cannot tell whether the version was
                // saved.
                cmd.Transaction?.Commit();
            }
            catch (Exception ex)
            {
                DebugLog.Log("保存数据版本错误: " + ex.Message, "SetDatabasePackVersion", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
        }

        /// <summary>
        /// Gets a metadata value by key.
        /// </summary>
        /// <param name="key">The metadata key to retrieve.</param>
        /// <returns>The metadata value or null if not found.</returns>
        public static string? GetAppMetadataByKey(string key)
        {
            try
            {
                using var connection = CreateConnection();
                var       cmd        = connection.CreateCommand();
                // LIMIT 1 with no ORDER BY returns one arbitrary row's Value when the key is
                // stored more than once.
                cmd.CommandText = @"SELECT Value FROM app_metadata WHERE Key = @Key LIMIT 1;";
                cmd.Parameters.AddWithValue("Key", key);

                // A missing key and a failed query both give null. A stored NULL Value comes back
                // as DBNull, whose ToString is an empty string, so the caller sees "" rather than
                // null.
                return cmd.ExecuteScalar()?.ToString();
            }
            catch (Exception ex)
            {
                DebugLog.Log("获取元数据错误: " + ex.Message, "GetAppMetadataByKey", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return null;
            }
        }

        /// <summary>
        /// Sets a metadata value by key.
        /// </summary>
        /// <param name="key">The metadata key to set.</param>
        /// <param name="value">The metadata value to set.</param>
        public static void SetAppMetadataByKey(string key, string value)
        {
            try
            {
                using var connection  = CreateConnection();
                using var transaction = connection.BeginTransaction();
                var       cmd         = connection.CreateCommand();
                
                cmd.Transaction = transaction;
                // Same delete-then-insert pattern as SetDatabasePackVersion. Every existing row
                // for the key is removed before the single new row is inserted, all under one
                // transaction.
                cmd.CommandText = @"DELETE FROM app_metadata WHERE Key = @Key;";
                cmd.Parameters.AddWithValue("Key", key);
                cmd.ExecuteNonQuery();
                
                cmd.CommandText = @"INSERT INTO app_metadata(Key, Value) VALUES(@Key, @Value)";
                
                // Clear drops the first Key parameter before both values are rebound for the
                // INSERT. Without it, the command would carry Key twice.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("Key", key);
                cmd.Parameters.AddWithValue("Value", value);
                cmd.ExecuteNonQuery();
                
                // Failures are only logged. Callers such as SetDatabaseSchemaVersion never see an
                // exception from a failed write.
                cmd.Transaction?.Commit();
            }
            catch (Exception ex)
            {
                DebugLog.Log("设置元数据错误: " + ex.Message, "SetAppMetadataByKey", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
        }
        
        /// <summary>
        /// Initializes the schema version metadata and records the latest schema version.
        /// This method must be called after all base tables are created.
        /// </summary>
        private static void InitializeMigrationSystem()
        {
            try
            {
                // Logged before any work, so the log shows that initialization started even if a
                // later step fails.
                DebugLog.Log("开始初始化数据库迁移系统", "InitializeMigrationSystem",
                    "VelraNo.Common/Helpers/DatabaseHelper.cs");

                // Ensure schema version metadata exists
                EnsureSchemaVersionMetadata();

                // Record the latest schema version known to the code
                int currentVersion = GetLatestSchemaVersion();
                // Stamps the code's latest version unconditionally, overwriting any stored
                // version. No migration step runs here, so a database counts as current as soon as
                // its tables exist.
                SetDatabaseSchemaVersion(currentVersion);

                DebugLog.Log($"数据库迁移系统初始化完成，当前 schema 版本: v{currentVersion}",
                    "InitializeMigrationSystem", "VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
            catch (Exception ex)
            {
                DebugLog.Log("数据库迁移系统初始化失败: " + ex.Message, "InitializeMigrationSystem",
                    "VelraNo.Common/Helpers/DatabaseHelper.cs");
                // The rethrow stops startup from carrying on with an unstamped database. The
                // exception reaches the caller of InitializeDatabase.
                throw;
            }
        }
        
        /// <summary>
        /// Ensures the metadata table used for the schema version exists.
        /// </summary>
        private static void EnsureSchemaVersionMetadata()
        {
            using var connection = CreateConnection();
            using var cmd = connection.CreateCommand();

            // In this layout Id autoincrements and Key is UNIQUE, so duplicate keys would be
            // refused. IF NOT EXISTS means the layout applies only when app_metadata does not
            // exist yet. Within InitializeDatabase, CreateAppMetadataTable has already created it.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS app_metadata (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Key TEXT UNIQUE NOT NULL,
                Value TEXT
            );";
            // Opens its own connection, separate from the one SetDatabaseSchemaVersion uses next,
            // so the table exists before the version write starts.
            cmd.ExecuteNonQuery();

            DebugLog.Log("Schema版本元数据已确保存在", "EnsureSchemaVersionMetadata",
                "VelraNo.Common/Helpers/DatabaseHelper.cs");
        }


        #endregion
        
        /// <summary>
        /// Gets the current database schema version
        /// </summary>
        /// <returns>The schema version number</returns>
        public static int GetDatabaseSchemaVersion()
        {
            try
            {
                // Reads through GetAppMetadataByKey, which already turns errors into null, so the
                // catch below mostly guards parsing and logging.
                string? result = GetAppMetadataByKey("DatabaseSchemaVersion");
                if (string.IsNullOrEmpty(result))
                {
                    return 0;
                }

                int version;
                // Empty, missing and non-numeric text all map to 0. Example: '3' gives 3 and 'v3'
                // gives 0, so version 0 means unknown as well as unset.
                return int.TryParse(result, out version) ? version : 0;
            }
            catch (Exception ex)
            {
                DebugLog.Log("获取 Schema 版本时出错: " + ex.Message, "GetDatabaseSchemaVersion", 
                    "VelraNo.Common/Helpers/DatabaseHelper.cs");
                return 0;
            }
        }
        
        /// <summary>
        /// Sets the database schema version
        /// </summary>
        /// <param name="version">The new schema version number</param>
        public static void SetDatabaseSchemaVersion(int version)
        {
            try
            {
                // Stored as plain decimal text, the form GetDatabaseSchemaVersion parses back.
                // SetAppMetadataByKey catches its own errors, so a failed write does not reach
                // this catch, and the log line below is still written.
                SetAppMetadataByKey("DatabaseSchemaVersion", version.ToString());
                DebugLog.Log($"设置 Schema 版本为: v{version}", "SetDatabaseSchemaVersion", 
                    "VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
            catch (Exception ex)
            {
                DebugLog.Log("设置 Schema 版本时出错: " + ex.Message, "SetDatabaseSchemaVersion", 
                    "VelraNo.Common/Helpers/DatabaseHelper.cs");
                // Rethrows so InitializeMigrationSystem, and through it InitializeDatabase, fails
                // when this step throws.
                throw;
            }
        }

        /// <summary>
        /// Gets maximum supported schema version from MigrationSystemV3
        /// </summary>
        /// <returns>Maximum supported schema version</returns>
        private static int GetLatestSchemaVersion()
        {
            // The supported version number lives in MigrationSystemV3. This class only reads it
            // and stores it in app_metadata.
            return MigrationSystemV3.GetLatestSchemaVersionFromCode();
        }
        
        /// <summary>
        /// Deletes app metadata by key.
        /// </summary>
        /// <param name="key">The metadata key to delete.</param>
        public static void DeleteAppMetadataByKey(string key)
        {
            try
            {
                using var connection  = CreateConnection();
                using var transaction = connection.BeginTransaction();
                var       cmd         = connection.CreateCommand();
                
                cmd.Transaction = transaction;
                // Removes every row with the key, duplicates included. A missing key deletes
                // nothing and is not an error.
                cmd.CommandText = @"DELETE FROM app_metadata WHERE Key = @Key;";
                cmd.Parameters.AddWithValue("Key", key);
                cmd.ExecuteNonQuery();
                
                // Errors are logged, not thrown, so callers see no difference between success and
                // failure.
                cmd.Transaction?.Commit();
            }
            catch (Exception ex)
            {
                DebugLog.Log("删除元数据错误: " + ex.Message, "DeleteAppMetadataByKey", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
        }

        /// <summary>
        /// Checks whether VelraNo data has been updated to newer version.
        /// </summary>
        /// <returns>True if updated, otherwise false.</returns>
        public static bool IsVelraNoDataUpdated()
        {
            try
            {
                using var connection = CreateConnection();
                var cmd = connection.CreateCommand();
                // Presence-only check, like IsVelraNoInitialized. The stored Value is not
                // consulted.
                cmd.CommandText = @"SELECT 1 FROM app_metadata WHERE Key = 'IsVelraNoDataUpdated' LIMIT 1;";

                var result = cmd.ExecuteScalar();
                return result != null;
            }
            catch (Exception ex)
            {
                DebugLog.Log("检查 VelraNo 数据更新状态时出错: " + ex.Message, "IsVelraNoDataUpdated", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                // A read error counts as not updated.
                return false;
            }
        }
        
        /// <summary>
        /// Checks whether the database has been updated with the application.
        /// </summary>
        /// <returns>True if updated, otherwise false.</returns>
        public static bool IsUpdatedDbWithUpdateApp()
        {
            try
            {
                using var connection = CreateConnection();
                var       cmd        = connection.CreateCommand();
                // Unlike the presence checks above, this reads the Value text.
                cmd.CommandText = @"SELECT Value FROM app_metadata WHERE Key = 'IsUpdatedDbWithUpdateApp' LIMIT 1;";

                // A missing row and a NULL Value both become an empty string here, and both take
                // the first-run branch below.
                string value = cmd.ExecuteScalar()?.ToString() ?? string.Empty;

                // On the first call for a database lacking the key, 'False' is written so later
                // calls find a value, and the method reports false.
                if (string.IsNullOrEmpty(value))
                {
                    // Set db is not updated
                    using var transaction = connection.BeginTransaction();
                    cmd.Transaction = transaction;
                    cmd.CommandText = @"INSERT OR REPLACE INTO app_metadata (Id, Key, Value) 
                            VALUES (1, 'IsUpdatedDbWithUpdateApp', 'False');";
                    cmd.ExecuteNonQuery();
                    
                    // The transaction reuses the open connection and the same command, switched to
                    // the write statement.
                    transaction.Commit();

                    return false;
                }

                // Only the exact text 'True' counts. 'true' or '1' read as false, so callers of
                // SetIsUpdatedDbWithUpdateApp must pass exactly 'True' to mark the database
                // updated.
                return value == "True";
            }
            catch (Exception e)
            {
                DebugLog.Log("判断数据库是否已更新时出错: " + e.ToString(), "IsUpdatedDbWithUpdateApp", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                // Unlike the other checks here, an error reports true, so a failed read is treated
                // as already updated.
                return true;
            }
        }

        /// <summary>
        /// Sets whether the database has been updated with the application.
        /// </summary>
        /// <param name="value">The value indicating if updated.</param>
        public static void SetIsUpdatedDbWithUpdateApp(string value)
        {
            try
            {
                using var connection  = CreateConnection();
                using var transaction = connection.BeginTransaction();
                var       cmd         = connection.CreateCommand();

                cmd.Transaction = transaction;
                // Two statements in one command text, both under the transaction: the delete
                // clears every row for the key and the insert adds the new one. Readers see either
                // the old value or the new one, never neither.
                cmd.CommandText = @"DELETE FROM app_metadata WHERE Key = 'IsUpdatedDbWithUpdateApp';
                        INSERT INTO app_metadata (Key, Value) 
                        VALUES ('IsUpdatedDbWithUpdateApp', @value);";
                // Any string is stored as given. IsUpdatedDbWithUpdateApp treats only 'True' as
                // updated.
                cmd.Parameters.AddWithValue("value", value);
                cmd.ExecuteNonQuery();
                
                // A failure before this line disposes the transaction uncommitted, so the old row
                // is kept.
                transaction.Commit();
            }
            catch (Exception e)
            {
                DebugLog.Log("设置数据库更新状态时出错: " + e.ToString(), "SetIsUpdatedDbWithUpdateApp", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
        }

        /// <summary>
        /// Marks VelraNo data as updated in the metadata table.
        /// </summary>
        public static void MarkVelraNoDataUpdated()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // COUNT always returns exactly one row, and SQLite returns it as a 64-bit integer,
            // which is what the (long) unbox below needs. LIMIT 1 does not change the count.
            cmd.CommandText = @"SELECT COUNT(1) AS count FROM app_metadata WHERE Key = 'IsVelraNoDataUpdated' LIMIT 1;";
            // If not set
            if ((long)cmd.ExecuteScalar() == 0)
            {
                // No try block: a failure propagates and the uncommitted transaction rolls back on
                // dispose.
                using var transaction = connection.BeginTransaction();
                cmd.Transaction = transaction;
                // Writes only when the key is absent, so repeated calls leave one row. The row
                // carries Id 2, next to the Id 1 used by MarkVelraNoInitialized.
                cmd.CommandText = @"INSERT OR REPLACE INTO app_metadata (Id, Key, Value) 
                                    VALUES (2, 'IsVelraNoDataUpdated', 'True');";
                cmd.ExecuteNonQuery();
                
                transaction.Commit();
            }
        }
        
        /// <summary>
        /// Checks whether NGINX and PHP are initialized.
        /// </summary>
        /// <returns>True if initialized, otherwise false.</returns>
        public static bool IsNginxPHPInited()
        {
            try
            {
                using var connection = CreateConnection();
                var cmd = connection.CreateCommand();
                // Returns true as soon as one site is a PHP site served by NGINX with a non-empty
                // php_version. A NULL php_version also fails the != test, because comparisons with
                // NULL are never true.
                cmd.CommandText = @"SELECT 1 FROM sites WHERE website_type=@WebsiteType AND web_server_type=@WebServerType AND php_version!='' LIMIT 1;";
                cmd.Parameters.AddWithValue("@WebsiteType", WebsiteType.Php);
                cmd.Parameters.AddWithValue("@WebServerType", WebServerType.NGINX);

                // ExecuteScalar yields null when no site qualifies.
                var result = cmd.ExecuteScalar();
                return result != null;
            }
            catch (Exception ex)
            {
                DebugLog.Log("检查 NGINX 和 PHP 是否已初始化时出错: " + ex.Message, "IsNginxPHPInited", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                // Errors count as not initialized.
                return false;
            }
        }
        
        /// <summary>
        /// Creates the application metadata table.
        /// </summary>
        public static void CreateAppMetadataTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // No key and no unique constraint in this layout. Uniqueness of Key depends on the
            // delete-before-insert pattern used by the setter methods.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS app_metadata (
                                 Id INT DEFAULT NULL,
                                 Key TEXT,
                                 Value TEXT
                                );";

            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Creates the services table.
        /// </summary>
        public static void CreateServiceTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // sort_id is TEXT, while readers parse it as int. can_uninstall defaults to 0 for
            // inserts that leave it out, such as the seed methods below.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS services (
                                 service_name TEXT,
                                 display_name TEXT,
                                 category TEXT,
                                 version TEXT,
                                 latest_version TEXT,
                                 major_version TEXT,
                                 is_enabled INTEGER,
                                 can_uninstall INTEGER DEFAULT 0,
                                 is_installed INTEGER,
                                 is_show_on_list INTEGER,
                                 is_service INTEGER,
                                 pid INTEGER,
                                 sort_id TEXT,
                                 state TEXT
                                );";

            cmd.ExecuteNonQuery();

            // The unique index makes (service_name, major_version) the identity of a service row.
            // ImportService and the seed methods rely on it for INSERT OR IGNORE, UpdateService
            // relies on it for INSERT OR REPLACE, and the status updates address rows by the same
            // pair. Creating the index fails if the table already holds a duplicate pair.
            cmd.CommandText = @"CREATE UNIQUE INDEX IF NOT EXISTS idx_service_version ON services(service_name, major_version);";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates the settings table.
        /// </summary>
        public static void CreateSettingsTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // name has no unique constraint. UpsertSetting, UpsertSettingByKeyName and
            // InsertDefaultSettings check before inserting to keep one row per name. Several
            // update and delete methods act on every row sharing a name.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS global_configs (ID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, value TEXT);";

            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Creates the website groups table.
        /// </summary>
        public static void CreateWebsiteGroupsTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // Only an ID and a name. Sites point to a group through sites.website_group_id.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS website_groups (ID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT);";

            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Creates the websites table.
        /// </summary>
        public static void CreateWebsitesTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // This layout has no php_rewrite_rule_name column. InsertWebsite and UpdateWebsite
            // name that column in their SQL, so EnsureWebsiteRewriteRuleNameColumn must have added
            // it first. bind_port is written only by UpdateMailpitWebsite within this class.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS sites (
                                 ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                 name TEXT,
                                 domain TEXT,
                                 web_protocol INTEGER,
                                 website_type INTEGER,
                                 web_server_type INTEGER,
                                 php_version TEXT,
                                 php_rewrite_rule INTEGER,
                                 is_custom_port INTEGER,
                                 http_port TEXT,
                                 https_port TEXT,
                                 ssl_mode INTEGER,
                                 ssl_id TEXT,
                                 ssl_key_path TEXT,
                                 ssl_cert_path TEXT,
                                 public_root_path TEXT,
                                 starred INTEGER,
                                 is_fully_custom_mode INTEGER,
                                 fully_custom_code TEXT,
                                 redirect_code TEXT,
                                 redirect_url TEXT,
                                 proxy_host TEXT,
                                 proxy_port TEXT,
                                 bind_port INTEGER,
                                 is_cors_enabled INTEGER,
                                 cors_factor TEXT,
                                 website_group_id INTEGER,
                                 is_enabled INTEGER,
                                 is_deletable INTEGER,
                                 is_editable INTEGER,
                                 created_at DATETIME,
                                 updated_at DATETIME
                                );";
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Creates the templates table.
        /// </summary>
        public static void CreateTemplatesTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // Name is not unique in the schema. The upsert and TemplateExists check names at run
            // time instead of relying on a constraint.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS Templates (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    Category TEXT NOT NULL,
                                    Name TEXT NOT NULL,
                                    Template TEXT NOT NULL
                                );";
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Upserts a template record.
        /// </summary>
        public static void UpsertTemplate(string category, string name, string template)
        {
            using var connection = CreateConnection();
            // CreateConnection has already opened the connection before this call.
            connection.Open();
            var cmd = connection.CreateCommand();
            
            // Try update first
            cmd.CommandText = UpsertTemplateSql;
            cmd.Parameters.AddWithValue("@Category", category);
            cmd.Parameters.AddWithValue("@Name", name);
            cmd.Parameters.AddWithValue("@Template", template);

            // One ExecuteNonQuery runs both statements of UpsertTemplateSql. With no explicit
            // transaction, each statement commits on its own.
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Gets templates by category.
        /// </summary>
        public static TemplateModel[] GetTemplatesByCategory(string category)
        {
            var list = new List<TemplateModel>();
            
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // Exact, case-sensitive match on Category. An unknown category gives an empty array.
            // Rows come back in no set order.
            cmd.CommandText = @"SELECT Id, Category, Name, Template FROM Templates WHERE Category = @Category";
            cmd.Parameters.AddWithValue("@Category", category);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // ReadTemplateModel maps the row, so every template reader shares one column
                // mapping.
                list.Add(ReadTemplateModel(reader));
            }
            
            return list.ToArray();
        }

        /// <summary>
        /// Gets a template by name.
        /// </summary>
        public static TemplateModel? GetTemplateByName(string name)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // With duplicate names, LIMIT 1 picks one row without a defined order. Returns null
            // when the name is absent.
            cmd.CommandText = @"SELECT Id, Category, Name, Template FROM Templates WHERE Name = @Name LIMIT 1";
            cmd.Parameters.AddWithValue("@Name", name);
            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                return ReadTemplateModel(reader);
            }
            
            return null;
        }

        /// <summary>
        /// Gets a template by primary key id.
        /// </summary>
        public static TemplateModel? GetTemplateById(long id)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // Lookup by the AUTOINCREMENT primary key, so there is at most one row.
            cmd.CommandText = @"SELECT Id, Category, Name, Template FROM Templates WHERE Id = @Id LIMIT 1";
            cmd.Parameters.AddWithValue("@Id", id);
            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                return ReadTemplateModel(reader);
            }

            return null;
        }

        /// <summary>
        /// Checks whether a template name exists, optionally excluding a given id.
        /// </summary>
        public static bool TemplateExists(string name, long excludeId = -1L)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // With the default excludeId of -1, Id != @ExcludeId excludes nothing, because
            // AUTOINCREMENT ids start at 1. Example: renaming template 5 to 'x' calls
            // TemplateExists('x', 5), which counts only other rows named 'x', so the template's
            // own current name never counts as a clash.
            cmd.CommandText = @"SELECT COUNT(*) FROM Templates WHERE Name = @Name AND Id != @ExcludeId";
            cmd.Parameters.AddWithValue("@Name", name);
            cmd.Parameters.AddWithValue("@ExcludeId", excludeId);

            // COUNT arrives as a boxed long. Convert.ToInt64 accepts it without relying on the
            // exact boxed type.
            return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Updates a template by id.
        /// </summary>
        public static void UpdateTemplateById(long id, string name, string template)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // Category is left unchanged, and the new name's uniqueness is not checked here;
            // TemplateExists is the check this class provides. An unknown id updates nothing,
            // without error.
            cmd.CommandText = @"UPDATE Templates SET Name = @Name, Template = @Template WHERE Id = @Id";
            cmd.Parameters.AddWithValue("@Id", id);
            cmd.Parameters.AddWithValue("@Name", name);
            cmd.Parameters.AddWithValue("@Template", template);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes a template by id.
        /// </summary>
        public static void DeleteTemplateById(long id)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // An unknown id deletes nothing, without error.
            cmd.CommandText = @"DELETE FROM Templates WHERE Id = @Id";
            cmd.Parameters.AddWithValue("@Id", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes a template by name.
        /// </summary>
        public static void DeleteTemplateByName(string name)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // Removes every row with the name, in every category.
            cmd.CommandText = @"DELETE FROM Templates WHERE Name = @Name";
            cmd.Parameters.AddWithValue("@Name", name);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Syncs built-in NGINX and Apache rewrite rules from code seed data.
        /// </summary>
        public static void SyncBuiltinRewriteRules()
        {
            // Creating the table first lets the sync run even when Templates does not exist yet.
            CreateTemplatesTable();

            using var connection = CreateConnection();
            connection.Open();
            // One transaction for both categories. A failure partway leaves no rule from either
            // set written, because the transaction is disposed uncommitted.
            using var transaction = connection.BeginTransaction();
            var cmd = connection.CreateCommand();

            // The command text is set once and reused for every rule; only its parameters change.
            cmd.CommandText = UpsertTemplateSql;

            // The upsert matches on Name alone. A built-in rule whose name equals a template in
            // another category overwrites that row's category and text, and rules already present
            // are reset to the text from the code on every sync.
            SyncRewriteRuleCategory(cmd, TemplateCategory.NginxPhpRewriteRule, VelraNo.ConfigTemplate.RewriteRuleSeeds.BuildNginxBuiltinRules());
            SyncRewriteRuleCategory(cmd, TemplateCategory.ApachePhpRewriteRule, VelraNo.ConfigTemplate.RewriteRuleSeeds.BuildApacheBuiltinRules());

            transaction.Commit();
        }

        /// <summary>
        /// Receives the caller's prepared command, already attached to the caller's connection and
        /// transaction, and runs it once per dictionary entry.
        /// </summary>
        private static void SyncRewriteRuleCategory(SqliteCommand cmd, string category, IReadOnlyDictionary<string, string> rules)
        {
            foreach (var rule in rules)
            {
                // Clear drops the previous rule's three values before the next set is bound, so
                // each execution carries exactly one @Category, @Name and @Template.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Category", category);
                cmd.Parameters.AddWithValue("@Name", rule.Key);
                cmd.Parameters.AddWithValue("@Template", rule.Value);
                cmd.ExecuteNonQuery();
            }
        }

        private static TemplateModel ReadTemplateModel(IDataReader reader)
        {
            // Id is cast straight to long, the type SQLite returns for INTEGER values. The text
            // columns fall back to PHPType.None only when the indexer yields null; a DBNull
            // becomes an empty string through ToString.
            return new TemplateModel
            {
                Id = (long)reader["Id"],
                Category = reader["Category"]?.ToString() ?? PHPType.None,
                Name = reader["Name"]?.ToString() ?? PHPType.None,
                Template = reader["Template"]?.ToString() ?? PHPType.None
            };
        }

        /// <summary>
        /// Creates the databases table.
        /// </summary>
        public static void CreateDNSsTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // Builds the dbs table, one row per database entry, holding host, port, connection
            // address, credentials and workspace folder.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS dbs (
                                 ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                 name TEXT,
                                 type TEXT,
                                 version TEXT,
                                 host TEXT,
                                 port INTEGER,
                                 connection_addr TEXT,
                                 username TEXT,
                                 password TEXT,
                                 workspace_dir TEXT
                                );";
            cmd.ExecuteNonQuery(); 
        }
        
        /// <summary>
        /// Creates the certificates table.
        /// </summary>
        public static void CreateCertificatesTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // issued_at and expires_at are read back with DateTime.Parse, so they must hold
            // parseable text. host_ids is free text that UpdateCertificationHostId overwrites with
            // a single id.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS certificates (
                                 ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                 algorithm_type TEXT,
                                 common_name TEXT,
                                 serial_number TEXT,
                                 issuer TEXT,
                                 certkey_file TEXT,
                                 key_length TEXT,
                                 cert_file TEXT,
                                 issued_at DATETIME,
                                 expires_at DATETIME,
                                 usage_purpose TEXT,
                                 san TEXT,
                                 host_ids TEXT,
                                 request_method TEXT,
                                 managed_by TEXT,
                                 cert_status TEXT,
                                 password TEXT
                                );";
            cmd.ExecuteNonQuery(); 
        }
        
        /// <summary>
        /// Creates the AI models table.
        /// </summary>
        public static void CreateAIModelsTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // The UNIQUE pair (model_name, model_parameter) is the key the upsert methods look up.
            // A plain INSERT of an existing pair fails.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS ai_models (
                                 id INTEGER PRIMARY KEY AUTOINCREMENT,
                                 platform TEXT,
                                 model_name TEXT,
                                 model_parameter TEXT,
                                 model_size TEXT,
                                 is_installed INTEGER,
                                 UNIQUE(model_name, model_parameter)
                                );";
            cmd.ExecuteNonQuery(); 
        }

        /// <summary>
        /// Creates the backups table.
        /// </summary>
        public static void CreateBackupsTable()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // The column set and the UNIQUE pair mirror ai_models exactly.
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS backups (
                                 ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                 platform TEXT,
                                 model_name TEXT,
                                 model_parameter TEXT,
                                 model_size TEXT,
                                 is_installed INTEGER,
                                 UNIQUE(model_name, model_parameter)
                                );";
            cmd.ExecuteNonQuery(); 
        }

        /// <summary>
        /// Retrieves all service records from the services table.
        /// </summary>
        /// <returns>An array of ServiceItemModel instances.</returns>
        public static ServiceItemModel[] GetAllServices()
        {
            var list = new List<ServiceItemModel>();
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // SELECT * combined with lookups by column name keeps the mapping independent of
            // column order.
            cmd.CommandText = @"SELECT * FROM services ORDER BY display_name ASC";
            
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The flag columns are cast to long, so they must hold integers; a NULL arrives as
                // DBNull and the cast throws InvalidCastException, ending the whole read. sort_id
                // is TEXT and goes through TryParse, e.g. '24' gives 24 and '' gives 0. Booleans
                // bound by InsertService are stored as 0/1 integers, which these casts expect.
                var item = new ServiceItemModel(
                    reader[ServiceName.ColumnServiceName]?.ToString() ?? string.Empty,
                    reader[ServiceName.ColumnDisplayName]?.ToString() ?? string.Empty,
                    reader[ServiceName.ColumnCategory]?.ToString() ?? string.Empty,
                    reader[ServiceName.ColumnVersion]?.ToString() ?? string.Empty,
                    reader[ServiceName.ColumnLatestVersion]?.ToString() ?? string.Empty,
                    reader[ServiceName.ColumnMajorVersion]?.ToString() ?? string.Empty,
                    (long)reader[ServiceName.ColumnIsEnabled] != 0,
                   (long)reader[ServiceName.ColumnIsInstalled] != 0,
                    (long)reader[ServiceName.ColumnIsShowOnList] != 0,
                   (long)reader["is_service"] != 0,
                    reader[ServiceName.ColumnPID]?.ToString() ?? string.Empty,
                   int.TryParse(reader[ServiceName.ColumnSortID]?.ToString(), out var sortId) ? sortId : 0,
                   reader[ServiceName.ColumnState]?.ToString() ?? string.Empty,
                    (long)reader[ServiceName.ColumnCanUninstall] != 0
                );
                list.Add(item);
            }
            
            return list.ToArray();
        }

        /// <summary>
        /// Retrieves all webserver records from the services table.
        /// </summary>
        /// <returns>An array of ServiceItemModel instances.</returns>
        public static ServiceItemModel[] GetAllWebserver()
        {
            var list = new List<ServiceItemModel>();
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // category is compared exactly and case-sensitively, so a row whose category is
            // 'webserver' in lower case, as AddJSApacheServices inserts for Apache, is not
            // returned.
            cmd.CommandText = @"SELECT * FROM services WHERE category = 'Webserver' ORDER BY display_name ASC;";
            
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Unlike GetAllServices, the text columns call ToString without a null guard. A
                // NULL column still yields DBNull, whose ToString is an empty string.
                var item = new ServiceItemModel(
                    reader[ServiceName.ColumnServiceName].ToString(),
                    reader[ServiceName.ColumnDisplayName].ToString(),
                    reader[ServiceName.ColumnCategory].ToString(),
                    reader[ServiceName.ColumnVersion].ToString(),
                    reader[ServiceName.ColumnLatestVersion].ToString(),
                    reader[ServiceName.ColumnMajorVersion].ToString(),
                    (long)reader[ServiceName.ColumnIsEnabled] != 0,
                    (long)reader[ServiceName.ColumnIsInstalled] != 0,
                    (long)reader[ServiceName.ColumnIsShowOnList] != 0,
                    (long)reader["is_service"] != 0,
                    reader[ServiceName.ColumnPID].ToString(),
                    int.TryParse(reader[ServiceName.ColumnSortID].ToString(), out var sortId) ? sortId : 0,
                    reader[ServiceName.ColumnState].ToString(),
                    (long)reader[ServiceName.ColumnCanUninstall] != 0
                );
                list.Add(item);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Retrieves all installed major versions for a specific service.
        /// </summary>
        /// <param name="serviceName">The name of the service</param>
        /// <returns>An array of VersionItem instances for all installed versions</returns>
        public static VersionItem[] GetServiceVersionList(string serviceName)
        {
            var list = new List<VersionItem>();
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // major_version is TEXT, so DESC sorts as text: '8.4' comes before '10.1' because '8'
            // is greater than '1'.
            cmd.CommandText = @"SELECT * FROM services WHERE service_name=@ServiceName  AND is_installed = 1 ORDER BY major_version DESC";
            cmd.Parameters.AddWithValue("@ServiceName", serviceName);

            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = reader[ServiceName.ColumnDisplayName].ToString();
                    // is_installed is read through ToString and compared with '1', the text form
                    // of a stored true.
                    bool isInstalled = reader[ServiceName.ColumnIsInstalled].ToString().Equals("1");
                    
                    string state = "未启动";
                    // The state shown comes from the in-memory AppSettings.Instance.AllServices
                    // list, matched by display name, not from the row's state column. A version
                    // counts as '运行中' only when that entry is enabled and its State is '运行中'.
                    // Otherwise, or with no matching entry or an uninstalled row, it stays '未启动'.
                    var serviceItem = AppSettings.Instance.AllServices?.FirstOrDefault(d => d.DisplayName == name);
                    if (serviceItem != null && isInstalled)
                    {
                        state = serviceItem.IsEnabled && serviceItem.State == "运行中"
                            ? "运行中"
                            : "未启动";
                    }
                    
                    // Check if this version is installed and pass actual installation status
                    var versionItem = new VersionItem(
                        reader[ServiceName.ColumnServiceName].ToString(),
                        name,
                        reader[ServiceName.ColumnMajorVersion].ToString(),
                        isInstalled,
                        state
                    );
                    
                    list.Add(versionItem);
                }
            }
            
            return list.ToArray();
        }
        
        /// <summary>
        /// Get service sub menu items
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static SubNavItemModel[] GetServiceMenuItems(string serviceName)
        {
            var list = new List<SubNavItemModel>();
            using var connection = CreateConnection();
            connection.Open();
            
            var cmd = connection.CreateCommand();
            
            // Get all sub-menu items for service
            cmd.CommandText = "SELECT * FROM services WHERE category = 'Service' AND service_name != 'Webserver' AND service_name=@ServiceName ORDER BY display_name ASC";
            
            // The name is lowercased before the exact match, so rows are found only when
            // service_name is stored in lower case. Only rows in the 'Service' category qualify.
            cmd.Parameters.AddWithValue("@ServiceName", serviceName.ToLower());

            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = reader[ServiceName.ColumnDisplayName].ToString();
                    bool isInstalled = reader[ServiceName.ColumnIsInstalled].ToString() == "1";
                    
                    // isAvaiableEnabled mirrors the in-memory entry's IsEnabled. It stays false
                    // for uninstalled rows and for rows with no in-memory entry, alongside the
                    // '未启动' state.
                    bool isAvaiableEnabled = false;
                    string state = "未启动";
                    var serviceItem = AppSettings.Instance.AllServices?.FirstOrDefault(d => d.DisplayName == name);
                    if (serviceItem != null && isInstalled)
                    {
                        isAvaiableEnabled = serviceItem.IsEnabled;
                        state = serviceItem.IsEnabled && serviceItem.State == "运行中"
                            ? "运行中"
                            : "未启动";
                    }

                    
                    // Check if this version is installed and pass actual installation status
                    var subNavItem = new SubNavItemModel(reader[ServiceName.ColumnServiceName].ToString(),
                        name,
                        serviceName,
                        isInstalled,
                        state,
                        isAvaiableEnabled,
                        true,
                        false
                    );
                    
                    list.Add(subNavItem);
                }
            }
            
            return list.ToArray();
        }
        
        /// <summary>
        /// Gets the PHP version item for the given PHP display name from the database
        /// </summary>
        /// <param name="phpVersion">The PHP display name</param>
        /// <returns>The PHP version item or null if not found</returns>
        public static VersionItem? GetSelectedPhpVersionForWebsite(string phpVersion)
        {
            VersionItem? list = null;
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // Matches PHP rows by exact display name, with category 'PHP' and service_name 'php'
            // compared case-sensitively.
            cmd.CommandText = @"SELECT * FROM services WHERE category = 'PHP' AND service_name != 'Webserver' AND service_name='php' AND display_name=@PhpVersion ORDER BY display_name ASC";
            cmd.Parameters.AddWithValue("@PhpVersion", phpVersion);
            
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // If several rows match, each one overwrites the previous, so the last row
                    // read is returned; null when none match. Unlike GetServiceVersionList, the
                    // state here is the stored column.
                    list = new VersionItem(
                        reader[ServiceName.ColumnServiceName].ToString(),
                        reader[ServiceName.ColumnDisplayName].ToString(),
                        reader[ServiceName.ColumnMajorVersion].ToString(),
                        reader[ServiceName.ColumnIsInstalled].ToString().Equals("1"),
                        reader[ServiceName.ColumnState].ToString()
                        );
                }
            }
            
            return list;
        }
        
        /// <summary>
        /// Gets the last installed service version for a given service name.
        /// </summary>
        /// <param name="serviceName">The service name (e.g., Webserver, MySQL).</param>
        /// <returns>The display name of the latest installed version or empty string if none.</returns>
        public static string GetLastInstalledServiceVersion(string serviceName)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // Ordered by major_version as text, like GetServiceVersionList, so "latest" means the
            // greatest text value, not the highest number.
            cmd.CommandText = @"SELECT display_name FROM services WHERE service_name=@ServiceName AND is_installed = 1 ORDER BY major_version DESC LIMIT 1";
            cmd.Parameters.AddWithValue("@ServiceName", serviceName);
            
            var result = cmd.ExecuteScalar();
            // The (string) cast expects a TEXT display_name. PHPType.None is returned when no
            // installed row exists.
            return result != null ? (string)result : PHPType.None;
        }
        
        /// <summary>
        /// Gets a list of all installed language runtime versions.
        /// </summary>
        /// <returns>List of installed versions.</returns>
        public static List<string> GetInstalledPHPVersionList()
        {
            var list = new List<string>();
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // Covers several language runtimes, not only PHP. COLLATE NOCASE lets 'php' and 'PHP'
            // both match, and DISTINCT folds rows that share a display name.
            cmd.CommandText = @"SELECT DISTINCT display_name FROM services where service_name COLLATE NOCASE IN('PHP', 'Python', 'Ruby', 'NodeJS', 'Elixir', 'Deno', 'Bun') AND is_installed = 1;";
            
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string serviceName = reader[ServiceName.ColumnDisplayName].ToString();
                list.Add(serviceName);
            }
            
            return list;
        }
        
        /// <summary>
        /// Retrieves the installed SQLServer details.
        /// </summary>
        /// <returns>An array of ViewModel.VersionItem objects representing installed SQLServer instances.</returns>
        public static VersionItem[] GetSQLServerVersionList()
        {
            var list = new List<VersionItem>();
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // Installed rows for these data and cache services, matched case-insensitively and
            // ordered by display name.
            cmd.CommandText = @"SELECT * FROM services where service_name COLLATE NOCASE IN('MongoDB', 'Memcached', 'MySQL', 'PostgreSQL', 'MariaDB', 'MinIO', 'Minio-Mc', 'Meilisearch', 'Redis') AND is_installed = 1 order by display_name asc;";
            
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The state is the stored column, not the in-memory service list used by
                // GetServiceVersionList.
                var item = new VersionItem(
                    reader[ServiceName.ColumnServiceName].ToString(),
                    reader[ServiceName.ColumnDisplayName].ToString(),
                    reader[ServiceName.ColumnMajorVersion].ToString(),
                    reader[ServiceName.ColumnIsInstalled].ToString().Equals("1"),
                    reader[ServiceName.ColumnState].ToString()
                    );
                list.Add(item);
            }
            
            return list.ToArray();
        }
        
        /// <summary>
        /// Checks whether any webserver (like nginx) service is installed.
        /// </summary>
        /// <returns>True if a webserver is installed, otherwise false.</returns>
        public static bool HasInstalledWebServer()
        {
            try
            {
                using var connection = CreateConnection();
                connection.Open();
                
                // Query to check if any webserver service is installed
                var cmd = connection.CreateCommand();
                cmd.CommandText = @"SELECT COUNT(*) FROM services WHERE category = 'Webserver' AND is_installed = 1;";

                var result = cmd.ExecuteScalar();
                // COUNT(*) always yields one long, so ExecuteScalar is never null here. Any error
                // reads as no web server installed.
                return (long)result > 0;
            }
            catch (Exception ex)
            {
                DebugLog.Log("检查已安装的Web服务器时出错: " + ex.Message, "HasInstalledWebServer", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return false;
            }
        }
        
        /// <summary>
        /// Check whether a PHP version is installed or not
        /// </summary>
        /// <param name="phpVersion"></param>
        /// <returns></returns>
        public static bool IsSelectedPHPVersionInstalled(string phpVersion)
        {
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // category 'PHP', service_name 'php' and the display name are all compared exactly,
            // and only installed rows count.
            cmd.CommandText = @"SELECT COUNT(*) FROM services WHERE category = 'PHP' AND service_name != 'Webserver' AND service_name='php' AND display_name=@PhpVersion AND is_installed = 1;";
            cmd.Parameters.AddWithValue("@PhpVersion", phpVersion);
            
            var result = cmd.ExecuteScalar();
            return (long)result > 0;
        }
        
        /// <summary>
        /// Check whether a service is installed or not
        /// </summary>
        public static bool IsServiceInstalled(string serviceName, string majorVersion = "")
        {
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // The major_version filter is added only when a value is given, so an empty
            // majorVersion counts rows of every version. is_installed is not part of the filter,
            // so any row for the name counts, installed or not.
            cmd.CommandText = @"SELECT COUNT(*) FROM services WHERE service_name=@ServiceName" + (string.IsNullOrEmpty(majorVersion) ? string.Empty : " AND major_version = @MajorVersion");
            // Lowercased, so only rows whose service_name is stored in lower case can match.
            cmd.Parameters.AddWithValue("@ServiceName", serviceName.ToLower());
            
            if (!string.IsNullOrEmpty(majorVersion))
            {
                cmd.Parameters.AddWithValue("@MajorVersion", majorVersion);
            }
            
            var result = cmd.ExecuteScalar();
            
            return (long)result > 0;
        }

        /// <summary>
        /// Get default service version newer than the current version.
        /// </summary>
        /// <param name="serviceName">Service name (e.g. Node.js)</param>
        /// <param name="currentVersion">Current version (e.g. 24.11.0)</param>
        /// <returns>The newer major version, or an empty value if none.</returns>
        public static string GetDefaultSercieVersioNewerThanCurrent(string serviceName, string currentVersion)
        {
            string result = PHPType.None;
            // int.Parse throws FormatException unless what remains after removing
            // PHPType.GoDefaultKey is a plain integer. That exception is not caught here.
            int majorCurrentMajorVersion = int.Parse(currentVersion.Replace(PHPType.GoDefaultKey, PHPType.None));
            
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            // REPLACE drops the dots before the integer cast, so '8.2' compares as 82 and
            // '24.12.0' as 24120. The current version must be reduced the same way for the
            // comparison to line up. LIMIT 1 with no ORDER BY returns any qualifying row.
            cmd.CommandText = @"SELECT major_version FROM services WHERE service_name=@ServiceName AND category != 'Service' AND is_installed = 1 AND CAST(REPLACE(major_version, '.', '') AS INTEGER) > @Version AND is_service_default = 1 LIMIT 1";
            cmd.Parameters.AddWithValue("@ServiceName", serviceName);
            cmd.Parameters.AddWithValue("@Version", majorCurrentMajorVersion);
            
            object scalar = cmd.ExecuteScalar();
            // Without a qualifying row, the result stays PHPType.None.
            if (scalar != null)
            {
                result = scalar.ToString()!;
            }

            return result ?? PHPType.None;
        }
        
        /// <summary>
        /// Inserts a new service record.
        /// </summary>
        /// <param name="serviceItem">The service item model to insert</param>
        public static void InsertService(ServiceItemModel serviceItem)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            var cmd = connection.CreateCommand();
            // A plain INSERT: a row with the same (service_name, major_version) breaks the unique
            // index and throws, and the transaction is disposed without commit.
            cmd.CommandText = @"INSERT INTO services(service_name, display_name, category, version, latest_version, major_version, is_enabled, is_installed, is_show_on_list, is_service, pid, sort_id, state, can_uninstall) 
                                VALUES(@ServiceName, @DisplayName, @Category, @Version, @LatestVersion, @MajorVersion, @IsEnabled, @IsInstalled, @IsShowOnList, @IsService, @Pid, @SortId, @State, @CanUninstall)";
            
            // Names without @ bind to the @-prefixed placeholders in the SQL.
            cmd.Parameters.AddWithValue("ServiceName", serviceItem.ServiceName);
            cmd.Parameters.AddWithValue("DisplayName", serviceItem.DisplayName);
            cmd.Parameters.AddWithValue("Category", serviceItem.Category);
            cmd.Parameters.AddWithValue("Version", serviceItem.Version);
            cmd.Parameters.AddWithValue("LatestVersion", serviceItem.LatestVersion);
            cmd.Parameters.AddWithValue("MajorVersion", serviceItem.MajorVersion);
            cmd.Parameters.AddWithValue("IsEnabled", serviceItem.IsEnabled);
            cmd.Parameters.AddWithValue("IsInstalled", serviceItem.IsInstalled);
            cmd.Parameters.AddWithValue("IsShowOnList", serviceItem.IsShowOnList);
            cmd.Parameters.AddWithValue("IsService", serviceItem.IsService);
            cmd.Parameters.AddWithValue("Pid", serviceItem.Pid);
            cmd.Parameters.AddWithValue("SortId", serviceItem.SortId);
            cmd.Parameters.AddWithValue("State", serviceItem.State);
            cmd.Parameters.AddWithValue("CanUninstall", serviceItem.CanUninstall);
            
            cmd.ExecuteNonQuery();
            
            // Single-row insert committed on its own.
            transaction.Commit();
        }

        /// <summary>
        /// Imports multiple service records into the database.
        /// </summary>
        /// <param name="services">Collection of service item models to import</param>
        public static void ImportService(IEnumerable<ServiceItemModel> services)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            var cmd = connection.CreateCommand();
            // OR IGNORE skips any service whose (service_name, major_version) already exists.
            // Importing the same list twice keeps the first rows together with their installed and
            // running status.
            cmd.CommandText = @"INSERT OR IGNORE INTO services(service_name, display_name, category, version, latest_version, major_version, is_enabled, is_installed, is_show_on_list, is_service, pid, sort_id, state, can_uninstall) 
                                VALUES(@ServiceName, @DisplayName, @Category, @Version, @LatestVersion, @MajorVersion, @IsEnabled, @IsInstalled, @IsShowOnList, @IsService, @Pid, @SortId, @State, @CanUninstall)";
            
            foreach (var service in services)
            {
                // Clear before each item, so the reused command carries exactly one value for each
                // of the fourteen placeholders.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("ServiceName", service.ServiceName);
                cmd.Parameters.AddWithValue("DisplayName", service.DisplayName);
                cmd.Parameters.AddWithValue("Category", service.Category);
                cmd.Parameters.AddWithValue("Version", service.Version);
                cmd.Parameters.AddWithValue("LatestVersion", service.LatestVersion);
                cmd.Parameters.AddWithValue("MajorVersion", service.MajorVersion);
                cmd.Parameters.AddWithValue("IsEnabled", service.IsEnabled);
                cmd.Parameters.AddWithValue("IsInstalled", service.IsInstalled);
                cmd.Parameters.AddWithValue("IsShowOnList", service.IsShowOnList);
                cmd.Parameters.AddWithValue("IsService", service.IsService);
                cmd.Parameters.AddWithValue("Pid", service.Pid);
                cmd.Parameters.AddWithValue("SortId", service.SortId);
                cmd.Parameters.AddWithValue("State", service.State);
                cmd.Parameters.AddWithValue("CanUninstall", service.CanUninstall);
                
                cmd.ExecuteNonQuery();
            }
            
            // All rows commit together. A throw midway disposes the transaction and none of the
            // batch is kept.
            transaction.Commit();
        }
        
        /// <summary>
        /// Inserts or replaces a service record.
        /// </summary>
        /// <param name="service">The service item model to update</param>
        public static void UpdateService(ServiceItemModel service)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // OR REPLACE deletes the row holding the same (service_name, major_version) and
            // inserts a fresh one built from the model's fourteen values, so every stored column
            // is overwritten. With no existing row it simply inserts.
            cmd.CommandText = @"INSERT OR REPLACE INTO services(service_name, display_name, category, version, latest_version, major_version, is_enabled, is_installed, is_show_on_list, is_service, pid, sort_id, state, can_uninstall) 
                               VALUES (@ServiceName, @DisplayName, @Category, @Version, @LatestVersion, @MajorVersion, @IsEnabled, @IsInstalled, @IsShowOnList, @IsService, @Pid, @SortId, @State, @CanUninstall)";
            cmd.Parameters.AddWithValue("ServiceName", service.ServiceName);
            cmd.Parameters.AddWithValue("DisplayName", service.DisplayName);
            cmd.Parameters.AddWithValue("Category", service.Category);
            cmd.Parameters.AddWithValue("Version", service.Version);
            cmd.Parameters.AddWithValue("LatestVersion", service.LatestVersion);
            cmd.Parameters.AddWithValue("MajorVersion", service.MajorVersion);
            cmd.Parameters.AddWithValue("IsEnabled", service.IsEnabled);
            cmd.Parameters.AddWithValue("IsInstalled", service.IsInstalled);
            cmd.Parameters.AddWithValue("IsShowOnList", service.IsShowOnList);
            cmd.Parameters.AddWithValue("IsService", service.IsService);
            cmd.Parameters.AddWithValue("Pid", service.Pid);
            cmd.Parameters.AddWithValue("SortId", service.SortId);
            cmd.Parameters.AddWithValue("State", service.State);
            cmd.Parameters.AddWithValue("CanUninstall", service.CanUninstall);
            
            cmd.ExecuteNonQuery();
            
            transaction.Commit();
        }
        
        /// <summary>
        /// Updates the status of an existing service record.
        /// </summary>
        /// <param name="serviceItem">The service item model to update</param>
        public static void UpdateServiceStatus(ServiceItemModel serviceItem)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // Touches only the status fields of the row named by the pair. If no row matches,
            // nothing changes and no error is raised.
            cmd.CommandText = @"UPDATE services SET is_enabled=@IsEnabled, is_installed=@IsInstalled, sort_id=@SortId, state=@State, pid=@Pid WHERE service_name=@ServiceName AND major_version=@MajorVersion";
            cmd.Parameters.AddWithValue("ServiceName", serviceItem.ServiceName);
            cmd.Parameters.AddWithValue("MajorVersion", serviceItem.MajorVersion);
            cmd.Parameters.AddWithValue("IsEnabled", serviceItem.IsEnabled);
            cmd.Parameters.AddWithValue("IsInstalled", serviceItem.IsInstalled);
            cmd.Parameters.AddWithValue("SortId", serviceItem.SortId);
            cmd.Parameters.AddWithValue("State", serviceItem.State);
            cmd.Parameters.AddWithValue("Pid", serviceItem.Pid);
            
            cmd.ExecuteNonQuery();
            
            transaction.Commit();
        }

        /// <summary>
        /// Batch updates service status for multiple services in a single transaction.
        /// </summary>
        /// <param name="serviceItems">Collection of service items to update</param>
        public static void BatchUpdateServiceStatus(IEnumerable<ServiceItemModel> serviceItems)
        {
            // A null or empty sequence returns without opening the database. Any() starts one
            // enumeration and the foreach below starts another, so the sequence is read twice.
            if (serviceItems == null || !serviceItems.Any())
            {
                return;
            }

            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            try
            {
                foreach (var serviceItem in serviceItems)
                {
                    // A new command for each item, all running on the one transaction.
                    var cmd = connection.CreateCommand();
                    cmd.CommandText = @"UPDATE services SET state=@State, pid=@Pid WHERE service_name=@ServiceName AND major_version=@MajorVersion";
                    cmd.Parameters.AddWithValue("ServiceName", serviceItem.ServiceName);
                    cmd.Parameters.AddWithValue("MajorVersion", serviceItem.MajorVersion);
                    cmd.Parameters.AddWithValue("State", serviceItem.State);
                    cmd.Parameters.AddWithValue("Pid", serviceItem.Pid);
                    
                    cmd.ExecuteNonQuery();
                }
                
                transaction.Commit();
            }
            catch (Exception)
            {
                // Explicit rollback, then rethrow: one failing row undoes every earlier update in
                // the batch.
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Updates the service status by name and major version
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="majorVersion"></param>
        /// <param name="version"></param>
        public static void UpdateServiceStatusByName(string serviceName, string majorVersion, string? version = null)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();

            // Update a specific version's installation status and state
            if (!string.IsNullOrEmpty(version))
            {
                // With a version: the single row for the pair is marked 'Stopped' and its version
                // is stored.
                cmd.CommandText = @"UPDATE services SET state = @State, version = @Version WHERE service_name=@ServiceName AND major_version=@MajorVersion";
                cmd.Parameters.AddWithValue("Version", version);
            }
            // Update all service versions
            else
            {
                // Without a version: every row whose state is exactly 'Running' becomes 'Stopped',
                // whatever its name. The ServiceName and MajorVersion values bound below are not
                // referenced by this text.
                cmd.CommandText = @"UPDATE services SET state = @State WHERE state = 'Running'";
            }
            // Both branches write the literal 'Stopped'.
            cmd.Parameters.AddWithValue("State", "Stopped");

            cmd.Parameters.AddWithValue("ServiceName", serviceName);
            cmd.Parameters.AddWithValue("MajorVersion", majorVersion);

            cmd.ExecuteNonQuery();
            
            transaction.Commit();
        }

        /// <summary>
        /// Updates the service pack
        /// </summary>
        public static void updatePack()
        {
            // Resets running services first. AI models are then seeded only when ai_models is
            // empty, so existing model rows and their is_installed flags are left alone.
            ServiceDataUpdatePack();
            
            if (GetAIModelCount() == 0)
            {
                UpsertAllAiModel();
            }
        }

        /// <summary>
        /// Updates service data for pack.
        /// </summary>
        public static void ServiceDataUpdatePack()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // Only rows whose state is exactly 'Running' are reset, and the reset also clears
            // is_installed, is_enabled, sort_id and pid. The match is case-sensitive, so rows
            // seeded with 'RUNNING' are not touched.
            cmd.CommandText = @"UPDATE services SET is_enabled=0, is_installed=0, sort_id=0, state=@State, pid=0 WHERE state = 'Running'";
            cmd.Parameters.AddWithValue("State", "Stopped");
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }
        
        /// <summary>
        /// Updates Mailpit category to Mail.
        /// </summary>
        public static void UpdateMailpitCategoryToMail()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // Exact, lower-case match on 'mailpit'. Rows stored under another spelling are left as
            // they are.
            cmd.CommandText = @"UPDATE services SET category = 'Mail' WHERE service_name = 'mailpit';";
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }
        
        /// <summary>
        /// Adds MinIO and Meilisearch to service.
        /// </summary>
        public static void AddMinIOMeilisearchToService()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // can_uninstall is not listed, so new rows get its DEFAULT 0. OR IGNORE makes the seed
            // repeatable: rows whose (service_name, major_version) already exist are kept as they
            // are.
            cmd.CommandText = @"INSERT OR IGNORE INTO services(service_name, display_name, category, version, latest_version, major_version, is_enabled, is_installed, is_show_on_list, is_service, pid, sort_id, state) 
                                VALUES
                                    ('MinIO', 'MinIO 2024.10.29', 'Database', '2024.10.29', '2024.10.29', '2024.10.29', 0, 0, 1, 1, 0, '3', 'RUNNING'),
                                    ('Minio-Mc', 'Minio-Mc 2025.23.16', 'Tool', '2025.23.16', '2025.23.16', '2025.23.16', 0, 0, 0, 0, 0, '', ''),
                                    ('Meilisearch', 'Meilisearch 1.13.3', 'Database', '1.13.3', '1.13.3', '1.13.3', 0, 0, 1, 1, 0, '9', 'RUNNING');";
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }
        
        /// <summary>
        /// Adds nat services.
        /// </summary>
        public static void AddNatServices()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // Same OR IGNORE pattern. The display name keeps the padding spaces of the literal.
            cmd.CommandText = @"INSERT OR IGNORE INTO services(service_name, display_name, category, version, latest_version, major_version, is_enabled, is_installed, is_show_on_list, is_service, pid, sort_id, state) 
                                VALUES('nat', 'Nat      72.1.1487', 'Tool', '72.1.1487', '72.1.1487', '72.1.1487', 0, 0, 1, 0, 0, '18888', 'FREE');";
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }
        
        /// <summary>
        /// Adds Apache and JavaScript services.
        /// </summary>
        public static void AddJSApacheServices()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // The category text differs per row ('webserver', 'runtime', 'Javascript Runtime',
            // 'Tool'). Lookups elsewhere compare category exactly, so these spellings decide which
            // queries see each row.
            cmd.CommandText = @"INSERT OR IGNORE INTO services(service_name, display_name, category, version, latest_version, major_version, is_enabled, is_installed, is_show_on_list, is_service, pid, sort_id, state)
                                VALUES
                                    ('Apache','httpd 245.2.0','webserver','245.2.0','245.2.0','245.2.0',1,0,1,1,0,'24','FREE'),
                                    ('Node.js','Node.js 24.12.0','runtime','24.12.0','24.12.0','24.12.0',0,0,0,0,0,'','FREE'),
                                    ('Bun','Bun 1.3.5','Javascript Runtime','1.3.5','1.3.5','1.3.5',0,0,0,0,0,'','FREE'),
                                    ('Deno','Deno 2.6.4','Javascript Runtime','2.6.4','2.6.4','2.6.4',0,0,0,0,0,'','FREE'),
                                    ('Yarn','Yarn 1.22.22','Tool','1.22.22','1.22.22','1.22.22',0,0,0,0,0,'','FREE');";
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }

        /// <summary>
        /// Updates service data for Bun and Deno.
        /// </summary>
        public static void UpdateServiceDataForBunDeno()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // Rebuilds display_name from service_name and latest_version, e.g. 'Bun' with '1.3.5'
            // becomes 'Bun 1.3.5', and copies latest_version into version and major_version.
            // Changing major_version moves the row's key, so an existing row with the new pair
            // makes the unique index reject the update.
            cmd.CommandText = @"UPDATE services SET display_name = service_name || ' ' || latest_version, version = latest_version, major_version = latest_version WHERE service_name IN ('Bun', 'Deno');";
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }
        
        /// <summary>
        /// Adds Simple Acme to service.
        /// </summary>
        public static void AddSimpleAcmeToService()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // A plain INSERT, unlike the other seeds: a second run hits the unique index on
            // ('acme', '1.16.0') and throws before Commit.
            cmd.CommandText = @"INSERT INTO services(service_name, display_name, category, version, latest_version, major_version, is_enabled, is_installed, is_show_on_list, is_service, pid, sort_id, state) 
                                VALUES
                                    ('acme', 'Acme     1.16.0', 'Tool', '1.16.0', '1.16.0', '1.16.0', 0, 0, 0, 0, 0, '', 'FREE')";
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }
        
        /// <summary>
        /// Updates service to latest version.
        /// </summary>
        public static void UpdateServiceToLatestVersion(string serviceName, string majorVersion)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // Copies the stored latest_version into version for one row. latest_version itself is
            // filled by BatchUpdateLatestVersions.
            cmd.CommandText = @"UPDATE services SET version=latest_version WHERE service_name=@ServiceName AND major_version=@MajorVersion";
            
            cmd.Parameters.AddWithValue("ServiceName", serviceName);
            cmd.Parameters.AddWithValue("MajorVersion", majorVersion);
            
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }

        /// <summary>
        /// Updates service version for a specific major version.
        /// </summary>
        public static void UpdateServiceVersion(string serviceName, string majorVersion, string fullVersion)
        {
            // A null or empty fullVersion returns without touching the database.
            if (string.IsNullOrEmpty(fullVersion))
            {
                return;
            }
            
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"UPDATE services SET version=@Version WHERE service_name=@ServiceName AND major_version=@MajorVersion";
            cmd.Parameters.AddWithValue("ServiceName", serviceName);
            cmd.Parameters.AddWithValue("MajorVersion", majorVersion);
            cmd.Parameters.AddWithValue("Version", fullVersion);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        
        /// <summary>
        /// Batch updates multiple service latest versions
        /// </summary>
        /// <param name="updates">Service name and version mapping (service_majorversion -> latest_version)</param>
        public static void BatchUpdateLatestVersions(Dictionary<string, string> updates)
        {
            if (updates == null || updates.Count == 0)
                return;

            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            foreach (var update in updates)
            {
                // Keys must split on '_' into exactly two parts. Example: 'mysql_8.0' gives
                // service 'mysql' and major version '8.0'. A key with no underscore, or with two
                // such as 'minio_mc_1', is skipped without notice.
                var parts = update.Key.Split('_');
                if (parts.Length == 2)
                {
                    var serviceName = parts[0];
                    var majorVersion = parts[1];
                    var latestVersion = update.Value;

                    // A new command per entry, all under the shared transaction.
                    var cmd = connection.CreateCommand();
                    cmd.CommandText = @"UPDATE services SET latest_version=@LatestVersion WHERE service_name=@ServiceName AND major_version=@MajorVersion";
                    
                    cmd.Parameters.AddWithValue("ServiceName", serviceName);
                    cmd.Parameters.AddWithValue("MajorVersion", majorVersion);
                    cmd.Parameters.AddWithValue("LatestVersion", latestVersion);
                    
                    // rowsAffected is 0 when the pair is not in services, so only real changes are
                    // logged.
                    var rowsAffected = cmd.ExecuteNonQuery();
                    if (rowsAffected > 0)
                    {
                        DebugLog.Log($"✓ 已更新数据库: {serviceName} v{majorVersion} -> {latestVersion}", 
                            "BatchUpdateLatestVersions", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                    }
                }
            }

            // Every update in the dictionary commits together.
            transaction.Commit();
        }

        #region Website related methods

        /// <summary>
        /// Checks whether a website exists by its single domain.
        /// </summary>
        /// <param name="singleDomain">Domain without port (for example example.com)</param>
        /// <returns>True if exists, otherwise false.</returns>
        public static bool IsWebsiteExistBySingleDomain(string singleDomain)
        {
            // Null, empty or whitespace input returns false without a query.
            if (string.IsNullOrWhiteSpace(singleDomain))
            {
                return false;
            }

            string normalizedDomain = singleDomain.Trim();

            using var connection = CreateConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            // An exact match on the whole domain column after trimming the input, so a stored
            // 'a.test:8080' does not match 'a.test'.
            cmd.CommandText = @"SELECT * FROM sites WHERE domain = @domain LIMIT 1;";
            cmd.Parameters.AddWithValue("@domain", normalizedDomain);

            using var reader = cmd.ExecuteReader();
            // Read() returns true when at least one row came back.
            return reader.Read();
        }

        /// <summary>
        /// Creates missing <c>sites.php_rewrite_rule_name</c> column for old databases.
        /// </summary>
        public static void EnsureWebsiteRewriteRuleNameColumn()
        {
            using var connection = CreateConnection();
            connection.Open();
            var pragma = connection.CreateCommand();
            pragma.CommandText = @"SELECT COUNT(1) FROM pragma_table_info('sites') WHERE name = 'php_rewrite_rule_name';";

            if (Convert.ToInt64(pragma.ExecuteScalar()) > 0)
            {
                return;
            }

            var alter = connection.CreateCommand();
            // Existing rows get '' from the DEFAULT.
            alter.CommandText = @"ALTER TABLE sites ADD COLUMN php_rewrite_rule_name TEXT DEFAULT '';";
            try
            {
                // If another caller added the column between the check and this ALTER, SQLite
                // reports a duplicate column name; that case is logged and ignored. Any other
                // error propagates.
                alter.ExecuteNonQuery();
                DebugLog.Log("column php_rewrite_rule_name added to sites", "CreateWebsitesTable", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
            catch (Microsoft.Data.Sqlite.SqliteException se) when (se.Message.Contains("duplicate column name"))
            {
                DebugLog.Log("column php_rewrite_rule_name already exists", "CreateWebsitesTable", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
        }

        private static string ReadPhpRewriteRuleName(IDataReader reader)
        {
            // Searches for the column by name instead of using reader["php_rewrite_rule_name"], so
            // a SELECT * against a sites table without that column yields '' instead of throwing.
            // A NULL value also yields ''.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (!string.Equals(reader.GetName(i), "php_rewrite_rule_name", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                return reader.IsDBNull(i) ? string.Empty : reader.GetString(i);
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Retrieves all website entries from the database.
        /// </summary>
        /// <returns>An array of WebsiteNavItemModel instances.</returns>
        public static WebsiteNavItemModel[] GetAllWebsitesFowView(WebsiteViewModel websiteViewModel)
        {
            var list = new List<WebsiteNavItemModel>();
            // Read through its own connection before this one is used. GetSettingValueByName
            // returns null for a missing setting, and PHPType.PHP takes its place.
            string defaultPHPVersion = GetSettingValueByName(GlobalConfig.DefaultPHPVersion) ?? PHPType.PHP;
            using var connection = CreateConnection();
            connection.Open();
            
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM sites ORDER BY name ASC;";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The integer columns are cast to long and need non-NULL values; a NULL in any of
                // them throws InvalidCastException for the whole list. cors_factor is passed on as
                // the JSON text stored by InsertWebsite.
                var item = new WebsiteNavItemModel(
                    websiteViewModel,
                    (long)reader[CorsCommStr.ColumnId],
                    reader[CorsCommStr.ColumnName].ToString(),
                    reader[CorsCommStr.ColumnDomain].ToString(),
                    (long)reader[CorsCommStr.ColumnProtocol],
                    (long)reader[CorsCommStr.ColumnWebsiteType],
                    (long)reader[CorsCommStr.ColumnWebServerType],
                    reader[CorsCommStr.ColumnPhpVersion].ToString(),
                    (long)reader[CorsCommStr.ColumnPhpRewriteRule],
                    (long)reader[CorsCommStr.ColumnIsCustomPort] != 0,
                    reader[CorsCommStr.ColumnHttpPort].ToString(),
                    reader[CorsCommStr.ColumnHttpsPort].ToString(),
                    (long)reader[CorsCommStr.ColumnSslMode],
                    reader[CorsCommStr.ColumnSslId].ToString(),
                    reader[CorsCommStr.ColumnSslKeyPath].ToString(),
                    reader[CorsCommStr.ColumnSslCertPath].ToString(),
                    reader[CorsCommStr.ColumnPublicRootPath].ToString(),
                    reader[CorsCommStr.ColumnStarred].ToString(),
                    (long)reader[CorsCommStr.ColumnIsFullyCustomMode]!=0,
                    reader[CorsCommStr.ColumnFullyCustomCode].ToString(),
                    reader[CorsCommStr.ColumnRedirectCode].ToString(),
                    reader[CorsCommStr.ColumnRedirectURL].ToString(),
                    reader[CorsCommStr.ColumnProxyHost].ToString(),
                    reader[CorsCommStr.ColumnProxyPort].ToString(),
                    (long)reader[CorsCommStr.ColumnCorsEnableSettings]!=0,
                    reader[CorsCommStr.ColumnCorsFactor].ToString(),
                    reader[CorsCommStr.ColumnWebsiteGroupId].ToString(),
                    (long)reader[CorsCommStr.ColumnIsEnabled]!=0,
                    (long)reader[CorsCommStr.ColumnIsDeletable]!=0,
                    (long)reader[CorsCommStr.ColumnIsEditable]!=0,
                    reader[CorsCommStr.ColumnCreatedAt].ToString(),
                    reader[CorsCommStr.ColumnUpdatedAt].ToString(),
                    defaultPHPVersion
                );
                // Set after construction because the constructor takes no rewrite rule name.
                item.PhpRewriteRuleName = ReadPhpRewriteRuleName(reader);
                list.Add(item);
            }
            
            return list.ToArray();
        }
        
        /// <summary>
        /// Retrieves all website entries from the database.
        /// </summary>
        /// <returns>An array of WebsiteNavItemModel instances.</returns>
        public static WebsiteNavItemModel[] GetAllWebsites()
        {
            var list = new List<WebsiteNavItemModel>();
            // Same default fallback as GetAllWebsitesFowView.
            string defaultPHPVersion = GetSettingValueByName(GlobalConfig.DefaultPHPVersion) ?? PHPType.PHP;
            using var connection = CreateConnection();
            connection.Open();
            
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM sites ORDER BY name ASC;";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Same column mapping as GetAllWebsitesFowView, but through the constructor
                // overload that takes no view model.
                var item = new WebsiteNavItemModel(
                    (long)reader[CorsCommStr.ColumnId],
                    reader[CorsCommStr.ColumnName].ToString(),
                    reader[CorsCommStr.ColumnDomain].ToString(),
                    (long)reader[CorsCommStr.ColumnProtocol],
                    (long)reader[CorsCommStr.ColumnWebsiteType],
                    (long)reader[CorsCommStr.ColumnWebServerType],
                    reader[CorsCommStr.ColumnPhpVersion].ToString(),
                    (long)reader[CorsCommStr.ColumnPhpRewriteRule],
                    (long)reader[CorsCommStr.ColumnIsCustomPort] != 0,
                    reader[CorsCommStr.ColumnHttpPort].ToString(),
                    reader[CorsCommStr.ColumnHttpsPort].ToString(),
                    (long)reader[CorsCommStr.ColumnSslMode],
                    reader[CorsCommStr.ColumnSslId].ToString(),
                    reader[CorsCommStr.ColumnSslKeyPath].ToString(),
                    reader[CorsCommStr.ColumnSslCertPath].ToString(),
                    reader[CorsCommStr.ColumnPublicRootPath].ToString(),
                    reader[CorsCommStr.ColumnStarred].ToString(),
                    (long)reader[CorsCommStr.ColumnIsFullyCustomMode]!=0,
                    reader[CorsCommStr.ColumnFullyCustomCode].ToString(),
                    reader[CorsCommStr.ColumnRedirectCode].ToString(),
                    reader[CorsCommStr.ColumnRedirectURL].ToString(),
                    reader[CorsCommStr.ColumnProxyHost].ToString(),
                    reader[CorsCommStr.ColumnProxyPort].ToString(),
                    (long)reader[CorsCommStr.ColumnCorsEnableSettings]!=0,
                    reader[CorsCommStr.ColumnCorsFactor].ToString(),
                    reader[CorsCommStr.ColumnWebsiteGroupId].ToString(),
                    (long)reader[CorsCommStr.ColumnIsEnabled]!=0,
                    (long)reader[CorsCommStr.ColumnIsDeletable]!=0,
                    (long)reader[CorsCommStr.ColumnIsEditable]!=0,
                    reader[CorsCommStr.ColumnCreatedAt].ToString(),
                    reader[CorsCommStr.ColumnUpdatedAt].ToString(),
                    defaultPHPVersion
                );
                item.PhpRewriteRuleName = ReadPhpRewriteRuleName(reader);
                list.Add(item);
            }

            return list.ToArray();
        }

        
        
        /// <summary>
        /// Gets a single website by its ID.
        /// </summary>
        public static WebsiteNavItemModel? GetWebsiteById(long? Id, WebsiteViewModel websiteView = null)
        {
            // Resolved before the query so the model can fall back to it when a site stores no PHP
            // version.
            string defaultPHPVersion = GetSettingValueByName(GlobalConfig.DefaultPHPVersion) ?? PHPType.PHP;
            using var connection = CreateConnection();
            connection.Open();
            
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM sites WHERE ID = @Id;";
            cmd.Parameters.AddWithValue("@Id", Id);

            using var reader = cmd.ExecuteReader();
            // Returns inside the loop on the first row. ID is the primary key, so at most one row
            // exists; null when none does.
            while (reader.Read())
            {
                // return website model
                return new WebsiteNavItemModel(
                    websiteView,
                    (long)reader[CorsCommStr.ColumnId],
                    reader[CorsCommStr.ColumnName].ToString(),
                    reader[CorsCommStr.ColumnDomain].ToString(),
                    (long)reader[CorsCommStr.ColumnProtocol],
                    (long)reader[CorsCommStr.ColumnWebsiteType],
                    (long)reader[CorsCommStr.ColumnWebServerType],
                    reader[CorsCommStr.ColumnPhpVersion].ToString(),
                    (long)reader[CorsCommStr.ColumnPhpRewriteRule],
                    (long)reader[CorsCommStr.ColumnIsCustomPort] != 0,
                    reader[CorsCommStr.ColumnHttpPort].ToString(),
                    reader[CorsCommStr.ColumnHttpsPort].ToString(),
                    (long)reader[CorsCommStr.ColumnSslMode],
                    reader[CorsCommStr.ColumnSslId].ToString(),
                    reader[CorsCommStr.ColumnSslKeyPath].ToString(),
                    reader[CorsCommStr.ColumnSslCertPath].ToString(),
                    reader[CorsCommStr.ColumnPublicRootPath].ToString(),
                    reader[CorsCommStr.ColumnStarred].ToString(),
                    (long)reader[CorsCommStr.ColumnIsFullyCustomMode]!=0,
                    reader[CorsCommStr.ColumnFullyCustomCode].ToString(),
                    reader[CorsCommStr.ColumnRedirectCode].ToString(),
                    reader[CorsCommStr.ColumnRedirectURL].ToString(),
                    reader[CorsCommStr.ColumnProxyHost].ToString(),
                    reader[CorsCommStr.ColumnProxyPort].ToString(),
                    (long)reader[CorsCommStr.ColumnCorsEnableSettings]!=0,
                    reader[CorsCommStr.ColumnCorsFactor].ToString(),
                    reader[CorsCommStr.ColumnWebsiteGroupId].ToString(),
                    (long)reader[CorsCommStr.ColumnIsEnabled]!=0,
                    (long)reader[CorsCommStr.ColumnIsDeletable]!=0,
                    (long)reader[CorsCommStr.ColumnIsEditable]!=0,
                    reader[CorsCommStr.ColumnCreatedAt].ToString(),
                    reader[CorsCommStr.ColumnUpdatedAt].ToString(),
                    defaultPHPVersion
                ){
                    // Read while the reader still points at the row, before the method returns.
                    PhpRewriteRuleName = ReadPhpRewriteRuleName(reader)
                };
            }
            
            return null;
        }

        /// <summary>
        /// Saves a website entry to the sites table.
        /// </summary>
        /// <param name="websiteItem">The website model to save.</param>
        public static long? SaveWebsite(WebsiteNavItemModel websiteItem)
        {
            // An Id above 0 means the row exists and is updated; 0 or a negative Id inserts a new
            // row. Both paths return the row's id.
            return (websiteItem.Id > 0) ? UpdateWebsite(websiteItem) : InsertWebsite(websiteItem);
        }
        
        /// <summary>
        /// Inserts a website entry into the sites table.
        /// </summary>
        public static long? InsertWebsite(WebsiteNavItemModel websiteItem)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // The trailing SELECT last_insert_rowid() runs on the same connection right after the
            // INSERT, so ExecuteScalar yields the new row's ID. The statement names
            // php_rewrite_rule_name, so EnsureWebsiteRewriteRuleNameColumn must have added that
            // column, or the INSERT fails.
            cmd.CommandText = @"INSERT INTO sites (
                                                name, 
                                                domain, 
                                                web_protocol, 
                                                website_type, 
                                                web_server_type, 
                                                php_version, 
                                                php_rewrite_rule, 
                                                php_rewrite_rule_name,
                                                is_custom_port, 
                                                http_port, 
                                                https_port, 
                                                ssl_mode, 
                                                ssl_id, 
                                                ssl_key_path, 
                                                ssl_cert_path, 
                                                public_root_path,
                                                starred, 
                                                is_fully_custom_mode, 
                                                fully_custom_code, 
                                                redirect_code, 
                                                redirect_url, 
                                                proxy_host, 
                                                proxy_port, 
                                                is_cors_enabled, 
                                                cors_factor, 
                                                website_group_id, 
                                                is_enabled, 
                                                is_deletable, 
                                                is_editable, 
                                                created_at, 
                                                updated_at
                                            )
                                            VALUES (
                                                @name, 
                                                @domain, 
                                                @web_protocol, 
                                                @website_type, 
                                                @web_server_type, 
                                                @php_version, 
                                                @php_rewrite_rule, 
                                                @php_rewrite_rule_name,
                                                @is_custom_port, 
                                                @http_port, 
                                                @https_port, 
                                                @ssl_mode, 
                                                @ssl_id, 
                                                @ssl_key_path, 
                                                @ssl_cert_path, 
                                                @public_root_path,
                                                @starred, 
                                                @is_fully_custom_mode, 
                                                @fully_custom_code, 
                                                @redirect_code, 
                                                @redirect_url, 
                                                @proxy_host, 
                                                @proxy_port, 
                                                @is_cors_enabled, 
                                                @cors_factor, 
                                                @website_group_id, 
                                                @is_enabled, 
                                                @is_deletable, 
                                                @is_editable, 
                                                @created_at, 
                                                @updated_at
                                            ); SELECT last_insert_rowid();";

            // Add all parameters

            cmd.Parameters.AddWithValue("@name", websiteItem.Name);
            // The Domains property fills the single domain column.
            cmd.Parameters.AddWithValue("@domain", websiteItem.Domains);
            cmd.Parameters.AddWithValue("@web_protocol", websiteItem.WebProtocol);
            cmd.Parameters.AddWithValue("@website_type", websiteItem.WebsiteType);
            cmd.Parameters.AddWithValue("@web_server_type", websiteItem.WebServerType);
            cmd.Parameters.AddWithValue("@php_version", websiteItem.PhpVersion);
            cmd.Parameters.AddWithValue("@php_rewrite_rule", websiteItem.PhpRewriteRule);
            cmd.Parameters.AddWithValue("@php_rewrite_rule_name", websiteItem.PhpRewriteRuleName);
            cmd.Parameters.AddWithValue("@is_custom_port", websiteItem.IsCustomPort);
            cmd.Parameters.AddWithValue("@http_port", websiteItem.HttpPort);
            cmd.Parameters.AddWithValue("@https_port", websiteItem.HttpsPort);
            cmd.Parameters.AddWithValue("@ssl_mode", websiteItem.SslMode);
            cmd.Parameters.AddWithValue("@ssl_id", websiteItem.SslId);
            cmd.Parameters.AddWithValue("@ssl_key_path", websiteItem.SslKeyPath);
            cmd.Parameters.AddWithValue("@ssl_cert_path", websiteItem.SslCertPath);
            cmd.Parameters.AddWithValue("@public_root_path", websiteItem.PublicRootPath);
            cmd.Parameters.AddWithValue("@starred", websiteItem.Starred);
            cmd.Parameters.AddWithValue("@is_fully_custom_mode", websiteItem.IsFullyCustomMode);
            cmd.Parameters.AddWithValue("@fully_custom_code", websiteItem.FullyCustomCode);
            cmd.Parameters.AddWithValue("@redirect_code", websiteItem.RedirectCode);
            cmd.Parameters.AddWithValue("@redirect_url", websiteItem.RedirectURL);
            cmd.Parameters.AddWithValue("@proxy_host", websiteItem.ProxyHost);
            cmd.Parameters.AddWithValue("@proxy_port", websiteItem.ProxyPort);
            cmd.Parameters.AddWithValue("@is_cors_enabled", websiteItem.IsCorsEnabled);
            // CorsFactor is stored as JSON text. The readers in this class hand it back as that
            // raw string.
            cmd.Parameters.AddWithValue("@cors_factor", websiteItem.CorsFactor.GetJsonString());
            cmd.Parameters.AddWithValue("@website_group_id", websiteItem.WebsiteGroupId);
            cmd.Parameters.AddWithValue("@is_enabled", websiteItem.IsEnabled);
            cmd.Parameters.AddWithValue("@is_deletable", websiteItem.IsDeletable);
            cmd.Parameters.AddWithValue("@is_editable", websiteItem.IsEditable);
            cmd.Parameters.AddWithValue("@created_at", websiteItem.CreatedAt);
            cmd.Parameters.AddWithValue("@updated_at", websiteItem.UpdatedAt);

            // Extract last insert rowid
            object result = cmd.ExecuteScalar();
            // Commit comes after the id is read. A throw before this line leaves no row behind.
            transaction.Commit();

            // A null result is logged and returned as null, so callers must handle a missing id.
            if (result != null)
            {
                long insertedId = Convert.ToInt64(result);
                DebugLog.Log($"Inserted website ID: {insertedId}", "InsertWebsite", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return insertedId;
            }
            
            DebugLog.Log("No result returned from insert, fallback to null.", "InsertWebsite", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            return null;
        }
        
        /// <summary>
        /// Updates a website entry in the sites table.
        /// </summary>
        public static long? UpdateWebsite(WebsiteNavItemModel websiteItem)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // bind_port is not in the SET list, so a value written by UpdateMailpitWebsite
            // survives later updates.
            cmd.CommandText = @"UPDATE sites SET name=@name, 
                                                domain=@domain, 
                                                web_protocol=@web_protocol, 
                                                website_type=@website_type, 
                                                web_server_type=@web_server_type, 
                                                php_version=@php_version, 
                                                php_rewrite_rule=@php_rewrite_rule,
                                                php_rewrite_rule_name=@php_rewrite_rule_name,
                                                is_custom_port=@is_custom_port, 
                                                http_port=@http_port, 
                                                https_port=@https_port, 
                                                ssl_mode=@ssl_mode, 
                                                ssl_id=@ssl_id, 
                                                ssl_key_path=@ssl_key_path, 
                                                ssl_cert_path=@ssl_cert_path,
                                                public_root_path=@public_root_path,
                                                starred=@starred, 
                                                is_fully_custom_mode=@is_fully_custom_mode, 
                                                fully_custom_code=@fully_custom_code, 
                                                redirect_code=@redirect_code, 
                                                redirect_url=@redirect_url, 
                                                proxy_host=@proxy_host, 
                                                proxy_port=@proxy_port, 
                                                is_cors_enabled=@is_cors_enabled, 
                                                cors_factor=@cors_factor,
                                                website_group_id=@website_group_id,
                                                is_enabled=@is_enabled, 
                                                is_deletable=@is_deletable, 
                                                is_editable=@is_editable, 
                                                created_at=@created_at, 
                                                updated_at=@updated_at 
                                                WHERE ID = @id";

            // Add all parameters

            cmd.Parameters.AddWithValue("@id", websiteItem.Id);
            cmd.Parameters.AddWithValue("@name", websiteItem.Name);
            cmd.Parameters.AddWithValue("@domain", websiteItem.Domains);
            cmd.Parameters.AddWithValue("@web_protocol", websiteItem.WebProtocol);
            cmd.Parameters.AddWithValue("@website_type", websiteItem.WebsiteType);
            cmd.Parameters.AddWithValue("@web_server_type", websiteItem.WebServerType);
            // When no PHP version item is selected, php_version is stored as PHPType.None instead
            // of the model's text.
            cmd.Parameters.AddWithValue("@php_version", websiteItem.PhpVersionItem == null ? PHPType.None : websiteItem.PhpVersion);
            cmd.Parameters.AddWithValue("@php_rewrite_rule", websiteItem.PhpRewriteRule);
            cmd.Parameters.AddWithValue("@php_rewrite_rule_name", websiteItem.PhpRewriteRuleName);
            cmd.Parameters.AddWithValue("@is_custom_port", websiteItem.IsCustomPort);
            cmd.Parameters.AddWithValue("@http_port", websiteItem.HttpPort);
            cmd.Parameters.AddWithValue("@https_port", websiteItem.HttpsPort);
            cmd.Parameters.AddWithValue("@ssl_mode", websiteItem.SslMode);
            cmd.Parameters.AddWithValue("@ssl_id", websiteItem.SslId);
            cmd.Parameters.AddWithValue("@ssl_key_path", websiteItem.SslKeyPath);
            cmd.Parameters.AddWithValue("@ssl_cert_path", websiteItem.SslCertPath);
            cmd.Parameters.AddWithValue("@public_root_path", websiteItem.PublicRootPath);
            cmd.Parameters.AddWithValue("@starred", websiteItem.Starred);
            cmd.Parameters.AddWithValue("@is_fully_custom_mode", websiteItem.IsFullyCustomMode);
            cmd.Parameters.AddWithValue("@fully_custom_code", websiteItem.FullyCustomCode);
            // A null RedirectCode is stored as PHPType.None.
            cmd.Parameters.AddWithValue("@redirect_code", websiteItem.RedirectCode ?? PHPType.None);
            cmd.Parameters.AddWithValue("@redirect_url", websiteItem.RedirectURL);
            cmd.Parameters.AddWithValue("@proxy_host", websiteItem.ProxyHost);
            cmd.Parameters.AddWithValue("@proxy_port", websiteItem.ProxyPort);
            cmd.Parameters.AddWithValue("@is_cors_enabled", websiteItem.IsCorsEnabled);
            cmd.Parameters.AddWithValue("@cors_factor", websiteItem.CorsFactor.GetJsonString());
            cmd.Parameters.AddWithValue("@website_group_id", websiteItem.WebsiteGroupId);
            cmd.Parameters.AddWithValue("@is_enabled", websiteItem.IsEnabled);
            cmd.Parameters.AddWithValue("@is_deletable", websiteItem.IsDeletable);
            cmd.Parameters.AddWithValue("@is_editable", websiteItem.IsEditable);
            cmd.Parameters.AddWithValue("@created_at", websiteItem.CreatedAt);
            cmd.Parameters.AddWithValue("@updated_at", websiteItem.UpdatedAt);

            cmd.ExecuteNonQuery();
            transaction.Commit();

            // Returns the model's Id even when no row had that ID and nothing was updated.
            return websiteItem.Id;
        }        

        /// <summary>
        /// Toggles a website's active status by ID.
        /// </summary>
        public static void UpdateWebsiteStatus(long? Id, bool IsEnabled)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"UPDATE sites SET is_enabled=@is_enabled WHERE ID = @id";
            cmd.Parameters.AddWithValue("@id", Id);
            // The bool binds as 0/1, which the readers compare with != 0.
            cmd.Parameters.AddWithValue("@is_enabled", IsEnabled);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        
        /// <summary>
        /// Sets the SSL ID for a specific website.
        /// </summary>
        /// <param name="websiteId">The unique ID of the website.</param>
        /// <param name="sslId">The SSL certificate ID to bind.</param>
        /// <param name="certPath">The path to the SSL certificate file.</param>
        /// <param name="keyPath">The path to the SSL key file.</param>
        public static void UpdateWebsiteSslBinding(long websiteId, string sslId, string certPath, string keyPath)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // Binding a certificate also enables the site (is_enabled = 1). A null sslId is stored
            // as an empty string.
            cmd.CommandText = @"UPDATE sites SET ssl_id=@ssl_id, ssl_cert_path=@ssl_cert_path, ssl_key_path=@ssl_key_path, is_enabled = 1 WHERE ID=@id";
            cmd.Parameters.AddWithValue("@id", websiteId);
            cmd.Parameters.AddWithValue("@ssl_id", sslId ?? string.Empty);
            cmd.Parameters.AddWithValue("@ssl_cert_path", certPath);
            cmd.Parameters.AddWithValue("@ssl_key_path", keyPath);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }

        /// <summary>
        /// Deletes a website by its unique ID.
        /// </summary>
        /// <param name="websiteId">The unique ID of the website to delete.</param>
        public static void DeleteWebsite(long websiteId)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // An unknown id deletes nothing, without error.
            cmd.CommandText = @"DELETE FROM sites WHERE ID = @id";
            cmd.Parameters.AddWithValue("@id", websiteId);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        
        /// <summary>
        /// Deletes every site whose name and domain both match exactly. When none match, nothing
        /// changes and no error is raised.
        /// </summary>
        public static void RemoveWebsiteByNameAndDoamain(string name, string domain)
        {
             using var connection = CreateConnection();
             using var transaction = connection.BeginTransaction();
             connection.Open();
             
             var cmd = connection.CreateCommand();
             cmd.Transaction = transaction;
             cmd.CommandText = @"DELETE FROM sites WHERE name=@name AND domain=@domain";
             cmd.Parameters.AddWithValue("@name", name);
             cmd.Parameters.AddWithValue("@domain", domain);
             
             cmd.ExecuteNonQuery();
             transaction.Commit();
        }

        /// <summary>
        /// get website domains by website ID
        /// </summary>
        /// <param name="websiteId"></param>
        /// <returns></returns>
        public static string? GetWebsiteDomains(long? websiteId)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // Returns the stored domain text of one site, or null when no row has that ID.
            cmd.CommandText = @"SELECT domain FROM sites WHERE ID = @id;";
            cmd.Parameters.AddWithValue("@id", websiteId);

            var result = cmd.ExecuteScalar();
            // The commit ends a transaction that wrapped only this read.
            transaction.Commit();
            return (string?) result;
        }
        
        /// <summary>
        /// Checks if a website exists in the database.
        /// </summary>
        /// <param name="name">The name of the website.</param>
        /// <param name="domain">The domain of the website.</param>
        /// <returns>True if the website exists, otherwise false.</returns>
        public static bool WebsiteExists(string name, string domain)
        {
            using var connection = CreateConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            // Both values must match exactly; a count above 0 means at least one such site exists.
            cmd.CommandText = @"SELECT COUNT(*) FROM sites WHERE name = @name AND domain=@domain";
            cmd.Parameters.AddWithValue("@name", name);
            cmd.Parameters.AddWithValue("@domain", domain);

            var result = cmd.ExecuteScalar();
            return (long)result > 0;
        }

        #endregion

        #region 通用与基础配置

        /// <summary>
        /// Inserts the default settings that are not yet present.
        /// </summary>
        public static void InsertDefaultSettings()
        {
            // May be null, in which case an empty string is stored for the language key.
            string? preferredLanguage = LanguageManager.GetSystemPreferredSupportedLanguageCode();
            // Rules for settings data that need to be automatically populated
            var settingItems = new (string key, string value)[]
        {
            (GlobalConfig.AppUUID, Guid.NewGuid().ToString().ToUpper()),
            (GlobalConfig.CurrentLanguageKey, preferredLanguage ?? string.Empty),
            (GlobalConfig.CurrentAppTheme, GlobalConfig.LightValue),
            (GlobalConfig.CurrentGeneralDesktopRestartMode, GlobalConfig.ModeStart),
            (GlobalConfig.CurrentGeneralDesktopRestartUse, GlobalConfig.UseMostRecent),
            (GlobalConfig.CurrentGeneralDesktopRestartPathForDevelopment, GlobalConfig.StartEmpty),
            (GlobalConfig.CurrentGeneralDesktopRestartPathForProject, GlobalConfig.StartEmpty),
            (GlobalConfig.GlobalAutoSaveShutdownServicesStatus, GlobalConfig.GlobalAutoSaveShutdownServicesStatusOn),
            (GlobalConfig.GlobalAutoBackupServicesConfiguration, GlobalConfig.TurnOff),
            (GlobalConfig.GlobalAutoRunServicesAfterStart, GlobalConfig.GlobalAutoRunServicesAfterStartOn),
            (GlobalConfig.GlobalAINotification, GlobalConfig.GlobalAINotificationOn),
            (GlobalConfig.GlobalAllowBetaUpgrade, GlobalConfig.TurnOff),
            (GlobalConfig.GlobalEmailNotification, GlobalConfig.GlobalEmailNotificationOn),
            (GlobalConfig.GlobalSoftwareUpdate, GlobalConfig.GlobalSoftwareUpdateOn),
            (GlobalConfig.GlobalSpotlightQuickLinks, GlobalConfig.GlobalSpotlightQuickLinksOn),
            (GlobalConfig.CurrentPathPriorityMode, GlobalConfig.TurnOff)
        };

            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            
            // Each key is inserted only when no row has that name yet, so existing choices are
            // never overwritten and the method can run at every start. AppUUID gets a fresh Guid
            // on each call, but only the first call's value is ever stored. Example: with 10 of
            // the 16 keys present, just the 6 missing ones are inserted and logged.
            foreach (var (key, value) in settingItems)
            {
                var cmd         = connection.CreateCommand();
                
                cmd.Transaction = transaction;
                cmd.CommandText = @"SELECT COUNT(*) FROM global_configs WHERE name = @name";
                cmd.Parameters.AddWithValue("@name", key);
                // COUNT arrives as a long. Any non-zero count skips the key.
                if ((long)cmd.ExecuteScalar() != 0)
                {
                    continue;
                }

                var insertCmd = connection.CreateCommand();
                insertCmd.Transaction = transaction;
                insertCmd.CommandText = @"INSERT INTO global_configs (name, value) VALUES (@name, @value)";
                insertCmd.Parameters.AddWithValue("@name", key);
                insertCmd.Parameters.AddWithValue("@value", value);
                insertCmd.ExecuteNonQuery();
                
                DebugLog.Log($"Setting key: {key}, value: {value}", "InsertDefaultSettings", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
            
            // All inserts commit together.
            transaction.Commit();
        }
        
        /// <summary>
        /// Gets the total number of settings configurations.
        /// </summary>
        public static long GetSettingCount()
        {
            long count = 0;
            
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();
            // The transaction is never committed. It only wraps this read and rolls back when
            // disposed.
            cmd.CommandText = @"SELECT COUNT(*) FROM global_configs";
            count = (long)cmd.ExecuteScalar();
            
            return count;
        }
        
        /// <summary>
        /// Retrieves all settings from the global_configs table
        /// </summary>
        /// <returns>Array of SettingItemModel representing all settings</returns>
        public static SettingItemModel[] GetAllSettingItems()
        {
            var list = new List<SettingItemModel>();
            
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM global_configs";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The id cast expects the INTEGER primary key; column names come from GlobalConfig
                // constants.
                var item = new SettingItemModel(
                    (long)reader[GlobalConfig.ColumnId],
                    reader[GlobalConfig.ColumnName].ToString(),
                    reader[GlobalConfig.ColumnValue].ToString()
                );
                list.Add(item);
            }
            
            return list.ToArray();
        }
        
        /// <summary>
        /// Gets a Setting by name.
        /// </summary>
        public static SettingItemModel GetSettingItemByName(string name)
        {
            var list = new List<SettingItemModel>();
            
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // Collects every row with the name but returns only the first one read.
            cmd.CommandText = @"SELECT * FROM global_configs WHERE name = @name";
            cmd.Parameters.AddWithValue("@name", name);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var item = new SettingItemModel(
                    (long)reader[GlobalConfig.ColumnId],
                    reader[GlobalConfig.ColumnName].ToString(),
                    reader[GlobalConfig.ColumnValue].ToString()
                );
                list.Add(item);
            }
            
            // FirstOrDefault gives null when no row matches, despite the non-nullable return type.
            return list.FirstOrDefault();
        }

        /// <summary>
        /// Gets a Setting value by name.
        /// </summary>
        public static string GetSettingValueByName(string name)
        {
            string? value = PHPType.None;
            using var connection = CreateConnection();
            connection.Open();
            var       cmd        = connection.CreateCommand();
            cmd.CommandText = @"SELECT value FROM global_configs WHERE name = @name";
            cmd.Parameters.AddWithValue("@name", name);
            // ExecuteScalar yields null when no row matches, so despite the string return type the
            // result can be null; callers in this class add ?? PHPType.PHP. The initial
            // PHPType.None is always overwritten.
            value = (string?)cmd.ExecuteScalar();
            
            return value;
        }
        
        /// <summary>
        /// Insert or update Setting by name.
        /// </summary>
        public static long? UpsertSetting(string name, string value)
        {
            // A null or empty name is logged and returns null without touching the table.
            if (string.IsNullOrEmpty(name))
            {
                DebugLog.Log("Setting名称不能为空", "UpsertSetting", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return null;
            }

            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();

            long? resultId = null;

            SqliteCommand cmd;
            cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = @"SELECT id FROM global_configs WHERE name = @name LIMIT 1";
            cmd.Parameters.AddWithValue("@name", name);

            var existingIdObj = cmd.ExecuteScalar();

            // DBNull is checked as well as null, since an id column holding NULL comes back as
            // DBNull.
            if (existingIdObj != null && existingIdObj != DBNull.Value)
            {
                resultId = Convert.ToInt64(existingIdObj);

                cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                // Updates by the id that was found, so with duplicate names only the row LIMIT 1
                // returned changes. A null value is stored as an empty string.
                cmd.CommandText = @"UPDATE global_configs SET value = @value WHERE id = @id";
                cmd.Parameters.AddWithValue("@value", value ?? string.Empty);
                cmd.Parameters.AddWithValue("@id", resultId.Value);
                cmd.ExecuteNonQuery();

                DebugLog.Log($"Updated Setting: {name}, id: {resultId.Value}, value: {value}", "UpsertSetting", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
            else
            {
                var insertCmd = connection.CreateCommand();
                insertCmd.Transaction = transaction;
                // The insert and the id fetch share one command, as in InsertWebsite.
                insertCmd.CommandText = @"INSERT INTO global_configs (name, value) VALUES (@name, @value); SELECT last_insert_rowid();";
                insertCmd.Parameters.AddWithValue("@name", name);
                insertCmd.Parameters.AddWithValue("@value", value ?? string.Empty);

                var newIdObj = insertCmd.ExecuteScalar();

                if (newIdObj != null && newIdObj != DBNull.Value)
                {
                    resultId = Convert.ToInt64(newIdObj);
                    DebugLog.Log($"Inserted Setting: {name}, id: {resultId.Value}, value: {value}", "UpsertSetting", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                }
                else
                {
                    DebugLog.Log($"Insert Setting: {name} failed.", "UpsertSetting", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                }
            }

            transaction.Commit();
            // Returns the existing or new id. It is null only when the insert yielded no id.
            return resultId;
        }
        
        /// <summary>
        /// Updates a Setting value by name (service name).
        /// </summary>
        public static void UpdateSettingByServiceName(string name, string value)
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // Updates every row with this name and inserts nothing when the name is absent.
            // UpsertSetting and UpsertSettingByKeyName are the methods that create rows.
            cmd.CommandText = @"UPDATE global_configs SET value = @value WHERE name = @name";
            cmd.Parameters.AddWithValue("@name",  name);
            cmd.Parameters.AddWithValue("@value", value);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }

        /// <summary>
        /// Upsert a setting item by key name.
        /// If the key already exists, the value will be updated. Otherwise, a new record is inserted.
        /// </summary>
        /// <param name="name">The setting name (key)</param>
        /// <param name="value">The setting value</param>
        public static void UpsertSettingByKeyName(string name, string value)
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // Check if the key already exists
            cmd.CommandText = @"SELECT COUNT(*) FROM global_configs WHERE name = @name";
            cmd.Parameters.AddWithValue("@name", name);

            // COUNT arrives as a long; Convert.ToInt32 narrows it.
            int count = Convert.ToInt32(cmd.ExecuteScalar());

            // A count of 0 leads to an insert. Otherwise the UPDATE changes every row sharing the
            // name.
            if (count == 0)
            {
                // Insert new record
                cmd.CommandText = @"INSERT INTO global_configs (name, value) VALUES (@name, @value)";
            }
            else
            {
                // Update existing record
                cmd.CommandText = @"UPDATE global_configs SET value = @value WHERE name = @name";
            }

            // Reset parameters for reuse
            cmd.Parameters.Clear();
            // Clear removes the @name bound for the count, so the reused command carries exactly
            // one @name and one @value.
            cmd.Parameters.AddWithValue("@name", name);
            cmd.Parameters.AddWithValue("@value", value);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }

        /// <summary>
        /// Gets a setting value by key name.
        /// </summary>
        /// <param name="name">The setting name (key)</param>
        /// <returns>The associated value for the given key, or null if not found.</returns>
        public static string? GetSettingByKeyName(string name)
        {
            string value = PHPType.None;

            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            cmd.CommandText = @"SELECT value FROM global_configs WHERE name = @name";
            cmd.Parameters.AddWithValue("@name", name);

            // Null when the name is missing, otherwise the value of the first row SQLite returns.
            // The transaction wraps only this read.
            value = (string?) cmd.ExecuteScalar();
            return value;
        }
        
        /// <summary>
        /// Gets whether the stored value matches for the given key.
        /// </summary>
        /// <param name="key">The setting name (key)</param>
        /// <param name="value">The value to compare</param>
        /// <returns>True if the stored value matches, otherwise false.</returns>
        public static bool IsSettingMatchValue(string key, string value)
        {
            bool result = false;
           
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            // SQLite's = compares TEXT with binary collation, so 'On' and 'on' count as different
            // values.
            cmd.CommandText = @"SELECT COUNT(*) FROM global_configs WHERE name = @name AND value = @value";
            cmd.Parameters.AddWithValue("@name", key);
            cmd.Parameters.AddWithValue("@value", value);
            
            result = (long)cmd.ExecuteScalar() > 0;
            return result;
        }
        
        /// <summary>
        /// Deletes a setting by name.
        /// </summary>
        public static int DeleteSettingByKeyName(string name)
        {
            int deletedCount = 0;
            
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                var cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = @"DELETE FROM global_configs WHERE name = @name";
                cmd.Parameters.AddWithValue("@name", name);
                
                // Returns how many rows were removed: 0 for an unknown name, more than 1 when the
                // name was stored several times.
                deletedCount = cmd.ExecuteNonQuery();
                
                transaction.Commit();
            }
            catch
            {
                // Rollback and rethrow: the caller sees the exception and no rows are removed.
                transaction.Rollback();
                throw;
            }
            
            return deletedCount;
        }
        
        /// <summary>
        /// Deletes configurations for a specific service and optionally a specific version.
        /// </summary>
        public static int DeleteServiceSettings(string serviceName, string? version = null)
        {
            int deletedCount = 0;
            // Trimmed and lowercased first, e.g. ' MySQL ' becomes 'mysql'.
            serviceName = serviceName.Trim().ToLower();

            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            try
            {
                var cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                
                if (version != null)
                {
                    // Delete configurations for a specific version
                    cmd.CommandText = @"DELETE FROM global_configs WHERE (name LIKE @ServicePrefix) OR (name LIKE @ServiceVersionPrefix)";
                    // With no ESCAPE clause, '_' is a LIKE wildcard for any single character, so
                    // 'mysql_8.0_%' matches 'mysql_8.0_port' and also names with another character
                    // in those positions. LIKE ignores ASCII case. The second pattern matches
                    // names such as 'mysql-8.0-conf'.
                    cmd.Parameters.AddWithValue("@ServicePrefix", $"{serviceName}_{version}_%");
                    cmd.Parameters.AddWithValue("@ServiceVersionPrefix", $"{serviceName}-{version}-%");
                }
                else
                {
                    // Delete all configurations for the service
                    cmd.CommandText = @"DELETE FROM global_configs WHERE name LIKE @ServicePrefix ESCAPE '\'";
                    // ESCAPE '\' makes the underscore literal here: 'mysql\_%' matches every name
                    // starting with 'mysql_' and nothing else.
                    cmd.Parameters.AddWithValue("@ServicePrefix", $"{serviceName}\\_%");
                }
                
                deletedCount = cmd.ExecuteNonQuery();
                
                transaction.Commit();
                
                // Logged only after the commit succeeds.
                DebugLog.Log($"已删除 {deletedCount} 条『{serviceName}』配置" + (version != null ? $"（版本: {version}）" : ""), 
                    "DeleteServiceSettings", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
            catch (Exception ex)
            {
                // Rollback, log, rethrow: no settings are removed on failure.
                transaction.Rollback();
                DebugLog.Log($"删除服务『{serviceName}』配置时出错: {ex.Message}", "DeleteServiceSettings", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                throw;
            }

            return deletedCount;
        }

        /// <summary>
        /// Updates a property of the current settings configuration by ID
        /// </summary>
        /// <param name="id">The setting ID to update</param>
        /// <param name="value">The new value to set (usually PHP version)</param>
        public static void UpdateSettingById(long? id, string value)
        {
            // Null, 0 and negative ids are rejected without a query, since AUTOINCREMENT ids start
            // at 1.
            if (!id.HasValue || id.Value <= 0)
            {
                DebugLog.Log("无效的设置ID", "UpdateSettingById", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return;
            }

            using var connection = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = @"UPDATE global_configs SET value=@Value WHERE id=@Id";
            cmd.Parameters.AddWithValue("@Id", id.Value);
            cmd.Parameters.AddWithValue("@Value", value ?? string.Empty);
            // rowsAffected is 0 when no row has the id. That case is logged below, not thrown.
            int rowsAffected = cmd.ExecuteNonQuery();
            transaction.Commit();

            if (rowsAffected > 0)
            {
                DebugLog.Log($"更新ID为 {id.Value} 的设置值为: {value}", "UpdateSettingById", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
            else
            {
                DebugLog.Log($"未找到ID为 {id.Value} 的设置，更新失败", "UpdateSettingById", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            }
        }

        /// <summary>
        /// Gets the latest installed version for a specific service and major version.
        /// </summary>
        /// <param name="serviceName">The service name</param>
        /// <param name="majorVersion">The major version</param>
        /// <returns>The latest version or majorVersion if not found</returns>
        public static string GetLatestVersion(string serviceName, string majorVersion)
        {
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT latest_version FROM services WHERE service_name=@ServiceName AND major_version=@MajorVersion AND is_installed = 1 LIMIT 1";
            cmd.Parameters.AddWithValue("@ServiceName", serviceName);
            cmd.Parameters.AddWithValue("@MajorVersion", majorVersion);
            
            var result = (string?)cmd.ExecuteScalar();
            // Falls back to the major version text itself when no installed row exists for the
            // pair, e.g. ('redis', '7.2') with nothing installed returns '7.2'.
            return result ?? majorVersion;
        }
      
        /// <summary>
        /// Gets uid.
        /// </summary>
        public static string GetUid()
        {
            // Reads the GlobalConfig.AppUUID value that InsertDefaultSettings stores on first run.
            // Before then it is null.
            return GetSettingByKeyName(GlobalConfig.AppUUID);
        }
       
        #endregion

        #region 证书模块
        /// <summary>
        /// Adds the certificates.
        /// </summary>
        /// <param name="model">The model.</param>
        public static long AddCertificates(SslModel model)
        {    
                using var connection  = CreateConnection();
                connection.Open();
                using var transaction = connection.BeginTransaction();
            
                var cmd = connection.CreateCommand();
                // The insert and the rowid fetch share one command. The password is written as
                // given.
                cmd.CommandText = @"INSERT INTO certificates (host_ids, common_name, san, serial_number, usage_purpose, algorithm_type, key_length, issuer, issued_at, expires_at, request_method, managed_by, cert_status, certkey_file, cert_file, password)
                                    VALUES(@HostIDs, @CommonName, @San, @SerialNumber, @UsagePurpose, @AlgorithmType, @KeyLength, @Issuer, @IssuedAt, @ExpiresAt, @RequestMethod, @ManagedBy, @CertStatus, @CertKeyFile, @CertFile, @Password); SELECT last_insert_rowid();";
            
                cmd.Parameters.AddWithValue("HostIDs", model.HostIDs);
                cmd.Parameters.AddWithValue("CommonName", model.CommonName);
                cmd.Parameters.AddWithValue("San", model.San);
                cmd.Parameters.AddWithValue("SerialNumber", model.SerialNumber);
                cmd.Parameters.AddWithValue("UsagePurpose", model.UsagePurpose);
                cmd.Parameters.AddWithValue("AlgorithmType", model.AlgorithmType);
                cmd.Parameters.AddWithValue("KeyLength", model.KeyLength);
                cmd.Parameters.AddWithValue("Issuer", model.Issuer);
                cmd.Parameters.AddWithValue("IssuedAt", model.IssuedAt);
                cmd.Parameters.AddWithValue("ExpiresAt", model.ExpiresAt);
                cmd.Parameters.AddWithValue("RequestMethod", model.RequestMethod);
                cmd.Parameters.AddWithValue("ManagedBy", model.ManagedBy);
                cmd.Parameters.AddWithValue("CertStatus", model.CertStatus);
                cmd.Parameters.AddWithValue("CertKeyFile", model.CertKeyFile);
                cmd.Parameters.AddWithValue("CertFile", model.CertFile);
                cmd.Parameters.AddWithValue("Password", model.Password);

            // Extract last insert rowid
            object result = cmd.ExecuteScalar();
            // Commit comes after the id is read. A throw before it leaves no row.
            transaction.Commit();

            if (result != null)
            {
                long insertedId = Convert.ToInt64(result);
                
                DebugLog.Log($"Inserted Certificate ID: {insertedId}", "AddCertificates", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return insertedId;
            }
            
            DebugLog.Log("No result returned from insert, fallback to 0.", "AddCertificates", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            // 0 signals that no id came back, since AUTOINCREMENT ids start at 1.
            return 0;
        }
        
        /// <summary>
        /// Gets all ssl certificates.
        /// </summary>
        /// <returns>The all certificates.</returns>
        public static SslModel[] GetAllCertificates()
        {
            var list = new List<SslModel>();
            
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM certificates ORDER BY common_name ASC;";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The ID cast needs a non-NULL integer. DateTime.Parse with the invariant culture
                // throws FormatException on empty or unreadable issued_at or expires_at text,
                // which aborts the whole list.
                var item = new SslModel
                {
                    Id = (long)reader["ID"],
                    AlgorithmType = reader["algorithm_type"].ToString(),
                    CommonName = reader["common_name"].ToString(),
                    SerialNumber = reader["serial_number"].ToString(),
                    Issuer = reader["issuer"].ToString(),
                    CertKeyFile = reader["certkey_file"].ToString(),
                    KeyLength = reader["key_length"].ToString(),
                    CertFile = reader["cert_file"].ToString(),
                    IssuedAt = DateTime.Parse(reader["issued_at"].ToString(), CultureInfo.InvariantCulture),
                    ExpiresAt = DateTime.Parse(reader["expires_at"].ToString(), CultureInfo.InvariantCulture),
                    UsagePurpose = reader["usage_purpose"].ToString(),
                    San = reader["san"].ToString(),
                    HostIDs = reader["host_ids"].ToString(),
                    RequestMethod = reader["request_method"].ToString(),
                    ManagedBy = reader["managed_by"].ToString(),
                    CertStatus = reader["cert_status"].ToString(),
                    Password = reader["password"].ToString(),
                };
                list.Add(item);
            }
            
            return list.ToArray();
        }
        
        /// <summary>
        /// Gets the ssl certificates by request method.
        /// </summary>
        /// <returns>The matching certificates.</returns>
        public static SslModel[] GetCertificatesByRequestMethod(string requestMethod)
        {
            var list = new List<SslModel>();
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // An exact, case-sensitive match on request_method. No ORDER BY, unlike
            // GetAllCertificates.
            cmd.CommandText = @"SELECT * FROM certificates WHERE request_method = @RequestMethod;";
            cmd.Parameters.AddWithValue("@RequestMethod", requestMethod);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var item = new SslModel
                {
                    Id = (long)reader["ID"],
                    AlgorithmType = reader["algorithm_type"].ToString(),
                    CommonName = reader["common_name"].ToString(),
                    SerialNumber = reader["serial_number"].ToString(),
                    Issuer = reader["issuer"].ToString(),
                    CertKeyFile = reader["certkey_file"].ToString(),
                    KeyLength = reader["key_length"].ToString(),
                    CertFile = reader["cert_file"].ToString(),
                    IssuedAt = DateTime.Parse(reader["issued_at"].ToString(), CultureInfo.InvariantCulture),
                    ExpiresAt = DateTime.Parse(reader["expires_at"].ToString(), CultureInfo.InvariantCulture),
                    UsagePurpose = reader["usage_purpose"].ToString(),
                    San = reader["san"].ToString(),
                    HostIDs = reader["host_ids"].ToString(),
                    RequestMethod = reader["request_method"].ToString(),
                    ManagedBy = reader["managed_by"].ToString(),
                    CertStatus = reader["cert_status"].ToString(),
                    Password = reader["password"].ToString(),
                };
                list.Add(item);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Gets the certificate by common name.
        /// </summary>
        /// <returns>The certificate by common name.</returns>
        /// <param name="commonName">Common name.</param>
        public static SslModel GetCertificateByCommonName(string commonName)
        {
            SslModel? result = null;
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM certificates WHERE common_name=@CommonName";
            cmd.Parameters.AddWithValue("@CommonName", commonName);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The loop keeps the last matching row read. Password is not filled in, unlike
                // GetAllCertificates.
                result = new SslModel
                {
                    Id = (long)reader["ID"],
                    AlgorithmType = reader["algorithm_type"].ToString(),
                    CommonName = reader["common_name"].ToString(),
                    SerialNumber = reader["serial_number"].ToString(),
                    Issuer = reader["issuer"].ToString(),
                    CertKeyFile = reader["certkey_file"].ToString(),
                    KeyLength = reader["key_length"].ToString(),
                    CertFile = reader["cert_file"].ToString(),
                    IssuedAt = DateTime.Parse(reader["issued_at"].ToString(), CultureInfo.InvariantCulture),
                    ExpiresAt = DateTime.Parse(reader["expires_at"].ToString(), CultureInfo.InvariantCulture),
                    UsagePurpose = reader["usage_purpose"].ToString(),
                    San = reader["san"].ToString(),
                    HostIDs = reader["host_ids"].ToString(),
                    RequestMethod = reader["request_method"].ToString(),
                    ManagedBy = reader["managed_by"].ToString(),
                    CertStatus = reader["cert_status"].ToString()
                };
            }
            
            // Null when nothing matches, despite the non-nullable return type.
            return result;
        }
        
        /// <summary>
        /// Retrieves a single certificate record by its primary key.
        /// </summary>
        /// <param name="sslId"></param>
        /// <returns></returns>
        public static SslModel? GetCertificateById(long sslId)
        {
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM certificates WHERE ID = @Id;";
            cmd.Parameters.AddWithValue("@Id", sslId);

            using var reader = cmd.ExecuteReader();
            // Lookup by primary key. This reader does fill Password.
            if (reader.Read())
            {
                return new SslModel
                {
                    Id = (long)reader["ID"],
                    AlgorithmType = reader["algorithm_type"].ToString(),
                    CommonName = reader["common_name"].ToString(),
                    SerialNumber = reader["serial_number"].ToString(),
                    Issuer = reader["issuer"].ToString(),
                    CertKeyFile = reader["certkey_file"].ToString(),
                    KeyLength = reader["key_length"].ToString(),
                    CertFile = reader["cert_file"].ToString(),
                    IssuedAt = DateTime.Parse(reader["issued_at"].ToString(), CultureInfo.InvariantCulture),
                    ExpiresAt = DateTime.Parse(reader["expires_at"].ToString(), CultureInfo.InvariantCulture),
                    UsagePurpose = reader["usage_purpose"].ToString(),
                    San = reader["san"].ToString(),
                    HostIDs = reader["host_ids"].ToString(),
                    RequestMethod = reader["request_method"].ToString(),
                    ManagedBy = reader["managed_by"].ToString(),
                    CertStatus = reader["cert_status"].ToString(),
                    Password = reader["password"].ToString(),
                };
            }
            
            return null;
        }

        /// <summary>
        /// Gets the certificate by Name and domain.
        /// </summary>
        /// <returns>The certificate by Name and domain.</returns>
        /// <param name="name">The certificate name (e.g. localhost_ext).</param>
        /// <param name="domain">The domain name.</param>
        public static SslModel? GetCertificatesByNameAndDomain(string name, string domain)
        {
            SslModel? result = null;
            using var connection = CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            // common_name and san must both equal the given text exactly.
            cmd.CommandText = @"SELECT * FROM certificates WHERE common_name=@CommonName AND san=@Domain";
            cmd.Parameters.AddWithValue("@CommonName", name);
            cmd.Parameters.AddWithValue("@Domain", domain);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The last matching row wins. Password is not filled in; returns null when nothing
                // matches.
                result = new SslModel
                {
                    Id = (long)reader["ID"],
                    AlgorithmType = reader["algorithm_type"].ToString(),
                    CommonName = reader["common_name"].ToString(),
                    SerialNumber = reader["serial_number"].ToString(),
                    Issuer = reader["issuer"].ToString(),
                    CertKeyFile = reader["certkey_file"].ToString(),
                    KeyLength = reader["key_length"].ToString(),
                    CertFile = reader["cert_file"].ToString(),
                    IssuedAt = DateTime.Parse(reader["issued_at"].ToString(), CultureInfo.InvariantCulture),
                    ExpiresAt = DateTime.Parse(reader["expires_at"].ToString(), CultureInfo.InvariantCulture),
                    UsagePurpose = reader["usage_purpose"].ToString(),
                    San = reader["san"].ToString(),
                    HostIDs = reader["host_ids"].ToString(),
                    RequestMethod = reader["request_method"].ToString(),
                    ManagedBy = reader["managed_by"].ToString(),
                    CertStatus = reader["cert_status"].ToString()
                };
            }
            
            return result;
        }

        /// <summary>
        /// Removes the certification.
        /// </summary>
        /// <param name="SslId">Ssl identifier.</param>
        public static void RemoveCertification(string SslId)
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"DELETE FROM certificates WHERE ID = @ID";
            // The id arrives as text. ID is an INTEGER column, so SQLite converts numeric text
            // such as '12' for the comparison and it matches row 12.
            cmd.Parameters.AddWithValue("@ID", SslId);
            
            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        
        /// <summary>
        /// Removes the certification by Name and domain.
        /// </summary>
        /// <param name="name">The certificate name (e.g. localhost_ext).</param>
        /// <param name="domain">The domain name.</param>
        public static void RemoveCertificationByNameAndDomain(string name, string domain)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            // Removes every certificate whose common_name and san both match.
            cmd.CommandText = @"DELETE FROM certificates WHERE common_name=@CommonName AND san=@Domain";
            cmd.Parameters.AddWithValue("@CommonName", name);
            cmd.Parameters.AddWithValue("@Domain", domain);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        
        /// <summary>
        /// Updates the certification host identifier.
        /// </summary>
        /// <param name="sslId">Ssl identifier.</param>
        /// <param name="websiteId">Website identifier.</param>
        public static void UpdateCertificationHostId(long sslId, long? websiteId)
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
           
            var cmd = connection.CreateCommand();
            cmd.CommandText = @"UPDATE certificates SET host_ids = @HostId WHERE ID=@Id";
            // Overwrites host_ids with one website id, dropping any ids stored before.
            cmd.Parameters.AddWithValue("@HostId", websiteId);
            cmd.Parameters.AddWithValue("@Id", sslId);
            
            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        
        /// <summary>
        /// Updates what a re-issue changes: serial number, dates, key, status and files.
        /// </summary>
        public static void UpdateCertification(SslModel model)
        {
            using var connection = CreateConnection();
            connection.Open();

            var cmd = connection.CreateCommand();
            // Runs without an explicit transaction, so the single UPDATE commits on its own.
            // Common name, SAN, issuer, host ids, request method, managed_by, usage purpose,
            // algorithm and password stay as stored.
            cmd.CommandText = @"UPDATE certificates SET serial_number = @SerialNumber, issued_at = @IssuedAt, expires_at = @ExpiresAt, key_length = @KeyLength, cert_status = @CertStatus, cert_file = @CertFile, certkey_file = @CertKeyFile WHERE ID = @Id";
            cmd.Parameters.AddWithValue("@SerialNumber", model.SerialNumber);
            cmd.Parameters.AddWithValue("@IssuedAt", model.IssuedAt);
            cmd.Parameters.AddWithValue("@ExpiresAt", model.ExpiresAt);
            cmd.Parameters.AddWithValue("@KeyLength", model.KeyLength);
            cmd.Parameters.AddWithValue("@CertStatus", model.CertStatus);
            cmd.Parameters.AddWithValue("@CertFile", model.CertFile);
            cmd.Parameters.AddWithValue("@CertKeyFile", model.CertKeyFile);
            cmd.Parameters.AddWithValue("@Id", model.Id);
            cmd.ExecuteNonQuery();
        }

        public static void AlterCertificatesTable()
        {
            // Runs the SQL defined in CertificatesTable through ExecuteSql, which rolls back and
            // returns 0 on failure without throwing, so this method never reports a failed alter.
            ExecuteSql(CertificatesTable.AlterTableSql);
        }
        

        #endregion

        #region AI 大模型模块

        /// <summary>
        /// Gets the total number of AI models.
        /// </summary>
        public static long GetAIModelCount()
        {
            long result = 0;
            using var connection  = CreateConnection();

            var cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT COUNT(*) FROM ai_models";
            // COUNT(*) is never null and arrives as a long.
            result = (long)cmd.ExecuteScalar();
           
            return result;
        }

        /// <summary>
        /// AI模型数据表信息初始化数据库
        /// </summary>
        public static void InitOrUpdateForAIModel()
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            
            // Every seed entry goes in with is_installed false as a plain INSERT. If any
            // (model_name, model_parameter) pair already exists, the UNIQUE constraint throws and,
            // with no commit, none of the rows is kept.
            foreach (var aiModel in OllamaModelData.OllamaModelEntityList)
            {
                cmd.CommandText = @"INSERT INTO ai_models (platform, model_name, model_parameter, model_size, is_installed) 
                                    VALUES(@Platform, @ModelName, @ModelParameter, @ModelSize, @IsInstalled)";
                
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Platform", aiModel.Platform);
                cmd.Parameters.AddWithValue("@ModelName", aiModel.ModelName);
                cmd.Parameters.AddWithValue("@ModelParameter", aiModel.ModelParameter);
                cmd.Parameters.AddWithValue("@ModelSize", aiModel.ModelSize);
                cmd.Parameters.AddWithValue("@IsInstalled", false);
                
                cmd.ExecuteNonQuery();
            }

            // Reaching this line means every entry was new.
            transaction.Commit();
        }

        /// <summary>
        /// Upserts all AI models from the predefined data.
        /// </summary>
        public static void UpsertAllAiModel()
        {
            using var connection = CreateConnection();
            connection.Open();

            var checkCmd  = connection.CreateCommand();
            var updateCmd = connection.CreateCommand();
            var insertCmd = connection.CreateCommand();
            long? id        = null;
            // The three commands are created once and reused. Each model gets its own transaction,
            // so a failure on one model leaves the earlier models committed.
            foreach (var model in OllamaModelData.OllamaModelEntityList)
            {
                using var transaction = connection.BeginTransaction();
                
                checkCmd.Transaction = transaction;
                checkCmd.CommandText = @"SELECT id FROM ai_models WHERE model_name = @ModelName AND model_parameter = @ModelParameter LIMIT 1";

                checkCmd.Parameters.Clear();
                checkCmd.Parameters.AddWithValue("@ModelName", model.ModelName);
                checkCmd.Parameters.AddWithValue("@ModelParameter", model.ModelParameter);

                var existingIdObj = checkCmd.ExecuteScalar();

                if (existingIdObj != null && existingIdObj != DBNull.Value)
                {
                    id = Convert.ToInt64(existingIdObj);
                    
                    updateCmd.Transaction = transaction;
                    // The update leaves is_installed alone, so an installed flag survives a
                    // refresh of the seed data.
                    updateCmd.CommandText = @"UPDATE ai_models SET platform = @Platform, model_name = @ModelName, model_parameter = @ModelParameter, model_size = @ModelSize WHERE id = @Id";
                    
                    updateCmd.Parameters.Clear();
                    updateCmd.Parameters.AddWithValue("@Platform", model.Platform);
                    updateCmd.Parameters.AddWithValue("@ModelName", model.ModelName);
                    updateCmd.Parameters.AddWithValue("@ModelParameter", model.ModelParameter);
                    updateCmd.Parameters.AddWithValue("@ModelSize", model.ModelSize);
                    updateCmd.Parameters.AddWithValue("@Id", id.Value);
                    updateCmd.ExecuteNonQuery();
                }
                else
                {
                    // New entries start as not installed.
                    insertCmd.Transaction = transaction;
                    insertCmd.CommandText = @"INSERT INTO ai_models (platform, model_name, model_parameter, model_size, is_installed) VALUES(@Platform, @ModelName, @ModelParameter, @ModelSize, @IsInstalled)";
                    
                    insertCmd.Parameters.Clear();
                    insertCmd.Parameters.AddWithValue("@Platform", model.Platform);
                    insertCmd.Parameters.AddWithValue("@ModelName", model.ModelName);
                    insertCmd.Parameters.AddWithValue("@ModelParameter", model.ModelParameter);
                    insertCmd.Parameters.AddWithValue("@ModelSize", model.ModelSize);
                    insertCmd.Parameters.AddWithValue("@IsInstalled", false);
                    
                    insertCmd.ExecuteNonQuery();
                }

                transaction.Commit();
            }
        }
        
        /// <summary>
        /// Imports the predefined AI model entities into the database.
        /// </summary>
        public static void ImportAllAIModel()
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;

            // The same all-or-nothing plain INSERT as InitOrUpdateForAIModel: one existing pair
            // throws and rolls back the whole import.
            foreach (var aiModel in OllamaModelData.OllamaModelEntityList)
            {
                cmd.CommandText = @"INSERT INTO ai_models (platform, model_name, model_parameter, model_size, is_installed) 
                                    VALUES(@Platform, @ModelName, @ModelParameter, @ModelSize, @IsInstalled)";
                
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Platform", aiModel.Platform);
                cmd.Parameters.AddWithValue("@ModelName", aiModel.ModelName);
                cmd.Parameters.AddWithValue("@ModelParameter", aiModel.ModelParameter);
                cmd.Parameters.AddWithValue("@ModelSize", aiModel.ModelSize);
                cmd.Parameters.AddWithValue("@IsInstalled", false);
                
                cmd.ExecuteNonQuery();
            }

            transaction.Commit();
        }

        /// <summary>
        /// Inserts or updates an AI model based on model name and parameter uniqueness.
        /// </summary>
        /// <param name="model">The model to upsert.</param>
        public static long? UpsertAiModel(OllamaModelEntity model)
        {
            // A null or empty name or parameter is logged and returns null before any query.
            if (string.IsNullOrEmpty(model.ModelName) || string.IsNullOrEmpty(model.ModelParameter))
            {
                DebugLog.Log("模型名称和参数不能为空", "UpsertAiModel", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return null;
            }

            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            long? resultId = null;

            SqliteCommand cmd;

            cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = @"SELECT id FROM ai_models WHERE model_name = @ModelName AND model_parameter = @ModelParameter LIMIT 1";
            cmd.Parameters.AddWithValue("@ModelName", model.ModelName);
            cmd.Parameters.AddWithValue("@ModelParameter", model.ModelParameter);

            var existingIdObj = cmd.ExecuteScalar();

            if (existingIdObj != null && existingIdObj != DBNull.Value)
            {
                resultId = Convert.ToInt64(existingIdObj);

                cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                // Updates platform and size for the existing pair but keeps is_installed.
                cmd.CommandText = @"UPDATE ai_models SET platform = @Platform, model_name = @ModelName, model_parameter = @ModelParameter, model_size = @ModelSize WHERE id = @Id";
                cmd.Parameters.AddWithValue("@Platform", model.Platform);
                cmd.Parameters.AddWithValue("@ModelName", model.ModelName);
                cmd.Parameters.AddWithValue("@ModelParameter", model.ModelParameter);
                cmd.Parameters.AddWithValue("@ModelSize", model.ModelSize);
                cmd.Parameters.AddWithValue("@Id", resultId.Value);
                cmd.ExecuteNonQuery();
            }
            else
            {
                cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                // New rows start uninstalled. The trailing SELECT returns the new id.
                cmd.CommandText = @"INSERT INTO ai_models (platform, model_name, model_parameter, model_size, is_installed) VALUES(@Platform, @ModelName, @ModelParameter, @ModelSize, @IsInstalled); SELECT last_insert_rowid();";
                cmd.Parameters.AddWithValue("@Platform", model.Platform);
                cmd.Parameters.AddWithValue("@ModelName", model.ModelName);
                cmd.Parameters.AddWithValue("@ModelParameter", model.ModelParameter);
                cmd.Parameters.AddWithValue("@ModelSize", model.ModelSize);
                cmd.Parameters.AddWithValue("@IsInstalled", false);
                var newIdObj = cmd.ExecuteScalar();
                
                if (newIdObj != null && newIdObj != DBNull.Value)
                {
                    resultId = Convert.ToInt64(newIdObj);
                    DebugLog.Log($"Inserted AI model: {model.ModelName}", "UpsertAiModel", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                }
                else
                {
                    DebugLog.Log($"Insert AI model: {model.ModelName} failed.", "UpsertAiModel", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                }
            }

            transaction.Commit();
            // Returns the existing or new id, or null when the insert yielded none.
            return resultId;
        }
        
        /// <summary>
        /// Updates installed AI model status by ID.
        /// </summary>
        /// <param name="Id">The AI Models ID</param>
        /// <param name="Installed">The installed status</param>
        public static void UpdateAiModelStatus(int Id, bool Installed)
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();

            cmd.Transaction = transaction;
            // An unknown id updates nothing, without error. UpdateAIModelStatus below runs the
            // same statement.
            cmd.CommandText = @"UPDATE ai_models SET is_installed = @IsInstalled WHERE id = @Id";
            cmd.Parameters.AddWithValue("@Id", Id);
            cmd.Parameters.AddWithValue("@IsInstalled", Installed);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }

        /// <summary>
        /// Disable showing of NGINX and PHP on the service list
        /// </summary>
        public static void EnableMySqlShowOnList()
        {
            DebugLog.Log("Disable showing of NGINX and PHP on the service list", "EnableMySqlShowOnList", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
            // Despite the method name, these three names are the rows affected, and the statement
            // sets is_show_on_list to true for them.
            var       services    = new List<string>() { PHPType.Nginx, PHPType.PHP, PHPType.Adminer };
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();
            cmd.Transaction = transaction;
            
            // Create dynamic parameter list
            List<string> paramNames = new List<string>();
            // One placeholder per name, @sv0, @sv1 and @sv2, joined into the IN list, so the names
            // are bound as values instead of being written into the SQL text.
            for (int i = 0; i < services.Count; i++)
            {
                string paramName = $"@sv{i}";
                paramNames.Add(paramName);
                cmd.Parameters.AddWithValue(paramName, services[i]);
            }
            
            // Build dynamic SQL
            cmd.CommandText =
                $"UPDATE services SET is_show_on_list = @IsShowOnList WHERE service_name IN ({string.Join(",", paramNames)}) AND service_name != @Webserver";
            // The extra != @Webserver test excludes rows whose service_name equals
            // PHPType.Webserver.
            cmd.Parameters.AddWithValue("@IsShowOnList", true);
            cmd.Parameters.AddWithValue("@Webserver", PHPType.Webserver);

            try
            {
                int rowsAffected = cmd.ExecuteNonQuery();
                DebugLog.Log($"Set table service field is_show_on_list = TRUE success, updated rows count: {rowsAffected}", "EnableMySqlShowOnList", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // Logged, rolled back and rethrown, so the caller sees the failure and no row
                // keeps the change.
                DebugLog.Log($"Disable showing of services on the list failed{ex.Message}", "EnableMySqlShowOnList", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Gets the ollama model list.
        /// </summary>
        /// <returns>The ollama model list.</returns>
        public static List<OllamaModelModel> GetAiModelList()
        {
            var list = new List<OllamaModelModel>();
            
            using var connection  = CreateConnection();
            var       cmd         = connection.CreateCommand();
            // DISTINCT on the pair gives one entry per model name per platform, however many
            // parameter variants exist.
            cmd.CommandText = @"SELECT DISTINCT platform, model_name FROM ai_models";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var model = new OllamaModelModel(reader["platform"].ToString(), reader["model_name"].ToString());
                list.Add(model);
            }
            
            return list;
        }
        
        /// <summary>
        /// Gets the AI model version list.
        /// </summary>
        /// <returns>The AI model version list.</returns>
        public static ObservableCollection<OllamaModelVersionModel> GetAiModelVersionList(string platform, string modelName)
        {
            var list = new ObservableCollection<global::VelraNo.Models.OllamaModelVersionModel>();
            
            using var connection = CreateConnection();
            var  cmd = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM ai_models WHERE platform = @Platform AND model_name = @ModelName";
            cmd.Parameters.AddWithValue("@Platform", platform);
            cmd.Parameters.AddWithValue("@ModelName", modelName);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // long.Parse and int.Parse throw on empty or non-numeric model_size or id, ending
                // the read. is_installed counts as installed only when its text is '1'.
                var model = new OllamaModelVersionModel(reader["model_name"].ToString(), 
                    reader["model_parameter"].ToString(), long.Parse(reader["model_size"].ToString()),
                    reader["is_installed"].ToString().Equals("1"),  int.Parse(reader["id"].ToString()));
                
                list.Add(model);
            }
            
            return list;
        }
        
        /// <summary>
        /// Update installed AI model status based on ID.
        /// </summary>
        public static void UpdateAIModelStatus(int id, bool installed)
        {
            using var connection = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = @"UPDATE ai_models SET is_installed = @IsInstalled WHERE id = @Id";
            cmd.Parameters.AddWithValue("@Id", id);
            cmd.Parameters.AddWithValue("@IsInstalled", installed);

            cmd.ExecuteNonQuery();
            // Commits through cmd.Transaction, the transaction set above.
            cmd.Transaction.Commit();
        }
        
        /// <summary>
        /// Returns every ai_models row as an entity, with id and installed flag. model_size stays
        /// text here, while GetAiModelVersionList parses it.
        /// </summary>
        public static List<OllamaModelEntity> GetAllAiModelEntities()
        {
            var list = new List<global::VelraNo.Data.OllamaModelEntity>();
            
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            cmd.CommandText = @"SELECT * FROM ai_models";

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var item = new OllamaModelEntity(reader["platform"].ToString(), reader["model_name"].ToString(), reader["model_parameter"].ToString(), reader["model_size"].ToString(), reader["is_installed"].ToString().Equals("1"),  int.Parse(reader["id"].ToString()));
                list.Add(item);
            }
            
            return list;
        }
        
        /// <summary>
        /// Deletes the AI model by identifier.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public static void DeleteAiModelById(int id)
        {
            using var connection = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();
            cmd.Transaction = transaction;
            // An unknown id deletes nothing, without error.
            cmd.CommandText = @"DELETE FROM ai_models WHERE id = @Id";
            cmd.Parameters.AddWithValue("@Id", id);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }

        /// <summary>
        /// Checks whether NGINX and PHP are installed.
        /// </summary>
        /// <returns>The number of installed NGINX and PHP records.</returns>
        public static long CheckInstalledNginxAndPHP()
        {
            using var connection = CreateConnection();
            connection.Open();
            
            var cmd = connection.CreateCommand();
            // The two constants are interpolated into quoted literals rather than bound. The query
            // counts rows, so each installed PHP version adds one and the result can exceed 2.
            cmd.CommandText = $@"SELECT COUNT(*) FROM services WHERE service_name IN ('{PHPType.Nginx}', '{PHPType.PHP}') AND is_installed = 1";
            return (long)cmd.ExecuteScalar();
        }

        #endregion

        #region  Common
        
        /// <summary>
        /// Executes a raw SQL command against the database.
        /// </summary>
        /// <param name="sqlStr">The SQL command string.</param>
        /// <returns>Number of affected rows.</returns>
        public static int ExecuteSql(string sqlStr)
        {
            int resultInt = 0;

            try
            {
                // Only failures in opening the connection or starting the transaction reach the
                // outer catch, where they are logged.
                using var connection = CreateConnection();
                connection.Open();
                
                using var transaction = connection.BeginTransaction();
                try
                {
                    var cmd = connection.CreateCommand();
                    cmd.CommandText = sqlStr;
                    // Returns the number of rows changed. 0 is returned both on failure and when
                    // the statement changes no rows, so 0 alone does not mean failure.
                    resultInt = cmd.ExecuteNonQuery();
                    transaction.Commit();
                }
                catch
                {
                    // Statement errors are rolled back here without logging, and resultInt stays
                    // 0. The caller gets no exception either way.
                    transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("执行SQL语句出错，错误消息：" + ex.Message, "ExecuteSql", 
                    @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return 0;
            }
            
            return resultInt;
        }

        #endregion
        
        /// <summary>
        /// Gets all website domains from the database.
        /// </summary>
        /// <returns>Array of domain names without port numbers</returns>
        public static string[] GetWebsiteDomains()
        {
            using var connection = CreateConnection();
            var cmd = connection.CreateCommand();
            // Every row is read, in no set order, and duplicate domains are kept.
            cmd.CommandText = @"SELECT domain FROM sites";
            
            using var reader = cmd.ExecuteReader();
            var domains = new List<string>();
            
            while (reader.Read())
            {
                string domain = reader[CorsCommStr.ColumnDomain].ToString();
                
                // Skip empty domains
                if (string.IsNullOrEmpty(domain))
                    continue;
                
                // Parse domain to extract only the domain part (remove port)
                // Example: "example.com:8080" -> "example.com"
                string[] domainParts = domain.Split(":");
                // Split(':') on a value with no colon returns the whole value as its only part.
                domains.Add(domainParts[0]);
            }
            
            return domains.ToArray();
        }
        
        /// <summary>
        /// Gets the service need default site.
        /// </summary>
        /// <returns>The service need default site.</returns>
        public static string? GetServiceNeedDefaultSite()
        {
            using var connection = CreateConnection();
            var cmd = connection.CreateCommand();
            // Looks only at the row with ID 1, and only when its website_type is 2.
            cmd.CommandText = @"SELECT domain FROM sites WHERE website_type=2 AND ID = 1";
            object resultObj = cmd.ExecuteScalar();
            // A missing row and a NULL domain both give an empty string.
            return resultObj != DBNull.Value && resultObj != null ? resultObj.ToString() : string.Empty;
        }
        
        /// <summary>
        /// Updates the data for default site.
        /// </summary>
        public static void FixDataForDefaultSite(string Name, string Domains, string ProxyHost, string ProxyPort)
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();
           
            // Overwrites row ID 1 unconditionally and makes it a reverse-proxy site; its other
            // columns keep their values. When ID 1 is absent, no row changes.
            cmd.CommandText = @"UPDATE sites SET name = @Name, domain = @Domains, website_type = @WebsiteType, proxy_host = @ProxyHost, proxy_port = @ProxyPort WHERE ID = 1";
            cmd.Parameters.AddWithValue("@Name", Name);
            cmd.Parameters.AddWithValue("@Domains", Domains);
            cmd.Parameters.AddWithValue("@WebsiteType", WebsiteType.Rproxy);
            cmd.Parameters.AddWithValue("@ProxyHost", ProxyHost);
            cmd.Parameters.AddWithValue("@ProxyPort", ProxyPort);

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        
        /// <summary>
        /// Gets the port values of the web site by the specified domain name. The return value is a tuple of
        /// the first two columns of the matching row.
        /// </summary>
        /// <param name="localDomain">Domain name (for example local.example.com).</param>
        /// <returns>(PortArea, Protocol).</returns>
        /// <exception cref="T:System.Collections.Generic.KeyNotFoundException">Thrown if no matching domain name entry is found in the database.</exception>
        public static (string port, string protocol) GetWebsitePortPtorocolByDomain(string localDomain)
        {
            if (string.IsNullOrEmpty(localDomain))
            {
                // Empty input returns an empty port with PHPType.Http as the protocol, without a
                // query.
                return (string.Empty, PHPType.Http);
            }

            
            // Prepare sql statements, use parameterized query to prevent sql injection risks
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // Only enabled sites match, and the domain is compared exactly.
            cmd.CommandText = @"SELECT http_port, https_port, web_protocol, is_enabled FROM sites WHERE domain=@domain AND is_enabled = 1 LIMIT 1";
            cmd.Parameters.AddWithValue("@domain", localDomain);

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                // GetString needs non-NULL text in both port columns; a NULL throws.
                string httpPortArea = reader.GetString(0); //Read http_port field
                string httpsPort    = reader.GetString(1); //Read https_port field
                
                // A web_protocol equal to HostProtocolType.Https picks the HTTPS port with
                // ProtocolConst.HTTPS. Any other value picks the HTTP port with
                // ProtocolConst.HTTP.
                return reader.GetInt64(2) == (long)HostProtocolType.Https ? (httpsPort, ProtocolConst.HTTPS) : (httpPortArea, ProtocolConst.HTTP);
            }
            else
            {
                // No enabled site with the domain throws KeyNotFoundException. Empty input, by
                // contrast, returns the default pair above.
                throw new KeyNotFoundException($"Website URL with domain \"{localDomain}\" not found.");
            }
        }

        /// <summary>
        /// Updates mailpit website.
        /// </summary>
        public static void UpdateMailpitWebsite()
        {
            using var connection  = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();
            
            // Writes a fixed updated_at literal and bind_port 8025 on every row named exactly
            // 'Mailpit'. Running it again writes the same values.
            cmd.CommandText = @"UPDATE sites SET updated_at = '2025-04-20 23:59:59', bind_port = 8025 WHERE name = 'Mailpit'";

            cmd.ExecuteNonQuery();

            transaction.Commit();
        }

        /// <summary>
        /// Updates service data for MongoDB.
        /// </summary>
        public static void UpdateServiceDataForMongoDb()
        {
            using var connection  = CreateConnection();
            using var transaction = connection.BeginTransaction();
            var       cmd         = connection.CreateCommand();
           
            // desc is wrapped in double quotes because DESC is an SQL keyword. Only the row with
            // major_version '8.0' changes, and its major_version becomes '8.2', which moves its
            // unique key; an existing ('mongodb', '8.2') row makes the update fail.
            cmd.CommandText = @"UPDATE services SET version='8.2.2', latest_version='8.2.2', ""desc""='MongoDB 数据库', category='Database', major_version='8.2' WHERE service_name = 'mongodb' AND major_version = '8.0'";

            cmd.ExecuteNonQuery();
            transaction.Commit();
        }
        

        /// <summary>
        /// Gets the instatlled langulage list.
        /// </summary>
        /// <returns>The instatlled langulage list.</returns>
        public static string[] GetInstatlledLangulageList()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // IN compares category exactly, so only 'Runtime' and 'Javascript Runtime' match. A
            // row stored with 'runtime' in lower case, as AddJSApacheServices seeds Node.js, is
            // left out.
            cmd.CommandText = @"SELECT DISTINCT service_name FROM services WHERE category IN ('Runtime', 'Javascript Runtime') AND is_installed = 1";
            
            using var reader = cmd.ExecuteReader();
            var       list   = new List<string>();
            
            while (reader.Read())
            {
                // Parse service names and store them in array
                string serviceName = reader[ServiceName.ColumnServiceName].ToString();
                if (!string.IsNullOrEmpty(serviceName))
                {
                    // Names are lowercased after DISTINCT has run, so 'Bun' and 'bun' rows would
                    // both add 'bun'.
                    list.Add(serviceName.ToLower());
                }
            }
            
            return list.ToArray();
        }

        /// <summary>
        /// Gets the enabled service list.
        /// </summary>
        /// <returns>The display names of enabled services.</returns>
        public static string[] GetAllEnabledService()
        {
            using var connection = CreateConnection();
            var       cmd        = connection.CreateCommand();
            // Display names of every enabled row, whatever its category. DISTINCT folds repeats.
            cmd.CommandText = @"SELECT DISTINCT display_name FROM services WHERE is_enabled = 1";
            cmd.Parameters.Clear();
            
            using var reader = cmd.ExecuteReader();
            var       list   = new List<string>();
            
            while (reader.Read())
            {
                // Parse service names and store them in array
                string serviceName = reader[ServiceName.ColumnDisplayName].ToString();
                if (!string.IsNullOrEmpty(serviceName))
                {
                    list.Add(serviceName);
                }
            }
            
            return list.ToArray();
        }
        
        /// <summary>
        /// Gets the installed SQLServer list; which is [service_name, major_version].
        /// </summary>
        /// <returns>The installed SQLServer list.</returns>
        public static ServiceItemModel[] GetInstalledSQLServerList()
        {
            var list = new List<ServiceItemModel>();
            using var connection = CreateConnection();
            var cmd = connection.CreateCommand();
            // Selects every enabled service, not only databases. Each entry fills only ServiceName
            // and MajorVersion; other properties keep the model's defaults.
            cmd.CommandText = @"SELECT DISTINCT service_name, major_version FROM services WHERE is_enabled = 1";
            cmd.Parameters.Clear();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new ServiceItemModel()
                {
                    ServiceName = reader[ServiceName.ColumnServiceName].ToString(),
                    MajorVersion = reader[ServiceName.ColumnMajorVersion].ToString()
                });
            }
            return list.ToArray();
        }

        #region Cert Manage
        /// <summary>
        /// Gets all websites using the default PHP version
        /// </summary>
        /// <returns>Array of WebsiteNavItemModel instances using default PHP version</returns>
        public static WebsiteNavItemModel[] GetWebsitesUsingDefaultPhpVersion()
        {
            using var connection = CreateConnection();
            var cmd = connection.CreateCommand();
            // Filters on web_server_type equal to WebServerType.Default. php_version plays no part
            // in the filter.
            cmd.CommandText = @"SELECT * FROM sites WHERE web_server_type = @WebServerType";
            cmd.Parameters.AddWithValue(@"@WebServerType", WebServerType.Default);
            
            var list = new List<WebsiteNavItemModel>();
            // The connection from CreateConnection is already open, so the command is ready before
            // the try.
            string defaultPHPVersion = GetSettingValueByName(GlobalConfig.DefaultPHPVersion) ?? PHPType.PHP;

            try
            {
                // The try covers only the reading. A failure returns an empty array, which looks
                // the same as no matching sites.
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    WebsiteNavItemModel item = new WebsiteNavItemModel(
                        (long)reader[CorsCommStr.ColumnId],
                        reader[CorsCommStr.ColumnName].ToString(),
                        reader[CorsCommStr.ColumnDomain].ToString(),
                        (long)reader[CorsCommStr.ColumnProtocol],
                        (long)reader[CorsCommStr.ColumnWebsiteType],
                        (long)reader[CorsCommStr.ColumnWebServerType],
                        reader[CorsCommStr.ColumnPhpVersion].ToString(),
                        (long)reader[CorsCommStr.ColumnPhpRewriteRule],
                        (long)reader[CorsCommStr.ColumnIsCustomPort] != 0,
                        reader[CorsCommStr.ColumnHttpPort].ToString(),
                        reader[CorsCommStr.ColumnHttpsPort].ToString(),
                        (long)reader[CorsCommStr.ColumnSslMode],
                        reader[CorsCommStr.ColumnSslId].ToString(),
                        reader[CorsCommStr.ColumnSslKeyPath].ToString(),
                        reader[CorsCommStr.ColumnSslCertPath].ToString(),
                        reader[CorsCommStr.ColumnPublicRootPath].ToString(),
                        reader[CorsCommStr.ColumnStarred].ToString(),
                        (long)reader[CorsCommStr.ColumnIsFullyCustomMode]!=0,
                        reader[CorsCommStr.ColumnFullyCustomCode].ToString(),
                        reader[CorsCommStr.ColumnRedirectCode].ToString(),
                        reader[CorsCommStr.ColumnRedirectURL].ToString(),
                        reader[CorsCommStr.ColumnProxyHost].ToString(),
                        reader[CorsCommStr.ColumnProxyPort].ToString(),
                        (long)reader[CorsCommStr.ColumnCorsEnableSettings]!=0,
                        reader[CorsCommStr.ColumnCorsFactor].ToString(),
                        reader[CorsCommStr.ColumnWebsiteGroupId].ToString(),
                        (long)reader[CorsCommStr.ColumnIsEnabled]!=0,
                        (long)reader[CorsCommStr.ColumnIsDeletable]!=0,
                        (long)reader[CorsCommStr.ColumnIsEditable]!=0,
                        reader[CorsCommStr.ColumnCreatedAt].ToString(),
                        reader[CorsCommStr.ColumnUpdatedAt].ToString(),
                        defaultPHPVersion
                    );
                    // Filled after construction, as in GetAllWebsites.
                    item.PhpRewriteRuleName = ReadPhpRewriteRuleName(reader);
                    list.Add(item);
                }
                
                DebugLog.Log($"Found {list.Count} websites using default PHP version", 
                    "GetWebsitesUsingDefaultPhpVersion", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                
                return list.ToArray();
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Error getting websites with default PHP version: {ex.Message}", 
                    "GetWebsitesUsingDefaultPhpVersion", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return Array.Empty<WebsiteNavItemModel>();
            }
        }
        
        /// <summary>
        /// Batch updates PHP version for multiple websites by their domains
        /// </summary>
        /// <param name="domains">Array of domains to update</param>
        /// <param name="newPhpVersion">New PHP version to set</param>
        /// <returns>Number of websites updated</returns>
        public static int UpdateWebsitesPhpVersion(string[] domains, string newPhpVersion)
        {
            // A null or empty array returns 0 without opening the database.
            if (domains == null || domains.Length == 0)
            {
                DebugLog.Log("No domains provided for batch update", "UpdateWebsitesPhpVersion", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return 0;
            }

            using var connection = CreateConnection();
            using var transaction = connection.BeginTransaction();

            try
            {
                var cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                // Typed parameters are added once and only their values change per domain, so one
                // statement serves the whole batch under one transaction.
                cmd.CommandText = @"UPDATE sites SET php_version=@PhpVersion, updated_at=@UpdatedAt WHERE domain=@Domain";
                
                // Pre-defined parameters for single websites
                cmd.Parameters.Add(@"PhpVersion", SqliteType.Text);
                cmd.Parameters.Add(@"UpdatedAt", SqliteType.Text);
                cmd.Parameters.Add(@"Domain", SqliteType.Text);
                
                int totalUpdated = 0;
                
                // Iterate through each domain to update
                foreach (string domain in domains)
                {
                    // Update parameter value
                    cmd.Parameters[@"PhpVersion"].Value = newPhpVersion;
                    // Each domain gets its own timestamp in 'yyyy-MM-dd HH:mm:ss z' format. The z
                    // adds the hours offset, which is +0 for a UTC time.
                    cmd.Parameters[@"UpdatedAt"].Value = DateTime.UtcNow.ToString(@"yyyy-MM-dd HH:mm:ss z");
                    cmd.Parameters[@"Domain"].Value = domain;
                    
                    // Execute update
                    int rowsAffected = cmd.ExecuteNonQuery();
                    // A domain with no matching site adds 0. The domain must equal the stored
                    // column exactly.
                    totalUpdated += rowsAffected;
                    
                    DebugLog.Log($"Updated website {domain} PHP version to {newPhpVersion}. Rows affected: {rowsAffected}", 
                        "UpdateWebsitesPhpVersion", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                }
                
                transaction.Commit();
                
                DebugLog.Log($"Batch update completed. Total websites updated: {totalUpdated} to PHP version {newPhpVersion}", 
                    "UpdateWebsitesPhpVersion", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                
                return totalUpdated;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Batch update failed: {ex.Message}", "UpdateWebsitesPhpVersion", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                // The rollback undoes every domain updated before the failure, then the exception
                // propagates.
                transaction.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// Gets a single website by its domain.
        /// </summary>
        /// <param name="domain">The domain of the website to retrieve</param>
        /// <returns>The website model, or null if not found</returns>
        public static WebsiteNavItemModel?  GetWebsiteByDomain(string domain)
        {
            using var connection = CreateConnection();
            var cmd = connection.CreateCommand();
            // An exact match on the stored domain.
            cmd.CommandText = @"SELECT * FROM sites WHERE domain = @Domain";
            cmd.Parameters.AddWithValue(@"Domain", domain);

            string defaultPHPVersion = GetSettingValueByName(GlobalConfig.DefaultPHPVersion) ?? PHPType.PHP;

            try
            {
                using var reader = cmd.ExecuteReader();
                // Returns the first row read. Null when none matches; errors are logged and also
                // return null.
                if (reader.Read())
                {
                    // Return the website model
                    return new WebsiteNavItemModel(
                        (long)reader[CorsCommStr.ColumnId],
                        reader[CorsCommStr.ColumnName].ToString(),
                        reader[CorsCommStr.ColumnDomain].ToString(),
                        (long)reader[CorsCommStr.ColumnProtocol],
                        (long)reader[CorsCommStr.ColumnWebsiteType],
                        (long)reader[CorsCommStr.ColumnWebServerType],
                        reader[CorsCommStr.ColumnPhpVersion].ToString(),
                        (long)reader[CorsCommStr.ColumnPhpRewriteRule],
                        (long)reader[CorsCommStr.ColumnIsCustomPort] != 0,
                        reader[CorsCommStr.ColumnHttpPort].ToString(),
                        reader[CorsCommStr.ColumnHttpsPort].ToString(),
                        (long)reader[CorsCommStr.ColumnSslMode],
                        reader[CorsCommStr.ColumnSslId].ToString(),
                        reader[CorsCommStr.ColumnSslKeyPath].ToString(),
                        reader[CorsCommStr.ColumnSslCertPath].ToString(),
                        reader[CorsCommStr.ColumnPublicRootPath].ToString(),
                        reader[CorsCommStr.ColumnStarred].ToString(),
                        (long)reader[CorsCommStr.ColumnIsFullyCustomMode]!=0,
                        reader[CorsCommStr.ColumnFullyCustomCode].ToString(),
                        reader[CorsCommStr.ColumnRedirectCode].ToString(),
                        reader[CorsCommStr.ColumnRedirectURL].ToString(),
                        reader[CorsCommStr.ColumnProxyHost].ToString(),
                        reader[CorsCommStr.ColumnProxyPort].ToString(),
                        (long)reader[CorsCommStr.ColumnCorsEnableSettings]!=0,
                        reader[CorsCommStr.ColumnCorsFactor].ToString(),
                        reader[CorsCommStr.ColumnWebsiteGroupId].ToString(),
                        (long)reader[CorsCommStr.ColumnIsEnabled]!=0,
                        (long)reader[CorsCommStr.ColumnIsDeletable]!=0,
                        (long)reader[CorsCommStr.ColumnIsEditable]!=0,
                        reader[CorsCommStr.ColumnCreatedAt].ToString(),
                        reader[CorsCommStr.ColumnUpdatedAt].ToString(),
                        defaultPHPVersion
                    ){
                        PhpRewriteRuleName = ReadPhpRewriteRuleName(reader)
                    };
                }

                return null;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Error getting website by domain {domain}: {ex.Message}", 
                    "GetWebsiteByDomain", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
                return null;
            }
        }

        #endregion

        #region Path Priority Mode

        /// <summary>
        /// Retrieves the current path priority mode from the database
        /// </summary>
        /// <returns>Current PathPriorityMode enum value, defaults to VelraNoFirst if not set</returns>
        public static PathPriorityMode GetPathPriorityMode()
        {
            // GetSettingByKeyName returns null for a missing key, and TryParse fails on null, so
            // an unset key takes the default.
            if (int.TryParse(GetSettingByKeyName(GlobalConfig.CurrentPathPriorityMode), out int modeValue))
            {
                // Validate the returned value is within the enum range
                if (Enum.IsDefined(typeof(PathPriorityMode), modeValue))
                {
                    return (PathPriorityMode)modeValue;
                }
            }

            // Return default configuration
            return PathPriorityMode.VelraNoFirst;
        }

        /// <summary>
        /// Saves the path priority mode to the database
        /// </summary>
        /// <param name="mode">Path priority mode to save</param>
        public static void SetPathPriorityMode(PathPriorityMode mode)
        {
            // Stored as the enum's integer text, the form GetPathPriorityMode parses back.
            UpsertSettingByKeyName(GlobalConfig.CurrentPathPriorityMode, ((int)mode).ToString());
            DebugLog.Log($"Path priority mode saved: {mode}", "SetPathPriorityMode", @"VelraNo.Common/Helpers/DatabaseHelper.cs");
        }

        #endregion
    }
}
