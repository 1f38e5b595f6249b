namespace VelraNo.Utils
{
    /// <summary>
    /// Folder names used to build paths.
    /// </summary>
    public static class StringConst
    {
        public const string LOGS = "logs";
    }
}
