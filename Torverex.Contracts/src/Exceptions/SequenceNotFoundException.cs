/*
 * Raised for a sequence that cannot be found; it derives from ScriptingException and only forwards
 * message and inner exception.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class SequenceNotFoundException : ScriptingException
    {
        public SequenceNotFoundException()
        {
        }

        public SequenceNotFoundException(string message) : base(message)
        {
        }

        public SequenceNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
