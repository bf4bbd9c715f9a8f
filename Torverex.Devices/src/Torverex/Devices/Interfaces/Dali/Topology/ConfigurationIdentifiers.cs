namespace Torverex.Devices.Configuration
{
    /// <summary>
    /// Names under which device type elements are identified in the configuration.
    /// </summary>
    public static class ConfigurationIdentifiers
    {
        /// <summary>
        /// Name of the function a DALI device has on its DALI line input bus interface.
        /// </summary>
        public const string DaliLineInputChannel = "DaliLineInputChannel";
    }
}
