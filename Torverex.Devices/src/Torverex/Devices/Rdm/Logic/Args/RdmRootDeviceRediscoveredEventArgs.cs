/*
 * Reports that a root device was found again, naming the controller by Guid, the port by a byte
 * id, and the device identifier. Unlike the other RDM event arguments, its constructor is public,
 * so code outside the assembly can create one.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic.Args
{
    public class RdmRootDeviceRediscoveredEventArgs : EventArgs
    {
        private readonly Guid _controllerGuid;
        private readonly byte _portId;
        private readonly RdmIdentifier _identifier;

        public RdmRootDeviceRediscoveredEventArgs(Guid controllerGuid, byte portId, RdmIdentifier identifier)
        {
            _controllerGuid = controllerGuid;
            _portId = portId;
            _identifier = identifier;
        }

        public Guid ControllerGuid
        {
            get { return _controllerGuid; }
        }

        public byte PortId
        {
            get { return _portId; }
        }

        public RdmIdentifier Identifier
        {
            get { return _identifier; }
        }
    }
}
