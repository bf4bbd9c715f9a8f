/*
 * Top-level RDM access that combines root device lookup and command sending and building with
 * lookups of controllers and ports. A port is addressed by its controller, given as Guid,
 * controller info, IP or display name, plus a byte port index, or listed per universe.
 */
using System;
using System.Net;
using Torverex.Contracts.Devices;

namespace Torverex.Contracts.Rdm
{
    public interface IRdm : IRdmRootDeviceProvider, IRdmCommandSender, IRdmCommandBuilder
    {
        IRdmController[] Controllers { get; }
        IRdmRootDevice[] RootDevices { get; }

        IRdmController GetControllerById(Guid controllerId);
        
        IRdmController GetControllerByDisplayName(string displayName);
        IRdmController GetControllerByIp(string ipAddress);
        IRdmController GetControllerByIp(IPAddress ipAddress);
        IRdmController GetControllerByControllerInfo(IControllerInfo controllerInfo);

        IRdmPort GetPortById(Guid controllerId, byte portIndex);
        
        IRdmPort GetPortByControllerInfo(IControllerInfo controllerInfo, byte portIndex);

        IRdmPort GetPortByIp(string ip, byte portIndex);

        IRdmPort GetPortByDisplayName(string controllerName, byte portIndex);

        IRdmPort[] GetPortsByUniverseId(Guid universeId);
        /// <summary>
        /// The universe lookup returns an array, since several ports can belong to one universe.
        /// </summary>
        IRdmPort[] GetPortsByUniverseName(string universeName);

        /// <summary>
        /// Builds a device id from the three RDM address parts: a 16-bit manufacturer, a 32-bit
        /// device and a 16-bit sub-device, matching the parameters of IRdmCommandSender.Send.
        /// </summary>
        IRdmDeviceId BuildDeviceId(ushort manufacturerId, uint deviceId, ushort subDeviceId);
    }
}
