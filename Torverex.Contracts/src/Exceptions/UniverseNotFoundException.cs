/*
 * ScriptingException subtype for a missing DMX universe; its constructors pass everything straight
 * to the base.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class UniverseNotFoundException : ScriptingException
    {
        public UniverseNotFoundException()
        {
        }

        public UniverseNotFoundException(string message) : base(message)
        {
        }

        public UniverseNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
