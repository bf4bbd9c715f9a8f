namespace Torverex.Contracts.Internal.CommandScheduling
{
    /// <summary>
    /// Contracts of device command scheduling.
    /// </summary>
    /// <remarks>
    /// The namespace holds no public type; this class gives it its documentation and lets the
    /// using directives that name it resolve.
    /// </remarks>
    internal static class NamespaceDoc
    {
    }
}
