/*
 * Builds an RDM Set request for a parameter id chosen by the caller, addressed to one device on
 * the port device's port. The uid and the parameter id are required and the sub-device index is
 * passed through. The transaction number, port ids and packet id are read from the port device
 * when the request is built.
 */
#region

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    internal class RdmDefaultSetParameterRequest : RdmAbstractRequest
    {
        public RdmDefaultSetParameterRequest(RdmPortDevice portDevice) : base(portDevice)
        { }

        public override RdmRequest BuildRequest(RdmUniqueId? uid = null, byte[] payload = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0)
        {
            // Each check throws ArgumentNullException naming the missing argument.
            if (uid == null)
            {
                throw new System.ArgumentNullException(nameof(uid), @"The parameter was null.");
            }
            if (requestTypeEnum == null)
            {
                throw new System.ArgumentNullException(nameof(requestTypeEnum), @"The parameter was null.");
            }

            var uniqueId = new RdmRawUniqueId(uid.Value);
            // The numeric request type is cast directly to RdmParameterId, and the Set carries
            // zero-length parameter data. Timeout and SetResponse are the command classes passed
            // with it.
            return new RdmRequest (1, uniqueId, SourceId, _portDevice.TransactionNumber, 0, subDeviceIndex, RdmCommandClass.Set, (RdmParameterId)requestTypeEnum.Value, 0, new byte[0], _portDevice.PortId, _portDevice.PortId, new RdmCommandClass[] { RdmCommandClass.Timeout, RdmCommandClass.SetResponse }, _portDevice.RdmControllerDevice.PacketId);
        }
    }
}
