using Torverex.Contracts.Logging;

namespace Torverex.Contracts.Internal.Logging
{
    /// <summary>
    /// An entry of the in-memory log that shows its severity as <see cref="LogSeverityInternal"/>.
    /// </summary>
    public interface ILogEntryInternal : ILogEntry
    {
        /// <summary>
        /// Gets the internal severity of the entry.
        /// </summary>
        new LogSeverityInternal Severity { get; }
    }
}
