namespace VelraNo.Services
{
    public partial class AppSettings
    {
        // Author recorded on the migrations (MigrationHistory, checksum input)
        public const string organization = "VelraNo";
    }
}
