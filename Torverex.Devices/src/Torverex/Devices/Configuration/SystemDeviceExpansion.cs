using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;

using Torverex.Base.Data;
using Torverex.Base;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;


namespace Torverex.Devices.Configuration
{
    public static class SystemDeviceExpansion
    {
        /// <summary>
        /// Automatically creates required Dmx and Dali busses. This should be use to create a datastore with new devices.
        /// </summary>
        /// <param name="systemDevice">The device to configure</param>
        /// <param name="busIndex">The index to start searching for busses from</param>
        /// <returns>A list of busses added</returns>
        public static List<IBus> AssignUniversesToPorts(this ISystemDevice systemDevice, ref int busIndex)
        {
            // Settings are looked up once per call through the container, not once per port.
            ISettingsContainer settings = IoC.Get<ISettingsContainer>();
            ISystemModel model = systemDevice.Model;
            List<IBus> newBusses = new List<IBus>();
            for (int i = 0; i < systemDevice.BusInterfaces.Count; i++)
            {
                bool roleFound = false;
                IBusInterface busInterface = systemDevice.BusInterfaces[i];

                //dmx
                if (busInterface.Type == DmxMasterBusInterface.Type)
                {
                    //try to find a master role dmx bus thats available
                    while (busIndex < model.Busses.Count)
                    {
                        IBusRole busRole = model.Busses[busIndex].GetRole(DmxBus.MasterRole);
                        // Only a bus whose role has no devices counts as free. A null role means
                        // the bus is of another kind, and that bus is skipped.
                        if (busRole != null && !busRole.Devices.Any())
                        {
                            // busIndex is left on the matched bus. That bus now has a device, so
                            // the next port of the same kind steps past it on the Any() check.
                            busInterface.BusConnection = busRole;
                            roleFound = true;
                            break;
                        }
                        // busIndex is shared by the DMX and DALI searches and by ref with the
                        // caller, so it only moves forward. A bus skipped here is never checked
                        // again, even for the other kind of port.
                        busIndex++;
                    }

                    if (!roleFound)
                    {
                        //didn't find one, need to create one
                        IBus newBus = model.Create(DmxBus.Type);
                        // Epix is chosen only when the port has that attribute set to Epix and its
                        // device is not SymplEssential2. Otherwise only an explicit Dmx value sets
                        // the mode and channel count.
                        DmxOutputMode mode;
                        if (busInterface.TryGetAttributeValue(DmxMasterBusInterface.AttributeEpix, out mode)
                            && busInterface.Device.Type != SymplNodeTypes.SymplEssential2 && mode.Equals(DmxOutputMode.Epix))
                        {
                            //Set to epix mode and get the expected channel count from settings if it is present.
                            newBus.SetAttributeValue(DmxBus.AttributeIsEpix, true);
                            int channelCount;
                            // The third argument looks like the default, and the else branch
                            // writes the same number. So a missing setting gives 2048 Epix
                            // channels either way.
                            if (settings.TryGetValue("EPix_channelCount", out channelCount, 2048))
                            {
                                newBus.SetAttributeValue(DmxBus.AttributeChannels, channelCount);
                            }
                            else
                            {
                                newBus.SetAttributeValue(DmxBus.AttributeChannels, 2048);
                            }
                        }
                        else if (mode.Equals(DmxOutputMode.Dmx))
                        {
                            //Set to dmx mode and get the expected channel count from settings if it is present.
                            newBus.SetAttributeValue(DmxBus.AttributeIsEpix, false);
                            int channelCount;
                            // A missing setting gives 512 channels, the same as the else branch.
                            if (settings.TryGetValue("Dmx_channelCount", out channelCount, 512))
                            {
                                newBus.SetAttributeValue(DmxBus.AttributeChannels, channelCount);
                            }
                            else
                            {
                                newBus.SetAttributeValue(DmxBus.AttributeChannels, 512);
                            }
                        }

                        // The name is made after the bus is created, so the uniqueness check may
                        // already count this bus in the model.
                        newBus.Name = model.GetUniqueBusName(DmxBus.Type, "U", -1);
                        busInterface.BusConnection = newBus.GetRole(DmxBus.MasterRole);
                        newBusses.Add(newBus);
                    }
                }

                //dali
                if (busInterface.Type == DaliLineOutputBusInterface.Type)
                {
                    //try to find a dali role bus that is available
                    while (busIndex < model.Busses.Count)
                    {
                        IBusRole busRole = model.Busses[busIndex].GetRole(DaliLineBus.MasterRole);
                        if (busRole != null && !busRole.Devices.Any())
                        {
                            busInterface.BusConnection = busRole;
                            roleFound = true;
                            break;
                        }
                        busIndex++;
                    }

                    if (!roleFound)
                    {
                        //didn't find one, need to create one
                        IBus newBus = model.Create(DaliLineBus.Type);
                        newBus.Name = model.GetUniqueBusName(DaliLineBus.Type, "DALI", -1);
                        busInterface.BusConnection = newBus.GetRole(DaliLineBus.MasterRole);
                        newBusses.Add(newBus);
                    }
                }
            }

            // Only newly created buses are returned; ports linked to existing buses add nothing.
            // An empty list means every port found a free bus.
            return newBusses;



        }
    }
}
