namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    /// <summary>
    /// Encapsulates a "general sensor" type of DALI device instance.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliDeviceInstance" />
    internal sealed class DeviceGeneralSensorInstance : DaliDeviceInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceGeneralSensorInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <param name="deviceType">Type of the device.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public DeviceGeneralSensorInstance(byte instanceIndex, [NotNull] DaliDevice parentDevice, DaliDeviceType deviceType)
            : base(instanceIndex, 0, parentDevice, deviceType)
        {
        }

        #endregion
    }
}
