using System.Net.NetworkInformation;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// INetworkSettings interface describes methods, properties and events that are
    /// able to get and set network information.
    /// </summary>
    public interface INetworkPortSettings
    {
        /// <summary>
        /// Configuration type.
        /// </summary>
        NetworkPortConfiguration Configuration { get; }

        /// <summary>
        /// IP address that is currenty configured.
        /// </summary>
        IIpAddress IpAddress { get; }

        /// <summary>
        /// Subnet mask that is currently configured.
        /// </summary>
        IIpAddress SubnetMask { get; }

        /// <summary>
        /// Gateway that is currently configured.
        /// </summary>
        IIpAddress Gateway { get; }
    }
}
