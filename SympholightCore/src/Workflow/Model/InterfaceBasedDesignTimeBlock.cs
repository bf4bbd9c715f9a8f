/*
 * Base for blocks that target a device and work through one functional interface type of that
 * device. The constructors check the dependencies and subscribe to the repository's added and
 * removed events. They then resolve the target id to a managed device by matching SystemDevice.ID.
 * The Device setter moves the LiveDeviceChanged subscription. SetInterface and the repository
 * handlers move the IsConnectedChanged subscription, so connection changes reach the
 * OnInterfaceConnected and OnInterfaceDisconnected hooks. Subclasses override the empty virtual
 * hooks, and OnDestroy removes every subscription this class made.
 */
using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Interfaces;


namespace SympholightCore.Workflow.Model {
    internal abstract class InterfaceBasedDesignTimeBlock<TInterfaceType> : TargetBasedDesignTimeBlock where TInterfaceType : IFunctionalInterface {
        protected readonly IFunctionalInterfaceRepository<TInterfaceType> _interfaceRepository;
        protected readonly FunctionalInterfaceProvider _interfaceProvider;

        /// <summary>
        /// Kept so that OnTargetIdChanged can look up the device list again when the target
        /// changes.
        /// </summary>
        private readonly IDevicesManager _devicesManager;

        /// <summary>
        /// Stored untyped. The Interface property casts it back to TInterfaceType. It stays null
        /// until SetInterface or a matching repository add sets it.
        /// </summary>
        private IFunctionalInterface _interface;
        private IManagedDevice _device;

        protected InterfaceBasedDesignTimeBlock(IDesignTimeWorkflowModel owner,
                                                IBlockType type,
                                                string targetId,
                                                double posX,
                                                double posY,
                                                Guid tabView,
                                                Guid blockId,
                                                WorkflowScheduleModes scheduleMode,
                                                Guid scheduleInstance,
                                                IDevicesManager devicesManager,
                                                FunctionalInterfaceProvider interfaceProvider,
                                                IFunctionalInterfaceRepository<TInterfaceType> interfaceRepository)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80) {
            // These checks run only after the base constructor has finished.
            if (devicesManager == null) {
                throw new ArgumentNullException(nameof(devicesManager));
            }

            if (interfaceProvider == null) {
                throw new ArgumentNullException(nameof(interfaceProvider));
            }

            if (interfaceRepository == null) {
                throw new ArgumentNullException(nameof(interfaceRepository));
            }

            _devicesManager = devicesManager;
            _interfaceProvider = interfaceProvider;
            _interfaceRepository = interfaceRepository;
            // The subscriptions are made before Device is resolved. Until then the added handler
            // compares against a null Device.
            _interfaceRepository.InterfaceAdded += HandleInterfaceRepositoryInterfaceAdded;
            _interfaceRepository.InterfaceRemoved += HandleInterfaceRepositoryInterfaceRemoved;

            var devices = devicesManager.GetInterfaces();

            // new Guid throws for a null or malformed targetId, so this constructor needs a valid
            // id. Copying into a List gives FindDevice the indexed list it needs. Setting Device
            // calls OnSystemDeviceChanged, and any override runs before the derived constructor's
            // body.
            Device = FindDevice(new Guid(targetId), new List<IManagedDevice>(devices));
        }

        protected InterfaceBasedDesignTimeBlock(IDesignTimeWorkflowModel owner,
                                                IBlockType type,
                                                string targetId,
                                                string hardwareId,
                                                double posX,
                                                double posY,
                                                Guid tabView,
                                                Guid blockId,
                                                WorkflowScheduleModes scheduleMode,
                                                Guid scheduleInstance,
                                                IDevicesManager devicesManager,
                                                FunctionalInterfaceProvider interfaceProvider,
                                                IFunctionalInterfaceRepository<TInterfaceType> interfaceRepository)
            : base(owner, type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80) {
            if (devicesManager == null) {
                throw new ArgumentNullException(nameof(devicesManager));
            }

            if (interfaceProvider == null) {
                throw new ArgumentNullException(nameof(interfaceProvider));
            }

            if (interfaceRepository == null) {
                throw new ArgumentNullException(nameof(interfaceRepository));
            }

            _devicesManager = devicesManager;
            _interfaceProvider = interfaceProvider;
            _interfaceRepository = interfaceRepository;
            _interfaceRepository.InterfaceAdded += HandleInterfaceRepositoryInterfaceAdded;
            _interfaceRepository.InterfaceRemoved += HandleInterfaceRepositoryInterfaceRemoved;

            var devices = devicesManager.GetInterfaces();

            // Unlike the other constructor, a null or empty targetId is accepted and leaves the
            // block with no device. The device list is passed on without copying.
            Device = string.IsNullOrEmpty(targetId)
                         ? null
                         : FindDevice(new Guid(targetId), devices);
        }

        /// <summary>
        /// Setting the same device again unsubscribes and resubscribes, so the handler stays
        /// attached once. OnSystemDeviceChanged is called on every set, even when the device is
        /// unchanged.
        /// </summary>
        public IManagedDevice Device {
            get => _device;
            private set {
                var oldDevice = _device;
                if (_device != null) {
                    _device.LiveDeviceChanged -= HandleDeviceLiveDeviceChanged;
                }

                _device = value;
                if (_device != null) {
                    _device.LiveDeviceChanged += HandleDeviceLiveDeviceChanged;
                }

                OnSystemDeviceChanged(oldDevice, _device);
            }
        }

        /// <summary>
        /// Returns the held interface cast to the block's interface type, or the default when none
        /// is held.
        /// </summary>
        protected TInterfaceType Interface => (TInterfaceType)_interface;

        protected virtual void OnSystemDeviceChanged(IManagedDevice oldDevice, IManagedDevice newDevice) {
        }

        /// <summary>
        /// Drops the connection subscription and repository subscriptions. The device's
        /// LiveDeviceChanged subscription is removed as well.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            if (_device != null) {
                _device.LiveDeviceChanged -= HandleDeviceLiveDeviceChanged;
            }

            // Only the interface still held is unsubscribed. One already dropped by the removed
            // handler has been unsubscribed there.
            if (_interface?.LiveInterface is IConnectionBasedLiveInterface connectableLiveInterface) {
                connectableLiveInterface.IsConnectedChanged -= HandleInterfaceIsConnectedChanged;
            }

            _interfaceRepository.InterfaceAdded -= HandleInterfaceRepositoryInterfaceAdded;
            _interfaceRepository.InterfaceRemoved -= HandleInterfaceRepositoryInterfaceRemoved;
        }

        /// <summary>
        /// The steps run in order: unsubscribe from the old live interface, remember the old value,
        /// store the new one, notify subclasses, then subscribe to the new one. During
        /// OnInterfaceChanged the Interface property already returns the new value. Passing null
        /// clears the interface, and nothing is subscribed afterwards.
        /// </summary>
        protected void SetInterface(TInterfaceType ifc) {
            if (_interface?.LiveInterface is IConnectionBasedLiveInterface connectableLiveInterface) {
                connectableLiveInterface.IsConnectedChanged -= HandleInterfaceIsConnectedChanged;
            }

            var oldIfc = Interface;

            _interface = ifc;

            OnInterfaceChanged(oldIfc, ifc);

            if (_interface?.LiveInterface is IConnectionBasedLiveInterface connectableLiveInterface2) {
                connectableLiveInterface2.IsConnectedChanged += HandleInterfaceIsConnectedChanged;
            }
        }

        protected override void OnTargetIdChanged(string oldTargetId, string newTargetId) {
            base.OnTargetIdChanged(oldTargetId, newTargetId);
            // A null or empty id clears Device. The _devicesManager check also clears it if this
            // runs before the constructor has assigned the field. A non-empty id that matches no
            // device clears it as well, because FindDevice returns null. A malformed id throws
            // from new Guid.
            if (!string.IsNullOrEmpty(newTargetId) && _devicesManager != null) {
                var devices = _devicesManager.GetInterfaces();
                var id = new Guid(newTargetId);

                Device = FindDevice(id, new List<IManagedDevice>(devices));
                return;
            }

            Device = null;
        }

        protected virtual void OnInterfaceChanged(TInterfaceType oldInterface, TInterfaceType newInterface) {
        }

        protected virtual void OnInterfaceAdded(TInterfaceType ifc) {
        }

        protected virtual void OnInterfaceRemoved(TInterfaceType ifc) {
        }

        protected virtual void OnInterfaceConnected(TInterfaceType ifc) {
        }

        protected virtual void OnInterfaceDisconnected(TInterfaceType ifc) {
        }

        protected virtual void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice) {
        }

        private void HandleDeviceLiveDeviceChanged(object sender, ValueChangedEventArgs<ILiveDevice> e) {
            OnLiveDeviceChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Invoked when the <see cref="IFunctionalInterfaceRepository{TInterfaceType}"/> has a new <see cref="TInterfaceType"/> available
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">Details about this event</param>
        private void HandleInterfaceRepositoryInterfaceAdded(object sender, ValueEventArgs<TInterfaceType> e) {
            // The system device of the resolved Device is compared with the new interface's device
            // using ==. The interface is stored whenever they match. OnInterfaceAdded is called
            // and the connection handler attached only when its live interface is
            // connection-based.
            if (Device?.SystemDevice == e.Value.Device) {
                _interface = e.Value;
                if (_interface.LiveInterface is IConnectionBasedLiveInterface connectableLiveInterface) {
                    connectableLiveInterface.IsConnectedChanged += HandleInterfaceIsConnectedChanged;
                    OnInterfaceAdded(Interface);
                }
            }
        }

        /// <summary>
        /// Invoked when the <see cref="IFunctionalInterfaceRepository{TInterfaceType}"/> will no longer contain an ifc
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">Details about this event</param>
        private void HandleInterfaceRepositoryInterfaceRemoved(object sender, ValueEventArgs<TInterfaceType> e) {
            // The object cast makes this an identity comparison. Removing any interface other than
            // the one held is ignored.
            if ((object)e.Value == _interface) {
                if (_interface?.LiveInterface is IConnectionBasedLiveInterface connectableLiveInterface) {
                    connectableLiveInterface.IsConnectedChanged -= HandleInterfaceIsConnectedChanged;
                }

                _interface = null;
                OnInterfaceRemoved(e.Value);
            }
        }

        /// <summary>
        /// The new flag picks the hook. The hooks receive the currently held Interface, not the
        /// event sender.
        /// </summary>
        private void HandleInterfaceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e) {
            if (e.NewValue) {
                OnInterfaceConnected(Interface);
            } else {
                OnInterfaceDisconnected(Interface);
            }
        }

        /// <summary>
        /// A linear scan where the first match wins and devices without a SystemDevice are skipped.
        /// For [A with no SystemDevice, B with ID X, C with ID X] and X, it returns B. An empty
        /// list or no match gives null.
        /// </summary>
        private static IManagedDevice FindDevice(Guid deviceId, IReadOnlyList<IManagedDevice> devices) {
            IManagedDevice result = null;

            for (var i = 0; i < devices.Count; i++) {
                var device = devices[i];

                if (device.SystemDevice != null && device.SystemDevice.ID == deviceId) {
                    result = device;
                    break;
                }
            }

            return result;
        }
    }
}
