/*
 * Repository of streaming ACN universes that also keeps an editable-model dirty flag and
 * coordinates credit assignment with a CreditManager. Creating, deleting or reloading universes
 * marks the model dirty, raises UniverseListChanged, and hands the universes, sorted by
 * UniverseId, to the credit manager. When the credit manager reports assignments for this
 * repository, each universe's HasCredit is set and ReloadUniverseMapping is invoked by name
 * through InvokeEverywhere. That method raises UniverseMappingReloaded and submits the universes
 * to the credit manager again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.DistributedData;
using Torverex.Model.Dmx.StreamingAcn;
using Torverex.Scripting.Compatibility;

namespace Torverex.Sympholight.EDmx
{
	public sealed class StreamingAcnUniverseRepositorySympholight : StreamingAcnUniverseRepository<StreamingAcnUniverseSympholight>, IEditableModel
	{
		private readonly CreditManager _creditManager;
		private bool _isDirty;
		private long _lastChange;

		public StreamingAcnUniverseRepositorySympholight(
			InstanceRepositoryPool instanceRepositoryPool,
			CreditManager creditManager,
			IEnumerable<FunctionRepository> functionRepositories)
			: base(instanceRepositoryPool, functionRepositories, true)
		{
			_creditManager = creditManager;
			_creditManager.AssignedCreditsChanged += CreditManagerAssignedCreditsChanged;
			// Submits the current universe list right away, which is often empty at construction.
			CreateOrReconfigureUniverseCredit();
		}

		public bool IsDirty
		{
			get => _isDirty;
			set
			{
				// Setting true stamps LastChange even when the model is already dirty.
				// IsDirtyChanged fires only when the flag actually flips, which is what oldValue
				// records.
				if (value)
					LastChange = HighResolutionCounter.ClockMicroseconds;
				var oldValue = _isDirty != value;
				_isDirty = value;
				if (oldValue)
					IsDirtyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public long LastChange
		{
			get => _lastChange;
			set
			{
				_lastChange = value;
				// The shared EditableModelCommon.LastChange only ever moves forward, to the larger
				// of its current value and this one.
				EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
			}
		}

		public bool ModifiedDuringLoad { get; set; }

		public event EventHandler? IsDirtyChanged;
		public event EventHandler? UniverseListChanged;
		internal event EventHandler? UniverseMappingReloaded;

		public void CreateUniverse(int universeId, Guid sympholightUniverse, IPAddress? unicastIp, bool useCredit)
		{
			// Each universe gets a fresh GUID identifier, independent of its universeId number.
			var universe = CreateObject("universe", Guid.NewGuid().ToString());
			universe.UniverseId.Value = universeId;
			universe.SympholightUniverse.Value = sympholightUniverse;
			if (unicastIp != null)
				universe.UnicastIp.Value = (uint)unicastIp.Address;
			universe.UseCredit.Value = useCredit;
			universe.Commit();
		}

		public void DeleteUniverse(string identifier)
		{
			DeleteObject(identifier);
		}

		public int GetNextFreeUniverseNumber()
		{
			// One more than the highest UniverseId, so gaps are not reused. For example, ids 1, 4
			// and 2 give 5, and an empty repository gives 1.
			return Objects.Count == 0 ? 1 : Objects.Select(u => u.UniverseId.Value).Max() + 1;
		}

		internal void RemoteReloadUniverseMapping(List<string> universeCreditList)
		{
			InvokeEverywhere(nameof(ReloadUniverseMapping), universeCreditList);
		}

		protected override StreamingAcnUniverseSympholight Construct(string type, string identifier)
		{
			return new StreamingAcnUniverseSympholight(this, type, identifier);
		}

		protected override void OnObjectCreated(StreamingAcnUniverseSympholight newObject)
		{
			IsDirty = true;
			UniverseListChanged?.Invoke(this, EventArgs.Empty);

			// Credit is recomputed only when the created universe takes part in credit.
			if (newObject.UseCredit.Value)
				CreateOrReconfigureUniverseCredit();
		}

		protected override void OnObjectDeleted(StreamingAcnUniverseSympholight oldObject)
		{
			IsDirty = true;
			UniverseListChanged?.Invoke(this, EventArgs.Empty);

			if (oldObject.UseCredit.Value)
				CreateOrReconfigureUniverseCredit();
		}

		protected override void OnReload()
		{
			IsDirty = true;
			// ReloadUniverseMapping also calls CreateOrReconfigureUniverseCredit, so a reload
			// makes two calls to the credit manager.
			ReloadUniverseMapping();
			UniverseListChanged?.Invoke(this, EventArgs.Empty);

			CreateOrReconfigureUniverseCredit();
		}

		void IEditableModel.Clear()
		{
			base.Clear();
		}

		public void Reset()
		{
			base.Clear();
		}

		internal void CreateOrReconfigureUniverseCredit()
		{
			// Sorting a copy leaves Objects untouched; for example, ids 3, 1, 2 are submitted as
			// 1, 2, 3.
			var universes = new List<StreamingAcnUniverseSympholight>(Objects);
			universes.Sort((u1, u2) => u1.UniverseId.Value - u2.UniverseId.Value);
			_creditManager.OnAssignedCreditsChanged(this, universes);
		}

		[RemoteInvocable("ReloadUniverseMapping")]
		internal void ReloadUniverseMapping()
		{
			UniverseMappingReloaded?.Invoke(this, EventArgs.Empty);
			CreateOrReconfigureUniverseCredit();
		}

		private void CreditManagerAssignedCreditsChanged(object? sender, ValueEventArgs<(DistributedRepository, IReadOnlyCollection<ICreditConsumer>)> args)
		{
			// Assignment notifications meant for other repositories are ignored.
			if (ReferenceEquals(this, args.Value.Item1))
			{
				foreach (var universe in Objects)
				{
					// A universe has credit exactly when it appears in the assigned consumer
					// collection. HasCredit is set locally and not committed.
					universe.HasCredit = args.Value.Item2.Contains(universe);
				}
				RemoteReloadUniverseMapping(new List<string>(args.Value.Item2.Select(cc => cc.Identifier)));
			}
		}
	}
}
