namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    using static Torverex.Dali.DaliInstanceProperty;
    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates an "absolute input" type of DALI device instance.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliDeviceInstance" />
    internal sealed class DeviceAbsoluteInputInstance : DaliDeviceInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAbsoluteInputInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <param name="deviceType">Type of the device.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public DeviceAbsoluteInputInstance(byte instanceIndex, [NotNull] DaliDevice parentDevice, DaliDeviceType deviceType)
            : base(instanceIndex, 2, parentDevice, deviceType)
        {
            // Absolute input instance specific properties
            this.PropObjIsSwitch = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceAbIsSwitch,
                sid: DaliInstancePropertyValueSource.Unknown,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.InpGetInstanceAbIsSwitch,
                value: (byte)0,
                minValue: (byte)0,
                maxValue: (byte)255,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.Never,
                reportingFrequency: 0,
                persistable: true,
                instanceIndex: this.InstanceIndex);
            // The source starts as Unknown, unlike the input-side instances, and the value is read
            // and written through device methods.
            this.PropObjReportTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceAbReportTimer,
                sid: DaliInstancePropertyValueSource.Unknown,
                setValueMethodId: DaliMethodIds.InpSetInstanceAbReportTimer,
                getValueMethodId: DaliMethodIds.InpGetInstanceAbReportTimer,
                value: (byte)0,
                minValue: (byte)0,
                maxValue: (byte)255,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.Never,
                reportingFrequency: 0,
                persistable: true,
                instanceIndex: this.InstanceIndex);
            // Same get and set wiring as the report timer; the 0 initial value stands until a
            // device read replaces it.
            this.PropObjDeadtimeTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceAbDeadtimeTimer,
                sid: DaliInstancePropertyValueSource.Unknown,
                setValueMethodId: DaliMethodIds.InpSetInstanceAbDeadtimeTimer,
                getValueMethodId: DaliMethodIds.InpGetInstanceAbDeadtimeTimer,
                value: (byte)0,
                minValue: (byte)0,
                maxValue: (byte)255,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.Never,
                reportingFrequency: 0,
                persistable: true,
                instanceIndex: this.InstanceIndex);
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the IsSwitch property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjIsSwitch { get; protected set; }

        /// <summary>
        /// Gets the report timer property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjReportTimer { get; protected set; }

        /// <summary>
        /// Gets the deadtime timer property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjDeadtimeTimer { get; protected set; }

        #endregion
    }
}
