/*
 * Keeps one functional interface per system device, built by registered factories as the devices
 * manager reports managed devices being added, removed, replaced or cleared. Factories are tried
 * in registration order, and the first non-null result is stored in a dictionary, reported to the
 * functional interface provider, passed to OnInterfaceAdded and raised as InterfaceAdded. Removal
 * runs the matching teardown steps in a fixed order. The dictionary is the shared state, and every
 * read or write of its contents happens under a lock on the dictionary itself, while provider
 * calls, hooks and events run after the lock is released. Dispose unsubscribes and then tears down
 * everything still held.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Interfaces;

namespace A
{
	/// <summary>
	/// Derived classes supply the concrete interface type and can react through the virtual hooks,
	/// but they cannot react through the four topology observer callbacks, which are sealed and
	/// empty.
	/// </summary>
	internal abstract class DevicesCollection<TFunctionalInterface> : Torverex.Devices.Configuration.ShowTopologyObserver, System.IDisposable, Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterfaceRepository<TFunctionalInterface> where TFunctionalInterface : Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterface
	{
		#region Fields

		/// <summary>
		///   Holds the functional interfaces, keyed by their <see cref = "ISystemDevice" />.
		/// </summary>
		protected readonly Dictionary<ISystemDevice, TFunctionalInterface> functionalInterfaces = new Dictionary<ISystemDevice, TFunctionalInterface>();

		/// <summary>
		///   Holds the <see cref = "IDevicesManager" />.
		/// </summary>
		private readonly AZD devicesManager;

		/// <summary>
		///   Holds the <see cref = "FunctionalInterfaceProvider" />.
		/// </summary>
		private readonly FunctionalInterfaceProvider functionalInterfaceProvider;

		/// <summary>
		/// Add and Replace handling both search this list in insertion order, so an earlier factory
		/// wins when several could build an interface for the same device.
		/// </summary>
		private readonly List<IFunctionalInterfaceFactory<TFunctionalInterface>> factories = new List<IFunctionalInterfaceFactory<TFunctionalInterface>>();

		/// <summary>
		///   Indicates whether this instance has been disposed.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// The live values view of the dictionary; Interfaces copies it under the dictionary's lock.
		/// </summary>
		private readonly IEnumerable<TFunctionalInterface> interfaces;

		#endregion

		#region Constructors

		protected DevicesCollection(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider) : base(systemModel)
		{
			// The manager must be an AZD; the cast throws InvalidCastException for any other
			// IDevicesManager. The three handlers are attached before Activate is called.
			this.devicesManager = (AZD) devicesManager;
			this.functionalInterfaceProvider = functionalInterfaceProvider;

			interfaces = functionalInterfaces.Values;

			this.devicesManager.J += new System.EventHandler<Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IZD>>(OnDevicesListChanged);
			this.devicesManager.N += new System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice>>>(OnDeviceTypesAdded);
			this.devicesManager.V += new System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice>>>(OnDeviceTypesRemoved);

			Activate();
		}

		#endregion

		#region Methods

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		///   Clean up any resources being used.
		/// </summary>
		/// <param name = "disposing">Is true if called from IDisposable.Dispose.</param>
		/// <remarks>
		///   Derived classes should override this method and must process all exceptions.
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
			// A second call returns here, so the handlers are detached and the final clear runs
			// only once.
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				Deactivate(); // Deactivate the collection before the items, because we don't want this collection to process our Clear and Dispose notifications.

				devicesManager.J -= new System.EventHandler<Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IZD>>(OnDevicesListChanged);
				devicesManager.N -= new System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice>>>(OnDeviceTypesAdded);
				devicesManager.V -= new System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice>>>(OnDeviceTypesRemoved);

				// Runs the Clear branch directly rather than through the manager. That branch
				// reads neither NewItems nor OldItems, so the null lists are never touched, and it
				// tears down every remaining interface with the full provider, hook and event
				// sequence.
				OnDevicesListChanged(devicesManager, new Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IZD>(null, null, Torverex.Contracts.Internal.EventArgs.ListAction.Clear));
			}

			// This is set even when disposing is false, in which case nothing was detached.
			disposed = true;
		}

		#endregion

		#region IRepository<TFunctionalInterface> Members

		public System.Collections.Generic.IEnumerable<TFunctionalInterface> Interfaces
		{
			get
			{
				lock (functionalInterfaces)
				{
					// Callers get a snapshot that cannot be modified; interfaces added or removed
					// later do not appear in it.
					return new List<TFunctionalInterface>(interfaces).AsReadOnly();
				}
			}
		}

		public event System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>> InterfaceAdded;

		public event System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>> InterfaceRemoved;

		public void RegisterInterfaceFactory(IFunctionalInterfaceFactory<TFunctionalInterface> factory)
		{
			if (factory == null)
			{
				throw new ArgumentNullException(LFD.K(1096));
			}
			// Contains compares with the factory's Equals, so registering an equal factory again
			// throws rather than adding a second entry.
			if (factories.Contains(factory))
			{
				throw new ArgumentException(LFD.K(30238));
			}
			factories.Add(factory);
		}

		/// <summary>
		/// The parameter hides the field of the same name. Each item goes through
		/// RegisterInterfaceFactory, so a null or duplicate item stops the loop with that method's
		/// exception and leaves the earlier items registered. Nothing here revisits devices already
		/// handled, so a factory registered late is only consulted for later Add or Replace
		/// notifications.
		/// </summary>
		public void RegisterInterfaceFactories(System.Collections.Generic.IEnumerable<IFunctionalInterfaceFactory<TFunctionalInterface>> factories)
		{
			foreach (var factory in factories)
			{
				RegisterInterfaceFactory(factory);
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// These observer callbacks are sealed and empty, so this collection changes only through
		/// the devices manager events subscribed in the constructor.
		/// </summary>
		protected sealed override void Clear()
		{
		}

		protected sealed override void LoadFromModel(Torverex.Devices.Contracts.Internal.Configuration.Enums.UpdateCallerType callerType)
		{
		}

		protected sealed override void OnDevicesCreated(ISystemDevice[] devices)
		{
		}

		protected sealed override void OnDevicesDeleted(ISystemDevice[] devices)
		{
		}

		/// <summary>
		/// Called after the interface is stored and reported to the provider, and before
		/// InterfaceAdded fires.
		/// </summary>
		protected virtual void OnInterfaceAdded(TFunctionalInterface functionalInterface)
		{
		}

		/// <summary>
		/// Called after the provider is told of the removal and the interface has left the
		/// dictionary, but before its endpoints are disconnected, its bus interfaces are reset and
		/// it is disposed.
		/// </summary>
		protected virtual void OnInterfaceRemoved(TFunctionalInterface functionalInterface)
		{
		}

		/// <summary>
		/// Receives the collection from the manager's N event unchanged; no dictionary state is
		/// touched.
		/// </summary>
		protected virtual void OnSystemDeviceTypeAdded(System.Collections.Generic.ICollection<ISystemDevice> devices)
		{
		}

		protected virtual void OnSystemDeviceTypeRemoved(System.Collections.Generic.ICollection<ISystemDevice> devices)
		{
		}

		#endregion

		#region Private Methods

		private void OnDevicesListChanged(object sender, Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IZD> e)
		{
			switch (e.Action)
			{
			case Torverex.Contracts.Internal.EventArgs.ListAction.Add:
			{
				for (var i = 0; i < e.NewItems.Count; i++)
				{
					var device = e.NewItems[i];
					// Both casts expect every list item to be an IManagedDevice. A device that
					// lacks either its system or its live half is skipped and gets no interface.
					var systemDevice = ((IManagedDevice) device).SystemDevice;
					var liveDevice = ((IManagedDevice) device).LiveDevice;

					if (systemDevice != null && liveDevice != null)
					{
						var functionalInterface = default(TFunctionalInterface);
						// Example: with factories A then B, if A returns null for this device and
						// B returns an interface, B's result is kept and the loop stops. If both
						// return null, nothing is stored or announced.
						for (var x = 0; x < factories.Count; x++)
						{
							functionalInterface = factories[x].CreateFunctionalInterface(systemDevice, liveDevice);

							if (functionalInterface != null)
							{
								break;
							}
						}

						if (functionalInterface != null)
						{
							lock (functionalInterfaces)
							{
								// Dictionary.Add throws ArgumentException if this system device
								// already has an interface, which ends processing of the remaining
								// items in the notification.
								functionalInterfaces.Add(systemDevice, functionalInterface);
							}

							// Report to the provider that this interface exists.
							functionalInterfaceProvider.K(functionalInterface);

							// Execute callbacks related to this action.
							OnInterfaceAdded(functionalInterface);
							InterfaceAdded?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>(functionalInterface));

						}
					}
				}

				break;
			}
			case Torverex.Contracts.Internal.EventArgs.ListAction.Remove:
			{
				for (var i = 0; i < e.OldItems.Count; i++)
				{
					var device = e.OldItems[i];
					var systemDevice = ((IManagedDevice) device).SystemDevice;
					var liveDevice = ((IManagedDevice) device).LiveDevice;

					var functionalInterface = default(TFunctionalInterface);

					lock (functionalInterfaces)
					{
						// If live interface wasn't passed do not try search by it.
						if (systemDevice != null)
						{
						    // The lookup goes by system device first; the scan by live device
						    // below runs only when that lookup misses.
						    functionalInterfaces.TryGetValue(systemDevice, out functionalInterface);    
						}
                        
						if (functionalInterface == null && liveDevice != null)
						{
						    // Linear scan by reference equality on LiveInterface; the first match
						    // ends it.
						    var enumerator = functionalInterfaces.Values.GetEnumerator();
						    while (enumerator.MoveNext())
						    {
						        var inter = enumerator.Current;
						        if ((inter != null) && (inter.LiveInterface == liveDevice))
						        {
						            functionalInterface = inter;
						            break;
						        }
						    }
						}

						if (functionalInterface != null)
						{
							// Removes under the interface's own Device key rather than the
							// notified system device, which also covers a match found by the live
							// device scan.
							functionalInterfaces.Remove(functionalInterface.Device);
						}
					}

					// Teardown runs outside the lock in a fixed order: provider, hook, endpoint
					// disconnect on the notified live device, bus interface reset, dispose when
					// the interface implements IDisposable, and InterfaceRemoved last. Event
					// subscribers can therefore receive an interface that is already disposed.
					if (functionalInterface != null)
					{
						// Report to the provider that this interface is being removed.
						functionalInterfaceProvider.D(functionalInterface);

						// Execute callbacks related to this action.
						OnInterfaceRemoved(functionalInterface);
						((liveDevice as ILiveInterface))?.DisconnectEndpoints();

						functionalInterface.LiveInterface.ResetBusInterfaces();
						((functionalInterface as System.IDisposable))?.Dispose();
						InterfaceRemoved?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>(functionalInterface));
					}
				}

				break;
			}
			case Torverex.Contracts.Internal.EventArgs.ListAction.Replace:
			{
				// Each new item is matched against the stored interfaces the same way as in
				// Remove; OldItems is not read.
				for (var i = 0; i < e.NewItems.Count; i++)
				{
					var device = e.NewItems[i];
					var systemDevice = ((IManagedDevice) device).SystemDevice;
					var liveDevice = ((IManagedDevice) device).LiveDevice;
					var functionalInterface = default(TFunctionalInterface);

					lock (functionalInterfaces)
					{
						// If live interface wasn't passed do not try search by it.
						if (systemDevice != null)
						{
						    functionalInterfaces.TryGetValue(systemDevice, out functionalInterface);    
						}
                        
						if (functionalInterface == null && liveDevice != null)
						{
						    var enumerator = functionalInterfaces.Values.GetEnumerator();
						    while (enumerator.MoveNext())
						    {
						        var inter = enumerator.Current;
						        if ((inter != null) && (inter.LiveInterface == liveDevice))
						        {
						            functionalInterface = inter;
						            break;
						        }
						    }
						}
						// A replacement with either half missing counts as removal, so the entry
						// leaves the dictionary here while the lock is still held.
						if (systemDevice == null || liveDevice == null)
						{
							if (functionalInterface?.Device != null)
							{
								functionalInterfaces.Remove(functionalInterface.Device);
							}
						}
					}

					if (systemDevice == null || liveDevice == null)  // device was removed from topology
					{
						if (functionalInterface != null)
						{
							// Report to the provider that this interface is being removed.
							functionalInterfaceProvider.D(functionalInterface);

							// Execute callbacks related to this action.
							OnInterfaceRemoved(functionalInterface);
							((liveDevice as ILiveInterface))?.DisconnectEndpoints();

							functionalInterface?.LiveInterface?.ResetBusInterfaces();
							((functionalInterface as System.IDisposable))?.Dispose();
							InterfaceRemoved?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>(functionalInterface));
						}

						continue;
					}

					// When both halves are present and an interface was found, the old one is
					// removed and fully torn down before a new one is built. InterfaceRemoved
					// therefore fires before InterfaceAdded, and for a moment the device has no
					// interface.
					if (functionalInterface != null)  // We have FunctionalInterface by systemdevice or livedevice
					{
						// We go to a system device already related to an interface, so we have to replace the interface
						lock (functionalInterfaces)
						{
							if ((functionalInterface?.Device) != null)
							{
								functionalInterfaces.Remove(functionalInterface.Device);
							}
						}

						// Report to the provider that this interface is being removed.
						functionalInterfaceProvider.D(functionalInterface);

						// Execute callbacks related to this action.                  
						OnInterfaceRemoved(functionalInterface);
						((liveDevice as ILiveInterface))?.DisconnectEndpoints();

						functionalInterface?.LiveInterface?.ResetBusInterfaces();
						((functionalInterface as System.IDisposable))?.Dispose();
						InterfaceRemoved?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>(functionalInterface));

						// With no factories registered, the loop below never assigns, so without
						// this reset the disposed interface would be stored and announced again.
						functionalInterface = default(TFunctionalInterface);
					}

					for (var x = 0; x < factories.Count; x++)
					{
						functionalInterface = factories[x].CreateFunctionalInterface(systemDevice, liveDevice);

						if (functionalInterface != null)
						{
							break;
						}
					}

					if (functionalInterface != null)
					{
						lock (functionalInterfaces)
						{
							// Keyed by the notified system device, which may differ from the
							// Device key the old interface was removed under.
							functionalInterfaces.Add(systemDevice, functionalInterface);
						}

						// Report to the provider that this interface exists.
						functionalInterfaceProvider.K(functionalInterface);

						// Execute callbacks related to this action.
						OnInterfaceAdded(functionalInterface);
						InterfaceAdded?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>(functionalInterface));

					}
				}

				break;
			}
			case Torverex.Contracts.Internal.EventArgs.ListAction.Clear:
			{
				List<TFunctionalInterface> interfacesToRemove;
				lock (functionalInterfaces)
				{
					// The snapshot and the Clear happen in one locked step, so readers of
					// Interfaces see either all the old interfaces or none of them.
					interfacesToRemove = new System.Collections.Generic.List<TFunctionalInterface>(functionalInterfaces.Values);
					functionalInterfaces.Clear();
				}
				// Teardown uses each interface's own LiveInterface because a Clear notification
				// carries no devices.
				for (var i = 0; i < interfacesToRemove.Count; i++)
				{
					var functionalInterface = interfacesToRemove[i];
					if (functionalInterface != null)
					{
						// Report to the provider that this interface is being removed.
						functionalInterfaceProvider.D(functionalInterface);

						// Execute callbacks related to this action.
						OnInterfaceRemoved(functionalInterface);
						((functionalInterface.LiveInterface as ILiveInterface))?.DisconnectEndpoints();
						functionalInterface.LiveInterface.ResetBusInterfaces();

						((functionalInterface as System.IDisposable))?.Dispose();
						InterfaceRemoved?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<TFunctionalInterface>(functionalInterface));
					}
				}

				break;
			}
			// Any ListAction other than Add, Remove, Replace and Clear throws.
			default: throw new ArgumentOutOfRangeException();
			}
		}

		private void OnDeviceTypesAdded(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<ISystemDevice>> e)
		{
			OnSystemDeviceTypeAdded(e.Value);
		}

		private void OnDeviceTypesRemoved(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<ISystemDevice>> e)
		{
			OnSystemDeviceTypeRemoved(e.Value);
		}

		#endregion
	}
}
