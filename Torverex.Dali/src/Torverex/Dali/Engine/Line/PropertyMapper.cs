namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Names shared by the line engine's tasks when device properties are checked against the bus.
    /// </summary>
    internal static class PropertyMapper
    {
        #region Enums

        /// <summary>
        /// How much a device check reads.
        /// </summary>
        public enum CheckMode
        {
            /// <summary>Every device is read once, right away.</summary>
            Full,

            /// <summary>The devices are read again after the monitoring interval.</summary>
            Cyclic
        }

        /// <summary>
        /// Which copy of a property value is meant.
        /// </summary>
        public enum InstanceType
        {
            /// <summary>The value read from the device.</summary>
            Device,

            /// <summary>The value taken from the configuration.</summary>
            Configured,

            /// <summary>The value received from outside the engine (group manager, controller).</summary>
            Received
        }

        #endregion
    }
}
