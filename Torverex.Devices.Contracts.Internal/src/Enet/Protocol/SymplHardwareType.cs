namespace Torverex.Devices.Contracts.Internal.Enet.Protocol
{
    /// <summary>
    /// Hardware type sorted by functional hardware group.
    /// Since version 3.65 build 47.47.134, the SymplHardwareType was introduced to identify non-TORVEREX hardware via ENetMessage.  
    /// This nomenclature is also applied for the "Status.Sympl.HardwareType" configuration attribute of the non-TORVEREX hardware.
    /// </summary>
    public enum SymplHardwareType : ushort
    {
        /// <summary>
        /// Unknown or not mappable SymplHardware type
        /// </summary>
        None = 0,

        /// <summary>
        /// DMX port
        /// </summary>
        Dmx = 1,
        
        /// <summary>
        /// The values are not contiguous (1, 257, 65, ...) and are fixed by the protocol, so they
        /// must never be renumbered or reordered.
        /// </summary>
        DmxEpix = 257,
        Serial = 65,
        Ebus = 2,
        AnalogIo = 3,
        Relay = 4,
        Dali = 5,

        Rofl = 16,
        DotXlq = 17,

        DmxPro = 19,
        DmxEpixPro = 275,
        DmxEssential = 531,
        DmxPureSalesSample = 26,
        DmxPure = 27,
        DmxEssential2 = 283,

        Bridge = 1299,
        FastDmx = 2067,

        AlDotSp = 20,
        AlDotXsSp = 21,
        AlDotMp = 22,
        AlDotXsMp = 23,
        Pixel = 25,
        PixelDistributorPro8 = 28,
    }
}
