namespace VelraNo.Helpers
{
    // Names that the legacy data migration (LegacyMigrationSystem) reads and writes.
    public partial class DatabaseHelper
    {
        // app_metadata key of the database pack version (GetDatabasePackVersion reads it)
        public const string PackVersionKey = "VelraNoDatabasePackVersion";

        // The Ollama row of the service list
        public const string OllamaPackKey = "ollama";
        public const string OllamaService_Default_Version = "latest";
        public const string OllamaDefaultPortNumber = "11434";
    }
}
