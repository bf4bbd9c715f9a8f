using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Requests a refresh of all sensor values.
    /// </summary>
    public interface ISymplTraceSensorBox
    {
        /// <summary>
        /// Notifies that one or multiple sensors of the box have updated their data.
        /// </summary>
        event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        void UpdateAllSensorData();
    }
}
