using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Utils;

namespace VelraNo.Models
{
    // The members of PostgreSQLConfigModel (Models/PostgreSQLConfigDataModel.cs) that the settings page,
    // the config writer and the diagnostics add: the new password, the command line and the defaults of a version.
    public partial class PostgreSQLConfigModel
    {
        // Password typed on the settings page before it replaces RootPassword.
        [ObservableProperty] private string _rootPasswordNew = string.Empty;
        // Command line the server is started with (filled by the settings page on Unix).
        [ObservableProperty] private string _commandLine = string.Empty;

        public PostgreSQLConfigModel()
        {
        }

        /// <summary>The stock configuration of one PostgreSQL major version.</summary>
        public PostgreSQLConfigModel(string majorVersion)
        {
            DbServerVersion = majorVersion;
            RootUser = "postgres";
            ListenAddresses = "127.0.0.1";
            Port = "5432";
            MaxConnections = "100";
            SharedBuffers = "128MB";
            WorkMem = "4MB";
            WalBuffers = "-1";
            MaxWalSize = "1GB";
            MinWalSize = "80MB";
            DataDir = PathConvertor.CreateAndGetFullPathForConfig("data", "postgresql", majorVersion);
            if (!System.OperatingSystem.IsWindows())
            {
                UnixSocketDirectories = PathConvertor.CreateAndGetFullPathForConfig("tmp");
            }
        }
    }
}
