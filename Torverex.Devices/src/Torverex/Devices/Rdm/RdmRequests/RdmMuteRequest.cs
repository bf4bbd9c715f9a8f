/*
 * Builds an RDM discovery mute request for one device, with the sub-device fixed at 0 and no
 * parameter data, using the port device's transaction number, port id and packet id.
 */
#region

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    internal class RdmMuteRequest : RdmAbstractRequest
    {
        public RdmMuteRequest(RdmPortDevice portDevice) : base(portDevice)
        { }

        public override RdmRequest BuildRequest(RdmUniqueId? destinationId = null, byte[] bytes = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0)
        {
            // A null destination throws ArgumentNullException. The request uses sub-device 0
            // whatever subDeviceIndex holds.
            if (destinationId != null)
            {
                // new RdmCommandClass[1] is a one-element array holding the enum's default value,
                // where the Get builders pass a Timeout and response pair.
                return new RdmRequest (1, new RdmRawUniqueId(destinationId.Value), SourceId, _portDevice.TransactionNumber, 0, 0, RdmCommandClass.Discovery, RdmParameterId.DiscoveryMute, 0, new byte[0], _portDevice.PortId, _portDevice.PortId, new RdmCommandClass[1], _portDevice.RdmControllerDevice.PacketId);
            }
            throw new System.ArgumentNullException(nameof(destinationId), @"The parameter was null.");
        }
    }
}
