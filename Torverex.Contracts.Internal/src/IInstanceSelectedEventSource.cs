using System;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// A source of the event that selects this instance (e.g. a button on the controller).
    /// </summary>
    public interface IInstanceSelectedEventSource
    {
        /// <summary>
        /// Raised when this instance is selected.
        /// </summary>
        event EventHandler InstanceSelected;

        /// <summary>
        /// Gets whether the source can raise the event on this platform.
        /// </summary>
        bool CanTriggerEvents { get; }
    }
}
