/*
 * Defines the device types of a set of legacy controllers, each built once into a static read-only
 * field and then listed for lookup. CreateButlerXtControllerType builds the base type: an Ethernet
 * bus interface plus a given number of DMX master interfaces, with Epix and RDM attributes chosen
 * by two flags. The extension methods AddDigitalInputs, AddRelays and AddEBus then add more bus
 * interfaces to that same object and return it, so they chain after the factory call.
 * IsSupportedType answers whether a given type is one of the seven listed here.
 */
using System.Collections.Generic;

using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Interfaces.Relay.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Topology
{
    public static class LegacyENetControllerTypes
    {
        /// <summary>
        /// ButlerClassic passes its bus interface name as both name and identifier, and with both
        /// flags false its two DMX masters carry no attributes.
        /// </summary>
        public static readonly ISystemDeviceType ButlerClassic = CreateButlerXtControllerType(Constants.ButlerClassicBusInterfaceName, Constants.ButlerClassicBusInterfaceName, Constants.VendorUnknown, 2, false, false);
        public static readonly ISystemDeviceType ButlerXt = CreateButlerXtControllerType(Constants.ButlerXtBusInterfaceName, Constants.ButlerXtIdentifier, Constants.VendorUnknown, 2, true, false).AddDigitalInputs(8).AddEBus();
        public static readonly ISystemDeviceType ButlerXt2 = CreateButlerXtControllerType(Constants.ButlerXt2BusInterfaceName, Constants.ButlerXt2Identifier, Constants.VendorUnknown, 2, true, false).AddDigitalInputs(8).AddEBus();
        public static readonly ISystemDeviceType ButlerS2 = CreateButlerXtControllerType(Constants.ButlerS2BusInterfaceName, Constants.ButlerS2Identifier, Constants.VendorUnknown, 2, true, false);
        public static readonly ISystemDeviceType ButlerPro = CreateButlerXtControllerType(Constants.ButlerProBusInterfaceName, Constants.ButlerProIdentifier, Constants.VendorUnknown, 16, true, false);
        public static readonly ISystemDeviceType ButlerProepix = CreateButlerXtControllerType(Constants.ButlerProepixBusInterfaceName, Constants.ButlerProepixIdentifier, Constants.VendorUnknown, 16, true, true);
        public static readonly ISystemDeviceType Eth2Dali = CreateButlerXtControllerType(Constants.Eth2DaliBusInterfaceName, Constants.Eth2DaliIdentifier, Constants.VendorUnknown, 1, true, false).AddRelays(2).AddDigitalInputs(6);
        /// <summary>
        /// Static field initializers run in textual order, so this list must stay below the type
        /// fields; placed above them it would be filled with nulls.
        /// </summary>
        private static readonly List<ISystemDeviceType> SupportedTypes = new List<ISystemDeviceType>()
        {
            ButlerClassic,
            ButlerXt,
            ButlerXt2,
            ButlerS2,
            ButlerPro,
            ButlerProepix,
            Eth2Dali,
        };

        public static bool IsSupportedType(ISystemDeviceType type)
        {
            // Matching uses the default equality comparer of ISystemDeviceType, so the seven
            // instances above match themselves, and anything else depends on how the type defines
            // equality.
            return SupportedTypes.Contains(type);
        }

        private static ISystemDeviceType CreateButlerXtControllerType(string name, string identifier, string manufacturer, uint dmxMasterCount, bool rdmSupport, bool hasPixelPort = false)
        {
            // The legacy name attribute descriptor is what separates these types from the Sympl
            // ones, and null is passed where the DALI type passes its device-level attributes.
            var bd = new SystemDeviceType(manufacturer, null, name, null, identifier, false, null, AttributedElementType.LegacyNameAttributeDescriptor, 0, null);
            bd.CreateBusInterface(EthernetBusInterface.Type, Constants.EthernetBisBusInterfaceName);

            // One list is built and the same instance is handed to every DMX master below, so all
            // masters of a type get identical attributes, with Epix ahead of RDM.
            var attrs = new List<IAttributeDescriptorBase>();
            if (hasPixelPort)
            {
                attrs.Add(DmxMasterBusInterface.AttributeEpix);
            }
            if (rdmSupport)
            {
                attrs.Add(DmxMasterBusInterface.AttributeIsRdmEnabled);
            }
            // Numbering is 1-based: with dmxMasterCount 2 the name and description formats receive
            // 1 and 2, and a count of 0 adds no masters.
            for (uint i = 0; i < dmxMasterCount; ++i)
            {
                string suffix = string.Format(Constants.DmxMasterBusInterfaceSuffixFormatString, (i + 1));
                bd.CreateBusInterface(DmxMasterBusInterface.Type, string.Format(Constants.DmxMasterBusInterfaceNameFormatString, (i + 1)), attributes: attrs, description: suffix);
            }

            return bd;
        }

        private static ISystemDeviceType AddDigitalInputs(this ISystemDeviceType type, uint digitalInputsCount)
        {
            // Inputs are numbered from 1, so AddDigitalInputs(8) adds inputs 1 to 8 to the same
            // object that is then returned.
            for (uint i = 0; i < digitalInputsCount; ++i)
            {
                string suffix = string.Format(Constants.DigitalInputBusInterfaceSuffixFormatString, (i + 1));
                type.CreateBusInterface(DigitalInputBusInterface.Type, string.Format(Constants.DigitalInputBusInterfaceNameFormatString, (i + 1)), description: suffix);
            }

            return type;
        }

        private static ISystemDeviceType AddRelays(this ISystemDeviceType type, uint relayCount)
        {
            // All relays share one bus interface; its list holds InitializeOnLoad followed by one
            // Boolean attribute per relay, each defaulting to false.
            var relayAttrs = new List<AttributeDescriptorBase>()
            {
                RelayBusInterface.AttributeInitializeOnLoad,
            };

            for (uint i = 0; i < relayCount; ++i)
            {
                // Relay attributes are indexed from 0, unlike the 1-based inputs: AddRelays(2)
                // adds names formatted with 0 and 1, giving three attributes in all.
                relayAttrs.Add(new BoolAttributeDescriptor(string.Format(Constants.RelayAttributeNameFormatString, Constants.RelayAttributeNamePrefix, i), AttributeDescriptions.Empty, false));
            }

            type.CreateBusInterface(RelayBusInterface.Type, RelayBusInterface.Type.Name, attributes: relayAttrs, description: Constants.RelayBusInterfaceSuffix);

            return type;
        }

        private static ISystemDeviceType AddEBus(this ISystemDeviceType type)
        {
            // Adds a single EBus master named after its bus interface type.
            type.CreateBusInterface(EBusMasterBusInterface.Type, EBusMasterBusInterface.Type.Name, description: Constants.EBusBusInterfaceSuffix);

            return type;
        }
    }
}
