/*
 * Wraps an ArtNet device so that each change of a single-valued or list-valued distributed
 * property raises PropertyChanged with that property's name. Old and new values are not passed on.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Torverex.DistributedData;
using Torverex.Model.Dmx.ArtNet;

namespace Torverex.Sympholight.EDmx
{
	public sealed class ArtNetDeviceSympholight : ArtNetDevice, INotifyPropertyChanged
	{
		public ArtNetDeviceSympholight(DistributedRepository owner, string type, string identifier, uint unicastIp)
			: base(owner, type, identifier, unicastIp)
		{
		}


		public event PropertyChangedEventHandler PropertyChanged;


		protected override void OnPropertyUpdate<TValueType>( IDistributedObjectProperty<TValueType> property
		                                                    , TValueType oldValue, TValueType newValue)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));
		}

		protected override void OnPropertyListUpdate<TValueType>( IDistributedObjectListProperty<TValueType> property
		                                                        , IReadOnlyCollection<TValueType> oldList, IReadOnlyCollection<TValueType> newList)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));
		}

		/// <summary>
		/// A reload may change any property, so one PropertyChanged is raised for every name in
		/// KnownProperties instead of a single event for the whole object.
		/// </summary>
		protected override void OnReload()
		{
			foreach (var knownProperty in KnownProperties)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(knownProperty));
		}
	}
}
