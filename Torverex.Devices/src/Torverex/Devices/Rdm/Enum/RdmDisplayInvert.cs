namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.37-1 Table 3-2: DISPLAY_INVERT Enumeration Values
    /// </summary>
    public enum RdmDisplayInvert : byte
    {
        /// <summary>
        /// Values are the raw bytes sent for DISPLAY_INVERT, so they must not be renumbered.
        /// </summary>
        Off = 0x00,
        On = 0x01,
        Auto = 0x02,
    }
}
