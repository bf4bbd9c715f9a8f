/*
 * Identifies where a command comes from: the controller, plus a port whenever PortId is not null.
 */
using System;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer {
    internal class RdmSenderId : IRdmSenderId {
        public Guid ControllerId {
            get;
            set;
        }

        public byte? PortId {
            get;
            set;
        }
    }
}
