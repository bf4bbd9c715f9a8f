using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;

namespace Torverex.Devices.Interfaces.Dali.Topology.LiveDevices
{
    /// <summary>
    /// Base of the live DALI devices: the live device with a typed identifier, plus the helpers
    /// the DALI devices call to set their bus interfaces and to report a new name.
    /// </summary>
    internal abstract class DaliLiveBaseDevice<TIdentifierType> : LiveDevice<TIdentifierType>
    {
        #region Constructors

        protected DaliLiveBaseDevice(IDevicesManager deviceManager, LiveDeviceType deviceType)
            : base(deviceManager, deviceType)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the bus interfaces of this device with the given ones, in their order.
        /// </summary>
        protected void InitializeBusInterfaces(IEnumerable<ILiveBusInterface> busInterfaces)
        {
            SetInterfaces(busInterfaces);
        }

        /// <summary>
        /// Reports a change of the device name to the DeviceNameChanged listeners.
        /// </summary>
        protected void NotifyPropertyChanged(ValueChangedEventArgs<string> args)
        {
            OnDeviceNameChanged(args);
        }

        #endregion
    }
}
