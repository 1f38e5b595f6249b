/*
 * Defines an exception that carries only a message and no inner exception.
 */
using System;

namespace VelraNo.Exceptions
{
    public class ForcedTerminationException : Exception
    {
        public ForcedTerminationException(string message) : base(message) { }
    }
}
