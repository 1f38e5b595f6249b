using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Utils;

namespace VelraNo.Models
{
    /// <summary>
    /// Configuration of one PostgreSQL major version (rendered into postgresql.conf, stored as JSON in the settings).
    /// https://www.postgresql.org/docs/17/runtime-config.html
    /// </summary>
    public partial class PostgreSQLConfigModel : ObservableObject
    {
        [ObservableProperty] private string _dbServerVersion = string.Empty;
        [ObservableProperty] private string _rootUser = "postgres";
        [ObservableProperty] private string _rootPassword = string.Empty;
        // Password typed on the settings page before it replaces RootPassword.
        [ObservableProperty] private string _rootPasswordNew = string.Empty;
        [ObservableProperty] private string _dataDir = string.Empty;
        [ObservableProperty] private string _listenAddresses = "127.0.0.1";
        [ObservableProperty] private string _port = "5432";
        [ObservableProperty] private string _unixSocketDirectories = string.Empty;
        [ObservableProperty] private string _maxConnections = "100";
        [ObservableProperty] private string _sharedBuffers = "128MB";
        [ObservableProperty] private string _workMem = "4MB";
        [ObservableProperty] private string _walBuffers = "-1";
        [ObservableProperty] private string _maxWalSize = "1GB";
        [ObservableProperty] private string _minWalSize = "80MB";
        [ObservableProperty] private string _additionalParameters = string.Empty;
        // Command line the server is started with (filled by the settings page on Unix).
        [ObservableProperty] private string _commandLine = string.Empty;

        public PostgreSQLConfigModel()
        {
        }

        public PostgreSQLConfigModel(string majorVersion)
        {
            DbServerVersion = majorVersion;
            DataDir = PathConvertor.CreateAndGetFullPathForConfig("data", "postgresql", majorVersion);
            if (!System.OperatingSystem.IsWindows())
            {
                UnixSocketDirectories = PathConvertor.CreateAndGetFullPathForConfig("tmp");
            }
        }
    }
}
