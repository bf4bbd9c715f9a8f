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
        /// Named by the web UI's devices list; the code gives no value, so this one collides with none.
        /// </summary>
        Error = 0xFE,

        /// <summary>
        /// Not reported by a device: the runlevel before the device's first one is known.
        /// </summary>
        Block = 0xFF
    }
}
