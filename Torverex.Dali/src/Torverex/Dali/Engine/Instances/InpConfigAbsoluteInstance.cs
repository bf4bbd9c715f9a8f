/*
 * Input instance of type 2 that adds report and dead-time timer byte properties, each starting at
 * 0 within 0..255, and narrows the inherited event filter. Dispose releases the two timers before
 * the base releases its own properties.
 */
using Torverex.Dali.Annotations;

namespace Torverex.Dali.Engine.Instances
{
    internal class InpConfigAbsoluteInstance : InpConfigInstance
    {
        public DaliByteProperty PropObjReportTimer
        {
            get;
            protected set;
        }

        public DaliByteProperty PropObjDeadtimeTimer
        {
            get;
            protected set;
        }

        public InpConfigAbsoluteInstance(byte instanceNo, [NotNull] DaliConfigStdInput parentDevice) : base(instanceNo, 2, parentDevice)
        {
            PropObjReportTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceAbReportTimer, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Lowest, 0, true, InstanceNo);
            PropObjDeadtimeTimer = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceAbDeadtimeTimer, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 255, DaliBaseProperty.UpdatePriority.Lowest, 0, true, InstanceNo);
            // The base constructor has already created PropObjEventFilter. Here it is limited to
            // 0..1 and set to 1, and State returns to Initial after the Value assignment so it
            // starts like the other new properties.
            PropObjEventFilter.SetMinMax(0U, 1U);
            PropObjEventFilter.Value = 1U;
            PropObjEventFilter.State = DaliBaseProperty.ValueState.Initial;
        }

        public override void Dispose()
        {
            PropObjReportTimer?.Dispose();
            PropObjDeadtimeTimer?.Dispose();
            base.Dispose();
        }
    }
}
