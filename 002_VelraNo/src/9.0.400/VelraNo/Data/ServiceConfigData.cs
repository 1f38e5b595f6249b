/*
 * Works out where a VelraNo installation lives on disk and builds a fixed catalog describing how
 * to launch and stop the programs kept under it. The constructor takes the application's base
 * directory and uses its parent as the installation root, or the base directory itself when there
 * is no parent. It joins that root with fixed segment names to get the package, etc, log, tmp and
 * database folders. Those folders are then spliced into 56 ServiceConfig entries, each giving the
 * executable, command line, working directory, process-name matcher, optional stop command and
 * default port for one service or version. No folder is checked for existence, so the values
 * depend only on AppContext.BaseDirectory and the STR constants.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

#endregion

namespace VelraNo.Data;

/// <summary>
/// Every member is fixed once the constructor returns, because the seven path fields are readonly
/// and the catalog is built in one expression. Nothing is cached statically, so a second instance
/// recomputes the same values from scratch and holds its own separate list.
/// </summary>
public class ServiceConfigData
{
    /// <summary>
    /// Taken verbatim from AppContext.BaseDirectory, so it keeps whatever form the runtime
    /// supplies, including any trailing separator. It is the only path here not produced through
    /// Path.Combine, and it doubles as the root when the base directory has no parent.
    /// </summary>
    public readonly string VelraNoAppPath; // /current
    /// <summary>
    /// Root of the per-engine data directories. Each MySQL, MariaDB and PostgreSQL entry appends
    /// its engine folder and its version segment, so two versions of one engine get separate data
    /// directories only as long as their STR version values differ. The unversioned services and
    /// PHP never read it.
    /// </summary>
    public readonly string VelraNoDatabasePath; // /db
    /// <summary>
    /// Holds the configuration files named on command lines. NGINX gets two files under an
    /// STR._NGINX folder here, each PHP entry points at etc, STR._PHP, version, STR.PHP_FPM_CONF,
    /// and each MySQL or MariaDB entry points its STR.DEFAULTS_FILE argument at etc, engine folder,
    /// version, STR.MY_CNF. PostgreSQL entries pass only a data directory and never read this path.
    /// </summary>
    public readonly string VelraNoEtcPath; //  /etc
    /// <summary>
    /// Combined from the root like its siblings, so it moves along with the root fallback; none of
    /// the catalog entries below build on it.
    /// </summary>
    public readonly string VelraNoLogPath; // /.log
    /// <summary>
    /// Base of every start executable and working directory in the catalog. Each family nests its
    /// own folder here, such as STR._PHP plus version, or STR._MYSQL plus version plus STR.BIN. The
    /// database engines use that BIN folder as their working directory, so any relative path they
    /// resolve at start begins beside their binaries. NGINX alone uses this folder itself as both
    /// its start and stop working directory.
    /// </summary>
    public readonly string VelraNoPackagePath; //  /package
    /// <summary>
    /// Parent of the application directory, or the application directory itself when it has none.
    /// All five combined paths are built from it, and NGINX also receives it directly. Its start
    /// line is STR.C_ARGUMENT, root, STR.E_ARGUMENT, main config, STR.G_ARGUMENT, extra file,
    /// STR.ARGUMENTS_END, and its stop line is STR.CONF_C, root, STR.ARGUMENTS_END. The
    /// one-argument Path.Combine there returns the root unchanged, and any quoting comes only from
    /// the STR pieces around it.
    /// </summary>
    public readonly string VelraNoRootPath; // /
    /// <summary>
    /// Derived from the root alongside the others; the catalog entries below do not build on it.
    /// </summary>
    public readonly string VelraNoTmpPath; // /tmp

    /// <summary>
    /// Readonly pins only the reference, not the contents. The List stays mutable and
    /// ServiceConfigs hands out this same object, so an entry added, removed or edited by any
    /// caller changes the catalog for every other holder of this instance. The order is exactly
    /// that of the collection expression in the constructor, so index-based access depends on it,
    /// and an entry inserted mid-list shifts every later index.
    /// </summary>
    private readonly List<ServiceConfig> serviceConfigs;

    /// <summary>
    /// There is no index, so finding an entry means scanning this list. DefaultPort values repeat:
    /// MailPit and the REDIS entry both declare 8025 and pass the same STR.HTTP_8025 arguments,
    /// every MySQL and MariaDB entry declares 3306, and every PostgreSQL entry declares 5432. PHP
    /// ports are distinct, and their last two digits follow the version segment, for example
    /// STR._5_6 with 9056 and STR._8_4 with 9084. Matching on ServiceType or ProcessNameMatcher can
    /// return many entries, and Version is null for the six unversioned ones.
    /// </summary>
    public List<ServiceConfig> ServiceConfigs => this.serviceConfigs;

    /// <summary>
    /// Order matters here. The root, fallback included, must be settled before the five derived
    /// paths are built from it. Those fields must also be assigned before the collection
    /// expression, because its initializers read them through this. With the list moved above them,
    /// the first Path.Combine would receive a null field and throw. Path.Combine throws
    /// ArgumentNullException for a null part, so a null STR constant aborts construction rather
    /// than leaving a partial catalog.
    /// </summary>
    public ServiceConfigData()
    {
        // AppContext.BaseDirectory is the folder the running app was loaded from, not the
        // process's current working directory. Launching the program from another directory
        // therefore does not move the computed layout.
        this.VelraNoAppPath = AppContext.BaseDirectory;
        // DirectoryInfo is used only for path arithmetic here: constructing it and reading Parent
        // do not touch the disk, so a missing directory goes unnoticed at this point. An empty
        // base directory would make this constructor throw ArgumentException.
        var serverBayAppPath = new DirectoryInfo(this.VelraNoAppPath);
        // Parent ignores a trailing separator, so a base directory of /a/b/current/ gives a root
        // of /a/b and a package path of /a/b joined with STR.PACKAGE. When the app directory is
        // itself a file-system root, Parent is null and the null-conditional leaves the root null
        // instead of throwing.
        this.VelraNoRootPath = serverBayAppPath.Parent?.FullName;

        // The null case is the one produced just above, when the application directory has no
        // parent.
        if (string.IsNullOrEmpty(this.VelraNoRootPath))
        {
            // Falling back to the application directory puts the package, etc, log, tmp and
            // database folders inside it instead of beside it. Every path below follows this
            // choice, so the layout stays consistent within itself either way.
            this.VelraNoRootPath = this.VelraNoAppPath;
            // Records the fallback through DebugLog before any derived path exists. Construction
            // then carries on normally, so this call is the only trace of the changed layout.
            DebugLog.Log(STR.__INTERNAL__, STR.__PID__, STR.ROOT_PATH_FALLBACK);
        }

        // Each derived path is a single Path.Combine of the root and one STR segment. A segment
        // that was itself rooted would make Path.Combine drop the root entirely. The five lines do
        // not depend on one another, so their order among themselves does not matter.
        this.VelraNoPackagePath = System.IO.Path.Combine(this.VelraNoRootPath, STR.PACKAGE);
        // Read by the NGINX arguments and by every PHP, MySQL and MariaDB configuration path
        // below. Any change to this segment moves all of those configuration files at once.
        this.VelraNoEtcPath = System.IO.Path.Combine(this.VelraNoRootPath, STR.ETC);
        // Uses STR._LOG as its segment, unlike the other four, which use STR.PACKAGE, STR.ETC,
        // STR.TMP and STR.DB.
        this.VelraNoLogPath = System.IO.Path.Combine(this.VelraNoRootPath, STR._LOG);
        // Built the same way as the log path, as one Path.Combine of the settled root and its
        // segment.
        this.VelraNoTmpPath = System.IO.Path.Combine(this.VelraNoRootPath, STR.TMP);
        // Each database entry joins this path with its engine folder and version to get its data
        // directory. PostgreSQL entries build that same path after STR.D_ARGUMENT in both
        // Arguments and StopArguments, so start and stop always name one data directory. MySQL and
        // MariaDB entries put it after STR.DATADIR in their start line only.
        this.VelraNoDatabasePath = System.IO.Path.Combine(this.VelraNoRootPath, STR.DB);

        // Collection expression producing a List of 56 entries in this order: 6 unversioned
        // services, 11 PHP, 13 MySQL, 18 MariaDB and 8 PostgreSQL. Within a family only the
        // version segment changes, and it must change in Name, Version, the executable, the
        // working directory and, for databases, both the config and data paths. One missed spot
        // points that entry at another version's files. PHP, MySQL and MariaDB entries set no stop
        // properties, so those keep ServiceConfig's defaults. The first MariaDB entry runs
        // STR.MYSQLD and matches STR.MYSQLDS like MySQL; the other 17 use STR.MARIADBD and
        // STR.MARIADBDS.
        this.serviceConfigs =
        [
            // MailPit
            new ServiceConfig
            {
                // The six unversioned services come first and leave Version null. This one, REDIS,
                // MEMCACHED and OLLAMA stop through a path joined from STR._BIN_SH and STR.KILL,
                // which does not depend on the root, each with its own argument string. NGINX
                // stops by running its own executable again, and REDIS_SERVER stops through
                // STR.REDIS_CLI in its package folder. MailPit alone runs from a STR.LATEST
                // subfolder: its stop working directory is that subfolder, while its start working
                // directory is the parent STR._MAILPIT folder.
                Name = STR.MAILPIT,
                ServiceType = STR.MAILPIT,
                Version = null,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MAILPIT, STR.LATEST, STR.MAILPIT_),
                Arguments = STR.HTTP_8025,
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MAILPIT),
                ProcessNameMatcher = STR._MAILPIT,
                StopExecutablePath = System.IO.Path.Combine(STR._BIN_SH, STR.KILL),
                StopArguments = STR.MAILPIT_STOP_ARGUMENTS,
                StopWorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MAILPIT, STR.LATEST),
                DefaultPort = 8025
            },
            // RedisInsight
            new ServiceConfig
            {
                Name = STR.REDIS,
                ServiceType = STR.REDIS,
                Version = null,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._REDIS, STR.WRAPPER),
                Arguments = STR.HTTP_8025,
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._REDIS),
                ProcessNameMatcher = STR._REDIS,
                StopExecutablePath = System.IO.Path.Combine(STR._BIN_SH, STR.KILL),
                StopArguments = STR.INSIGHT,
                StopWorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._REDIS),
                DefaultPort = 8025
            },
            // MemCached
            new ServiceConfig
            {
                Name = STR.MEMCACHED,
                ServiceType = STR.MEMCACHED,
                Version = null,
                ExecutablePath =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MEMCACHED, STR.BIN,
                        STR.MEMCACHED_),
                Arguments = STR.MEMCACHED_ARGUMENTS,
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MEMCACHED),
                ProcessNameMatcher = STR._MEMCACHED,
                StopExecutablePath = System.IO.Path.Combine(STR._BIN_SH, STR.KILL),
                StopArguments = STR.MEMCACHED_STOP_ARGUMENTS,
                StopWorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MEMCACHED),
                DefaultPort = 11211
            },
            // Ollama
            new ServiceConfig
            {
                Name = STR.OLLAMA,
                ServiceType = STR.OLLAMA,
                Version = null,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._OLLAMA, STR.OLLAMA_),
                Arguments = STR.SERVE_ARGUMENTS,
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._OLLAMA),
                ProcessNameMatcher = STR._OLLAMA,
                StopExecutablePath = System.IO.Path.Combine(STR._BIN_SH, STR.KILL),
                StopArguments = STR.OLLAMA_STOP_ARGUMENTS,
                StopWorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._OLLAMA),
                DefaultPort = 11434
            },
            // NGINX
            new ServiceConfig
            {
                Name = STR.NGINX,
                ServiceType = STR.NGINX,
                Version = null,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._NGINX, STR.NGINX_),
                Arguments = $"{STR.C_ARGUMENT}{System.IO.Path.Combine(this.VelraNoRootPath)}{STR.E_ARGUMENT}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._NGINX, STR.CONF_NGINX_CONF)}{STR.G_ARGUMENT}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._NGINX, STR.NGINX_EXTRA_FILE)}{STR.ARGUMENTS_END}",
                WorkingDirectory = this.VelraNoPackagePath,
                ProcessNameMatcher = STR._NGINX,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._NGINX, STR.NGINX_),
                StopArguments = $"{STR.CONF_C}{System.IO.Path.Combine(this.VelraNoRootPath)}{STR.ARGUMENTS_END}",
                StopWorkingDirectory = this.VelraNoPackagePath,
                DefaultPort = 80
            },

            new ServiceConfig
            {
                Name = STR.REDIS_SERVER,
                ServiceType = STR.REDIS_SERVER_TYPE,
                Version = null,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._REDIS_SERVER, STR.REDIS_SERVER_),
                Arguments = STR.REDIS_SERVER_ARGUMENTS,
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._REDIS_SERVER),
                ProcessNameMatcher = STR.REDIS_SERVER_PROCESS,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._REDIS_SERVER, STR.REDIS_CLI),
                StopArguments = STR.REDIS_SHUTDOWN_ARGUMENTS,
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._REDIS_SERVER),
                DefaultPort = 6379
            },

            new ServiceConfig
            {
                Name = STR.PHP_5_6,
                ServiceType = STR.PHP,
                Version = STR._5_6,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._5_6, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_5_6_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._5_6, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._5_6),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9056
            },

            new ServiceConfig
            {
                Name = STR.PHP_7_0,
                ServiceType = STR.PHP,
                Version = STR._7_0,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_0, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_7_0_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._7_0, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_0),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9070
            },

            new ServiceConfig
            {
                Name = STR.PHP_7_1,
                ServiceType = STR.PHP,
                Version = STR._7_1,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_1, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_7_1_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._7_1, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_1),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9071
            },

            new ServiceConfig
            {
                Name = STR.PHP_7_2,
                ServiceType = STR.PHP,
                Version = STR._7_2,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_2, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_7_2_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._7_2, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_2),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9072
            },

            new ServiceConfig
            {
                Name = STR.PHP_7_3,
                ServiceType = STR.PHP,
                Version = STR._7_3,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_3, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_7_3_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._7_3, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_3),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9073
            },

            new ServiceConfig
            {
                Name = STR.PHP_7_4,
                ServiceType = STR.PHP,
                Version = STR._7_4,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_4, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_7_4_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._7_4, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._7_4),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9074
            },

            new ServiceConfig
            {
                Name = STR.PHP_8_0,
                ServiceType = STR.PHP,
                Version = STR._8_0,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_0, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_8_0_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._8_0, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_0),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9080
            },

            new ServiceConfig
            {
                Name = STR.PHP_8_1,
                ServiceType = STR.PHP,
                Version = STR._8_1,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_1, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_8_1_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._8_1, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_1),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9081
            },

            new ServiceConfig
            {
                Name = STR.PHP_8_2,
                ServiceType = STR.PHP,
                Version = STR._8_2,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_2, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_8_2_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._8_2, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_2),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9082
            },

            new ServiceConfig
            {
                Name = STR.PHP_8_3,
                ServiceType = STR.PHP,
                Version = STR._8_3,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_3, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_8_3_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._8_3, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_3),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9083
            },

            new ServiceConfig
            {
                Name = STR.PHP_8_4,
                ServiceType = STR.PHP,
                Version = STR._8_4,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_4, STR.PHP_FPM),
                Arguments =
                    $"{STR.PHP_8_4_ARGUMENTS}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._PHP, STR._8_4, STR.PHP_FPM_CONF)}{STR.ARGUMENTS_END}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath, STR._PHP, STR._8_4),
                ProcessNameMatcher = STR.PHP_FPM_PROCESS,
                DefaultPort = 9084
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_5_1,
                ServiceType = STR.MYSQL,
                Version = STR._5_1,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_1,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._5_1, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._5_1)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_1,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_5_5,
                ServiceType = STR.MYSQL,
                Version = STR._5_5,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_5,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._5_5, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._5_5)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_5,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_5_6,
                ServiceType = STR.MYSQL,
                Version = STR._5_6,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_6,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._5_6, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._5_6)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_6,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_5_7,
                ServiceType = STR.MYSQL,
                Version = STR._5_7,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_7,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._5_7, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._5_7)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._5_7,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_8_0,
                ServiceType = STR.MYSQL,
                Version = STR._8_0,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_0,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._8_0, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._8_0)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_0,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_8_1,
                ServiceType = STR.MYSQL,
                Version = STR._8_1,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_1,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._8_1, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._8_1)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_1,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_8_2,
                ServiceType = STR.MYSQL,
                Version = STR._8_2,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_2,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._8_2, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._8_2)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_2,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_8_3,
                ServiceType = STR.MYSQL,
                Version = STR._8_3,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_3,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._8_3, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._8_3)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_3,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_8_4,
                ServiceType = STR.MYSQL,
                Version = STR._8_4,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_4,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR._8_4, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR._8_4)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR._8_4,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_SERVICE_10,
                ServiceType = STR.MYSQL,
                Version = STR.MYSQL_VERSION_10,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_10,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR.MYSQL_VERSION_10, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR.MYSQL_VERSION_10)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_10,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_SERVICE_11,
                ServiceType = STR.MYSQL,
                Version = STR.MYSQL_VERSION_11,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_11,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR.MYSQL_VERSION_11, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR.MYSQL_VERSION_11)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_11,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_SERVICE_12,
                ServiceType = STR.MYSQL,
                Version = STR.MYSQL_VERSION_12,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_12,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR.MYSQL_VERSION_12, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR.MYSQL_VERSION_12)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_12,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MYSQL_SERVICE_13,
                ServiceType = STR.MYSQL,
                Version = STR.MYSQL_VERSION_13,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_13,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MYSQL, STR.MYSQL_VERSION_13, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MYSQL, STR.MYSQL_VERSION_13)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MYSQL, STR.MYSQL_VERSION_13,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_1,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_1,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_1,
                    STR.BIN, STR.MYSQLD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_1, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_1)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_1,
                        STR.BIN),
                ProcessNameMatcher = STR.MYSQLDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_2,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_2,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_2,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_2, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_2)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_2,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_3,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_3,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_3,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_3, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_3)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_3,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_4,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_4,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_4,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_4, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_4)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_4,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_5,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_5,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_5,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_5, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_5)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_5,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_6,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_6,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_6,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_6, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_6)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_6,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_7,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_7,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_7,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_7, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_7)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_7,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_8,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_8,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_8,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_8, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_8)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_8,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_9,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_9,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_9,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_9, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_9)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_9,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_10,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_10,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_10,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_10, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_10)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_10,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_11,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_11,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_11,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_11, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_11)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_11,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_12,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_12,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_12,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_12, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_12)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_12,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_13,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_13,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_13,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_13, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_13)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_13,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_14,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_14,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_14,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_14, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_14)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_14,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_15,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_15,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_15,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_15, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_15)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_15,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_16,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_16,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_16,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_16, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_16)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_16,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_17,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_17,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_17,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_17, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_17)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_17,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.MARIADB_SERVICE_18,
                ServiceType = STR.MARIADB,
                Version = STR.MARIADB_VERSION_18,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_18,
                    STR.BIN, STR.MARIADBD),
                Arguments =
                    $"{STR.DEFAULTS_FILE}{System.IO.Path.Combine(this.VelraNoEtcPath, STR._MARIADB, STR.MARIADB_VERSION_18, STR.MY_CNF)}{STR.DATADIR}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._MARIADB, STR.MARIADB_VERSION_18)}{STR.MYSQLD_ARGUMENTS}",
                WorkingDirectory =
                    System.IO.Path.Combine(this.VelraNoPackagePath, STR._MARIADB, STR.MARIADB_VERSION_18,
                        STR.BIN),
                ProcessNameMatcher = STR.MARIADBDS,
                DefaultPort = 3306
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_1,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_1,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_1, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_1)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_1, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_1, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_1)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_1, STR.BIN),
                DefaultPort = 5432
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_2,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_2,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_2, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_2)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_2, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_2, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_2)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_2, STR.BIN),
                DefaultPort = 5432
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_3,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_3,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_3, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_3)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_3, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_3, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_3)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_3, STR.BIN),
                DefaultPort = 5432
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_4,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_4,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_4, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_4)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_4, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_4, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_4)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_4, STR.BIN),
                DefaultPort = 5432
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_5,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_5,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_5, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_5)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_5, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_5, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_5)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_5, STR.BIN),
                DefaultPort = 5432
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_6,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_6,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_6, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_6)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_6, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_6, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_6)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_6, STR.BIN),
                DefaultPort = 5432
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_7,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_7,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_7, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_7)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_7, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_7, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_7)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_7, STR.BIN),
                DefaultPort = 5432
            },

            new ServiceConfig
            {
                Name = STR.POSTGRESQL_SERVICE_8,
                ServiceType = STR.POSTGRESQL,
                Version = STR.POSTGRESQL_VERSION_8,
                ExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath, STR._POSTGRESQL,
                    STR.POSTGRESQL_VERSION_8, STR.BIN, STR.PG_CTL),
                Arguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_8)}{STR.PG_START_ARGUMENTS}",
                WorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_8, STR.BIN),
                ProcessNameMatcher = STR.POSTGRES,
                StopExecutablePath = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_8, STR.BIN,
                    STR.PG_CTL),
                StopArguments =
                    $"{STR.D_ARGUMENT}{System.IO.Path.Combine(this.VelraNoDatabasePath, STR._POSTGRESQL, STR.POSTGRESQL_VERSION_8)}{STR.PG_STOP_ARGUMENTS}",
                StopWorkingDirectory = System.IO.Path.Combine(this.VelraNoPackagePath,
                    STR._POSTGRESQL, STR.POSTGRESQL_VERSION_8, STR.BIN),
                DefaultPort = 5432
            }
        ];
    }
}
