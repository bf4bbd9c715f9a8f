/*
 * Scripting error for a mutex group that cannot be found. Besides the usual three constructors, it
 * keeps the protected SerializationInfo constructor, which its sibling exceptions here lack, and
 * forwards that to ScriptingException as well.
 */
using System;
using System.Runtime.Serialization;

namespace Torverex.Contracts.Exceptions
{
    public class MutexGroupNotFoundException : ScriptingException
    {
        public MutexGroupNotFoundException()
        {
        }

        public MutexGroupNotFoundException(string message) : base(message)
        {
        }

        public MutexGroupNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MutexGroupNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
