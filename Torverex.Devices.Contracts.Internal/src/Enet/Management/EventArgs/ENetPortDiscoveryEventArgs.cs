/*
 * Pairs a remote ENet device with the discovery event that concerns it, for port discovery
 * handlers; both values are stored as passed and exposed read-only.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs
{
    public class ENetPortDiscoveryEventArgs : System.EventArgs
    {
        private readonly IRemoteENetDevice _device;
        private readonly ENetDiscoveryEvent _event;

        public ENetPortDiscoveryEventArgs(IRemoteENetDevice device, ENetDiscoveryEvent e)
        {
            _device = device;
            _event = e;
        }

        public IRemoteENetDevice Device
        {
            get { return _device; }
        }

        public ENetDiscoveryEvent Event
        {
            get { return _event; }
        }
    }
}
