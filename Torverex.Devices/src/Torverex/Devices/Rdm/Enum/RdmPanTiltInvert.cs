namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 B.2.27 PAN_INVERT, Table B-11 TILT_INVERT
    /// </summary>
    public enum RdmPanTiltInvert : byte
    {
        /// <summary>
        /// Shared by pan invert and tilt invert, which use the same Off and On bytes.
        /// </summary>
        Off = 0x00,
        On = 0x01
    }
}
