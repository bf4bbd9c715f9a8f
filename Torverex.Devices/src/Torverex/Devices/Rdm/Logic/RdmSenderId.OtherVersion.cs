/*
 * Mutable sender address for scheduled RDM commands: a controller id and an optional port index,
 * null until set.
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

        #region IRdmSenderId Members

        public Guid ControllerId { get; set; }

        public uint? PortId { get; set; }
        #endregion
    }
}
