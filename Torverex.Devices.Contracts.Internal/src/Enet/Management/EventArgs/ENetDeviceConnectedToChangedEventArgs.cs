/*
 * Reports a change in the IP address that an ENet device, identified by its MAC address, is
 * connected to, holding the old address, the new one and the MAC. Values are stored as given; the
 * constructor neither compares the two addresses nor checks for null.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs
{
    public class ENetDeviceConnectedToChangedEventArgs : System.EventArgs
    {
        private readonly IPAddress _oldIp;
        private readonly IPAddress _newIp;
        private readonly PhysicalAddress _mac;

        public ENetDeviceConnectedToChangedEventArgs(IPAddress oldIp, IPAddress newIp, PhysicalAddress mac)
        {
            _oldIp = oldIp;
            _newIp = newIp;
            _mac = mac;
        }

        public IPAddress OldIp
        {
            get { return _oldIp; }
        }

        public IPAddress NewIp
        {
            get { return _newIp; }
        }

        public PhysicalAddress Mac
        {
            get { return _mac; }
        }
    }
}
