/*
 * Scripting error for an effect kind that is not supported; it adds nothing beyond the forwarded
 * ScriptingException constructors.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class UnsupportedEffectException : ScriptingException
    {
        public UnsupportedEffectException()
        {
        }

        public UnsupportedEffectException(string message) : base(message)
        {
        }

        public UnsupportedEffectException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
