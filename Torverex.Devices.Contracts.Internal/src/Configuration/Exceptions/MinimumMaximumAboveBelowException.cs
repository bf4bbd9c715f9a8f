using System;

namespace Torverex.Devices.Contracts.Internal.Configuration.Exceptions
{
    /// <summary>
    /// Raised when a value set on a range attribute lies below its minimum or above its maximum;
    /// the attribute then holds the value saturated to that range.
    /// </summary>
    [Serializable]
    public class MinimumMaximumAboveBelowException : Exception
    {
        public MinimumMaximumAboveBelowException()
        {
        }

        public MinimumMaximumAboveBelowException(string message) : base(message)
        {
        }

        public MinimumMaximumAboveBelowException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
