using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace A
{
    internal sealed class VEX : CBM
    {
        private readonly IDevicesManager devicesManager;
        private readonly IBusInterfaceType busInterfaceType;
        private readonly ISynchronizationTarget synchronizationTarget;
        /// <summary>
        /// Re-sorted after each insertion in M with the elements' default comparer.
        /// </summary>
        private List<HBM> managedDevices = new List<HBM>();
        private Dictionary<ILiveDevice, HBM> devicesByLiveDevice = new Dictionary<ILiveDevice, HBM>();
        private Dictionary<ISystemDevice, HBM> devicesBySystemDevice = new Dictionary<ISystemDevice, HBM>(new AEX());
        /// <summary>
        /// Only live devices attached through J are recorded here, and P ignores any live device
        /// not in this list.
        /// </summary>
        private readonly List<ILiveDevice> connectedLiveDevices = new List<ILiveDevice>();

        public VEX(IDevicesManager manager, IBusInterfaceType type, ISynchronizationTarget target)
        {
            this.devicesManager = manager;
            this.busInterfaceType = type;
            this.synchronizationTarget = target;
        }

        /// <summary>
        /// Replaces the three collections by reference, so later changes made here are seen by the
        /// caller and changes made by the caller are seen here. The dictionary passed in keeps its
        /// own comparer. The RBM arguments are ignored, and connectedLiveDevices is not reset.
        /// </summary>
        public void E(List<HBM> devices,
            Dictionary<ILiveDevice, HBM> liveDevices,
            Dictionary<ISystemDevice, HBM> systemDevices,
            List<RBM> otherDevices,
            Dictionary<ILiveDevice, RBM> otherLiveDevices,
            Dictionary<ISystemDevice, RBM> otherSystemDevices)
        {
            this.managedDevices = devices;
            this.devicesByLiveDevice = liveDevices;
            this.devicesBySystemDevice = systemDevices;
        }

        /// <summary>
        /// Returns true for any system device that has this bus interface, whether it is new or
        /// already known. A new one gets a JEX that is added, sorted and indexed. Either way the
        /// device goes to toBeAddedDevices when it has no live device, or to toBeUpdatedDevices
        /// when it has one. The removal lists are never touched.
        /// </summary>
        public bool M(ISystemDevice systemDevice,
            List<RBM> toBeAddedDevices,
            List<RBM> toBeUpdatedDevices,
            List<RBM> toBeRemovedSystemDevices,
            List<RBM> toBeRemovedLiveDevices)
        {
            bool result = false;
            if (systemDevice.FindSoleInterface(this.busInterfaceType) != null)
            {
                HBM device = this.FindBySystemDevice(systemDevice);
                if (device == null)
                {
                    device = new JEX((SBM)this.devicesManager, systemDevice, this.synchronizationTarget);
                    this.managedDevices.Add(device);
                    this.managedDevices.Sort();
                    // Dictionary.Add throws on a duplicate key, but the lookup just above returned
                    // null, so the key is absent.
                    this.devicesBySystemDevice.Add(systemDevice, device);
                    if (((RBM)device).LiveDevice == null)
                    {
                        toBeAddedDevices.Add((RBM)device);
                    }
                    else
                    {
                        toBeUpdatedDevices.Add((RBM)device);
                    }
                }
                else
                {
                    if (((RBM)device).LiveDevice == null)
                    {
                        toBeAddedDevices.Add((RBM)device);
                    }
                    else
                    {
                        toBeUpdatedDevices.Add((RBM)device);
                    }
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Always returns false and sets systemDevice to null.
        /// </summary>
        public bool K(ILiveDevice lDevice,
            ISystemDeviceType sDeviceType,
            List<RBM> toBeAddedDevices,
            List<RBM> toBeUpdatedDevices,
            List<RBM> toBeRemovedSystemDevices,
            List<RBM> toBeRemovedLiveDevices,
            out ISystemDevice systemDevice)
        {
            systemDevice = null;
            return false;
        }

        /// <summary>
        /// Links a live device to the JEX already managed for this system device. The search
        /// compares with == over managedDevices, not through the dictionary and its comparer. No
        /// match throws InvalidOperationException, so M must already have handled this system
        /// device. Mapping the same live device twice makes Dictionary.Add throw.
        /// </summary>
        public bool J(ILiveDevice liveDevice,
            ISystemDevice systemDevice,
            List<RBM> toBeAddedDevices,
            List<RBM> toBeUpdatedDevices,
            List<RBM> toBeRemovedSystemDevices,
            List<RBM> toBeRemovedLiveDevices)
        {
            if (systemDevice.FindSoleInterface(this.busInterfaceType) == null)
            {
                return false;
            }
            HBM device = null;
            for (int i = 0; i < this.managedDevices.Count; i++)
            {
                IManagedInterface managedInterface = this.managedDevices[i];
                if (((IManagedDevice)managedInterface).SystemDevice == systemDevice)
                {
                    device = (JEX)managedInterface;
                    break;
                }
            }
            if (device != null)
            {
                ((RBM)device).LiveDevice = liveDevice;
                this.devicesByLiveDevice.Add(liveDevice, device);
                this.connectedLiveDevices.Add(liveDevice);
                toBeUpdatedDevices.Add((RBM)device);
            }
            else
            {
                throw new InvalidOperationException(CXX.E(70236));
            }

            return true;
        }

        /// <summary>
        /// A system device went away. If a live device is still attached, the device stays managed
        /// with SystemDevice cleared and is reported as updated; otherwise it leaves the list and
        /// is reported as removed. devicesByLiveDevice is left unchanged.
        /// </summary>
        public bool U(ISystemDevice systemDevice,
            List<RBM> toBeRemovedDevices,
            List<RBM> toBeUpdatedDevices,
            List<RBM> otherDevices,
            List<RBM> moreDevices)
        {
            if (systemDevice.FindSoleInterface(this.busInterfaceType) == null)
            {
                return false;
            }
            HBM device = this.FindBySystemDevice(systemDevice);
            if (device == null)
            {
                return false;
            }
            this.devicesBySystemDevice.Remove(systemDevice);
            if (((RBM)device).LiveDevice != null)
            {
                ((RBM)device).SystemDevice = null;
                toBeUpdatedDevices.Add((RBM)device);
            }
            else
            {
                this.managedDevices.Remove(device);
                toBeRemovedDevices.Add((RBM)device);
            }

            return true;
        }

        /// <summary>
        /// Acts only on live devices that J recorded and that are still mapped; the bus interface
        /// type is not checked here. It mirrors U. When the system side is already gone the device
        /// is removed, and otherwise LiveDevice is cleared and the device is reported as updated.
        /// </summary>
        public bool P(ILiveDevice liveDevice,
            List<RBM> toBeRemovedDevices,
            List<RBM> toBeUpdatedDevices,
            List<RBM> otherDevices,
            List<RBM> moreDevices)
        {
            HBM device;
            if (this.connectedLiveDevices.Contains(liveDevice) && this.devicesByLiveDevice.TryGetValue(liveDevice, out device))
            {
                this.connectedLiveDevices.Remove(liveDevice);
                // Both calls run before the branch below, whichever way it goes.
                liveDevice.RemoveSystemDevice();
                (liveDevice as ILiveInterface)?.DisconnectEndpoints();
                if (((RBM)device).SystemDevice == null)
                {
                    this.managedDevices.Remove(device);
                    this.devicesByLiveDevice.Remove(liveDevice);
                    toBeRemovedDevices.Add((RBM)device);
                }
                else
                {
                    ((JEX)device).LiveDevice = null;
                    this.devicesByLiveDevice.Remove(liveDevice);
                    toBeUpdatedDevices.Add((RBM)device);
                }

                return true;
            }
            return false;
        }

        public bool D(IAttributeAccessorBase accessor)
        {
            return false;
        }

        public bool F(IAttributeAccessorBase accessor,
            List<RBM> devices1,
            List<RBM> devices2,
            List<RBM> devices3,
            List<RBM> devices4,
            List<RBM> devices5,
            List<RBM> devices6)
        {
            return false;
        }

        public bool O(RBM device, ISystemDevice systemDevice)
        {
            return false;
        }

        public bool W(ISystemDevice systemDevice, out object obj)
        {
            obj = null;
            return false;
        }

        public IAttributeAccessorBase Q(ISystemDevice systemDevice)
        {
            return null;
        }

        /// <summary>
        /// Returns null, meaning neither true nor false.
        /// </summary>
        public bool? I(ISystemDevice systemDevice)
        {
            return null;
        }

        /// <summary>
        /// TryGetValue leaves device null when the system device is not indexed, so callers get
        /// null for an unknown device.
        /// </summary>
        private HBM FindBySystemDevice(ISystemDevice systemDevice)
        {
            HBM device;
            this.devicesBySystemDevice.TryGetValue(systemDevice, out device);
            return device;
        }
    }
}
