/*
 * Holds four numeric settings for live DALI input instances: poll rate, event priority, event
 * filter and resolution. Each is a change-notifying property backed by a private field. Each Set*
 * method first writes the value into the device configuration, cast to
 * DaliStdInputInstanceConfiguration, and then assigns the matching property, which keeps the
 * stored configuration and the live property in step. The constructor only forwards its arguments
 * to DaliStdInputLiveDevice. The derived input types in this namespace assign their own
 * DeviceConfiguration.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dali.Topology.LiveDevices;
using Torverex.Contracts.Internal.Environment.IO;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using System.Drawing.Text;

namespace Torverex.Devices.Internal.Dali.Input.Topology
{
    internal class DaliLiveInputInstance : DaliStdInputLiveDevice, ILiveDaliInputInstance
    {
        /// <summary>
        /// All four backing fields start at zero until a setter or Set* method assigns them.
        /// </summary>
        private int _valuePollRate;
        private int _eventPriority;
        private int _eventFilter;
        private int _resolution;

        public int ValuePollRateInSeconds
        {
            get => this._valuePollRate;
            set
            {
                // Assigning an equal value returns early, so NotifyPropertyChanged fires only on a
                // real change. The other three properties follow the same pattern.
                if (this._valuePollRate == value)
                {
                    return;
                }

                this._valuePollRate = value;
                this.NotifyPropertyChanged();
            }
        }

        public int EventPriority
        {
            get => this._eventPriority;
            set
            {
                if (this._eventPriority == value)
                {
                    return;
                }

                this._eventPriority = value;
                this.NotifyPropertyChanged();
            }
        }

        public int EventFilter
        {
            get => this._eventFilter;
            set
            {
                if (this._eventFilter == value)
                {
                    return;
                }

                this._eventFilter = value;
                this.NotifyPropertyChanged();
            }
        }

        public int Resolution
        {
            get => this._resolution;
            set
            {
                if (this._resolution == value)
                {
                    return;
                }

                this._resolution = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The configuration is written before the live property. If the cast or the configuration
        /// call throws, the property below is not updated.
        /// </summary>
        public void SetValuePollRateInSeconds(int value)
        {
            ((DaliStdInputInstanceConfiguration)this.DeviceConfiguration).SetValuePollRateInSeconds(value);
            this.ValuePollRateInSeconds = value;
        }

        public void SetEventPriority(int value)
        {
            ((DaliStdInputInstanceConfiguration)this.DeviceConfiguration).SetEventPriority(value);
            this.EventPriority = value;
        }

        /// <summary>
        /// This is the only virtual Set* method here, so a derived input type can change how the
        /// event filter is stored.
        /// </summary>
        public virtual void SetEventFilter(int value)
        {
            ((DaliStdInputInstanceConfiguration)this.DeviceConfiguration).SetEventFilter(value);
            this.EventFilter = value;
        }

        public void SetResolution(int value)
        {
            ((DaliStdInputInstanceConfiguration)this.DeviceConfiguration).SetResolution(value);
            this.Resolution = value;
        }

        /// <summary>
        /// Does no setup of its own, so the numeric properties keep their zero defaults.
        /// </summary>
        public DaliLiveInputInstance(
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
        }
    }
}
