using CommunityToolkit.Mvvm.ComponentModel;

using VelraNo.Enums;
using VelraNo.Utils;

namespace VelraNo.Models
{
    /// <summary>
    /// MySQL configuration model.
    /// </summary>
    public partial class MySQLConfigModel : ObservableObject
    {
        /// <summary>
        /// MySQL server drive type. It supports MariaDB and MySQL.
        /// </summary>
        [ObservableProperty]
        private string _dbMySQLServerType = MySQLTypeEnum.MySQL;

        /// <summary>
        /// MySQL server version.
        /// </summary>
        [ObservableProperty]
        private string _dbServerVersion = Constant.EMPTY;

        /// <summary>
        /// Additional command-line parameters to pass to MySQL server. Leave empty to not use additional parameters.
        /// </summary>
        [ObservableProperty]
        private string _additionalParameters = Constant.EMPTY;

        /// <summary>
        /// Bind the server to a specific IP address.
        /// </summary>
        [ObservableProperty]
        private string _bindAddress = Constant.EMPTY;

        /// <summary>
        /// Defines the bulk insert cache size. Higher values will increase MySQL's performance when importing values, but also consume more memory.
        /// </summary>
        [ObservableProperty]
        private string _bulkInsertBufferSize = Constant.EMPTY;

        /// <summary>
        /// Defines how to handle the implicit DEFAULT clauses for the TIMESTAMP columns.
        /// </summary>
        [ObservableProperty]
        private string _explicitDefaultsForTimestamp = Constant.EMPTY;

        /// <summary>
        /// The size of the buffer pool, the area where InnoDB caches the table and index data in the memory.
        /// </summary>
        [ObservableProperty]
        private string _innodbBufferPoolSize = Constant.EMPTY;

        /// <summary>
        /// With this option, you slightly relax the ACID properties of InnoDB to achieve faster performance.
        /// </summary>
        [ObservableProperty]
        private string _innodbFlushLogAtTrxCommit = Constant.EMPTY;

        /// <summary>
        /// How many seconds InnoDB waits for the lock acquisition to succeed for a SQL statement.
        /// </summary>
        [ObservableProperty]
        private string _innodbLockWaitTimeout = Constant.EMPTY;

        /// <summary>
        /// The size of the buffer that InnoDB uses for writing the log records to the disk.
        /// </summary>
        [ObservableProperty]
        private string _innodbLogBufferSize = Constant.EMPTY;

        /// <summary>
        /// The size of each InnoDB log file.
        /// </summary>
        [ObservableProperty]
        private string _innodbLogFileSize = Constant.EMPTY;

        /// <summary>
        /// The size of the buffer used for MyISAM index blocks.
        /// </summary>
        [ObservableProperty]
        private string _keyBufferSize = Constant.EMPTY;

        /// <summary>
        /// With this option, you activate logging of queries that don't use an index, or that perform a full index scan where the index doesn't limit the number rows efficiently.
        /// </summary>
        [ObservableProperty]
        private string _logQueriesNotUsingIndexes = Constant.EMPTY;

        /// <summary>
        /// Queries that take longer than this many seconds are recorded as slow queries.
        /// </summary>
        [ObservableProperty]
        private string _longQueryTime = Constant.EMPTY;

        /// <summary>
        /// This option limits the size of the packets that the MySQL server reads and accepts.
        /// </summary>
        [ObservableProperty]
        private string _maxAllowedPacket = Constant.EMPTY;

        /// <summary>
        /// This option limits the number of connection failures allowed for a host.
        /// </summary>
        [ObservableProperty]
        private string _maxConnectErrors = Constant.EMPTY;

        /// <summary>
        /// The number indicates the maximum number of clients that can connect simultaneously.
        /// </summary>
        [ObservableProperty]
        private string _maxConnections = Constant.EMPTY;

        /// <summary>
        /// The size of the buffer MySQL uses for scanning tables when repairing MyISAM tables.
        /// </summary>
        [ObservableProperty]
        private string _myisamchkReadBuffer = Constant.EMPTY;

        /// <summary>
        /// The size of the buffer MySQL uses for writing the data back to tables during a repair.
        /// </summary>
        [ObservableProperty]
        private string _myisamchkWriteBuffer = Constant.EMPTY;

        /// <summary>
        /// The buffer MySQL allocates to store the data while sorting MyISAM tables.
        /// </summary>
        [ObservableProperty]
        private string _myisamSortBufferSize = Constant.EMPTY;

        /// <summary>
        /// The size of the buffer that stores the statement you are currently running.
        /// </summary>
        [ObservableProperty]
        private string _netBufferLength = Constant.EMPTY;

        /// <summary>
        /// The option specifies the number of files that MySQL can open at once.
        /// </summary>
        [ObservableProperty]
        private string _openFilesLimit = Constant.EMPTY;

        /// <summary>
        /// The port on which the server should listen for the TCP connections.
        /// </summary>
        [ObservableProperty]
        private string _port = Constant.EMPTY;

        /// <summary>
        /// The size of the cache MySQL uses for the query cache, if the query cache is enabled.
        /// </summary>
        [ObservableProperty]
        private string _queryCacheSize = Constant.EMPTY;

        /// <summary>
        /// The buffer MySQL allocates for reading MyISAM tables in sequential order.
        /// </summary>
        [ObservableProperty]
        private string _readBufferSize = Constant.EMPTY;

        /// <summary>
        /// The size of the buffer that MySQL uses for optimizing the sorting operations.
        /// </summary>
        [ObservableProperty]
        private string _readRndBufferSize = Constant.EMPTY;

        /// <summary>
        /// Password for the root user.
        /// </summary>
        [ObservableProperty]
        private string _rootPassword = Constant.EMPTY;

        /// <summary>
        /// New password for the root user.
        /// </summary>
        [ObservableProperty]
        private string _rootPasswordNew = Constant.EMPTY;

        /// <summary>
        /// Username for the primary database administrator (DBA).
        /// </summary>
        [ObservableProperty]
        private string _rootUser = Constant.EMPTY;

        /// <summary>
        /// The server ID of the MySQL server.
        /// </summary>
        [ObservableProperty]
        private string _serverID = Constant.EMPTY;

        /// <summary>
        /// Whether the server skips external (system) locking.
        /// </summary>
        [ObservableProperty]
        private string _skipExternalLocking = Constant.EMPTY;

        /// <summary>
        /// With this option, you activate logging of slow query analysis.
        /// </summary>
        [ObservableProperty]
        private string _slowQueryLog = Constant.EMPTY;

        /// <summary>
        /// The buffer MySQL allocates for optimization of the sorting operations.
        /// </summary>
        [ObservableProperty]
        private string _sortBufferSize = Constant.EMPTY;

        /// <summary>
        /// The number of open tables kept in the cache.
        /// </summary>
        [ObservableProperty]
        private string _tableOpenCache = Constant.EMPTY;

        /// <summary>
        /// The option specifies how many threads the server should cache for reuse.
        /// </summary>
        [ObservableProperty]
        private string _threadCacheSize = Constant.EMPTY;

        /// <summary>
        /// The maximum size of internal in-memory temporary tables MySQL creates when processing queries.
        /// </summary>
        [ObservableProperty]
        private string _tmpTableSize = Constant.EMPTY;

        /// <summary>
        /// The path and file to use for the log file.
        /// </summary>
        [ObservableProperty]
        private string _slowQueryLogFile = Constant.EMPTY;

        /// <summary>
        /// Specify which directory the MySQL server should use for storing database.
        /// </summary>
        [ObservableProperty]
        private string _dataDir = Constant.EMPTY;

        /// <summary>
        /// Specify the socket file for MySQL connections.
        /// </summary>
        [ObservableProperty]
        private string _socket = Constant.EMPTY;

        /// <summary>
        /// Leaves every setting at its field initializer: the server type at MySQLTypeEnum.MySQL
        /// and everything else at Constant.EMPTY. EnsureControlledSelectionDefaults relies on this
        /// constructor to build its template.
        /// </summary>
        public MySQLConfigModel() { }

        /// <summary>
        /// Derives the per-version paths from serviceName and majorVersion. Both are used exactly
        /// as given, with no checks, so distinct major versions end up with distinct socket, data
        /// and slow log paths.
        /// </summary>
        public MySQLConfigModel(string serviceName, string majorVersion)
        {
            // A socket path is produced only on non-Windows platforms. On Windows the setting is
            // explicitly reset to Constant.EMPTY.
            if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                // The file name joins Constant.MYSQL, majorVersion and Constant.SOCK_EXT, so two
                // different major versions never point at the same socket file.
                this.Socket = PathConvertor.CreateAndGetFullFilePathForConfig(new string[] { Constant.VELRANO_DIRECTORY_SOFTWARE, Constant.MYSQL + majorVersion + Constant.SOCK_EXT });
            }
            else
            {
                this.Socket = Constant.EMPTY;
            }

            // Each service name and major version pair gets its own data directory beneath
            // Constant.WWW_DATA_DBS_DIR.
            this.DataDir = PathConvertor.CreateAndGetFullPathForConfig(new string[] { Constant.WWW_DATA_DBS_DIR, serviceName, majorVersion });

            // The slow query log sits under the MySQL folder in the logs directory. The file is
            // named after the major version, for example majorVersion plus Constant.SLOW_LOG_EXT.
            this.SlowQueryLogFile = PathConvertor.CreateAndGetFullFilePathForConfig(new string[] { Constant.LOGS_DIR, Constant.MYSQL, majorVersion + Constant.SLOW_LOG_EXT });
            // Stores only the major version passed in, not a full server version string.
            this.DbServerVersion = majorVersion;
        }

        /// <summary>
        /// Fills only those of the eight buffer and packet settings that are null or empty, taking
        /// each value from a freshly built instance. A value already set is never overwritten, and
        /// a template value that is itself null or empty is never copied. All other settings,
        /// including the paths, are left alone. Returns true if at least one setting was filled.
        /// </summary>
        public bool EnsureControlledSelectionDefaults()
        {
            // Built with the parameterless constructor, so the template carries only the field
            // initializer values. None of the socket, data directory or slow log paths from the
            // other constructor are involved.
            MySQLConfigModel templateModel = new();
            // Stays false when every one of the eight settings already had a value, or when the
            // template had none to offer. The caller can use this to tell whether anything was
            // filled.
            bool changed = false;

            // string.IsNullOrEmpty treats null and empty alike as unset. A value made only of
            // whitespace counts as set and is kept as is.
            if (string.IsNullOrEmpty(this.KeyBufferSize) && !string.IsNullOrEmpty(templateModel.KeyBufferSize))
            {
                this.KeyBufferSize = templateModel.KeyBufferSize;
                changed = true;
            }

            if (string.IsNullOrEmpty(this.SortBufferSize) && !string.IsNullOrEmpty(templateModel.SortBufferSize))
            {
                this.SortBufferSize = templateModel.SortBufferSize;
                changed = true;
            }

            if (string.IsNullOrEmpty(this.ReadBufferSize) && !string.IsNullOrEmpty(templateModel.ReadBufferSize))
            {
                this.ReadBufferSize = templateModel.ReadBufferSize;
                changed = true;
            }

            if (string.IsNullOrEmpty(this.ReadRndBufferSize) && !string.IsNullOrEmpty(templateModel.ReadRndBufferSize))
            {
                this.ReadRndBufferSize = templateModel.ReadRndBufferSize;
                changed = true;
            }

            if (string.IsNullOrEmpty(this.MyisamSortBufferSize) && !string.IsNullOrEmpty(templateModel.MyisamSortBufferSize))
            {
                this.MyisamSortBufferSize = templateModel.MyisamSortBufferSize;
                changed = true;
            }

            if (string.IsNullOrEmpty(this.BulkInsertBufferSize) && !string.IsNullOrEmpty(templateModel.BulkInsertBufferSize))
            {
                this.BulkInsertBufferSize = templateModel.BulkInsertBufferSize;
                changed = true;
            }

            if (string.IsNullOrEmpty(this.NetBufferLength) && !string.IsNullOrEmpty(templateModel.NetBufferLength))
            {
                this.NetBufferLength = templateModel.NetBufferLength;
                changed = true;
            }

            if (string.IsNullOrEmpty(this.MaxAllowedPacket) && !string.IsNullOrEmpty(templateModel.MaxAllowedPacket))
            {
                this.MaxAllowedPacket = templateModel.MaxAllowedPacket;
                changed = true;
            }

            return changed;
        }

    }
}
