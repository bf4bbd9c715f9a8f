/*
 * Carries the controller id and the optional port index that identify where an RDM command is sent
 * from.
 */
using System;

using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class RdmSenderId : IRdmSenderId
    {
        public RdmSenderId()
        {
        }

        public Guid ControllerId
        {
            get;
            set;
        }

        public byte? PortId
        {
            get;
            set;
        }
    }
}
