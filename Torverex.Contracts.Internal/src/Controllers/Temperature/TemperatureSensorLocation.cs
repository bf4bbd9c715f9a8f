namespace Torverex.Contracts.Internal.Controllers.Temperature
{
    /// <summary>
    /// Place of a temperature sensor inside a controller. A controller has two sensors: the main
    /// one on the processor board and an auxiliary one near the power supply; the other names
    /// stand for the same two places.
    /// </summary>
    public enum TemperatureSensorLocation
    {
        /// <summary>
        /// The main sensor, on the processor (LED) board.
        /// </summary>
        LedBoard,

        /// <summary>
        /// The auxiliary sensor, near the power supply.
        /// </summary>
        PowerSupply,

        // Other names under which callers ask for the same two sensors.
        Main = LedBoard,
        Core = LedBoard,
        Cpu = LedBoard,
        Assistant = PowerSupply,
        Chassis = PowerSupply
    }
}
