namespace VelraNo.Migration.Core
{
    /// <summary>
    /// Represents the progress of migration execution
    /// </summary>
    public class MigrationProgress
    {
        /// <summary>
        /// Total number of migrations to execute
        /// </summary>
        public int TotalMigrations { get; set; }

        /// <summary>
        /// Number of migrations completed so far
        /// </summary>
        public int CompletedMigrations { get; set; }

        /// <summary>
        /// Total number of steps across all migrations
        /// </summary>
        public int TotalSteps { get; set; }

        /// <summary>
        /// Number of steps completed so far
        /// </summary>
        public int CompletedSteps { get; set; }

        /// <summary>
        /// Current migration being executed
        /// </summary>
        public string CurrentMigration { get; set; }

        /// <summary>
        /// Current step being executed
        /// </summary>
        public string CurrentStep { get; set; }

        /// <summary>
        /// Overall percentage complete (0-100)
        /// </summary>
        public double PercentComplete { get; set; }

        /// <summary>
        /// Estimated time remaining for the entire migration process
        /// </summary>
        public TimeSpan EstimatedTimeRemaining { get; set; }
    }
}
