/*
 * Defines an exception that carries only a message and no inner exception.
 */
using System;

namespace VelraNo.Exceptions
{
    public class SettingNotFoundException : Exception
    {
        public SettingNotFoundException(string message) : base(message) { }
    }
}
