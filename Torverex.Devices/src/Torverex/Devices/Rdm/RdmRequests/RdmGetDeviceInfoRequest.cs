/*
 * Builds an RDM Get for the DeviceInfo parameter, addressed to the given device and sub-device
 * with no parameter data, using the port device's transaction number, port id and packet id.
 */
#region

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    internal class RdmGetDeviceInfoRequest : RdmAbstractRequest
    {
        public RdmGetDeviceInfoRequest(RdmPortDevice portDevice) : base(portDevice)
        { }

        public override RdmRequest BuildRequest(RdmUniqueId? destinationId = null, byte[] bytes = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0)
        {
            // Only the destination is required; a null destination goes to the throw.
            if (destinationId != null)
            {
                // Timeout and GetResponse are the command classes passed with the Get.
                return new RdmRequest (1, new RdmRawUniqueId(destinationId.Value), SourceId, _portDevice.TransactionNumber, 0, subDeviceIndex, RdmCommandClass.Get, RdmParameterId.DeviceInfo, 0, new byte[0], _portDevice.PortId, _portDevice.PortId, new RdmCommandClass[] { RdmCommandClass.Timeout, RdmCommandClass.GetResponse }, _portDevice.RdmControllerDevice.PacketId);
            }
            throw new System.ArgumentNullException(nameof(destinationId), @"The parameter was null.");
        }
    }
}
