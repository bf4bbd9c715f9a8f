namespace Torverex.Dali
{
    /// <summary>
    /// DALI protocol type.
    /// </summary>
    public enum DaliProtocolType
    {
        /// <summary>
        /// None.
        /// </summary>
        None,
        /// <summary>
        /// Standard DALI protocol.
        /// </summary>
        DaliStandard,
        /// <summary>
        /// Selective input device protocol (SYROVIO).
        /// </summary>
        SyrovioInput
    }
}
