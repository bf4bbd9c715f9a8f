/*
 * Scripting error for an identifier that matches more than one item; it adds nothing beyond the
 * ScriptingException constructors it forwards to.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class IdentifierNotUniqueException : ScriptingException
    {
        public IdentifierNotUniqueException()
        {
        }

        public IdentifierNotUniqueException(string message) : base(message)
        {
        }

        public IdentifierNotUniqueException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
