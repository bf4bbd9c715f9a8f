using System;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;


namespace Torverex.Devices.Interfaces.EBus
{
    /// <summary>
    /// Abstract base class for eBus interfaces.
    /// </summary>
    public abstract class EBusInterface: Torverex.Devices.Contracts.Internal.Interfaces.EBus.IEBusInterface
    {
        ISystemDevice systemDevice;

        public ISystemDevice Device
        {
            // Set once in the constructor and never replaced, so subclasses see the same system
            // device for the object's lifetime.
            get { return systemDevice; }
        }

        ILiveDevice liveDevice;

        public ILiveDevice LiveInterface
        {
            get { return liveDevice; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EBusInterface" /> class.
        /// </summary>
        protected EBusInterface(ISystemDevice systemDevice, ILiveDevice liveInterface)
        {
            this.systemDevice = systemDevice;
            this.liveDevice = liveInterface;
        }

        /// <summary>
        /// Occurs when eBus data has been received from the eBus network.
        /// </summary>
        public event EventHandler<EBusDataReceivedEventArgs> EBusDataReceived;

        /// <summary>
        /// Raised with EventArgs.Empty; handlers must query GetConnectedDevices to learn what
        /// changed.
        /// </summary>
        public event EventHandler BusChanged;
        
        /// <summary>
        /// Subclasses decide when to call OnBusChanged; the repository treats every raise as a
        /// prompt to re-diff the whole device list.
        /// </summary>
        public abstract void UpdateBusStatus();

        /// <summary>
        /// Gets a read-only collection of all the devices currently connected to the network.
        /// </summary>
        /// <returns>The list of connected devices.</returns>
        public abstract ReadOnlyCollection<IEBusDeviceInfo> GetConnectedDevices();

        /// <summary>
        /// Raises the EBusDataReceived event.
        /// </summary>
        /// <param name="e">The EBusDataReceivedEventArgs</param>
        protected virtual void OnEBusDataReceived(EBusDataReceivedEventArgs e)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op.
            EBusDataReceived?.Invoke(this, e);
        }

        protected virtual void OnBusChanged()
        {
            BusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes eBus data to the network.
        /// </summary>
        /// <param name="ignoreProtection">If <see langword="true" />, ignores the mute and protect features, so this data will always send.</param>
        /// <param name="variables">The eBus data to be sent.</param>
        public abstract void WriteEBusData(bool ignoreProtection, params IEBusPnvData[] variables);
        
    }
}
