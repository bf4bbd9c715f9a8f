/*
 * Manages the ArtNet universes of this node and ties them to the credit manager. Creating,
 * deleting or reloading universes marks the model dirty, raises UniverseListChanged and hands a
 * list of universes sorted by UniverseId to the credit manager. The manager's answer comes back
 * through AssignedCreditsChanged, which sets HasCredit on each universe and sends the identifiers
 * that got credit to every node. Dirty tracking also stamps a microsecond clock into the shared
 * EditableModelCommon.LastChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.DistributedData;
using Torverex.Model.Dmx.ArtNet;
using Torverex.Scripting.Compatibility;

namespace Torverex.Sympholight.EDmx
{
	public sealed class ArtNetUniverseRepositorySympholight : ArtNetUniverseRepository<ArtNetUniverseSympholight>, IEditableModel
	{
		private readonly CreditManager _creditManager;
		private          bool          _isDirty;
		private          long          _lastChange;


		public ArtNetUniverseRepositorySympholight( InstanceRepositoryPool instanceRepositoryPool
		                                          , CreditManager creditManager
		                                          , IEnumerable<FunctionRepository> functionRepositories)
			: base(instanceRepositoryPool, functionRepositories, true)
		{
			_creditManager = creditManager;
			// The subscription is made before the first UpdateCreditConsumer call, so any credit
			// event raised by that call already reaches OnAssignedCreditsChanged.
			_creditManager.AssignedCreditsChanged += OnAssignedCreditsChanged;
			UpdateCreditConsumer();
		}


		public bool IsDirty
		{
			get => _isDirty;
			// Each set to true restamps LastChange, even when already dirty, but IsDirtyChanged
			// fires only on a real transition: false to true fires once, and a second true fires
			// nothing.
			set
			{
				if (value)
					LastChange = Torverex.Base.Utils.HighResolutionCounter.ClockMicroseconds;
				var changed = _isDirty != value;
				_isDirty = value;
				if (changed)
					IsDirtyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public long LastChange
		{
			get => _lastChange;
			set
			{
				_lastChange = value;
				// The shared value only moves forward: setting 5 while it holds 9 leaves it at 9.
				EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
			}
		}

		public bool ModifiedDuringLoad { get; set; }

		public event EventHandler IsDirtyChanged;

		public event EventHandler UniverseListChanged;


		/// <summary>
		/// Fired when the instance mapping has been modified, i.e. some universes assigned to other instances.
		/// </summary>
		internal event EventHandler UniverseMappingChanged;


		/// <summary>
		/// The universe gets a fresh GUID identifier and all properties are set before Commit.
		/// IPAddress.Address throws for IPv6 addresses, so unicastIp must be IPv4.
		/// </summary>
		public void CreateUniverse(int universeId, Guid sympholightUniverse, IPAddress unicastIp, bool useCredit)
		{
			var universe = CreateObject("universe", Guid.NewGuid().ToString());
			universe.UniverseId.Value     = universeId;
			universe.SympholightUniverse.Value    = sympholightUniverse;
			universe.UseCredit.Value      = useCredit;
			universe.UnicastIp.Value      = (uint)unicastIp.Address;

			universe.Commit();
		}

		public void DeleteUniverse(string identifier)
		{
			DeleteObject(identifier);
		}

		public int GetNextFreeUniverseNumber()
		{
			// Returns one past the highest UniverseId without reusing gaps, e.g. ids 0, 3 and 5
			// give 6, and an empty repository gives 0.
			return Objects.Count == 0 ? 0 : Objects.Select(o => o.UniverseId.Value).Max() + 1;
		}


		internal void SetUniverseMappingRemoteInvocable(List<string> identifiers)
		{
			InvokeEverywhere("SetUniverseMapping", new object[] { identifiers });
		}

		internal void SetDmxValuesRemoteInvocable(Guid[] universe, byte[][] dmx, long lastChange, uint senderIp)
		{
			InvokeEverywhere("SetDmxValues", new object[] { universe, dmx, lastChange, senderIp });
		}

		protected override ArtNetUniverseSympholight Construct(string type, string identifier)
		{
			return new ArtNetUniverseSympholight(this, type, identifier);
		}

		protected override void OnObjectCreated(ArtNetUniverseSympholight newObject)
		{
			IsDirty = true;
			UniverseListChanged?.Invoke(this, EventArgs.Empty);

			// Credit is recomputed only when the new universe takes part in credit assignment.
			if (newObject.UseCredit.Value)
				UpdateCreditConsumer();
		}

		protected override void OnObjectDeleted(ArtNetUniverseSympholight oldObject)
		{
			IsDirty = true;
			UniverseListChanged?.Invoke(this, EventArgs.Empty);

			if (oldObject.UseCredit.Value)
				UpdateCreditConsumer();
		}

		protected override void OnReload()
		{
			// InvokeUniverseMappingChanged already calls UpdateCreditConsumer, so a reload passes
			// the list to the credit manager twice.
			IsDirty = true;
			InvokeUniverseMappingChanged();
			UniverseListChanged?.Invoke(this, EventArgs.Empty);
			UpdateCreditConsumer();
		}

		public void Reset()
		{
			Clear();
		}

		void IEditableModel.Clear()
		{
			Clear();
		}

		internal void UpdateCreditConsumer()
		{
			var list = new List<ArtNetUniverseSympholight>(Objects);
			// Sorting a copy leaves Objects untouched, and the order is ascending UniverseId, e.g.
			// 7, 2, 4 become 2, 4, 7.
			list.Sort((x, y) => x.UniverseId.Value - y.UniverseId.Value);
			_creditManager.OnAssignedCreditsChanged(this, list);
		}


		/// <summary>
		/// Raises UniverseMappingChanged and then refreshes the credit consumer list. The attribute
		/// marks it as remote invocable under the name ReloadUniverseMapping.
		/// </summary>
		[RemoteInvocable("ReloadUniverseMapping")]
		internal void InvokeUniverseMappingChanged()
		{
			UniverseMappingChanged?.Invoke(this, EventArgs.Empty);
			UpdateCreditConsumer();
		}

		private void OnAssignedCreditsChanged( object sender
		                                     , ValueEventArgs<(DistributedRepository Distributor, IReadOnlyCollection<ICreditConsumer> Consumers)> args)
		{
			// Credit reports for other distributors are ignored. For this repository, each
			// universe's HasCredit is set by its membership in the consumer list, and the granted
			// identifiers are then sent out through InvokeEverywhere as SetUniverseMapping.
			if (ReferenceEquals(this, args.Value.Distributor))
			{
				foreach (var o in Objects)
					o.HasCredit = args.Value.Consumers.Contains(o);
				SetUniverseMappingRemoteInvocable(new List<string>(args.Value.Consumers.Select(c => c.Identifier)));
			}
		}
	}
}
