/*
 * Holds the live state of a DALI light sensor input next to its configuration object. Each Set
 * method first writes the value into the DaliStdInputLightSensorConfiguration that the constructor
 * installs, then assigns the matching property. That property's setter raises
 * NotifyPropertyChanged only when the stored value differs. Assigning a property directly changes
 * only the live field and its notification, leaving the configuration as it was. The Set methods
 * depend on DeviceConfiguration still holding the constructor's object; any other type makes their
 * casts throw InvalidCastException.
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

namespace Torverex.Devices.Internal.Dali.Input.Topology
{
    /// <summary>
    /// Light sensor input: adds hysteresis, minimum hysteresis, deadtime and report timers to the
    /// shared input settings.
    /// </summary>
    internal sealed class DaliLiveInputLightSensor : DaliLiveInputInstance, ILiveDaliInputLightSensor
    {
        /// <summary>
        /// These fields start at 0 and this constructor does not load them from the configuration,
        /// so they only change through the four properties.
        /// </summary>
        private int _hysteresis;
        private int _hysteresisMin;
        private double _deadtimeTimer;
        private int _reportTimer;

        public int Hysteresis
        {
            get => this._hysteresis;
            set
            {
                // Assigning the value already held returns early; setting 5 twice in a row raises
                // one notification, not two.
                if (this._hysteresis == value)
                {
                    return;
                }

                this._hysteresis = value;
                // Raised after the field is updated, so a handler that reads Hysteresis sees the
                // new value.
                this.NotifyPropertyChanged();
            }
        }

        public int HysteresisMin
        {
            get => this._hysteresisMin;
            set
            {
                if (this._hysteresisMin == value)
                {
                    return;
                }

                this._hysteresisMin = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The deadtime is a double compared with ==, so only an exactly equal value skips the
        /// save.
        /// </summary>
        public double DeadtimeTimer
        {
            get => this._deadtimeTimer;
            set
            {
                if (this._deadtimeTimer == value)
                {
                    return;
                }

                this._deadtimeTimer = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// An int, unlike the double DeadtimeTimer, so the equality check here is exact for every
        /// value.
        /// </summary>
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

        /// <summary>
        /// The configuration is updated even when the live value is unchanged and no save follows.
        /// </summary>
        public void SetHysteresis(int value)
        {
            ((DaliStdInputLightSensorConfiguration)this.DeviceConfiguration).SetHysteresis(value);
            // The configuration is written before the live property; if the cast or the
            // configuration call throws, Hysteresis keeps its old value.
            this.Hysteresis = value;
        }

        public void SetHysteresisMin(int value)
        {
            ((DaliStdInputLightSensorConfiguration)this.DeviceConfiguration).SetHysteresisMin(value);
            this.HysteresisMin = value;
        }

        public void SetDeadtimeTimer(double value)
        {
            ((DaliStdInputLightSensorConfiguration)this.DeviceConfiguration).SetDeadtimeTimer(value);
            this.DeadtimeTimer = value;
        }

        public void SetReportTimer(int value)
        {
            ((DaliStdInputLightSensorConfiguration)this.DeviceConfiguration).SetReportTimer(value);
            this.ReportTimer = value;
        }

        /// <summary>
        /// Every argument passes unchanged to the base constructor, and nodeData is also handed to
        /// the new configuration.
        /// </summary>
        public DaliLiveInputLightSensor(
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
            // Replaces whatever configuration the base constructor set; the casts in the Set
            // methods depend on this type.
            this.DeviceConfiguration = new DaliStdInputLightSensorConfiguration(
                this,
                this.CreateDefaultName(),
                nodeData);
        }
    }
}
