namespace Torverex.Devices.Contracts
{
    /// <summary>
    /// The texts of <see cref="Torverex.Devices.Resources"/> under the names the repository classes read them by.
    /// </summary>
    internal static class KeyEntries
    {
        internal static string InvalidOperationExceptionPropertyNamespaceAlreadyExisting => Torverex.Devices.Resources.InvalidOperationExceptionPropertyNamespaceAlreadyExisting;

        internal static string CouldNotCreateObjectOfType => Torverex.Devices.Resources.CouldNotCreateObjectOfType;
    }
}
