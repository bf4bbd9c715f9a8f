/*
 * Represents one ArtNet universe as a credit consumer with a distributed UseCredit flag,
 * registered with the default false. Property updates are forwarded as PropertyChanged unless the
 * owner is bulk updating, and changes to UseCredit, UniverseId or SympholightUniverse make the
 * owning repository raise its mapping change and recompute credit consumers. HasCredit is set only
 * from inside this assembly.
 */
using System.ComponentModel;
using Torverex.DistributedData;
using Torverex.Model.Dmx.ArtNet;

namespace Torverex.Sympholight.EDmx
{
	public sealed class ArtNetUniverseSympholight : ArtNetUniverse, INotifyPropertyChanged, ICreditConsumer
	{
		private readonly IDistributedObjectProperty<bool> _useCredit;
		private          bool                             _hasCredit;


		public ArtNetUniverseSympholight(DistributedRepository owner, string type, string identifier)
			: base(owner, type, identifier)
		{
			_useCredit = RegisterProperty("UseCredit", false);
		}


		/// <summary>
		/// These hide the base members of the same names with new and return the base's Property
		/// objects.
		/// </summary>
		public new IDistributedObjectProperty<uint>   UnicastIp     { get => UnicastIpProperty; }
		public new IDistributedObjectProperty<int>    UniverseId    { get => UniverseIdProperty; }
		public new IDistributedObjectProperty<int>    DataLength    { get => DataLengthProperty; }
		public new IDistributedObjectProperty<bool>   IsInput       { get => IsInputProperty; }
		public new IDistributedObjectProperty<System.Guid> SympholightUniverse { get => SympholightUniverseProperty; }
		public IDistributedObjectProperty<bool>       UseCredit     { get => _useCredit; }

		public bool IsCreditEnabled
		{
			get => UseCredit.Value;
			set => UseCredit.Value = value;
		}

		public bool HasCredit
		{
			get => _hasCredit;
			// Written by the repository from the credit manager's result, and changing it raises
			// no PropertyChanged.
			internal set => _hasCredit = value;
		}


		public event PropertyChangedEventHandler PropertyChanged;


		protected override void OnPropertyUpdate<TValueType>( IDistributedObjectProperty<TValueType> property
		                                                    , TValueType oldValue, TValueType newValue)
		{
			// Updates are not sent to the UI while running in "bulk updating" mode.
			if (Owner.IsBulkUpdating)
				return;

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));

			// UseCredit toggle influences whether the universe is being driven by the render engine or may recieve ArtNet packets!
			// UniverseId changes need an update of the credit system consumer list ordered by number.
			if ( property == UseCredit 
			  || property == UniverseId 
			  || property == SympholightUniverse )
				((ArtNetUniverseRepositorySympholight)Owner).InvokeUniverseMappingChanged();
		}

		/// <summary>
		/// A reload raises PropertyChanged for every known property and always refreshes the
		/// mapping, whatever changed; bulk updating skips both. The cast assumes the owner is
		/// ArtNetUniverseRepositorySympholight, and any other owner type throws
		/// InvalidCastException.
		/// </summary>
		protected override void OnReload()
		{
			if (Owner.IsBulkUpdating)
				return;

			foreach (var knownProperty in KnownProperties)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(knownProperty));

			((ArtNetUniverseRepositorySympholight)Owner).InvokeUniverseMappingChanged();
		}


		/// <summary>
		/// Explicit implementation returning the base Identifier, which the repository collects
		/// into the list sent as SetUniverseMapping.
		/// </summary>
		string ICreditConsumer.Identifier => Identifier;
	}
}
