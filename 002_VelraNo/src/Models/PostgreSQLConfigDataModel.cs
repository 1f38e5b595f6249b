/*
 * Holds PostgreSQL server settings for editing as string properties, each backed by a field that
 * starts empty so unset values read as "" rather than null. Numeric and size settings are strings
 * too, so the model keeps whatever text it is given without parsing or range checks. Setters only
 * assign the backing field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    // https://www.postgresql.org/docs/17/runtime-config.html
    public partial class PostgreSQLConfigModel: ObservableObject
    {
        private string _DbServerVersion = "";
        public string DbServerVersion
        {
            get => _DbServerVersion;
            set => _DbServerVersion = value;
        }

        private string _RootUser = "";
        public string RootUser
        {
            get => _RootUser;
            set => _RootUser = value;
        }

        /// <summary>
        /// Kept as an ordinary string like every other property, with no handling that sets it
        /// apart.
        /// </summary>
        private string _RootPassword = "";
        public string RootPassword
        {
            get => _RootPassword;
            set => _RootPassword = value;
        }

        private string _DataDir = "";
        public string DataDir
        {
            get => _DataDir;
            set => _DataDir = value;
        }

        /// <summary>
        /// A string rather than a bool, so any text, including an empty one for "not set", can be
        /// stored.
        /// </summary>
        private string _SkipNetworking = "";
        public string SkipNetworking
        {
            get => _SkipNetworking;
            set => _SkipNetworking = value;
        }

        private string _ListenAddresses = "";
        public string ListenAddresses
        {
            get => _ListenAddresses;
            set => _ListenAddresses = value;
        }

        /// <summary>
        /// Kept as text, so "5432" and a value that is not a number are both accepted.
        /// </summary>
        private string _Port = "";
        public string Port
        {
            get => _Port;
            set => _Port = value;
        }

        private string _UnixSocketDirectories = "";
        public string UnixSocketDirectories
        {
            get => _UnixSocketDirectories;
            set => _UnixSocketDirectories = value;
        }

        private string _MaxConnections = "";
        public string MaxConnections
        {
            get => _MaxConnections;
            set => _MaxConnections = value;
        }

        /// <summary>
        /// Memory sizes in PostgreSQL accept unit suffixes, so a string can carry a value such as
        /// "128MB" as written; the same holds for WorkMem, WalBuffers, MaxWalSize and MinWalSize.
        /// </summary>
        private string _SharedBuffers = "";
        public string SharedBuffers
        {
            get => _SharedBuffers;
            set => _SharedBuffers = value;
        }

        private string _WorkMem = "";
        public string WorkMem
        {
            get => _WorkMem;
            set => _WorkMem = value;
        }

        private string _WalBuffers = "";
        public string WalBuffers
        {
            get => _WalBuffers;
            set => _WalBuffers = value;
        }

        private string _MaxWalSize = "";
        public string MaxWalSize
        {
            get => _MaxWalSize;
            set => _MaxWalSize = value;
        }

        private string _MinWalSize = "";
        public string MinWalSize
        {
            get => _MinWalSize;
            set => _MinWalSize = value;
        }

        /// <summary>
        /// Catch-all text for settings that none of the named properties covers.
        /// </summary>
        private string _AdditionalParameters = "";
        public string AdditionalParameters
        {
            get => _AdditionalParameters;
            set => _AdditionalParameters = value;
        }
    }
}
