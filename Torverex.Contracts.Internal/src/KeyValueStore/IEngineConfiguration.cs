namespace Torverex.Contracts.Internal.KeyValueStore
{
	/// <summary>
	/// The configuration of one engine instance, kept in the store.
	/// </summary>
	public interface IEngineConfiguration
	{
		IEngineInstanceId Id { get; }

		/// <summary>
		/// Reads the stored values again.
		/// </summary>
		void Synchronize();

		bool GetPropertyValues( string propertyIdentifier, out string instanceValue, out string globalValue, out string defaultValue );

		bool GetPropertyValues( string propertyIdentifier, out long? instanceValue, out long? globalValue, out long? defaultValue );

		bool GetPropertyValues( string propertyIdentifier, out double? instanceValue, out double? globalValue, out double? defaultValue );

		bool GetPropertyValues( string propertyIdentifier, out bool? instanceValue, out bool? globalValue, out bool? defaultValue );

		bool GetPropertyValues( string propertyIdentifier, out byte[] instanceValue, out byte[] globalValue, out byte[] defaultValue );

		bool GetActivePropertyValue( string propertyIdentifier, out string propertyValue );

		bool GetActivePropertyValue( string propertyIdentifier, out bool propertyValue );

		bool GetActivePropertyValue( string propertyIdentifier, out double propertyValue );

		bool GetActivePropertyValue( string propertyIdentifier, out long propertyValue );

		bool GetActivePropertyValue( string propertyIdentifier, out byte[] propertyValue );

		void SetProperty( string propertyIdentifier, string propertyValue, bool isGlobal = false );

		void SetProperty( string propertyIdentifier, bool propertyValue, bool isGlobal = false );

		void SetProperty( string propertyIdentifier, double propertyValue, bool isGlobal = false );

		void SetProperty( string propertyIdentifier, long propertyValue, bool isGlobal = false );

		void SetProperty( string propertyIdentifier, byte[] propertyValue, bool isGlobal = false );

		void SetPropertyDefaultValue( string propertyIdentifier, string defaultValue );

		void SetPropertyDefaultValue( string propertyIdentifier, bool defaultValue );

		void SetPropertyDefaultValue( string propertyIdentifier, double defaultValue );

		void SetPropertyDefaultValue( string propertyIdentifier, long defaultValue );

		void SetPropertyDefaultValue( string propertyIdentifier, byte[] defaultValue );

		void DeleteProperty( string propertyIdentifier, bool isGlobal = false );
	}
}
