using System;
using Torverex.Contracts.Internal.EventArgs;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// <see cref="IConnectionBasedLiveInterface"/> is to tranparently comminicate a connection-state of an specific interface device (<see cref="ILiveDevice"/>), 
    /// beyond the general notion of connectivity.
    /// </summary>
    public interface IConnectionBasedLiveInterface
    {
        /// <summary>
        /// Connection state of the interface device, with IsConnectedChanged giving the old and new
        /// value.
        /// </summary>
        bool IsConnected { get; }

        event EventHandler<ValueChangedEventArgs<bool>> IsConnectedChanged;
    }
}
