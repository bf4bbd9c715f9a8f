/*
 * Abstract base for live DALI standard inputs: it passes the device identity to LiveDaliDevice and
 * declares the LiveValueChanged event with a private raiser, leaving DeviceConfiguration to
 * derived constructors.
 */
using System;

using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
    internal abstract class LiveDaliStdInput : LiveDaliDevice, ILiveDaliInput
    {
        /// <summary>
        /// nameProperty is not passed to the base; a derived class such as LiveDaliStdInputDevice
        /// hands it to the configuration it creates.
        /// </summary>
        internal LiveDaliStdInput( IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision )
            : base( owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, isCollision ) { }

        #region Public Events

        public event EventHandler LiveValueChanged;

        #endregion

        #region Private Methods

        private void FireLiveValueChanged( EventArgs e ) { if ( LiveValueChanged != null ) LiveValueChanged( this, e ); }

        #endregion
    }
}
