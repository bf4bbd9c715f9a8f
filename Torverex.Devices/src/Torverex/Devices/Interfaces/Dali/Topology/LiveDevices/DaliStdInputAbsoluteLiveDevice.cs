/*
 * Live device for a standard input instance whose mode, dead time timer and report timer are
 * mirrored into a DaliStdInputAbsoluteConfiguration. Each Set method writes the value to the
 * configuration first and then to the matching live property. That property's setter raises
 * LivePropertyChanged only if the value differs. So the configuration is written on every call,
 * while subscribers hear only about real changes.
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
using Torverex.Devices.Internal.Dali.Input.Topology;

namespace Torverex.Devices.Interfaces.Dali.Topology.LiveDevices
{
    internal sealed class DaliStdInputAbsoluteLiveDevice : DaliLiveInputInstance, ILiveDaliInputAbsolute
    {
        #region Fields
        /// <summary>
        /// These back the three live properties and hold their type defaults until a Set method
        /// runs.
        /// </summary>
        private DaliStdInputAbsoluteMode _mode;
        private double _deadTimeTimer;
        private int _reportTimer;
        #endregion

        #region Constructor
        public DaliStdInputAbsoluteLiveDevice(IDevicesManager deviceManager, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType,
                                  StringPropertyDescriptor nameProperty, bool isCollision)
            : base(deviceManager, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision)
        {
            // Assigned here because the base classes leave DeviceConfiguration unset, and the
            // status and name updates cast it and write to it.
            DeviceConfiguration = new DaliStdInputAbsoluteConfiguration(this, CreateDefaultName(), nameProperty);
        }
        #endregion

        #region Property
        public DaliStdInputAbsoluteMode Mode
        {
            get { return _mode; }

            set
            {
                if (_mode == value) { return; }
                _mode = value;
                NotifyPropertyChanged();
            }
        }

        public double DeadTimeTimer
        {
            get { return _deadTimeTimer; }

            set
            {
                // Exact comparison: a value that differs only by rounding still counts as a change
                // and raises a notification.
                if (_deadTimeTimer == value) { return; }
                _deadTimeTimer = value;
                NotifyPropertyChanged();
            }
        }

        public int ReportTimer
        {
            get { return _reportTimer; }

            set
            {
                if (_reportTimer == value) { return; }
                _reportTimer = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region Methods
        public void SetMode(Contracts.Internal.Interfaces.Dali.DaliStdInputAbsoluteMode value)
        {
            ((DaliStdInputAbsoluteConfiguration)DeviceConfiguration).SetMode(value);
            // Runs after the configuration write, so subscribers notified by this setter already
            // find the new mode in the configuration.
            Mode = value;
        }

        public void SetDeadtimeTimer(double value)
        {
            ((DaliStdInputAbsoluteConfiguration)DeviceConfiguration).SetDeadtimeTimer(value);
            DeadTimeTimer = value;
        }

        public void SetReportTimer(int value)
        {
            ((DaliStdInputAbsoluteConfiguration)DeviceConfiguration).SetReportTimer(value);
            ReportTimer = value;
        }
        #endregion
    }
}
