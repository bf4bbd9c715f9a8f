namespace Torverex.Devices.Contracts
{
    /// <summary>
    /// The log4net repository and logger names of the devices assembly.
    /// </summary>
    internal static class LogContext
    {
        /// <summary>
        /// The log4net repository the log configuration creates for the general log.
        /// </summary>
        internal const string DefaultName = "Logger";

        internal static class Devices
        {
            internal const string Factories = "Torverex.Devices.Factories";
        }
    }
}
