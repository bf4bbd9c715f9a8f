namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.37-1 Table 3-3: SELF_TEST Enumeration Values
    /// </summary>
    public enum RdmSelfTestState : byte
    {
        /// <summary>
        /// Raw byte values for the self-test state.
        /// </summary>
        Inactive = 0x00,
        Active = 0x01
    }
}
