using System;
using System.ComponentModel;

namespace Torverex.Contracts.Rdm
{
    /// <summary>
    /// Hidden from designers and IntelliSense. PortId is nullable, so no byte value has to be
    /// reserved to mean no port.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IRdmSenderId
    {
        /// <summary>
        /// The id of the RDM controller by which the command is sent or received.
        /// </summary>
        Guid ControllerId { get; set; }

        /// <summary>
        /// The id of the port at which the command is sent or received. May be null if the command refers
        /// to MSTP devices.
        /// </summary>
        byte? PortId { get; set; }
    }
}
