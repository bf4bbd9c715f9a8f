using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace A
{
    using System;
    using Torverex.Devices.DeviceManagement;

    /// <summary>
    /// Generic functional interfaces implementation for Devices of type <see cref="LiveDevice"/>.
    /// </summary>
    abstract class LiveFunctionalInterface : LUA, BWA, Torverex.Devices.Interfaces.IFunctionalInterface, IDisposable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">device to which this interface belongs</param>
        /// <param name="liveInterface">live interface to use</param>
        protected LiveFunctionalInterface(ISystemDevice device, LiveDevice liveInterface) : 
            base(device, liveInterface)
        {
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public abstract void Dispose();
    }
}
