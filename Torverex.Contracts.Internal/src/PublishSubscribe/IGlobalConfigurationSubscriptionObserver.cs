namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Receives the configuration changes published for all engine instances.
	/// </summary>
	public interface IGlobalConfigurationSubscriptionObserver
	{
		void OnConfigPropertyChanged( string propertyIdentifier, string value );

		void OnConfigPropertyChanged( string propertyIdentifier, bool value );

		void OnConfigPropertyChanged( string propertyIdentifier, long value );

		void OnConfigPropertyChanged( string propertyIdentifier, double value );

		void OnConfigPropertyChanged( string propertyIdentifier, byte[] value );

		void OnConfigPropertyDeleted( string propertyIdentifier );
	}
}
