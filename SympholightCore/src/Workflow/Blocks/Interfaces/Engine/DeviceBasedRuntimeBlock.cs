/*
 * Base for blocks bound to one managed device, located by a target Guid first among the manager's
 * interfaces and then among its endpoint devices. It keeps a bool IsDeviceAvailable port equal to
 * the device being both online and available. That value is updated on device events and re-sent
 * when the port is connected or the workflow resumes. The Device setter swaps subscriptions and
 * notifies derived classes through OnManagedDeviceChanged and, when the live device reference
 * differs, OnLiveDeviceChanged. Device is re-resolved when the target id changes or when the
 * manager adds a matching shown device; OnDestroy releases every subscription.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using SympholightCore.Cache;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    /// <summary>
    /// Base class for every <see cref="RuntimeBlock"/> that needs to access a device
    /// </summary>
    internal abstract class DeviceBasedRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Null-checked before each use.
        /// </summary>
        private readonly RuntimeDataPort<bool> _isDeviceAvailablePort;
        private IManagedDevice _device;

        protected DeviceBasedRuntimeBlock(RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            IBlockType blockType,
            IDevicesManager devicesManager,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            Guid targetId)
            : base(owner, notifyInitialized, blockType, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId.ToString())
        {
            if (devicesManager == null)
            {
                // A null manager raises ArgumentException rather than ArgumentNullException.
                throw new ArgumentException("devicesManager");
            }

            DevicesManager = devicesManager;

            _isDeviceAvailablePort = GetPort<bool, bool>(DeviceBasedBlock.IsDeviceAvailable);

            var interfaces = devicesManager.GetInterfaces();
            // Assigns the field directly instead of going through the Device setter, so
            // OnManagedDeviceChanged and OnLiveDeviceChanged are not called from the base
            // constructor. The interfaces are copied into a list to match FindDevice's IList
            // parameter.
            _device = FindDevice(targetId, new List<IManagedDevice>(interfaces));

            if (_device == null)
            {
                // in case TargetId is not in the list of interfaces we try to check whether it's an endpoint
                var endpointDevices = devicesManager.GetEndpointDevices();
                _device = FindDevice(targetId, endpointDevices);
            }

            if (_device != null)
            {
                _device.LiveDeviceChanged += HandleDeviceLiveDeviceChanged;
                _device.IsOnlineChanged += HandleDeviceIsOnlineAndAvailableChanged;
                _device.IsAvailableChanged += HandleDeviceIsOnlineAndAvailableChanged;
            }

            // Initialize Port
            UpdateIsAvailablePort(_device != null && _device.IsOnline && _device.IsAvailable);

            // Subscribe to DevicesManager events
            DevicesManager.InterfacesChanged += HandleDevicesManagerDevicesChanged;
            // Both manager events share one handler, which reacts only to AddRange.
            DevicesManager.EndpointDevicesChanged += HandleDevicesManagerDevicesChanged;
        }

        /// <summary>
        /// Gets the <see cref="IManagedDevice"/> that the block is connected to.
        /// </summary>
        public IManagedDevice Device
        {
            get { return _device; }
            private set
            {
                // The old live device is captured before the swap so that OnLiveDeviceChanged
                // receives the previous value.
                var oldDevice = _device;
                var oldLiveDevice = _device?.LiveDevice;

                if (_device != null)
                {
                    // Handlers are removed before they are re-added, so assigning the same device
                    // twice does not duplicate them.
                    _device.LiveDeviceChanged -= HandleDeviceLiveDeviceChanged;
                    _device.IsOnlineChanged -= HandleDeviceIsOnlineAndAvailableChanged;
                    _device.IsAvailableChanged -= HandleDeviceIsOnlineAndAvailableChanged;
                }

                _device = value;

                if (_device != null)
                {
                    _device.LiveDeviceChanged += HandleDeviceLiveDeviceChanged;
                    _device.IsOnlineChanged += HandleDeviceIsOnlineAndAvailableChanged;
                    _device.IsAvailableChanged += HandleDeviceIsOnlineAndAvailableChanged;
                }

                OnManagedDeviceChanged(oldDevice, _device);

                var newLiveDevice = _device?.LiveDevice;
                // Compared by reference. OnManagedDeviceChanged is still called even when old and
                // new are the same device.
                if (!ReferenceEquals(oldLiveDevice, newLiveDevice))
                {
                    OnLiveDeviceChanged(oldLiveDevice, newLiveDevice);
                }

                UpdateIsAvailablePort(_device != null && _device.IsOnline && _device.IsAvailable);
            }
        }

        protected IDevicesManager DevicesManager { get; }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DevicesManager.InterfacesChanged -= HandleDevicesManagerDevicesChanged;
            DevicesManager.EndpointDevicesChanged -= HandleDevicesManagerDevicesChanged;
            // Removes the device subscriptions and, if a live device existed, reports it as
            // changed to null. The availability port becomes false.
            Device = null;
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);

            if (!string.IsNullOrEmpty(newTargetId))
            {
                var interfaces = DevicesManager.GetInterfaces();
                // A non-empty target id must be a valid Guid string, or a FormatException is
                // thrown.
                var targetId = new Guid(newTargetId);
                Device = FindDevice(targetId, new List<IManagedDevice>(interfaces));
                if (Device == null)
                {
                    var endpointDevices = DevicesManager.GetEndpointDevices();
                    Device = FindDevice(targetId, endpointDevices);
                }
            }
            else
            {
                // An empty target id unbinds the device, which drives the availability port to
                // false.
                Device = null;
            }
        }

        protected virtual void OnManagedDeviceChanged(IManagedDevice oldDevice, IManagedDevice newDevice)
        {
        }

        protected virtual void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
        }

        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            if (ReferenceEquals(connection.OutPort?.PortDescriptor, DeviceBasedBlock.IsDeviceAvailable))
            {
                // Re-sends the unchanged value so the newly connected input receives it.
                // UpdateIsAvailablePort would skip this because the value did not change.
                _isDeviceAvailablePort?.SetValueFromOwner(this, _isDeviceAvailablePort.CurrentValue);
            }
        }

        internal override void ResumeAfterPause()
        {
            base.ResumeAfterPause();

            // Re-publishes availability after a pause for the same reason.
            _isDeviceAvailablePort?.SetValueFromOwner(this, _isDeviceAvailablePort.CurrentValue);
        }

        private void UpdateIsAvailablePort(bool isAvailable)
        {
            // Writes only when the value actually changes.
            if (_isDeviceAvailablePort != null && _isDeviceAvailablePort.CurrentValue != isAvailable)
            {
                _isDeviceAvailablePort.SetValueFromOwner(this, isAvailable);
            }
        }

        private void HandleDeviceIsOnlineAndAvailableChanged(object sender, EventArgs e)
        {
            UpdateIsAvailablePort(_device != null && _device.IsOnline && _device.IsAvailable);
        }

        /// <summary>
        /// Tries to find an interface for a given <see cref="Guid"/> which represents the LogicalDevice
        /// </summary>
        /// <param name="deviceId">The <see cref="Guid"/> which represents the Id of a <see cref="ISystemDevice"/></param>
        /// <param name="devices">The collection of <see cref="IManagedDevice"/> which is searched for a match</param>
        private static IManagedDevice FindDevice(Guid deviceId, IList<IManagedDevice> devices)
        {
            // Returns the first device whose SystemDevice.ID matches, or null if none does.
            // Devices without a SystemDevice are skipped.
            IManagedDevice device = null;

            for (var i = 0; i < devices.Count; i++)
            {
                var managedDevice = devices[i];
                if (managedDevice.SystemDevice != null && managedDevice.SystemDevice.ID == deviceId)
                {
                    device = managedDevice;
                    break;
                }
            }

            return device;
        }

        private void HandleDevicesManagerDevicesChanged(object sender, ListChangedEventArgs<IManagedDevice> e)
        {
            // Only AddRange is handled, so other list actions, including removals, leave Device as
            // it is. A new item must be shown and must match TargetId, compared as Guid strings.
            if (e.Action == ListAction.AddRange)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    if (e.NewItems[i].IsShowElement)
                    {
                        if (e.NewItems[i].SystemDevice != null && e.NewItems[i].SystemDevice.ID.ToString() == TargetId)
                        {
                            // The first match is taken and the scan stops, even if that device is
                            // already bound.
                            Device = e.NewItems[i];
                            return;
                        }
                    }
                }
            }
        }

        private void HandleDeviceLiveDeviceChanged(object sender, ValueChangedEventArgs<ILiveDevice> e)
        {
            // Availability is read from the event's new live device. Derived classes are notified
            // on every event, without a reference comparison.
            UpdateIsAvailablePort(e.NewValue != null && e.NewValue.IsOnline && e.NewValue.IsAvailable);
            OnLiveDeviceChanged(e.OldValue, e.NewValue);
        }
    }
}
