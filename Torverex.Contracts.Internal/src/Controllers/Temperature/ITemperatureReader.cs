using System.Collections.Generic;

namespace Torverex.Contracts.Internal.Controllers.Temperature
{
    /// <summary>
    /// Reads the temperature sensors of one kind that a controller has.
    /// </summary>
    public interface ITemperatureReader
    {
        /// <summary>
        /// Gets the sensor locations this reader can read; empty when it can read none.
        /// </summary>
        IList<TemperatureSensorLocation> GetAvailableSensorLocations();

        /// <summary>
        /// Reads the temperature at the location in degrees Celsius, or NaN when it cannot be read.
        /// </summary>
        double ReadTemperature(TemperatureSensorLocation location);
    }
}
