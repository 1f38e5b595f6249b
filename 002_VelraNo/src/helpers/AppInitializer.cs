/*
 * Brings the application to a usable state at startup. InitializeApplication runs under a lock. It
 * creates the folder tree, then either builds a fresh database or migrates an existing one. After
 * that it imports services, syncs rewrite rules, applies a pending package data update and starts
 * three fire-and-forget background tasks. InitializeRootCertificates must run before
 * InitializeDemoWebsite, because it leaves the certificate row id and file paths in static fields
 * that the demo site copies. StartEssentialServicesAsync separately starts up to one installed
 * database, cache and web server package. Many steps catch and log their own exceptions so startup
 * can go on, but a failed fresh database creation is rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNo.ApiClient;
using VelraNo.ApiClient.Models;
using VelraNo.Data;
using VelraNo.Utils;
using VelraNo.Services;
using VelraNo.ServiceProcessManager;
using VelraNo.ConfigHelper;
using VelraNo.PackageManager;
using VelraNo.Helpers.Wizard;
using VelraNo.Exceptions;

namespace VelraNo.Helpers
{
    /// <summary>
    /// Application bootstrap orchestrator.
    ///
    /// Startup flow:
    ///   1. Create required directories
    ///   2. Initialize database, import service definitions and default settings (fresh installation)
    ///      or run database migrations (existing installation)
    ///   3. Generate cryptographic keys (fresh installation)
    ///   4. Import services, sync rewrite rules and update package data
    ///   5. Start background tasks (SQL Server link, orphaned shim cleanup, system PATH)
    /// </summary>
    public static class AppInitializer
    {
        #region Private Fields

        /// <summary>
        /// Holds the raw result of DatabaseHelper.IsVelraNoInitialized, so false selects the
        /// fresh-installation branch. It is reset to false once that branch has finished.
        /// </summary>
        private static bool isNewInstance = false;
        /// <summary>
        /// Mirrors the package data update flag read from the database. It is forced to true after
        /// updatePack has run on this launch.
        /// </summary>
        private static bool sdbIsUpdate = false;
        /// <summary>
        /// Serializes the synchronous part of InitializeApplication. The background tasks it starts
        /// run outside the lock, after it has been released.
        /// </summary>
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Database id of the default tooling certificate as a string, set by
        /// InitializeRootCertificates and read by InitializeDemoWebsite. It stays empty when no
        /// certificate row was found or inserted, and the demo site then skips linking the
        /// certificate to its host.
        /// </summary>
        private static string insert_certification_id = Constant.STRING_EMPTY;
        /// <summary>
        /// Certificate and key file paths of the default certificate. They are assigned before any
        /// existence check or generation, so they are set even if generation later fails.
        /// </summary>
        private static string _sdbCertPath = Constant.STRING_EMPTY;
        private static string _sdbCertKeyPath = Constant.STRING_EMPTY;

        #endregion

        #region Directory Initialization

        /// <summary>Creates required directory structure under the base path.</summary>
        private static void InitializeDirectories()
        {
            // The loop sits inside the try, so the first directory that cannot be created stops
            // the remaining ones. The error is only logged, and InitializeApplication carries on
            // regardless.
            try
            {
                DebugLog.Log("[Init] Starting directory initialization...", Constant.LOG_TAG_APPINIT);

                // Each relative entry below is combined with this base path. The same folders are
                // therefore created under whatever AppSettings.basePath points to.
                string basePath = AppSettings.basePath;
                string[] directories = {
                    Constant.VELRANO_PKI_PATH,
                    Constant.VELRANO_CLIENT_DATA_PATH,
                    Constant.VELRANO_CLIENT_BIN_PATH,
                    Constant.VELRANO_PACKAGE_PATH,
                    Constant.VELRANO_RUNTIME_PATH,
                    Constant.VELRANO_OPT_PATH,
                    Path.Combine(Constant.VELRANO_OPT_PATH, Constant.DATABASES_PATH),
                    Path.Combine(Constant.VELRANO_OPT_PATH, Constant.DATABASES_PATH, Constant.REDIS_PATH),
                    Constant.VELRANO_OPT_ETC_PATH,
                    Path.Combine(Constant.VELRANO_OPT_ETC_PATH, Constant.CERT_PATH),
                    Path.Combine(Constant.VELRANO_OPT_ETC_PATH, Constant.NGINX_PATH),
                    Constant.WWW_PATH,
                    Path.Combine(Constant.WWW_PATH, Constant.DEFAULT_ROOT_PATH)
                };

                foreach (var dir in directories)
                {
                    // Directory.CreateDirectory also creates missing parent folders, so nested
                    // entries would work even without their parents listed first. The existence
                    // check only keeps the log from reporting folders that were already there.
                    string fullPath = Path.Combine(basePath, dir);
                    if (!Directory.Exists(fullPath))
                    {
                        Directory.CreateDirectory(fullPath);
                        DebugLog.Log($"[Init] Created directory: {fullPath}", Constant.LOG_TAG_APPINIT);
                    }
                }

                DebugLog.Log("[Init] Directory initialization complete.", Constant.LOG_TAG_APPINIT);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Init] Directory initialization failed: {ex.Message}", Constant.LOG_TAG_APPINIT);
            }
        }

        #endregion

        #region Main Entry Point

        /// <summary>
        /// Main entry point for application initialization.
        /// Thread-safe via lock to prevent concurrent startup.
        /// </summary>
        public static void InitializeApplication()
        {
            // The whole synchronous startup sequence runs under the lock. A second concurrent
            // caller waits and then repeats every step, including the existence checks.
            lock (instanceLock)
            {
            // ****************************************************************
            /// <step1 Create required directories />
            InitializeDirectories();

            // ****************************************************************
            /// <step3 Initialize database and import services />
            isNewInstance = DatabaseHelper.IsVelraNoInitialized();


            // A false result from IsVelraNoInitialized means the database has not been set up yet.
            // This branch then creates the schema, imports service definitions, inserts default
            // settings, generates keys and records the version, and no migration runs on this
            // path.
            if (!isNewInstance)
            {
                DebugLog.Log("Fresh installation detected. Initializing database...", Constant.LOG_TAG_APPINIT);
                // InitializeDatabase rethrows as ApplicationException. A schema failure therefore
                // leaves InitializeApplication at this point, with the lock released, and none of
                // the later steps run.
                InitializeDatabase();
                DebugLog.Log("Inserting default settings...", Constant.LOG_TAG_APPINIT);
                // Service definitions are imported before the default settings are inserted. The
                // same import runs again after the if/else, so a fresh install performs it twice.
                DatabaseHelper.ImportService(ServiceData.AllServiceList);
                InsertDefaultSettings();

                // ****************************************************************
                /// <step4 Generate cryptographic keys for new installation />
                try
                {
                    // Only KeyGenerationException is caught and logged, so a fresh install
                    // continues without keys in that case. Any other exception type from key setup
                    // propagates out of InitializeApplication.
                    KeyManager.KeyManager.InitializeKeys();
                }
                catch (KeyGenerationException ex)
                {
                    DebugLog.Log($"Key generation failed on fresh installation: {ex.Message}", Constant.LOG_TAG_APPINIT);
                }

                DebugLog.Log("Database initialization and key generation completed.", Constant.LOG_TAG_APPINIT);
                // Reset so that later readers of the field see an initialized instance once the
                // inline setup is done.
                isNewInstance = false; // We've done the full initialization inline

                // ****************************************************************
                /// <step5 Set version metadata for fresh installation, skip migrations />
                var productVersion = System.Reflection.Assembly.GetEntryAssembly().GetName();
                // Stores the full four-part version of the entry assembly under the "Version"
                // metadata key. This gives a fresh database a recorded application version without
                // running any migration.
                DatabaseHelper.SetAppMetadataByKey("Version", productVersion.Version.ToString());
            }
            else
            {
                // Check migration system version
                int dbSchemaVersion = DatabaseHelper.GetDatabaseSchemaVersion();

                // A positive schema version routes to MigrationSystemV3. A version of zero or
                // below is treated as a database that predates that system and goes to the legacy
                // migrator instead.
                if (dbSchemaVersion > 0)
                {
                    DebugLog.Log($"Using MigrationSystemV3.0 (Current version: {dbSchemaVersion})...", Constant.LOG_TAG_APPINIT);
                    MigrationSystemV3.Run();
                }
                else
                {
                    DebugLog.Log("Checking for legacy migrations (pre-2.17.5)...", Constant.LOG_TAG_APPINIT);
                    LegacyMigrationSystem.ExecuteLegacyMigrations();
                }
            }
            // Runs on both branches after the schema is created or migrated. Service definitions
            // are thus re-imported from ServiceData.AllServiceList on every launch.
            DatabaseHelper.ImportService(ServiceData.AllServiceList);

            // The column step runs before the built-in rule sync so the sync works against the
            // updated table. A failure in either step is logged and startup continues without
            // rethrowing.
            try
            {
                DatabaseHelper.EnsureWebsiteRewriteRuleNameColumn();
                DatabaseHelper.SyncBuiltinRewriteRules();
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Website rewrite rule schema/seed failed: {ex.Message}", Constant.LOG_TAG_APPINIT);
            }
            


            // If the update flag is not set, updatePack runs and the flag is then marked. When
            // updatePack throws, the mark is skipped, so the next launch retries the update, and
            // the exception propagates out of InitializeApplication.
            sdbIsUpdate = DatabaseHelper.IsVelraNoDataUpdated();
            if (!sdbIsUpdate) {
                // Last time violent close cause not resore updated.
                DatabaseHelper.updatePack();
                DatabaseHelper.MarkVelraNoDataUpdated();
                sdbIsUpdate = true;
            }

            // ****************************************************************
            // Background tasks — do NOT block the UI
            // ****************************************************************

            /* Create default sql server symbolic link */
            Task.Run(async () =>
            {
                // None of the three tasks is awaited or tracked. Each one logs its own exceptions
                // so that a failure cannot surface as an unobserved task exception or stop
                // startup.
                try
                {
                    // A false return and a thrown exception are logged separately. The second log
                    // entry includes the exception message.
                    if (!await PackageInstaller.CreateDefaultSQLServerSymbolicLink(Constant.SERVICE_KEY_MSSQL, false)) 
                    {
                        DebugLog.Log($"Create default sql server failed.", Constant.LOG_TAG_APPINIT);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Create default sql server failed. - {ex.Message}", Constant.LOG_TAG_APPINIT);
                }
            });

            /// <step6 Start deferred orphaned shim cleanup (30s) />
            Task.Run(async () =>
            {
                try
                {
                    // The shim cleanup waits 30 seconds before starting, so it runs well after the
                    // synchronous startup has returned to the caller.
                    await Task.Delay(TimeSpan.FromSeconds(30));
                    await PathCleaner.CleanupOrphanedShims();
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Deferred shim cleanup failed: {ex.Message}", Constant.LOG_TAG_APPINIT);
                }
            });

            /// <step7 Load system PATH from database (AFTER DB init — DB exists on both fresh and existing) />
            Task.Run(() =>
            {
                try
                {
                    // The path priority mode is read from the database, which exists by this point
                    // on both branches. UpdateSystemEnvironment then rebuilds the system PATH
                    // according to that mode.
                    var priorityMode = DatabaseHelper.GetPathPriorityMode();
                    SystemPathManager.UpdateSystemEnvironment(priorityMode);
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Failed to update system PATH from database: {ex.Message}", Constant.LOG_TAG_APPINIT);
                }
            });
            }
        }

        #endregion

        #region Server Network

        /// <summary>Checks whether the online API server can be reached.</summary>
        private static async Task CheckServerNetworkAsync(string apiUrl)
        {
            // Never throws. An unsuccessful ping and an exception both end up only as log entries,
            // so the caller learns nothing about reachability from the returned task.
            try
            {
                DebugLog.Log($"Checking server network from {apiUrl}", Constant.LOG_TAG_APPINIT);
                var response = await ApiRequestManager.Shared.PingAsync(apiUrl);
                if (response.IsSuccess)
                {
                    DebugLog.Log("Server network OK...", Constant.LOG_TAG_APPINIT);
                }
                else
                {
                    DebugLog.Log($"Server network error - {response.Message}", Constant.LOG_TAG_APPINIT);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Server network error - {ex.Message}", Constant.LOG_TAG_APPINIT);
            }
        }

        #endregion

        #region Essential Services

        /// <summary>Starts the detected database, cache and web server services.</summary>
        public static async Task StartEssentialServicesAsync()
        {
            try 
            {
                DebugLog.Log("Starting essential services...", Constant.LOG_TAG_APPINIT);

                // 1. Check if PostgreSQL is installed
                var installedPackages = PackageHelper.ScanInstalledPackages();
                
                // An empty scan ends the method before any service is considered. The early return
                // still runs inside the outer try block.
                if (installedPackages.Count == 0)
                {
                    DebugLog.Log("No installed packages found in database", Constant.LOG_TAG_APPINIT);
                    return;
                }

                // Each tuple holds the package name, major version and display name. Only the name
                // is passed to ServiceManager.StartService; the display name is used in the logs.
                List<(string, string, string)> serviceInfo = new List<(string, string, string)>();

                // Try find PostgreSQL
                var postgreKeysToTry = new[] { 
                    Constant.SERVICE_KEY_PGSQL, 
                };

                // Each category picks the first key in array order that matches an installed
                // package, compared case-insensitively, and then stops. If Redis and Valkey are
                // both installed, only Redis is added, because it comes first in its array.
                foreach (var key in postgreKeysToTry)
                {
                    var package = installedPackages.FirstOrDefault(p => 
                        p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                    
                    if (package != null)
                    {
                        serviceInfo.Add((package.Name, package.MajorVersion, package.DisplayName));
                        DebugLog.Log($"Found service: {package.DisplayName}", Constant.LOG_TAG_APPINIT);
                        break; // Stop searching once PostgreSQL is found
                    }
                }

                // 2. Check for Redis of supported versions
                string[] redisKeysToTry = new[] { Constant.SERVICE_KEY_REDIS, Constant.SERVICE_KEY_MEMCACHED, Constant.SERVICE_KEY_VALKEY, Constant.SERVICE_KEY_VALKEY8, Constant.SERVICE_KEY_VALKEY9 };
                // The cache group is tried in this order: Redis, Memcached, Valkey, Valkey 8,
                // Valkey 9. At most one cache package is added to the start list.
                foreach (var key in redisKeysToTry)
                {
                    var package = installedPackages.FirstOrDefault(p => 
                        p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                    
                    if (package != null)
                    {
                        serviceInfo.Add((package.Name, package.MajorVersion, package.DisplayName));
                        DebugLog.Log($"Found service: {package.DisplayName}", Constant.LOG_TAG_APPINIT);
                        break; // Stop searching once Redis is found
                    }
                }

                // 3. Check for Nginx
                var nginxKeysToTry = new[] { Constant.SERVICE_KEY_NGINX, Constant.SERVICE_KEY_APACHE, Constant.SERVICE_KEY_HTTPD2 };
                // Nginx takes precedence over Apache, and Apache over the second httpd key. At
                // most one web server is started.
                foreach (var key in nginxKeysToTry)
                {
                    var package = installedPackages.FirstOrDefault(p => 
                        p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                    
                    if (package != null)
                    {
                        serviceInfo.Add((package.Name, package.MajorVersion, package.DisplayName));
                        DebugLog.Log($"Found service: {package.DisplayName}", Constant.LOG_TAG_APPINIT);
                        break; // Stop searching once Nginx is found
                    }
                }

                // Start the detected services
                if (serviceInfo.Count > 0)
                {
                    DebugLog.Log($"Starting {serviceInfo.Count} detected service(s) on first installation...", Constant.LOG_TAG_APPINIT);
                    // Services start one after another, each awaited before the next begins. With
                    // all three categories found, that means a database, then a cache, then a web
                    // server. A failure or false result for one service is logged and does not
                    // stop the others.
                    foreach (var (identifier, majorVersion, displayName) in serviceInfo)
                    {
                        try 
                        {
                            DebugLog.Log($"Starting {displayName}...", Constant.LOG_TAG_APPINIT);
                            bool result = await ServiceManager.StartService(identifier);
                            if (result)
                            {
                                DebugLog.Log($"{displayName} started successfully", Constant.LOG_TAG_APPINIT);
                            }
                            else
                            {
                                DebugLog.Log($"Cannot start {displayName}", Constant.LOG_TAG_APPINIT);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"Failed to start {displayName}: {ex.Message}", Constant.LOG_TAG_APPINIT);
                        }
                    }
                    DebugLog.Log("Essential services startup completed.", Constant.LOG_TAG_APPINIT);
                }
                else
                {
                    DebugLog.Log("No supported services were installed.", Constant.LOG_TAG_APPINIT);
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the per-service try, such as one from the package scan,
                // ends the method. It is logged together with its stack trace.
                DebugLog.Log($"Service initialization failed: {ex.Message}", Constant.LOG_TAG_APPINIT);
                DebugLog.Log($"Stack trace: {ex.StackTrace}", Constant.LOG_TAG_APPINIT);
            }
        }

        #endregion

        #region Database Initialization

        /// <summary>Initialize database schema.</summary>
        private static void InitializeDatabase()
        {
            // The failure is logged with its stack trace and then wrapped in an
            // ApplicationException. Callers therefore receive the original error as
            // InnerException.
            try
            {
                DebugLog.Log("Executing database initialization...", Constant.LOG_TAG_APPINIT);
                DatabaseHelper.InitializeDatabase();
                DebugLog.Log("Database initialization completed.", Constant.LOG_TAG_APPINIT);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Database initialization failed: {ex.Message}{Environment.NewLine}{ex.StackTrace}", Constant.LOG_TAG_APPINIT);
                throw new ApplicationException("Database initialization failed for fresh installation", ex);
            }
        }

        #endregion

        #region Default Settings

        /// <summary>Insert default settings.</summary>
        private static void InsertDefaultSettings()
        {
            // No try/catch here, so an exception from DatabaseHelper.InsertDefaultSettings
            // propagates to InitializeApplication.
            DebugLog.Log("Inserting default settings...", Constant.LOG_TAG_APPINIT);
            DatabaseHelper.InsertDefaultSettings();
            DebugLog.Log("Default settings inserted.", Constant.LOG_TAG_APPINIT);
        }

        #endregion

        #region Root Certificates

        /// <summary>Initialize root CA certificates for tool/default service certificates.</summary>
        public static bool InitializeRootCertificates()
        {
            DebugLog.Log("[初始化] 开始根证书初始化...", Constant.LOG_TAG_APPINIT);
            
            // The path is built from AppContext.BaseDirectory, not AppSettings.basePath, and
            // normalized with GetFullPath. The same base is used for the demo site's root folder.
            string ssl_path = Path.GetFullPath(
                Path.Combine(AppContext.BaseDirectory, 
                    Constant.VELRANO_OPT_PATH,
                    Constant.VELRANO_OPT_ETC_PATH,
                    Constant.CERT_PATH
                )
            );
            string ourCertPath = Path.Combine(ssl_path, Constant.VELRANO_CERT_NAME);

            Directory.CreateDirectory(ssl_path);
            // Creates the folder that will hold one subfolder per certificate name. The
            // certificate and key files below are written to a path inside it.
            Directory.CreateDirectory(ourCertPath);

            var pkiHelper = new PkiHelper(ssl_path);

            try
            {
                /* Step 1. First, install VelraNo 2023 CA Cert */
                DebugLog.Log("[初始化] 步骤1: 安装CA根证书...", Constant.LOG_TAG_APPINIT);
                // A true result means the CA root is already present and installation is skipped.
                // Otherwise a new private CA is made and installed into the Windows certificate
                // store. Any exception in this step is only logged, and the method goes on to the
                // service certificate.
                if (pkiHelper.CheckAndInstallUserCARootCertIfNeeded()) {
                    DebugLog.Log("[初始化] CA证书已存在，跳过安装", Constant.LOG_TAG_APPINIT);
                } else {
                    DebugLog.Log("[初始化] 创建私有CA证书...", Constant.LOG_TAG_APPINIT);
                    pkiHelper.MakePrivateCA();

                    if (pkiHelper.InstallCertificatesToWindowsStore()) {
                        DebugLog.Log("[初始化] CA证书安装成功", Constant.LOG_TAG_APPINIT);
                    } else {
                        DebugLog.Log("[初始化] 应该是证书已存在，无需添加", Constant.LOG_TAG_APPINIT);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[初始化] 根证书初始化失败 - {ex.Message}{Environment.NewLine}{ex.StackTrace}", Constant.LOG_TAG_APPINIT);
            }

            // ******************************************************************
            //  生成默认域名的 SSL 证书
            // ******************************************************************
            try
            {
                DebugLog.Log("[初始化] 步骤2: 生成默认服务证书...", Constant.LOG_TAG_APPINIT);

                var commonName = Constant.TLD_DOMAIN;
                // The first SAN entry doubles as the certificate's folder and file name, while the
                // top-level domain constant is the common name. The whole list is passed to the
                // signing request and stored comma-joined in the database.
                var ourCertSAN = new[] { Constant.VELRANO_WEBSITE_NAME, Constant.VELRANO_CERT_SAN, Constant.TLD_DOMAIN_WITH_LEADING_DOT };

                var certName = ourCertSAN[0];
                // The files live at cert folder / certName / certName plus suffix. A certificate
                // is only reused when both the certificate file and the key file exist there.
                string specificCertPath = Path.Combine(ourCertPath, certName, $"{certName}{Constant.CERT_FILE_SUFFIX}");
                string specificCertKeyPath = Path.Combine(ourCertPath, certName, $"{certName}{Constant.CERT_KEY_FILE_SUFFIX}");

                _sdbCertPath = specificCertPath;
                _sdbCertKeyPath = specificCertKeyPath;

                // If local cert file and key file exist and are recorded in the database, then skip cert generation.
                if (System.IO.File.Exists(specificCertPath) && System.IO.File.Exists(specificCertKeyPath))
                {
                    DebugLog.Log("[初始化] 证书文件已存在，检查数据库记录...", Constant.LOG_TAG_APPINIT);

                    try
                    {
                        // Check is cert has already in database. 
                        VelraNo.Models.SslModel? isInsertedCert = DatabaseHelper.GetCertificateByCommonName(commonName);
                        // Only a row with a positive Id counts as recorded. A missing row or a
                        // failed lookup falls through and issues a new certificate, overwriting
                        // the files and inserting a fresh row.
                        if (isInsertedCert != null && isInsertedCert.Id > 0)
                        {
                            insert_certification_id = isInsertedCert.Id.ToString();
                            DebugLog.Log($"[初始化] 证书已在数据库中，ID: {insert_certification_id}", Constant.LOG_TAG_APPINIT);

                            // 如果数据库已有记录，直接返回
                            return true;
                        }
                        else
                        {
                            DebugLog.Log("[初始化] 证书文件存在但数据库无记录，将重新插入...", Constant.LOG_TAG_APPINIT);
                            // 不返回，继续执行后面的数据库插入逻辑
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[初始化] 查询数据库时发生异常: {ex.Message}，将重新创建", Constant.LOG_TAG_APPINIT);
                        // 不返回，继续执行后面的数据库插入逻辑
                    }
                }
                
                /* Request certification and sign */
                if (!pkiHelper.RequestPrivateCert(commonName, new List<string>(ourCertSAN), CertificateAlgorithmType.ECC, CertificateKeyLength.ECC384))
                {
                    DebugLog.Log($"[初始化] 为 {commonName} 生成证书失败", Constant.LOG_TAG_APPINIT);
                    return false;
                }

                // The newly written certificate file is parsed for its serial number, validity
                // dates, algorithm, key length and status. These values fill the database row, so
                // an unreadable file aborts with false before any insert.
                var temp = pkiHelper.GetCertificateInfo(specificCertPath);
                if (temp == null)
                {
                    DebugLog.Log($"[初始化] 为{commonName}生成证书失败，无法读取证书信息: {specificCertPath}", Constant.LOG_TAG_APPINIT);
                    return false;
                }

                // HostIDs starts as the zero string and is updated later, when
                // InitializeDemoWebsite links this certificate to the website it creates. The
                // returned row id is kept as a string for that step.
                insert_certification_id = DatabaseHelper.AddCertificates(
                    new VelraNo.Models.SslModel()
                    {
                        CommonName = commonName,
                        SerialNumber = temp.SerialNumber,
                        San = string.Join(Constant.COMMON_SEPARATOR_COMMA, ourCertSAN),
                        HostIDs = Constant.STRING_ZERO,
                        Issuer = Constant.VELRANO_CA_NAME,
                        IssuedAt = temp.IssuedAt,
                        ExpiresAt = temp.ExpiresAt,
                        AlgorithmType = temp.AlgorithmType,
                        KeyLength = temp.KeyLength,
                        CertFile = specificCertPath,
                        CertKeyFile = specificCertKeyPath,
                        UsagePurpose = Constant.CERT_USAGE_PURPOSE_TOOLING,
                        RequestMethod = Constant.SERVERBAY_CA_REQUEST_METHOD_NORMAL,
                        ManagedBy = Constant.SSL_PROVIDER_VELRANO_CA,
                        CertStatus = temp.CertStatus,
                    }
                ).ToString();

                DebugLog.Log($"{commonName} {Constant.DEFAULT_CERT_GENERATION_COMPLETED}", Constant.LOG_TAG_APPINIT);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the second step, including one from the database insert, makes
                // the method return false. The path fields assigned earlier keep their values.
                DebugLog.Log($"[初始化] 默认证书生成失败 - {ex.Message}{Environment.NewLine}{ex.StackTrace}", Constant.LOG_TAG_APPINIT);
                return false;
            }
        }

        #endregion

        #region Demo Website

        /// <summary>Create demo website for the local VelraNo domain.</summary>
        /// <remarks>
        /// <para><b>IMPORTANT:</b> This method MUST be called after <see cref="InitializeRootCertificates"/>
        /// because it depends on the <c>insert_certification_id</c> field being populated with the SSL certificate ID.</para>
        /// </remarks>
        public static void InitializeDemoWebsite()
        {
            DebugLog.Log("[Init] Creating demo website...", Constant.LOG_TAG_APPINIT);
            
            // The check is on the single domain constant. A second call after a successful run
            // therefore changes nothing, not even the welcome page or the server configs.
            if(DatabaseHelper.IsWebsiteExistBySingleDomain(Constant.VELRANO_WEBSITE_NAME)) {
                DebugLog.Log("[Init] Default website already exists, skipping.", Constant.LOG_TAG_APPINIT);
                return;
            }
    
            DebugLog.Log("[Init] Creating default website...", Constant.LOG_TAG_APPINIT);

            // Points at the default root folder under the www path, which the welcome page is
            // rendered for. The path matches the www/default entries created by
            // InitializeDirectories when the base path equals the application directory.
            string publicRootPath = System.IO.Path.GetFullPath(
                Path.Combine(AppContext.BaseDirectory, Constant.VELRANO_OPT_PATH, Constant.WWW_PATH, Constant.DEFAULT_ROOT_PATH)
            );

            /* Step 1 - Create a demo website */
            var sdbSiteItem = new VelraNo.Models.WebsiteNavItemModel() {
                Name = Constant.TLD_DOMAIN,
                Domains = Constant.VELRANO_WEBSITE_NAME,
                HttpPort = Constant.DEFAULT_HTTP_PORT,
                HttpsPort = Constant.DEFAULT_HTTPS_PORT,
                IsEnabled = true,
                IsActive = true,
                IsDeletable = false,
                IsEditable = false,
                WebsiteType = VelraNo.Models.WebsiteType.Php,
                WebServerType = VelraNo.Models.WebServerType.DEFAULT,
                WebProtocol = VelraNo.Models.HostProtocolType.HttpHttps,
                SslMode = VelraNo.Models.SSLMode.VelraNo_CA,
                SslId = insert_certification_id,
                SslCertPath = _sdbCertPath,
                SslKeyPath = _sdbCertKeyPath,
                PublicRootPath = publicRootPath,
                PhpVersion = Constant.DEFAULT_PHP_VERSION,
                PhpRewriteRule = VelraNo.Models.PhpRewriteRule.PHP,
                IsCustomPort = false,
                IsFullyCustomMode = false,
                FullyCustomCode = Constant.STRING_EMPTY,
                RedirectCode = Constant.STRING_EMPTY,
                RedirectURL = Constant.STRING_EMPTY,
                ProxyHost = Constant.STRING_EMPTY,
                ProxyPort = Constant.STRING_EMPTY,
                IsCorsEnabled = false,
                Cors = Constant.STRING_EMPTY,
                WebsiteGroupId = Constant.STRING_EMPTY,
                CreatedAt = DateTime.Now,
                UpdatedAt = DateTime.Now,
            };
            // SaveWebsite returns the new row id, which is copied onto the model before the model
            // is used to link the certificate and generate server configs.
            var host_id = DatabaseHelper.SaveWebsite(sdbSiteItem);
            sdbSiteItem.Id = host_id;
            
            // Update the 2023 CA cert site ids
            if (!string.IsNullOrEmpty(sdbSiteItem.SslId)) {
                // SslId is the numeric string produced from a certificate row id, so long.Parse
                // expects digits. With no certificate recorded, SslId is empty and no link is
                // written.
                DatabaseHelper.UpdateCertificationHostId(long.Parse(sdbSiteItem.SslId), sdbSiteItem.Id);
            }

            /* Step 2 - Create a welcome html page */
            CreateWelcomePage();

            /* Step 3 - Generate services hostname virtual config */
            GeneratePackageConfiguration(sdbSiteItem);

            DebugLog.Log("[Init] Demo website created.", Constant.LOG_TAG_APPINIT);
        }

        /// <summary>Create welcome HTML page.</summary>
        private static void CreateWelcomePage()
        {
            DebugLog.Log("[Init] Creating welcome page for VelraNo local domain…", Constant.LOG_TAG_APPINIT);

            // Lists every enabled website, not only the demo one. Each contributes a name line, a
            // domain line and a blank line. Two enabled sites, for example, give six lines of
            // markup.
            var sdbSites = DatabaseHelper.GetAllWebsites();

            var sb = new System.Text.StringBuilder();
            foreach (var item in sdbSites.Where(i => i.IsEnabled))
            {
                sb.AppendLine($"<p>{Constant.VELRANO_WEBSITE_NAME} - {item.Name}");
                sb.AppendLine($"<p>{Constant.VELRANO_WEBSITE_NAME} - {item.Domains}");
                sb.AppendLine(Constant.STRING_EMPTY);
            }

            // The page is rendered only when at least one enabled website produced content.
            // Otherwise no welcome file is written.
            if (sb.Length > 0)
            {
                HtmlRenderer.GenerateWelcomePage(sb);
                DebugLog.Log("[Init] Welcome page for all local domains created.", Constant.LOG_TAG_APPINIT);
            }
        }

        /// <summary>Generate package configuration for the default website on each of the installed server packages.</summary>
        private static void GeneratePackageConfiguration(VelraNo.Models.WebsiteNavItemModel te)
        {
            DebugLog.Log("[Init] Generating package configuration files for our site...", Constant.LOG_TAG_APPINIT);

            // Each server is checked with an empty version argument. The method stops early only
            // when none of Nginx, Apache or Caddy is installed.
            bool hasNginx = DatabaseHelper.IsServiceInstalled(Constant.SERVICE_KEY_NGINX, Constant.STRING_EMPTY);
            bool hasApache = DatabaseHelper.IsServiceInstalled(Constant.SERVICE_KEY_APACHE, Constant.STRING_EMPTY);
            bool hasCaddy = DatabaseHelper.IsServiceInstalled(Constant.SERVICE_KEY_CADDY, Constant.STRING_EMPTY);

            if (!hasNginx && !hasApache && !hasCaddy)
            {
                DebugLog.Log("[Init] None supported server packages were detected. Abort.", Constant.LOG_TAG_APPINIT);
                return;
            }

            // Create Nginx config if its enabled and installed
            if (te.IsEnabled) {
                if (hasNginx)
                {
                    // Nginx has its own generator, while Apache and Caddy share VhostConfGenerate
                    // and are told apart by their service key.
                    ConfHelper.NginxVhostConfGenerate(te);
                    DebugLog.Log("[Init] Nginx config generated for our welcome site.", Constant.LOG_TAG_APPINIT);
                }
                if (hasApache)
                {
                    ConfHelper.VhostConfGenerate(te, Constant.SERVICE_KEY_APACHE);
                    DebugLog.Log("[Init] Apache config generated for our welcome site.", Constant.LOG_TAG_APPINIT);
                }
                if (hasCaddy)
                {
                    ConfHelper.VhostConfGenerate(te, Constant.SERVICE_KEY_CADDY);
                    DebugLog.Log("[Init] Caddy config generated for our welcome site.", Constant.LOG_TAG_APPINIT);
                }
            } else {
                ConfHelper.VhostConfClear(te);
            }
        }

        #endregion

        #region Migration Compatibility (legacy)

        /// <summary>Legacy migration executor. Runs once on first launch of updated binaries.</summary>
        private static void ExecuteLegacyMigration()
        {
            try
            {
                // The stored flag makes this run once per updated build. It is set only after the
                // migration method has been invoked without throwing.
                if (!DatabaseHelper.IsUpdatedDbWithUpdateApp())
                {
                    var productVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                    productVersion = productVersion.Replace(Constant.DOT_REPLACEMENT, Constant.UNDERSCORE_REPLACEMENT);

                    // Type.GetType resolves the class from its name constant at runtime. If the
                    // type cannot be found, the method returns without setting the flag, so the
                    // lookup is tried again on the next call.
                    Type? type = Type.GetType(Constant.DB_VERSION_UPGRADE_HELPER_CLASS_NAME);
                    if (type == null)
                    {
                        DebugLog.Log($"[Init] Migration type not found: {Constant.DB_VERSION_UPGRADE_HELPER_CLASS_NAME}", Constant.LOG_TAG_APPINIT);
                        return;
                    }

                    // The method name is the migration prefix followed by the current version,
                    // with its separators replaced as above. Each application version thus maps to
                    // its own static method.
                    string migrationMethodName = $"{Constant.DB_MIGRATION_METHOD_PREFIX}{productVersion}";
                    var method = type.GetMethod(
                        migrationMethodName,
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic
                    );

                    if (method == null)
                    {
                        DebugLog.Log($"[Init] Migration method not found: {migrationMethodName}", Constant.LOG_TAG_APPINIT);
                        return;
                    }

                    // Invoked as a parameterless static method. An exception thrown inside it
                    // reaches the catch below wrapped by reflection, and ex.ToString() logs the
                    // inner error and the flag stays unset.
                    method.Invoke(null, null);
                    DatabaseHelper.SetIsUpdatedDbWithUpdateApp(Constant.STATUS_TRUE);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Init] Legacy migration error: {ex.ToString()}", Constant.LOG_TAG_APPINIT);
            }
        }

        #endregion
    }
}
