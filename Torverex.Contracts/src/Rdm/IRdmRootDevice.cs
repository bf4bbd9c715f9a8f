using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Rdm
{
    public interface IRdmRootDevice
    {
        ushort ManufacturerId { get; }

        uint DeviceId { get; }

        ushort SubDeviceIndex { get; }

        /// <summary>
        /// ControllerId and PortIndex supply the keys that IRdmRuntimeModelAccessor.GetPortById
        /// takes.
        /// </summary>
        Guid ControllerId { get; }

        byte PortIndex { get; }

        /// <summary>
        /// Returns the indices of all discovered sub-devices
        /// </summary>
        ushort[] SubDeviceIndices { get; }

        /// <summary>
        /// Returns all currently known properties associated with this device.
        /// </summary>
        IList<IRdmProperty> Properties { get; }

        IRdmProperty GetProperty(string identifier);

        void Send(IRdmCommand command);

        /// <summary>
        /// This overload targets a sub-device, using the same ushort index as SubDeviceIndices.
        /// </summary>
        void Send(IRdmCommand command, ushort subDeviceId);
    }
}
