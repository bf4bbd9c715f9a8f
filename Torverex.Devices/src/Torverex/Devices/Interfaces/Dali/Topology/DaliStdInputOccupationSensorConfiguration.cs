/*
 * Configuration for a DALI occupancy-sensor input instance. Besides dead-time, report and hold
 * timers, it holds five boolean event switches, each set through an internal setter. When a save
 * starts and any switch is dirty, the switches are folded into a bit mask written to the inherited
 * EventFilter property, and their dirty flags are cleared.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Base.Devices;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public class DaliStdInputOccupationSensorConfiguration : DaliStdInputInstanceConfiguration
    {
        readonly ILiveDaliInputOccupancySensor thisConfigurable;

        /// <summary>
        /// The base constructors register the instance-level properties, including EventFilter,
        /// before the timers and switches here.
        /// </summary>
        internal DaliStdInputOccupationSensorConfiguration(ILiveDaliInputOccupancySensor configurable, string category, StringPropertyDescriptor label) : base(configurable, category, label)
        {
            this.thisConfigurable = configurable;

            this.RegisterProperty(DeadtimeTimer);
            this.RegisterProperty(ReportTimer);
            this.RegisterProperty(HoldTimer);
            this.RegisterProperty(EnableOccupiedEvent);
            this.RegisterProperty(EnableVacantEvent);
            this.RegisterProperty(EnableRepeatEvent);
            this.RegisterProperty(EnableMovementEvent);
            this.RegisterProperty(EnableNoMovementEvent);
        }

        public static readonly DoublePropertyDescriptor DeadtimeTimer =
           new DoublePropertyDescriptor("deadtimeTimer", PropertyAccess.R, false, "", 1.5, 0, 12.75);

        public static readonly IntPropertyDescriptor ReportTimer =
           new IntPropertyDescriptor("reportTimer", PropertyAccess.R, false, "", 30, 1, 255); // in 500ms

        /// <summary>
        /// This uses the same 1..255 range at 500 ms per unit as ReportTimer, so 30 gives 15 s and
        /// 255 gives 127.5 s.
        /// </summary>
        public static readonly IntPropertyDescriptor HoldTimer =
           new IntPropertyDescriptor("holdTimer", PropertyAccess.R, false, "", 30, 1, 255); // in 500ms

        public static readonly PropertyDescriptor<bool> EnableOccupiedEvent =
            new PropertyDescriptor<bool>("enableOccupiedEvent", PropertyAccess.R, false, "processOccupiedEvent", false); 

        public static readonly PropertyDescriptor<bool> EnableVacantEvent =
            new PropertyDescriptor<bool>("enableVacantEvent", PropertyAccess.R, false, "processVacantEvent", false);

        public static readonly PropertyDescriptor<bool> EnableRepeatEvent =
           new PropertyDescriptor<bool>("enableRepeatEvent", PropertyAccess.R, false, "processRepeatEvent", false); 

        public static readonly PropertyDescriptor<bool> EnableMovementEvent =
           new PropertyDescriptor<bool>("enableMovementEvent", PropertyAccess.R, false, "processRepeatEvent", false);

        public static readonly PropertyDescriptor<bool> EnableNoMovementEvent =
           new PropertyDescriptor<bool>("enableNoMovementEvent", PropertyAccess.R, false, "processNoMovementEvent", false);

        /// <summary>
        /// The base save runs first. Then, only for a non-null configurable and only if at least
        /// one event switch is dirty, EventFilter is recomputed. With no dirty switch, EventFilter
        /// keeps whatever value it already held.
        /// </summary>
        public override void StartSaveConfiguration()
        {
            base.StartSaveConfiguration();

            // A null configurable skips the mask entirely, leaving the switches dirty for a later
            // save.
            if (this.thisConfigurable != null)
            {
                // Any single dirty switch triggers a rebuild from all five current values, not
                // just the changed one.
                if (this.IsPropertyDirty(EnableOccupiedEvent) || this.IsPropertyDirty(EnableVacantEvent) || this.IsPropertyDirty(EnableRepeatEvent) || this.IsPropertyDirty(EnableMovementEvent) || this.IsPropertyDirty(EnableNoMovementEvent))
                {
                    // Each switch adds a distinct power of two (1, 2, 4, 8, 0x10), so the sums
                    // never carry and act as a bitwise OR. For example, occupied and repeat on
                    // give 1 + 4 = 5, all five on give 0x1F = 31, and all off give 0.
                    int prop = 0x0;
                    prop += this.GetPropertyValue(EnableOccupiedEvent) ? 1 : 0;
                    prop += this.GetPropertyValue(EnableVacantEvent) ? 2 : 0;
                    prop += this.GetPropertyValue(EnableRepeatEvent) ? 4 : 0;
                    prop += this.GetPropertyValue(EnableMovementEvent) ? 8 : 0;
                    prop += this.GetPropertyValue(EnableNoMovementEvent) ? 0x10 : 0;
                    // The mask only reaches bit 0x10, so this replaces the 0xFFFFFF initial filter
                    // with a value below 0x20. The base save has already run, so anything it read
                    // from EventFilter was the previous value.
                    base.SetPropertyValueInternal(EventFilter, prop);

                    // Clearing the flags means the next save skips the rebuild unless a switch
                    // becomes dirty again in between.
                    this.SetIsPropertyDirty(EnableOccupiedEvent, false);
                    this.SetIsPropertyDirty(EnableVacantEvent, false);
                    this.SetIsPropertyDirty(EnableRepeatEvent, false);
                    this.SetIsPropertyDirty(EnableMovementEvent, false);
                    this.SetIsPropertyDirty(EnableNoMovementEvent, false);
                }
            }
        }

        #region property setters
        internal void SetDeadtimeTimer(double deadtimeTimer)
        {
            base.SetPropertyValueInternal(DeadtimeTimer, deadtimeTimer); // Min. time between 2 consecutive event messages in 100ms/Bit (0d .. 12.7s)
        }

        internal void SetReportTimer(int reportTimer)
        {
            base.SetPropertyValueInternal(ReportTimer, reportTimer); // how often the event will be reported in 500ms/Bit (0-128s)
        }

        internal void SetHoldTimer(int holdTimer)
        {
            base.SetPropertyValueInternal(HoldTimer, holdTimer); // wait beffore reporting vacant state
        }

        /// <summary>
        /// These switch setters do not touch EventFilter themselves; it is rebuilt from the
        /// switches in StartSaveConfiguration.
        /// </summary>
        internal void SetEnableOccupiedEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableOccupiedEvent, enable);
        }

        internal void SetEnableVacantEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableVacantEvent, enable);
        }

        internal void SetEnableRepeatEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableRepeatEvent, enable);
        }

        internal void SetEnableMovementEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableMovementEvent, enable);
        }

        internal void SetEnableNoMovementEvent(bool enable)
        {
            base.SetPropertyValueInternal(EnableNoMovementEvent, enable);
        }
        #endregion

    }
}
