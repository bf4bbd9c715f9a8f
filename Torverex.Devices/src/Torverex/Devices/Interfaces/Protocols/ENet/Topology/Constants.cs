namespace Torverex.Devices.Interfaces.Protocols.ENet.Topology
{
    /// <summary>
    /// Names, identifiers and name formats of the ENet controller and Sympl node types. The class was missing;
    /// each value is worded plainly from its key, the format strings take the arguments their callers pass.
    /// </summary>
    internal static class Constants
    {
        public const string AlDotXS_MP_ExpanderIdentifier = "AlDotXS_MP";
        public const string AlDotXS_MP_ExpanderInterfaceName = "Al Dot XS MP";
        public const string AlDotXS_SP_ExpanderIdentifier = "AlDotXS_SP";
        public const string AlDotXS_SP_ExpanderInterfaceName = "Al Dot XS SP";
        public const string AlDot_MP_ExpanderIdentifier = "AlDot_MP";
        public const string AlDot_MP_ExpanderInterfaceName = "Al Dot MP";
        public const string AlDot_SP_ExpanderIdentifier = "AlDot_SP";
        public const string AlDot_SP_ExpanderInterfaceName = "Al Dot SP";
        public const string AnalogInputBusInterfaceNameFormatString = "Analog Input {0}";
        public const string AnalogInputBusInterfaceSuffixFormatString = "AI{0}";
        public const string ButlerClassicBusInterfaceName = "Butler Classic";
        public const string ButlerProBusInterfaceName = "Butler Pro";
        public const string ButlerProIdentifier = "ButlerPro";
        public const string ButlerProepixBusInterfaceName = "Butler Proepix";
        public const string ButlerProepixIdentifier = "ButlerProepix";
        public const string ButlerS2BusInterfaceName = "Butler S2";
        public const string ButlerS2Identifier = "ButlerS2";
        public const string ButlerXt2BusInterfaceName = "Butler Xt2";
        public const string ButlerXt2Identifier = "ButlerXt2";
        public const string ButlerXtBusInterfaceName = "Butler Xt";
        public const string ButlerXtIdentifier = "ButlerXt";
        public const string DaliBusPowerOffTimeoutAttributeName = "Dali Bus Power Off Timeout Attribute";
        public const string DaliBusPowerOnStartAttributeName = "Dali Bus Power On Start Attribute";
        public const string DigitalInputBusInterfaceNameFormatString = "Digital Input {0}";
        public const string DigitalInputBusInterfaceSuffixFormatString = "DI{0}";
        public const string DmxMasterBusInterfaceNameFormatString = "DMX Master {0}";
        public const string DmxMasterBusInterfaceSuffixFormatString = "DMX{0}";
        public const string DotXlqExpanderIdentifier = "DotXlq";
        public const string DotXlqExpanderInterfaceName = "Dot Xlq";
        public const string EBusBusInterfaceSuffix = "EBus";
        public const string ENetDmxMasterBusInterfaceSuffixFormatString = "ENet Dmx Master Bus Interface Suffix Format String";
        public const string ENetDmxMasterWithEpixBusInterfaceSuffixFormatString = "ENet Dmx Master With Epix Bus Interface Suffix Format String";
        public const string Eth2DaliBusInterfaceName = "Eth2 Dali";
        public const string Eth2DaliIdentifier = "Eth2Dali";
        public const string EthernetBisBusInterfaceName = "Ethernet Bis";
        public const string RS232InterfaceBusSuffix = "RS232";
        public const string RS485InterfaceBusSuffix = "RS485";
        public const string RelayAttributeNameFormatString = "{0}{1}";
        public const string RelayAttributeNamePrefix = "RelayValue";
        public const string RelayBusInterfaceSuffix = "Relay";
        public const string SymplBridgeIdentifier = "SymplBridge";
        public const string SymplBridgeInterfaceName = "Sympl Bridge";
        public const string SymplDaliExpanderIdentifier = "SymplDali";
        public const string SymplDaliExpanderInterfaceName = "Sympl Dali";
        public const string SymplDaliLineBusInterfaceNameFormatString = "DALI Line {0}";
        public const string SymplDaliLineBusInterfaceSuffixFormatString = "DALI{0}";
        public const string SymplDmxExpanderIdentifier = "SymplDmx";
        public const string SymplDmxExpanderInterfaceName = "Sympl Dmx";
        public const string SymplDmxMasterBusInterfaceNameFormatString = "{0} {1}";
        public const string SymplDmxMasterBusInterfaceSuffixFormatString = "{0}{1}";
        public const string SymplEbusExpanderIdentifier = "SymplEbus";
        public const string SymplEbusExpanderInterfaceName = "Sympl Ebus";
        public const string SymplEpixExpanderIdentifier = "SymplEpix";
        public const string SymplEpixExpanderInterfaceName = "Sympl Epix";
        public const string SymplEssential2Identifier = "SymplEssential2";
        public const string SymplEssential2InterfaceName = "Sympl Essential2";
        public const string SymplEssentialIdentifier = "SymplEssential";
        public const string SymplEssentialInterfaceName = "Sympl Essential";
        public const string SymplFastDmxIdentifier = "SymplFastDmx";
        public const string SymplFastDmxInterfaceName = "Sympl Fast Dmx";
        public const string SymplImageSetIndex_Essential2 = "Essential2";
        public const string SymplInputExpanderIdentifier = "SymplInput";
        public const string SymplInputExpanderInterfaceName = "Sympl Input";
        public const string SymplNodeBisBusInterfaceName = "Sympl Node Bis";
        public const string SymplPixelDistributorPro8Identifier = "SymplPixelDistributorPro8";
        public const string SymplPixelDistributorPro8Name = "Sympl Pixel Distributor Pro8";
        public const string SymplPixelIdentifier = "SymplPixel";
        public const string SymplPixelInterfaceName = "Sympl Pixel";
        public const string SymplProDmxIdentifier = "SymplProDmx";
        public const string SymplProDmxInterfaceName = "Sympl Pro Dmx";
        public const string SymplProEpixIdentifier = "SymplProEpix";
        public const string SymplProEpixInterfaceName = "Sympl Pro Epix";
        public const string SymplPureIdentifier = "SymplPure";
        public const string SymplPureInterfaceName = "Sympl Pure";
        public const string SymplPureSalesSampleIdentifier = "SymplPureSalesSample";
        public const string SymplPureSalesSampleInterfaceName = "Sympl Pure Sales Sample";
        public const string SymplRelayExpanderIdentifier = "SymplRelay";
        public const string SymplRelayExpanderInterfaceName = "Sympl Relay";
        public const string SymplSerialExpanderIdentifier = "SymplSerial";
        public const string SymplSerialExpanderInterfaceName = "Sympl Serial";
        public const string VendorUnknown = "Unknown";
    }
}
