namespace VelraNo.ViewModels
{
    // Literals of the backup category page.
    public static class DataFixed
    {
        public const string Empty = "";
        // separator between the item and the ticks in a backup file name
        public const string MkStr = "_";
        public const string information_schema = "information_schema";
        public const string performance_schema = "performance_schema";
    }
}
