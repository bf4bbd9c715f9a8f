/*
 * Mirrors ENet discovery into the devices manager while active. On activation it registers every
 * device already online, then follows the manager's found and lost events. Each device is routed
 * by runtime type: DPY, MPY and ZPY go to the devices manager as live devices, and SPY goes to the
 * distributed lighting system. An OPY reporting the Sympholight type is also registered or removed
 * as a Sympholight instance. The distributed lighting system is present only when the
 * configuration uses the new engine.
 */
namespace A
{
    using System;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Controllers.Temperature;
    using Torverex.Devices.ENet.Management;
    using Torverex.Devices.ENet.Protocol;
    using Torverex.Devices.Interfaces.Protocols.ENet.Management;
    using Torverex.Devices.Contracts.Internal.Configuration.Types;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Torverex.Devices.Contracts.Internal.Enet.Management;
    using Torverex.Devices.Contracts.Internal.Enet.Protocol;
    using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
    using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
    using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

    internal sealed class WLY : IENetManagerObserver
    {
        private readonly IDevicesManager devicesManager;
        /// <summary>
        /// Cast from the IENetManager passed in; a manager that is not an ILY fails the cast in the
        /// constructor.
        /// </summary>
        private readonly ILY enetManager;
        private readonly IDistributedLightingSystem distributedLightingSystem;
        /// <summary>
        /// Both event handlers return early while this is false.
        /// </summary>
        private bool isActive;

        public WLY(IENetManager enetManager, IDevicesManager devicesManager, ISympholightConfigurationInternal configuration)
        {
            this.enetManager = (ILY)enetManager;
            this.devicesManager = devicesManager;
            // With the new engine, a registered IDistributedLightingSystem is required and its
            // absence throws. Otherwise the field stays null, and the null-conditional calls below
            // do nothing.
            if (configuration.UsesNewEngine)
            {
                this.distributedLightingSystem = Torverex.Base.IoC.Get<IDistributedLightingSystem>();
                if (this.distributedLightingSystem == null)
                {
                    throw new NullReferenceException();
                }
            }
        }

        #region IENetManagerObserver Members

        /// <summary>
        /// Online devices are added before subscribing, and a second Activate does nothing.
        /// </summary>
        public void Activate()
        {
            if (this.isActive)
                return;

            this.AddOnlineDevices();
            this.Subscribe();
            this.isActive = true;
        }

        /// <summary>
        /// Only unsubscribes; devices already passed to the devices manager stay registered there.
        /// </summary>
        public void Deactivate()
        {
            if (!this.isActive)
                return;
            this.Unsubscribe();
            this.isActive = false;
        }

        #endregion

        private void Subscribe()
        {
            this.enetManager.DeviceFound += this.OnDeviceFound;
            this.enetManager.DeviceLost += this.OnDeviceLost;
        }

        private void Unsubscribe()
        {
            this.enetManager.DeviceFound -= this.OnDeviceFound;
            this.enetManager.DeviceLost -= this.OnDeviceLost;
        }

        private void AddOnlineDevices()
        {
            foreach (var device in this.enetManager.GetDeviceArray())
            {
                if (!device.IsOnline)
                    continue;

                var featuredDevice = device as DPY;
                var sympholightEngine = device as MPY;
                var hardwarePropertyEnetSympholight = device as ZPY;
                var enet2Sympholight = device as OPY;
                // A ZPY supplies its own hardware type, and every other device maps with
                // SymplHardwareType.ENet.
                ISystemDeviceType systemDeviceType = ENetDeviceTypeMappings.FindSystemDeviceType(
                    device.ENetDeviceType,
                    hardwarePropertyEnetSympholight == null ? SymplHardwareType.ENet : hardwarePropertyEnetSympholight.HardwareType);
                // The first match wins in the order DPY, MPY, ZPY, SPY, so an object of several of
                // these types is added once, under the earliest.
                if (featuredDevice != null)
                    this.devicesManager.AddLiveDevice(featuredDevice, systemDeviceType);
                else if (sympholightEngine != null)
                    this.devicesManager.AddLiveDevice(sympholightEngine, systemDeviceType);
                else if (hardwarePropertyEnetSympholight != null)
                    this.devicesManager.AddLiveDevice(hardwarePropertyEnetSympholight, systemDeviceType);
                // As in OnDeviceFound, SPY render engines that are already online are passed to the
                // distributed lighting system here.
                else if (device is SPY engineENetInterface)
                    this.distributedLightingSystem?.AddLiveRenderEngine(engineENetInterface);
                // Independent of the chain above: an OPY of type Sympholight is also registered as
                // an instance, even when it was already added as a live device.
                if (device.ENetDeviceType == ENetDeviceType.Sympholight && enet2Sympholight != null)
                    this.devicesManager.AddSympholightInstance(enet2Sympholight);
            }
        }

        private void OnDeviceFound(object sender, ENetDeviceEventArgs e)
        {
            if (!this.isActive)
                return;

            var device = e.Device;

            // A null device in the event args is ignored.
            if (device == null)
                return;

            var featuredDevice = device as DPY;
            var sympholightEngine = device as MPY;
            var hardwarePropertyEnetSympholight = device as ZPY;
            var enet2Sympholight = device as OPY;
            ISystemDeviceType systemDeviceType = ENetDeviceTypeMappings.FindSystemDeviceType(
                device.ENetDeviceType,
                hardwarePropertyEnetSympholight == null ? SymplHardwareType.ENet : hardwarePropertyEnetSympholight.HardwareType);
            var engineENetInterface = device as SPY;
            if (featuredDevice != null)
                this.devicesManager.AddLiveDevice(featuredDevice, systemDeviceType);
            else if (sympholightEngine != null)
                this.devicesManager.AddLiveDevice(sympholightEngine, systemDeviceType);
            else if (hardwarePropertyEnetSympholight != null)
                this.devicesManager.AddLiveDevice(hardwarePropertyEnetSympholight, systemDeviceType);
            else if (engineENetInterface != null)
                this.distributedLightingSystem?.AddLiveRenderEngine(engineENetInterface);
            if (device.ENetDeviceType == ENetDeviceType.Sympholight && enet2Sympholight != null)
                this.devicesManager.AddSympholightInstance(enet2Sympholight);
        }

        /// <summary>
        /// Uses the same type order as OnDeviceFound, so a device is removed from the same place it
        /// was added.
        /// </summary>
        private void OnDeviceLost(object sender, ENetDeviceEventArgs e)
        {
            if (!this.isActive)
                return;
            var liveDevice = e.Device as DPY;
            var sympholightEngine = e.Device as MPY;
            var hardwarePropertyEnetSympholight = e.Device as ZPY;
            var enet2Sympholight = e.Device as OPY;
            var engineENetInterface = e.Device as SPY;
            if (liveDevice != null)
                this.devicesManager.RemoveLiveDevice(liveDevice);
            else if (sympholightEngine != null)
                this.devicesManager.RemoveLiveDevice(sympholightEngine);
            else if (hardwarePropertyEnetSympholight != null)
                this.devicesManager.RemoveLiveDevice(hardwarePropertyEnetSympholight);
            else if (engineENetInterface != null)
                this.distributedLightingSystem?.RemoveLiveRenderEngine(engineENetInterface);
            // Instance removal likewise runs whichever branch above matched.
            if (e.Device.ENetDeviceType == ENetDeviceType.Sympholight && enet2Sympholight != null)
                this.devicesManager.RemoveSympholightInstance(enet2Sympholight);
        }
    }
}
