namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-19: POWER_ON_SELF_TEST
    /// </summary>
    public enum RdmPowerOnSelfTest : byte
    {
        /// <summary>
        /// Raw byte values for the power-on self-test flag.
        /// </summary>
        Disabled = 0x00,
        Enabled = 0x01
    }
}
