/*
 * Watches attribute changes in an RDM run-time model. For parameters listed in a shared static
 * table, it renews the owning device's lease and raises RdmModelPropagationRequested with that
 * device's fixture identifier. The table maps each parameter id to one entry: a manufacturer id (0
 * for standard parameters) and the event types that count. Registration, removal and lookup all
 * lock the table, so they can run while instances handle events. Each instance subscribes to
 * RdmAttributeChanged in its constructor and unsubscribes on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
	internal sealed class RdmModelChangedCallbackManager : IDisposable
	{
		/// <summary>
		/// Pairs a manufacturer id with the event types that trigger handling; the event types are
		/// copied to a new list, so later changes to the caller's sequence have no effect.
		/// </summary>
		private sealed class RdmModelEventCheckEntry
		{
			private readonly ushort _manufacturerId;

			private readonly ReadOnlyCollection<RdmModelEventType> _eventTypes;

			public ushort ManufacturerId => _manufacturerId;

			public ReadOnlyCollection<RdmModelEventType> EventTypes => _eventTypes;

			public RdmModelEventCheckEntry(ushort manufacturerId, IEnumerable<RdmModelEventType> eventTypes)
			{
				_manufacturerId = manufacturerId;
				_eventTypes = new ReadOnlyCollection<RdmModelEventType>(eventTypes.ToList());
			}
		}

		/// <summary>
		/// Keyed by parameter id alone, so a standard entry and a manufacturer-specific entry
		/// cannot share an id; adding either a second time throws ArgumentException.
		/// </summary>
		private static readonly Dictionary<RdmParameterId, RdmModelEventCheckEntry> RootDeviceParameterEventTypes = new Dictionary<RdmParameterId, RdmModelEventCheckEntry>();

		private readonly IRdmRunTimeModel _runTimeModel;

		/// <summary>
		/// Guards Dispose so the handler is removed only once.
		/// </summary>
		private bool _disposed;

		public event EventHandler<RdmIdentifier> RdmModelPropagationRequested;

		static RdmModelChangedCallbackManager()
		{
			// FactoryDefaults and ResetDevice react to both Changed and Confirmed events; the
			// other standard parameters react only to Confirmed.
			AddRootDeviceEventChecking(RdmParameterId.FactoryDefaults, new RdmModelEventType[2]
			{
				RdmModelEventType.Changed,
				RdmModelEventType.Confirmed
			});
			AddRootDeviceEventChecking(RdmParameterId.LockState, RdmModelEventType.Confirmed);
			AddRootDeviceEventChecking(RdmParameterId.Language, RdmModelEventType.Confirmed);
			AddRootDeviceEventChecking(RdmParameterId.DmxPersonality, RdmModelEventType.Confirmed);
			AddRootDeviceEventChecking(RdmParameterId.DmxStartAddress, RdmModelEventType.Confirmed);
			AddRootDeviceEventChecking(RdmParameterId.ResetDevice, new RdmModelEventType[2]
			{
				RdmModelEventType.Changed,
				RdmModelEventType.Confirmed
			});
			// These entries match only events whose device reports manufacturer 0x16DC; standard
			// lookups use manufacturer 0 and never match them.
			AddRootDeviceEventChecking((RdmParameterId)0x0381, 0x16DC, RdmModelEventType.Confirmed);
			AddRootDeviceEventChecking((RdmParameterId)0x0080, 0x16DC, RdmModelEventType.Confirmed);
			AddRootDeviceEventChecking((RdmParameterId)0x0380, 0x16DC, RdmModelEventType.Confirmed);
			AddRootDeviceEventChecking((RdmParameterId)0x0480, 0x16DC, RdmModelEventType.Confirmed);
		}

		public RdmModelChangedCallbackManager(IRdmRunTimeModel runTimeModel)
		{
			_runTimeModel = runTimeModel;
			_runTimeModel.RdmAttributeChanged += OnRdmAttributeChanged;
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				_runTimeModel.RdmAttributeChanged -= OnRdmAttributeChanged;
			}
		}

		public static void AddRootDeviceEventChecking(RdmParameterId parameterId, RdmModelEventType eventType)
		{
			AddRootDeviceEventChecking(parameterId, new RdmModelEventType[1] { eventType });
		}

		public static void AddRootDeviceEventChecking(RdmParameterId parameterId, IEnumerable<RdmModelEventType> eventTypes)
		{
			lock (RootDeviceParameterEventTypes)
			{
				// Manufacturer id 0 marks a standard parameter; the manufacturer-specific overload
				// never stores 0.
				RootDeviceParameterEventTypes.Add(parameterId, new RdmModelEventCheckEntry(0, eventTypes));
			}
		}

		public static void AddRootDeviceEventChecking(RdmParameterId parameterId, ushort manufacturerId, RdmModelEventType eventType)
		{
			AddRootDeviceEventChecking(parameterId, manufacturerId, new RdmModelEventType[1] { eventType });
		}

		public static void AddRootDeviceEventChecking(RdmParameterId parameterId, ushort manufacturerId, IEnumerable<RdmModelEventType> eventTypes)
		{
			// Only ids 1 through 32767 are accepted, which keeps them apart from the 0 used for
			// standard entries.
			if (manufacturerId < 1 || manufacturerId > 32767)
			{
				throw new ArgumentOutOfRangeException("manufacturerId");
			}
			lock (RootDeviceParameterEventTypes)
			{
				RootDeviceParameterEventTypes.Add(parameterId, new RdmModelEventCheckEntry(manufacturerId, eventTypes));
			}
		}

		public static void RemoveRootDeviceEventChecking(RdmParameterId parameterId)
		{
			RemoveRootDeviceEventChecking(parameterId, 0);
		}

		public static void RemoveRootDeviceEventChecking(RdmParameterId parameterId, ushort manufacturerId)
		{
			lock (RootDeviceParameterEventTypes)
			{
				// Removes the entry only when the stored manufacturer matches, so removing a
				// standard id leaves a manufacturer-specific entry with that id in place.
				if (RootDeviceParameterEventTypes.TryGetValue(parameterId, out RdmModelEventCheckEntry value) && value.ManufacturerId == manufacturerId)
				{
					RootDeviceParameterEventTypes.Remove(parameterId);
				}
			}
		}

		public static bool GetRootDeviceEventChecking(RdmParameterId parameterId, RdmModelEventType rdmModelEventType)
		{
			return GetRootDeviceEventChecking(parameterId, 0, rdmModelEventType);
		}

		public static bool GetRootDeviceEventChecking(RdmParameterId parameterId, ushort manufacturerId, RdmModelEventType rdmModelEventType)
		{
			lock (RootDeviceParameterEventTypes)
			{
				if (RootDeviceParameterEventTypes.TryGetValue(parameterId, out RdmModelEventCheckEntry value))
				{
					// Both the manufacturer and the event type must match; e.g. FactoryDefaults
					// with manufacturer 0 and Changed returns true, while LockState with Changed
					// returns false.
					return value.ManufacturerId == manufacturerId && value.EventTypes.Contains(rdmModelEventType);
				}
				return false;
			}
		}

		private void OnRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs e)
		{
			RdmAttributeBase modelElement = e.ModelElement;
			bool updateLease = false;
			// Tries the attribute's own identifier first, then its parent's, against the standard
			// parameter ids.
			RdmParameterId? rdmParameterId = RdmStaticDefs.GetRdmParameterIdByIdentifier(modelElement.Identifier) ?? RdmStaticDefs.GetRdmParameterIdByIdentifier(modelElement.Parent.Identifier);
			if (rdmParameterId.HasValue)
			{
				updateLease = GetRootDeviceEventChecking(rdmParameterId.Value, e.EventType);
			}
			else
			{
				// Falls back to manufacturer-specific identifiers. The manufacturer comes from the
				// element two levels above the attribute; without one, no check is made and
				// nothing happens.
				rdmParameterId = RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(modelElement.Identifier) ?? RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(modelElement.Parent.Identifier);
				if (rdmParameterId.HasValue)
				{
					ushort? manufacturerId = modelElement.Parent.Parent.Id.ManufacturerId;
					if (manufacturerId.HasValue)
					{
						updateLease = GetRootDeviceEventChecking(rdmParameterId.Value, manufacturerId.Value, e.EventType);
					}
				}
			}
			if (updateLease)
			{
				// The lease is renewed even when no fixture identifier can be derived; propagation
				// is raised only when one can be.
				RdmModelElementId deviceModelElementId = e.Parent.Parent.Id;
				RdmModelHelper.RenewLease(deviceModelElementId, _runTimeModel, true);
				RdmIdentifier? fixtureIdentifier = RdmModelExtensions.ToFixtureIdentifier(deviceModelElementId);
				if (fixtureIdentifier.HasValue)
				{
					OnModelPropagationRequested(fixtureIdentifier.Value);
				}
			}
		}

		private void OnModelPropagationRequested(RdmIdentifier modelIdentifier)
		{
			// Raising the event with no subscribers does nothing.
			this.RdmModelPropagationRequested?.Invoke(this, modelIdentifier);
		}
	}
}
