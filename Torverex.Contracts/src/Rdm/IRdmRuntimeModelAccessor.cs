/*
 * Lookups over the RDM model: controllers keyed by Guid, ports by controller Guid plus byte port
 * id, root devices by device identity, and properties by identifier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torverex.Contracts.Rdm
{
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IRdmRuntimeModelAccessor
    {
        IList<IRdmProperty> GetRdmProperties(IRdmRootDevice rootDevice);

        IRdmRootDevice GetRootDevice(IRdmDeviceId deviceId);

        IRdmController GetControllerById(Guid controllerId);

        /// <summary>
        /// These three map one device identity back to its controller, its port and its sub-device
        /// indices.
        /// </summary>
        Guid GetControllerIdByRdmDeviceId(IRdmDeviceId deviceId);

        byte GetPortIdByRdmDeviceId(IRdmDeviceId deviceId);

        ushort[] GetSubDeviceIndicesByRdmDeviceId(IRdmDeviceId deviceId);

        IRdmController[] GetControllers();

        IRdmPort GetPortById(Guid controllerId, byte portId);

        /// <summary>
        /// The overloads below narrow this list to one controller and port, or to one controller.
        /// </summary>
        IRdmRootDevice[] GetRootDevices();

        IRdmRootDevice[] GetRootDevices(Guid controllerId, byte portId);

        IRdmRootDevice GetRootDevice(Guid controllerId, byte portId, IRdmDeviceId deviceId);

        IRdmRootDevice GetRootDevice(Guid controllerId, IRdmDeviceId deviceId);

        IRdmRootDevice[] GetRootDevices(Guid controllerId);

        IRdmProperty GetRdmProperty(string identifier, IRdmRootDevice rootDevice);
    }
}
