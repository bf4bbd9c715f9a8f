/*
 * ScriptingException subtype for a missing RDM port; its three constructors only forward to the
 * base.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class RdmPortNotFoundException : ScriptingException
    {
        public RdmPortNotFoundException()
        {
        }

        public RdmPortNotFoundException(string message) : base(message)
        {
        }

        public RdmPortNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
