/*
 * Live device for a standard input device that also carries memory bank contents as a string and a
 * GTIN as an unsigned 64-bit number. SetValueMemoryBanks and SetValueGtin each write their value
 * to the DaliStdInputDeviceConfiguration first. They then write it to the live property, which
 * raises LivePropertyChanged only when the value differs. The configuration is built in the
 * constructor with the default name once the base constructors have run.
 */
using Torverex.Contracts.Internal.Commands;
using Torverex.Contracts.Internal.CommandScheduling;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.LogAndError;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Devices.Interfaces.Dali.Topology.LiveDevices
{
    internal sealed class DaliStdInputDeviceLiveDevice : DaliStdInputLiveDevice, ILiveDaliInputDevice
    {
        #region Fields

        private string _valueMemoryBanks;
        private ulong _valueGtin;

        #endregion
        #region Constructor
        public DaliStdInputDeviceLiveDevice(IDevicesManager deviceManager, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType,
                                  StringPropertyDescriptor nameProperty, bool isCollision)
            : base(deviceManager, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision)
        {
            // Start as empty text and zero, so the getters return those before any value is set.
            _valueMemoryBanks = string.Empty;
            _valueGtin = 0;

            DeviceConfiguration = new DaliStdInputDeviceConfiguration(this, CreateDefaultName(), nameProperty);
        }
        #endregion
        #region Property
        public string ValueMemoryBanks
        {
            get { return _valueMemoryBanks; }

            set
            {
                // String equality compares by value, so setting equal text raises nothing.
                if (_valueMemoryBanks == value) { return; }
                _valueMemoryBanks = value;
                NotifyPropertyChanged();
            }
        }

        public ulong ValueGtin
        {
            get { return _valueGtin; }

            set
            {
                if (_valueGtin == value) { return; }
                _valueGtin = value;
                NotifyPropertyChanged();
            }
        }
        #endregion
        #region Methods
        public void SetValueMemoryBanks(string value)
        {
            ((DaliStdInputDeviceConfiguration)DeviceConfiguration).SetMemoryBanks(value);
            // Runs after the configuration write, so LivePropertyChanged subscribers see the
            // configuration already updated.
            ValueMemoryBanks = value;
        }

        public void SetValueGtin(ulong value)
        {
            ((DaliStdInputDeviceConfiguration)DeviceConfiguration).SetGtin(value);
            // Same order as for memory banks: configuration first, then the live value and its
            // notification.
            ValueGtin = value;
        }
        #endregion
    }
}
