using System;

namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// Event data of a changed global engine configuration property.
	/// </summary>
	public class EngineConfigurationPropertyChangedEventArgs<T> : System.EventArgs
	{
		public EngineConfigurationPropertyChangedEventArgs( string propertyIdentifier, ChangeAction action, T value )
		{
			PropertyIdentifier = propertyIdentifier;
			Action = action;
			Value = value;
		}

		public string PropertyIdentifier { get; }

		public ChangeAction Action { get; }

		public T Value { get; }
	}
}
