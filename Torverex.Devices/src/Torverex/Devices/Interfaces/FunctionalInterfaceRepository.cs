/*
 * Keeps one functional interface per system device in step with the devices manager's interface
 * list. Each list change becomes add, remove, replace or clear work. An add asks the registered
 * factories in order, keeps the first non-null result keyed by its system device, registers it
 * with the provider, calls OnInterfaceAdded and raises InterfaceAdded. A removal unregisters it,
 * calls OnInterfaceRemoved, stops observation where supported, resets bus interfaces, disposes it
 * if disposable and raises InterfaceRemoved. In this class the dictionary changes only under a
 * lock on itself; provider calls, hooks and events run outside it. Dispose unsubscribes, then
 * replays a Clear.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Contracts.Internal.Common;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Contracts.Internal.EventArgs;
using A;

namespace Torverex.Devices.Interfaces
{
	public abstract partial class FunctionalInterfaceRepository<TInterfaceType> : ShowTopologyObserver, IDisposable where TInterfaceType : IFunctionalInterface
    {
        private readonly IDevicesManager _devicesManager;
        private readonly FunctionalInterfaceProvider _functionalInterfaceProvider;
        /// <summary>
        /// Order matters: the first registered factory that returns a non-null interface for a
        /// device wins, and later ones are not asked. A factory registered afterwards applies only
        /// to later Add or Update changes, not to devices already handled.
        /// </summary>
        private readonly List<IFunctionalInterfaceFactory<TInterfaceType>> _functionalInterfaceFactories;

        private Boolean _isDisposed;

        /// <summary>
        /// Changes to this dictionary are done under a lock on it. _readOnlyInterfacesView is a
        /// live view of it and is copied under that lock.
        /// </summary>
        protected readonly Dictionary<ISystemDevice, TInterfaceType> _interfaces;
        private readonly IEnumerable<TInterfaceType> _readOnlyInterfacesView;

        private EventHandler<ValueEventArgs<TInterfaceType>> _interfaceAdded;
        private EventHandler<ValueEventArgs<TInterfaceType>> _interfaceRemoved;

        protected FunctionalInterfaceRepository(
            ISystemModel systemModel, 
            IDevicesManager devicesManager, 
            FunctionalInterfaceProvider functionalInterfaceProvider) : base(systemModel)
        {
            this._interfaces = new Dictionary<ISystemDevice, TInterfaceType>();
            this._functionalInterfaceFactories = new List<IFunctionalInterfaceFactory<TInterfaceType>>();
            this._devicesManager = devicesManager;
            this._functionalInterfaceProvider = functionalInterfaceProvider;
            // Dictionary.Values is a live view, so this field tracks every later add and remove
            // without being reassigned.
            this._readOnlyInterfacesView = this._interfaces.Values;

            // The two casts below throw InvalidCastException unless the manager also implements
            // IDevicesManagerInternal; Dispose undoes all three subscriptions.
            this._devicesManager.InterfacesChanged += _devicesManagerInterfacesChanged;
            ((IDevicesManagerInternal)this._devicesManager).SystemDevicesAdded += _devicesManagerSystemDevicesAdded;
            ((IDevicesManagerInternal)this._devicesManager).SystemDevicesRemoved += _devicesManagerSystemDevicesRemoved;

            Activate();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the first call does work; with disposing false the object is just marked disposed,
        /// with no teardown or unsubscribing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    Deactivate();

                    this._devicesManager.InterfacesChanged -= _devicesManagerInterfacesChanged;
                    ((IDevicesManagerInternal)this._devicesManager).SystemDevicesAdded -= _devicesManagerSystemDevicesAdded;
                    ((IDevicesManagerInternal)this._devicesManager).SystemDevicesRemoved -= _devicesManagerSystemDevicesRemoved;

                    // The handler is invoked directly with a Clear change, and that branch never
                    // reads the item lists, so the null lists are harmless. Because the
                    // subscriptions were removed first, change events raised later no longer reach
                    // this handler. Each stored interface still goes through the full removal
                    // sequence, including InterfaceRemoved.
                    _devicesManagerInterfacesChanged(this._devicesManager, new ListChangedEventArgs<IManagedDevice>(null, null, ListAction.Clear));
                }
                this._isDisposed = true;
            }
        }

        #region Event forwarding

        public IEnumerable<TInterfaceType> Interfaces
        {
            get
            {
                lock (this._interfaces)
                {
                    // Copies the values into a new list under the lock and wraps it read-only.
                    // Callers get a snapshot that later adds or removes don't alter, and its
                    // enumeration can't collide with a writer.
                    return new List<TInterfaceType>(this._readOnlyInterfacesView).AsReadOnly();
                }
            }
        }

        public event EventHandler<ValueEventArgs<TInterfaceType>> InterfaceAdded
        {
            add { _interfaceAdded += value; }
            remove { _interfaceAdded -= value; }
        }

        public event EventHandler<ValueEventArgs<TInterfaceType>> InterfaceRemoved
        {
            add { _interfaceRemoved += value; }
            remove { _interfaceRemoved -= value; }
        }

        #endregion

        #region public methods

        public void RegisterInterfaceFactory(IFunctionalInterfaceFactory<TInterfaceType> factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            // List.Contains uses default equality, so registering the same factory instance twice
            // throws ArgumentException.
            if (_functionalInterfaceFactories.Contains(factory))
                throw new ArgumentException("Functional interface factory has already been registered!");

            _functionalInterfaceFactories.Add(factory);
        }

        #endregion

        /// <summary>
        /// Sealed and empty, as are the next three overrides: subclasses can't react to these base
        /// topology callbacks and get OnSystemDevicesCreated/Deleted instead, which the devices
        /// manager's events drive.
        /// </summary>
        protected sealed override void Clear()
        {
        }


        protected sealed override void LoadFromModel(UpdateCallerType callerType)
        {
            //Nothing to do here
        }


        protected sealed override void OnDevicesCreated(ISystemDevice[] devices)
        {
            //Nothing to do here
        }


        protected sealed override void OnDevicesDeleted(ISystemDevice[] devices)
        {
            //Nothing to do here
        }

        /// <summary>
        /// Runs after the interface is in the dictionary and registered with the provider, and
        /// before InterfaceAdded is raised.
        /// </summary>
        protected virtual void OnInterfaceAdded(TInterfaceType @interface)
        {
        }

        /// <summary>
        /// Runs after the interface is unregistered from the provider. It comes before observation
        /// is stopped, bus interfaces are reset, the interface is disposed and InterfaceRemoved is
        /// raised, so the interface is still intact here.
        /// </summary>
        protected virtual void OnInterfaceRemoved(TInterfaceType @interface)
        {
        }

        protected virtual void OnSystemDevicesCreated(ICollection<ISystemDevice> devices)
        {
        }

        protected virtual void OnSystemDevicesDeleted(ICollection<ISystemDevice> devices)
        {
        }

        private void _devicesManagerInterfacesChanged(object sender, ListChangedEventArgs<IManagedDevice> e)
        {
            switch (e.Action)
            {
                case ListAction.Add:
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var managedDevice = e.NewItems[i];
                        var systemDevice = managedDevice.SystemDevice;
                        var liveDevice = managedDevice.LiveDevice;

                        // Items lacking either a system device or a live device are skipped and
                        // get no interface.
                        if (systemDevice != null && liveDevice != null)
                        {
                            var @interface = default(TInterfaceType);

                            // If every factory returns null, or none is registered, @interface
                            // stays default and the device is left without an interface and
                            // without any event.
                            for (var j = 0; j < _functionalInterfaceFactories.Count; j++)
                            {
                                @interface = _functionalInterfaceFactories[j].CreateFunctionalInterface(systemDevice, liveDevice);
                                if (@interface != null)
                                    break;
                            }

                            if (@interface != null)
                            {
                                lock (this._interfaces)
                                {
                                    // Dictionary.Add throws ArgumentException if this system
                                    // device already has an interface, before the provider or any
                                    // listener hears of it.
                                    this._interfaces.Add(systemDevice, @interface);
                                }

                                this._functionalInterfaceProvider.RegisterFunctionalInterface(@interface);
                                OnInterfaceAdded(@interface);
                                _interfaceAdded?.Invoke(this, new ValueEventArgs<TInterfaceType>(@interface));
                            }
                        }
                    }
                    break;
                case ListAction.Delete:
                    for (var i = 0; i < e.OldItems.Count; i++)
                    {
                        var managedDevice = e.OldItems[i];
                        var systemDevice = managedDevice.SystemDevice;
                        var liveDevice = managedDevice.LiveDevice;
                        var @interface = default(TInterfaceType);

                        lock (this._interfaces)
                        {
                            // The lookup tries the system device first. When that misses and a
                            // live device is known, a linear scan matches an interface whose
                            // LiveInterface equals it. Example: an old item with a null
                            // SystemDevice but live device L still finds the interface built over
                            // L.
                            if (systemDevice != null)
                                this._interfaces.TryGetValue(systemDevice, out @interface);

                            if (@interface == null && liveDevice != null)
                            {
                                foreach (var functionalInterface in this._interfaces.Values)
                                {
                                    if (functionalInterface.LiveInterface == liveDevice)
                                    {
                                        @interface = functionalInterface;
                                        break;
                                    }
                                }
                            }

                            // Removal uses the interface's own Device as key, not systemDevice, so
                            // an entry found by the scan is removed under its real key. Lookup and
                            // removal share one lock, so the dictionary can't change between them.
                            if (@interface != null)
                                this._interfaces.Remove(@interface.Device);
                        }

                        if (@interface != null)
                        {
                            // Teardown runs outside the lock in a fixed order; a non-disposable
                            // interface is simply dropped after the event.
                            this._functionalInterfaceProvider.UnregisterFunctionalInterface(@interface);

                            OnInterfaceRemoved(@interface);

                            (liveDevice as ISynchronizedDeviceObserver)?.StopObservation();

                            // The StopObservation just above targets the changed item's live
                            // device, not the interface's LiveInterface, and is skipped when that
                            // device is null or not an ISynchronizedDeviceObserver.
                            @interface.LiveInterface.ResetBusInterfaces();

                            (@interface as IDisposable)?.Dispose();

                            _interfaceRemoved?.Invoke(this, new ValueEventArgs<TInterfaceType>(@interface));
                        }
                    }
                    break;
                case ListAction.Update:
                    // Each new item falls into one of two cases. If either half is now null, any
                    // existing interface is torn down and none is created. If both halves are
                    // present, any existing interface is torn down and a fresh one is built from
                    // the factories, so listeners see InterfaceRemoved then InterfaceAdded.
                    // Example: an item whose live device became null loses its interface, and an
                    // item with both halves gets a replacement even if nothing else changed.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var managedDevice = e.NewItems[i];
                        var systemDevice = managedDevice.SystemDevice;
                        var liveDevice = managedDevice.LiveDevice;
                        var @interface = default(TInterfaceType);

                        lock (this._interfaces)
                        {
                            if (systemDevice != null)
                                this._interfaces.TryGetValue(systemDevice, out @interface);

                            if (@interface == null && liveDevice != null)
                            {
                                foreach (var functionalInterface in this._interfaces.Values)
                                {
                                    if (functionalInterface.LiveInterface == liveDevice)
                                    {
                                        @interface = functionalInterface;
                                        break;
                                    }
                                }
                            }

                            // In the incomplete case the removal happens inside the same lock as
                            // the lookup. The Device null check keeps a null key away from
                            // Dictionary.Remove, which would reject it.
                            if (systemDevice == null || liveDevice == null)
                            {
                                if (@interface?.Device != null)
                                    this._interfaces.Remove(@interface.Device);
                            }
                        }

                        if (systemDevice == null || liveDevice == null)
                        {
                            if (@interface != null)
                            {
                                this._functionalInterfaceProvider.UnregisterFunctionalInterface(@interface);

                                OnInterfaceRemoved(@interface);

                                (liveDevice as ISynchronizedDeviceObserver)?.StopObservation();

                                @interface?.LiveInterface?.ResetBusInterfaces();

                                (@interface as IDisposable)?.Dispose();

                                _interfaceRemoved?.Invoke(this, new ValueEventArgs<TInterfaceType>(@interface));
                            }
                        }
                        else
                        {
                            if (@interface != null)
                            {
                                lock (this._interfaces)
                                {
                                    if (@interface?.Device != null)
                                        this._interfaces.Remove(@interface.Device);
                                }

                                this._functionalInterfaceProvider.UnregisterFunctionalInterface(@interface);

                                OnInterfaceRemoved(@interface);

                                (liveDevice as ISynchronizedDeviceObserver)?.StopObservation();

                                @interface?.LiveInterface?.ResetBusInterfaces();

                                (@interface as IDisposable)?.Dispose();

                                _interfaceRemoved?.Invoke(this, new ValueEventArgs<TInterfaceType>(@interface));

                                // Reset so the factory loop starts clean. With no factories
                                // registered the loop never assigns, and without this reset the
                                // disposed interface would be stored and announced again.
                                @interface = default(TInterfaceType);
                            }

                            for (var j = 0; j < this._functionalInterfaceFactories.Count; j++)
                            {
                                @interface = _functionalInterfaceFactories[j].CreateFunctionalInterface(systemDevice, liveDevice);
                                if (@interface != null)
                                    break;
                            }

                            if (@interface != null)
                            {
                                lock (this._interfaces)
                                {
                                    // The replacement is keyed by the updated item's system
                                    // device, which may differ from the key the old interface was
                                    // stored under.
                                    this._interfaces.Add(systemDevice, @interface);
                                }

                                this._functionalInterfaceProvider.RegisterFunctionalInterface(@interface);

                                OnInterfaceAdded(@interface);

                                _interfaceAdded?.Invoke(this, new ValueEventArgs<TInterfaceType>(@interface));
                            }
                        }
                    }
                    break;
                case ListAction.Clear:
                    List<TInterfaceType> interfaces;
                    // The snapshot and the clear happen in one locked step, and each interface is
                    // torn down afterwards outside the lock. InterfaceRemoved handlers therefore
                    // already see an empty Interfaces collection.
                    lock (this._interfaces)
                    {
                        interfaces = new List<TInterfaceType>(this._interfaces.Values);
                        this._interfaces.Clear();
                    }

                    for (var i = 0; i < interfaces.Count; i++)
                    {
                        var @interface = interfaces[i];

                        this._functionalInterfaceProvider.UnregisterFunctionalInterface(@interface);

                        OnInterfaceRemoved(@interface);

                        (@interface.LiveInterface as ISynchronizedDeviceObserver)?.StopObservation();

                        // Here StopObservation targets each interface's LiveInterface, because a
                        // Clear carries no item list to take live devices from.
                        @interface.LiveInterface.ResetBusInterfaces();

                        (@interface as IDisposable)?.Dispose();

                        _interfaceRemoved?.Invoke(this, new ValueEventArgs<TInterfaceType>(@interface));
                    }

                    break;
                default:
                    // Any other ListAction value throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Both device-set handlers only forward the collection to the virtual hooks; no interface
        /// is created or removed on this path.
        /// </summary>
        private void _devicesManagerSystemDevicesAdded(object sender, ValueEventArgs<ICollection<ISystemDevice>> e)
        {
            OnSystemDevicesCreated(e.Value);
        }

        private void _devicesManagerSystemDevicesRemoved(object sender, ValueEventArgs<ICollection<ISystemDevice>> e)
        {
            OnSystemDevicesDeleted(e.Value);
        }
    }
}
