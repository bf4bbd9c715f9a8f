/*
 * Represents a live absolute-type DALI standard input with three live settings: mode, deadtime
 * timer and report timer. Each setter stores a new value and calls FireLivePropertyChanged,
 * skipping the call when the value is unchanged. The Set methods first write the same value into
 * the DaliStdInputAbsoluteConfiguration created in the constructor and then update the live
 * property.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
    internal sealed class LiveDaliStdInputAbsolute : LiveDaliStdInputInstance, ILiveDaliInputAbsolute
    {
        public LiveDaliStdInputAbsolute( IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision )
            : base( owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision )
        {
            // The configuration holds the stored values; it is built with this input, an initial
            // name and the name property descriptor.
            DeviceConfiguration = new DaliStdInputAbsoluteConfiguration( this, CreateInitialName(), nameProperty );
        }

        #region Public Properties

        private DaliStdInputAbsoluteMode _mode;
        public DaliStdInputAbsoluteMode Mode
        {
            get { return _mode; }
            set
            {
                if ( _mode == value ) return;
                _mode = value;

                FireLivePropertyChanged();
            }
        }

        private double _deadtimeTimer;
        public double DeadtimeTimer
        {
            get { return _deadtimeTimer; }
            set
            {
                // This is an exact double comparison, and NaN never equals itself, so assigning
                // NaN raises the notification on every assignment.
                if ( _deadtimeTimer == value ) return;
                _deadtimeTimer = value;

                FireLivePropertyChanged();
            }
        }

        private int _reportTimer;
        public int ReportTimer
        {
            get { return _reportTimer; }
            set
            {
                if ( _reportTimer == value ) return;
                _reportTimer = value;

                FireLivePropertyChanged();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The configuration is written before the live property, so anything reacting to
        /// FireLivePropertyChanged can already read the stored value. A repeated value still
        /// reaches the configuration but triggers no live notification here.
        /// </summary>
        public void SetMode( DaliStdInputAbsoluteMode value ) { ( ( DaliStdInputAbsoluteConfiguration )DeviceConfiguration ).SetMode( value ); Mode = value; }
        public void SetDeadtimeTimer( double value ) { ( ( DaliStdInputAbsoluteConfiguration )DeviceConfiguration ).SetDeadtimeTimer( value ); DeadtimeTimer = value; }
        public void SetReportTimer( int value ) { ( ( DaliStdInputAbsoluteConfiguration )DeviceConfiguration ).SetReportTimer( value ); ReportTimer = value; }

        #endregion
    }
}
