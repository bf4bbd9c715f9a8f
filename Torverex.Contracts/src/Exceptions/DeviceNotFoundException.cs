/*
 * Signals a device that cannot be found; it adds no members and passes message and inner exception
 * unchanged to ScriptingException.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class DeviceNotFoundException : ScriptingException
    {
        public DeviceNotFoundException()
        {
        }

        public DeviceNotFoundException(string message) : base(message)
        {
        }

        public DeviceNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
