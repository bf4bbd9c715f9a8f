/*
 * Common base for the scripting errors in this namespace, so a single catch of ScriptingException
 * covers each type derived from it. Its four constructors forward to Exception, including the
 * protected one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Torverex.Contracts.Exceptions
{
    public class ScriptingException : Exception
    {
        public ScriptingException()
        {
        }

        public ScriptingException(string message) : base(message)
        {
        }

        public ScriptingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ScriptingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
