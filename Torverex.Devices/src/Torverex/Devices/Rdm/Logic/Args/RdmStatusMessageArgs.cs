/*
 * Pairs an RDM status message with the unique id of the device that sent it and a text
 * description. The constructor is internal and all three values are read-only after it runs.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic.Args
{
    public class RdmStatusMessageArgs : EventArgs
    {
        private readonly RdmUniqueId _deviceId;
        private readonly RdmStatusMessage _statusMessage;
        private readonly string _description;

        internal RdmStatusMessageArgs(RdmUniqueId deviceId, RdmStatusMessage statusMessage, string description)
        {
            _deviceId = deviceId;
            _statusMessage = statusMessage;
            _description = description;
        }

        public RdmUniqueId DeviceId
        {
            get { return _deviceId; }
        }

        public RdmStatusMessage StatusMessage
        {
            get { return _statusMessage; }
        }

        /// <summary>
        /// Returned exactly as the creator supplied it; nothing in this class builds it from
        /// StatusMessage.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }
    }
}
