/*
 * Builds an RDM discovery unmute request addressed to the broadcast UID, with sub-device 0 and no
 * parameter data. No argument is checked, and the transaction number, port id and packet id come
 * from the port device.
 */
#region

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    internal class RdmUnmuteRequest : RdmAbstractRequest
    {
        public RdmUnmuteRequest(RdmPortDevice portDevice) : base(portDevice)
        { }

        public override RdmRequest BuildRequest(RdmUniqueId? uid = null, byte[] payload = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0)
        {
            // With every byte at 0xFF this is the RDM broadcast UID, so every device on the port
            // is addressed.
            var destinationUid = new RdmRawUniqueId { DeviceID = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, ManufacturerID = new byte[] { 0xFF, 0xFF } };

            // As in the other discovery requests, a one-element command class array holding the
            // default value is passed.
            return new RdmRequest (1, destinationUid, SourceId, _portDevice.TransactionNumber, 0, 0, RdmCommandClass.Discovery, RdmParameterId.DiscoveryUnmute, 0, new byte[0], _portDevice.PortId, _portDevice.PortId, new RdmCommandClass[1], _portDevice.RdmControllerDevice.PacketId);
        }
    }
}
