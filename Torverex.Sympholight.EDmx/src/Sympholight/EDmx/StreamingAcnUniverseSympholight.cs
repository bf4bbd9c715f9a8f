/*
 * Distributed universe object that exposes the base properties publicly, adds a distributed
 * UseCredit property, and keeps a local HasCredit flag set by the repository. Updates raise
 * PropertyChanged. Changes to UseCredit, UniverseId or SympholightUniverse, and any reload, make
 * the owning repository rebuild the universe mapping and credit assignment. Both handlers do
 * nothing while the owner is bulk updating.
 */
using System;
using System.ComponentModel;
using Torverex.DistributedData;
using Torverex.Encore.Properties;
using Torverex.Model.Dmx.StreamingAcn;

namespace Torverex.Sympholight.EDmx
{
	public sealed class StreamingAcnUniverseSympholight : StreamingAcnUniverse, INotifyPropertyChanged, ICreditConsumer
	{
		private readonly IDistributedObjectProperty<bool> _useCreditProperty;
		private bool _hasCredit;

		public StreamingAcnUniverseSympholight(DistributedRepository owner, string type, string identifier)
			: base(owner, type, identifier)
		{
			// Registered under Edmx.UseCredit with a default of false.
			_useCreditProperty = RegisterProperty<bool>(Edmx.UseCredit, false);
		}

		public IDistributedObjectProperty<uint> UnicastIp
		{
			get { return UnicastIpProperty; }
		}

		public IDistributedObjectProperty<int> UniverseId
		{
			get { return UniverseIdProperty; }
		}

		public IDistributedObjectProperty<int> DataLength
		{
			get { return DataLengthProperty; }
		}

		public IDistributedObjectProperty<bool> IsInput
		{
			get { return IsInputProperty; }
		}

		public IDistributedObjectProperty<Guid> SympholightUniverse
		{
			get { return SympholightUniverseProperty; }
		}

		public IDistributedObjectProperty<bool> UseCredit
		{
			get { return _useCreditProperty; }
		}

		/// <summary>
		/// Reads and writes go straight to the UseCredit value; a write does not commit.
		/// </summary>
		public bool IsCreditEnabled
		{
			get { return UseCredit.Value; }
			set { UseCredit.Value = value; }
		}

		/// <summary>
		/// Set only by the owning repository from credit assignments. Changing it raises no
		/// PropertyChanged event.
		/// </summary>
		public bool HasCredit
		{
			get { return _hasCredit; }
			internal set { _hasCredit = value; }
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		protected override void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
		{
			if (this.Owner.IsBulkUpdating)
				return;

			// The event reports the distributed property's own name.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));

			if (ReferenceEquals(property, UseCredit) || ReferenceEquals(property, UniverseId) || ReferenceEquals(property, SympholightUniverse))
				((StreamingAcnUniverseRepositorySympholight)Owner).ReloadUniverseMapping();
		}

		protected override void OnReload()
		{
			if (this.Owner.IsBulkUpdating)
				return;

			// After a reload, every known property is reported as changed, one event per name.
			foreach (var name in KnownProperties)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

			((StreamingAcnUniverseRepositorySympholight)Owner).ReloadUniverseMapping();
		}

		/// <summary>
		/// Credit consumers are identified by this object's repository identifier.
		/// </summary>
		string ICreditConsumer.Identifier => Identifier;
	}
}
