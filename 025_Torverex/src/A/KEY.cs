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

        internal static string InvalidOperationExceptionPropertyNamespaceAlreadyExisting => Torverex.Devices.Resources.InvalidOperationExceptionPropertyNamespaceAlreadyExisting;
    }
}
