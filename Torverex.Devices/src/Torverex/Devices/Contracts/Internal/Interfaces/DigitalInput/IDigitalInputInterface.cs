using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput
{
    /// <summary>
    /// Interface for digital sensor input interface.
    /// </summary>
    public interface IDigitalInputInterface : IFunctionalInterface
    {
        /// <summary>
        /// Get the system device configuration.
        /// </summary>
        new ISystemDevice Device { get; }

        /// <summary>
        /// Get the sensor instance.
        /// </summary>
        new ILiveDevice LiveInterface { get; }

        /// <summary>
        /// Gets the count of sensor channels.
        /// </summary>
        int InputCount { get; }

        /// <summary>
        /// Get the value of input states as bit mask.
        /// </summary>
        int Bitmask { get; }
        
        /// <summary>
        /// Event which is fired when one or more digital inputs change.
        /// </summary>
        event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged;
    }
}
