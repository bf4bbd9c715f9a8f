namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    ///     Specifies the relay behavior for the SymplTrace device.
    /// </summary>
    public enum SymplTraceRelayBehavior
    {
        /// <summary>
        ///     The relay will be closed when there is motion.
        /// </summary>
        ClosedOnMotion = 0,

        /// <summary>
        ///     The relay will be always closed.
        /// </summary>
        AlwaysClosed = 1,

        /// <summary>
        ///     The relay will always be open.
        /// </summary>
        AlwaysOpen = 2
    }
}
