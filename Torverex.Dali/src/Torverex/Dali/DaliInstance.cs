namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;

    using System;

    using static Torverex.Dali.DaliInstanceProperty;
    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// Encapsulates a generic DALI instance.
    /// </summary>
    internal class DaliInstance : IDisposable
    {
        #region · Public fields ·

        /// <summary>
        /// The index of this instance.
        /// </summary>
        public readonly byte InstanceIndex;

        /// <summary>
        /// The type of this instance.
        /// </summary>
        public readonly byte InstanceType;

        /// <summary>
        /// The gateway device that hosts this DALI instance device.
        /// </summary>
        protected readonly DaliDevice ParentDevice;

        /// <summary>
        /// The full property name start.
        /// </summary>
        public readonly string FullNameStart;

        /// <summary>
        /// The parent properties container that hosts all of the device's local properties.
        /// </summary>
        private readonly DaliInstancePropertyContainer parentContainer;

        #endregion

        #region · Private fields ·

        /// <summary>
        /// These four control properties exist on every instance type; subclasses add their own and
        /// dispose them after calling the base Dispose.
        /// </summary>
        private GuidTypedDaliInstanceProperty propObjInstanceId;
        private UInt32TypedDaliInstanceProperty propObjValuePollRateInMs;
        private ByteTypedDaliInstanceProperty propObjEventPriority;
        private UInt32TypedDaliInstanceProperty propObjEventFilter;

        #endregion

        #region · Constructors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="DaliInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="instanceType">Type of the instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public DaliInstance(byte instanceIndex, byte instanceType, [NotNull] DaliDevice parentDevice)
        {
            this.InstanceIndex = instanceIndex;
            this.InstanceType = instanceType;
            // The null check must come before reading parentDevice.Properties on the next line.
            this.ParentDevice = parentDevice ?? throw new System.ArgumentNullException(nameof(parentDevice));

            // All instances of one device share the device's property container; the instance's
            // properties are registered there with their instance index.
            this.parentContainer = parentDevice.Properties;
            // The name prefix is empty, so property names alone do not tell instances apart; the
            // instanceIndex passed to each property does.
            this.FullNameStart = string.Empty;

            // Instance control properties
            this.PropObjInstanceId = new GuidTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceId,
                sid: DaliInstancePropertyValueSource.Default,
                getValueMethodId: DaliMethodIds.None,
                setValueMethodId: DaliMethodIds.None,
                value: System.Guid.Empty,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.OnConnect,
                reportingFrequency: 0,
                persistable: false,
                instanceIndex: this.InstanceIndex);
            // A poll rate of 0 is the default; the full UInt32 range is allowed.
            this.PropObjValuePollRateInMs = new UInt32TypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs,
                sid: DaliInstancePropertyValueSource.Default,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.None,
                value: 0,
                minValue: 0,
                maxValue: uint.MaxValue,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.OnConnect,
                reportingFrequency: 0,
                persistable: false,
                instanceIndex: this.InstanceIndex);
            // Event priority is limited to 2..5 and starts at 5, the largest allowed value.
            this.PropObjEventPriority = new ByteTypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceEventPriority,
                sid: DaliInstancePropertyValueSource.Default,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.None,
                value: 5,
                minValue: 2,
                maxValue: 5,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.OnConnect,
                reportingFrequency: 0,
                persistable: false,
                instanceIndex: this.InstanceIndex);
            // The filter is limited to the low 24 bits, 0 to 0xFFFFFF (16777215).
            this.PropObjEventFilter = new UInt32TypedDaliInstanceProperty(
                this.Properties,
                this.FullNameStart + DaliDevicePropertyIds.PropIdInpInstanceEventFilter,
                sid: DaliInstancePropertyValueSource.Default,
                setValueMethodId: DaliMethodIds.None,
                getValueMethodId: DaliMethodIds.None,
                value: 0,
                minValue: 0,
                maxValue: 0xFFFFFF,
                reportingFrequencyType: DaliInstancePropertyValueReportingFrequencyType.OnConnect,
                reportingFrequency: 0,
                persistable: false,
                instanceIndex: this.InstanceIndex);
        }

        #endregion

        #region · Public methods ·

        /// <summary>
        /// Subclasses override this and must call the base so these four properties are released
        /// too.
        /// </summary>
        public virtual void Dispose()
        {
            this.PropObjInstanceId?.Dispose();
            this.PropObjValuePollRateInMs?.Dispose();
            this.PropObjEventPriority?.Dispose();
            this.PropObjEventFilter?.Dispose();
        }

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the parent properties container that hosts all of the instance's local properties.
        /// </summary>
        public DaliInstancePropertyContainer Properties
        {
            get => this.parentContainer;
        }

        /// <summary>
        /// Gets the instance id property object.
        /// </summary>
        public GuidTypedDaliInstanceProperty PropObjInstanceId
        {
            get => this.propObjInstanceId;

            protected set => this.propObjInstanceId = value;
        }

        /// <summary>
        /// Gets the value poll rate property (in milliseconds) object.
        /// </summary>
        public UInt32TypedDaliInstanceProperty PropObjValuePollRateInMs
        {
            get => this.propObjValuePollRateInMs;

            protected set => this.propObjValuePollRateInMs = value;
        }

        /// <summary>
        /// Gets the event priority property object.
        /// </summary>
        public ByteTypedDaliInstanceProperty PropObjEventPriority
        {
            get => this.propObjEventPriority;

            protected set => this.propObjEventPriority = value;
        }

        /// <summary>
        /// Gets the event filter property object.
        /// </summary>
        public UInt32TypedDaliInstanceProperty PropObjEventFilter
        {
            get => this.propObjEventFilter;

            protected set => this.propObjEventFilter = value;
        }

        #endregion
    }
}
