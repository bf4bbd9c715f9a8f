namespace Torverex.Contracts.Internal.Logging
{
    /// <summary>
    /// Event data of an entry appended to the in-memory log.
    /// </summary>
    public interface ILoggingEventArgs
    {
        /// <summary>
        /// Gets the appended entry.
        /// </summary>
        ILogEntryInternal LoggingEvent { get; }
    }
}
