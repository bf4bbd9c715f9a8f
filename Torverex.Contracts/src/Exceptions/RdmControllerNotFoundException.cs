/*
 * Raised when an RDM controller lookup fails; it derives from ScriptingException and its
 * constructors forward message and inner exception unchanged.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class RdmControllerNotFoundException : ScriptingException
    {
        public RdmControllerNotFoundException()
        {
        }

        public RdmControllerNotFoundException(string message) : base(message)
        {
        }

        public RdmControllerNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
