/*
 * Configuration for a DALI push-button input instance. It holds short, double, repeat and stuck
 * timers plus eight boolean event switches, one per button event. At the start of a save, if any
 * switch is dirty, all eight are packed into a one-byte mask that replaces the inherited
 * EventFilter value, and the switches' dirty flags are then cleared. The timers are written only
 * through their internal setters and take no part in the mask.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Base.Devices;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public class DaliStdInputPushButtonConfiguration : DaliStdInputInstanceConfiguration
    {
        readonly ILiveDaliInputPushButton thisConfigurable;

        /// <summary>
        /// Base constructors register the instance-level properties first; here the four timers are
        /// registered ahead of the eight switches.
        /// </summary>
        internal DaliStdInputPushButtonConfiguration(ILiveDaliInputPushButton configurable, string category, StringPropertyDescriptor label) : base(configurable, category, label)
        {
            this.thisConfigurable = configurable;

            this.RegisterProperty(ShortTimer);
            this.RegisterProperty(DoubleTimer);
            this.RegisterProperty(RepeatTimer);
            this.RegisterProperty(StuckTimer);
            this.RegisterProperty(EnableButtonReleasedEvent);
            this.RegisterProperty(EnableButtonPressedEvent);
            this.RegisterProperty(EnableShortPressEvent);
            this.RegisterProperty(EnableDoublePressEvent);
            this.RegisterProperty(EnableLongPressStartEvent);
            this.RegisterProperty(EnableLongPressRepeatEvent);
            this.RegisterProperty(EnableLongPressStopEvent);
            this.RegisterProperty(EnableButtonStuckFreeEvent);
        }

        /// <summary>
        /// Ranges differ per timer: short 0..5100, double 0..2000, repeat 100..2000 and stuck
        /// 5..255. Only repeat and stuck have a lower bound above zero.
        /// </summary>
        public static readonly IntPropertyDescriptor ShortTimer =
           new IntPropertyDescriptor("shortTimer", PropertyAccess.R, false, "", 500, 0, 5100); // in 20ms

        public static readonly IntPropertyDescriptor DoubleTimer =
           new IntPropertyDescriptor("doubleTimer", PropertyAccess.R, false, "", 0, 0, 2000); // in 20ms

        public static readonly IntPropertyDescriptor RepeatTimer =
           new IntPropertyDescriptor("repeatTimer", PropertyAccess.R, false, "", 160, 100, 2000); // in 20ms

        /// <summary>
        /// Unlike the other three timers, it carries no unit note, and its bounds are 5 and 255.
        /// </summary>
        public static readonly IntPropertyDescriptor StuckTimer =
           new IntPropertyDescriptor("stuckTimer", PropertyAccess.R, false, "", 20, 5, 255);


        /// <summary>
        /// Bit order in the mask follows these declarations: released is bit 0 (1), pressed bit 1
        /// (2), short press 4, double press 8, long-press start 0x10, repeat 0x20, stop 0x40, and
        /// stuck-free bit 7 (0x80).
        /// </summary>
        public static readonly PropertyDescriptor<bool> EnableButtonReleasedEvent =
            new PropertyDescriptor<bool>("enableButtonReleasedEvent", PropertyAccess.R, false, "processButtonReleasedEvent", false);

        public static readonly PropertyDescriptor<bool> EnableButtonPressedEvent =
            new PropertyDescriptor<bool>("enableButtonPressedEvent", PropertyAccess.R, false, "processButtonPressedEvent", false);

        public static readonly PropertyDescriptor<bool> EnableShortPressEvent =
            new PropertyDescriptor<bool>("enableShortPressEvent", PropertyAccess.R, false, "processShortPressEvent", false);

        public static readonly PropertyDescriptor<bool> EnableDoublePressEvent =
            new PropertyDescriptor<bool>("enableDoublePressEvent", PropertyAccess.R, false, "processDoublePressEvent", false);

        public static readonly PropertyDescriptor<bool> EnableLongPressStartEvent =
           new PropertyDescriptor<bool>("enableLongPressStartEvent", PropertyAccess.R, false, "processLongPressStartEvent", false);

        public static readonly PropertyDescriptor<bool> EnableLongPressRepeatEvent =
           new PropertyDescriptor<bool>("enableLongPressRepeatEvent", PropertyAccess.R, false, "processLongPressRepeatEvent", false);

        public static readonly PropertyDescriptor<bool> EnableLongPressStopEvent =
           new PropertyDescriptor<bool>("enableLongPressStopEvent", PropertyAccess.R, false, "processLongPressStopEvent", false);

        public static readonly PropertyDescriptor<bool> EnableButtonStuckFreeEvent =
           new PropertyDescriptor<bool>("enableButtonStuckFreeEvent", PropertyAccess.R, false, "processButtonStuckFreeEvent", false);

        /// <summary>
        /// The base save runs first. Then, only for a non-null configurable with at least one dirty
        /// switch, EventFilter is rebuilt from all eight switches. Otherwise, EventFilter keeps the
        /// value it already held.
        /// </summary>
        public override void StartSaveConfiguration()
        {
            base.StartSaveConfiguration();

            // A null configurable skips the rebuild and leaves any dirty switches dirty for the
            // next save.
            if (this.thisConfigurable != null)
            {
                // One dirty switch is enough to recompute the whole mask from every switch's
                // current value.
                if (this.IsPropertyDirty(EnableButtonReleasedEvent) || this.IsPropertyDirty(EnableButtonPressedEvent) || this.IsPropertyDirty(EnableShortPressEvent) || this.IsPropertyDirty(EnableDoublePressEvent) || this.IsPropertyDirty(EnableLongPressStartEvent) || this.IsPropertyDirty(EnableLongPressRepeatEvent) || this.IsPropertyDirty(EnableLongPressStopEvent) || this.IsPropertyDirty(EnableButtonStuckFreeEvent))
                {
                    // Each switch adds its own power of two, so addition never carries and equals
                    // a bitwise OR. For example, pressed, short press and long-press stop give 2 +
                    // 4 + 0x40 = 0x46 = 70, all eight give 0xFF = 255, and none give 0.
                    int prop = 0x0;
                    prop += this.GetPropertyValue(EnableButtonReleasedEvent) ? 1 : 0;
                    prop += this.GetPropertyValue(EnableButtonPressedEvent) ? 2 : 0;
                    prop += this.GetPropertyValue(EnableShortPressEvent) ? 4 : 0;
                    prop += this.GetPropertyValue(EnableDoublePressEvent) ? 8 : 0;
                    prop += this.GetPropertyValue(EnableLongPressStartEvent) ? 0x10 : 0;
                    prop += this.GetPropertyValue(EnableLongPressRepeatEvent) ? 0x20 : 0;
                    prop += this.GetPropertyValue(EnableLongPressStopEvent) ? 0x40 : 0;
                    prop += this.GetPropertyValue(EnableButtonStuckFreeEvent) ? 0x80 : 0;
                    // The mask fits in one byte, so the upper two bytes of the 0xFFFFFF initial
                    // filter become zero. The base save has already run, so it saw the earlier
                    // EventFilter value.
                    base.SetPropertyValueInternal(EventFilter, prop);

                    // With the flags cleared, the next save leaves EventFilter alone unless a
                    // switch becomes dirty again.
                    this.SetIsPropertyDirty(EnableButtonReleasedEvent, false);
                    this.SetIsPropertyDirty(EnableButtonPressedEvent, false);
                    this.SetIsPropertyDirty(EnableShortPressEvent, false);
                    this.SetIsPropertyDirty(EnableDoublePressEvent, false);
                    this.SetIsPropertyDirty(EnableLongPressStartEvent, false);
                    this.SetIsPropertyDirty(EnableLongPressRepeatEvent, false);
                    this.SetIsPropertyDirty(EnableLongPressStopEvent, false);
                    this.SetIsPropertyDirty(EnableButtonStuckFreeEvent, false);
                }
            }
        }

        #region property setters
        /// <summary>
        /// Timer setters store the value handed in as is; no 20 ms unit conversion happens here.
        /// </summary>
        internal void SetShortTimer(int shortTimer)
        {
            base.SetPropertyValueInternal(ShortTimer, shortTimer);
        }

        internal void SetDoubleTimer(int doubleTimer)
        {
            base.SetPropertyValueInternal(DoubleTimer, doubleTimer);
        }

        internal void SetRepeatTimer(int repeatTimer)
        {
            base.SetPropertyValueInternal(RepeatTimer, repeatTimer);
        }

        internal void SetStuckTimer(int stuckTimer)
        {
            base.SetPropertyValueInternal(StuckTimer, stuckTimer);
        }

        /// <summary>
        /// Switch setters do not change EventFilter; the mask is rebuilt from these values in
        /// StartSaveConfiguration.
        /// </summary>
        internal void SetEnableButtonReleasedEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableButtonReleasedEvent, enable);
        }

        internal void SetEnableButtonPressedEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableButtonPressedEvent, enable);
        }

        internal void SetEnableShortPressEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableShortPressEvent, enable);
        }

        internal void SetEnableDoublePressEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableDoublePressEvent, enable);
        }

        internal void SetEnableLongPressStartEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableLongPressStartEvent, enable);
        }

        internal void SetEnableLongPressRepeatEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableLongPressRepeatEvent, enable);
        }

        internal void SetEnableLongPressStopEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableLongPressStopEvent, enable);
        }

        internal void SetEnableButtonStuckFreeEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableButtonStuckFreeEvent, enable);
        }
        #endregion

    }
}
