/*
 * Adds tracking of one functional interface of type TInterfaceType on top of a device-based block,
 * using a repository's add and remove events. An added interface whose device id matches TargetId
 * becomes the current one, and removing the current interface clears it; both changes are
 * forwarded to virtual hooks. When the live interface is connection-based, its IsConnectedChanged
 * event is forwarded to OnInterfaceConnected or OnInterfaceDisconnected. SetInterface lets derived
 * classes replace the interface directly while moving that subscription.
 */
using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal abstract class InterfaceBasedRuntimeBlock<TInterfaceType> : DeviceBasedRuntimeBlock where TInterfaceType : IFunctionalInterface
    {
        protected readonly FunctionalInterfaceProvider _interfaceProvider;
        protected readonly IFunctionalInterfaceRepository<TInterfaceType> _interfaceRepository;
        /// <summary>
        /// Stored as IFunctionalInterface and cast to TInterfaceType by the Interface property.
        /// </summary>
        private IFunctionalInterface _interface;

        protected InterfaceBasedRuntimeBlock(RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            IBlockType blockType,
            IDevicesManager devicesManager,
            FunctionalInterfaceProvider interfaceProvider,
            IFunctionalInterfaceRepository<TInterfaceType> interfaceRepository,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            if (interfaceProvider == null)
            {
                // Both dependencies are checked before any repository subscription is made.
                throw new ArgumentNullException("interfaceProvider");
            }

            if (interfaceRepository == null)
            {
                throw new ArgumentNullException("interfaceRepository");
            }

            _interfaceProvider = interfaceProvider;
            _interfaceRepository = interfaceRepository;

            // Subscribe to IFuntionalInterfaceRepository events
            _interfaceRepository.InterfaceAdded += HandleInterfaceRepositoryInterfaceAdded;
            _interfaceRepository.InterfaceRemoved += HandleInterfaceRepositoryInterfaceRemoved;
        }

        protected TInterfaceType Interface
        {
            get { return (TInterfaceType)_interface; }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribe from the live interface
            var liveInterface = _interface?.LiveInterface as IConnectionBasedLiveInterface;
            if (liveInterface != null)
            {
                liveInterface.IsConnectedChanged -= HandleInterfaceIsConnectedChanged;
            }

            // Unsubscribe from IFuntionalInterfaceRepository
            _interfaceRepository.InterfaceAdded -= HandleInterfaceRepositoryInterfaceAdded;
            _interfaceRepository.InterfaceRemoved -= HandleInterfaceRepositoryInterfaceRemoved;
        }

        protected void SetInterface(TInterfaceType ifc)
        {
            // The old handler is detached before the field changes, so it is removed from the
            // instance it was attached to.
            var liveInterface = _interface?.LiveInterface as IConnectionBasedLiveInterface;
            if (liveInterface != null)
            {
                liveInterface.IsConnectedChanged -= HandleInterfaceIsConnectedChanged;
            }

            _interface = ifc;

            // A null interface, or one whose live interface is not connection-based, ends up with
            // no connection subscription.
            liveInterface = _interface?.LiveInterface as IConnectionBasedLiveInterface;
            if (liveInterface != null)
            {
                liveInterface.IsConnectedChanged += HandleInterfaceIsConnectedChanged;
            }
        }

        protected virtual void OnInterfaceAdded(TInterfaceType ifc)
        {
        }

        protected virtual void OnInterfaceRemoved(TInterfaceType ifc)
        {
        }

        protected virtual void OnInterfaceConnected(TInterfaceType ifc)
        {
        }

        protected virtual void OnInterfaceDisconnected(TInterfaceType ifc)
        {
        }

        private void HandleInterfaceRepositoryInterfaceAdded(object sender, ValueEventArgs<TInterfaceType> e)
        {
            // Only take over an interface of the device that is handled by this block
            if (e.Value.Device.ID.ToString() == TargetId)
            {
                _interface = e.Value;

                var interfaceWithConnection = _interface.LiveInterface as IConnectionBasedLiveInterface;
                if (interfaceWithConnection != null)
                {
                    interfaceWithConnection.IsConnectedChanged += HandleInterfaceIsConnectedChanged;
                }

                // Hooks receive the newly taken interface through the Interface property.
                OnInterfaceAdded(Interface);
            }
        }

        private void HandleInterfaceRepositoryInterfaceRemoved(object sender, ValueEventArgs<TInterfaceType> e)
        {
            // Only the exact current instance, compared by reference, is cleared.
            if (ReferenceEquals(e.Value, _interface))
            {
                var interfaceWithConnections = _interface?.LiveInterface as IConnectionBasedLiveInterface;
                if (interfaceWithConnections != null)
                {
                    interfaceWithConnections.IsConnectedChanged -= HandleInterfaceIsConnectedChanged;
                }

                _interface = null;

                // e.Value is passed because _interface has already been set to null.
                OnInterfaceRemoved(e.Value);
            }
        }

        private void HandleInterfaceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            // Hooks receive the current interface, not the object that raised the event.
            if (e.NewValue)
            {
                OnInterfaceConnected(Interface);
            }
            else
            {
                OnInterfaceDisconnected(Interface);
            }
        }
    }
}
