#region Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

#endregion

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    #region Imports

    #endregion

    /// <summary>
    /// Represents a factory for <see cref="IDesignTimeBlock"/> devices that depend on the state of devices within the system.
    /// </summary>
    internal abstract class DeviceBasedDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        #region Fields and Properties

        /// <summary>
        /// Receives target instance additions and removals, and supplies the blocks whose hardware
        /// ids are refreshed.
        /// </summary>
        private readonly IDesignTimeWorkflowModel _workflowModel;
        private readonly ISynchronizationTarget _synchronizationTarget;

        /// <summary>
        /// Holds only devices of a monitored type that AcceptsDevice approved, with no duplicates.
        /// It is mutated only inside the synchronization target, apart from the initial fill in the
        /// constructor.
        /// </summary>
        private readonly List<ISystemDevice> _devices;
        /// <summary>
        /// A copy of the constructor argument, so later changes to the caller's sequence have no
        /// effect.
        /// </summary>
        private readonly List<ISystemDeviceType> _deviceTypes;

        /// <summary>
        /// Gets a value indicating whether this block creates design time blocks for specific targets.
        /// </summary>
        /// <value><c>true</c> if block based blocks get created; otherwise <c>false</c>.</value>
        /// <seealso cref="DesignTimeBlockFactory.CreateDesignTimeBlock"/>
        public override bool CreatesInstanceBasedBlocks
        {
            // Blocks are always bound to a specific device target, never created as a generic
            // block.
            get { return true; }
        }

        /// <summary>
        /// Gets the system devices.
        /// </summary>
        public ReadOnlyCollection<ISystemDevice> Devices { get; }

        public ReadOnlyCollection<ISystemDeviceType> DeviceTypes { get; }

        /// <summary>
        /// Gets the system model containing all hardware connected to the system.
        /// </summary>
        protected ISystemModel SystemModel { get; }

        /// <summary>
        /// Gets the device manager.
        /// </summary>
        protected IDevicesManager DevicesManager { get; }

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceBasedDesignTimeBlockFactory"/> class.
        /// </summary>
        /// <param name="manufacturedType">The type of blocks to produce.</param>
        /// <param name="devicesManager">Manages the hardware.</param>
        /// <param name="topologyObserver">Observers the underlying hardware model.</param>
        /// <param name="deviceTypes">The device types that are to be monitored.</param>
        /// <param name="workflowModel">The workflow.</param>
        /// <param name="synchronizationTarget">The synchronization provider.</param>
        /// <param name="visualHierarchy">Determines where in the visual tree the block is located.</param>
        protected DeviceBasedDesignTimeBlockFactory(IBlockType manufacturedType, IDevicesManager devicesManager,
            WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes, IDesignTimeWorkflowModel workflowModel,
            ISynchronizationTarget synchronizationTarget, HierarchyElement visualHierarchy)
            : base(manufacturedType, visualHierarchy)
        {
            // Checked before any subscription, so a failed construction leaves no event handlers
            // attached. topologyObserver and devicesManager are not checked and throw on first use
            // when null.
            if (workflowModel == null)
            {
                throw new ArgumentNullException("workflowModel");
            }
            if (synchronizationTarget == null)
            {
                throw new ArgumentNullException("synchronizationTarget");
            }

            // Devices is a live read-only view over _devices, so readers see later additions
            // without re-fetching.
            _devices = new List<ISystemDevice>();
            Devices = _devices.AsReadOnly();

            _deviceTypes = new List<ISystemDeviceType>(deviceTypes);
            DeviceTypes = _deviceTypes.AsReadOnly();

            // The fields must be assigned before the initial add. TryAddDevicesInternal uses
            // DevicesManager and _workflowModel, and calls virtual members that may reach
            // SystemModel.
            SystemModel = topologyObserver.Model;
            DevicesManager = devicesManager;
            _workflowModel = workflowModel;
            _synchronizationTarget = synchronizationTarget;

            // Add relevant devices
            TryAddDevicesInternal(new List<IManagedDevice>(DevicesManager.GetInterfaces()));

            // handle endpoint updates
            DevicesManager.EndpointDevicesChanged += HandleDevicesManagerEndpointDevicesChanged;
            // Interface changes use the same handler as endpoint changes. Only Add and Replace are
            // handled, so removals from the devices manager do not drop devices here.
            DevicesManager.InterfacesChanged += HandleDevicesManagerEndpointDevicesChanged;

            // handle all changes of interest in the system model
            topologyObserver.DeviceNameChanged += HandleTopologyObserverDeviceNameChanged;
            topologyObserver.DevicesChanged += HandleTopologyObserverDevicesChanged;
            topologyObserver.AttributeChanged += HandleTopologyObserverAttributeChanged;
        }

        #endregion

        #region DesignTimeBlockFactory Members

        /// <summary>
        /// Called for the <see cref="CreateDesignTimeBlock"/> operation.
        /// </summary>
        /// <param name="owner">The workflow model.</param>
        /// <param name="targetId">The target id.</param>
        /// <param name="posX">The x position location.</param>
        /// <param name="posY">The y position location.</param>
        /// <param name="tabView">The ID of the tab view.</param>
        /// <param name="blockId">An optional block instance id.</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">The block ID of the schedule block.</param>
        /// <returns></returns>
        protected abstract IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId,
            double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance);

        /// <summary>
        /// Finds the interface on device with the given unique ID.
        /// </summary>
        /// <param name="targetId">The system device interface.</param>
        /// <param name="interfaceType">The type of access that is destined.</param>
        /// <returns></returns>
        public IBusInterface FindBusInterface(string targetId, IBusInterfaceType interfaceType)
        {
            // Returns null when the target id is unknown. Ids are compared as the string form of
            // the device ID.
            IBusInterface result = null;
            ISystemDevice systemDevice = null;
            for (int i = 0; i < Devices.Count; i++)
            {
                ISystemDevice device = Devices[i];
                if (device.ID.ToString() == targetId)
                {
                    systemDevice = device;
                    break;
                }
            }
            if (systemDevice != null)
            {
                result = systemDevice.FindSoleInterface(interfaceType);
            }
            return result;
        }

        /// <summary>
        /// Gets the interfaces on device with the given unique ID.
        /// </summary>
        /// <param name="targetId">The system device interface.</param>
        /// <param name="interfaceType">The type of access that is destined.</param>
        /// <returns>Returns a read only collection of all interfaces matching the <paramref name="interfaceType"/>.</returns>
        public ReadOnlyCollection<IBusInterface> GetInterfaces(string targetId, IBusInterfaceType interfaceType)
        {
            // Returns null, not an empty collection, when the device is unknown.
            ReadOnlyCollection<IBusInterface> interfaces = null;
            ISystemDevice systemDevice = GetSystemDevice(targetId);
            if (systemDevice != null)
            {
                interfaces = systemDevice.GetInterfaces(interfaceType);
            }
            return interfaces;
        }

        /// <summary>
        /// Null means either that the target is unknown or that the device currently has no live
        /// connection.
        /// </summary>
        protected internal string GetHardwareIdForTarget(string targetId)
        {
            IManagedDevice managedDevice = GetManagedDevice(targetId);
            if (managedDevice == null)
            {
                return null;
            }
            return managedDevice.LiveDevice?.GetIdentifierString();
        }

        /// <summary>
        /// Gets the system device that has the given ID.
        /// </summary>
        /// <param name="targetId">The device ID.</param>
        /// <returns>Returns a handle for the <see cref="ISystemDevice"/>, which is associated with the given ID.</returns>
        protected ISystemDevice GetSystemDevice(string targetId)
        {
            // Linear search by string id. A null or non-matching id returns null.
            ISystemDevice systemDevice = null;
            for (int i = 0; i < Devices.Count; i++)
            {
                ISystemDevice device = Devices[i];
                if (device.ID.ToString() == targetId)
                {
                    systemDevice = device;
                    break;
                }
            }

            return systemDevice;
        }

        protected IManagedDevice GetManagedDevice(ISystemDevice systemDevice)
        {
            return DevicesManager.GetManagedDevice(systemDevice);
        }

        /// <summary>
        /// When the device has no name, both the tree node and the target name fall back to the
        /// block type display name.
        /// </summary>
        protected virtual TargetInstance GetTargetInstance(IManagedDevice managedDevice)
        {
            string hardwareId = null;
            if (managedDevice.LiveDevice != null)
            {
                hardwareId = managedDevice.LiveDevice.GetIdentifierString();
            }
            ISystemDevice device = managedDevice.SystemDevice;
            HierarchyElement hierarchy = new HierarchyElement(VisualHierarchy)
            {
                DisplayName = device.Name ?? ManufacturedType.DisplayName
            };
            string deviceName = device.Name ?? ManufacturedType.DisplayName;
            return new TargetInstance(device.ID.ToString(), hardwareId, deviceName, device.Type.DisplayName,
                ManufacturedType, hierarchy, managedDevice.SystemDeviceID);
        }

        /// <summary>
        /// Hook for subclasses to reject devices of a supported type. Rejected devices are neither
        /// stored nor published as targets.
        /// </summary>
        protected virtual bool AcceptsDevice(ISystemDevice device)
        {
            return true;
        }

        /// <summary>
        /// Called on the observer's thread without synchronization, so overrides must marshal
        /// themselves if they touch shared state.
        /// </summary>
        protected virtual void OnDeviceAttributeChanged(IAttributeAccessorBase attribute)
        {
        }

        #endregion

        #region Misc

        /// <summary>
        /// Adds the give device into the collection(s).
        /// </summary>
        /// <param name="device">The system device.</param>
        protected void AddDevice(ISystemDevice device)
        {
            // The managed device is resolved inside the synchronized call, so it reflects the
            // state at execution time.
            _synchronizationTarget.ExecuteSynchronized(() => TryAddDeviceInternal(GetManagedDevice(device)));
        }

        /// <summary>
        /// Removes the give device from the collection(s).
        /// </summary>
        /// <param name="device">The system device.</param>
        protected void RemoveDevice(ISystemDevice device)
        {
            _synchronizationTarget.ExecuteSynchronized(() => RemoveDeviceInternal(device));
        }

        internal IManagedDevice GetManagedDevice(string targetId)
        {
            IManagedDevice managedDevice = null;
            ISystemDevice device = GetSystemDevice(targetId);
            if (device != null)
            {
                managedDevice = DevicesManager.GetManagedDevice(device);
            }
            return managedDevice;
        }

        /// <summary>
        /// Creates an instance of a design time block for the given target.
        /// </summary>
        /// <param name="owner">The workflow model.</param>
        /// <param name="targetId">The target id.</param>
        /// <param name="posX">The x position location.</param>
        /// <param name="posY">The y position location.</param>
        /// <param name="tabView">The ID of the tab view.</param>
        /// <param name="blockId">An optional block instance id.</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">The block ID of the schedule block.</param>
        /// <returns></returns>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The subclass builds the block. The base then renames it to the device type name, but
            // only when targetId parses as a Guid and the device is in the system model.
            IDesignTimeBlock designTimeBlock = OnCreateDesignTimeBlock(owner, targetId, posX, posY, tabView, blockId, scheduleMode,
                scheduleInstance);
            if (designTimeBlock != null && Guid.TryParse(targetId, out Guid id))
            {
                ISystemDevice systemDevice = null;
                if ((systemDevice = SystemModel.GetDevice(id)) != null)
                {
                    designTimeBlock.DisplayName = systemDevice.Type.DisplayName;
                }
            }

            return designTimeBlock;
        }

        private void HandleTopologyObserverDevicesChanged(object sender, ListChangedEventArgs<ISystemDevice> e)
        {
            switch (e.Action)
            {
                case ListAction.Add:
                    // Model devices are mapped to managed devices. Devices with no managed
                    // counterpart are skipped by the null checks in TryAddDeviceInternal.
                    _synchronizationTarget.ExecuteSynchronized(() => AddDevicesInternal(e.NewItems));
                    break;

                case ListAction.Replace:
                    // On replace, only the old items are removed. New items arrive through the
                    // devices manager events.
                    _synchronizationTarget.ExecuteSynchronized(() =>
                    {
                        if (e.OldItems != null)
                        {
                            RemoveDevicesInternal(e.OldItems);
                        }
                    });
                    break;

                case ListAction.Remove:
                    _synchronizationTarget.ExecuteSynchronized(() => RemoveDevicesInternal(e.OldItems));
                    break;

                case ListAction.Clear:
                    // Every target instance is removed before the list is emptied.
                    _synchronizationTarget.ExecuteSynchronized(ClearDevicesInternal);
                    break;
            }
        }

        private void HandleDevicesManagerEndpointDevicesChanged(object sender, ListChangedEventArgs<IManagedDevice> e)
        {
            switch (e.Action)
            {
                case ListAction.Add:
                    _synchronizationTarget.ExecuteSynchronized(() => TryAddDevicesInternal(e.NewItems));
                    break;

                case ListAction.Replace:
                    _synchronizationTarget.ExecuteSynchronized(() =>
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            IManagedDevice device = e.NewItems[i];
                            // The IsShowElement filter matches the one in TryAddDevicesInternal,
                            // so replaced items are treated like added ones.
                            if (device.IsShowElement)
                            {
                                TryAddDeviceInternal(device);
                            }
                        }
                    });
                    break;
            }
        }

        private void HandleTopologyObserverDeviceNameChanged(object sender, DeviceNameChangedEventArgs e)
        {
            List<TargetInstance> targetInstances;
            if (_workflowModel.AvailableTargetInstances.TryGetValue(ManufacturedType, out targetInstances))
            {
                for (int i = 0; i < targetInstances.Count; i++)
                {
                    TargetInstance targetInstance = targetInstances[i];
                    // Only the first matching target is renamed. An unchanged name is skipped, so
                    // no redundant rename is raised.
                    if (e.Id.ToString() == targetInstance.Id && targetInstance.DisplayName != e.Name)
                    {
                        targetInstance.DisplayName = e.Name;
                        TargetInstanceRenamed(targetInstance, targetInstance.DisplayName);
                        break;
                    }
                }
            }
        }

        private void HandleTopologyObserverAttributeChanged(object sender, DeviceAttributeChangedEventArgs e)
        {
            OnDeviceAttributeChanged(e.Attribute);
        }

        /// <summary>
        /// Only devices marked as show elements are considered. Others are ignored entirely,
        /// including the hardware id refresh.
        /// </summary>
        private void TryAddDevicesInternal(IList<IManagedDevice> devices)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                IManagedDevice device = devices[i];
                if (device.IsShowElement)
                {
                    TryAddDeviceInternal(device);
                }
            }
        }

        /// <summary>
        /// Type match and duplicate checks come first. Example: a second add of the same device
        /// skips the target instance but still runs the hardware id refresh below.
        /// </summary>
        private void TryAddDeviceInternal(IManagedDevice device)
        {
            for (int i = 0; i < _deviceTypes.Count; i++)
            {
                // A null device or system device compares against null and matches no supported
                // type.
                if (_deviceTypes[i] == device?.SystemDevice?.Type)
                {
                    if (device != null && !_devices.Contains(device.SystemDevice) && AcceptsDevice(device.SystemDevice))
                    {
                        _devices.Add(device.SystemDevice);
                        // create a target instance and delegate it to the model
                        TargetInstance targetInstance = GetTargetInstance(device);
                        _workflowModel.AddTargetInstance(ManufacturedType, targetInstance);
                    }

                    break;
                }
            }

            // Runs whether or not the device was added. This lets a device that was already known
            // push its new hardware id to existing blocks when it comes online.
            string hardwareId = device?.LiveDevice?.GetIdentifierString();
            if (!string.IsNullOrEmpty(hardwareId))
            {
                // Blocks hold the system device id as their target id, so the comparison is done
                // in string form.
                string deviceId = device.SystemDeviceID.ToString();
                // this next foreach does not scale to hundreds of blocks, but we are talking edge cases here
                // the preferred block for a given target is updated due to async updating of available target instances
                foreach (IDesignTimeBlock block in _workflowModel.GetBlocksByType(ManufacturedType))
                {
                    if (block.TargetId == deviceId)
                    {
                        block.HardwareId = hardwareId;
                    }
                }
            }
        }

        private void AddDevicesInternal(IList<ISystemDevice> devices)
        {
            foreach (ISystemDevice device in devices)
            {
                TryAddDeviceInternal(GetManagedDevice(device));
            }
        }

        private void RemoveDevicesInternal(IList<ISystemDevice> devices)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                ISystemDevice device = devices[i];
                RemoveDeviceInternal(device);
            }
        }

        private void RemoveDeviceInternal(ISystemDevice device)
        {
            // Only devices that were actually tracked cause a target removal. Unknown devices are
            // ignored.
            if (_devices.Remove(device))
            {
                _workflowModel.RemoveTargetInstance(ManufacturedType, device.ID.ToString());
            }
        }

        private void ClearDevicesInternal()
        {
            for (int i = 0; i < _devices.Count; i++)
            {
                _workflowModel.RemoveTargetInstance(ManufacturedType, _devices[i].ID.ToString());
            }
            _devices.Clear();
        }

        private static void TargetInstanceRenamed(TargetInstance targetInstance, string newName)
        {
            // This edits the current tree node in place. The DeviceAccess factory's
            // DisplayNameChanged handler may already have replaced that node.
            targetInstance.TreeHierarchy.DisplayName = newName;
        }

        #endregion
    }
}
