namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// Byte values match the command-class codes, so GetSet equals Get | Set (0x01 | 0x02 = 0x03).
    /// </summary>
    public enum RdmAccessibilityClass : byte
    {
        /// <summary>
        /// E1.20 Table A-3: Get Command Class
        /// </summary>
        Get = 0x01,

        /// <summary>
        /// E1.20 Table A-3: Set Command Class
        /// </summary>
        Set = 0x02,

        /// <summary>
        /// E1.20 Table A-3: Get / Set Command Definition class
        /// </summary>
        GetSet = 0x03
    }
}
