namespace VelraNo.Migration.Core
{
    /// <summary>
    /// Event arguments for migration step progress updates
    /// </summary>
    public class MigrationProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Progress percentage (0-100)
        /// </summary>
        public double ProgressPercentage { get; set; }
        
        /// <summary>
        /// Optional status message describing the current progress
        /// </summary>
        public string Message { get; set; }
    }
}
