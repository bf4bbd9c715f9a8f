/*
 * Scripting error for an RDM root device that cannot be found; it adds no members and forwards
 * every constructor to ScriptingException.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class RdmRootDeviceNotFoundException : ScriptingException
    {
        public RdmRootDeviceNotFoundException()
        {
        }

        public RdmRootDeviceNotFoundException(string message) : base(message)
        {
        }

        public RdmRootDeviceNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
