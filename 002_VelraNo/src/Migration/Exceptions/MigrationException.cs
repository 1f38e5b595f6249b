using System;

namespace VelraNo.Migration.Exceptions
{
    /// <summary>
    /// Migration execution exception
    /// </summary>
    public class MigrationException : Exception
    {
        /// <summary>
        /// Migration ID associated with the exception
        /// </summary>
        public string MigrationId { get; set; }
        
        /// <summary>
        /// Initialize a new instance of the MigrationException class
        /// </summary>
        public MigrationException() : base() { }
        
        /// <summary>
        /// Initialize a new instance of the MigrationException class
        /// </summary>
        /// <param name="message">Exception message</param>
        public MigrationException(string message) : base(message) { }
        
        /// <summary>
        /// Initialize a new instance of the MigrationException class
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner exception</param>
        public MigrationException(string message, Exception innerException) 
            : base(message, innerException) { }
        
        /// <summary>
        /// Initialize a new instance of the MigrationException class
        /// </summary>
        /// <param name="migrationId">Migration ID</param>
        /// <param name="message">Exception message</param>
        public MigrationException(string migrationId, string message) 
            : base(message)
        {
            // Only the two overloads taking a migration ID set it; the others leave it null. A
            // call with two strings binds here, so the first string is the ID, not the message.
            MigrationId = migrationId;
        }
        
        /// <summary>
        /// Initialize a new instance of the MigrationException class
        /// </summary>
        /// <param name="migrationId">Migration ID</param>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner exception</param>
        public MigrationException(string migrationId, string message, Exception innerException) 
            : base(message, innerException)
        {
            // Same rule as the two-string overload: the first argument is the ID, the second the
            // message.
            MigrationId = migrationId;
        }
    }
}
