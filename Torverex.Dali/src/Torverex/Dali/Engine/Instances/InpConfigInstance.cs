/*
 * Base for per-instance input configuration: each instance has a number and a type. It creates its
 * properties with the parent device's Properties collection as their parent and InstanceNo as
 * their instance number. Subclasses add or adjust properties in their own constructors after this
 * one has run, and they extend Dispose, which releases the four properties created here.
 */
using System;
using Torverex.Dali.Annotations;

namespace Torverex.Dali.Engine.Instances
{
    internal class InpConfigInstance : IDisposable
    {
        public readonly byte InstanceNo;
        public readonly byte InstanceType;
        protected readonly DaliConfigStdInput ParentDevice;

        public DaliBaseProperties Properties
        {
            get;
        }

        public DaliGuidProperty PropObjInstanceId
        {
            get;
            protected set;
        }

        public DaliUIntProperty PropObjValuePollRateInMs
        {
            get;
            protected set;
        }

        public DaliByteProperty PropObjEventPriority
        {
            get;
            protected set;
        }

        public DaliUIntProperty PropObjEventFilter
        {
            get;
            protected set;
        }

        public InpConfigInstance(byte instanceNo, byte instanceType, [NotNull] DaliConfigStdInput parentDevice)
        {
            InstanceNo = instanceNo;
            InstanceType = instanceType;
            // A null parent device throws before any property is created, since the properties
            // need its Properties collection.
            ParentDevice = parentDevice ?? throw new ArgumentNullException(nameof(parentDevice));
            Properties = parentDevice.Properties;
            PropObjInstanceId = new DaliGuidProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceId, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, Guid.Empty, DaliBaseProperty.UpdatePriority.None, 0, false, InstanceNo);
            // Starts at 0 and may use the whole uint range.
            PropObjValuePollRateInMs = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, uint.MaxValue, DaliBaseProperty.UpdatePriority.None, 0, false, InstanceNo);
            // Starts at 5 within 2..5.
            PropObjEventPriority = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceEventPriority, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 5, 2, 5, DaliBaseProperty.UpdatePriority.None, 0, false, InstanceNo);
            // The filter's upper bound 0b_1111_1111_1111_1111_1111_1111 is 24 set bits,
            // 16,777,215; the value starts at 0.
            PropObjEventFilter = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceEventFilter, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 0b_1111_1111_1111_1111_1111_1111, DaliBaseProperty.UpdatePriority.None, 0, false, InstanceNo);
        }

        public virtual void Dispose()
        {
            // Null-conditional calls because the setters are protected and a subclass may have
            // replaced a property with null.
            PropObjInstanceId?.Dispose();
            PropObjValuePollRateInMs?.Dispose();
            PropObjEventPriority?.Dispose();
            PropObjEventFilter?.Dispose();
        }
    }
}
