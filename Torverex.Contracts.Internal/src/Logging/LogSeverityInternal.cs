namespace Torverex.Contracts.Internal.Logging
{
    /// <summary>
    /// Severity of an entry of the in-memory log; the internal counterpart of
    /// <see cref="Torverex.Contracts.Logging.LogSeverity"/>.
    /// </summary>
    public enum LogSeverityInternal
    {
        Fatal,
        Error,
        Warning,
        Info,
        Debug
    }
}
