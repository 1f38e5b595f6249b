/*
 * Defines an exception that wraps an underlying cause, passing the message and inner exception to
 * the base.
 */
using System;

namespace VelraNo.Exceptions
{
    public class KeyDecryptionException : Exception
    {
        public KeyDecryptionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
