/*
 * ScriptingException subtype for a missing medium; its constructors only pass message and inner
 * exception through to the base.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class MediumNotFoundException : ScriptingException
    {
        public MediumNotFoundException()
        {
        }

        public MediumNotFoundException(string message) : base(message)
        {
        }

        public MediumNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
