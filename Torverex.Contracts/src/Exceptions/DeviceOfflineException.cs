/*
 * ScriptingException subtype for an offline device; its three constructors only forward to the
 * base, so the type alone carries the meaning.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class DeviceOfflineException : ScriptingException
    {
        public DeviceOfflineException()
        {
        }

        public DeviceOfflineException(string message) : base(message)
        {
        }

        public DeviceOfflineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
