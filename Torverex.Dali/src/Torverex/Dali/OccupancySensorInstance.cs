namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;

    using static Torverex.Dali.DaliInstanceProperty;
    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates an "occupancy sensor" type of DALI instance.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliInstance" />
    internal sealed class OccupancySensorInstance : DaliInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="OccupancySensorInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public OccupancySensorInstance(byte instanceIndex, [NotNull] DaliDevice parentDevice)
            : base(instanceIndex, 3, parentDevice)
        {
            // Occupancy sensor instance specific properties
            this.PropObjHoldTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceOsHoldTimer,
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
            // All three occupancy timers are raw bytes 0..255, start at 0, are persisted and never
            // reported.
            this.PropObjReportTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceOsReportTimer,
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
            // Like the other timers, this one has no device get or set method wired to it and is
            // sourced from the default.
            this.PropObjDeadtimeTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceOsDeadtimeTimer,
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

        #region · Public methods ·

        /// <summary>
        /// The base properties are released first, followed by the three timers added here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // The null-conditional calls tolerate a constructor that failed before every timer was
            // assigned.
            this.PropObjHoldTimer?.Dispose();
            this.PropObjReportTimer?.Dispose();
            this.PropObjDeadtimeTimer?.Dispose();
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the hold timer property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjHoldTimer { get; protected set; }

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
