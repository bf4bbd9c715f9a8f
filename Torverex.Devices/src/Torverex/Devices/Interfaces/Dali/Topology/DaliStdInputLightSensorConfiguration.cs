/*
 * Configuration for a DALI light-sensor input instance. It adds two hysteresis limits, a dead-time
 * and a report interval to the instance-level properties, all marked RW, with an internal setter
 * for each. Its DeadtimeTimer and ReportTimer are separate static descriptors from the same-named
 * ones in the absolute and occupancy classes, and they carry their own values, 1.5 and 30.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Base.Devices;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public class DaliStdInputLightSensorConfiguration : DaliStdInputInstanceConfiguration
    {
        readonly ILiveDaliInputLightSensor thisConfigurable;

        internal DaliStdInputLightSensorConfiguration(ILiveDaliInputLightSensor configurable, string category, StringPropertyDescriptor label) : base(configurable, category, label)
        {
            this.thisConfigurable = configurable;

            this.RegisterProperty(Hysteresis);
            this.RegisterProperty(HysteresisMin);
            this.RegisterProperty(DeadtimeTimer);
            this.RegisterProperty(ReportTimer);
        }

        /// <summary>
        /// Both limits share the 0..25 range, with 5 and 10 passed as their values.
        /// </summary>
        public static readonly IntPropertyDescriptor Hysteresis =
           new IntPropertyDescriptor("hysteresis", PropertyAccess.RW, false, "", 5, 0, 25); // in %

        public static readonly IntPropertyDescriptor HysteresisMin =
           new IntPropertyDescriptor("hysteresisMin", PropertyAccess.RW, false, "", 10, 0, 25); // in lx

        /// <summary>
        /// This has the same 0..12.75 range as the absolute and occupancy dead-time descriptors,
        /// but it is marked RW here.
        /// </summary>
        public static readonly DoublePropertyDescriptor DeadtimeTimer =
           new DoublePropertyDescriptor("deadtimeTimer", PropertyAccess.RW, false, "", 1.5, 0, 12.75);

        /// <summary>
        /// 30 units at 500 ms each is 15 s; the 1..255 range spans 0.5 s to 127.5 s.
        /// </summary>
        public static readonly IntPropertyDescriptor ReportTimer =
           new IntPropertyDescriptor("reportTimer", PropertyAccess.RW, false, "", 30, 1, 255); // in 500ms

        #region property setters
        internal void SetHysteresis(int hysteresis)
        {
            base.SetPropertyValueInternal(Hysteresis, hysteresis); // range of variation to trigger report
        }

        internal void SetHysteresisMin(int hysteresisMin)
        {
            base.SetPropertyValueInternal(HysteresisMin, hysteresisMin); // range in lx below which to trigger, override Hysteresis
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
