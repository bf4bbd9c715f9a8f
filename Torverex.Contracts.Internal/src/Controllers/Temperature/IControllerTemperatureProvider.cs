using System;

namespace Torverex.Contracts.Internal.Controllers.Temperature
{
    /// <summary>
    /// Provides access to the temperature sensors of the controller.
    /// </summary>
    public interface IControllerTemperatureProvider : IDisposable
    {
        /// <summary>
        /// Gets the allowed temperature range (minimum, maximum) in degrees Celsius of a sensor
        /// location on a controller model, or null when none is known.
        /// </summary>
        Tuple<double, double> GetTemperatureRange(SympholightHardwareBase targetDevice, TemperatureSensorLocation location);

        /// <summary>
        /// Gets the highest temperature in degrees Celsius that the sensors at the location report,
        /// or NaN when none can be read.
        /// </summary>
        double GetMaximumTemperature(TemperatureSensorLocation location);
    }
}
