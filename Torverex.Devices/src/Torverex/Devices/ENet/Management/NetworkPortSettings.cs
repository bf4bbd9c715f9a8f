/*
 * Holds one port's network settings: a configuration mode plus IP address, subnet mask and
 * gateway, all fixed at construction and exposed only through getters.
 */
using Torverex.Contracts.Internal;

namespace Torverex.Devices.ENet.Management
{
    public class NetworkPortSettings : INetworkPortSettings
    {
        private readonly NetworkPortConfiguration _configuration;
        private readonly IIpAddress _gateway;
        private readonly IIpAddress _ipAddress;
        private readonly IIpAddress _subnetMask;

        public NetworkPortSettings()
        {
            // The three address fields are left null here, so callers reading them must allow for
            // null.
            _configuration = NetworkPortConfiguration.AutoDhcp;
        }

        public NetworkPortSettings(NetworkPortConfiguration configuration, IIpAddress ipAddress, IIpAddress subnetMask,
                                   IIpAddress gateway)
        {
            // Values are stored as given, with no null or consistency checks between mode and
            // addresses.
            _configuration = configuration;
            _ipAddress = ipAddress;
            _subnetMask = subnetMask;
            _gateway = gateway;
        }

        /// <summary>
        /// One shared instance is enough, since no field can be reassigned after construction.
        /// </summary>
        public static readonly INetworkPortSettings Empty = new NetworkPortSettings();

        #region INetworkPortSettings Members

        public NetworkPortConfiguration Configuration
        {
            get { return _configuration; }
        }

        public IIpAddress IpAddress
        {
            get { return _ipAddress; }
        }

        public IIpAddress SubnetMask
        {
            get { return _subnetMask; }
        }

        public IIpAddress Gateway
        {
            get { return _gateway; }
        }

        #endregion
    }
}
