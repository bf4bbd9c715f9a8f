/*
 * Abstract middle layer for per-instance DALI input configurations. Its constructor registers the
 * poll rate, resolution, event priority and event filter shared by all instance types, and
 * internal setters write each value through SetPropertyValueInternal. The occupancy and
 * push-button subclasses also rebuild EventFilter from their own event switches when a save
 * starts, replacing whatever was last stored through SetEventFilter.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Base.Devices;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public abstract class DaliStdInputInstanceConfiguration : DaliStdInputConfiguration
    {
        internal DaliStdInputInstanceConfiguration(ILiveDaliInput configurable, string category, StringPropertyDescriptor label) : base(configurable, category, label)
        {
            this.RegisterProperty(ValuePollRateInSeconds);
            this.RegisterProperty(Resolution);
            this.RegisterProperty(EventPriority);
            this.RegisterProperty(EventFilter);
        }

        /// <summary>
        /// The 0..86400 range caps the poll rate at one day (24 × 3600 s).
        /// </summary>
        public static readonly IntPropertyDescriptor ValuePollRateInSeconds =
           new IntPropertyDescriptor("valuePollRateInSeconds", PropertyAccess.R, false, "", 0, minValue: 0, maxValue: 86400);

        public static readonly IntPropertyDescriptor EventPriority =
           new IntPropertyDescriptor("eventPriority", PropertyAccess.R, false, "", 5, 2, 5); // 5 - low priority, can be overidden by param

        /// <summary>
        /// 0xFFFFFF fills the whole 24-bit range; a subclass rebuild on save replaces it with a
        /// mask of at most 8 bits.
        /// </summary>
        public static readonly IntPropertyDescriptor EventFilter =
           new IntPropertyDescriptor("eventFilter", PropertyAccess.R, false, "", 0xFFFFFF, minValue: 0, maxValue: 0xFFFFFF); // do not send events, byte - first, second or third with zero representing a reserved bit

        /// <summary>
        /// This is the only RW property of the four; 0x17 is 23.
        /// </summary>
        public static readonly IntPropertyDescriptor Resolution =
           new IntPropertyDescriptor("resolution", PropertyAccess.RW, false, "", 0, minValue: 0, maxValue: 0x17);

        #region property setters
        internal void SetValuePollRateInSeconds(int valuePollRateInSeconds)
        {
            base.SetPropertyValueInternal(ValuePollRateInSeconds, valuePollRateInSeconds);
        }

        internal void SetEventPriority(int eventPriority)
        {
            base.SetPropertyValueInternal(EventPriority, eventPriority);
        }

        internal virtual void SetEventFilter(int eventFilter)
        {
            base.SetPropertyValueInternal(EventFilter, eventFilter);
        }

        internal void SetResolution(int resolution)
        {
            base.SetPropertyValueInternal(Resolution, resolution);
        }
        #endregion
    }
}
