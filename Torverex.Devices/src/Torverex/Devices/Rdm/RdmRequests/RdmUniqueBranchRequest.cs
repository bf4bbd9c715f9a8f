/*
 * Builds an RDM discovery unique-branch request sent to the broadcast UID. Its 12-byte payload
 * holds, in RDM, the lower and upper bound UIDs of the branch, six bytes each.
 */
#region

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    internal class RdmUniqueBranchRequest : RdmAbstractRequest
    {
        public RdmUniqueBranchRequest(RdmPortDevice portDevice) : base(portDevice)
        { }

        public override RdmRequest BuildRequest(RdmUniqueId? uid = null, byte[] payloadBytes = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0)
        {
            // The payload is checked first, so a null payload or one of the wrong length throws
            // ArgumentNullException even when the port device is missing.
            if (payloadBytes != null && payloadBytes.Length == 12)
            {
                // Every manufacturer and device byte is 0xFF, which is the RDM broadcast UID, so
                // all devices whose UID falls in the range can answer.
                var destinationUid = new RdmRawUniqueId{DeviceID = new byte[] {0xFF,0xFF,0xFF,0xFF}, ManufacturerID = new byte[] {0xFF,0xFF} };

                // A missing port device or controller returns null rather than throwing, so
                // callers must handle both outcomes.
                if (_portDevice?.RdmControllerDevice == null)
                    return null;

                // Sub-device is 0, and the data length comes from the payload, so it is 12 here.
                return new RdmRequest (1, destinationUid, SourceId, _portDevice.TransactionNumber, 0, 0, RdmCommandClass.Discovery, RdmParameterId.DiscoveryUniqueBranch, (ushort)payloadBytes.Length, payloadBytes, _portDevice.PortId, _portDevice.PortId, new RdmCommandClass[1], _portDevice.RdmControllerDevice.PacketId);
            }
            throw new System.ArgumentNullException(nameof(payloadBytes), @"The parameter was null or not exactly 12 elements long.");
        }
    }
}
