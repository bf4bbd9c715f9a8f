/*
 * Scripting error for a controller info lookup that finds nothing; catching ScriptingException
 * also catches it, and each constructor forwards to the base.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class ControllerInfoNotFoundException : ScriptingException
    {
        public ControllerInfoNotFoundException()
        {
        }

        public ControllerInfoNotFoundException(string message) : base(message)
        {
        }

        public ControllerInfoNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
