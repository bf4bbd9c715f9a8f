namespace Torverex.Contracts.Internal.LogAndError
{
    /// <summary>
    /// Contracts of device logging and error reporting.
    /// </summary>
    /// <remarks>
    /// The namespace holds no public type; this class gives it its documentation and lets the
    /// using directives that name it resolve.
    /// </remarks>
    internal static class NamespaceDoc
    {
    }
}
