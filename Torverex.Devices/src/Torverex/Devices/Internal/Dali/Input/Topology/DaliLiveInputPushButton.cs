/*
 * Keeps the live state of a DALI push-button input: eight enable flags stored as single bits of
 * the inherited EventFilter mask, and four timer values held in private fields. Each Set method
 * writes the value into the DaliStdInputPushButtonConfiguration installed by the constructor, then
 * assigns the matching property. The flag properties have no field of their own; they read and
 * rewrite EventFilter, so when a change is noticed depends on EventFilter's setter. The timer
 * properties raise NotifyPropertyChanged only when the value differs. Every Set method casts
 * DeviceConfiguration, so it must still hold the object made in the constructor.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Contracts.Internal.Environment.IO;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Internal.Dali.Input.Topology
{
    /// <summary>
    /// Push button input: eight event enable flags in bits 0 to 7 of EventFilter, plus short,
    /// double, repeat and stuck timers.
    /// </summary>
    internal sealed class DaliLiveInputPushButton : DaliLiveInputInstance, ILiveDaliInputPushButton
    {
        /// <summary>
        /// Nothing here limits the timer range; any int passed in, negative included, is stored and
        /// compared as given.
        /// </summary>
        private int _shortTimer;
        private int _doubleTimer;
        private int _repeatTimer;
        private int _stuckTimer;

        /// <summary>
        /// Bit 0. The order of the bits is fixed: released, pressed, short press, double press,
        /// long press start, long press repeat, long press stop, stuck/free.
        /// </summary>
        public bool EnableButtonReleasedEvent
        {
            // The flag is derived from the mask on every read, so a change to EventFilter made
            // elsewhere shows up here at once; a mask of 0b00000001 reads true.
            get => DaliGeneric.IsBitSet(this.EventFilter, 0);
            // A read-modify-write of the shared mask; two flags changed together cause two
            // separate saves.
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                0,
                value);
        }

        /// <summary>
        /// With a mask of 0b00000010 this reads true while EnableButtonReleasedEvent reads false.
        /// </summary>
        public bool EnableButtonPressedEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 1);
            // Only bit 1 is rewritten; setting false on 0b00000011 leaves 0b00000001, with bit 0
            // kept as it was.
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                1,
                value);
        }

        public bool EnableShortPressEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 2);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                2,
                value);
        }

        public bool EnableDoublePressEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 3);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                3,
                value);
        }

        /// <summary>
        /// Bits 4 to 6 cover the three long-press phases; enabling all three on an empty mask gives
        /// 0b01110000, which is 112.
        /// </summary>
        public bool EnableLongPressStartEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 4);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                4,
                value);
        }

        public bool EnableLongPressRepeatEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 5);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                5,
                value);
        }

        public bool EnableLongPressStopEvent
        {
            get => DaliGeneric.IsBitSet(this.EventFilter, 6);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                6,
                value);
        }

        /// <summary>
        /// Bit 7 is the highest bit used here; when all eight flags are set the mask is 255.
        /// </summary>
        public bool EnableButtonStuckFreeEvent
        {
            // Alone, this bit gives a mask of 128.
            get => DaliGeneric.IsBitSet(this.EventFilter, 7);
            set => this.EventFilter = DaliGeneric.SetBit(
                this.EventFilter,
                7,
                value);
        }

        /// <summary>
        /// Assigning this property directly does not reach the configuration; only SetShortTimer
        /// updates both.
        /// </summary>
        public int ShortTimer
        {
            get => this._shortTimer;
            set
            {
                // An equal value returns early, so setting 300 twice raises one notification.
                if (this._shortTimer == value)
                {
                    return;
                }

                this._shortTimer = value;
                // Raised after the field holds the new value, so a handler reading ShortTimer sees
                // it.
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Follows the same equal-value check as ShortTimer; assigning it directly leaves the
        /// configuration unchanged.
        /// </summary>
        public int DoubleTimer
        {
            get => this._doubleTimer;
            set
            {
                if (this._doubleTimer == value)
                {
                    return;
                }

                this._doubleTimer = value;
                this.NotifyPropertyChanged();
            }
        }

        public int RepeatTimer
        {
            get => this._repeatTimer;
            set
            {
                if (this._repeatTimer == value)
                {
                    return;
                }

                this._repeatTimer = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Like the other timers, it is not read back from the configuration by this class.
        /// </summary>
        public int StuckTimer
        {
            get => this._stuckTimer;
            set
            {
                if (this._stuckTimer == value)
                {
                    return;
                }

                this._stuckTimer = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The configuration value is assigned first, and the save triggered by the live setter
        /// follows it.
        /// </summary>
        public void SetShortTimer(int value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetShortTimer(value);
            // If the cast throws InvalidCastException, the live ShortTimer is not reached and
            // keeps its old value.
            this.ShortTimer = value;
        }

        /// <summary>
        /// Same order as SetShortTimer: configuration first, live value second.
        /// </summary>
        public void SetDoubleTimer(int value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetDoubleTimer(value);
            this.DoubleTimer = value;
        }

        public void SetRepeatTimer(int value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetRepeatTimer(value);
            this.RepeatTimer = value;
        }

        public void SetStuckTimer(int value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetStuckTimer(value);
            this.StuckTimer = value;
        }

        /// <summary>
        /// The configuration flag and the EventFilter bit are written separately, and this method
        /// keeps them aligned; if only the property is set, the configuration is left unchanged.
        /// </summary>
        public void SetEnableButtonReleasedEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableButtonReleasedEvent(value);
            // The live side goes through EventFilter, so when bit 0 already matches the value, the
            // mask written back is the same as before even though the configuration call still
            // ran.
            this.EnableButtonReleasedEvent = value;
        }

        public void SetEnableButtonPressedEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableButtonPressedEvent(value);
            this.EnableButtonPressedEvent = value;
        }

        public void SetEnableShortPressEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableShortPressEvent(value);
            this.EnableShortPressEvent = value;
        }

        public void SetEnableDoublePressEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableDoublePressEvent(value);
            // Rewrites only bit 3 of the live mask, after the configuration flag is set.
            this.EnableDoublePressEvent = value;
        }

        public void SetEnableLongPressStartEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableLongPressStartEvent(value);
            this.EnableLongPressStartEvent = value;
        }

        public void SetEnableLongPressRepeatEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableLongPressRepeatEvent(value);
            this.EnableLongPressRepeatEvent = value;
        }

        public void SetEnableLongPressStopEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableLongPressStopEvent(value);
            this.EnableLongPressStopEvent = value;
        }

        public void SetEnableButtonStuckFreeEvent(bool value)
        {
            ((DaliStdInputPushButtonConfiguration)this.DeviceConfiguration).SetEnableButtonStuckFreeEvent(value);
            // Last of the eight flag setters; together with the others it can bring the live mask
            // to any value from 0 to 255.
            this.EnableButtonStuckFreeEvent = value;
        }

        /// <summary>
        /// Every argument passes unchanged to the base constructor; nodeData also feeds the
        /// configuration together with the name from CreateDefaultName.
        /// </summary>
        public DaliLiveInputPushButton(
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
            // Assigned after the base constructor, replacing any configuration set there; every
            // cast in this class relies on this type.
            this.DeviceConfiguration = new DaliStdInputPushButtonConfiguration(
                this,
                this.CreateDefaultName(),
                nodeData);
        }
    }
}
