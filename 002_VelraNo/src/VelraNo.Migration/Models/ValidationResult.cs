using System.Collections.Generic;

namespace VelraNo.Migration.Models
{
    /// <summary>
    /// Result of validation checks.
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// Whether the validation passed.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// List of validation errors.
        /// </summary>
        public List<string> Errors { get; set; } = new List<string>();

        /// <summary>
        /// Custom validation message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Creates a successful validation result.
        /// </summary>
        public static ValidationResult Success(string message = null)
        {
            // On success, Errors is the empty list from the initializer and is never null.
            return new ValidationResult { IsValid = true, Message = message };
        }

        /// <summary>
        /// Creates a failed validation result with a single error.
        /// </summary>
        public static ValidationResult Failure(string error)
        {
            // A null error is stored as one null entry, so Errors.Count is still 1.
            return new ValidationResult
            {
                IsValid = false,
                Errors = new List<string> { error }
            };
        }

        /// <summary>
        /// Creates a failed validation result with multiple errors.
        /// </summary>
        public static ValidationResult Failure(List<string> errors)
        {
            // The list is stored as given, not copied. Null leaves Errors null, and an empty list
            // gives IsValid false with no entries.
            return new ValidationResult { IsValid = false, Errors = errors };
        }
    }
}
