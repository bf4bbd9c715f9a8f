using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Configuration.Types;
using A;
namespace Torverex.Devices.DeviceManagement.Handlers
{
    using System;
    using System.Collections.Generic;

    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Configuration;

    /// <summary>
    /// Device handler which is responsible for the virtual interface
    /// </summary>
    internal sealed class VirtualInterfaceHandler : IDeviceHandler
    {
        #region Fields (7)

        /// <summary>
        /// The handler only reacts to system devices that carry a sole interface of
        /// m_interfaceType.
        /// </summary>
        private readonly IDevicesManagerInternal m_parent;
        private readonly BusInterfaceType m_interfaceType;
        readonly ISynchronizationTarget m_synchronizationTarget;

        // this collection is initially set in Setup, but then gets updated as necessary
        List<IManagedInterfaceInternal> m_interfaces = new List<IManagedInterfaceInternal>();

        // this collection is initially set in Setup, but then gets updated as necessary
        Dictionary<ILiveDevice, IManagedInterfaceInternal> m_interfacesAvailable = new Dictionary<ILiveDevice, IManagedInterfaceInternal>();

        // this collection is initially set in Setup, but then gets updated as necessary
        Dictionary<ISystemDevice, IManagedInterfaceInternal> m_interfacesInShow = new Dictionary<ISystemDevice, IManagedInterfaceInternal>(new ISystemDeviceComparer());

        /// <summary>
        /// Holds the live devices this handler attached itself. RemoveLiveDevice ignores any live
        /// device that is not in this list.
        /// </summary>
        List<ILiveDevice> m_availableLiveDevices = new List<ILiveDevice>();

        #endregion Fields

        #region Constructors (1)

        public VirtualInterfaceHandler(IDevicesManagerInternal parent, BusInterfaceType requiredBusInterface, ISynchronizationTarget synchronizationTarget)
        {
            m_parent = parent;
            m_interfaceType = requiredBusInterface;
            m_synchronizationTarget = synchronizationTarget;
        }

        #endregion Constructors

        #region Methods (14)

        #region Public Methods (12)

        /// <summary>
        /// Provides storage for devices and interfaces managed by this instance.  Must be called even if no storage references have changed to preserve internal state for the varous ref objects.
        /// </summary>
        /// <param name="interfaces">The list of managed interfaces.</param>
        /// <param name="interfacesAvailable">The collection of managed interfaces, indexed by the live device they manage.</param>
        /// <param name="interfacesInShow">The collection of managed interfaces, indexed by the system device they manage.</param>
        /// <param name="endpointDevices">The list of managed endpoint devices.</param>
        /// <param name="endpointDevicesAvailable">The collection of managed endpoint devices, indexed by the live device they manage.</param>
        /// <param name="endpointDevicesInShow">The collection of managed endpoint devices, indexed by the system device they manage.</param>
        public void Setup(List<IManagedInterfaceInternal> interfaces, Dictionary<ILiveDevice, IManagedInterfaceInternal> interfacesAvailable, Dictionary<ISystemDevice, IManagedInterfaceInternal> interfacesInShow,
            List<IManagedDeviceInternal> endpointDevices, Dictionary<ILiveDevice, IManagedDeviceInternal> endpointDevicesAvailable, Dictionary<ISystemDevice, IManagedDeviceInternal> endpointDevicesInShow)
        {
            // The collections are shared by reference with the caller, so every Add or Remove
            // below changes the caller's state. The endpoint collections are ignored because this
            // handler manages only interfaces.
            m_interfaces = interfaces;
            m_interfacesAvailable = interfacesAvailable;
            m_interfacesInShow = interfacesInShow;
        }

        /// <summary>
        /// Called when a system device is added.
        /// </summary>
        /// <param name="systemDevice">The added device.</param>
        /// <param name="addedInterfaces">A list of interface devices that were added.</param>
        /// <param name="changedInterfaces">A list of interface devices that were changed.</param>
        /// <param name="addedEndpointDevices">A list of endpoint devices that were added.</param>
        /// <param name="changedEndpointDevices">A list of endpoint devices that were changed.</param>
        /// <returns>True if the controller handled the system device.</returns>
        public bool AddSystemDevice(ISystemDevice systemDevice, List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices)
        {
            bool handled = false;

            // A system device without a sole interface of the required type is left for other
            // handlers and is reported as not handled.
            IBusInterface busInterface = systemDevice.FindSoleInterface(m_interfaceType);

            if (busInterface != null)
            {
                handled = true;

                // Reuses an existing managed interface, so adding the same device twice does not
                // create a duplicate.
                ManagedInterface managedInterface = FindSystemDevice(systemDevice);

                if (managedInterface == null)
                {
                    // Create ITS ManagedDevice
                    managedInterface = new ManagedInterface(m_parent, systemDevice, m_synchronizationTarget);

                    // Add it to the list
                    m_interfaces.Add(managedInterface);
                    // The list is kept sorted after each insert, which relies on ManagedInterface
                    // being comparable.
                    m_interfaces.Sort();
                    m_interfacesInShow.Add(systemDevice, managedInterface);
                }

                // An interface with no live device is reported as added, while one already
                // attached to hardware is reported as changed.
                if (managedInterface.LiveDevice == null)
                {
                    // If it's null, add it to the list of added interfaces
                    addedInterfaces.Add(managedInterface);
                }
                else
                {
                    // If not, add it to the list of changed interfaces
                    changedInterfaces.Add(managedInterface);
                }
            }

            return handled;
        }

        /// <summary>
        /// Called when a live device is added.
        /// </summary>
        /// <param name="liveDevice">The added device.</param>
        /// <param name="type">The type of the interface.</param>
        /// <param name="addedInterfaces">A list of interface devices that were added.</param>
        /// <param name="changedInterfaces">A list of interface devices that were changed.</param>
        /// <param name="addedEndpointDevices">A list of endpoint devices that were added.</param>
        /// <param name="changedEndpointDevices">A list of endpoint devices that were changed.</param>
        /// <param name="systemDeviceToAssign">If not null, contains a system device that should be associated with this live device.</param>
        /// <returns>True if the controller handled the interface.</returns>
        public bool AddLiveDevice(ILiveDevice liveDevice, ISystemDeviceType type, List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices, out ISystemDevice systemDeviceToAssign)
        {
            // We never allow a system device to be created for a virtual interface
            systemDeviceToAssign = null;
            // Virtual interfaces are attached only through AddVirtualLiveDevice, never through
            // ordinary live-device discovery.
            return false;
        }

        /// <summary>
        /// Attaches a virtual live device to the managed interface of a system device that was
        /// already added. Returns false when the device lacks the required interface. Throws when
        /// AddSystemDevice was never called for it.
        /// </summary>
        public bool AddVirtualLiveDevice(ILiveDevice liveDevice, ISystemDevice systemDevice, List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices)
        {
            if (systemDevice.FindSoleInterface(m_interfaceType) == null)
            {
                return false;
            }

            // This searches by reference equality over the list, unlike FindSystemDevice, which
            // matches by device ID through the comparer.
            ManagedInterface managedInterface = FindManagedInterfaceBySystemDevice(systemDevice);
            if (managedInterface != null)
            {
                managedInterface.LiveDevice = liveDevice;
                // Dictionary.Add throws if this live device is already registered, so a second
                // attach of the same live device fails here.
                m_interfacesAvailable.Add(liveDevice, managedInterface);
                m_availableLiveDevices.Add(liveDevice);

                // Add it to the list of changed interfaces
                changedInterfaces.Add(managedInterface);
            }
            else
            {
                // Signals that AddSystemDevice was never called for this system device.
                throw new InvalidOperationException(Resources.ManagedInterfaceNotFoundErrorMessage);
            }

            return true;
        }

        /// <summary>
        /// Called when a system device is removed.
        /// </summary>
        /// <param name="systemDevice">The removed device.</param>
        /// <param name="removedInterfaces">A list of interface devices that were removed.</param>
        /// <param name="changedInterfaces">A list of interface devices that were changed.</param>
        /// <param name="removedEndpointDevices">A list of endpoint devices that were removed.</param>
        /// <param name="changedEndpointDevices">A list of endpoint devices that were changed.</param>
        /// <returns>True if the controller handled the system device.</returns>
        public bool RemoveSystemDevice(ISystemDevice systemDevice, List<IManagedDeviceInternal> removedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> removedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices)
        {
            bool handled = false;

            // Determine if this is our bus interface type
            IBusInterface busInterface = systemDevice.FindSoleInterface(m_interfaceType);

            if (busInterface != null)
            {
                // A device with the right interface that is not tracked is reported as not
                // handled.
                ManagedInterface managedInterface = FindSystemDevice(systemDevice);

                if (managedInterface != null)
                {
                    handled = true;

                    // Remove the record of the interface/device
                    m_interfacesInShow.Remove(systemDevice);

                    // While a live device is attached, the interface is kept and only detached
                    // from its configuration, so the hardware stays visible.
                    if (managedInterface.LiveDevice != null)
                    {
                        // Set the system device to null
                        managedInterface.SystemDevice = null;

                        // Add it to the list of changed interfaces
                        changedInterfaces.Add(managedInterface);
                    }
                    else
                    {
                        // get rid of the interface
                        m_interfaces.Remove(managedInterface);
                        // Add it to the list of removed interfaces
                        removedInterfaces.Add(managedInterface);
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Called when a live device is removed.
        /// </summary>
        /// <param name="liveDevice">The removed device.</param>
        /// <param name="removedInterfaces">A list of interface devices that were removed.</param>
        /// <param name="changedInterfaces">A list of interface devices that were changed.</param>
        /// <param name="removedEndpointDevices">A list of endpoint devices that were removed.</param>
        /// <param name="changedEndpointDevices">A list of endpoint devices that were changed.</param>
        /// <returns>True if the controller handled the system device.</returns>
        public bool RemoveLiveDevice(ILiveDevice liveDevice, List<IManagedDeviceInternal> removedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> removedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices)
        {
            // Only live devices attached through AddVirtualLiveDevice are handled here.
            if (m_availableLiveDevices.Contains(liveDevice))
            {
                if (m_interfacesAvailable.TryGetValue(liveDevice, out IManagedInterfaceInternal managedInterface))
                {
                    m_availableLiveDevices.Remove(liveDevice);

                    // The association is removed before the unplug notification, so the virtual
                    // device is already unlinked when OnUnplugged runs.
                    liveDevice.RemoveSystemDevice();

                    if (liveDevice is VirtualLiveDevice virtualLiveDevice)
                    {
                        virtualLiveDevice.OnUnplugged();
                    }

                    // With no system device left, nothing references the interface, so it is
                    // dropped entirely.
                    if (managedInterface.SystemDevice == null)
                    {
                        m_interfaces.Remove(managedInterface);
                        m_interfacesAvailable.Remove(liveDevice);

                        removedInterfaces.Add(managedInterface);
                    }
                    else
                    {
                        ((ManagedInterface)managedInterface).LiveDevice = null;
                        m_interfacesAvailable.Remove(liveDevice);
                        changedInterfaces.Add(managedInterface);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called to allow the handler to prepare for the attribute to change.
        /// </summary>
        /// <param name="attribute">The attribute that will change.</param>
        /// <returns>True if the handler handled the change.</returns>
        public bool HandleAddressChanging(IAttributeAccessorBase attribute)
        {
            // Virtual interfaces have no address, so all the address hooks below decline.
            return false;
        }

        /// <summary>
        /// Called when the attribute changed.
        /// </summary>
        /// <param name="attribute">The attribute that changed.</param>
        /// <param name="addedInterfaces">A list of managed devices that were added.</param>
        /// <param name="changedInterfaces">A list of managed devices that were changed.</param>
        /// <param name="removedInterfaces">A list of managed devices that were removed.</param>
        /// <param name="addedEndpointDevices">A list of managed endpoint devices that were added.</param>
        /// <param name="changedEndpointDevices">A list of managed endpoint devices that were changed.</param>
        /// <param name="removedEndpointDevices">A list of managed endpoint devices that were removed.</param>
        /// <returns>True if the controller had some effect on the change.</returns>
        public bool HandleAddressChanged(IAttributeAccessorBase attribute, List<IManagedDeviceInternal> addedInterfaces, List<IManagedDeviceInternal> changedInterfaces, List<IManagedDeviceInternal> removedInterfaces, List<IManagedDeviceInternal> addedEndpointDevices, List<IManagedDeviceInternal> changedEndpointDevices, List<IManagedDeviceInternal> removedEndpointDevices)
        {
            return false;
        }

        /// <summary>
        /// Used to allow the handler to optionally match a live device that was plugged in with its corresponding offline device.
        /// </summary>
        /// <param name="managedLiveDevice">The live device.</param>
        /// <param name="systemDevice">The offline device.</param>
        /// <returns>True, if the live device was matched with the offline device.</returns>
        public bool MatchLiveDeviceToOfflineDevice(IManagedDeviceInternal managedLiveDevice, ISystemDevice systemDevice)
        {
            return false;
        }

        /// <summary>
        /// Retrieves an "empty" address appropriate for this system device.
        /// </summary>
        /// <param name="systemDevice">The system device whose matching handler 
        /// should retrieve the empty address.</param>
        /// <param name="emptyAddress">The empty (unassigned)
        ///  address of this system device.</param>
        /// <returns>Returns true if this device handler can provide an
        /// empty address for the given system device.</returns>
        public bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            emptyAddress = null;
            return false;
        }

        /// <summary>
        /// Retrieves the address attribute associated with this handler and
        /// the provided system device.
        /// </summary>
        /// <param name="systemDevice">The system device whose associated address
        /// attribute should be retrieved.</param>
        /// <returns>Returns the <see cref="AttributeAccessorBase"/> object that
        /// represents the system device's address attribute.</returns>
        public IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            return null;
        }

        /// <summary>
        /// Determines if this device handler can typically identify if a
        /// given system device's address is "unset", or in an unknown value.
        /// </summary>
        /// <param name="systemDevice">The system device to determine if it's
        /// address is unset.</param>
        /// <returns>Returns true if the system device's address is indeed unset,
        /// false if the system device's address is filled, and nothing (null) if 
        /// the system device's address cannot be determined to be unset/filled.</returns>
        public bool? IsAddressUnset(ISystemDevice systemDevice)
        {
            return null;
        }

        #endregion Public Methods

        #region Private Methods (2)

        /// <summary>
        /// Does a linear scan using reference comparison, so it finds only the exact system device
        /// instance.
        /// </summary>
        private ManagedInterface FindManagedInterfaceBySystemDevice(ISystemDevice systemDevice)
        {
            for (int i = 0; i < m_interfaces.Count; i++)
            {
                IManagedInterface managedInterface = m_interfaces[i];

                if (managedInterface.SystemDevice == systemDevice)
                {
                    return (ManagedInterface)managedInterface;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the device by ID through the ISystemDeviceComparer on the dictionary. It
        /// returns null when the device is absent.
        /// </summary>
        private ManagedInterface FindSystemDevice(ISystemDevice systemDevice)
        {
            // Try to lookup in the global list
            m_interfacesInShow.TryGetValue(systemDevice, out IManagedInterfaceInternal deviceInGlobalList);
            return (ManagedInterface)deviceInGlobalList;
        }

        #endregion Private Methods
        #endregion Methods
    }
}
