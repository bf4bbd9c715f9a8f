namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Explicit byte values reported by the device.
    /// </summary>
    public enum ECubeRunlevel : byte
    {
        Bootloader = 0x00,
        Application = 0x01,
        TestMode = 0x02,

        /// <summary>
        /// Not reported by a device: the runlevel before the device's first one is known.
        /// </summary>
        Block = 0xFF
    }
}
