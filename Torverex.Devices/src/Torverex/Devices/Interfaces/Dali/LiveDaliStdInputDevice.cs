/*
 * Represents a live DALI standard input device that holds two live values, the memory bank text
 * and a GTIN, each mirrored into a DaliStdInputDeviceConfiguration. The Set methods write the
 * configuration first and then the live property, whose setter calls FireLivePropertyChanged only
 * when the value differs.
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
    internal sealed class LiveDaliStdInputDevice : LiveDaliStdInput, ILiveDaliInputDevice
    {
        public LiveDaliStdInputDevice( IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision )
            : base( owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision )
        {
            // The backing fields start at an empty string and zero, so a first
            // SetValueMemoryBanks("") or SetValueGtin(0) stores into the configuration but raises
            // no live notification.
            _valueMemoryBanks = string.Empty;
            _valueGtin = 0;

            DeviceConfiguration = new DaliStdInputDeviceConfiguration( this, CreateInitialName(), nameProperty );
        }

        #region Public Properties

        private string _valueMemoryBanks;
        public string ValueMemoryBanks
        {
            get { return _valueMemoryBanks; }
            set
            {
                // String equality here compares contents, so assigning an equal but distinct
                // string instance does not notify, while switching between empty and null does.
                if ( _valueMemoryBanks == value ) return;
                _valueMemoryBanks = value;

                FireLivePropertyChanged();
            }
        }

        private ulong _valueGtin;
        public ulong ValueGtin
        {
            get { return _valueGtin; }
            set
            {
                if ( _valueGtin == value ) return;
                _valueGtin = value;

                FireLivePropertyChanged();
            }
        }

        #endregion

        #region Public Methods

        public void SetValueMemoryBanks( string value ) { ( ( DaliStdInputDeviceConfiguration )DeviceConfiguration ).SetValueMemoryBanks( value ); ValueMemoryBanks = value; }
        public void SetValueGtin( ulong value ) { ( ( DaliStdInputDeviceConfiguration )DeviceConfiguration ).SetValueGtin( value ); ValueGtin = value; }

        #endregion
    }
}
