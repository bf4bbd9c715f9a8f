/*
 * Names a port and an RDM identifier for a change in the RDM devices connected to it; both are
 * public, writable fields.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dmx
{
    public class ConnectedRdmDevicesChangedEventArgs : EventArgs
    {
        public int PortId;
        public RdmIdentifier RdmIdentifier;

        public ConnectedRdmDevicesChangedEventArgs(int portId, RdmIdentifier rdmIdentifier)
        {
            PortId = portId;
            RdmIdentifier = rdmIdentifier;
        }
    }
}
