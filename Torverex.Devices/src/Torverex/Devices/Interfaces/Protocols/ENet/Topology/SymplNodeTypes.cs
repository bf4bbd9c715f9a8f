/*
 * Defines the device types of the Sympl node family as static read-only fields and lists them for
 * IsSupportedType. Each private factory here creates a type with the Sympl name attribute
 * descriptor and a Sympl bus interface first, then adds the interfaces for one kind of node: DMX
 * masters, analog inputs, relays, EBus or serial ports. Pro-based models come from
 * SymplProNodeTypes and the DALI model from SymplNodeDaliTypes, and all of them go into the same
 * list. That list must stay after the fields it names, because static initializers run in textual
 * order.
 */
using System.Collections.Generic;

using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Interfaces.Relay.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Topology
{
    public static class SymplNodeTypes
    {
        /// <summary>
        /// Arguments are passed by name because the factory's parameter order is hasPixelPort,
        /// supportsHighOutput, rdmSupport; with every flag on but the pixel port, each of the two
        /// masters gets 16 attributes: RDM enabled, direction, receive length, break and MAB
        /// lengths, three RDM timings and eight dump attributes.
        /// </summary>
        public static readonly ISystemDeviceType SymplDmx = CreateSymplBrisaBexlerType(Constants.SymplDmxExpanderInterfaceName, Constants.SymplDmxExpanderIdentifier, Constants.VendorUnknown, 2, hasPixelPort: false, rdmSupport: true, supportsHighOutput: true, supportsDump: true, supportsRedundancy: true);
        /// <summary>
        /// Same flags as SymplDmx plus the pixel port, which puts Epix at the front and, with
        /// redundancy on, adds the two Epix timings, for 19 attributes per master; the default
        /// suffix becomes the Epix one.
        /// </summary>
        public static readonly ISystemDeviceType SymplEpix = CreateSymplBrisaBexlerType(Constants.SymplEpixExpanderInterfaceName, Constants.SymplEpixExpanderIdentifier, Constants.VendorUnknown, 2, hasPixelPort: true, rdmSupport: true, supportsHighOutput: true, supportsDump: true, supportsRedundancy: true);
        /// <summary>
        /// The count 8 is the number of analog input interfaces, each with the same four input
        /// attributes.
        /// </summary>
        public static readonly ISystemDeviceType SymplInput = CreateSymplInputControllerType(Constants.SymplInputExpanderInterfaceName, Constants.SymplInputExpanderIdentifier, Constants.VendorUnknown, 8);
        /// <summary>
        /// Three relays on a single relay interface, so its list holds InitializeOnLoad plus relay
        /// attributes indexed 0, 1 and 2.
        /// </summary>
        public static readonly ISystemDeviceType SymplRelay = CreateSymplRelayControllerType(Constants.SymplRelayExpanderInterfaceName, Constants.SymplRelayExpanderIdentifier, Constants.VendorUnknown, 3);
        public static readonly ISystemDeviceType SymplEBus = CreateSymplEBusControllerType(Constants.SymplEbusExpanderInterfaceName, Constants.SymplEbusExpanderIdentifier, Constants.VendorUnknown);
        public static readonly ISystemDeviceType SymplSerial = CreateSerialControllerType(Constants.SymplSerialExpanderInterfaceName, Constants.SymplSerialExpanderIdentifier, Constants.VendorUnknown);
        /// <summary>
        /// Built by the DALI helper with one line; it is the only type here that carries
        /// device-level bus power attributes.
        /// </summary>
        public static readonly ISystemDeviceType SymplDali = SymplNodeDaliTypes.CreateSymplDaliControllerType(Constants.SymplDaliExpanderInterfaceName, Constants.SymplDaliExpanderIdentifier, Constants.VendorUnknown, 1);
        /// <summary>
        /// Single-master pixel models without high output or dump: DotXlq gets Epix, RDM enabled,
        /// break, MAB, three RDM timings and two Epix timings, nine attributes, and the four AlDot
        /// types below use the same flags and so the same set.
        /// </summary>
        public static readonly ISystemDeviceType DotXlq = CreateSymplBrisaBexlerType(Constants.DotXlqExpanderInterfaceName, Constants.DotXlqExpanderIdentifier, Constants.VendorUnknown, 1, hasPixelPort: true, rdmSupport: true, supportsHighOutput: false, supportsDump: false, supportsRedundancy: true);
        public static readonly ISystemDeviceType AlDot_SP = CreateSymplBrisaBexlerType(Constants.AlDot_SP_ExpanderInterfaceName, Constants.AlDot_SP_ExpanderIdentifier, Constants.VendorUnknown, 1, hasPixelPort: true, rdmSupport: true, supportsHighOutput: false, supportsDump: false, supportsRedundancy: true);
        public static readonly ISystemDeviceType AlDotXS_SP = CreateSymplBrisaBexlerType(Constants.AlDotXS_SP_ExpanderInterfaceName, Constants.AlDotXS_SP_ExpanderIdentifier, Constants.VendorUnknown, 1, hasPixelPort: true, rdmSupport: true, supportsHighOutput: false, supportsDump: false, supportsRedundancy: true);
        public static readonly ISystemDeviceType AlDot_MP = CreateSymplBrisaBexlerType(Constants.AlDot_MP_ExpanderInterfaceName, Constants.AlDot_MP_ExpanderIdentifier, Constants.VendorUnknown, 1, hasPixelPort: true, rdmSupport: true, supportsHighOutput: false, supportsDump: false, supportsRedundancy: true);
        public static readonly ISystemDeviceType AlDotXS_MP = CreateSymplBrisaBexlerType(Constants.AlDotXS_MP_ExpanderInterfaceName, Constants.AlDotXS_MP_ExpanderIdentifier, Constants.VendorUnknown, 1, hasPixelPort: true, rdmSupport: true, supportsHighOutput: false, supportsDump: false, supportsRedundancy: true);
        /// <summary>
        /// Pro-based models are built by SymplProNodeTypes with eight masters each; their arguments
        /// differ only in the Epix, RDM, custom baud rate and offline flags.
        /// </summary>
        public static readonly ISystemDeviceType SymplProDmx = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplProDmxInterfaceName, Constants.SymplProDmxIdentifier, Constants.VendorUnknown, 8, supportsEpix: false, supportsRdm: true, supportsCustomBaudrate: false, supportsOffline: true);
        public static readonly ISystemDeviceType SymplProEpix = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplProEpixInterfaceName, Constants.SymplProEpixIdentifier, Constants.VendorUnknown, 8, supportsEpix: true, supportsRdm: true, supportsCustomBaudrate: false, supportsOffline: true);
        public static readonly ISystemDeviceType SymplEssential = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplEssentialInterfaceName, Constants.SymplEssentialIdentifier, Constants.VendorUnknown, 8, supportsEpix: false, supportsRdm: false, supportsCustomBaudrate: false, supportsOffline: true);
        public static readonly ISystemDeviceType SymplEssential2 = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplEssential2InterfaceName, Constants.SymplEssential2Identifier, Constants.VendorUnknown, 8, supportsEpix: true, supportsRdm: false, supportsCustomBaudrate: false, supportsOffline: false);
        public static readonly ISystemDeviceType SymplPureSalesSample = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplPureSalesSampleInterfaceName, Constants.SymplPureSalesSampleIdentifier, Constants.VendorUnknown, 8, supportsEpix: false, supportsRdm: false, supportsCustomBaudrate: false, supportsOffline: false);
        public static readonly ISystemDeviceType SymplPure = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplPureInterfaceName, Constants.SymplPureIdentifier, Constants.VendorUnknown, 8, supportsEpix: false, supportsRdm: false, supportsCustomBaudrate: false, supportsOffline: false);
        /// <summary>
        /// The Pro factory of this version takes no mode dependency mask, so none is passed.
        /// </summary>
        public static readonly ISystemDeviceType SymplBridge = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplBridgeInterfaceName, Constants.SymplBridgeIdentifier, Constants.VendorUnknown, 8, supportsEpix: true, supportsRdm: false, supportsCustomBaudrate: false, supportsOffline: false);
        /// <summary>
        /// The only type in this class built with custom baud rate enabled.
        /// </summary>
        public static readonly ISystemDeviceType SymplFastDmx = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplFastDmxInterfaceName, Constants.SymplFastDmxIdentifier, Constants.VendorUnknown, 8, supportsEpix: true, supportsRdm: false, supportsCustomBaudrate: true, supportsOffline: true);
        /// <summary>
        /// The pixel suffix is passed here as the name suffix, the same one the pixel/plain
        /// default picks for a model with a pixel port, so its DMX master names carry it.
        /// </summary>
        public static readonly ISystemDeviceType SymplPixel = CreateSymplBrisaBexlerType(Constants.SymplPixelInterfaceName, Constants.SymplPixelIdentifier, Constants.VendorUnknown, 2, hasPixelPort: true, rdmSupport: false, supportsHighOutput: false, supportsDump: false, supportsRedundancy: false, suffix: Constants.ENetDmxMasterWithEpixBusInterfaceSuffixFormatString);
        /// <summary>
        /// The Pro factory of this version has no firmware update flags, so this model is built like
        /// the other Pro-based types.
        /// </summary>
        public static readonly ISystemDeviceType PixelDistributorPro8 = SymplProNodeTypes.CreateSymplProBrisaBexlerType(Constants.SymplPixelDistributorPro8Name, Constants.SymplPixelDistributorPro8Identifier, Constants.VendorUnknown, 8, supportsEpix: false, supportsRdm: true, supportsCustomBaudrate: false, supportsOffline: false);

        /// <summary>
        /// The order here differs from the field order, which does not matter for Contains; all 22
        /// public type fields above appear once.
        /// </summary>
        private static readonly List<ISystemDeviceType> SupportedTypes = new List<ISystemDeviceType>()
        {
            SymplDmx,
            SymplEpix,
            SymplInput,
            SymplRelay,
            SymplEBus,
            SymplSerial,
            SymplDali,
            DotXlq,
            SymplProDmx,
            SymplProEpix,
            SymplEssential,
            SymplEssential2,
            SymplPureSalesSample,
            SymplPure,
            SymplBridge,
            SymplFastDmx,
            SymplPixel,
            AlDot_MP,
            AlDot_SP,
            AlDotXS_SP,
            AlDotXS_MP,
            PixelDistributorPro8,
        };

        public static bool IsSupportedType(ISystemDeviceType type)
        {
            // Contains uses the default equality comparer, so each field above matches itself.
            return SupportedTypes.Contains(type);
        }

        /// <summary>
        /// supportsRedundancy only has an effect together with hasPixelPort, where it gates the
        /// Epix break and MAB lengths; a null suffix is replaced by a default chosen from
        /// hasPixelPort.
        /// </summary>
        private static SystemDeviceType CreateSymplBrisaBexlerType(string name, string identifier, string manufacturer, uint dmxMasterCount, bool hasPixelPort, bool supportsHighOutput, bool rdmSupport, bool supportsDump, bool supportsRedundancy = true, string suffix = null)
        {
            var bd = new SystemDeviceType(manufacturer, null, name, null, identifier, false, null, AttributedElementType.SymplNameAttributeDescriptor, 0, null);
            bd.CreateBusInterface(SymplBusInterface.Type, Constants.SymplNodeBisBusInterfaceName);

            // One list is shared by every master, filled in a fixed sequence: Epix, RDM enabled,
            // the high output pair, break and MAB, RDM timings, Epix timings, then the dump
            // attributes.
            var attrs = new List<AttributeDescriptorBase>();
            if (hasPixelPort)
            {
                attrs.Add(DmxMasterBusInterface.AttributeEpix);
            }
            if (rdmSupport)
            {
                attrs.Add(DmxMasterBusInterface.AttributeIsRdmEnabled);
            }
            if (supportsHighOutput)
            {
                attrs.Add(DmxMasterBusInterface.AttributeDirection);
                attrs.Add(DmxMasterBusInterface.AttributeReceiveLength);
            }
            // Break and MAB lengths are added for every model, so even with all flags off each
            // master has two attributes.
            attrs.Add(DmxMasterBusInterface.AttributeBreakLength);
            attrs.Add(DmxMasterBusInterface.AttributeMabLength);
            if (rdmSupport)
            {
                attrs.Add(DmxMasterBusInterface.AttributeRdmBreakLength);
                attrs.Add(DmxMasterBusInterface.AttributeRdmMabLength);
                attrs.Add(DmxMasterBusInterface.AttributeRdmSwitchDelay);
            }
            // Both flags are needed: a pixel model with redundancy off, such as SymplPixel, gets
            // no Epix timings.
            if (hasPixelPort && supportsRedundancy)
            {
                attrs.Add(DmxMasterBusInterface.AttributeEpixBreakLength);
                attrs.Add(DmxMasterBusInterface.AttributeEpixMabLength);
            }
            // The dump flag brings startup and offline behavior plus two offline image slots, each
            // with a presence flag, a hash and data.
            if (supportsDump)
            {
                attrs.Add(DmxMasterBusInterface.AttributeStartupBehavior);
                attrs.Add(DmxMasterBusInterface.AttributeOfflineBehavior);
                attrs.Add(DmxMasterBusInterface.AttributeHasOfflineImage1);
                attrs.Add(DmxMasterBusInterface.AttributeOfflineImageHash1);
                attrs.Add(DmxMasterBusInterface.AttributeOfflineImageData1);
                attrs.Add(DmxMasterBusInterface.AttributeHasOfflineImage2);
                attrs.Add(DmxMasterBusInterface.AttributeOfflineImageHash2);
                attrs.Add(DmxMasterBusInterface.AttributeOfflineImageData2);
            }

            // An explicit suffix wins; otherwise a pixel port picks the Epix suffix and any other
            // model the plain one.
            var suffixstr = suffix;
            if (suffixstr == null)
            {
                suffixstr = hasPixelPort ? Constants.ENetDmxMasterWithEpixBusInterfaceSuffixFormatString : Constants.ENetDmxMasterBusInterfaceSuffixFormatString;
            }

            for (uint i = 0; i < dmxMasterCount; ++i)
            {
                // The chosen suffix is a format argument here, placed next to the 1-based index:
                // for two masters the formats receive (suffixstr, 1) and (suffixstr, 2), for both
                // the description and the interface name.
                string suffix_i = string.Format(Constants.SymplDmxMasterBusInterfaceSuffixFormatString, suffixstr, (i + 1));
                bd.CreateBusInterface(DmxMasterBusInterface.Type, string.Format(Constants.SymplDmxMasterBusInterfaceNameFormatString, suffixstr, (i + 1)), attributes: attrs, description: suffix_i);
            }

            return bd;
        }

        /// <summary>
        /// Takes no flags, so every analog input of a type ends up with identical attributes.
        /// </summary>
        private static SystemDeviceType CreateSymplInputControllerType(string name, string identifier, string manufacturer, uint analogInputCount)
        {
            var bd = new SystemDeviceType(manufacturer, null, name, null, identifier, false, null, AttributedElementType.SymplNameAttributeDescriptor, 0, null);
            bd.CreateBusInterface(SymplBusInterface.Type, Constants.SymplNodeBisBusInterfaceName);

            // The four analog input attributes are shared by every input through this one list
            // instance.
            var attrs = new List<AttributeDescriptorBase>()
            {
                AnalogInputBusInterface.AttributeDigitalSlot,
                AnalogInputBusInterface.AttributeThresholdLow,
                AnalogInputBusInterface.AttributeThresholdHigh,
                AnalogInputBusInterface.AttributeEventDelta,
            };

            // Inputs are numbered from 1, so SymplInput's count of 8 yields inputs 1 to 8.
            for (uint i = 0; i < analogInputCount; ++i)
            {
                string suffix = string.Format(Constants.AnalogInputBusInterfaceSuffixFormatString, (i + 1));
                bd.CreateBusInterface(AnalogInputBusInterface.Type, string.Format(Constants.AnalogInputBusInterfaceNameFormatString, (i + 1)), attributes: attrs, description: suffix);
            }

            return bd;
        }

        /// <summary>
        /// Follows the same layout as the legacy AddRelays: one relay interface whose list starts
        /// with InitializeOnLoad and then holds one Boolean per relay.
        /// </summary>
        private static SystemDeviceType CreateSymplRelayControllerType(string name, string identifier, string manufacturer, uint relayCount)
        {
            var bd = new SystemDeviceType(manufacturer, null, name, null, identifier, false, null, AttributedElementType.SymplNameAttributeDescriptor, 0, null);
            bd.CreateBusInterface(SymplBusInterface.Type, Constants.SymplNodeBisBusInterfaceName);

            var attrs = new List<AttributeDescriptorBase>()
            {
                RelayBusInterface.AttributeInitializeOnLoad,
            };
            for (uint i = 0; i < relayCount; ++i)
            {
                // Names use a literal "{0}{1}" format, the prefix directly followed by the 0-based
                // index, and every relay attribute defaults to false.
                attrs.Add(new BoolAttributeDescriptor(string.Format("{0}{1}", Constants.RelayAttributeNamePrefix, i), AttributeDescriptions.Empty, false));
            }

            bd.CreateBusInterface(RelayBusInterface.Type, RelayBusInterface.Type.Name, attributes: attrs, description: Constants.RelayBusInterfaceSuffix);

            return bd;
        }

        private static SystemDeviceType CreateSymplEBusControllerType(string name, string identifier, string manufacturer)
        {
            // EBus nodes carry only the Sympl interface and one EBus master, with no attributes.
            var bd = new SystemDeviceType(manufacturer, null, name, null, identifier, false, null, AttributedElementType.SymplNameAttributeDescriptor, 0, null);
            bd.CreateBusInterface(SymplBusInterface.Type, Constants.SymplNodeBisBusInterfaceName);
            bd.CreateBusInterface(EBusMasterBusInterface.Type, EBusMasterBusInterface.Type.Name, description: Constants.EBusBusInterfaceSuffix);

            return bd;
        }

        private static SystemDeviceType CreateSerialControllerType(string name, string identifier, string manufacturer)
        {
            var bd = new SystemDeviceType(manufacturer, null, name, null, identifier, false, null, AttributedElementType.SymplNameAttributeDescriptor, 0, null);
            bd.CreateBusInterface(SymplBusInterface.Type, Constants.SymplNodeBisBusInterfaceName);

            // The same list instance is given to both serial interfaces below, so the RS-485
            // master and the RS-232 interface expose the same four settings: baud rate, data bits,
            // parity and stop bits.
            var attrs = new List<AttributeDescriptorBase>()
            {
                SerialBusInterfaceAttributes.AttributeBaudrate,
                SerialBusInterfaceAttributes.AttributeDatabits,
                SerialBusInterfaceAttributes.AttributeParity,
                SerialBusInterfaceAttributes.AttributeStopbits,
            };

            bd.CreateBusInterface(SerialRs485MasterBusInterface.Type, SerialRs485MasterBusInterface.Type.Name, attributes: attrs, description: Constants.RS485InterfaceBusSuffix);
            bd.CreateBusInterface(SerialRs232BusInterface.Type, SerialRs232BusInterface.Type.Name, attributes: attrs, description: Constants.RS232InterfaceBusSuffix);

            return bd;
        }
    }
}
