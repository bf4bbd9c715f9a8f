/*
 * Reports that an RDM device has gone missing. It pairs the device's identifier, readable by
 * anyone, with the port device, readable only inside the assembly. The constructor is internal,
 * and both values are fixed once the object is built.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic.Args
{
    public class RdmDeviceLostEventArgs : EventArgs
    {
        private readonly RdmPortDevice _port;
        private readonly RdmIdentifier _identifier;

        internal RdmDeviceLostEventArgs(RdmIdentifier identifier, RdmPortDevice port)
        {
            _identifier = identifier;
            _port = port;
        }

        internal RdmPortDevice Port
        {
            get { return _port; }
        }

        public RdmIdentifier Identifier
        {
            get { return _identifier; }
        }
    }
}
