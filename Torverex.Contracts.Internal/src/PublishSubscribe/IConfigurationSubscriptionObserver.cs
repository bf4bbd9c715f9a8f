namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Receives the configuration changes published for one engine instance.
	/// </summary>
	public interface IConfigurationSubscriptionObserver
	{
		void OnConfigPropertyChanged( string propertyIdentifier, string value );

		void OnConfigPropertyChanged( string propertyIdentifier, bool value );

		void OnConfigPropertyChanged( string propertyIdentifier, long value );

		void OnConfigPropertyChanged( string propertyIdentifier, double value );

		void OnConfigPropertyChanged( string propertyIdentifier, byte[] value );

		void OnConfigPropertyDeleted( string propertyIdentifier );
	}
}
