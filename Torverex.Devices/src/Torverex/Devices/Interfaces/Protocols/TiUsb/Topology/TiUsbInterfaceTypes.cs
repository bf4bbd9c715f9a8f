/*
 * Builds the two supported device types once in the static constructor. CreateDeviceType gives
 * each type a USB bus interface, a given number of DMX master ports and a relay interface. It also
 * adds six digital inputs. IsSupportedType recognizes only these two instances.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Relay.Topology;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Topology
{
    /// <summary>
    /// The device types of the supported TiUsb devices.
    /// </summary>
    public static class TiUsbInterfaceTypes
    {
        public static readonly ISystemDeviceType Lce2;
        public static readonly ISystemDeviceType Lce3;

        static TiUsbInterfaceTypes()
        {
            // LCE2 gets ports DMX 1 and DMX 2. LCE3 gets no DMX ports, only USB, relays and
            // inputs.
            Lce2 = CreateDeviceType("LCE2", "LCE2", "TiUsb", 2u, false);
            Lce3 = CreateDeviceType("LCE3", "LCE3", "TiUsb", 0u, false);
        }

        public static bool IsSupportedType(ISystemDeviceType type)
        {
            // This is a reference comparison, so only these exact instances match.
            return type == Lce2 || type == Lce3;
        }

        private static ISystemDeviceType CreateDeviceType(string name, string description, string category, uint dmxPortCount, bool withEpix = false)
        {
            ISystemDeviceType deviceType = new SystemDeviceType(category, null, name, null, description, false, null, null, 0, null);
            deviceType.CreateBusInterface(TiUsbBusInterface.Type, "USB", null, null, null);

            // DMX output ports
            List<AttributeDescriptorBase> dmxAttributes = new List<AttributeDescriptorBase>();
            if (withEpix)
            {
                dmxAttributes.Add(DmxMasterBusInterface.AttributeEpix);
            }

            dmxAttributes.Add(DmxMasterBusInterface.AttributeIsRdmEnabled);
            List<AttributeDescriptorBase> relayAttributes;
            for (uint i = 0u; i < dmxPortCount; i++)
            {
                deviceType.CreateBusInterface(DmxMasterBusInterface.Type, string.Format("DMX {0}", i + 1u), null, dmxAttributes, null);
            }

            // Relays
            relayAttributes = new List<AttributeDescriptorBase>() { RelayBusInterface.AttributeInitializeOnLoad };
            for (uint i = 0u; i < 2u; i++)
            {
                // Adds attributes InitialState0 and InitialState1, each defaulting to false, after
                // InitializeOnLoad.
                relayAttributes.Add(new BoolAttributeDescriptor(string.Format("{0}{1}", "InitialState", i), AttributeDescriptions.Empty, false));
            }

            deviceType.CreateBusInterface(RelayBusInterface.Type, RelayBusInterface.Type.Name, null, relayAttributes, "Relays");

            // Digital inputs
            for (uint i = 0u; i < 6u; i++)
            {
                string inputDescription = string.Format("Digital input {0}", i + 1u);
                // Produces Input 1 to Input 6, each described as Digital input 1 to 6.
                deviceType.CreateBusInterface(DigitalInputBusInterface.Type, string.Format("Input {0}", i + 1u), null, null, inputDescription);
            }

            return deviceType;
        }
    }
}
