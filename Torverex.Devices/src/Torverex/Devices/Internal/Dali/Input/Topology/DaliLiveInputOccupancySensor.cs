/*
 * Extends the live DALI input instance with occupancy-sensor settings. Five event-enable flags are
 * stored as individual bits of the inherited EventFilter, and deadtime, report and hold timers are
 * kept in change-notifying fields. Each Set* method writes the value to the device configuration,
 * cast to DaliStdInputOccupationSensorConfiguration, before it updates the matching live property.
 * The constructor installs that configuration type, and the casts in the Set* methods depend on
 * it.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Contracts.Internal.Environment.IO;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using System.Drawing.Text;
using Torverex.Dali;

namespace Torverex.Devices.Internal.Dali.Input.Topology
{
    internal sealed class DaliLiveInputOccupancySensor : DaliLiveInputInstance, ILiveDaliInputOccupancySensor
    {
        /// <summary>
        /// Deadtime is a double, while the report and hold timers are ints. All three start at
        /// zero.
        /// </summary>
        private double _deadtimeTimer;
        private int _holdTimer;
        private int _reportTimer;

        // eo, ev, er, em, no
        public bool EnableOccupiedEvent
        {
            // Bit 0 of EventFilter holds the occupied flag. Bits 1 to 4 hold vacant, repeat,
            // movement and no-movement, in the order of the properties below.
            get => DaliGeneric.IsBitSet(this.EventFilter, 0);
            // This flag has no field of its own. The setter rebuilds the whole filter and assigns
            // EventFilter, so the change notification comes from the EventFilter setter. That
            // notification is skipped when the rebuilt filter equals the current one.
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                0,
                value);
        }

        public bool EnableVacantEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 1);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                1,
                value);
        }

        public bool EnableRepeatEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 2);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                2,
                value);
        }

        public bool EnableMovementEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 3);
            // Bit 3 is the place worth 8 in EventFilter.
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                3,
                value);
        }

        public bool EnableNoMovementEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 4);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                4,
                value);
        }

        public double DeadtimeTimer
        {
            get => this._deadtimeTimer;
            set
            {
                // The comparison is exact, so any differing double, however small the difference,
                // is stored and raises a notification.
                if (this._deadtimeTimer == value)
                {
                    return;
                }

                this._deadtimeTimer = value;
                this.NotifyPropertyChanged();
            }
        }

        public int ReportTimer
        {
            get => this._reportTimer;
            set
            {
                if (this._reportTimer == value)
                {
                    return;
                }

                this._reportTimer = value;
                this.NotifyPropertyChanged();
            }
        }

        public int HoldTimer
        {
            get => this._holdTimer;
            set
            {
                if (this._holdTimer == value)
                {
                    return;
                }

                this._holdTimer = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The timer setters write the configuration first and then the live property, the same
        /// order as the inherited Set* methods.
        /// </summary>
        public void SetDeadtimeTimer(double value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetDeadtimeTimer(value);
            this.DeadtimeTimer = value;
        }

        public void SetReportTimer(int value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetReportTimer(value);
            this.ReportTimer = value;
        }

        public void SetHoldTimer(int value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetHoldTimer(value);
            this.HoldTimer = value;
        }

        /// <summary>
        /// The live update goes through the bit property, so only bit 0 of EventFilter changes. The
        /// configuration is updated through its own flag method, and the inherited SetEventFilter
        /// is not called.
        /// </summary>
        public void SetEnableOccupiedEvent(bool value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetEnableOccupiedEvent(value);
            this.EnableOccupiedEvent = value;
        }

        public void SetEnableVacantEvent(bool value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetEnableVacantEvent(value);
            this.EnableVacantEvent = value;
        }

        public void SetEnableRepeatEvent(bool value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetEnableRepeatEvent(value);
            this.EnableRepeatEvent = value;
        }

        public void SetEnableMovementEvent(bool value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetEnableMovementEvent(value);
            this.EnableMovementEvent = value;
        }

        /// <summary>
        /// Follows the same order as the other flag setters: configuration first, then bit 4 of the
        /// live filter.
        /// </summary>
        public void SetEnableNoMovementEvent(bool value)
        {
            ((DaliStdInputOccupationSensorConfiguration)this.DeviceConfiguration).SetEnableNoMovementEvent(value);
            this.EnableNoMovementEvent = value;
        }

        public DaliLiveInputOccupancySensor(
            IDevicesManager devicesManager,
            ILiveDaliDevice parentDevice,
            DaliDeviceAddress deviceAddress,
            IDaliLineEngine daliLineEngine,
            ISystemDeviceType systemDeviceType,
            StringPropertyDescriptor nodeData,
            bool isSupervisedDevice) : base(
                devicesManager,
                parentDevice,
                deviceAddress,
                daliLineEngine,
                systemDeviceType,
                nodeData,
                isSupervisedDevice)
        {
            // Replaces the configuration left by the base chain. Every Set* method in this class
            // casts DeviceConfiguration to this type, and the inherited ones cast it to
            // DaliStdInputInstanceConfiguration.
            this.DeviceConfiguration = new DaliStdInputOccupationSensorConfiguration(
                this,
                this.CreateDefaultName(),
                nodeData);
        }
    }
}
