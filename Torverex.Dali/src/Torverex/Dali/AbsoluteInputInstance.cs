namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;

    using static Torverex.Dali.DaliInstanceProperty;
    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates an "absolute input" type of DALI instance.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliInstance" />
    internal sealed class AbsoluteInputInstance : DaliInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="AbsoluteInputInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public AbsoluteInputInstance(byte instanceIndex, [NotNull] DaliDevice parentDevice)
            : base(instanceIndex, 2, parentDevice)
        {
            // Absolute input instance specific properties
            this.PropObjReportTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceAbReportTimer,
                sid: DaliInstancePropertyValueSource.Default,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.None,
                value: 0,
                minValue: 0,
                maxValue: 255,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.Never,
                reportingFrequency: 0,
                persistable: true,
                instanceIndex: this.InstanceIndex);
            // The absolute input timers are both bytes 0..255 and start at 0.
            this.PropObjDeadtimeTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceAbDeadtimeTimer,
                sid: DaliInstancePropertyValueSource.Default,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.None,
                value: 0,
                minValue: 0,
                maxValue: 255,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.Never,
                reportingFrequency: 0,
                persistable: true,
                instanceIndex: this.InstanceIndex);
        }

        #endregion

        #region · Public properties ·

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
