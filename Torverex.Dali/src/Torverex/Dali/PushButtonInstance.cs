/*
 * Models a push button input instance. The base DaliInstance constructor, given type 1, registers
 * the shared control properties in the parent device's property container, and this constructor
 * adds six push button settings to that container. Four of them are byte timers (short, double,
 * repeat, stuck) limited to 0..255 and never reported. The other two are UInt32 targets for the
 * short and double timers; they have wider ranges and are reported on connect. Every one starts at
 * 0, uses the default source, has no set or get method id and is persistable. InstancesContainer
 * creates this class for the push button type and disposes it when the index is deleted or rebuilt
 * with another type.
 */
namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;

    using static Torverex.Dali.DaliInstanceProperty;
    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates a "push button" type of DALI instance.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliInstance" />
    internal sealed class PushButtonInstance : DaliInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="PushButtonInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public PushButtonInstance(byte instanceIndex, [NotNull] DaliDevice parentDevice)
            : base(instanceIndex, 1, parentDevice)
        {
            // Push button instance specific properties
            this.PropObjShortTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstancePbShortTimer,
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
            // The double timer mirrors the short timer: a byte from 0 to 255 that is never
            // reported.
            this.PropObjDoubleTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimer,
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
            // This target is a UInt32 rather than a byte because its upper bound of 5100 is larger
            // than the 255 a byte can hold, so its range is 0..5100. It is reported on connect,
            // like the base class's control properties, while the byte timers in this class are
            // never reported.
            this.PropObjShortTimerTarget = new UInt32TypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstancePbShortTimerTarget,
                sid: DaliInstancePropertyValueSource.Default,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.None,
                value: 0,
                minValue: 0,
                maxValue: 5100,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.OnConnect,
                reportingFrequency: 0,
                persistable: true,
                instanceIndex: this.InstanceIndex);
            // Built the same way as the short timer target but bounded at 2000, so the two targets
            // do not share a range. For example, 3000 is within the short target's bounds but
            // outside this one's.
            this.PropObjDoubleTimerTarget = new UInt32TypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstancePbDoubleTimerTarget,
                sid: DaliInstancePropertyValueSource.Default,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.None,
                value: 0,
                minValue: 0,
                maxValue: 2000,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.OnConnect,
                reportingFrequency: 0,
                persistable: true,
                instanceIndex: this.InstanceIndex);
            // The repeat timer goes back to the byte form, with a range of 0..255 and no
            // reporting.
            this.PropObjRepeatTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstancePbRepeatTimer,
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
            // Registered last. Like every property here, it reads InstanceIndex, FullNameStart and
            // Properties, so it can only be built after the base constructor has set them.
            this.PropObjStuckTimer = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstancePbStuckTimer,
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
        /// Releases all ten property objects this instance owns: the four created by the base class
        /// and the six created above.
        /// </summary>
        public override void Dispose()
        {
            // Because this override replaces the base Dispose, this call is the only way the base
            // control properties get released. Removing it would leave those four undisposed.
            base.Dispose();

            // Each null-conditional call tolerates a property left null, so disposing after a
            // partly completed construction does not throw a NullReferenceException here.
            this.PropObjShortTimer?.Dispose();
            this.PropObjDoubleTimer?.Dispose();
            this.PropObjShortTimerTarget?.Dispose();
            this.PropObjDoubleTimerTarget?.Dispose();
            this.PropObjRepeatTimer?.Dispose();
            this.PropObjStuckTimer?.Dispose();
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the short timer property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjShortTimer { get; protected set; }

        /// <summary>
        /// Gets the double timer property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjDoubleTimer { get; protected set; }

        /// <summary>
        /// Gets the short timer target property object.
        /// </summary>
        public UInt32TypedDaliInstanceProperty PropObjShortTimerTarget { get; protected set; }

        /// <summary>
        /// Gets the double timer target property object.
        /// </summary>
        public UInt32TypedDaliInstanceProperty PropObjDoubleTimerTarget { get; protected set; }

        /// <summary>
        /// Gets the repeat timer property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjRepeatTimer { get; protected set; }

        /// <summary>
        /// Gets the stuck timer property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjStuckTimer { get; protected set; }

        #endregion
    }
}
