namespace VelraNo.Migration.Models
{
    /// <summary>
    /// Result of pre-migration checks.
    /// </summary>
    public class PreCheckResult
    {
        /// <summary>
        /// Whether the migration can proceed.
        /// </summary>
        public bool CanExecute { get; set; }

        /// <summary>
        /// Reason why the migration cannot proceed (if applicable).
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Creates a successful result indicating the migration can proceed.
        /// </summary>
        public static PreCheckResult Success()
        {
            // Reason stays null whenever the migration may proceed.
            return new PreCheckResult { CanExecute = true };
        }

        /// <summary>
        /// Creates a failed result indicating the migration cannot proceed.
        /// </summary>
        public static PreCheckResult Failure(string reason)
        {
            // The reason is not checked, so a null or empty reason still gives CanExecute false.
            return new PreCheckResult { CanExecute = false, Reason = reason };
        }
    }
}
