namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.37-1 Table 3-1: IDENTIFY_DEVICE Enumeration Values
    /// </summary>
    public enum RdmIdentifyState : byte
    {
        /// <summary>
        /// Raw byte values for the identify command; only 0x00 and 0x01 are defined.
        /// </summary>
        Stop = 0x00,
        Start = 0x01
    }
}
