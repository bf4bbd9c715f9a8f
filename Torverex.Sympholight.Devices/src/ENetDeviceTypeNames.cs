/*
 * Holds the type name strings that the system model observer gives to configured devices of each
 * ENet controller and SYMPL node type.
 */
namespace Torverex.Sympholight.Devices
{
    public static class ENetDeviceTypeNames
    {
        /// <summary>
        /// These values are passed to CreateObject as object type names, so changing one changes
        /// the type recorded for newly created devices.
        /// </summary>
        public const string AllegroDotPixelDistributor = "Allegro Dot Pxl Distributor";
        public const string ButlerClassic = "Butler Classic";
        public const string ButlerProDmx = "Butler PRO";
        public const string ButlerProEpix = "Butler PRO e:pix";
        public const string ButlerS2 = "Butler S2";
        public const string ButlerXt = "Butler XT";
        public const string ButlerXt2 = "Butler XT2";
        public const string DotXlqPixelDistributor = "Dot XLQ Pixel Distributor";
        /// <summary>
        /// No entry in the shown translation table maps to this name.
        /// </summary>
        public const string MeshDistributor = "Mesh Distributor";
        public const string SymplAnalogIoNode = "SYMPL input Node";
        public const string SymplBridgeNode = "SYMPL bridge Node";
        public const string SymplDaliNode = "SYMPL dali Node";
        public const string SymplDmxNode = "SYMPL dmx Node";
        /// <summary>
        /// This value and SymplEpixProNode differ only by the e:pix suffix, so each maps to its own
        /// device type.
        /// </summary>
        public const string SymplDmxProNode = "SYMPL pro Node";
        public const string SymplEBusNode = "SYMPL e:bus Node";
        public const string SymplEpixNode = "SYMPL e:pix Node";
        public const string SymplEpixProNode = "SYMPL pro Node e:pix";
        public const string SymplEssentialNode = "SYMPL essential Node";
        public const string SymplPixelNode = "SYMPL pixel Node";
        public const string SymplPureNode = "SYMPL pure Node";
        public const string SymplRelayNode = "SYMPL relay Node";
        public const string SymplSerialNode = "SYMPL serial Node";
    }
}
