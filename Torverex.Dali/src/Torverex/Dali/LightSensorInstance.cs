/*
 * Models a light sensor input instance by adding four byte-typed settings to the generic instance
 * built by DaliInstance. The base constructor receives type 4 and first registers the shared
 * control properties in the parent device's property container. This constructor then adds
 * hysteresis, minimum hysteresis, report timer and deadtime timer to that same container. All four
 * start at 0 within 0..255, use the default source, carry no set or get method id, are never
 * reported and are persistable. InstancesContainer builds this class for the light sensor type and
 * calls Dispose when the index is deleted or rebuilt with another type.
 */
namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;

    using static Torverex.Dali.DaliInstanceProperty;
    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates a "light sensor" type of DALI instance.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliInstance" />
    internal sealed class LightSensorInstance : DaliInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="LightSensorInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public LightSensorInstance(byte instanceIndex, [NotNull] DaliDevice parentDevice)
            : base(instanceIndex, 4, parentDevice)
        {
            // Light sensor instance specific properties
            this.PropObjHysteresis = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceLsHysteresis,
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
            // Minimum hysteresis is a separate property with its own id, but it has the same
            // 0..255 range and the same defaults as the hysteresis property above.
            this.PropObjHysteresisMin = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceLsHysteresisMin,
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
            // Its name comes from the Ls report timer id, not from the ids the absolute input and
            // occupancy sensor classes use for their own report timers, even though the C#
            // property name is the same in all three.
            this.PropObjReportTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceLsReportTimer,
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
            // Registered last. Like the others, it can only be built after the base constructor
            // has set InstanceIndex, FullNameStart and Properties, because it reads all three.
            this.PropObjDeadtimeTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceLsDeadtimeTimer,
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
        /// Releases every property object this instance created: first the base class's four
        /// control properties, then the four light sensor ones.
        /// </summary>
        public override void Dispose()
        {
            // The base call releases the shared control properties. Because this override replaces
            // the base Dispose, leaving the call out would leave those four properties undisposed.
            base.Dispose();

            // Each null-conditional call skips a property that was never assigned, for example
            // when the constructor stopped before reaching it.
            this.PropObjHysteresis?.Dispose();
            this.PropObjHysteresisMin?.Dispose();
            this.PropObjReportTimer?.Dispose();
            this.PropObjDeadtimeTimer?.Dispose();
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the hysteresis property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjHysteresis { get; protected set; }

        /// <summary>
        /// Gets the minimum hysteresis property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjHysteresisMin { get; protected set; }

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
