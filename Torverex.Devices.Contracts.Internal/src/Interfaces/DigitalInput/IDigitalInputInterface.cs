using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput
{
    /// <summary>
    /// Digital inputs, reported as one int bitmask.
    /// </summary>
    public interface IDigitalInputInterface : IFunctionalInterface
    {
        /// <summary>
        /// Gets the number of digital inputs of this interface.
        /// </summary>
        int InputCount { get; }

        /// <summary>
        /// Gets the current bitmask of all digital inputs of this interface.
        /// </summary>
        int Bitmask { get; }

        /// <summary>
        /// Raised when an input bit changes.
        /// </summary>
        event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged;
    }
}
