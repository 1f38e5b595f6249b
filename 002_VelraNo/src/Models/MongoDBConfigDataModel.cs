/*
 * Holds MongoDB server settings as plain string properties, each backed by a field that starts as
 * an empty string so nothing reads as null before it is set. Setters only store the value, and no
 * property checks or converts what it receives.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    // https://www.mongodb.com/docs/manual/administration/configuration/
    public class MongoDBConfigDataModel : ObservableObject
    {
        private string _DbServerVersion = "";
        public string DbServerVersion
        {
            get => _DbServerVersion;
            set => _DbServerVersion = value;
        }

        private string _SkipNetworking = "";
        public string SkipNetworking
        {
            get => _SkipNetworking;
            set => _SkipNetworking = value;
        }

        private string _Port = "";
        public string Port
        {
            get => _Port;
            set => _Port = value;
        }

        private string _Listen = "";
        public string Listen
        {
            get => _Listen;
            set => _Listen = value;
        }

        /// <summary>
        /// Free-form text kept beside the named settings, for options that none of the other
        /// properties covers.
        /// </summary>
        private string _AdditionalParameters = "";
        public string AdditionalParameters
        {
            get => _AdditionalParameters;
            set => _AdditionalParameters = value;
        }
    }
}
