/*
 * Configuration for an absolute-value DALI input instance. On top of the poll rate, resolution,
 * priority and event filter from DaliStdInputInstanceConfiguration, it registers a report mode, a
 * dead-time and a report interval, each marked read-only. Internal setters write each value
 * through SetPropertyValueInternal.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Base.Devices;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public class DaliStdInputAbsoluteConfiguration : DaliStdInputInstanceConfiguration
    {
        readonly ILiveDaliInputAbsolute thisConfigurable;

        /// <summary>
        /// Base constructors run first, so the four instance-level properties are registered before
        /// Mode, DeadtimeTimer and ReportTimer.
        /// </summary>
        internal DaliStdInputAbsoluteConfiguration(ILiveDaliInputAbsolute configurable, string category, StringPropertyDescriptor label) : base(configurable, category, label)
        {
            this.thisConfigurable = configurable;

            this.RegisterProperty(Mode);
            this.RegisterProperty(DeadtimeTimer);
            this.RegisterProperty(ReportTimer);
        }

        /// <summary>
        /// Typed on the DaliStdInputAbsoluteMode enum, with Slider as the value given to the
        /// descriptor.
        /// </summary>
        public static readonly PropertyDescriptor<DaliStdInputAbsoluteMode> Mode =
           new PropertyDescriptor<DaliStdInputAbsoluteMode>("mode", PropertyAccess.R, false, "", DaliStdInputAbsoluteMode.Slider);

        public static readonly DoublePropertyDescriptor DeadtimeTimer =
           new DoublePropertyDescriptor("deadtimeTimer", PropertyAccess.R, false, "", 0.1, 0, 12.75);

        /// <summary>
        /// At 500 ms per unit, the 1..255 range spans 0.5 s to 127.5 s.
        /// </summary>
        public static readonly IntPropertyDescriptor ReportTimer =
           new IntPropertyDescriptor("reportTimer", PropertyAccess.R, false, "", 1, 1, 255); // in 500ms
    

        #region property setters
        internal void SetMode(DaliStdInputAbsoluteMode mode)
        {
            base.SetPropertyValueInternal(Mode, mode); // whether to report as scalar or angle
        }

        internal void SetDeadtimeTimer(double deadtimeTimer)
        {
            base.SetPropertyValueInternal(DeadtimeTimer, deadtimeTimer); // Min. time between 2 consecutive event messages in 100ms/Bit (0d .. 12.7s)
        }

        internal void SetReportTimer(int reportTimer)
        {
            base.SetPropertyValueInternal(ReportTimer, reportTimer); // how often the event will be reported in 500ms/Bit (0-128s)
        }
        #endregion
    }
}
