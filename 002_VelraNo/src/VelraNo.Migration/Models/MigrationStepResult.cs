using System;

namespace VelraNo.Migration.Models
{
    /// <summary>
    /// Result of executing a migration step.
    /// </summary>
    public class MigrationStepResult
    {
        /// <summary>
        /// Whether the step executed successfully.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message if the step failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Exception details if the step failed.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Time taken to execute the step.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Additional metadata from the step execution.
        /// </summary>
        public object Output { get; set; }

        /// <summary>
        /// Creates a successful result.
        /// </summary>
        public static MigrationStepResult Success(object output = null)
        {
            // Neither factory sets Duration, so it stays TimeSpan.Zero.
            return new MigrationStepResult { IsSuccess = true, Output = output };
        }

        /// <summary>
        /// Creates a failed result with error message.
        /// </summary>
        public static MigrationStepResult Failure(string errorMessage, Exception exception = null)
        {
            // Output stays null on failure, so ErrorMessage and Output are never both set by these
            // factories.
            return new MigrationStepResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                Exception = exception
            };
        }
    }
}
