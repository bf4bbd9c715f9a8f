/*
 * Builds an RDM Get for the ParameterDescription parameter, addressed to one device and sub-device
 * on the port device's port. Its two payload bytes carry the id of the parameter being described.
 */
#region

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    internal class RdmGetParamDescRequest : RdmAbstractRequest
    {
        public RdmGetParamDescRequest(RdmPortDevice portDevice) : base(portDevice)
        { }

        public override RdmRequest BuildRequest(RdmUniqueId? destinationId = null, byte[] bytes = null, ushort? requestTypeEnum = null, ushort subDeviceIndex = 0)
        {
            // All three conditions must hold. A null destination, a null array or any other
            // length, such as 1 or 3, reaches the throw, which always names destinationId.
            if (destinationId != null && bytes != null && bytes.Length == 2)
            {

                // The data length field is taken from the array, so it is 2 here.
                return new RdmRequest (1, new RdmRawUniqueId(destinationId.Value), SourceId, _portDevice.TransactionNumber, 0, subDeviceIndex, RdmCommandClass.Get, RdmParameterId.ParameterDescription, (ushort)bytes.Length, bytes, _portDevice.PortId, _portDevice.PortId, new RdmCommandClass[] { RdmCommandClass.Timeout, RdmCommandClass.GetResponse }, _portDevice.RdmControllerDevice.PacketId);
            }
            throw new System.ArgumentNullException(nameof(destinationId), @"One of the parameters has been null or the array wasn't 2 bytes long.");
        }

    }
}
