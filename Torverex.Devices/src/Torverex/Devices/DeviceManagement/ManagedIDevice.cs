/*
 * Fills in the configured topology from the wiring a live device reports, for a managed device
 * that has both a live and a system device attached. PreconfigureTopology pairs the live and
 * system bus interfaces by position. For each live connection the configuration lacks, it creates
 * a named bus and role. It then creates and assigns system devices for the other live devices on
 * that bus that have none yet. The constructors only pass through to the base class and reassign
 * the live device.
 */
using System;
using System.Linq;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
    internal sealed class ManagedIDevice : ManagedDevice, IManagedIDevice, IManagedInterface
    {
        internal ManagedIDevice(DeviceManagerImpl deviceManagerInternal, ISystemDevice systemDevice, ISynchronizationTarget synchronizationTarget)
            : base(deviceManagerInternal, systemDevice, synchronizationTarget)
        {
            // The base constructor has already set LiveDevice to null. The setter raises
            // LiveDeviceChanged only when the reference differs, so no event fires here.
            this.LiveDevice = null;
        }

        internal ManagedIDevice(DeviceManagerImpl deviceManagerInternal, ILiveDevice liveDevice, ISystemDeviceType systemDeviceType,
            ISynchronizationTarget synchronizationTarget)
            : base(deviceManagerInternal, liveDevice, systemDeviceType, synchronizationTarget)
        {
            if (liveDevice == null)
                throw new ArgumentNullException();
            // Reassigning the same live device detaches and reattaches its four handlers, so each
            // stays subscribed once. No LiveDeviceChanged is raised, because the reference is
            // unchanged.
            this.LiveDevice = liveDevice;
        }

        /// <summary>
        /// This method tries to add all I/O device instances for all live bus interface connections. 
        /// So a Switch device is detected, but its I/O device is not, and a bus connection is pending.
        /// Performing the pre-configuration will create an io device instance so device manager
        /// is able to assign now to existing live device. After the configuration has been built 
        /// and this method is executed a live device instance for the switch device will have been created.
        /// </summary>
        public void PreconfigureTopology()
        {
            ILiveDevice liveDevice = this.LiveDevice;
            ISystemDevice systemDevice = this.SystemDevice;
            if (liveDevice == null || systemDevice == null)
            {
                return;
            }
            // Interfaces are paired by index, so a count mismatch leaves the topology untouched.
            if (liveDevice.BusInterfaces.Count != systemDevice.BusInterfaces.Count)
            {
                return;
            }
            for (int i = 0; i < liveDevice.BusInterfaces.Count; i++)
            {
                ILiveBusInterface live = liveDevice.BusInterfaces[i];
                IBusInterface interf = systemDevice.BusInterfaces[i];
                // A pair is used only when the types match and the live interface actually reports
                // a connection.
                if (live.Type == interf.Descriptor.Type && live.BusConnection != null)
                {
                    if (interf.BusConnection == null)
                    {
                        // The new bus takes the live bus's type.
                        IBus bus = systemDevice.Model.Create(live.BusConnection.Bus.Type);
                        IUniqueNameComponent busnamer = bus.Model.FindUniqueNameComponent(bus.Type);
                        // The name is built from the display name and the 1-based interface
                        // number; index 0 yields number 1. The unique-name component can then
                        // alter it.
                        var name = string.Format(Resources.Strings.ECUExx_Contract_Bus_Format, this.DisplayName, i + 1);
                        if (busnamer != null)
                        { 
                            name = busnamer.SuggestName(name, false);
                        }
                        bus.Name = name;
                        var role = bus.GetRole(live.BusConnection.Descriptor);
                        interf.BusConnection = role;
                    }

                    // This holds both for a connection that already existed and for one created
                    // just above.
                    if (interf.BusConnection != null)
                    {
                        for (int l = 0; l < live.BusConnection.Bus.Roles.Count; l++)
                        {
                            var liverole = live.BusConnection.Bus.Roles[l];
                            // A role is skipped when this live interface is its first device.
                            if (liverole.Devices.FirstOrDefault() != live)
                            {
                                foreach (var d in liverole.Devices)
                                {
                                    // The owner must be a DeviceManagerImpl, or the cast throws
                                    // InvalidCastException.
                                    var mdev = ((DeviceManagerImpl)d.Device.Owner).GetManagedDeviceByLiveDevice(d.Device);
                                    if (mdev != null && mdev.SystemDevice == null)
                                    {
                                        // Exactly one device is requested and element 0 is taken.
                                        // For idx 0 the callback keeps the display name as is; idx
                                        // 1 would append "_2".
                                        var sdev = systemDevice.Model.Create(mdev.DeviceType, 1, (s, ct, idx) => {
                                            var name = mdev.DisplayName + (idx > 0 ? "_" + (idx + 1) : "");
                                            var un = s.Model.FindUniqueNameComponent(ct);
                                            if (un != null)
                                            {
                                                name = un.SuggestName(name, false);
                                            }
                                            return name;
                                        })[0];
                                        // The live device is given the new system device first.
                                        // The SystemDevice setter then raises SystemDeviceChanged
                                        // and may copy the live name into an empty display name.
                                        mdev.LiveDevice.AssignSystemDevice(sdev);
                                        mdev.SystemDevice = sdev;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
