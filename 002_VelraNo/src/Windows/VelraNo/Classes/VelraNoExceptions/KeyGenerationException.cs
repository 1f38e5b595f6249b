/*
 * Defines an exception that wraps an underlying cause, passing the message and inner exception to
 * the base.
 */
using System;

namespace VelraNo.Exceptions
{
    public class KeyGenerationException : Exception
    {
        public KeyGenerationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
