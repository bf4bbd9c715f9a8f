/*
 * Keeps a lock-guarded index from each live device to the functional interfaces registered for it.
 * Register and Unregister key each interface by its own LiveInterface property. Lookups return an
 * array copied under the lock, so callers never hold the stored list. A device's list is created
 * on its first registration and dropped when its last interface leaves, so no key maps to an empty
 * list. Each instance takes a sequential id from a static counter: the first gets 0, the next 1.
 */
using Torverex.Devices.Contracts.Internal.Interfaces;
namespace Torverex.Devices.Interfaces
{
	using System;
	using System.Collections.Generic;
	using Contracts.Internal.DeviceManagement;
	using Contracts.Internal.Interfaces;

	public sealed class FunctionalInterfaceProvider
	{
		#region StaticFields and Constants

		private static int instanceCounter;

		public readonly int InstanceId;

		private readonly Dictionary<ILiveDevice, List<IFunctionalInterface>> liveToFunctionalInterface =
			new Dictionary<ILiveDevice, List<IFunctionalInterface>>();

		private readonly object locker = new object();

		#endregion

		#region Constructors and Destructors

		public FunctionalInterfaceProvider()
		{
			InstanceId = instanceCounter++;
		}

		#endregion

		#region Public Methods and Operators

		public IFunctionalInterface[] GetFunctionalInterfaces(ILiveDevice liveInterface)
		{
			// A null device yields null rather than an exception, and so does a device that has no
			// registrations.
			if (liveInterface == null)
				return null;

			lock (locker)
			{
				List<IFunctionalInterface> functionalInterfaces;
				if (liveToFunctionalInterface.TryGetValue(liveInterface, out functionalInterfaces))
					return functionalInterfaces?.ToArray();
			}

			return null;
		}

		#endregion

		#region Methods

		internal void RegisterFunctionalInterface(IFunctionalInterface functionalInterface)
		{
			lock (locker)
			{
				ILiveDevice liveInterface = functionalInterface.LiveInterface;

				List<IFunctionalInterface> functionalInterfaces;
				if (!liveToFunctionalInterface.TryGetValue(liveInterface, out functionalInterfaces))
				{
					functionalInterfaces = new List<IFunctionalInterface>();
					liveToFunctionalInterface.Add(liveInterface, functionalInterfaces);
				}

				// Registering the same interface twice leaves one entry, because List.Contains
				// uses the interface's Equals.
				if (!functionalInterfaces.Contains(functionalInterface))
					functionalInterfaces.Add(functionalInterface);
			}
		}

		internal void UnregisterFunctionalInterface(IFunctionalInterface functionalInterface)
		{
			lock (locker)
			{
				ILiveDevice liveInterface = functionalInterface.LiveInterface;

				List<IFunctionalInterface> functionalInterfaces;
				if (liveToFunctionalInterface.TryGetValue(liveInterface, out functionalInterfaces))
				{
					functionalInterfaces.Remove(functionalInterface);
					// Dropping the key when the list empties means a later lookup for that device
					// returns null, not an empty array.
					if (functionalInterfaces.Count == 0)
						liveToFunctionalInterface.Remove(liveInterface);
				}
			}
		}

		#endregion
	}
}
