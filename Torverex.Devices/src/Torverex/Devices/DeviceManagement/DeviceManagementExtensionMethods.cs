/*
 * Finds a port's zero-based position among the DMX master bus interfaces of its own device,
 * counting only that type. Example: types [other, DMX, DMX], the third port yields 1.
 */
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using System;

namespace Torverex.Devices.DeviceManagement
{
    public static class DeviceManagementExtensionMethods
    {
        public static int GetDmxOutputIndex(this ILiveBusInterface port)
        {
            int p = 0;
            for (int i = 0; i < port.Device.BusInterfaces.Count; i++)
            {
                ILiveBusInterface loopPort = port.Device.BusInterfaces[i];
                if (loopPort.Type == DmxMasterBusInterface.Type)
                {
                    if (loopPort == port)
                    {
                        return p;
                    }
                    p++;
                }
            }
            // Reached when the port is not a DMX master or is not in its device's list.
            return -1;
        }
    }
}
