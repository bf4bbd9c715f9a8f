namespace A
{
    /// <summary>
    /// Short name under which the obfuscated files read the texts of <see cref="Torverex.Devices.Resources"/>.
    /// </summary>
    internal static class KEY
    {
        internal static string InvalidOperationExceptionManufacturerPidAsBroadcast => Torverex.Devices.Resources.InvalidOperationExceptionManufacturerPidAsBroadcast;

        internal static string ENetReceiveThreadBroadcastJoinFailed => Torverex.Devices.Resources.ENetReceiveThreadBroadcastJoinFailed;

        internal static string ENetReceiveThreadUnicastJoinFailed => Torverex.Devices.Resources.ENetReceiveThreadUnicastJoinFailed;

        internal static string EnetUdpBroadcastUnicastShutdown => Torverex.Devices.Resources.EnetUdpBroadcastUnicastShutdown;

        internal static string CouldNotCreateObjectOfType => Torverex.Devices.Resources.CouldNotCreateObjectOfType;

        /// <summary>
        /// The log4net repository the log configuration creates for the general log.
        /// </summary>
        internal const string Log4NetRelayName = "Logger";

        /// <summary>
        /// Message for a layout whose dimension count is neither 2 nor 3.
        /// </summary>
        internal const string NotSupportedLayoutDimensions = "Only layouts with 2 or 3 dimensions can be stored.";

        internal static string InvalidOperationExceptionPropertyNamespaceAlreadyExisting => Torverex.Devices.Resources.InvalidOperationExceptionPropertyNamespaceAlreadyExisting;
    }
}
