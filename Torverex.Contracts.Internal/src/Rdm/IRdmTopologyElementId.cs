/*
 * Places an id in the device topology by a controller Guid plus optional port, manufacturer,
 * device and sub-device values. The target level comes from RdmModelElementTarget.
 */
using System;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace Torverex.Contracts.Internal.Rdm
{
    public interface IRdmTopologyElementId
    {
        Guid ControllerGuid { get; set; }

        byte? PortId { get; set; }

        ushort? ManufacturerId { get; set; }

        uint? DeviceId { get; set; }

        ushort? SubDeviceIndex { get; set; }

        RdmModelElementTarget TargetModelElement { get; set; }

        string ToString();

        bool IsDescendantFrom(IRdmTopologyElementId id);

        bool Equals(object obj);
    }
}
