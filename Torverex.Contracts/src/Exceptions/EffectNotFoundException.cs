/*
 * Raised for an effect that cannot be found; it derives from ScriptingException and forwards its
 * message and inner exception to it.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class EffectNotFoundException : ScriptingException
    {
        public EffectNotFoundException()
        {
        }

        public EffectNotFoundException(string message) : base(message)
        {
        }

        public EffectNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
