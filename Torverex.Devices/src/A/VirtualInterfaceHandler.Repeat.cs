/*
 * Tracks one managed interface entry per system device that has an interface of the given bus
 * type, and pairs each entry with a live device. D creates the entry, S attaches a live device to
 * it, O detaches the system device and J detaches the live device. An entry leaves the list only
 * once both sides are gone. Each call reports its outcome by appending the entry to one of the
 * caller's lists. K swaps in collections owned by the caller, so both then share the same state.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Description;

namespace A
{
    internal sealed class PJD : PZD
    {
        /// <summary>
        /// D casts this to AZD when it creates an entry, so it must be an AZD or that cast throws.
        /// </summary>
        private readonly IDevicesManager _devicesManager;
        private readonly IBusInterfaceType _busInterfaceType;
        private readonly ISynchronizationTarget _synchronization;

        /// <summary>
        /// Holds the live devices attached through S, and J ignores any live device not in here; K
        /// does not replace this list.
        /// </summary>
        private readonly List<ILiveDevice> _liveDevices = new List<ILiveDevice>();

        private List<WZD> _managedInterfaces = new List<WZD>();
        private Dictionary<ILiveDevice, WZD> _liveDevice2managedInterface = new Dictionary<ILiveDevice, WZD>();
        /// <summary>
        /// System-device keys are matched with QJD's equality, whereas S searches the list by
        /// reference.
        /// </summary>
        private Dictionary<ISystemDevice, WZD> _systemDevice2managedInterface = new Dictionary<ISystemDevice, WZD>(new QJD());

        public PJD(IDevicesManager devicesManager, IBusInterfaceType busInterfaceType, ISynchronizationTarget synchronization)
        {
            _devicesManager = devicesManager;
            _busInterfaceType = busInterfaceType;
            _synchronization = synchronization;
        }

        /// <summary>
        /// Replaces the handler's list and both maps with the caller's instances. Entries created
        /// afterwards go into the caller's collections, and entries held only in the replaced
        /// collections drop out of view.
        /// </summary>
        public void K(
            List<WZD> managedInterfaces,
            Dictionary<ILiveDevice, WZD> liveDevice2managedInterface,
            Dictionary<ISystemDevice, WZD> systemDevice2managedInterface,
            List<IZD> addInterfaceList,
            Dictionary<ILiveDevice, IZD> liveDevice2addInterfaceDictionary,
            Dictionary<ISystemDevice, IZD> systemDevice2addInterfaceDictionary)
        {
            _managedInterfaces = managedInterfaces;
            _liveDevice2managedInterface = liveDevice2managedInterface;
            _systemDevice2managedInterface = systemDevice2managedInterface;
        }

        public bool D(
            ISystemDevice systemDevice,
            List<IZD> interfacesToRemove,
            List<IZD> interfacesToReconfigure,
            List<IZD> indexedInterfacesToRemove,
            List<IZD> indexedInterfacesToReconfigure)
        {
            bool flag = false;
            // False means the device has no interface of this bus type and nothing was changed;
            // true means this handler took it.
            if (systemDevice.FindSoleInterface(_busInterfaceType) != null)
            {
                WZD mi = FindManagedInterface(systemDevice);
                // A repeated call for the same system device reuses its entry instead of creating
                // a second one, so the map Add below cannot hit a duplicate key.
                if (mi == null)
                {
                    mi = new RJD((AZD)_devicesManager, systemDevice, _synchronization);
                    _managedInterfaces.Add(mi);
                    // Re-sorts with WZD's default ordering after each insertion, so the list stays
                    // ordered.
                    _managedInterfaces.Sort();
                    _systemDevice2managedInterface.Add(systemDevice, mi);
                }
                // With no live device the entry is new to the caller: the first list is the
                // manager's added list (ListAction.Add); a paired entry only needs reconfiguring.
                if (mi.LiveDevice == null) interfacesToRemove.Add(mi);
                else interfacesToReconfigure.Add(mi);
                flag = true;
            }
            return flag;
        }

        public bool M(
            ILiveDevice liveDevice,
            ISystemDeviceType systemDeviceType,
            List<IZD> interfacesToRemove,
            List<IZD> interfacesToReconfigure,
            List<IZD> indexedInterfacesToRemove,
            List<IZD> indexedInterfacesToReconfigure,
            out ISystemDevice @out)
        {
            @out = null;
            return false;
        }

        public bool S(
            ILiveDevice liveDevice,
            ISystemDevice systemDevice,
            List<IZD> interfacesToRemove,
            List<IZD> interfacesToReconfigure,
            List<IZD> indexedInterfacesToRemove,
            List<IZD> indexedInterfacesToReconfigure)
        {
            // Applies the same bus type test as D, so S only pairs system devices that D would
            // have registered.
            if (systemDevice.FindSoleInterface(_busInterfaceType) == null) return false;
            WZD mi = null;
            // Searches the list linearly, comparing SystemDevice by reference, and the first match
            // in sorted order wins.
            for (int i = 0; i < _managedInterfaces.Count; i++)
            {
                IManagedInterface manager = _managedInterfaces[i];
                if (manager.SystemDevice == systemDevice)
                {
                    // Casts the match to RJD, which throws if the entry is some other WZD type.
                    mi = (RJD) manager;
                    break;
                }
            }
            if (mi != null)
            {
                mi.LiveDevice = liveDevice;
                // Dictionary Add throws if this live device is already paired, so the same live
                // device cannot be attached twice.
                _liveDevice2managedInterface.Add(liveDevice, mi);
                _liveDevices.Add(liveDevice);
                interfacesToReconfigure.Add(mi);
            }
            else
            {
                // Reached when D has not registered this system device first, or when O has
                // already detached it, so D must run before S.
                throw new InvalidOperationException(LFD.K(83747));
            }
            return true;
        }

        public bool O(
            ISystemDevice systemDevice,
            List<IZD> interfacesToRemove,
            List<IZD> interfacesToReconfigure,
            List<IZD> indexedInterfacesToRemove,
            List<IZD> indexedInterfacesToReconfigure)
        {
            if (systemDevice.FindSoleInterface(_busInterfaceType) == null) return false;
            WZD mi = FindManagedInterface(systemDevice);
            if (mi == null) return false;
            // Removes the system-device key first, so a later D for the same device creates a
            // fresh entry.
            _systemDevice2managedInterface.Remove(systemDevice);
            // While still paired, the entry stays for its live device and is only reconfigured; J
            // removes it once the live side goes too.
            if (mi.LiveDevice != null)
            {
                mi.SystemDevice = null;
                interfacesToReconfigure.Add(mi);
            }
            else
            {
                _managedInterfaces.Remove(mi);
                interfacesToRemove.Add(mi);
            }
            return true;
        }

        public bool J(
            ILiveDevice liveDevice,
            List<IZD> interfacesToRemove,
            List<IZD> interfacesToReconfigure,
            List<IZD> indexedInterfacesToRemove,
            List<IZD> indexedInterfacesToReconfigure)
        {
            // Handles only live devices attached by S; any other live device returns false with no
            // side effects.
            if (_liveDevices.Contains(liveDevice))
            {
                if (_liveDevice2managedInterface.TryGetValue(liveDevice, out WZD mi))
                {
                    _liveDevices.Remove(liveDevice);
                    // Unlinks the live device from its system device and, if it is an interface,
                    // drops its endpoint connections before the entry is updated.
                    liveDevice.RemoveSystemDevice();
                    (liveDevice as ILiveInterface)?.DisconnectEndpoints();
                    // Example: D(sd) reports entry E in its first list, S(ld, sd) and O(sd) each
                    // report E for reconfiguring, and O leaves E.SystemDevice null. J(ld) then
                    // takes this branch and reports E as removed.
                    if (mi.SystemDevice == null)
                    {
                        _managedInterfaces.Remove(mi);
                        _liveDevice2managedInterface.Remove(liveDevice);
                        interfacesToRemove.Add(mi);
                    }
                    else
                    {
                        mi.LiveDevice = null;
                        _liveDevice2managedInterface.Remove(liveDevice);
                        interfacesToReconfigure.Add(mi);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// These hooks report no match for this bus type: the attribute, key and addressing queries
        /// return false or null.
        /// </summary>
        public bool F(IAttributeAccessorBase attribute)
        {
            return false;
        }

        public bool N(
            IAttributeAccessorBase attribute,
            List<IZD> interfacesToRemove,
            List<IZD> interfacesToReconfigure,
            List<IZD> indexedInterfacesToRemove,
            List<IZD> indexedInterfacesToReconfigure,
            List<IZD> absentInterfacesToRemove,
            List<IZD> absentInterfacesToReconfigure)
        {
            return false;
        }

        public bool V(IZD addInterface, ISystemDevice @out)
        {
            return false;
        }

        public bool E(ISystemDevice systemDevice, out object keyValueObject)
        {
            keyValueObject = null;
            return false;
        }

        public IAttributeAccessorBase U(ISystemDevice systemDevice)
        {
            return null;
        }

        public bool? T(ISystemDevice systemDevice)
        {
            return null;
        }

        /// <summary>
        /// Looks up the entry through the QJD-keyed map and returns null when the system device has
        /// none.
        /// </summary>
        private WZD FindManagedInterface(ISystemDevice systemDevice)
        {
            _systemDevice2managedInterface.TryGetValue(systemDevice, out WZD value);
            return value;
        }
    }
}
