namespace VelraNo.Helpers
{
    public static partial class PathHelper
    {
        /// <summary>Folder of the app's per-user files under the user's application-data folder.</summary>
        public const string AppDataDirectoryName = Constants.VelraNoDir;
    }
}
