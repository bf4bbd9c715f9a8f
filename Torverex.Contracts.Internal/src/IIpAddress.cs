using System.Net;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Represents an IP address.
    /// </summary>
    public interface IIpAddress
    {
        /// <summary>
        /// Gets the address as a numeric value (network byte order).
        /// </summary>
        uint Address { get; }

        /// <summary>
        /// Gets the address as a <see cref="IPAddress"/> object.
        /// </summary>
        IPAddress ManagedAddress { get; }
    }
}
